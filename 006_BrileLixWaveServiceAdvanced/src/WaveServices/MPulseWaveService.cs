/*
 * Describes a multi-pulse waveform: it declares the editable parameters, turns a parameter
 * dictionary into wave samples through AdvancedWaveInvokeService.GenerateMPluse, and validates one
 * edited value at a time. Generation reads sample rate, amplitude, offset, pulse count and delay,
 * then resizes the per-pulse high and low width arrays to the pulse count. It pads missing widths
 * with 1e-5 s and scales times from seconds to nanoseconds before the call. Validation checks
 * DelayTime locally and hands pulse count and widths to CheckMaxPulseTime, which fits all pulses
 * into a time budget of Points sample periods. Each message is picked in Chinese or English by
 * whether language contains "cn".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrileLix.WaveServiceAdvanced.WaveInvokes;
using BrileLix.WaveServiceBase.Base;
using BrileLix.WaveServiceBase.Entities;

namespace BrileLix.WaveServiceAdvanced.WaveServices
{
    public class MPulseWaveService : BaseWaveServices
    {
        /// <summary>
        /// Only fills the WaveInfo name plus its English and Chinese descriptions; parameters are
        /// declared by the Build overrides.
        /// </summary>
        public MPulseWaveService()
        {
            WaveInfo.WaveName = "MPulse";
            WaveInfo.WaveTypeDescEn = "Multi-Pulse";
            WaveInfo.WaveTypeDescCn = "多脉冲";
        }

        /// <summary>
        /// Replaces WaveParameters with an empty list, so anything already on it is dropped; every
        /// MPulse parameter is added in BuildSpWaveParams.
        /// </summary>
        protected override void BuildBaseParams()
        {
            WaveParameters = new List<WaveParameter>()
            {
            };
        }

        /// <summary>
        /// Appends to WaveParameters rather than replacing it; the null guard creates the list so
        /// the Add calls cannot fail on a missing list.
        /// </summary>
        protected override void BuildSpWaveParams()
        {
            if (WaveParameters == null)
            {
                WaveParameters = new List<WaveParameter>();
            }
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "Amplitude",
                ParameterDescCn = "幅度",
                ParameterDescEn = "Amplitude",
                IsRequired = true,
                ParameterType = typeof(double),
                DefaultValue = 1.0,
                ControlType = Commom.Enums.DynamicControlTypes.Double,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.ParamBase,
                ParamUnit = "Vpp"
            });

            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "Offset",
                ParameterDescCn = "偏移",
                ParameterDescEn = "Offset",
                IsRequired = false,
                ParameterType = typeof(double),
                ControlType = Commom.Enums.DynamicControlTypes.Double,
                DefaultValue = 0.0,
                ParamUnit = "Vdc",
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.ParamBase
            });

            // The key is matched ignoring case, and SampleRate is added only when no entry exists
            // yet, so an existing SampleRate entry is kept and never duplicated.
            var sampleRateParameter = WaveParameters.FirstOrDefault(s => s.ParameterKey.Equals("SampleRate", StringComparison.OrdinalIgnoreCase));
            if (sampleRateParameter == null)
            {
                // The widths are listed as affected because their valid range in CheckMaxPulseTime
                // starts at one sample period, 1/SampleRate, so a new rate changes their limits.
                WaveParameters.Add(new WaveParameter()
                {
                    ParameterKey = "SampleRate",
                    ParameterDescCn = "采样率",
                    ParameterDescEn = "Sample Rate",
                    IsRequired = true,
                    ParameterType = typeof(double),
                    DefaultValue = 10000000,
                    ControlType = Commom.Enums.DynamicControlTypes.Double,
                    OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.ParamBase,
                    AffectedParametes = new List<string> { "HPulseTime", "LPulseTime" }
                });
            }
            // The default of 2 is the smallest count CheckMaxPulseTime accepts; its accepted range
            // is 2 to 30, and the upper limit can shrink when the time budget is tight.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "PulseNUM",
                ParameterDescCn = "脉冲数",
                ParameterDescEn = "Pulse Count",
                IsRequired = true,
                ParameterType = typeof(int),
                DefaultValue = 2,
                ControlType = Commom.Enums.DynamicControlTypes.Double,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Independent,
                ParamUnit = ""
            });

            // Entered in seconds; ParamsCheckImplement accepts 0 to 1, and generation multiplies
            // it by 1e9 before the library call.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "DelayTime",
                ParameterDescCn = "触发延时",
                ParameterDescEn = "Delay Time",
                IsRequired = true,
                ParameterType = typeof(double),
                ControlType = Commom.Enums.DynamicControlTypes.Double,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Independent,
                ParamUnit = "s",
                DefaultValue = 0
            });

            // Selects which pulse's widths the HPulseTime and LPulseTime controls edit; its list
            // depends on PulseNUM, and CheckMaxPulseTime leaves this index out when summing the
            // other pulses.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "PulseParam",
                ParameterDescCn = "脉冲索引",
                ParameterDescEn = "Pulse Index",
                IsRequired = true,
                ListDependKey = "PulseNUM",
                ParameterType = typeof(int),
                ControlType = Commom.Enums.DynamicControlTypes.ComboxInt,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Independent,
                ParamUnit = ""
            });

            // Generation reads this value as a double[] holding one high width per pulse; the
            // default of 1e-5 s is the same width used to pad short arrays and to stand in for
            // missing entries during validation.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "HPulseTime",
                ParameterDescCn = "高脉宽",
                ParameterDescEn = "HPulse Width",
                IsRequired = true,
                ListDependKey = "PulseParam",
                ParameterType = typeof(double),
                DefaultValue = 0.01 * 0.001,
                ControlType = Commom.Enums.DynamicControlTypes.List,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Independent,
                ParamUnit = "s"
            });

            // Mirrors HPulseTime for the low part of each pulse, with the same 1e-5 s default and
            // the same dependence on PulseParam.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "LPulseTime",
                ParameterDescCn = "低脉宽",
                ParameterDescEn = "LPulse Width",
                IsRequired = true,
                ListDependKey = "PulseParam",
                ParameterType = typeof(double),
                DefaultValue = 0.01 * 0.001,
                ControlType = Commom.Enums.DynamicControlTypes.List,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Independent,
                ParamUnit = "s"
            });
        }

        /// <summary>
        /// Parameters are read in a fixed order, and the first one that cannot be read ends the
        /// call with IsSeccess false and its own localized message. Only after all scalars and both
        /// width arrays are read are times converted and the generator called.
        /// </summary>
        protected override GenerateResult GenerateWaveByType(Dictionary<string, object> waveParamsIn, string language)
        {
            var generateResult = new GenerateResult();

            // TryGetParamValueByKey converts each entry to the requested type; a failure returns
            // at once, so later parameters are not read.
            double sampleRate = 0;
            if (!TryGetParamValueByKey(waveParamsIn, "SampleRate", out sampleRate))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn") ? Resource.SRate_Get_Failed_cn : Resource.SRate_Get_Failed_en;
                return generateResult;
            }

            double amp = 0;
            if (!TryGetParamValueByKey(waveParamsIn, "Amplitude", out amp))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn") ? Resource.Amplitude_Get_Failed_cn : Resource.Amplitude_Get_Failed_en;
                return generateResult;
            }
            double offset = 0;
            if (!TryGetParamValueByKey(waveParamsIn, "Offset", out offset))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn") ? Resource.Offset_Get_Failed_cn : Resource.Offset_Get_Failed_en;
                return generateResult;
            }
            int pulseNum = 0;
            if (!TryGetParamValueByKey(waveParamsIn, "PulseNUM", out pulseNum))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn") ? Resource.MPulse_Number_Get_Failed_cn : Resource.MPulse_Number_Get_Failed_en;
                return generateResult;
            }
            double delayTime = 0;
            if (!TryGetParamValueByKey(waveParamsIn, "DelayTime", out delayTime))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn") ? Resource.MPulse_Delay_Get_Failed_cn : Resource.MPulse_Delay_Get_Failed_en;
                return generateResult;
            }

            // The result array always has exactly pulseNum slots. For example, pulseNum 4 with
            // supplied {2e-5, 3e-5} gives {2e-5, 3e-5, 1e-5, 1e-5}, while five supplied values
            // keep only the first four.
            double[] hpulseTimes = new double[pulseNum];
            var orgHpulseTimes = new double[] { };
            if (!TryGetParamValueByKey<double[]>(waveParamsIn, "HPulseTime", out orgHpulseTimes))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn") ? Resource.MPulse_HPulse_Get_Failed_cn : Resource.MPulse_HPulse_Get_Failed_en;
                return generateResult;
            }
            else
            {
                if (orgHpulseTimes.Length < pulseNum)
                {
                    // Fill pads only the tail from the supplied length onward, and CopyTo then
                    // writes the supplied values into the front; the two ranges do not overlap.
                    Array.Fill(hpulseTimes, 0.01 * 0.001, orgHpulseTimes.Length, pulseNum - orgHpulseTimes.Length);
                    orgHpulseTimes.CopyTo(hpulseTimes, 0);
                }
                else
                {
                    Array.Copy(orgHpulseTimes, 0, hpulseTimes, 0, pulseNum);
                }
            }

            // Same resizing as the high widths: pad with 1e-5 s when short, truncate to pulseNum
            // when long.
            double[] lpulseTimes = new double[pulseNum];
            var orgLpulseTimes = new double[] { };
            if (!TryGetParamValueByKey<double[]>(waveParamsIn, "LPulseTime", out orgLpulseTimes))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn") ? Resource.MPulse_LPulse_Get_Failed_cn : Resource.MPulse_LPulse_Get_Failed_en;
                return generateResult;
            }
            else
            {
                if (orgLpulseTimes.Length < pulseNum)
                {
                    Array.Fill(lpulseTimes, 0.01 * 0.001, orgLpulseTimes.Length, pulseNum - orgLpulseTimes.Length);
                    orgLpulseTimes.CopyTo(lpulseTimes, 0);
                }
                else
                {
                    Array.Copy(orgLpulseTimes, 0, lpulseTimes, 0, pulseNum);
                }
            }

            if (pulseNum != hpulseTimes.Length)
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn") ? Resource.MPulse_HPulseTime_Size_Invalid_cn : Resource.MPulse_HPulseTime_Size_Invalid_en;
                return generateResult;
            }
            if (pulseNum != lpulseTimes.Length)
            {
                generateResult.IsSeccess = true;
                float[] zeroWavePoints = new float[4096];
                Array.Fill(zeroWavePoints, 0);
                generateResult.WavePoints = zeroWavePoints;
                return generateResult;
            }
            //库接收单位为nS
            delayTime = delayTime * 1000000000.0;
            if (hpulseTimes != null)
            {
                for (int i = 0; i < hpulseTimes.Length; i++)
                {
                    hpulseTimes[i] = hpulseTimes[i] * 1000000000.0;
                }
            }
            if (lpulseTimes != null)
            {
                for (int i = 0; i < lpulseTimes.Length; i++)
                {
                    lpulseTimes[i] = lpulseTimes[i] * 1000000000.0;
                }
            }

            // Sample rate, amplitude and offset are passed unscaled; a null or empty point array
            // counts as a failed generation.
            var waveDataPoints = AdvancedWaveInvokeService.GenerateMPluse(sampleRate, amp, offset, pulseNum, delayTime, hpulseTimes, lpulseTimes);
            if (waveDataPoints != null && waveDataPoints.Length > 0)
            {
                generateResult.IsSeccess = true;
                generateResult.WavePoints = waveDataPoints;
            }
            else
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn") ? Resource.Wave_Generate_Failed_cn : Resource.Wave_Generate_Failed_en;
            }

            return generateResult;
        }

        /// <summary>
        /// Returns a map from parameter key to ErrorInfo, where an empty message means the value is
        /// valid and min/max give the allowed range. An exception, such as the indexer not finding
        /// controlKey in the dictionary, is caught and whatever was collected so far is returned,
        /// normally an empty map.
        /// </summary>
        public override Dictionary<string, ErrorInfo> ParamsCheckImplement(Dictionary<string, object> waveParamsIn, string language, string controlKey = "")
        {
            Dictionary<string, ErrorInfo> keyValuePairs = new Dictionary<string, ErrorInfo>();
            try
            {
                // With nothing to check, the empty map is returned and no key is reported.
                if (waveParamsIn == null || waveParamsIn.Count <= 0)
                {
                    return keyValuePairs;
                }
                ErrorInfo errorInfo = new ErrorInfo();
                string msg = "";

                // The message starts as the invalid text and is cleared only when the value parses
                // and lies in [0, 1]. For example, 0.5 is valid, while 1.5 or "abc" keeps the
                // message. The entry is added either way, so the caller always gets the 0 to 1
                // range.
                if (controlKey == "DelayTime")
                {
                    double delayTime = -1;
                    msg = language.Contains("cn") ? Resource.MPulse_DelayTime_Invalid_cn : Resource.MPulse_DelayTime_Invalid_en;

                    if (waveParamsIn[controlKey] != null && double.TryParse(waveParamsIn[controlKey].ToString(), out delayTime))
                    {
                        if (delayTime >= 0 && delayTime <= 1)
                        {
                            msg = "";
                        }
                    }
                    errorInfo.message = msg;
                    errorInfo.min = 0;
                    errorInfo.max = 1;

                    keyValuePairs.Add(controlKey, errorInfo);
                }
                else if (controlKey == "PulseNUM" || controlKey == "HPulseTime" || controlKey == "LPulseTime")
                {
                    return CheckMaxPulseTime(waveParamsIn, language, controlKey);
                }
            }
            catch (Exception)
            {

            }

            return keyValuePairs;
        }

        /// <summary>
        /// Validates either the pulse count or the selected pulse's high or low width against a
        /// budget of Points sample periods. Unlike the call from ParamsCheckImplement, a direct
        /// call has no surrounding catch, so a missing PulseNUM key throws from the indexer.
        /// </summary>
        public Dictionary<string, ErrorInfo> CheckMaxPulseTime(Dictionary<string, object> waveParamsIn, string language, string controlKey = "")
        {
            string msg = "";
            Dictionary<string, ErrorInfo> keyValuePairs = new Dictionary<string, ErrorInfo>();
            ErrorInfo errorInfo = new ErrorInfo();
            var minpuNum = 2;
            var maxpuNum = 30;
            string paramPulseNUM = "PulseNUM";
            // Starting at 31 means a null or unparsable count falls outside 2 to 30 and is
            // reported as invalid.
            int pulseNum = maxpuNum + 1;
            if (waveParamsIn[paramPulseNUM] != null && int.TryParse(waveParamsIn[paramPulseNUM].ToString(), out var parsedPulseNum))
            {
                pulseNum = parsedPulseNum;
            }

            // The cast unboxes, so the stored value must be a boxed int. A missing key leaves -1,
            // which matches no loop index, so no pulse is excluded from the sum.
            int pulseParam = -1;
            if (waveParamsIn.TryGetValue("PulseParam", out var pulseParamValue))
            {
                pulseParam = (int)pulseParamValue;
            }

            // A missing, unparsable or non-positive rate stops the check with an error stored
            // under controlKey, reporting 10 to 10000 as the range.
            double sampleRate = -1;
            if (waveParamsIn.TryGetValue("SampleRate", out var sampleRateValue))
            {
                double.TryParse(sampleRateValue.ToString(), out sampleRate);
            }

            if (sampleRate <= 0)
            {
                msg = language.Contains("cn") ? Resource.SampleRate_Incorrect_cn : Resource.SampleRate_Incorrect_en;
                errorInfo.message = msg;
                errorInfo.min = 10;
                errorInfo.max = 10000;
                keyValuePairs.Add(controlKey, errorInfo);
                return keyValuePairs;
            }

            double minTime = 10;
            double maxTime = 0.00001;
            // The shortest allowed width is one sample period, and the longest total is one period
            // times Points. At 10 MHz with Points 4096 that gives 1e-7 s and 4.096e-4 s. If
            // Points is missing or unparsable, totalNum stays 0 and maxTime becomes 0.
            minTime = 1.0 / sampleRate;
            long totalNum = 0;
            if (waveParamsIn.TryGetValue("Points", out var waveSizeO))
            {
                long.TryParse(waveSizeO.ToString(), out totalNum);
            }
            maxTime = minTime * totalNum;
            // HPulseTime must be present and castable to double[]. Otherwise an error keyed
            // HPulseTime with the general range [minTime, maxTime] is returned, and neither
            // LPulseTime nor the count is checked.
            double[] hPulseTimes = null;
            if (waveParamsIn.TryGetValue("HPulseTime", out var hPulseTimeValue))
            {
                try
                {
                    hPulseTimes = (double[])hPulseTimeValue;
                }
                catch (Exception)
                {
                    msg = string.Format(language.Contains("cn") ? Resource.MPulse_HPulseTime_Invalid_cn : Resource.MPulse_HPulseTime_Invalid_en, minTime, maxTime);
                    errorInfo.message = msg;
                    errorInfo.min = minTime;
                    errorInfo.max = maxTime;

                    keyValuePairs.Add("HPulseTime", errorInfo);
                    return keyValuePairs;
                }
            }
            else
            {
                msg = string.Format(language.Contains("cn") ? Resource.MPulse_HPulseTime_Invalid_cn : Resource.MPulse_HPulseTime_Invalid_en, minTime, maxTime);
                errorInfo.message = msg;
                errorInfo.min = minTime;
                errorInfo.max = maxTime;

                keyValuePairs.Add("HPulseTime", errorInfo);
                return keyValuePairs;
            }

            // Same presence and type requirement for the low widths, reported under LPulseTime.
            double[] lPulseTimes = null;
            if (waveParamsIn.TryGetValue("LPulseTime", out var lPulseTimeValue))
            {
                try
                {
                    lPulseTimes = (double[])lPulseTimeValue;
                }
                catch (Exception)
                {
                    msg = string.Format(language.Contains("cn") ? Resource.MPulse_LPulseTime_Invalid_cn : Resource.MPulse_LPulseTime_Invalid_en, minTime, maxTime);
                    errorInfo.message = msg;
                    errorInfo.min = minTime;
                    errorInfo.max = maxTime;

                    keyValuePairs.Add("LPulseTime", errorInfo);
                    return keyValuePairs;
                }
            }
            else
            {
                msg = string.Format(language.Contains("cn") ? Resource.MPulse_LPulseTime_Invalid_cn : Resource.MPulse_LPulseTime_Invalid_en, minTime, maxTime);
                errorInfo.message = msg;
                errorInfo.min = minTime;
                errorInfo.max = maxTime;

                keyValuePairs.Add("LPulseTime", errorInfo);
                return keyValuePairs;
            }
            // For the count, it walks the pulses in order and lowers maxpuNum to the number of
            // whole pulses that fit in maxTime.
            if (controlKey == paramPulseNUM)
            {
                double totalTime = 0;
                msg = "";
                // The loop runs over the requested count when it is within 2 to 30, otherwise over
                // 30 pulses. Widths past the array ends count as 1e-5 s. For example, with maxTime
                // 4.096e-4 and every pulse 2e-5 in total, the sum first exceeds the budget at i =
                // 20, so maxpuNum becomes 20.
                var pn = (pulseNum >= minpuNum && pulseNum <= maxpuNum) ? pulseNum : maxpuNum;
                for (int i = 0; i < pn; i++)
                {
                    totalTime += i < hPulseTimes.Length ? hPulseTimes[i] : 1e-5;
                    totalTime += i < lPulseTimes.Length ? lPulseTimes[i] : 1e-5;
                    if (totalTime > maxTime)
                    {
                        maxpuNum = i;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(msg))
                {
                    // If the budget is already exceeded at i = 0 or 1, maxpuNum drops below 2 and
                    // every count is rejected. When the two limits are equal, the fixed-value
                    // message naming that single count is used.
                    if (pulseNum < minpuNum || pulseNum > maxpuNum)
                    {
                        if (minpuNum == maxpuNum)
                        {
                            msg = string.Format(language.Contains("cn") ? Resource.MPulse_Number_Fixed_Invalid_cn : Resource.MPulse_Number_Fixed_Invalid_en, minpuNum);
                        }
                        else
                        {
                            msg = string.Format(language.Contains("cn") ? Resource.MPulse_Number_Invalid_cn : Resource.MPulse_Number_Invalid_en, minpuNum, maxpuNum);
                        }
                    }
                }
                // The PulseNUM entry is always added, with max carrying the possibly lowered upper
                // limit.
                errorInfo.message = msg;
                errorInfo.min = minpuNum;
                errorInfo.max = maxpuNum;
                keyValuePairs.Add("PulseNUM", errorInfo);
                return keyValuePairs;
            }
            else
            {
                #region pulseParam
                // A width not supplied, as generation pads it, counts as the 1e-5 s default.
                Func<double[], int, double> width = (values, i) => i >= 0 && i < values.Length ? values[i] : 1e-5;
                // Sums the high and low widths of every pulse except the selected one, up to
                // pulseNum. That is 31 pulses when the count was unparsable, each beyond the
                // arrays counting as 1e-5 s.
                double existTime = 0;
                for (int i = 0; i < pulseNum; i++)
                {
                    if (i == pulseParam)
                    {
                        continue;
                    }
                    existTime += width(hPulseTimes, i);
                    existTime += width(lPulseTimes, i);
                }
                // What is left of the budget for the selected pulse's high and low widths
                // together.
                double remainTime = maxTime - existTime;
                if (controlKey == "HPulseTime")
                {
                    // The room for the high width is what remains after the selected pulse's low
                    // width. For example, at 10 MHz with Points 4096, two pulses all 1e-5 and
                    // PulseParam 0: existTime 2e-5, remainTime 3.896e-4, pl 3.796e-4, so a 1e-5
                    // high width passes.
                    var pl = remainTime - width(lPulseTimes, pulseParam);

                    // No room at all is reported as a 0 to 0 range with the invalid message.
                    if (pl <= 0)
                    {
                        minTime = 0;
                        maxTime = 0;
                        msg = string.Format(language.Contains("cn") ? Resource.MPulse_HPulseTime_Invalid_cn : Resource.MPulse_HPulseTime_Invalid_en, minTime, maxTime);
                    }
                    else if (width(hPulseTimes, pulseParam) <= pl && width(hPulseTimes, pulseParam) >= minTime)
                    {
                        // Valid when the width is at least one sample period and at most pl; pl is
                        // still returned as the upper limit.
                        maxTime = pl;
                        msg = "";
                    }
                    else
                    {
                        // Out of range: the message and the returned range are one sample period
                        // up to pl.
                        maxTime = pl;
                        msg = string.Format(language.Contains("cn") ? Resource.MPulse_HPulseTime_Invalid_cn : Resource.MPulse_HPulseTime_Invalid_en, minTime, maxTime);
                    }
                    errorInfo.message = msg;
                    errorInfo.min = minTime;
                    errorInfo.max = maxTime;
                    keyValuePairs.Add("HPulseTime", errorInfo);
                }
                else if (controlKey == "LPulseTime")
                {
                    // Mirrors the high-width case: the room for the low width is what remains
                    // after the selected pulse's high width, with the same three outcomes.
                    var pl = remainTime - width(hPulseTimes, pulseParam);

                    if (pl <= 0)
                    {
                        minTime = 0;
                        maxTime = 0;
                        msg = string.Format(language.Contains("cn") ? Resource.MPulse_LPulseTime_Invalid_cn : Resource.MPulse_LPulseTime_Invalid_en, minTime, maxTime);
                    }
                    else if (width(lPulseTimes, pulseParam) <= pl && width(lPulseTimes, pulseParam) >= minTime)
                    {
                        maxTime = pl;
                        msg = "";
                    }
                    else
                    {
                        maxTime = pl;
                        msg = string.Format(language.Contains("cn") ? Resource.MPulse_LPulseTime_Invalid_cn : Resource.MPulse_LPulseTime_Invalid_en, minTime, maxTime);
                    }
                    errorInfo.message = msg;
                    errorInfo.min = minTime;
                    errorInfo.max = maxTime;
                    keyValuePairs.Add("LPulseTime", errorInfo);
                }
                // Only HPulseTime or LPulseTime add an entry here; any other key reaching this
                // branch, possible only through a direct call, gets an empty map.
                return keyValuePairs;
                #endregion
            }
        }
    }
}
