/*
 * Declares the VISA library functions and the status and attribute constants that
 * VisaDeviceManager calls. Each function returns an int status, and the error codes, whose high
 * bit is set, come out as negative ints. Sessions and find lists are int handles that must be
 * passed back into later calls.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace MiveVik.Communication.Visa
{
    /// <summary>
    /// P/Invoke declarations of the VISA library: visa32.dll on Windows, libvisa32.so elsewhere.
    /// </summary>
    public static class Visa
    {
        /// <summary>
        /// The name has no extension, so the runtime's library probing picks the file that fits the
        /// platform.
        /// </summary>
        private const string Library = "visa32";

        #region Completion and error codes
        public const int VI_SUCCESS = 0;
        public const int VI_SUCCESS_TERM_CHAR = 0x3FFF0005;
        public const int VI_SUCCESS_MAX_CNT = 0x3FFF0006;
        /// <summary>
        /// unchecked lets codes with the high bit set be written in hex and stored as the negative
        /// ints the calls return.
        /// </summary>
        public const int VI_ERROR_RSRC_LOCKED = unchecked((int)0xBFFF000F);
        public const int VI_ERROR_RSRC_NFOUND = unchecked((int)0xBFFF0011);
        public const int VI_ERROR_TMO = unchecked((int)0xBFFF0015);
        public const int VI_ERROR_CONN_LOST = unchecked((int)0xBFFF00A6);
        #endregion

        #region Access modes and attributes
        public const int VI_NO_LOCK = 0;
        public const int VI_EXCLUSIVE_LOCK = 1;
        public const int VI_ATTR_RSRC_CLASS = unchecked((int)0xBFFF0001);
        public const int VI_ATTR_TERMCHAR = 0x3FFF0018;
        public const int VI_ATTR_TMO_VALUE = 0x3FFF001A;
        public const int VI_ATTR_TERMCHAR_EN = 0x3FFF0038;
        #endregion

        #region Resource manager and sessions
        [DllImport(Library)]
        public static extern int viOpenDefaultRM(out int sesn);

        /// <summary>
        /// desc receives the first match and retCount the number of matches; viFindNext on findList
        /// returns the rest one at a time.
        /// </summary>
        [DllImport(Library)]
        public static extern int viFindRsrc(int sesn, string expr, out int findList, out int retCount, StringBuilder desc);

        [DllImport(Library)]
        public static extern int viFindNext(int findList, StringBuilder desc);

        [DllImport(Library)]
        public static extern int viParseRsrc(int sesn, string desc, ref short intfType, ref short intfNum);

        [DllImport(Library)]
        public static extern int viOpen(int sesn, string rsrcName, int accessMode, int openTimeout, out int vi);

        [DllImport(Library)]
        public static extern int viClose(int vi);

        /// <summary>
        /// ViAttrState is pointer-sized: 32 bits in a 32-bit process, 64 bits in a 64-bit one.
        /// </summary>
        [DllImport(Library)]
        public static extern int viSetAttribute(int vi, int attrName, nint attrValue);

        /// <summary>
        /// A StringBuilder receives string attributes such as the resource class; the caller sizes
        /// its capacity.
        /// </summary>
        [DllImport(Library)]
        public static extern int viGetAttribute(int vi, int attrName, StringBuilder attrValue);
        #endregion

        #region Basic I/O
        /// <summary>
        /// retCount tells how many bytes arrived; VI_SUCCESS_MAX_CNT means the buffer filled before
        /// a termination character or end of message.
        /// </summary>
        [DllImport(Library)]
        public static extern int viRead(int vi, byte[] buffer, int count, out int retCount);

        [DllImport(Library)]
        public static extern int viWrite(int vi, byte[] buffer, int count, out int retCount);

        [DllImport(Library)]
        public static extern int viClear(int vi);

        [DllImport(Library)]
        public static extern int viReadSTB(int vi, out short status);
        #endregion
    }
}
