/*
 * Builds a sine waveform from a dictionary of named parameters and validates its phase input. The
 * constructor labels the wave, and BuildSpWaveParams makes sure the parameter list has an optional
 * Phase entry. GenerateWaveByType reads size, amplitude, offset, phase and period in that order
 * through base-class helpers and stops at the first one that fails, returning a localized message.
 * If all five are read, it hands them to SimpleWaveInvokeService.SineWaveGenerate and wraps the
 * returned float buffer in a GenerateResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrileLix.Commom.Enums;
using BrileLix.WaveServiceBase.Base;
using BrileLix.WaveServiceBase.Entities;
using BrileLix.WaveServiceBase.Enums;
using BrileLix.WaveServiceSimple.WaveInvokes;

namespace BrileLix.WaveServiceSimple.WaveServices
{
    public class SinWaveServices : BaseWaveServices
    {
        /// <summary>
        /// base() runs first, so the identity values assigned here replace whatever the base
        /// constructor may have stored in WaveInfo.
        /// </summary>
        public SinWaveServices() : base()
        {
            WaveInfo.WaveType = WaveTypeEm.Sin;
            WaveInfo.WaveName = "Sine";

            WaveInfo.WaveTypeDescEn = "Sine";
            WaveInfo.WaveTypeDescCn = "正弦波";
        }

        protected override void BuildSpWaveParams()
        {

            // WaveParameters may still be null at this point, and a fresh list lets the Phase
            // entry below be added either way.
            if (WaveParameters == null)
            {
                WaveParameters = new List<WaveParameter>();
            }

            //if there do not have phase parameter,we will add a phase param for sin wave
            var waveParam = WaveParameters.FirstOrDefault(s => s.ParameterKey.Equals("Phase"));
            // Phase is added only when no entry with that key exists, so repeated builds keep a
            // single Phase entry and any existing definition is kept.
            if (waveParam == null)
            {
                // Defaults to 0°, which lies inside the range [0, 360) that ParamsCheckImplement
                // accepts.
                WaveParameters.Add(new WaveParameter
                {
                    ParameterType = typeof(double),
                    ParameterKey = "Phase",
                    ParameterDescCn = "相位",
                    ParameterDescEn = "Phase",
                    IsRequired = false,
                    ControlType = DynamicControlTypes.InputNumber,
                    OptionType = ParamOptionTypeEm.Continuity,
                    ParamUnit = "°",
                    DefaultValue = 0d // Default value 0
                });
            }
        }

        //special wave must implement this function,because different wave has different parameter
        protected override GenerateResult GenerateWaveByType(Dictionary<string, object> waveParamsIn, string language)
        {
            // Because each check returns on failure, only the first parameter that cannot be read
            // is reported.
            var generateResult = new GenerateResult();
            //wave size
            if (!TryGetBaseWaveSize(waveParamsIn, out var s32WaveSize))
            {
                generateResult.IsSeccess = false;
                // Any language string containing "cn" selects the Chinese text, so "zh-cn" gives
                // Chinese and "en-us" gives English.
                generateResult.ErrMsg = language.Contains("cn")
                    ? Resource.Points_Get_Failed_cn
                    : Resource.Points_Get_Failed_en;
                return generateResult;
            }

            //wave amplitude
            if (!TryGetBaseWaveAmpl(waveParamsIn, out var f64WaveAmpl))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn")
                    ? Resource.Amplitude_Get_Failed_cn
                    : Resource.Amplitude_Get_Failed_en;
                return generateResult;
            }

            //wave offset
            if (!TryGetBaseWaveOffset(waveParamsIn, out var f64WaveOffset))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn")
                    ? Resource.Offset_Get_Failed_cn
                    : Resource.Offset_Get_Failed_en;
                return generateResult;
            }

            //wave phase
            if (!TryGetBaseWavePhase(waveParamsIn, out var f64WavePhase))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn")
                    ? Resource.Phase_Get_Failed_cn
                    : Resource.Phase_Get_Failed_en;
                return generateResult;
            }

            //wave period
            if (!TryGetBaseWavePeriod(waveParamsIn, out var s32WavePeriod))
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn")
                    ? Resource.Period_Get_Failed_cn
                    : Resource.Period_Get_Failed_en;
                return generateResult;
            }

            //invoke service
            var f32WaveBuf = SimpleWaveInvokeService.SineWaveGenerate(f64WaveAmpl, f64WaveOffset, s32WaveSize,
                s32WavePeriod, f64WavePhase);

            // A null or zero-length buffer from the generator is turned into a failure instead of
            // a successful result with no points.
            if (f32WaveBuf == null || f32WaveBuf.Length == 0)
            {
                generateResult.IsSeccess = false;
                generateResult.ErrMsg = language.Contains("cn")
                    ? Resource.Wave_Generate_Empty_cn
                    : Resource.Wave_Generate_Empty_en;
                return generateResult;
            }

            // WavePoints is set only on this success path, and every failure return leaves it
            // unassigned.
            generateResult.WavePoints = f32WaveBuf;
            generateResult.IsSeccess = true;

            return generateResult;
        }

        //function for this wave parameter check
        public override Dictionary<string, ErrorInfo> ParamsCheckImplement(Dictionary<string, object> waveParamsIn,
            string language, string controlKey = "")
        {
            // Only a "Phase" control key ever produces an entry, so any other key returns an empty
            // dictionary.
            var errors = new Dictionary<string, ErrorInfo>();
            // Any exception is swallowed and an empty dictionary is returned, because Add is the
            // last step. One example is a KeyNotFoundException when controlKey is "Phase" but the
            // input has no Phase entry.
            try
            {
                // 检查输入的波形参数是否为空
                if (waveParamsIn == null || waveParamsIn.Count <= 0)
                {
                    return errors; // 如果为空，直接返回空字典
                }

                // 创建错误信息对象
                var err = new ErrorInfo();
                //检查具体参数的值是否正确
                var tips = "";

                // 检查控制键是否为相位
                if (controlKey == "Phase")
                {
                    // 初始化提示信息
                    tips = language.Contains("cn") ? Resource.Phase_Invalid_cn : Resource.Phase_Invalid_en; 
                    // 判断相位值
                    if (waveParamsIn[controlKey] != null &&
                        double.TryParse(waveParamsIn[controlKey].ToString(), out double phase))
                    {
                        // The lower bound is inclusive and the upper bound exclusive: 0 and 359.5
                        // clear the tip, while 360, -0.1 and non-numeric text keep it.
                        if (phase >= 0 && phase < 360) // 判断相位是否在有效范围内
                        {
                            tips = ""; // 如果在有效范围内，清空提示信息
                        }
                    }
                    // 填充错误信息对象
                    err.message = tips;
                    err.min = 0;
                    // The exclusive 360 bound is reported to the caller as 359.99.
                    err.max = 359.99;
                    // The entry is added even for a valid phase, with an empty message, so callers
                    // must check message and not just whether the key is present.
                    errors.Add(controlKey, err); // 将错误信息添加到字典中
                }
            }
            catch (Exception)
            {
            }

            return errors; // 返回错误信息字典
        }
    }
}
