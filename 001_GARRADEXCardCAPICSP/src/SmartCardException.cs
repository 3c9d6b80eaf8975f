/*
 * An exception that carries a WinSCard return code beside its message, read through ReturnCode.
 */
using System;

namespace GARRADEX.CardCAPICSP
{
    public class SmartCardException : Exception
    {
        public SmartCardException(string message, SCardFunctionReturnCodes returnCode)
            : base(message)
        {
            ReturnCode = returnCode;
        }

        public SCardFunctionReturnCodes ReturnCode { get; }
    }
}
