/*
 * Declares the contract for a VISA instrument session: connection, timeout and locking settings,
 * SCPI command and query calls, and network discovery helpers. Open, Clear, ReadSTB and Close each
 * come in two forms: one returns an Enum.ScpiIOResult, and a Do-prefixed one returns void or a raw
 * value.
 */
using System;
using System.Collections.Generic;

namespace MiveVik.Communication.Visa
{
    public interface IVisaDeviceManager
    {
        #region Public Properties
        Int32 VisaResourceManager { get; }
        bool IsConnected { get; }
        Int32 VisaSession { get; }
        Int32 IOTimeoutMS { get; set; }
        Int32 BytesToRead { get; set; }
        Int32 LockTimeoutMS { get; set; }
        UInt32 LockRetries { get; set; }
        Double LockHoldoff { get; set; }
        Boolean ExclusiveLock { get; set; }
        Boolean SendClearOnConnect { get; set; }
        Boolean TerminationCharacterEnabled { get; set; }
        Byte TerminationCharacter { get; set; }
        Boolean QueryErrorAfterCommand { get; set; }
        String ResourceClass { get; }
        #endregion

        #region Public Methods
        Enum.ScpiIOResult Open(String visaAddress);
        void DoOpen(String visaAddress);
        Enum.ScpiIOResult Clear();
        void DoClear();
        /// <summary>
        /// The status byte is returned through the ref argument, so the return value is free to
        /// carry the I/O result code.
        /// </summary>
        Enum.ScpiIOResult ReadSTB(ref Byte stb);
        Int16 DoReadSTB();
        String Read(Enum.ScpiResultDataFormatType dataFormat, Boolean readAllAtOnce);
        String Query(String queryScpi, Enum.ScpiResultDataFormatType dataFormat,Boolean readAllAtOnce);
        /// <summary>
        /// The params array lets callers pass any number of values, including none, alongside the
        /// command text.
        /// </summary>
        void Command(String commandScpi, params object[] parameters);
        void Command(String commandScpi);
        void CommandRst();
        void CommandCls();
        String QueryIdn();
        String QueryOpc();
        String QuerySystErr(Boolean isSilent = false);
        Enum.ScpiIOResult Close();
        void DoClose();
        Dictionary<string, string> FindOnlineResources();
        List<string> BroadCast(string DeviceModel = "");
        string GetBroadcastIP(string ipAddress, string subnetMask);
        /// <summary>
        /// Both arguments are ref, so the results are written back into the caller's variables.
        /// </summary>
        void GetLocalIPMask(ref string ipAddress, ref string subnetMask);
        #endregion
    }
}
