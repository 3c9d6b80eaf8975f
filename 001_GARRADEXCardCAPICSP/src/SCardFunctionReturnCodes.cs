namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// WinSCard function results (LONG), with the Windows scarderr.h values.
    /// </summary>
    public enum SCardFunctionReturnCodes : int
    {
        SCARD_S_SUCCESS = 0,
        SCARD_S_OK = SCARD_S_SUCCESS,
        SCARD_F_INTERNAL_ERROR = unchecked((int)0x80100001),
        SCARD_E_CANCELLED = unchecked((int)0x80100002),
        SCARD_E_INVALID_HANDLE = unchecked((int)0x80100003),
        SCARD_E_INVALID_PARAMETER = unchecked((int)0x80100004),
        SCARD_E_INSUFFICIENT_BUFFER = unchecked((int)0x80100008),
        SCARD_E_UNKNOWN_READER = unchecked((int)0x80100009),
        SCARD_E_TIMEOUT = unchecked((int)0x8010000A),
        SCARD_E_NO_SMARTCARD = unchecked((int)0x8010000C),
        SCARD_E_PROTO_MISMATCH = unchecked((int)0x8010000F),
        SCARD_E_NOT_READY = unchecked((int)0x80100010),
        SCARD_E_INVALID_VALUE = unchecked((int)0x80100011),
        SCARD_E_SYSTEM_CANCELLED = unchecked((int)0x80100012),
        SCARD_F_UNKNOWN_ERROR = unchecked((int)0x80100014),
        SCARD_E_READER_UNAVAILABLE = unchecked((int)0x80100017),
        SCARD_E_READER_UNSUPPORTED = unchecked((int)0x8010001A),
        SCARD_E_NO_SERVICE = unchecked((int)0x8010001D),
        SCARD_E_SERVICE_STOPPED = unchecked((int)0x8010001E),
        SCARD_E_UNEXPECTED = unchecked((int)0x8010001F),
        SCARD_E_UNSUPPORTED_FEATURE = unchecked((int)0x80100022),
        SCARD_W_REMOVED_CARD = unchecked((int)0x80100069),

        /// <summary>
        /// Not a WinSCard code: set by isSupportedSmartCardReader when the reader's device instance
        /// id cannot be had, as in a remote session.
        /// </summary>
        SCARD_W_POTENTIAL_REDIRECTION_DETECTED = unchecked((int)0xA0100001)
    }
}
