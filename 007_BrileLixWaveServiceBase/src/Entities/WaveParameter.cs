using System;
using System.Collections.Generic;
using BrileLix.Commom.Enums;
using BrileLix.WaveServiceBase.Enums;

namespace BrileLix.WaveServiceBase.Entities
{
    /// <summary>
    /// 参数检查委派
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public delegate bool ParamValueCheckHandler(object value, ref string msg);


    /// <summary>
    /// 波形参数
    /// </summary>
    public class WaveParameter
    {
        /// <summary>
        /// 参数Key
        /// </summary>
        public string ParameterKey { get; set; }

        /// <summary>
        /// 参数描述（中文）
        /// </summary>
        public string ParameterDescCn { get; set; }

        /// <summary>
        /// 参数描述（英文）
        /// </summary>
        public string ParameterDescEn { get; set; }

        /// <summary>
        /// 是否必须（true 必须, false 非必须）
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// 参数类型
        /// </summary>
        public Type ParameterType { get; set; }

        /// <summary>
        /// 控件类型
        /// </summary>
        public DynamicControlTypes ControlType { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// 存在列表依赖时指定依赖的Key
        /// </summary>
        public string ListDependKey { get; set; }

        /// <summary>
        /// 数组控件时默认值列表
        /// </summary>
        public List<object> DefaultValues { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string ParamUnit { get; set; }

        /// <summary>
        /// 参数选项类型
        /// </summary>
        public ParamOptionTypeEm OptionType { get; set; }

        /// <summary>
        /// 选择列表的选项
        /// </summary>
        public List<WaveParameterOption> SelectOptions { get; set; }

        /// <summary>
        /// 本Key设置参数选中后受影响的参数
        /// </summary>
        public List<string> AffectedParametes { get; set; }

        /// <summary>
        /// 参数自定义值检查
        /// </summary>
        public ParamValueCheckHandler ParamValueCheck;

        /// <summary>
        /// With no custom check attached every value passes; otherwise the delegate decides and may
        /// write a message into msg.
        /// </summary>
        public bool ParamValueCheckFun(object value,ref string msg)
        {
            // A null delegate counts as success, so parameters without custom rules are never
            // rejected here.
            if(ParamValueCheck == null) { return true; }
            return ParamValueCheck(value, ref msg);
        }

    }
}
