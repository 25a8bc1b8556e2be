namespace UltraStation.DataModels.Enums
{
    /// <summary>
    /// X axis unit of a page: point index or time.
    /// </summary>
    public enum XAxisType
    {
        point,
        timer
    }
}
