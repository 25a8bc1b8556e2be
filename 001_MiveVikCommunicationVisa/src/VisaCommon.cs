/*
 * Converts integer VISA status codes into ScpiIOResult values, and converts error results back
 * into VisaException carrying a VISA status code. RaiseResult only classifies and never throws.
 * RaiseResultError throws for the error kinds, so passing one result through both methods turns a
 * failing status into an exception.
 */
using MiveVik.Communication.Enum;

namespace MiveVik.Communication.Visa
{
    internal static class VisaCommon
    {
        public static ScpiIOResult RaiseResult(int result)
        {
            switch (result)
            {
                case Visa.VI_SUCCESS:
                    return ScpiIOResult.Success;
                case Visa.VI_SUCCESS_MAX_CNT:
                    return ScpiIOResult.Success_MaxCount;
                case Visa.VI_SUCCESS_TERM_CHAR:
                    return ScpiIOResult.Success_TermChar;
                case Visa.VI_ERROR_TMO:
                    return ScpiIOResult.Error_Timeout;
                case Visa.VI_ERROR_RSRC_LOCKED:
                    return ScpiIOResult.Error_ResourceLocked;
                case Visa.VI_ERROR_CONN_LOST:
                    return ScpiIOResult.Error_ConnectionLost;
                case Visa.VI_ERROR_RSRC_NFOUND:
                    return ScpiIOResult.Error_ResourceNotFound;
                default:
                    // Unlisted codes are classified only by sign: any negative code becomes
                    // Error_General, while zero or any positive code counts as plain Success.
                    return result < 0 ? ScpiIOResult.Error_General : ScpiIOResult.Success;
            }
        }

        public static void RaiseResultError(ScpiIOResult error)
        {
            // Success results, and any enum value without a case here, fall through and return
            // normally.
            switch (error)
            {
                case ScpiIOResult.Error_ConnectionLost:
                    throw new VisaException("Connection lost", Visa.VI_ERROR_CONN_LOST);
                case ScpiIOResult.Error_General:
                    throw new VisaException("General error", -1073807298);
                case ScpiIOResult.Error_ResourceLocked:
                    throw new VisaException("Resource locked", Visa.VI_ERROR_RSRC_LOCKED);
                case ScpiIOResult.Error_Timeout:
                    throw new VisaException("IO Timeout", Visa.VI_ERROR_TMO);
                case ScpiIOResult.Error_ResourceNotFound:
                    throw new VisaException("Resource not found", Visa.VI_ERROR_RSRC_NFOUND);
            }
        }
    }
}
