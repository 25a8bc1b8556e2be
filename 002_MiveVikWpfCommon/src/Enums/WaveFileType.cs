namespace MiveVik.WpfCommon.Enums
{
    /// <summary>
    /// Wave file formats, by extension. Serialised by number.
    /// </summary>
    public enum WaveFileType
    {
        ARB,
        RAF,
        BIN,
        WFM,
        CSV
    }
}
