namespace BrileLix.Math.Common.DataModels
{
    /// <summary>
    /// A wave file's header and its samples, as WaveFileRead returns and WaveFileWrite takes them.
    /// </summary>
    public class WaveFileData
    {
        public FileHead Head { get; set; }

        public List<float> Datas { get; set; }
    }
}
