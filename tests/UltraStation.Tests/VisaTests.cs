/*
 * Drives VisaDeviceManager and VisaDeviceDiscovery against a StandInInstrument that listens on a
 * loopback port. Discovery reads the ULTRASTATION_VISA_RESOURCES list, set with setenv, in which
 * "address=host:port" entries point VISA addresses at the instrument's port. The connected tests
 * open an address, send queries, commands and a binary block, and check the command text and
 * blocks the instrument recorded, in order. The last tests cover open failures and the pure
 * address-string and broadcast helpers.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using MiveVik.Communication.Enum;
using MiveVik.Communication.Visa;
using UltraStation.Stubs.Instrument;

namespace UltraStation.Tests
{
    /// <summary>
    /// The device manager and discovery over the VISA stand-in (stubs/visa) and the stand-in
    /// instrument (stubs/instrument), all on 127.0.0.1.
    /// </summary>
    public class VisaTests
    {
        /// <summary>
        /// The instrument answers *IDN? with this text; its second comma field is read as the
        /// model.
        /// </summary>
        private const string Identity = "Maker,DG4162,DG4E0001,00.01.14";

        // The stand-in library reads the native environment, which Environment.SetEnvironmentVariable
        // does not change on Linux.
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        private static string SocketAddress(int port) =>
            VisaDeviceDiscovery.GetVisaAddressViaTCPIPSocket("127.0.0.1", port.ToString(), null);

        [Fact]
        public void DiscoversUsbAndTcpipResources_AndOpensAUsbInstrumentAsTheProgramDoes()
        {
            using var instrument = new StandInInstrument(Identity);
            string usb = "USB0::0x1AB1::0x0641::DG4E0001::INSTR", lan = "TCPIP0::127.0.0.1::inst0::INSTR";
            // Entries are separated by ';'. The GPIB entry and the SOCKET address have no
            // endpoint, and the SOCKET address shows up in none of the lists below. Overwrite = 1
            // replaces a list left by an earlier test.
            setenv("ULTRASTATION_VISA_RESOURCES",
                $"{usb}=127.0.0.1:{instrument.Port};{lan}=127.0.0.1:{instrument.Port};GPIB0::7::INSTR;{SocketAddress(instrument.Port)}", 1);

            Assert.Equal(new[] { usb }, VisaDeviceDiscovery.GetVisaAddresses(true, DeviceConnectionType.USB));
            Assert.Equal(new[] { usb, lan, "GPIB0::7::INSTR" }, VisaDeviceDiscovery.GetVisaAddresses(true, DeviceConnectionType.TCPIP));
            Assert.Equal(new[] { "GPIB0::7::INSTR" }, VisaDeviceDiscovery.GetVisaAddresses(true, DeviceConnectionType.GPIB));
            Assert.Empty(VisaDeviceDiscovery.GetVisaAddresses(true, DeviceConnectionType.Serial));
            var manager = new VisaDeviceManager();
            // Each listed resource is mapped to its interface name.
            Assert.Equal(new Dictionary<string, string> { [usb] = "USB", ["GPIB0::7::INSTR"] = "GPIB", [lan] = "TCPIP" },
                manager.FindOnlineResources());
            // A full VISA resource string is accepted; a bare serial port name is not.
            Assert.True(VisaDeviceDiscovery.VerifyVisaAddress(lan));
            Assert.False(VisaDeviceDiscovery.VerifyVisaAddress("COM3"));

            // MainWndViewModel.AddUsbInstruments: open each USB address, take the model from *IDN?.
            manager.SendClearOnConnect = false;
            manager.DoOpen(usb);
            Assert.Equal("INSTR", manager.ResourceClass);
            Assert.Equal("DG4162", manager.QueryIdn().Split(',')[1]);
            manager.DoClose();
        }

        [Fact]
        public void OpensQueriesCommandsWritesABlockAndCloses_AsTheWaveDownloadDoes()
        {
            using var instrument = new StandInInstrument(Identity);
            // 2000 ms timeout, no termination character, and reads of up to 1024 bytes.
            var manager = new VisaDeviceManager { IOTimeoutMS = 2000, TerminationCharacterEnabled = false, SendClearOnConnect = false, BytesToRead = 1024 };
            manager.DoOpen(SocketAddress(instrument.Port));
            Assert.True(manager.IsConnected);
            Assert.Equal("SOCKET", manager.ResourceClass);
            Assert.Equal(Identity, manager.QueryIdn());

            // The argument is formatted into the command; the instrument records it as "SOUR1:FREQ
            // 1000", with no newline.
            manager.Command("SOUR1:FREQ {0}\n", 1000);
            Assert.StartsWith("1", manager.Query("*OPC?\n", true));
            byte[] data = { 0x00, 0x0A, 0x23, 0xFF };   // holds '\n' and '#'
            // "#14" is an IEEE 488.2 definite-length block header: one length digit, then 4 data
            // bytes. Because the data hold '\n' and '#', the end must be found by length and not
            // by those characters, and the instrument files the block apart from the command text.
            byte[] command = Encoding.ASCII.GetBytes(":SOUR1:TRAC:DATA:DAC16 VOLATILE,END,#14").Concat(data).Append((byte)'\n').ToArray();
            manager.Write(command, command.Length);
            Assert.Equal("1", manager.QueryOpc());

            Assert.Equal(new[] { "*IDN?", "SOUR1:FREQ 1000", "*OPC?", ":SOUR1:TRAC:DATA:DAC16 VOLATILE,END,#14", "*OPC?" }, instrument.Commands);
            Assert.Equal(data, Assert.Single(instrument.Blocks));
            manager.DoClose();
            Assert.False(manager.IsConnected);
        }

        [Fact]
        public void UnansweredQueryEndsInIOTimeout()
        {
            using var instrument = new StandInInstrument(Identity);
            var manager = new VisaDeviceManager { IOTimeoutMS = 200 };
            manager.DoOpen(SocketAddress(instrument.Port));
            // The instrument sends nothing back for this query, so the read ends after 200 ms with
            // VI_ERROR_TMO.
            var e = Assert.Throws<VisaException>(() => manager.Query("SYST:NOPE?\n", true));
            Assert.Equal("IO Timeout", e.Message);
            Assert.Equal(Visa.VI_ERROR_TMO, e.Code);
            manager.DoClose();
        }

        [Fact]
        public void UnreachableResourceFailsToOpen()
        {
            // Binding to port 0 takes a free port; stopping the listener leaves that port with
            // nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var manager = new VisaDeviceManager();
            // Open reports the failure as a result code, while DoOpen throws a VisaException
            // carrying the message.
            Assert.Equal(ScpiIOResult.Error_ResourceNotFound, manager.Open(SocketAddress(closedPort)));
            Assert.False(manager.IsConnected);
            Assert.Equal("Resource not found", Assert.Throws<VisaException>(() => manager.DoOpen("USB0::0x1::0x2::NONE::INSTR")).Message);
        }

        [Fact]
        public void AddressBuildersAndBroadcastArithmetic()
        {
            // An empty or null device name gives inst0 and the board defaults to TCPIP0; a port,
            // when given, follows the device name.
            Assert.Equal("TCPIP0::10.0.0.5::inst0::INSTR", VisaDeviceDiscovery.GetVisaAddressViaTCPIP("10.0.0.5", "", null));
            Assert.Equal("TCPIP1::10.0.0.5::inst1::111::INSTR", VisaDeviceDiscovery.GetVisaAddressViaTCPIP("10.0.0.5", "inst1", "111", "TCPIP1"));
            Assert.Equal("TCPIP0::10.0.0.5::hislip0::INSTR", VisaDeviceDiscovery.GetVisaAddressViaTCPIPHiSlip("10.0.0.5", null, ""));
            Assert.Equal("TCPIP0::10.0.0.5::5025::SOCKET", VisaDeviceDiscovery.GetVisaAddressViaTCPIPSocket("10.0.0.5", "5025", null));
            // An empty secondary address is left out; a board name such as GPIB1 replaces GPIB0.
            Assert.Equal("GPIB0::5::INSTR", VisaDeviceDiscovery.GetVisaAddressViaGPIB("5", "", null));
            Assert.Equal("GPIB1::5::2::INSTR", VisaDeviceDiscovery.GetVisaAddressViaGPIB("5", "2", "GPIB1"));
            Assert.Equal("ASRL1::INSTR", VisaDeviceDiscovery.GetVisaAddressViaSerial(null));

            var manager = new VisaDeviceManager();
            Assert.Equal("192.168.1.255", manager.GetBroadcastIP("192.168.1.23", "255.255.255.0"));
            Assert.Equal("10.1.15.255", manager.GetBroadcastIP("10.1.2.3", "255.255.240.0"));
        }
    }
}
