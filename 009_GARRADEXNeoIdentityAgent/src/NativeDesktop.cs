/*
 * Wraps the Windows desktop calls behind the INativeDesktop interface and logs each switch result
 * at debug level. IsInputDesktop opens the current input desktop, compares desktop names through
 * GetUserObjectInformation, and closes only the handle it opened itself.
 */
using System;
using System.Text;
using Core;
using NLog;

namespace GARRADEX.NeoIdentityAgent
{
    /// <summary>
    ///     The Windows desktop calls behind DesktopSwitching.
    /// </summary>
    public class NativeDesktop : INativeDesktop
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public bool SwitchDesktop(IntPtr hDesktop)
        {
            var switched = NativeMethods.SwitchDesktop(hDesktop);
            Logger.Debug("NativeDesktop - SwitchDesktop({0}) returned {1}.", hDesktop, switched);
            return switched;
        }

        /// <summary>
        ///     A desktop handle opened anew differs from the one kept, so the desktops are compared
        ///     by name.
        /// </summary>
        public bool IsInputDesktop(IntPtr hDesktop)
        {
            // The call passes no flags, no inheritance and no access rights. If it fails and
            // returns a zero handle, the answer is false.
            var hInputDesktop = NativeMethods.OpenInputDesktop(0, false, 0);
            if (hInputDesktop == IntPtr.Zero)
            {
                return false;
            }

            try
            {
                var name = GetName(hDesktop);
                // A null name never matches. So if the kept desktop's name cannot be read, the
                // result is false even when the input name can be read.
                return name != null && name == GetName(hInputDesktop);
            }
            finally
            {
                // Closes only the handle opened in this method; the caller's hDesktop is left
                // open.
                NativeMethods.CloseDesktop(hInputDesktop);
            }
        }

        private static string GetName(IntPtr hDesktop)
        {
            var name = new StringBuilder(256);
            // The buffer holds 256 characters, but the size is passed in bytes: 256 × 2 = 512 for
            // UTF-16. A failed call returns null.
            return NativeMethods.GetUserObjectInformation(hDesktop, NativeMethods.UOI_NAME, name, name.Capacity * 2, out _) ? name.ToString() : null;
        }
    }
}
