/*
 * Turns a byte array into a string by copying it to unmanaged memory, appending zero bytes and
 * reading it back as a null-terminated string of the platform's default character type.
 */
using System;
using System.Runtime.InteropServices;

namespace GARRADEX.CardCAPICSP.HardwareProfiling {
    public static class ByteExtensions {

        public static string ToStringAuto(this byte[] bytes) {
            string retValue = string.Empty;
            IntPtr hglobal = IntPtr.Zero;

            try {
                // room for a terminator after the bytes, whatever the character size
                hglobal = Marshal.AllocHGlobal(bytes.Length + 4);
                Marshal.Copy(bytes, 0, hglobal, bytes.Length);
                Marshal.WriteInt32(hglobal, bytes.Length, 0);
                // Reading stops at the first null character, so zero bytes inside the array cut
                // the result short.
                retValue = Marshal.PtrToStringAuto(hglobal);

            } finally {
                if (hglobal != IntPtr.Zero) {
                    Marshal.FreeHGlobal(hglobal);
                }
            }
            return retValue;
        }
    }
}
