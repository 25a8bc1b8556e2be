namespace UltraStation.Common
{
    /// <summary>
    /// One plug-and-play device as WMI's Win32_PnPEntity reports it.
    /// </summary>
    public class PnPEntityInfo
    {
        public string PnPDeviceID { get; set; }
        public string Name { get; set; }
        public Guid ClassGuid { get; set; }
    }
}
