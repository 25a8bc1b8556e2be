/*
 * Names the input-dictionary keys that the base read helpers pass to TryGetParamValueByKey.
 */
namespace BrileLix.WaveServiceBase.Entities
{
    /// <summary>
    /// Values must match descriptor keys exactly, because descriptor lookup there is
    /// case-sensitive; Frequency and SampleRate have no base reader.
    /// </summary>
    public static class BaseWaveParamKey
    {
        // 点数
        public const string WavePionts = "Points";

        // 幅度
        public  const string WaveAmpl = "Amplitude";

        // 频率
        public  const string WaveFreq = "Frequency";

        // 采样率
        public  const string WaveSRate = "SampleRate";

        // 偏移
        public  const string WaveOffset = "Offset";

        // 相位
        public  const string WavePhase = "Phase";

        // 周期
        public  const string WavePeriod = "Period";
    }
}
