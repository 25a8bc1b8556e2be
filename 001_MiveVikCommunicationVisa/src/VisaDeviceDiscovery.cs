using MiveVik.Communication.Enum;
using System;
using System.Runtime.ExceptionServices;
using System.Text;

namespace MiveVik.Communication.Visa
{
    /// <summary>
    /// Discovers device capabilities from VISA layer, e.g. network IP, GPIB addresses
    /// </summary>
    public class VisaDeviceDiscovery
    {
        /// <summary>
        /// Zero means no resource manager session is open; callers treat it as "VISA unavailable".
        /// </summary>
        static int resourceManager = 0;
        static bool visaTriedLoad = false;

        /// <summary>
        /// Lets the catch below see corrupted-state exceptions from the native VISA call on .NET
        /// Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static int GetResourceManager()
        {
            try
            {
                // Once a load attempt has thrown, later calls skip the native open and keep
                // returning zero.
                if (resourceManager == 0 && !visaTriedLoad)
                {
                    int result = Visa.viOpenDefaultRM(out resourceManager);

                    // A negative status is thrown only so the catch marks the load as tried.
                    if (result < 0)
                    {
                        throw new Exception("Failed to get VISA default resource manager with error: " + result);
                    }
                }
            }
            catch (Exception)
            {
                // Only a thrown failure sets this flag; a non-negative result that leaves the
                // handle at zero is retried on the next call.
                visaTriedLoad = true;
            }

            return resourceManager;
        }

        /// <summary>
        /// Discovers VISA device addresses
        /// </summary>
        /// <returns>Discovered device addresses</returns>
        public static string[] GetVisaAddresses(bool isInstrument, DeviceConnectionType connectionType)
        {
            int defaultRM = GetResourceManager();
            // With no resource manager, discovery returns an empty array instead of failing.
            if (defaultRM == 0)
            {
                return new string[] { };
            }
            // viFindRsrc and viFindNext write each descriptor into this buffer, so it is sized
            // before the call.
            StringBuilder instrDescriptor = new StringBuilder(1024);
            StringBuilder searchPattern = new StringBuilder();
            switch (connectionType)
            {
                case DeviceConnectionType.USB:
                    searchPattern.Append(@"USB?*");
                    break;
                case DeviceConnectionType.GPIB:
                    // Requires a board number and "::" so only GPIB resource strings with an
                    // address match.
                    searchPattern.Append("GPIB[0-9]*::?*");
                    break;
                case DeviceConnectionType.PXI:
                    searchPattern.Append("PXI?*");
                    break;
                case DeviceConnectionType.VXI:
                    searchPattern.Append("VXI?*");
                    break;
                case DeviceConnectionType.Serial:
                    searchPattern.Append("ASRL[0-9]*::?*");
                    break;
                default:
                    // TCPIP and other types fall through to a pattern that matches every resource.
                    searchPattern.Append("?*");
                    break;
            }
            if (isInstrument)
            {
                // Appended straight after the wildcard, so "USB?*" becomes "USB?*INSTR" and only
                // INSTR resources match.
                searchPattern.Append("INSTR");
            }

            // Any non-negative status counts as found; count is the number of matches and findList the
            // find list to walk.
            if (Visa.viFindRsrc(defaultRM, searchPattern.ToString(), out int findList, out int count, instrDescriptor) >= 0)
            {
                string[] resources = new string[count];

                // It is obvious that the first string should be the same as the one returned by viFindRsrc()
                if (count > 0)
                {
                    resources[0] = instrDescriptor.ToString();
                }

                // Slot 0 already holds the first match, so filling starts at index 1.
                int i = 1;
                // Decrementing count before each pass bounds the writes to the count-1 matches
                // left after the first.
                while (--count > 0 && Visa.viFindNext(findList, instrDescriptor) == 0)
                {
                    resources[i++] = instrDescriptor.ToString();
                }

                // If viFindNext stops early, the array is trimmed so it holds no null entries.
                if (i < resources.Length)
                {
                    Array.Resize(ref resources, i);
                }

                // Closes the find list only; the resource manager stays open for later calls.
                Visa.viClose(findList);

                return resources;
            }
            else
            {
                return new string[] { };
            }

        }

        /// <summary>
        /// Gets VISA address via TCPIP
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="remoteName"></param>
        /// <param name="tcpipInterfaceId"></param>
        /// <returns></returns>
        public static string GetVisaAddressViaTCPIP(string ipAddress, string remoteName, string tcpipInterfaceId)
        {
            StringBuilder ret = new StringBuilder();
            ret.Append(string.IsNullOrEmpty(tcpipInterfaceId) ? "TCPIP0" : tcpipInterfaceId);
            ret.Append("::");
            ret.Append(ipAddress);
            ret.Append("::");
            ret.Append(string.IsNullOrEmpty(remoteName) ? "inst0" : remoteName);
            ret.Append("::INSTR");
            return ret.ToString();
        }

        /// <summary>
        /// Gets VISA address via TCPIP
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="remoteName"></param>
        /// <param name="port">port number</param>
        /// <param name="tcpipInterfaceId"></param>
        /// <returns></returns>
        public static string GetVisaAddressViaTCPIP(string ipAddress, string remoteName, string port, string tcpipInterfaceId)
        {
            StringBuilder ret = new StringBuilder();
            ret.Append(string.IsNullOrEmpty(tcpipInterfaceId) ? "TCPIP0" : tcpipInterfaceId);
            ret.Append("::");
            ret.Append(ipAddress);
            ret.Append("::");
            ret.Append(string.IsNullOrEmpty(remoteName) ? "inst0" : remoteName);
            ret.Append("::");
            ret.Append(port);
            ret.Append("::INSTR");
            return ret.ToString();
        }

        /// <summary>
        /// Gets VISA address via TCPIP
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="remoteName"></param>
        /// <param name="tcpipInterfaceId"></param>
        /// <returns></returns>
        public static string GetVisaAddressViaTCPIPHiSlip(string ipAddress, string remoteName, string tcpipInterfaceId)
        {
            StringBuilder ret = new StringBuilder();
            ret.Append(string.IsNullOrEmpty(tcpipInterfaceId) ? "TCPIP0" : tcpipInterfaceId);
            ret.Append("::");
            ret.Append(ipAddress);
            ret.Append("::");
            ret.Append(string.IsNullOrEmpty(remoteName) ? "hislip0" : remoteName);
            ret.Append("::INSTR");
            return ret.ToString();
        }

        /// <summary>
        /// Gets VISA address via TCPIP
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="port">port number</param>
        /// <param name="tcpipInterfaceId"></param>
        /// <returns></returns>
        public static string GetVisaAddressViaTCPIPSocket(string ipAddress, string port, string tcpipInterfaceId)
        {
            StringBuilder ret = new StringBuilder();
            ret.Append(string.IsNullOrEmpty(tcpipInterfaceId) ? "TCPIP0" : tcpipInterfaceId);
            ret.Append("::");
            ret.Append(ipAddress);
            ret.Append("::");
            ret.Append(port);
            ret.Append("::SOCKET");
            return ret.ToString();
        }

        /// <summary>
        /// Gets VISA address via Serial
        /// </summary>
        /// <param name="comInterfaceId">COM interface name</param>
        /// <returns>VISA address via COM interface</returns>
        public static string GetVisaAddressViaSerial(string comInterfaceId)
        {
            StringBuilder ret = new StringBuilder();
            // Takes the full interface name such as "ASRL3", not a bare port number; null or empty
            // gives "ASRL1::INSTR".
            ret.Append(string.IsNullOrEmpty(comInterfaceId) ? "ASRL1" : comInterfaceId);
            ret.Append("::INSTR");
            return ret.ToString();
        }

        /// <summary>
        /// Gets VISA address via GPIB
        /// </summary>
        /// <param name="gpibPrimaryAddress">Primary address</param>
        /// <param name="gpibSecondaryAddress">Secondary address</param>
        /// <param name="gpibInterfaceId">GPIB interface name</param>
        /// <returns>VISA address via GPIB interface</returns>
        public static string GetVisaAddressViaGPIB(string gpibPrimaryAddress, string gpibSecondaryAddress, string gpibInterfaceId)
        {
            // A null or empty secondary address is left out, e.g. ("5", null, null) gives
            // "GPIB0::5::INSTR" and ("5", "2", null) gives "GPIB0::5::2::INSTR".
            StringBuilder ret = new StringBuilder();
            ret.Append(string.IsNullOrEmpty(gpibInterfaceId) ? "GPIB0" : gpibInterfaceId);
            ret.Append("::");
            ret.Append(gpibPrimaryAddress);
            if (!string.IsNullOrEmpty(gpibSecondaryAddress))
            {
                ret.Append("::");
                ret.Append(gpibSecondaryAddress);
            }
            ret.Append("::INSTR");
            return ret.ToString();
        }

        /// <summary>
        /// Gets token to use in 'expression' of viFindRsrc, e.g.
        /// "USB0::TestData::1::TestDataTrusted.INSTR"
        /// use 'USB0'
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <returns></returns>
        public static string GetVisaExprPrefix(DeviceConnectionType connectionType)
        {
            switch (connectionType)
            {
                case DeviceConnectionType.USB:
                    return "USB";
                case DeviceConnectionType.GPIB:
                    return "GPIB";
                case DeviceConnectionType.TCPIP:
                    return "TCPIP";
                case DeviceConnectionType.TCPIPHiSlip:
                    return "TCPIP";
                case DeviceConnectionType.TCPIPSocket:
                    return "TCPIP";
                case DeviceConnectionType.PXI:
                    return "PXI";
                case DeviceConnectionType.VXI:
                    return "VXI";
                case DeviceConnectionType.Serial:
                    return "ASRL";
            }
            return string.Empty;
        }

        /// <summary>
        /// Verifies visa address by parsing
        /// </summary>
        /// <param name="visaAddress">Visa address to verify</param>
        /// <returns>True if valid, otherwise false</returns>
        public static bool VerifyVisaAddress(string visaAddress)
        {
            int ret;

            try
            {
                int defaultRM = GetResourceManager();

                if (defaultRM == 0)
                {
                    return false;
                }

                short interfaceType = 0, interfaceNumber = 0;
                // The parsed interface type and number are thrown away; only the status sign
                // matters.
                ret = Visa.viParseRsrc(defaultRM, visaAddress, ref interfaceType, ref interfaceNumber);
                if (ret < 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
