/*
 * Turns events from the event aggregator into logoffs, workstation locks or application exit,
 * subscribing to all of them in the constructor. The connection is disconnected in three ways:
 * when the session expires, on the third counted unlock attempt while the connection is locked,
 * and when the locked-state scheduler finds that the screen has stayed locked past the configured
 * limit. Each session-timer event runs an idle check that locks the workstation once the last
 * input is older than the configured idle seconds, unless the mobility organiser's own idle timer
 * is running. The lock, unlock and logoff handlers set and reset the shared fields
 * _lockStateStartDate and _unlockCount.
 */
using System;
using System.Windows.Forms;
using Core.Certificates;
using Microsoft.Win32;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Events;
using GARRADEX.NeoCrossCutter.Threading;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;

namespace Core
{
    public class ApplicationController : IDisposable
    {
        private readonly CertificatesContext _certificatesContext;
        private readonly IEventAggregator _eventAggregator;
        private readonly IScheduler _lockedStateTimer;
        private readonly MobilityPersistenceOrganiser _mobilityPersistenceOrganiser;
        private readonly ISpineConnection _spineConnection;
        private readonly WindowsInput _windowsInput;
        private readonly IWindowsSession _windowsSession;
        private bool _disposed;
        /// <summary>
        /// Set when the workstation locks; lockedStateTimer_Tick measures the time spent locked
        /// from it in UTC, so a time-zone change does not shift the measurement.
        /// </summary>
        private DateTimeOffset _lockStateStartDate;
        private readonly IMode _mode;
        /// <summary>
        /// Counts unlock-attempt requests while the connection is locked. It is reset to zero on
        /// logoff, on connection unlock, on Windows unlock in normal mode, and after the third
        /// attempt forces a logoff.
        /// </summary>
        private int _unlockCount;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        // ReSharper disable once TooManyArguments
        public ApplicationController(IEventAggregator eventAggregator, ISpineConnection spineConnection, IWindowsSession windowsSession,
            CertificatesContext certificatesContext, MobilityPersistenceOrganiser mobilityPersistenceOrganiser, IScheduler scheduler, IMode mode)
        {
            _windowsInput = new WindowsInput();
            _eventAggregator = eventAggregator;
            _windowsSession = windowsSession;
            _spineConnection = spineConnection;
            _certificatesContext = certificatesContext;
            _mobilityPersistenceOrganiser = mobilityPersistenceOrganiser;
            _lockedStateTimer = scheduler;
            _mode = mode;
            
            // Every handler ignores the event payload, so only the arrival of each event matters.
            _eventAggregator.GetEvent<OnNoRolesAvailableErrorEvent>().Subscribe(x => LogOff());
            _eventAggregator.GetEvent<OnSpineSessionExpiredEvent>().Subscribe(x => HandleSessionExpired());
            _eventAggregator.GetEvent<OnWindowsLockedEvent>().Subscribe(x => StartLogOffTimer());
            _eventAggregator.GetEvent<OnWindowsUnlockedEvent>().Subscribe(x => OnWindowsUnlocked());
            _eventAggregator.GetEvent<OnIncrementLogoffCounterRequestEvent>().Subscribe(x => IncrementLogoffCounter());
            _eventAggregator.GetEvent<OnSpineSessionUnlockedEvent>().Subscribe(x => OnSpineSessionUnlocked());
            _eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>().Subscribe(x => HandleLogoff());
            _eventAggregator.GetEvent<OnExitRequiredEvent>().Subscribe(x => ApplicationExit());
            _eventAggregator.GetEvent<OnSessionTimerElapsedEvent>().Subscribe(x => HandleSessionTimerElapsed());
            // Registers the tick callback; StartLogOffTimer starts the scheduler, and the logoff
            // and unlock handlers stop it.
            _lockedStateTimer.OnTrigger(lockedStateTimer_Tick);
            SystemEvents.TimeChanged += HandleTimeChange;
        }

        protected virtual int TimeAllowedLockedUntilLogoff
        {
            get
            {
                // Reads the configured seconds and caps them at 25800: 30000 becomes 25800, while
                // 600 passes through unchanged. A value of zero makes the first tick log off at
                // once.
                var timeAllowed = ConfigReader.Instance.GetInt32(ConfigurationKeys.SecondsAllowedScreenLockBeforeLogoff);
                return  timeAllowed > 25800  ? 25800 : timeAllowed;
            }
        }

        protected virtual int IdleTimeAllowed
        {
            get
            {
                // No upper cap is applied here, unlike the locked-time limit.
                return ConfigReader.Instance.GetInt32(ConfigurationKeys.SecondsAllowedIdleBeforeLogoff);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        private void HandleTimeChange(object sender, EventArgs e)
        {
            if (_spineConnection.IsLoggedIn && _mode.IsMobilityPersistenceEnabled)
            {
                _mobilityPersistenceOrganiser.HandleTimeChange();
            }
        }


        private void HandleSessionExpired()
        {
            // Returns before publishing, so an expiry that arrives after logoff shows no
            // notification.
            if (!_spineConnection.IsLoggedIn) return;
            _spineConnection.Disconnect(true);

            string message = UserInterfaceStrings.LogoffSessionTimedOut;
            _eventAggregator.GetEvent<OnNotificationEvent>().Publish(message);
        }

        private void HandleSessionTimerElapsed()
        {
            // Idle locking is skipped when not logged in or when the screen is already locked; at
            // that point the locked-state timer governs logoff.
            if (!_spineConnection.IsLoggedIn || _windowsSession.IsLocked()) return;

            if (_mobilityPersistenceOrganiser.IsActive && _mobilityPersistenceOrganiser.IsIdleTimerRunning)
            {
                Logger.Debug("Mobility Idle Timer is running, so don't check other idle timer.");
                return;
            }
            Logger.Debug("Mobility Idle Timer is NOT running...  Need to check other idle timer...");

            var idleSeconds = _windowsInput.GetLastUserInputTimeInSeconds();
            // With IdleTimeAllowed at 300 and 320 seconds since the last input, the remaining
            // interval is -20 and the workstation locks; with 100 seconds it is 200 and nothing
            // happens.
            var remainingInterval =  IdleTimeAllowed - idleSeconds;

            Logger.Debug("Time Idle is: {0}.  Remaining time is: {1}.", idleSeconds, remainingInterval);

            if (remainingInterval > 0)
                return;

            _windowsSession.LockWorkstation();
        }

        private void IncrementLogoffCounter()
        {
            Logger.Debug("HandleWindowsUnlocked starting....");

            // Counts only while the connection is logged in but locked; requests at any other time
            // leave the counter unchanged.
            if (!_spineConnection.IsLoggedIn || !_spineConnection.IsLocked) return;

            _unlockCount++;
            Logger.Debug($"HandleWindowsUnlocked:  unlockCount = {_unlockCount}");
            // Counts 1 and 2 return here; the third logs off, notifies the user and then resets
            // the counter to zero.
            if (_unlockCount < 3) return;
            LogOff();

            _eventAggregator.GetEvent<OnNotificationEvent>().Publish(
                string.Format(UserInterfaceStrings.TooManyUnlockAttemptsNotification));

            _unlockCount = 0;
        }

        private void HandleLogoff()
        {
            _unlockCount = 0;
            _lockedStateTimer.Stop();
        }

        private void lockedStateTimer_Tick()
        {
            var timeSinceLastResetInSeconds =( DateTimeOffset.UtcNow - _lockStateStartDate).TotalSeconds;
            // Rounds to the nearest second with ties to even, so 2.5 becomes 2 and 3.5 becomes 4.
            var elapsedIntervalInSeconds = (int) Math.Round(timeSinceLastResetInSeconds, MidpointRounding.ToEven);
            // With a limit of 600 and 601 seconds elapsed, the remaining interval is -1 and the
            // session is logged off. The scheduler is stopped by HandleLogoff on the logged-out
            // event, not here.
            var remainingInterval = TimeAllowedLockedUntilLogoff - elapsedIntervalInSeconds;

            if (remainingInterval > 0)
                return;


            LogOff();
        }

        public void ApplicationExit()
        {
            Logger.Debug("ApplicationController.cs - ApplicationExit starts.");
            // Disconnects before Application.Exit ends the message loops.
            LogOff();
            Logger.Debug("ApplicationController.cs - Logoff now completed.");
            Application.Exit();
            Logger.Debug("ApplicationController.cs - Application.Exit now completed.");
        }


        public void LogOff()
        {
            // The guard makes repeated calls from the tick, the unlock counter and exit do nothing
            // once the connection is disconnected.
            if (_spineConnection.IsLoggedIn)
            {
                _spineConnection.Disconnect(true);
            }
        }


        private void StartLogOffTimer()
        {
            if (!_spineConnection.IsLoggedIn) return;
            // The start time is recorded before Start, so elapsed time is measured from the moment
            // of locking.
            _lockStateStartDate = DateTimeOffset.UtcNow;
            _lockedStateTimer.Start();
        }

        private void OnSpineSessionUnlocked()
        {
            _lockedStateTimer.Stop();
            _unlockCount = 0;
        }

        private void OnWindowsUnlocked()
        {
            // Outside normal mode, a Windows unlock leaves the timer and counter running; only
            // OnSpineSessionUnlocked then clears them.
            if (!_mode.IsNormalMode) return;

            _lockedStateTimer.Stop();
            _unlockCount = 0;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    SystemEvents.TimeChanged -= HandleTimeChange;
                }
                _disposed = true;
            }
        }
    }
}
