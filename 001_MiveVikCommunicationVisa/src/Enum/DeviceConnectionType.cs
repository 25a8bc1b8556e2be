namespace MiveVik.Communication.Enum
{
    /// <summary>
    /// Interface an instrument is reached through.
    /// </summary>
    public enum DeviceConnectionType
    {
        USB,
        GPIB,
        TCPIP,
        TCPIPHiSlip,
        TCPIPSocket,
        PXI,
        VXI,
        Serial
    }
}
