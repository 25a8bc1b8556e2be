using System.Collections.Generic;
using BrileLix.WaveServiceBase.Entities;
using BrileLix.WaveServiceBase.Enums;

namespace BrileLix.WaveServiceBase.Base
{
    /// <summary>
    /// Contract used to list, describe, check and generate waveforms without knowing the concrete
    /// type.
    /// </summary>
    public interface IWaveService
    {
        /// <summary>
        /// 生成波形
        /// </summary>
        /// <param name="waveParams"></param>
        /// <returns></returns>
        GenerateResult GenerateWave(Dictionary<string, object> waveParams, string language);

        /// <summary>
        /// 参数检查
        /// </summary>
        /// <returns></returns>
        Dictionary<string, ErrorInfo> ParamsCheck(Dictionary<string, object> waveParams, string language, string controlKey = "");

        /// <summary>
        /// 加载波形参数配置
        /// </summary>
        /// <returns></returns>
        List<WaveParameter> LoadWaveParams();

        /// <summary>
        /// 加载波形名称
        /// </summary>
        /// <returns></returns>
        string LoadWaveName();

        /// <summary>
        /// 加载波形基本信息
        /// </summary>
        /// <returns></returns>
        WaveBaseInfo LoadWaveBaseInfo();

        /// <summary>
        /// 加载波形简要描述
        /// </summary>
        /// <returns></returns>
        string LoadWaveDesc(DescTypeEm TypeEm = DescTypeEm.CN);
    }
}
