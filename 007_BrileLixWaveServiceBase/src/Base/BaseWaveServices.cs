/*
 * Provides the shared skeleton for wave generators. At construction it fills a list of parameter
 * descriptors: five base entries plus whatever a subclass adds. Later, GenerateWave checks an
 * input dictionary against that list and then hands it to the subclass's GenerateWaveByType.
 * Subclasses read inputs through the TryGet helpers, which use each key's descriptor to decide
 * whether a missing value is an error or falls back to a default. The descriptor list and WaveInfo
 * are mutable and are handed to callers by reference. Exceptions from generation and checking
 * become result values instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrileLix.Commom.Enums;
using BrileLix.WaveServiceBase.Entities;
using BrileLix.WaveServiceBase.Enums;

namespace BrileLix.WaveServiceBase.Base
{
    /// <summary>
    /// Subclasses must implement GenerateWaveByType, and can set WaveInfo and add descriptors by
    /// overriding BuildSpWaveParams.
    /// </summary>
    public abstract class BaseWaveServices : IWaveService
    {
        public WaveBaseInfo WaveInfo { get; set; }

        /// <summary>
        /// This descriptor list drives both the required-key check in GenerateWave and the default
        /// lookup in TryGetParamValueByKey.
        /// </summary>
        protected List<WaveParameter> WaveParameters { get; set; }

        public BaseWaveServices()
        {
            // Placeholder info with empty texts and the Simple type, which subclasses overwrite.
            WaveInfo = new WaveBaseInfo
            {
                WaveName = string.Empty,
                WaveType = WaveTypeEm.Simple,
                WaveTypeDescCn = string.Empty,
                WaveTypeDescEn = string.Empty
            };

            // The list must exist before BuildWaveParams runs, because the build methods search it
            // and append to it.
            WaveParameters = new List<WaveParameter>();
            // This virtual call runs subclass overrides before the subclass constructor body, so
            // those overrides cannot depend on fields set in that body.
            BuildWaveParams();
        }

        public GenerateResult GenerateWave(Dictionary<string, object> waveParams, string language)
        {
            GenerateResult result = new GenerateResult();

            // 检查参数
            try
            {
                // An empty dictionary fails at once, even when no descriptor is required.
                if (waveParams == null || waveParams.Count <= 0)
                {
                    result.IsSeccess = false;
                    result.ErrMsg = "WaveParams can't be null or empty.";
                    return result;
                }

                foreach (var cfgItem in WaveParameters)
                { 
                    // Required descriptors shown as radio buttons are exempt here, so a missing
                    // value for one reaches GenerateWaveByType unchecked.
                    if (cfgItem.IsRequired && cfgItem.ControlType != DynamicControlTypes.RadioButton)
                    {
                        // A key that is present with a null value counts as missing, e.g.
                        // {"Points": null} fails with "ParameterKey [Points] is required.".
                        if (!waveParams.ContainsKey(cfgItem.ParameterKey) || waveParams[cfgItem.ParameterKey] == null)
                        {
                            result.IsSeccess = false;
                            result.ErrMsg = $"ParameterKey [{cfgItem.ParameterKey}] is required.";
                            return result;
                        }
                    }
                }

                // 根据波形类型调用相应处理方法
                result = GenerateWaveByType(waveParams, language);
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including those thrown by TryGetParamValueByKey inside
                // GenerateWaveByType, becomes a failed result that carries only its message.
                result.IsSeccess = false;
                result.ErrMsg = ex.Message;
                return result;
            }
        }


        /// <summary>
        /// 参数检查
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, ErrorInfo> ParamsCheck(Dictionary<string, object> waveParams, string language ,string controlKey = "")
        {
            try
            {
                return ParamsCheckImplement(waveParams, language, controlKey);
            }
            catch (Exception)
            {
                // A failure returns null, which callers must tell apart from an empty dictionary
                // meaning no errors.
                return null;
            }
        }

        /// <summary>
        /// 加载波形简要描述
        /// </summary>
        /// <returns></returns>
        public string LoadWaveDesc(DescTypeEm TypeEm = DescTypeEm.CN)
        { 
            // Any value other than CN selects the English text, and a null description yields an
            // empty string.
            return TypeEm == DescTypeEm.CN ? WaveInfo.WaveTypeDescCn ?? string.Empty : WaveInfo.WaveTypeDescEn ?? string.Empty;
        }

        /// <summary>
        /// 加载波形基本信息
        /// </summary>
        /// <returns></returns>
        public WaveBaseInfo LoadWaveBaseInfo()
        {
            // Returns the live instance, so changes made by a caller alter this service's info.
            return WaveInfo;
        }

        /// <summary>
        /// 加载波形参数配置
        /// </summary>
        /// <returns></returns>
        public List<WaveParameter> LoadWaveParams()
        {
            // Returns the live list, so adding or removing entries changes later validation and
            // default lookups.
            return WaveParameters;
        }

        /// <summary>
        /// 加载波形名称
        /// </summary>
        /// <returns></returns>
        public string LoadWaveName()
        {
            return WaveInfo.WaveName ?? string.Empty;
        }

        /// <summary>
        /// 波形参数检查接口
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, ErrorInfo> ParamsCheckImplement(Dictionary<string, object> waveParamsIn, string language, string controlKey = "")
        {
            // The base behaviour reports no errors for any input.
            return new Dictionary<string, ErrorInfo>();
        }

        /// <summary>
        /// 加载参数
        /// </summary>
        protected virtual void BuildWaveParams()
        {
            // Base entries are added before BuildSpWaveParams runs. A subclass that adds a
            // descriptor with a base key there creates a second entry, and FirstOrDefault lookups
            // keep finding the base one.
            BuildBaseParams();
            BuildSpWaveParams();
        }

        #region 具体波形类型实现

        protected virtual void BuildSpWaveParams() { }

        protected abstract GenerateResult GenerateWaveByType(Dictionary<string, object> waveParamsIn, string language);

        #endregion


        #region 功能实现

        /// <summary>
        /// 构建基础参数
        /// </summary>
        protected virtual void BuildBaseParams()
        {
            // Points
            var config = WaveParameters.FirstOrDefault(s => s.ParameterKey.Equals("Points", StringComparison.OrdinalIgnoreCase));
            // Each base entry is added only when its key is absent. Points and SampleRate match
            // case-insensitively, while the other three match by exact case.
            if (config == null)
            {
                // Points is required and has no default, so generation fails when it is missing.
                WaveParameters.Add(new WaveParameter
                {
                    ParameterKey = "Points",
                    ParameterDescCn = "点数",
                    ParameterDescEn = "Points",
                    IsRequired = true,
                    ParameterType = typeof(int),
                    ControlType = DynamicControlTypes.NumericUpDown,
                    OptionType = ParamOptionTypeEm.ParamBase
                });
            }

            // SampleRate
            config = WaveParameters.FirstOrDefault(s => s.ParameterKey.Equals("SampleRate", StringComparison.OrdinalIgnoreCase));
            if (config == null)
            {
                WaveParameters.Add(new WaveParameter
                {
                    ParameterKey = "SampleRate",
                    ParameterDescCn = "采样率",
                    ParameterDescEn = "SampleRate",
                    IsRequired = false,
                    ParameterType = typeof(int),
                    ControlType = DynamicControlTypes.NumericUpDown,
                    OptionType = ParamOptionTypeEm.ParamBase
                });
            }

            // Amplitude
            config = WaveParameters.FirstOrDefault(s => s.ParameterKey.Equals("Amplitude"));
            if (config == null)
            {
                // Amplitude is required, so TryGetParamValueByKey never falls back to this
                // DefaultValue.
                WaveParameters.Add(new WaveParameter
                {
                    ParameterKey = "Amplitude",
                    ParameterDescCn = "幅度",
                    ParameterDescEn = "Amplitude",
                    IsRequired = true,
                    ParameterType = typeof(double),
                    ControlType = DynamicControlTypes.NumericUpDown,
                    DefaultValue = 1,
                    ParamUnit = "Vpp",
                    OptionType = ParamOptionTypeEm.ParamBase
                });
            }

            // Offset
            config = WaveParameters.FirstOrDefault(s => s.ParameterKey.Equals("Offset"));
            if (config == null)
            {
                // Offset is optional, so a missing value falls back to 0.0 through
                // TryGetBaseWaveOffset.
                WaveParameters.Add(new WaveParameter
                {
                    ParameterKey = "Offset",
                    ParameterDescCn = "偏移",
                    ParameterDescEn = "Offset",
                    IsRequired = false,
                    ParameterType = typeof(double),
                    ControlType = DynamicControlTypes.NumericUpDown,
                    DefaultValue = 0.0,
                    ParamUnit = "Vdc",
                    OptionType = ParamOptionTypeEm.ParamBase
                });
            }

            // Period
            config = WaveParameters.FirstOrDefault(s => s.ParameterKey.Equals("Period"));
            if (config == null)
            {
                // Period is optional with a boxed int default of 1, which matches the int that
                // TryGetBaseWavePeriod unboxes.
                WaveParameters.Add(new WaveParameter
                {
                    ParameterKey = "Period",
                    ParameterDescCn = "周期",
                    ParameterDescEn = "Cycle",
                    IsRequired = false,
                    ParameterType = typeof(int),
                    ControlType = DynamicControlTypes.NumericUpDown,
                    DefaultValue = 1,
                    OptionType = ParamOptionTypeEm.ParamBase
                });
            }
        }



        #region 基础参数读取


        /// <summary>
        /// 读取波形大小
        /// </summary>
        /// <param name="waveParamsIn"></param>
        /// <returns></returns>
        protected virtual bool TryGetBaseWaveSize(Dictionary<string, object> waveParamsIn, out int waveSize) 
        {
            waveSize = 0;
            // Passes isRequired as true, so a missing Points value throws even if its descriptor
            // were made optional.
            return TryGetParamValueByKey(waveParamsIn, BaseWaveParamKey.WavePionts, out waveSize, true);
        }

        protected virtual bool TryGetBaseWaveAmpl(Dictionary<string, object> waveParamsIn, out double waveAmpl)
        {
            waveAmpl = 0;
            return TryGetParamValueByKey(waveParamsIn, BaseWaveParamKey.WaveAmpl, out waveAmpl, true);
        }

        protected virtual bool TryGetBaseWaveOffset(Dictionary<string, object> waveParamsIn, out double waveOffset)
        {
            waveOffset = 0;
            return TryGetParamValueByKey(waveParamsIn, BaseWaveParamKey.WaveOffset, out waveOffset);
        }

        protected virtual bool TryGetBaseWavePhase(Dictionary<string, object> waveParamsIn, out double wavePhase)
        {
            wavePhase = 0;
            // No base descriptor exists for Phase, so unless a subclass adds one, a missing Phase
            // value throws instead of defaulting.
            return TryGetParamValueByKey(waveParamsIn, BaseWaveParamKey.WavePhase, out wavePhase);
        }

        protected virtual bool TryGetBaseWavePeriod(Dictionary<string, object> waveParamsIn, out int wavePeriod)
        {
            wavePeriod = 0;
            return TryGetParamValueByKey(waveParamsIn, BaseWaveParamKey.WavePeriod, out wavePeriod);
        }

        /// <summary>
        /// Returns true on every path that does not throw, so failures are reported only as
        /// exceptions, which GenerateWave turns into an error result.
        /// </summary>
        protected bool TryGetParamValueByKey<T>(Dictionary<string, object> waveParamsIn, string paramKey, out T paramValue, bool isRequired = false)
        {
            if (string.IsNullOrEmpty(paramKey))
            {
                throw new Exception("ParamKey is null or empty.");
            }
            paramValue = default(T);
            bool isSuccess = false;

            // 判断参数配置是否存在
            var cfgItem = WaveParameters.FirstOrDefault(s => s.ParameterKey.Equals(paramKey));
            // An unconfigured key passes this check when isRequired is false, but it can then
            // succeed only if the input supplies it.
            if (cfgItem == null && isRequired)
            {
                throw new Exception($"ParamKey [{paramKey}] was not configured.");
            }

            // 判断参数是否存在 或 参数是否是必须的
            if (waveParamsIn.ContainsKey(paramKey) && waveParamsIn[paramKey] != null)
            {
                // Unboxing needs the stored object to be exactly T, so an int 5 passed for a
                // double key throws InvalidCastException.
                paramValue = (T)waveParamsIn[paramKey];
                isSuccess = true;
            }
            else
            {
                // 判断参数是参数配置还是方法访问要求
                // An unconfigured key has no default, so it is required as well.
                if(cfgItem == null || cfgItem.IsRequired || isRequired)
                {
                    throw new Exception($"ParamKey [{paramKey}] is required.");
                }
                else
                {
                    // Example: with Offset absent, its optional descriptor supplies 0.0 and the
                    // method returns true. The default must also be boxed as exactly T.
                    paramValue = (T)cfgItem.DefaultValue;
                    isSuccess = true;
                }
            }

            return isSuccess;
        }


        #endregion

        #endregion
    }

    /// <summary>
    /// Entry type of the dictionary that ParamsCheck returns; the base class creates none, so any
    /// entries come from overrides of ParamsCheckImplement.
    /// </summary>
    public class ErrorInfo
    {
        public string message;
        public double min;
        public double max;
        public bool skipMinMax;
    }
}
