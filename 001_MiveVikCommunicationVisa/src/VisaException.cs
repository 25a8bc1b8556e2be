using System;

namespace MiveVik.Communication.Visa
{
    /// <summary>
    /// A failed VISA operation; the message stays as given and Code holds the VISA status.
    /// </summary>
    public class VisaException : Exception
    {
        public int Code { get; }

        public VisaException(string message, int code) : base(message)
        {
            Code = code;
        }
    }
}
