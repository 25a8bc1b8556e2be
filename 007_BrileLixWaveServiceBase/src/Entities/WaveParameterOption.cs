namespace BrileLix.WaveServiceBase.Entities
{
    /// <summary>
    /// One entry of a selection list; OptionKey and OptionKeyEn are the two display texts for
    /// OptionValue.
    /// </summary>
    public class WaveParameterOption
    {
        /// <summary>
        /// 选项Key
        /// </summary>
        public string OptionKey { get; set; }

        /// <summary>
        /// 选项英文
        /// </summary>
        public string OptionKeyEn { get; set; }

        /// <summary>
        /// 选项值
        /// </summary>
        public string OptionValue { get; set; }
    }
}
