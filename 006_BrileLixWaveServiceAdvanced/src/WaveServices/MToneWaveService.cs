/*
 * Defines the parameter set for a multi-tone wave, checks one edited parameter at a time, and
 * turns a dictionary of parameter values into sample points through
 * AdvancedWaveInvokeService.GenerateMTone. The parameter definitions link keys through
 * AffectedParametes and ListDependKey, and ParamsCheckImplement follows the same links. The
 * MToneStart limit comes from SampleRate, and the MToneNum limit comes from the start frequency
 * and the tone spacing. The per-tone gain, phase and status arrays are indexed by ToneParam.
 * Generation reads every value in a fixed order, stops at the first one it cannot read, and trims
 * the per-tone arrays to the tone count before generating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrileLix.Commom.Enums;
using BrileLix.WaveServiceAdvanced.WaveInvokes;
using BrileLix.WaveServiceBase.Base;
using BrileLix.WaveServiceBase.Entities;

namespace BrileLix.WaveServiceAdvanced.WaveServices
{
    /// <summary>
    /// 多音
    /// </summary>
    public class MToneWaveService : BaseWaveServices
    {
        /// <summary>
        /// Sets the internal name "MTone" and the English and Chinese display descriptions on the
        /// WaveInfo object inherited from the base class.
        /// </summary>
        public MToneWaveService()
        {
            WaveInfo.WaveName = "MTone";
            WaveInfo.WaveTypeDescEn = "Multi-Tone";
            WaveInfo.WaveTypeDescCn = "多音";
        }

        /// <summary>
        /// Replaces the parameter list with a new empty list. After this call, nothing remains from
        /// an earlier build, and BuildSpWaveParams supplies every entry this service declares.
        /// </summary>
        protected override void BuildBaseParams()
        {
            WaveParameters = new List<WaveParameter>();
        }

        /// <summary>
        /// Appends this wave's parameters in display order. If the list does not exist yet, it is
        /// created first, so this method works whether or not BuildBaseParams ran before it.
        /// Points, Amplitude, Offset and SampleRate use the Normal option type, and everything from
        /// BaseAmplitude onward uses Special.
        /// </summary>
        protected override void BuildSpWaveParams()
        {
            if (WaveParameters == null)
            {
                WaveParameters = new List<WaveParameter>();
            }

            // Points is a required integer with no default value. GenerateWaveByType reads it
            // through TryGetBaseWaveSize rather than by key.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "Points",
                ParameterDescCn = "点数",
                ParameterDescEn = "Points",
                IsRequired = true,
                ParameterType = typeof(int),
                ControlType = DynamicControlTypes.LongTextBox,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Normal
            });

            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "Amplitude",
                ParameterDescCn = "幅度",
                ParameterDescEn = "Amplitude",
                IsRequired = true,
                ParameterType = typeof(double),
                DefaultValue = 1.0,
                ControlType = DynamicControlTypes.LongTextBox,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Normal,
                ParamUnit = "Vpp",
            });

            // Offset is the only parameter here declared as not required. It defaults to 0.0 Vdc,
            // but GenerateWaveByType still fails if the value cannot be read.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "Offset",
                ParameterDescCn = "偏移",
                ParameterDescEn = "Offset",
                IsRequired = false,
                ParameterType = typeof(double),
                ControlType = DynamicControlTypes.LongTextBox,
                DefaultValue = 0.0,
                ParamUnit = "Vdc",
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Normal,
            });

            // The key is matched case-insensitively. If a SampleRate entry is already in the list,
            // it is kept and no second one is added. In that case, the AffectedParametes link to
            // MToneStart below exists only on the entry this method creates.
            var sRateParams = WaveParameters.FirstOrDefault(s => s.ParameterKey.Equals("SampleRate", StringComparison.OrdinalIgnoreCase));
            if (sRateParams == null)
            {
                // SampleRate is linked to MToneStart because the largest accepted start frequency
                // is SampleRate / 2.5 in ParamsCheckImplement.
                WaveParameters.Add(new WaveParameter()
                {
                    ParameterKey = "SampleRate",
                    ParameterDescCn = "采样率",
                    ParameterDescEn = "Sample Rate",
                    IsRequired = true,
                    ParameterType = typeof(double),
                    DefaultValue = 1000000,
                    ControlType = DynamicControlTypes.LongTextBox,
                    OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Normal,
                    AffectedParametes = new List<string>() { "MToneStart" },
                });
            }

            // BaseAmplitude is validated against the current Amplitude value. It must lie between
            // 0.02 and Amplitude, so with Amplitude 5 the accepted range is 0.02 to 5.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "BaseAmplitude",
                ParameterDescCn = "基准幅度",
                ParameterDescEn = "Reference Amp",
                IsRequired = true,
                ParameterType = typeof(double),
                DefaultValue = 1.0,
                ControlType = DynamicControlTypes.LongTextBox,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Special,
                ParamUnit = "Vpp",
            });

            // MToneStart is linked to MToneSpace, and MToneSpace is linked to MToneNum. Together
            // with SampleRate, this forms the chain SampleRate → MToneStart → MToneSpace →
            // MToneNum.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "MToneStart",
                ParameterDescCn = "起始频率",
                ParameterDescEn = "Start Freq",
                IsRequired = true,
                ParameterType = typeof(double),
                DefaultValue = 10000,
                ControlType = DynamicControlTypes.LongTextBox,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Special,
                ParamUnit = "Hz",
                AffectedParametes = new List<string>() { "MToneSpace" },
            });

            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "MToneSpace",
                ParameterDescCn = "音调间距",
                ParameterDescEn = "Tone Spacing",
                DefaultValue = 1000,
                IsRequired = true,
                ParameterType = typeof(double),
                ControlType = DynamicControlTypes.LongTextBox,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Special,
                ParamUnit = "Hz",
                AffectedParametes = new List<string>() { "MToneNum" },
            });

            // MToneNum is accepted from 1 to 30 tones. Its upper limit shrinks further when the
            // start frequency and spacing leave room for fewer tones.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "MToneNum",
                ParameterDescCn = "音调数",
                ParameterDescEn = "Tone Count",
                IsRequired = true,
                ParameterType = typeof(int),
                DefaultValue = 2,
                ControlType = DynamicControlTypes.LongTextBox,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Special,
                ParamUnit = "",
            });

            // ToneParam depends on MToneNum and is shown as a TriggerChart control. Its integer
            // value is the index that ParamsCheckImplement uses to pick one element of the
            // MToneDB, MTonePhase and MToneStatus arrays.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "ToneParam",
                ParameterDescCn = "音调索引",
                ParameterDescEn = "Tone Index",
                IsRequired = true,
                ListDependKey = "MToneNum",
                ParameterType = typeof(int),
                ControlType = DynamicControlTypes.TriggerChart,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Special,
                ParamUnit = "",
            });

            // MToneDB, MTonePhase and MToneStatus are per-tone lists tied to ToneParam. Gain is
            // accepted from -20 to 0 dB, phase from 0 to 359.99 degrees, and status is 0 or 1.
            // Here, status defaults to 1.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "MToneDB",
                ParameterDescCn = "增益",
                ParameterDescEn = "Gain",
                IsRequired = true,
                ListDependKey = "ToneParam",
                DefaultValue = 0.0,
                ParameterType = typeof(double),
                ControlType = DynamicControlTypes.ListField,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Special,
                ParamUnit = "dB",
            });

            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "MTonePhase",
                ParameterDescCn = "相位",
                ParameterDescEn = "Phase",
                IsRequired = true,
                ListDependKey = "ToneParam",
                DefaultValue = 0.0,
                ParameterType = typeof(double),
                ControlType = DynamicControlTypes.ListField,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Special,
                ParamUnit = "°",
            });

            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "MToneStatus",
                ParameterDescCn = "状态",
                ParameterDescEn = "Status",
                IsRequired = true,
                ListDependKey = "ToneParam",
                DefaultValue = 1,
                ParameterType = typeof(int),
                ControlType = DynamicControlTypes.ListField,
                OptionType = WaveServiceBase.Enums.ParamOptionTypeEm.Special,
                ParamUnit = "",
            });
        }

        /// <summary>
        /// Reads points, sample rate, amplitude, offset, base amplitude, tone count, start
        /// frequency, spacing, and the three per-tone arrays, in that order. It returns a failed
        /// result whose message names the first value that could not be read. Values are not
        /// range-checked here; that happens in ParamsCheckImplement.
        /// </summary>
        protected override GenerateResult GenerateWaveByType(Dictionary<string, object> waveParamsIn, string language)
        {
            GenerateResult result = new GenerateResult();
            int points = 0;
            if (!TryGetBaseWaveSize(waveParamsIn, out points))
            {
                result.IsSeccess = false;
                // Any language string containing "cn" selects the Chinese resource message; every
                // other string selects the English one. The same test is used for each message in
                // this file.
                result.ErrMsg = language.Contains("cn") ? Resource.Points_Get_Failed_cn : Resource.Points_Get_Failed_en;
                return result;
            }

            double sampleRate = 0.0;
            if (!TryGetParamValueByKey(waveParamsIn, "SampleRate", out sampleRate))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.SRate_Get_Failed_cn : Resource.SRate_Get_Failed_en;
                return result;
            }


            double ampltude = 0.0;
            if (!TryGetParamValueByKey(waveParamsIn, "Amplitude", out ampltude))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.Amplitude_Get_Failed_cn : Resource.Amplitude_Get_Failed_en;
                return result;
            }

            double offset = 0.0;
            if (!TryGetParamValueByKey(waveParamsIn, "Offset", out offset))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.Offset_Get_Failed_cn : Resource.Offset_Get_Failed_en;
                return result;
            }

            double baseAmp = 0.0;
            if (!TryGetParamValueByKey(waveParamsIn, "BaseAmplitude", out baseAmp))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.Base_Amplitude_Get_Failed_cn : Resource.Base_Amplitude_Get_Failed_en;
                return result;
            }

            int nMToneNum = 0;
            if (!TryGetParamValueByKey(waveParamsIn, "MToneNum", out nMToneNum))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.MTone_Number_Get_Failed_cn : Resource.MTone_Number_Get_Failed_en;
                return result;
            }
            double dMToneStart = 0.0;
            if (!TryGetParamValueByKey(waveParamsIn, "MToneStart", out dMToneStart))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.MTone_Start_Get_Failed_cn : Resource.MTone_Start_Get_Failed_en;
                return result;
            }
            double dMToneSpace = 0.0;
            if (!TryGetParamValueByKey(waveParamsIn, "MToneSpace", out dMToneSpace))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.MTone_Space_Get_Failed_cn : Resource.MTone_Space_Get_Failed_en;
                return result;
            }
            // The out arguments replace these arrays, so the lengths compared below are those of
            // the arrays returned for the keys, not the tone count.
            double[] dMToneDB = new double[nMToneNum];
            if (!TryGetParamValueByKey(waveParamsIn, "MToneDB", out dMToneDB))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.MTone_Gain_Get_Failed_cn : Resource.MTone_Gain_Get_Failed_en;
                return result;
            }
            double[] dMTonePhase = new double[nMToneNum];
            if (!TryGetParamValueByKey(waveParamsIn, "MTonePhase", out dMTonePhase))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.MTone_Phase_Get_Failed_cn : Resource.MTone_Phase_Get_Failed_en;
                return result;
            }
            int[] nMToneStatus = new int[nMToneNum];
            if (!TryGetParamValueByKey(waveParamsIn, "MToneStatus", out nMToneStatus))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.MTone_Status_Get_Failed_cn : Resource.MTone_Status_Get_Failed_en;
                return result;
            }

            // If any per-tone list has fewer entries than the tone count, generation fails; the
            // all-zero samples are not a wave.
            if (nMToneNum > dMToneDB.Length || nMToneNum > dMTonePhase.Length || nMToneNum > nMToneStatus.Length)
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.Wave_Generate_Failed_cn : Resource.Wave_Generate_Failed_en;
                result.WavePoints = new float[points];
                Array.Fill(result.WavePoints, 0.0f);
                return result;
            }

            // Each per-tone array longer than the tone count is cut down to its first nMToneNum
            // entries. For example, five gains with three tones keeps gains 0, 1 and 2. After this
            // step and the length check above, all three arrays have exactly nMToneNum elements.
            if (nMToneNum < dMToneDB.Length)
            {
                var tempDb = new double[nMToneNum];
                Array.Copy(dMToneDB, tempDb, nMToneNum);
                dMToneDB = tempDb;
            }

            if (nMToneNum < dMTonePhase.Length)
            {
                var tempPhase = new double[nMToneNum];
                Array.Copy(dMTonePhase, tempPhase, nMToneNum);
                dMTonePhase = tempPhase;
            }

            if (nMToneNum < nMToneStatus.Length)
            {
                var tempStatus = new int[nMToneNum];
                Array.Copy(nMToneStatus, tempStatus, nMToneNum);
                nMToneStatus = tempStatus;
            }

            // The arguments are passed positionally, so the order here (points, rate, amplitude,
            // base amplitude, offset, count, start, spacing, gains, phases, statuses) must match
            // the GenerateMTone signature. Note that offset comes after base amplitude.
            var wavePoints = AdvancedWaveInvokeService.GenerateMTone(
                points,
                sampleRate,
                ampltude,
                baseAmp,
                offset,
                nMToneNum,
                dMToneStart,
                dMToneSpace,
                dMToneDB,
                dMTonePhase,
                nMToneStatus);

            // A null or empty sample array counts as a failed generation, and WavePoints is left
            // unset in that case.
            if (wavePoints != null && wavePoints.Length > 0)
            {
                result.IsSeccess = true;
                result.WavePoints = wavePoints;
            }
            else
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.Wave_Generate_Failed_cn : Resource.Wave_Generate_Failed_en;
            }

            return result;
        }

        /// <summary>
        /// Validates the single parameter named by controlKey. For BaseAmplitude, MToneDB,
        /// MTonePhase, MToneStatus, MToneStart, MToneSpace and MToneNum, it returns a dictionary
        /// with exactly one entry keyed by controlKey. That entry's message is empty when the value
        /// passes, and min and max usually carry the accepted range. For any other key, including
        /// the default empty string, the method returns an empty dictionary.
        /// </summary>
        public override Dictionary<string, ErrorInfo> ParamsCheckImplement(Dictionary<string, object> waveParamsIn, string language, string controlKey = "")
        {
            Dictionary<string, ErrorInfo> errInfos = new Dictionary<string, ErrorInfo>();
            // With no values at all, nothing is checked and an empty dictionary is returned, which
            // reports no errors.
            if (waveParamsIn == null || waveParamsIn.Count <= 0)
            {
                return errInfos;
            }

            // A single ErrorInfo instance is filled and added by whichever branch runs. Each
            // branch returns straight away, so no two entries share it.
            ErrorInfo msg = new ErrorInfo();
            string errMsg = "";

            double amplitudeTemp = -1.0;
            double ampltude = -1.0;

            // BaseAmplitude is checked against the Amplitude value in the same dictionary.
            // Amplitude must parse and be greater than 0 and at most 20, otherwise the entry
            // reports the amplitude as incorrect, with no range set.
            if (controlKey == "BaseAmplitude")
            {
                //幅度值
                if (waveParamsIn.TryGetValue("Amplitude", out object _objResultAmplitude))
                {
                    if (_objResultAmplitude != null && double.TryParse(_objResultAmplitude.ToString(), out amplitudeTemp))
                    {
                        //幅度初步检查
                        ampltude = (amplitudeTemp > 0 && amplitudeTemp <= 20) ? amplitudeTemp : ampltude;
                    }
                }

                if (ampltude <= 0)
                {
                    errMsg = language.Contains("cn") ? Resource.Amplitude_Incorrect_cn : Resource.Amplitude_Incorrect_en;
                    msg.message = errMsg;
                    errInfos.Add(controlKey, msg);
                    return errInfos;
                }

                // The invalid message is formatted with the current amplitude and is cleared only
                // when the base amplitude parses and lies in [0.02, amplitude]. With amplitude 2,
                // a base of 0.01 or 2.5 keeps the message, while 1.5 clears it.
                errMsg = string.Format(language.Contains("cn") ? Resource.BaseAmplitude_Invalid_cn : Resource.BaseAmplitude_Invalid_en, ampltude);
                double baseAmplitude = -1.0;

                if (waveParamsIn.TryGetValue(controlKey, out object _value))
                {
                    if (_value != null && double.TryParse(_value.ToString(), out baseAmplitude))
                    {
                        if (baseAmplitude >= 0.02 && baseAmplitude <= ampltude)
                        {
                            errMsg = "";
                        }
                    }
                }


                msg.message = errMsg;
                msg.min = 0.02;
                msg.max = ampltude;
                errInfos.Add(controlKey, msg);
                return errInfos;
            }
            else if (controlKey == "MToneDB")
            {
                // The MToneDB value must be a double array and ToneParam must be an int. A failed
                // cast or an index outside the array throws, the empty catch swallows it, and the
                // entry keeps the invalid message.
                errMsg = language.Contains("cn") ? Resource.MTone_Gain_Invalid_cn : Resource.MTone_Gain_Invalid_en;
                double mtoneDb = -1.0;
                try
                {
                    if (waveParamsIn.TryGetValue(controlKey, out object _value))
                    {
                        var valueList = (double[])_value;
                        if (waveParamsIn.TryGetValue("ToneParam", out object toneIndex))
                        {
                            int index = (int)toneIndex;
                            // The text of the selected gain must be an optional minus sign, one or
                            // two integer digits, and up to six decimals, and then lie in [-20,
                            // 0]. For example, -3.5 passes, -25 matches the pattern but fails the
                            // range, and -100 fails the pattern.
                            if (System.Text.RegularExpressions.Regex.IsMatch(valueList[index].ToString(), "^(-?\\d{1,2})(\\.\\d{1,6})?$"))
                            {
                                if (waveParamsIn[controlKey] != null && double.TryParse(valueList[index].ToString(), out mtoneDb))
                                {
                                    if (mtoneDb >= -20 && mtoneDb <= 0)
                                    {
                                        errMsg = "";
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }

                msg.message = errMsg;
                msg.min = -20;
                msg.max = 0;
                errInfos.Add(controlKey, msg);
                return errInfos;
            }
            else if (controlKey == "MTonePhase")
            {
                // Phase uses the same array-and-index lookup as gain, with failures likewise
                // swallowed by the catch. The text must be one to three unsigned digits with up to
                // two decimals and lie in [0, 359.99], so 360 matches the pattern but is rejected
                // by the range.
                errMsg = language.Contains("cn") ? Resource.MTone_Phase_Invalid_cn : Resource.MTone_Phase_Invalid_en;

                double mtonePhase = -1.0;
                try
                {
                    if (waveParamsIn.TryGetValue(controlKey, out object _value))
                    {
                        var valueList = (double[])_value;

                        if (waveParamsIn.TryGetValue("ToneParam", out object toneIndex))
                        {
                            int index = (int)toneIndex;
                            if (waveParamsIn[controlKey] != null && System.Text.RegularExpressions.Regex.IsMatch(valueList[index].ToString(),
                                "^(\\d{1,3})(\\.\\d{1,2})?$"))
                            {
                                if (double.TryParse(valueList[index].ToString(), out mtonePhase))
                                {
                                    if (mtonePhase >= 0 && mtonePhase <= 359.99)
                                    {
                                        errMsg = "";
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }

                msg.message = errMsg;
                msg.min = 0;
                msg.max = 359.99;
                errInfos.Add(controlKey, msg);
                return errInfos;
            }
            else if (controlKey == "MToneStatus")
            {
                // Status is read from an int array at the ToneParam index, and only 0 or 1 clears
                // the message. A cast or index failure leaves the invalid message.
                errMsg = language.Contains("cn") ? Resource.MTone_Status_Invalid_cn : Resource.MTone_Status_Invalid_en;

                long status = -1;
                try
                {
                    if (waveParamsIn.TryGetValue(controlKey, out object _value))
                    {
                        var valueList = (int[])_value;

                        if (waveParamsIn.TryGetValue("ToneParam", out object toneIndex))
                        {
                            int index = (int)toneIndex;
                            if (waveParamsIn[controlKey] != null && long.TryParse(valueList[index].ToString(), out status))
                            {
                                if (status >= 0 && status <= 1)
                                {
                                    errMsg = "";
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }

                msg.message = errMsg;
                msg.min = 0;
                msg.max = 1;
                errInfos.Add(controlKey, msg);
                return errInfos;
            }

            // MToneStart ≤ (SampleRate ÷ 2.5)
            double sampleRate = -1;
            // SampleRate is accepted only from 1,000 to 50,000,000. Any other or unparsable value
            // leaves sampleRate at -1, which the later checks treat as rejected.
            double sampleRateTemp = -1;
            if (waveParamsIn.TryGetValue("SampleRate", out object _objResultSampleRate))
            {
                if (_objResultSampleRate != null && double.TryParse(_objResultSampleRate.ToString(), out sampleRateTemp))
                {
                    sampleRate = (sampleRateTemp >= 1000 && sampleRateTemp <= 50 * 1000 * 1000) ? sampleRateTemp : sampleRate;
                }
            }

            // This is the upper limit for MToneStart: SampleRate / 2.5. For
            // example, 1,000,000 gives 400,000. If SampleRate was rejected it stays at -1, so this
            // becomes -0.4 and no start value can pass.
            var maxStartFreq = sampleRate / 2.5;

            double mToneStart = -1;
            double mToneStartTemp = -1;
            if (waveParamsIn.TryGetValue("MToneStart", out object _objResultMToneStart))
            {
                // The start frequency text must be one to nine unsigned digits with up to six
                // decimals. A negative or exponent-formatted value fails before parsing.
                if (_objResultMToneStart != null && System.Text.RegularExpressions.Regex.IsMatch(_objResultMToneStart.ToString(), "^(\\d{1,9})(\\.\\d{1,6})?$"))
                {
                    if (_objResultMToneStart != null && double.TryParse(_objResultMToneStart.ToString(), out mToneStartTemp))
                    {
                        // The start frequency is accepted when it is at least 400 and at most
                        // maxStartFreq. With sample rate 1,000,000 the window is 400 to 400,000,
                        // so 10,000 is kept and 500,000 falls back to -1.
                        mToneStart = (mToneStartTemp >= 400 && sampleRate > 0 && mToneStartTemp <= maxStartFreq) ? mToneStartTemp : mToneStart;
                    }
                }
            }

            if (controlKey == "MToneStart")
            {
                // When the sample rate is rejected, the MToneStart entry reports the sample rate
                // error and gives the sample rate range, 1,000 to 50,000,000, as min and max.
                if (sampleRate < 0)
                {
                    errMsg = language.Contains("cn") ? Resource.SRate_Incorrect_cn : Resource.SRate_Incorrect_en;
                    msg.message = errMsg;
                    msg.min = 1 * 1000;
                    msg.max = 50 * 1000 * 1000;
                    errInfos.Add(controlKey, msg);
                    return errInfos;
                }
                else
                {
                    // A valid sample rate is at least 1,000, so maxStartFreq is at least 400. At
                    // exactly 1,000 it equals 400, the formatted range would collapse to a single
                    // value, and the fixed message is used instead.
                    if (maxStartFreq > 400)
                    {
                        errMsg = string.Format(language.Contains("cn") ? Resource.MTone_Start_Invalid_cn : Resource.MTone_Start_Invalid_en, maxStartFreq);
                    }
                    else
                    {
                        errMsg = language.Contains("cn") ? Resource.MTone_Start_Invalid_Fix_cn : Resource.MTone_Start_Invalid_Fix_en;
                    }

                    // mToneStart is already -1 unless it passed the same window, so this repeats
                    // that test to decide whether the message is cleared.
                    if (mToneStart >= 400 && mToneStart <= maxStartFreq)
                    {
                        errMsg = "";
                    }

                    msg.message = errMsg;
                    msg.min = 400;
                    msg.max = maxStartFreq;
                    errInfos.Add(controlKey, msg);
                    return errInfos;
                }
            }

            // Spacing uses the same digit pattern as the start frequency and is accepted from
            // 1,000 Hz to 50,000,000 Hz. Otherwise it stays at -1.
            double dMToneSpace = -1;
            double dMToneSpaceTemp = -1;
            if (waveParamsIn.TryGetValue("MToneSpace", out object _objResultMToneSpace))
            {
                if (_objResultMToneSpace != null && System.Text.RegularExpressions.Regex.IsMatch(_objResultMToneSpace.ToString(), "^(\\d{1,9})(\\.\\d{1,6})?$"))
                {
                    if (_objResultMToneSpace != null && double.TryParse(_objResultMToneSpace.ToString(), out dMToneSpaceTemp))
                    {
                        dMToneSpace = (dMToneSpaceTemp >= 1000 && dMToneSpaceTemp <= 50 * 1000 * 1000) ? dMToneSpaceTemp : dMToneSpace;
                    }
                }
            }

            // The spacing check does not depend on the start frequency or the sample rate. Its
            // range is fixed at 1,000 to 50,000,000.
            if (controlKey == "MToneSpace")
            {
                double maxFreq = 50 * 1000 * 1000;
                errMsg = string.Format(language.Contains("cn") ? Resource.MTone_Space_Invalid_cn : Resource.MTone_Space_Invalid_en, maxFreq);

                if (dMToneSpace >= 1000 && dMToneSpace <= maxFreq)
                {
                    errMsg = "";
                }

                msg.message = errMsg;
                msg.min = 1000;
                msg.max = maxFreq;
                errInfos.Add(controlKey, msg);
                return errInfos;
            }

            // The tone count must parse as an integer from 1 to 30, otherwise it stays at -1 and
            // fails the final test below.
            int nMToneNum = -1;
            int nMToneNumTemp = -1;
            if (waveParamsIn.TryGetValue("MToneNum", out object _objResultMToneNum))
            {
                if (_objResultMToneNum != null && int.TryParse(_objResultMToneNum.ToString(), out nMToneNumTemp))
                {
                    nMToneNum = (nMToneNumTemp >= 1 && nMToneNumTemp <= 30) ? nMToneNumTemp : nMToneNum;
                }
            }

            if (controlKey == "MToneNum")
            {
                // The tone count limit is computed from the start frequency and the spacing. If
                // either is invalid, the entry names that parameter instead, with no range set.
                if (!(mToneStart >= 400 && mToneStart <= maxStartFreq))
                {
                    errMsg = language.Contains("cn") ? Resource.MTone_Start_Incorrect_cn : Resource.MTone_Start_Incorrect_en;
                    msg.message = errMsg;
                    errInfos.Add(controlKey, msg);
                    return errInfos;
                }

                if (!(dMToneSpace >= 1000 && dMToneSpace <= 50 * 1000 * 1000))
                {
                    errMsg = language.Contains("cn") ? Resource.MTone_Space_Incorrect_cn : Resource.MTone_Space_Incorrect_en;
                    msg.message = errMsg;
                    errInfos.Add(controlKey, msg);
                    return errInfos;
                }

                // The maximum tone count is the number of tones that fit from the start frequency
                // up to maxStartFreq, truncated and capped at 30. With rate 10,000 (limit 4,000),
                // start 1,000 and spacing 1,000, it is 3 + 1 = 4. With rate 1,000,000, start
                // 10,000 and spacing 1,000, it is 391, capped to 30.
                long maxTone = (long)((maxStartFreq - mToneStart) / dMToneSpace + 1);
                maxTone = Math.Min(maxTone, 30);
                string errMsgTemp = "";
                // When only one tone fits, for example when the start frequency equals
                // maxStartFreq, the message without a formatted range is used.
                if (maxTone > 1)
                {
                    errMsgTemp = string.Format(language.Contains("cn") ? Resource.MTone_Number_Invalid_cn : Resource.MTone_Number_Invalid_en, maxTone);
                }
                else
                {
                    errMsgTemp = language.Contains("cn") ? Resource.MTone_Number_Invalid_Same_cn : Resource.MTone_Number_Invalid_Same_en;
                }

                // A count of -1 from a failed parse fails the "greater than 0" test, so it gets
                // the range message like any count above maxTone.
                errMsg = (nMToneNum > 0 && nMToneNum <= maxTone) ? "" : errMsgTemp;

                msg.message = errMsg;
                msg.min = 1;
                msg.max = maxTone;
                errInfos.Add(controlKey, msg);
                return errInfos;
            }

            // Reached only for keys without their own branch. The values parsed above are
            // discarded and no entry is added.
            return errInfos;
        }
    }
}
