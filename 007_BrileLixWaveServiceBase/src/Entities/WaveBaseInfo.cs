using BrileLix.WaveServiceBase.Enums;

namespace BrileLix.WaveServiceBase.Entities
{
    /// <summary>
    /// 波形信息
    /// </summary>
    public class WaveBaseInfo
    {
        /// <summary>
        /// Filled by BaseWaveServices with empty names and the Simple type; concrete services
        /// overwrite these values.
        /// </summary>
        public WaveBaseInfo() { }

        /// <summary>
        /// 波形名称
        /// </summary>
        public string WaveName { get; set; }

        /// <summary>
        /// 波形类型
        /// </summary>
        public WaveTypeEm WaveType { get; set; }

        /// <summary>
        /// 波形描述（中文）
        /// </summary>
        public string WaveTypeDescCn { get; set; }

        /// <summary>
        /// 波形描述（英文）
        /// </summary>
        public string WaveTypeDescEn { get; set; }

        /// <summary>
        /// 波形描述（切换类型使用）
        /// </summary>
        public string WaveTypeDesc { get; set; }
    }
}
