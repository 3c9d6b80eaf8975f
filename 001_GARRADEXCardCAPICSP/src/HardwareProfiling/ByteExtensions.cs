using System;
using System.Runtime.InteropServices;

namespace GARRADEX.CardCAPICSP.HardwareProfiling {
    public static class ByteExtensions {

        public static string ToStringAuto(this byte[] bytes) {
            string retValue = string.Empty;
            IntPtr hglobal = IntPtr.Zero;

            try {
                hglobal = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, hglobal, bytes.Length);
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
