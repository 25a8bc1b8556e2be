namespace BrileLix.Math.Common.DataModels
{
    /// <summary>
    /// Header fields of a wave file; ExtendData8 tells the RAF sample format ("float" or "u16").
    /// </summary>
    public class FileHead
    {
        public string Cookie { get; set; }
        public string Type { get; set; }
        public double Amp { get; set; }
        public int DataNumber { get; set; }
        public string Mode { get; set; }
        public double SampleRate { get; set; }
        public int FileHeadLength { get; set; }
        public string ExtendData1 { get; set; }
        public string ExtendData2 { get; set; }
        public string ExtendData3 { get; set; }
        public string ExtendData4 { get; set; }
        public string ExtendData5 { get; set; }
        public string ExtendData6 { get; set; }
        public string ExtendData7 { get; set; }
        public string ExtendData8 { get; set; }
    }
}
