/*
 * Mirrors WinSCard constants, with the values from the Windows headers, as typed enums so calls
 * can pass them without raw numbers. SCardProtocol is a flag set, so T0 | T1 (3) offers both
 * protocols. HSUnsupportedReader is also a flag set, of the reasons a reader is refused. Supported
 * (0) means no reason bit is set, and 1 | 8 names both the reader name and the hardware id.
 */
using System;

namespace GARRADEX.CardCAPICSP
{
    public enum SCardScope : uint
    {
        SCARD_SCOPE_USER = 0,
        SCARD_SCOPE_TERMINAL = 1,
        SCARD_SCOPE_SYSTEM = 2
    }

    public enum SCardShareMode : uint
    {
        SCARD_SHARE_EXCLUSIVE = 1,
        SCARD_SHARE_SHARED = 2,
        SCARD_SHARE_DIRECT = 3
    }

    public enum SCardDisposition : uint
    {
        SCARD_LEAVE_CARD = 0,
        SCARD_RESET_CARD = 1,
        SCARD_UNPOWER_CARD = 2,
        SCARD_EJECT_CARD = 3
    }

    [Flags]
    public enum SCardProtocol : uint
    {
        SCARD_PROTOCOL_UNDEFINED = 0,
        SCARD_PROTOCOL_T0 = 1,
        SCARD_PROTOCOL_T1 = 2,
        SCARD_PROTOCOL_RAW = 0x00010000
    }

    public enum SCardAtrributes : uint
    {
        /// <summary>
        /// Attribute tag passed to SCardGetAttrib to read the card's ATR.
        /// </summary>
        SCARD_ATTR_ATR_STRING = 0x00090303
    }

    /// <summary>
    /// Card state given by SCardStatus.
    /// </summary>
    public enum SCardReaderState : uint
    {
        SCARD_UNKNOWN = 0,
        SCARD_ABSENT = 1,
        SCARD_PRESENT = 2,
        SCARD_SWALLOWED = 3,
        SCARD_POWERED = 4,
        SCARD_NEGOTIABLE = 5,
        SCARD_SPECIFIC = 6
    }

    [Flags]
    public enum HSUnsupportedReader
    {
        Supported = 0,
        ReaderName = 1,
        DeviceInstanceID = 2,
        DeviceDescription = 4,
        HardwareID = 8
    }
}
