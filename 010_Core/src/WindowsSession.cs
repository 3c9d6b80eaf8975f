/*
 * Reacts to Windows session switches by running lock or unlock handling on a background worker,
 * keeping a locked flag and publishing lock and unlock events to the rest of the application. A
 * disconnect or lock marks the session locked and restarts ticket listening. Outside normal mode
 * it also shows the curtain and hands off to desktop switching, then tells the connection when
 * logged in. Connects and unlocks clear the flag and restore desktop state. Nothing happens until
 * ListenForSessionChanges is called, and Dispose detaches the handler; LockWorkstation asks
 * Windows to lock on the worker thread.
 */
using System;
using Microsoft.Win32;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Threading;
using GARRADEX.SpineClient;
using System.Threading;
using GARRADEX.TicketAPI;
using System.Security.Permissions;
using GARRADEX.SpineClient.Events;
using System.Runtime.InteropServices;

namespace Core
{
    public class WindowsSession : IWindowsSession, IDisposable
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly IDesktopSwitching _desktopSwitching;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISpineConnection _spineConnection;
        private readonly ITicketAPI _ticketApi;
        private readonly IMode _mode;
        private readonly IDelegateWorker _delegateWorker;
        /// <summary>
        /// Serialises the lock and unlock handlers, so worker threads started by switches in quick
        /// succession can't interleave their flag changes and published events.
        /// </summary>
        private readonly object lockObject = new object();
        private bool _isDisposed;
        /// <summary>
        /// Written only inside the lock by the two handlers but read without it by IsLocked, so a
        /// caller may see a value that is about to change.
        /// </summary>
        private bool _isLocked;

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public WindowsSession(IEventAggregator eventAggregator, ISpineConnection spineConnection, ITicketAPI ticketAPI,
            IDesktopSwitching desktopSwitching, IMode mode, IDelegateWorker delegateWorker)
        {
            _eventAggregator = eventAggregator;
            _spineConnection = spineConnection;
            _ticketApi = ticketAPI;
            _desktopSwitching = desktopSwitching;
            _mode = mode;
            _delegateWorker = delegateWorker;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public bool IsLocked()
        {
            return _isLocked;
        }

        public void ListenForSessionChanges()
        {
            // SystemEvents.SessionSwitch is static, so this instance stays referenced until
            // unsubscribed, and calling this twice attaches the handler twice.
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }
        public void UnListenForSessionChanges()
        {
            // Removal works with a freshly built delegate because delegates compare equal by
            // target and method.
            SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }

        public void LockWorkstation()
        {

           // HandleLockWorkstation ignores its argument; the object only satisfies the worker's
           // one-parameter signature.
           _delegateWorker.Start<object, TaskResult<bool>>(HandleLockWorkstation, HandleLockWorkstationCompleted
               , new object());
        }

        
   private TaskResult<bool> HandleLockWorkstation(object ignore)
        {
            Logger.Debug("WindowsSession - LockWorkstation.");

            TaskResult<bool> result = new TaskResult<bool>();

            // Outside normal mode the curtain and the main-desktop check both happen before the
            // lock call.
            if(! _mode.IsNormalMode)
            {
                if (_spineConnection.IsLoggedIn)
                {
                    _eventAggregator.GetEvent<OnShowCurtainEvent>().Publish(null);
                }
                _desktopSwitching.VerifyOnMainDesktop();
            }
            // A failure is only logged: result.Result stays false, and the completion handler
            // ignores the result anyway.
            bool response = NativeMethods.LockWorkStation();
            if (!response)
            {
                Logger.Debug($"WindowsSession - LockWorkStation failed - GetLastError returned: {Marshal.GetLastWin32Error()}.");
            }

            return result;
        }

        private void HandleLockWorkstationCompleted(TaskResult<bool> result)
        {
            Logger.Debug($"HandleLockWorkstationCompleted");
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Any other reason, such as logon or logoff, falls through and does nothing.
            switch (e.Reason)
            {
                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.RemoteDisconnect:
                case SessionSwitchReason.SessionLock:
                    // Disconnects take the same path as a lock, so a console or remote disconnect
                    // also sets the flag, shows the curtain and notifies the connection.
                    _delegateWorker.Start<SessionSwitchReason, TaskResult<bool>>(HandleWindowsLocking, OnHandleWindowsLockingCompleted, e.Reason);
                    break;
                case SessionSwitchReason.ConsoleConnect:
                case SessionSwitchReason.RemoteConnect:
                case SessionSwitchReason.SessionUnlock:
                    _delegateWorker.Start<SessionSwitchReason, TaskResult<bool>>(HandleWindowsUnlocking, OnHandleWindowsUnlockingCompleted, e.Reason);
                    break;
            }
        }

        private TaskResult<bool> HandleWindowsLocking(SessionSwitchReason reason)
        {
            lock (lockObject)
            {
                TaskResult<bool> result = new TaskResult<bool>();

                _ticketApi.RestartListening();
                Logger.Debug("Thread id is {0}:", Thread.CurrentThread.ManagedThreadId);
                Logger.Debug("SystemEvents_SessionSwitch: {0}", reason);

                // Set before the mode-dependent steps, so IsLocked reports true even if a later
                // call throws.
                _isLocked = true;

                if (!_mode.IsNormalMode)
                {
                    if (_spineConnection.IsLoggedIn)
                    {
                        _eventAggregator.GetEvent<OnShowCurtainEvent>().Publish(null);
                    }

                    _desktopSwitching.HandleWindowsLocking();
                }

                // Published in every mode, after any desktop handling has finished.
                _eventAggregator.GetEvent<OnWindowsLockedEvent>().Publish(null);

                // Login state is read again here, so it can differ from the check above if it
                // changed in between.
                if (_spineConnection.IsLoggedIn)
                {
                    _spineConnection.HandleWindowsLocking();
                }

                result.Result = true;
                return result;
            }
        }

        private void OnHandleWindowsLockingCompleted(TaskResult<bool> result)
        {
            // Only failures are logged; a successful run produces no output.
            if (result.Error != null)
            {
                Logger.Warn($"WindowsSession - HandleWindowsLocking failed", result.Error);
            }
        }

        private TaskResult<bool> HandleWindowsUnlocking(SessionSwitchReason reason)
        {
            lock (lockObject)
            {
                TaskResult<bool> result = new TaskResult<bool>();

                _ticketApi.RestartListening();
                Logger.Debug("Thread id is {0}:", Thread.CurrentThread.ManagedThreadId);
                Logger.Debug("SystemEvents_SessionSwitch: {0}", reason);

                // Unlocking never touches the curtain or the connection; it only restores desktop
                // state and publishes the unlocked event.
                _isLocked = false;

                if (!_mode.IsNormalMode)
                {
                    _desktopSwitching.HandleWindowsUnlocked();
                }

                _eventAggregator.GetEvent<OnWindowsUnlockedEvent>().Publish(null);

                result.Result = true;
                return result;
            }
        }

        private void OnHandleWindowsUnlockingCompleted(TaskResult<bool> result)
        {
            if (result.Error != null)
            {
                Logger.Warn($"WindowsSession - HandleWindowsUnLocking failed", result.Error);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the handler is removed at most once.
            if (_isDisposed)
                return;
            if (disposing)
            {
                // Only the explicit Dispose path unsubscribes; this class has no finaliser, so
                // disposing is false only when a derived class passes it.
                UnListenForSessionChanges();
            }
            _isDisposed = true;
        }     
    }
}
