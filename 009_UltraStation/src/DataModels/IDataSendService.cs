namespace UltraStation.DataModels
{
    /// <summary>
    /// An instrument sender: the models it serves, the download of points to one of them, and the
    /// abort flag checked between blocks. IDataSendFactory registers every implementer.
    /// </summary>
    public interface IDataSendService
    {
        bool IsAborted { get; set; }

        List<string> GetInsType();

        string SendWaveCommandToInstrument(InstrumentParam instrumentParam, InstrumentCommandParam instrumentCommandParam, float[] dataPoints);
    }
}
