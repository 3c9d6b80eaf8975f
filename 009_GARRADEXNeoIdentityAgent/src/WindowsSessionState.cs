namespace GARRADEX.NeoIdentityAgent
{
    /// <summary>
    ///     Session state change codes reported by Windows session notifications.
    /// </summary>
    public enum WindowsSessionState
    {
        /// <summary>
        ///     Connect to the console
        /// </summary>
        WTS_CONSOLE_CONNECT = 0x1,

        /// <summary>
        ///     Disconnect to the console
        /// </summary>
        WTS_CONSOLE_DISCONNECT = 0x2,

        /// <summary>
        ///     Remote connect
        /// </summary>
        WTS_REMOTE_CONNECT = 0x3,

        /// <summary>
        ///     Remote disconnect
        /// </summary>
        WTS_REMOTE_DISCONNECT = 0x4,

        /// <summary>
        ///     Session Logon
        /// </summary>
        WTS_SESSION_LOGON = 0x5,

        /// <summary>
        ///     Session Logoff
        /// </summary>
        WTS_SESSION_LOGOFF = 0x6,

        /// <summary>
        ///     Windows 10 - triggered by PC lock (Win + L key). If WTSUnRegisterSessionNotification is also called the system
        ///     will not DISABLE inactivity lock/screensaver lock on 2012 or Win 7 when invoking an {LockWorkStation}
        /// </summary>
        WTS_SESSION_LOCK = 0x7,

        /// <summary>
        ///     Windows 10 - triggered by PC unlock in Windows (when logged in; username/password
        /// </summary>
        WTS_SESSION_UNLOCK = 0x8,

        /// <summary>
        ///     Session remote control status changed
        /// </summary>
        WTS_SESSION_REMOTE_CONTROL = 0x9,

        /// <summary>
        ///     Session created
        /// </summary>
        WTS_SESSION_CREATE = 0xA,

        /// <summary>
        ///     Session terminated
        /// </summary>
        WTS_SESSION_TERMINATE = 0xB
    }
}
