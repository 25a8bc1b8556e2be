using System.Collections.Generic;

namespace BrileLix.Commom.Enums
{
    /// <summary>
    /// 动态控件类型
    /// </summary>
    public enum DynamicControlTypes
    {
        /// <summary>
        /// Values are not consecutive; numbers that are already stored or sent elsewhere must stay
        /// fixed when members are added.
        /// </summary>
        Text = 1,//单行文本框
        TextArea = 2,//多行文本框
        RadioButton = 5,//单选按钮
        Checkbox = 10,//复选框
        Select = 15,//下拉框
        MultiSelect = 16,//下拉多选框
        TextSelect = 17,//文本选择框
        Switch = 20,//Switch开关
        List = 21,//列表框
        ListText = 22,//列表文本框
        NumericUpDown = 23,//数字增减框
        InputNumber = 24,//数字输入框
        Double = 25,//浮点数输入框
        LongTextBox = 26,//长文本框
        ComboxInt = 27,//整数下拉框（选项由依赖的个数生成）
        TriggerChart = 28,//图表选择
        ListField = 29,//列表字段
        Edit = 30,//编辑框
        String = 31,//字符串
        Password = 32,//密码框
        MultiGroupBoxes = 33,//多组框
        InputGroupBoxes = 34,//输入组框
    }
}
