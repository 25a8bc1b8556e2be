/*
 * Wraps one VISA resource-manager handle and one instrument session for SCPI exchanges. Open
 * creates the resource manager when none is open, opens the address, then pushes the cached
 * timeout and termination settings onto the new session and may clear it; Close releases both
 * handles. Settings assigned while not connected are only cached in fields and take effect at the
 * next Open, because SetAttribute skips VISA without a session. Commands and queries go through
 * Write and Read, which throw VisaException on an error status. Discovery helpers list resources
 * per interface or find LAN instruments by a UDP portmapper broadcast.
 */
using MiveVik.Communication.Enum;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace MiveVik.Communication.Visa
{
    /// <summary>
    /// IVisaDeviceManager over the VISA library: one resource manager and one instrument session
    /// per instance. Status forms return the mapped result; the Do forms and the plain reads and
    /// writes throw VisaException on an error result.
    /// </summary>
    public class VisaDeviceManager : IVisaDeviceManager
    {
        /// <summary>
        /// Zero means no resource manager; Open creates one only when this is zero, and Close
        /// zeroes it again.
        /// </summary>
        private int resourceManager = 0;
        /// <summary>
        /// Zero means no session; IsConnected and SetAttribute both test it.
        /// </summary>
        private int session = 0;
        /// <summary>
        /// Cached here and written to every new session in Open, in milliseconds.
        /// </summary>
        private int ioTimeoutMS = 2000;
        private bool terminationCharacterEnabled = true;
        private byte terminationCharacter = (byte)'\n';

        #region Public Properties
        public Int32 VisaResourceManager => resourceManager;
        public bool IsConnected => session != 0;
        public Int32 VisaSession => session;
        public Int32 IOTimeoutMS
        {
            get { return ioTimeoutMS; }
            // The field always changes; VISA is told only while connected, otherwise Open applies
            // the value later.
            set { ioTimeoutMS = value; SetAttribute(Visa.VI_ATTR_TMO_VALUE, value); }
        }
        /// <summary>
        /// Size of each viRead buffer; a reply longer than this needs readAllAtOnce in Read or
        /// further Read calls.
        /// </summary>
        public Int32 BytesToRead { get; set; } = 1024;
        public Int32 LockTimeoutMS { get; set; } = 2000;
        /// <summary>
        /// Extra attempts after the first when viOpen reports the resource locked; 0 means one
        /// attempt.
        /// </summary>
        public UInt32 LockRetries { get; set; } = 0;
        /// <summary>
        /// Seconds to wait before retrying an open that found the resource locked.
        /// </summary>
        public Double LockHoldoff { get; set; } = 0.1;
        public Boolean ExclusiveLock { get; set; } = false;
        public Boolean SendClearOnConnect { get; set; } = true;
        public Boolean TerminationCharacterEnabled
        {
            get { return terminationCharacterEnabled; }
            set { terminationCharacterEnabled = value; SetAttribute(Visa.VI_ATTR_TERMCHAR_EN, value ? 1 : 0); }
        }
        public Byte TerminationCharacter
        {
            get { return terminationCharacter; }
            set { terminationCharacter = value; SetAttribute(Visa.VI_ATTR_TERMCHAR, value); }
        }
        /// <summary>
        /// When set, Command follows each write with SYST:ERR?, which throws on a non-zero
        /// instrument error code.
        /// </summary>
        public Boolean QueryErrorAfterCommand { get; set; } = false;
        public String ResourceClass { get; private set; } = string.Empty;
        #endregion

        #region Public Methods
        public ScpiIOResult Open(String visaAddress)
        {
            // Close also releases the resource manager, so reopening starts with a fresh one
            // below.
            if (IsConnected)
            {
                Close();
            }
            // If the resource manager cannot be created, result is negative, the loop below never
            // runs and the error is returned.
            int result = resourceManager != 0 ? Visa.VI_SUCCESS : Visa.viOpenDefaultRM(out resourceManager);
            int accessMode = ExclusiveLock ? Visa.VI_EXCLUSIVE_LOCK : Visa.VI_NO_LOCK;
            // A locked resource is retried LockRetries times, LockHoldoff seconds apart.
            for (uint retry = 0; result >= 0; retry++)
            {
                // LockTimeoutMS is passed as viOpen's open timeout, how long it may wait for the
                // resource.
                result = Visa.viOpen(resourceManager, visaAddress, accessMode, LockTimeoutMS, out session);
                if (result != Visa.VI_ERROR_RSRC_LOCKED || retry >= LockRetries)
                {
                    break;
                }
                Thread.Sleep(TimeSpan.FromSeconds(LockHoldoff));
            }
            if (result < 0)
            {
                // Zeroed so IsConnected stays false whatever viOpen wrote into session.
                session = 0;
                return VisaCommon.RaiseResult(result);
            }
            StringBuilder resourceClass = new StringBuilder(256);
            // The status of this call is not checked; the text, such as INSTR or SOCKET, is kept
            // for callers.
            Visa.viGetAttribute(session, Visa.VI_ATTR_RSRC_CLASS, resourceClass);
            ResourceClass = resourceClass.ToString();
            // Each step runs only while the earlier ones succeeded, so result holds the first
            // error; the session is open now, so SetAttribute reaches VISA.
            result = SetAttribute(Visa.VI_ATTR_TMO_VALUE, ioTimeoutMS);
            result = result < 0 ? result : SetAttribute(Visa.VI_ATTR_TERMCHAR, terminationCharacter);
            result = result < 0 ? result : SetAttribute(Visa.VI_ATTR_TERMCHAR_EN, terminationCharacterEnabled ? 1 : 0);
            if (result >= 0 && SendClearOnConnect)
            {
                result = Visa.viClear(session);
            }
            if (result < 0)
            {
                // A failed setup closes and zeroes the new session, while the resource manager
                // stays open and is reused by the next Open.
                Visa.viClose(session);
                session = 0;
            }
            return VisaCommon.RaiseResult(result);
        }

        public void DoOpen(String visaAddress)
        {
            VisaCommon.RaiseResultError(Open(visaAddress));
        }

        public ScpiIOResult Clear()
        {
            return VisaCommon.RaiseResult(Visa.viClear(session));
        }

        public void DoClear()
        {
            VisaCommon.RaiseResultError(Clear());
        }

        public ScpiIOResult ReadSTB(ref Byte stb)
        {
            int result = Visa.viReadSTB(session, out short status);
            // The 16-bit status word is cut to its low byte, the IEEE 488.2 status byte.
            stb = (byte)status;
            return VisaCommon.RaiseResult(result);
        }

        public Int16 DoReadSTB()
        {
            // status from the out declaration stays in scope, so the full 16-bit value is returned
            // once the check passes.
            VisaCommon.RaiseResultError(VisaCommon.RaiseResult(Visa.viReadSTB(session, out short status)));
            return status;
        }

        /// <summary>
        /// Reads up to BytesToRead bytes; with readAllAtOnce, reads on while the buffer comes
        /// back full.
        /// </summary>
        public String Read(ScpiResultDataFormatType dataFormat, Boolean readAllAtOnce)
        {
            List<byte> data = new List<byte>();
            // One buffer is reused by every viRead; data collects the valid part of each chunk.
            byte[] buffer = new byte[BytesToRead];
            ScpiIOResult result;
            do
            {
                // Any error, a timeout included, throws here and drops the chunks already read.
                result = VisaCommon.RaiseResult(Visa.viRead(session, buffer, buffer.Length, out int count));
                VisaCommon.RaiseResultError(result);
                // Only the first count bytes of the buffer belong to this read.
                data.AddRange(new ArraySegment<byte>(buffer, 0, count));
            }
            while (readAllAtOnce && result == ScpiIOResult.Success_MaxCount);

            byte[] bytes = data.ToArray();
            // Example: "#3120" followed by 120 bytes gives digits 3, length 120 and data starting
            // at index 5.
            if (dataFormat == ScpiResultDataFormatType.BinaryBlock && bytes.Length > 1 && bytes[0] == '#')
            {
                // #<digits><length><bytes>: the bytes are returned one character each.
                int digits = bytes[1] - '0';
                // int.Parse throws when the length digits are not numeric.
                int length = int.Parse(Encoding.ASCII.GetString(bytes, 2, digits));
                // Math.Min stops at the end of a short read; Latin1 maps each byte 0 to 255 to the
                // char of the same code, so callers can recover the bytes.
                return Encoding.Latin1.GetString(bytes, 2 + digits, Math.Min(length, bytes.Length - 2 - digits));
            }
            // Text loses trailing CR and LF, so "1.5\n" gives "1.5"; ASCII decoding turns bytes
            // above 127 into '?'.
            return Encoding.ASCII.GetString(bytes).TrimEnd('\r', '\n');
        }

        public String Query(String queryScpi, ScpiResultDataFormatType dataFormat, Boolean readAllAtOnce)
        {
            // Write throws on failure, so nothing is read after a failed write.
            Write(queryScpi);
            return Read(dataFormat, readAllAtOnce);
        }

        public String Query(String queryScpi, Boolean readAllAtOnce)
        {
            return Query(queryScpi, ScpiResultDataFormatType.Text, readAllAtOnce);
        }

        public void Command(String commandScpi, params object[] parameters)
        {
            // Example: ("FREQ {0}\n", 1e6) gives "FREQ 1000000\n"; the format must carry its own
            // terminator, since Write adds none.
            Command(string.Format(commandScpi, parameters));
        }

        public void Command(String commandScpi)
        {
            Write(commandScpi);
            if (QueryErrorAfterCommand)
            {
                // Throws VisaException when the instrument reports an error code other than 0.
                QuerySystErr();
            }
        }

        public void Write(byte[] data, int count)
        {
            // The number of bytes actually written is discarded.
            VisaCommon.RaiseResultError(VisaCommon.RaiseResult(Visa.viWrite(session, data, count, out _)));
        }

        public void CommandRst()
        {
            // Each common command carries its own newline, because Write sends the text as it is.
            Command("*RST\n");
        }

        public void CommandCls()
        {
            Command("*CLS\n");
        }

        public String QueryIdn()
        {
            return Query("*IDN?\n", true);
        }

        public String QueryOpc()
        {
            return Query("*OPC?\n", true);
        }

        /// <summary>
        /// Returns the instrument's oldest error; unless silent, an error other than 0 throws it.
        /// </summary>
        public String QuerySystErr(Boolean isSilent = false)
        {
            string error = Query("SYST:ERR?\n", true);
            // The code is the text before the first comma, so "-113,\"Undefined header\"" gives
            // -113; a reply that does not parse counts as 0 and never throws.
            int.TryParse(error.Split(',')[0], out int code);
            if (!isSilent && code != 0)
            {
                throw new VisaException(error, code);
            }
            return error;
        }

        public ScpiIOResult Close()
        {
            // Only the session's close status is returned; the resource manager's is ignored. Both
            // handles are zeroed, so a second Close does nothing.
            int result = Visa.VI_SUCCESS;
            if (session != 0)
            {
                result = Visa.viClose(session);
                session = 0;
            }
            if (resourceManager != 0)
            {
                Visa.viClose(resourceManager);
                resourceManager = 0;
            }
            return VisaCommon.RaiseResult(result);
        }

        public void DoClose()
        {
            VisaCommon.RaiseResultError(Close());
        }

        /// <summary>
        /// Instrument resources of every interface, keyed by address, with the connection type
        /// whose search found them first.
        /// </summary>
        public Dictionary<string, string> FindOnlineResources()
        {
            Dictionary<string, string> resources = new Dictionary<string, string>();
            // TryAdd keeps the first type found for an address, so the interfaces earlier in this
            // list win.
            DeviceConnectionType[] types = { DeviceConnectionType.USB, DeviceConnectionType.GPIB, DeviceConnectionType.PXI,
                DeviceConnectionType.VXI, DeviceConnectionType.Serial, DeviceConnectionType.TCPIP };
            foreach (DeviceConnectionType type in types)
            {
                foreach (string address in VisaDeviceDiscovery.GetVisaAddresses(true, type))
                {
                    resources.TryAdd(address, type.ToString());
                }
            }
            return resources;
        }

        /// <summary>
        /// Finds LAN instruments: broadcasts a portmapper GETPORT call for the VXI-11 core channel
        /// on the local subnet and collects who answers within IOTimeoutMS. With a model given,
        /// keeps those whose *IDN? names it.
        /// </summary>
        public List<string> BroadCast(string DeviceModel = "")
        {
            List<string> addresses = new List<string>();
            string ipAddress = string.Empty, subnetMask = string.Empty;
            // Without an up, non-loopback IPv4 interface, ipAddress stays empty and an empty list
            // comes back.
            GetLocalIPMask(ref ipAddress, ref subnetMask);
            if (string.IsNullOrEmpty(ipAddress))
            {
                return addresses;
            }
            // Binding to the local address with port 0 picks that interface and a free port, where
            // the replies arrive.
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(ipAddress), 0)))
            {
                // RPC call: xid, CALL, RPC 2, portmapper 100000 v2, GETPORT, no credentials,
                // then VXI-11 core 0x0607AF v1 over TCP.
                int[] words = { Environment.TickCount, 0, 2, 100000, 2, 3, 0, 0, 0, 0, 0x0607AF, 1, 6, 0 };
                // 14 words give 56 bytes, each written big-endian as XDR encoding requires.
                byte[] call = new byte[words.Length * 4];
                for (int i = 0; i < words.Length; i++)
                {
                    BinaryPrimitives.WriteInt32BigEndian(call.AsSpan(i * 4), words[i]);
                }
                udp.EnableBroadcast = true;
                // Each Receive waits at most the I/O timeout; a timeout raises SocketException,
                // which ends the collection.
                udp.Client.ReceiveTimeout = ioTimeoutMS;
                udp.Send(call, call.Length, new IPEndPoint(IPAddress.Parse(GetBroadcastIP(ipAddress, subnetMask)), 111));
                // The deadline bounds the whole collection, while ReceiveTimeout bounds each
                // single wait.
                DateTime end = DateTime.Now.AddMilliseconds(ioTimeoutMS);
                while (DateTime.Now < end)
                {
                    IPEndPoint from = null;
                    try
                    {
                        byte[] reply = udp.Receive(ref from);
                        // A reply whose first word differs from this call's xid belongs to another
                        // exchange and is skipped.
                        if (reply.Length < 4 || !reply.AsSpan(0, 4).SequenceEqual(call.AsSpan(0, 4)))
                        {
                            continue;
                        }
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    // The sender's IP becomes a VISA address; repeated replies from one host are
                    // kept once.
                    string address = VisaDeviceDiscovery.GetVisaAddressViaTCPIP(from.Address.ToString(), null, null);
                    if (!addresses.Contains(address))
                    {
                        addresses.Add(address);
                    }
                }
            }
            if (!string.IsNullOrEmpty(DeviceModel))
            {
                // Each address is opened and asked *IDN? in turn, one connection at a time.
                addresses.RemoveAll(address => !IdentifiesAs(address, DeviceModel));
            }
            return addresses;
        }

        public string GetBroadcastIP(string ipAddress, string subnetMask)
        {
            byte[] ip = IPAddress.Parse(ipAddress).GetAddressBytes();
            byte[] mask = IPAddress.Parse(subnetMask).GetAddressBytes();
            for (int i = 0; i < ip.Length; i++)
            {
                ip[i] |= (byte)~mask[i];
            }
            return new IPAddress(ip).ToString();
        }

        /// <summary>
        /// Writes the first IPv4 address and mask of an interface that is up and not loopback;
        /// both stay as they were when there is none.
        /// </summary>
        public void GetLocalIPMask(ref string ipAddress, ref string subnetMask)
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Down and loopback interfaces are skipped; the first IPv4 unicast address of the
                // others is used.
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation unicast in nic.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddress = unicast.Address.ToString();
                        subnetMask = unicast.IPv4Mask.ToString();
                        return;
                    }
                }
            }
        }
        #endregion

        private int SetAttribute(int attribute, int value)
        {
            // Without a session it reports success and calls nothing, so property setters only
            // cache; the int widens to nint for viSetAttribute.
            return IsConnected ? Visa.viSetAttribute(session, attribute, value) : Visa.VI_SUCCESS;
        }

        private void Write(string text)
        {
            // The text goes out as ASCII, so characters outside it become '?'.
            byte[] data = Encoding.ASCII.GetBytes(text);
            Write(data, data.Length);
        }

        private bool IdentifiesAs(string address, string model)
        {
            // A separate manager leaves this instance's session alone; finally closes it even when
            // Open or the query throws.
            VisaDeviceManager manager = new VisaDeviceManager();
            try
            {
                // Contains is case-sensitive and searches the whole *IDN? reply.
                return manager.Open(address) == ScpiIOResult.Success && manager.QueryIdn().Contains(model);
            }
            catch (VisaException)
            {
                return false;
            }
            finally
            {
                manager.Close();
            }
        }
    }
}
