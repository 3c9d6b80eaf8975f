/*
 * Declares Win32 entry points from user32, Gdi32 and wtsapi32, plus constants and a callback
 * delegate, so managed forms can shape windows, strip system-menu items, bring windows forward,
 * and receive window-event, shell and session-change notifications. Callers chain the calls. For
 * example, the verification form gets a handle from GetSystemMenu, counts its items with
 * GetMenuItemCount, then passes count minus one to RemoveMenu with MF_BYPOSITION to drop the last
 * item. Handles returned by SetWinEventHook and OpenInputDesktop must later go back to
 * UnhookWinEvent and CloseDesktop.
 */
namespace GARRADEX.NeoIdentityAgent
{
    using System;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    ///     Used to access the native windows "User32" library, and various related
    ///     libraries to affect window manipulation on Windows 7.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Makes RemoveMenu treat nPosition as a zero-based index rather than a command identifier,
        /// so with 7 items, position 6 is the last one.
        /// </summary>
        internal const int MF_BYPOSITION = 0x400;
        /// <summary>
        /// Zero is the object id that means the window itself rather than one of its parts.
        /// </summary>
        internal const int OBJIDWINDOW = 0;
        /// <summary>
        /// Zero is the child id that means the object itself rather than a child element.
        /// </summary>
        internal const int CHILDIDSELF = 0;

        /// <summary>
        /// CharSet.Auto picks how the string lParam is marshalled.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

        /// <summary>
        /// The last two arguments give the width and height of the ellipse used for the rounded
        /// corners.
        /// </summary>
        [DllImport("Gdi32.dll")]
        internal static extern IntPtr CreateRoundRectRgn(
            int nLeftRect,
            int nTopRect,
            int nRightRect,
            int nBottomRect,
            int nWidthEllipse,
            int nHeightEllipse
        );

        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The native side keeps only a function pointer, so the caller must hold a reference to
        /// the delegate for as long as the hook is active.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SetWinEventHook(
            uint eventMin,
            uint eventMax,
            IntPtr hmodWinEventProc,
            WinEventDelegate lpfnWinEventProc,
            uint idProcess,
            uint threadId,
            uint flags);

        /// <summary>
        /// The signature must match the native callback exactly, because marshalling is driven by
        /// these parameter types.
        /// </summary>
        internal delegate void WinEventDelegate(
            IntPtr windowHandleEventHook,
            uint eventType,
            IntPtr windowHandle,
            int idObject,
            int idChild,
            uint dwEventThread,
            uint dwmsEventTime);

        [DllImport("user32.dll")]
        internal static extern bool UnhookWinEvent(IntPtr windowHandleEventHook);

        /// <summary>
        /// The same string returns the same message id everywhere in the session, and zero means
        /// failure.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern int RegisterWindowMessage(string message);

        /// <summary>
        /// The callee writes into the StringBuilder, so its capacity must be set first.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool SendMessage(IntPtr windowHandle, uint message, int wparam, StringBuilder lparam);

        [DllImport("User32.dll", SetLastError = true)]
        internal static extern IntPtr SendMessage(
            IntPtr windowHandle,
            int message,
            int wparam,
            int lparam);

        /// <summary>
        /// ExactSpelling stops the runtime from searching for A or W suffixed entry points.
        /// </summary>
        [DllImport("User32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
            EntryPoint = "DeregisterShellHookWindow")]
        internal static extern bool DeregisterShellHookWindow(
            IntPtr hWnd);

        [DllImport("User32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
            EntryPoint = "RegisterShellHookWindow")]
        internal static extern int RegisterShellHookWindow(
            IntPtr hWnd);

        /// <summary>
        /// The window then receives session-change messages, and their codes match
        /// WindowsSessionState.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        internal static extern bool WTSRegisterSessionNotification(
            IntPtr hWnd,
            int dwFlags);
        
        /// <summary>
        /// Call this before the registered window is destroyed.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        internal static extern bool WTSUnRegisterSessionNotification(
            IntPtr hWnd);

        // More info on removing the Close button from a form for specific situations
        // https://msdn.microsoft.com/en-us/library/windows/desktop/ms647634.aspx?f=255&MSPPError=-2147217396
        [DllImport("User32")]
        internal static extern int RemoveMenu(IntPtr hMenu,  // Handle to menu.
                                              int nPosition, // Specifies the menu item by position or identifier.
                                              int wFlags);   // Flags specifying how the function performs.

        // Retrieves the handle of the current system menu associated with a specified window.
        // https://msdn.microsoft.com/en-us/library/windows/desktop/ms646985.aspx?f=255&MSPPError=-2147217396
        [DllImport("User32")]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd,    // HWND hWnd, A handle to the window that will own a copy of the system menu.
                                                    bool bRevert);  // BOOL bRevert  Specifies the action to take.

        //https://msdn.microsoft.com/en-us/library/windows/desktop/ms647978.aspx?f=255&MSPPError=-2147217396
        [DllImport("User32")]
        internal static extern int GetMenuItemCount(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CloseDesktop(IntPtr hDesktop);

        /// <summary>
        /// Index that makes GetUserObjectInformation return the object's name.
        /// </summary>
        internal const int UOI_NAME = 2;

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool SwitchDesktop(IntPtr hDesktop);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr OpenInputDesktop(uint dwFlags, bool fInherit, uint dwDesiredAccess);

        /// <summary>
        /// nLength is in bytes, so a StringBuilder of 256 characters needs 512, and lpnLengthNeeded
        /// reports the size required when it is too small.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool GetUserObjectInformation(IntPtr hObj, int nIndex, StringBuilder pvInfo, int nLength, out int lpnLengthNeeded);
    }
}
