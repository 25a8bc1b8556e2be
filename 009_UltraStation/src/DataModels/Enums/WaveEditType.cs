namespace UltraStation.DataModels.Enums
{
    /// <summary>
    /// How new points enter a page: inserted at min(X1, X2), or written over the points there.
    /// </summary>
    public enum WaveEditType
    {
        Insert,
        Cover
    }
}
