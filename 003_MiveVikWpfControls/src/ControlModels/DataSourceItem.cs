namespace MiveVik.WpfControls.ControlModels
{
    /// <summary>
    /// One choice of a list field: its key, the value it writes, the text shown and whether it can
    /// be chosen.
    /// </summary>
    public class DataSourceItem
    {
        public string EnumKey { get; set; }
        public string EnumValue { get; set; }
        public string Text { get; set; }
        public bool IsEnable { get; set; }
    }
}
