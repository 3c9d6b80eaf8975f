/*
 * Declares structures passed to WinSCard calls, with sequential layout so the field order matches
 * the native structs. rgbAtr is marshalled inline as a fixed 36-byte array, which is why
 * SmartCardReader allocates exactly 36 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace GARRADEX.CardCAPICSP
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SCARD_IO_REQUEST
    {
        public uint dwProtocol;
        public uint cbPciLength;
    }

    /// <summary>
    /// SCARD_READERSTATEA, as SCardGetStatusChange is bound with CharSet.Ansi.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SCARD_READERSTATE
    {
        public string szReader;
        public IntPtr pvUserData;
        public uint dwCurrentState;
        public uint dwEventState;
        public uint cbAtr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] rgbAtr;
    }
}
