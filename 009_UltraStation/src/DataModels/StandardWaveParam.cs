using OxyPlot;

namespace UltraStation.DataModels
{
    /// <summary>
    /// Insertion request for a wave page: where new points go, how far that is from the end, their
    /// amplitude limit, and the target wave.
    /// </summary>
    public class StandardWaveParam
    {
        public bool IsNewPage { get; set; }

        /// <summary>
        /// 页面ID
        /// </summary>
        public string PageId { get; set; }

        /// <summary>
        /// 页面名称
        /// </summary>
        public string PageName { get; set; }

        /// <summary>
        /// 待插入点位
        /// </summary>
        public int MinX { get; set; }

        /// <summary>
        /// 绝对时间点位
        /// </summary>
        public int AbsX { get; set; }

        /// <summary>
        /// 距离终点的距离
        /// </summary>
        public int MinXToEnd { get; set; }

        /// <summary>
        /// 待插入的点位幅值
        /// </summary>
        public float WaveAmplInsertLimit { get; set; }

        public WaveItemModel CurrentWave { get; set; }
    }
}
