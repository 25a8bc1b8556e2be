namespace BrileLix.WaveServiceBase.Entities
{
    /// <summary>
    /// Result of one generation; when IsSeccess is false, ErrMsg holds the reason and WavePoints is
    /// not set by the base class.
    /// </summary>
    public  class GenerateResult
    {

        ///<summary>
        /// 波形生成状态
        ///</summary>
        public bool IsSeccess { get; set; }

        ///<summary>
        /// 波形生成错误信息
        ///</summary>
        public string ErrMsg { get; set; }

        // 波形点值
        public float[] WavePoints { get; set; }

    }
}
