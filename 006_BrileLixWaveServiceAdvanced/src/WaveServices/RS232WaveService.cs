/*
 * Describes the RS232 serial waveform to the parameter framework and builds it on request.
 * BuildSpWaveParams declares the amplitude, offset, sample rate, baud rate, frame format and data
 * parameters. GenerateWaveByType reads them back by the same keys, converts the hex data text into
 * signed bytes and passes everything to AdvancedWaveInvokeService.GenerateRS232.
 * ParamsCheckImplement validates one control at a time: it checks the data text's hex form and
 * length, and keeps the baud rate between 500 and half of an accepted sample rate. The keys are
 * shared strings, so renaming one on the declaration side breaks extraction and checking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using BrileLix.Commom.Enums;
using BrileLix.WaveServiceAdvanced.WaveInvokes;
using BrileLix.WaveServiceBase.Base;
using BrileLix.WaveServiceBase.Entities;
using Enums = BrileLix.WaveServiceBase.Enums;

namespace BrileLix.WaveServiceAdvanced.WaveServices
{
    /// <summary> RS232波形生成类 </summary>
    public class RS232WaveService : BaseWaveServices
    {
        /// <summary>
        /// Only the display names of this wave are set here.
        /// </summary>
        public RS232WaveService() : base()
        {
            this.WaveInfo.WaveName = "RS232";
            this.WaveInfo.WaveTypeDescEn = "RS232";
            this.WaveInfo.WaveTypeDescCn = "RS232";

        }

        protected override void BuildBaseParams()
        {
            // Starts from an empty list rather than any inherited parameter set, so the RS232
            // parameters come from BuildSpWaveParams.
            WaveParameters = new List<WaveParameter>();
        }

        protected override void BuildSpWaveParams()
        {
            //存储参数
            if (WaveParameters == null)
            {
                // Creates the list if it does not exist yet, so the adds below never hit a null
                // list.
                WaveParameters = new List<WaveParameter>();
            }
            // 1. 幅度范围
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "Amplitude",
                ParameterDescCn = "幅度",
                ParameterDescEn = "Amplitude",
                IsRequired = true,
                ParameterType = typeof(double),
                DefaultValue = 1d,
                ControlType = DynamicControlTypes.InputNumber,
                ParamUnit = "Vpp",
                OptionType = Enums.ParamOptionTypeEm.Default,
            });

            // 2. 偏置
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "Offset",
                ParameterDescCn = "偏移",
                ParameterDescEn = "Offset",
                IsRequired = false,
                ParameterType = typeof(double),
                ControlType = DynamicControlTypes.InputNumber,
                DefaultValue = 0d,
                ParamUnit = "Vdc",
                OptionType = Enums.ParamOptionTypeEm.Default,
            });

            // 3. 采样率
            WaveParameter sampleRateParameter = WaveParameters.FirstOrDefault(s => s.ParameterKey.Equals("SampleRate", StringComparison.OrdinalIgnoreCase));
            // The sample rate is added only when no parameter with that key exists, compared
            // case-insensitively, so the list never gets a second sample-rate entry from here.
            if (sampleRateParameter == null)
            {
                WaveParameters.Add(new WaveParameter()
                {
                    ParameterKey = "SampleRate",
                    ParameterDescCn = "采样率",
                    ParameterDescEn = "Sample Rate",
                    IsRequired = true,
                    ParameterType = typeof(double),
                    ControlType = DynamicControlTypes.InputNumber,
                    OptionType = Enums.ParamOptionTypeEm.Default,

                });
            }
            // Baud rate defaults to 9600; ParamsCheckImplement accepts values from 500 up to half
            // the sample rate.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "BPS",
                ParameterDescCn = "波特率",
                ParameterDescEn = "Baud Rate",
                IsRequired = true,
                ParameterType = typeof(Int32),
                ControlType = DynamicControlTypes.InputNumber,
                OptionType = Enums.ParamOptionTypeEm.Extend,
                ParamUnit = "bps",
                DefaultValue = 9600,
            });
            // The options and default are strings while ParameterType is Int32; GenerateWaveByType
            // reads this key into an int.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "DataLen",
                ParameterDescCn = "数据位",
                ParameterDescEn = "Data Bits",
                IsRequired = true,
                ParameterType = typeof(Int32),
                ControlType = DynamicControlTypes.Select,
                SelectOptions = new List<WaveParameterOption>()
                {
                    new WaveParameterOption(){ OptionKey = "5", OptionValue="5"},
                    new WaveParameterOption(){ OptionKey = "6", OptionValue="6"},
                    new WaveParameterOption(){ OptionKey = "7", OptionValue="7"},
                    new WaveParameterOption(){ OptionKey = "8", OptionValue="8"},
                },
                DefaultValue = "8",
                OptionType = Enums.ParamOptionTypeEm.Extend,
                ParamUnit = "",

            });
            // The stored values 0, 1 and 2 stand for no, odd and even parity, and that number
            // reaches GenerateRS232 as Verify.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "Verify",
                ParameterDescCn = "校验方式",
                ParameterDescEn = "Parity",
                IsRequired = true,
                ParameterType = typeof(Int32),
                ControlType = DynamicControlTypes.Select,
                SelectOptions = new List<WaveParameterOption>()
                {
                    new WaveParameterOption(){ OptionKey = "无校验", OptionKeyEn = "None",  OptionValue="0"},
                    new WaveParameterOption(){ OptionKey = "奇校验", OptionKeyEn = "Odd", OptionValue="1"},
                    new WaveParameterOption(){ OptionKey = "偶校验", OptionKeyEn = "Even", OptionValue="2"},
                },
                DefaultValue = "0",
                OptionType = Enums.ParamOptionTypeEm.Extend,
                ParamUnit = "",
            });
            // Typed as double so the 1.5 stop-bit option can be represented.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "StopLen",
                ParameterDescCn = "停止位",
                ParameterDescEn = "Stop Bits",
                IsRequired = true,
                ParameterType = typeof(double),
                ControlType = DynamicControlTypes.Select,
                SelectOptions = new List<WaveParameterOption>()
                {
                    new WaveParameterOption(){ OptionKey = "1", OptionValue="1"},
                    new WaveParameterOption(){ OptionKey = "1.5", OptionValue="1.5"},
                    new WaveParameterOption(){ OptionKey = "2", OptionValue="2"},
                },
                DefaultValue = "1",
                OptionType = Enums.ParamOptionTypeEm.Extend,
                ParamUnit = "",
            });
            // Value 1 selects LSB-first and 2 MSB-first bit order; this number is passed on as
            // Endian.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "Endian",
                ParameterDescCn = "位序",
                ParameterDescEn = "Endian",
                IsRequired = true,
                ParameterType = typeof(Int32),
                ControlType = DynamicControlTypes.Select,
                SelectOptions = new List<WaveParameterOption>()
                {
                    new WaveParameterOption(){ OptionKey = "LSB", OptionValue="1"},
                    new WaveParameterOption(){ OptionKey = "MSB", OptionValue="2"},
                },
                DefaultValue = "1",
                OptionType = Enums.ParamOptionTypeEm.Extend,
                ParamUnit = "",

            });
            // Entered as text with a 0x prefix; the default 0x010203 becomes the three bytes 1, 2
            // and 3 in HexStringToSByteArray.
            WaveParameters.Add(new WaveParameter()
            {
                ParameterKey = "Data",
                ParameterDescCn = "数据",
                ParameterDescEn = "Data",
                IsRequired = true,
                ParameterType = typeof(string),
                DefaultValue = "0x010203",
                ControlType = DynamicControlTypes.InputNumber,
                OptionType = Enums.ParamOptionTypeEm.Extend,
                ParamUnit = "",
            });
        }

        /// <summary>波形生成 </summary>
        protected override GenerateResult GenerateWaveByType(Dictionary<string, object> waveParamsIn, string language)
        {
            // Each parameter is read in turn, and the first one that cannot be read ends the
            // method with IsSeccess false. Its message is Chinese when language contains "cn",
            // otherwise English. The wave is generated only when all nine parameters are read.
            GenerateResult result = new GenerateResult();
            //1.参数提取
            double sampleRate = 0;
            if (!this.TryGetParamValueByKey(waveParamsIn, "SampleRate", out sampleRate, true))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.SRate_Get_Failed_cn : Resource.SRate_Get_Failed_en;
                return result;
            }
            int bPS = 0;
            if (!this.TryGetParamValueByKey(waveParamsIn, "BPS", out bPS, true))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.RS232_BPS_Get_Failed_cn : Resource.RS232_BPS_Get_Failed_en;
                return result;
            }
            var amplitude = 0d;
            if (!this.TryGetParamValueByKey(waveParamsIn, "Amplitude", out amplitude, true))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.Amplitude_Get_Failed_cn : Resource.Amplitude_Get_Failed_en;
                return result;
            }

            double offset = 0d;
            if (!this.TryGetParamValueByKey(waveParamsIn, "Offset", out offset, true))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.Offset_Get_Failed_cn : Resource.Offset_Get_Failed_en;
                return result;
            }
            int dataLen = 0;
            if (!this.TryGetParamValueByKey(waveParamsIn, "DataLen", out dataLen, true))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.RS232_Data_Len_Get_Failed_cn : Resource.RS232_Data_Len_Get_Failed_en;
                return result;
            }
            int verify = 0;
            if (!this.TryGetParamValueByKey(waveParamsIn, "Verify", out verify, true))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.RS232_Verify_Get_Failed_cn : Resource.RS232_Verify_Get_Failed_en;
                return result;
            }
            var stopLen = 0d;
            if (!this.TryGetParamValueByKey(waveParamsIn, "StopLen", out stopLen, true))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.RS232_Stop_Get_Failed_cn : Resource.RS232_Stop_Get_Failed_en;
                return result;
            }
            int endian = 0;
            if (!this.TryGetParamValueByKey(waveParamsIn, "Endian", out endian, true))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.RS232_Endian_Get_Failed_cn : Resource.RS232_Endian_Get_Failed_en;
                return result;
            }
            string dataStr = "";
            if (!this.TryGetParamValueByKey(waveParamsIn, "Data", out dataStr, true))
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.RS232_Data_Get_Failed_cn : Resource.RS232_Data_Get_Failed_en;
                return result;
            }
            // Bad text is not caught here: an odd digit count raises ArgumentException and a
            // non-hex character makes Convert.ToByte throw FormatException, and both leave this
            // method as exceptions rather than as an error result.
            sbyte[] data = HexStringToSByteArray(dataStr); 

            // Arguments go in the order GenerateRS232 expects, with the amplitude passed as its
            // Voltage argument.
            float[] wave = AdvancedWaveInvokeService.GenerateRS232(sampleRate, bPS, amplitude, offset, dataLen, verify, stopLen, endian, data);

            // A null or empty array from the generator is reported as a generation failure instead
            // of being returned.
            if (wave != null && wave.Length > 0)
            {
                // 赋值
                result.IsSeccess = true;
                result.WavePoints = wave;
            }
            else
            {
                result.IsSeccess = false;
                result.ErrMsg = language.Contains("cn") ? Resource.Wave_Generate_Failed_cn : Resource.Wave_Generate_Failed_en;
            }
            return result;
        }

        /// <summary>
        /// Strips an optional 0x or 0X prefix, then parses each pair of characters as one base-16
        /// byte. For example "0x7FFF" gives 0x7F = 127 and 0xFF = 255, which the cast to sbyte
        /// under default unchecked arithmetic turns into -1.
        /// </summary>
        public sbyte[] HexStringToSByteArray(string hexString)
        {
            if (hexString.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hexString = hexString.Substring(2);
            }
            if (hexString.Length % 2 != 0)
            {
                // An odd count would leave a half byte; for example "0x123" has three digits.
                throw new ArgumentException("Hex string length must be even.");
            }

            return Enumerable.Range(0, hexString.Length / 2)
                                  .Select(i => (sbyte)Convert.ToByte(hexString.Substring(i * 2, 2), 16))
                                  .ToArray();
        }

        /// <summary>
        /// Unlike HexStringToSByteArray, this check makes the prefix mandatory, and the remainder
        /// must be non-empty and made only of 0-9, A-F or a-f. So "0x" alone and "010203" both
        /// fail. It does not check for an even digit count.
        /// </summary>
        public static bool IsValidHex(string hexString)
        {
            if (!hexString.ToLower().StartsWith("0x"))
            {
                return false;
            }
            string str = hexString.Substring(2);
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            foreach (char c in str)
            {
                if ((c < '0' || c > '9') && (c < 'A' || c > 'F') && (c < 'a' || c > 'f'))
                {
                    return false;
                }
            }
            return true;
        }

        public override Dictionary<string, ErrorInfo> ParamsCheckImplement(Dictionary<string, object> waveParamsIn, string language, string controlKey = "")
        {
            // One ErrorInfo is filled for whichever control is checked; an empty message in it
            // means the value passed.
            ErrorInfo errorInfo = new ErrorInfo();
            string err = "";

            Dictionary<string, ErrorInfo> errors = new Dictionary<string, ErrorInfo>();
            if (waveParamsIn == null || waveParamsIn.Count <= 0)
            {
                // With no parameters at all, nothing is reported as wrong.
                return errors;
            }
            else if (controlKey == "Data")
            {
                err = string.Format(language.Contains("cn") ? Resource.RS232_Data_Invalid_cn : Resource.RS232_Data_Invalid_en);
                // The length limits count the whole text, including the 0x prefix that IsValidHex
                // requires. An even length therefore means an even digit count, and 1000
                // characters allow at most 499 bytes. For example "0x010203" (8 characters) passes
                // and "0x123" fails.
                if (waveParamsIn[controlKey] != null &&
                    waveParamsIn[controlKey].ToString().Length >= 1 &&
                    waveParamsIn[controlKey].ToString().Length % 2 == 0 &&
                    waveParamsIn[controlKey].ToString().Length <= 1000 &&
                    IsValidHex(waveParamsIn[controlKey].ToString()))
                {
                    err = "";
                }
                errorInfo.message = err;
                // min and max describe the allowed text length, not a byte count.
                errorInfo.min = 1;
                errorInfo.max = 1000;
                errors.Add(controlKey, errorInfo);
                return errors;
            }
            else
            {
                // Stays -1 unless SampleRate parses to a value from 1e3 to 50e6, so an
                // out-of-range rate is treated the same as a missing one.
                double sampleRate = -1;
                object val;
                double sRate = -1;
                if (waveParamsIn.TryGetValue("SampleRate", out val))
                {
                    if (val != null && Double.TryParse(val.ToString(), out sRate))
                    {
                        sampleRate = (sRate >= 1e3 && sRate <= 50e6) ? sRate : sampleRate;
                    }

                }
                // The baud rate may be at most half the sample rate, e.g. 1e6 gives 500000; the
                // 500e6 fallback only appears as the reported max when the sample rate was
                // rejected.
                double maxBaudRate = sampleRate > 0 ? sampleRate / 2 : 500e6;
                if (controlKey == "BPS")
                {
                    // Without a valid sample rate the baud rate cannot be judged, so the
                    // sample-rate message is reported on the BPS control instead.
                    if (sampleRate < 0)
                    {
                        err = language.Contains("cn") ? Resource.SRate_Incorrect_cn : Resource.SRate_Incorrect_en;
                        errorInfo.message = err;
                        errorInfo.min = 500;
                        errorInfo.max = maxBaudRate;
                        errors.Add(controlKey, errorInfo);
                        return errors;
                    }
                    else
                    {
                        long baudRate = -1;
                        err = string.Format(language.Contains("cn") ? Resource.RS232_BPS_Invalid_cn : Resource.RS232_BPS_Invalid_en, maxBaudRate);
                        // Since an accepted sample rate is at least 1e3, this holds only at
                        // exactly 1e3, where 500 is both the lowest and highest baud rate, so a
                        // different message is preselected.
                        if (maxBaudRate <= 500)
                        {
                            err = string.Format(language.Contains("cn") ? Resource.RS232_BPS_Min_cn : Resource.RS232_BPS_Min_en);
                        }
                        // A value that does not parse as a whole number keeps the preselected
                        // message.
                        if (waveParamsIn[controlKey] != null &&
                            long.TryParse(waveParamsIn[controlKey].ToString(), out baudRate))
                        {
                            if (baudRate > maxBaudRate)
                            {
                                //载波频率小于等于500时，  载波频率 小于等于 基带速率的两倍， 必定报错了。
                                if (maxBaudRate <= 500)
                                {
                                    // At a sample rate of 1e3 the only valid rate is 500, so
                                    // anything above it gets this max message while anything below
                                    // keeps the min message.
                                    err = string.Format(language.Contains("cn") ? Resource.RS232_BPS_Max_cn : Resource.RS232_BPS_Max_en);
                                }
                            }
                            // Only a rate from 500 to maxBaudRate clears the message; with a
                            // sample rate of 1e6, for example, 9600 passes while 400 and 600000
                            // keep the error.
                            if (baudRate >= 500 && baudRate <= maxBaudRate)
                            {
                                err = "";
                            }
                        }
                        errorInfo.message = err;
                        errorInfo.min = 500;
                        errorInfo.max = maxBaudRate;
                        errors.Add(controlKey, errorInfo);
                        return errors;
                    }
                }
            }
            // Controls other than Data and BPS are not checked here and produce no entries.
            return errors;
        }

    }
}
