namespace BrileLix.WaveServiceBase.Enums
{
    /// <summary>
    /// Simple means a plain waveform; Option means the waveform offers selectable variants.
    /// </summary>
    public enum WaveTypeEm
    {
        /// <summary>
        /// 简单波形
        /// </summary>
        Simple = 0,

        /// <summary>
        /// 可选波形
        /// </summary>
        Option = 1,

        /// <summary>
        /// 正弦波
        /// </summary>
        Sin = 2
    }
}
