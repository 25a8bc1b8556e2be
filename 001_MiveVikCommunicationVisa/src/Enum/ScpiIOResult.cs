namespace MiveVik.Communication.Enum
{
    /// <summary>
    /// Outcome of one VISA I/O call, as VisaCommon.RaiseResult maps the raw status.
    /// </summary>
    public enum ScpiIOResult
    {
        Success,
        Success_MaxCount,
        Success_TermChar,
        Error_General,
        Error_ResourceLocked,
        Error_Timeout,
        Error_ConnectionLost,
        Error_ResourceNotFound
    }
}
