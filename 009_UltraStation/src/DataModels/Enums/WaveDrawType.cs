namespace UltraStation.DataModels.Enums
{
    /// <summary>
    /// Mouse drawing mode of a page; NONE leaves the mouse to zoom and markers.
    /// </summary>
    public enum WaveDrawType
    {
        NONE,
        Point,
        Free,
        Line
    }
}
