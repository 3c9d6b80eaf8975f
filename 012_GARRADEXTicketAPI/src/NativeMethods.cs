/*
 * Reads the window station name and the user name of the current Terminal Services session through
 * wtsapi32. Both getters follow the same steps: query one WTSInfoClass value into a buffer the
 * system allocates, copy it out as an ANSI string, then free the buffer in a finally block. A
 * failed query returns null instead of throwing.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace GARRADEX.TicketAPI
{
    class NativeMethods
    {
        /// <summary>
        /// Passed as the session id, -1 means the session the calling process runs in.
        /// </summary>
        internal const int WTSCurrentSession = -1;

        /// <summary>
        /// Members are passed to the native call as their integer positions, starting at 0, so
        /// their order must match the native enumeration; inserting or reordering members asks for
        /// different information.
        /// </summary>
        internal enum WTSInfoClass
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo
        }

        [DllImport("wtsapi32.dll", EntryPoint = "WTSQuerySessionInformation")]
        internal static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTSInfoClass wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemory", ExactSpelling = true)]
        internal static extern void WTSFreeMemory(IntPtr memory);


        internal static string GetSessionName()
        {
            uint bytes;
            IntPtr pStr = IntPtr.Zero;
            bool rv;

            try
            {
                // IntPtr.Zero as the server handle means the local server; the byte count is not
                // used, since the string is read up to its terminating null.
                rv = WTSQuerySessionInformation(IntPtr.Zero, NativeMethods.WTSCurrentSession, WTSInfoClass.WTSWinStationName, out pStr, out bytes);
                if (!rv)
                {
                    return null;
                }

                // The string is copied into managed memory before the finally block frees the
                // native buffer, so the returned value survives the free.
                return Marshal.PtrToStringAnsi(pStr);
            }
            finally
            {
                WTSFreeMemory(pStr);
                pStr = IntPtr.Zero;
            }
        }


        internal static string GetUserName()
        {
            uint bytes;
            IntPtr pStr = IntPtr.Zero;
            bool rv;

            try
            {
                // Same query as GetSessionName, but asking for the session's user name.
                rv = WTSQuerySessionInformation(IntPtr.Zero, NativeMethods.WTSCurrentSession, WTSInfoClass.WTSUserName, out pStr, out bytes);
                if (!rv)
                {
                    return null;

                }
                return Marshal.PtrToStringAnsi(pStr);
            }
            finally
            {
                WTSFreeMemory(pStr);
                pStr = IntPtr.Zero;
            }

        }
    }
}
