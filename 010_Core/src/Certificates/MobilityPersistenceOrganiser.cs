/*
 * Runs timed reverification of a user session on a job scheduler with eight jobs. Some jobs count
 * down idle time and the one-factor and two-factor deadlines, some warn ahead of each, one
 * announces remaining times, and one marks two-factor as required near its deadline. Setting
 * IsActive to true rebuilds and starts the schedule only if the scheduler is stopped, while
 * Windows lock and spine logout events stop it. Certificate-present events pause or restart the
 * idle and one-factor jobs. A fired deadline locks the spine session if it is unlocked, sets a
 * required flag and publishes a mandatory reverification event.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using NLog;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Events;
using GARRADEX.NeoCrossCutter.Scheduler;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;

namespace Core.Certificates
{
    public class MobilityPersistenceOrganiser
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IJob _convertToTwoFactorReverificationJob;
        private readonly IEventAggregator _eventAggregator;
        private readonly IJob _idleAdvanceNotificationJob;
        private readonly IJob _idleJob;
        private readonly IInputTiming _inputTiming;
        private readonly IJobScheduler _jobScheduler;
        private readonly IJob _mobilityPersistenceInProgressJob;
        private readonly IJob _oneFactorAdvanceNotificationJob;
        private readonly IJob _oneFactorJob;
        private readonly ISpineConnection _spineConnection;
        private readonly IJob _twoFactorAdvanceNotificationJob;
        /// <summary>
        /// Declared as the concrete CountdownJob because AnnouncementEvent publishes its StartDate.
        /// </summary>
        private readonly CountdownJob _twoFactorJob;

        /// <summary>
        /// Recorded on every certificate event, even while inactive, so OnConvertToTwoFactorElapsed
        /// sees the latest state.
        /// </summary>
        private bool _isCertificatePresent;
        private bool _isEnabled;
        /// <summary>
        /// Remains null until SetCertificate is called, and VerifyCertificate dereferences it.
        /// </summary>
        private X509Certificate2 _lastCertificate;
        /// <summary>
        /// Seconds-since-input reading from the previous GetIdleRemainingTime call. A smaller new
        /// reading means the user gave input in between.
        /// </summary>
        private int _previousLastUserInputTime;

        #endregion

        #region Constructors

        public MobilityPersistenceOrganiser(IEventAggregator eventAggregator, IJobScheduler jobScheduler, IInputTiming inputTiming, ISpineConnection spineConnection)
        {
            _eventAggregator = eventAggregator;
            _jobScheduler = jobScheduler;
            _inputTiming = inputTiming;
            _spineConnection = spineConnection;

            // A DelegateJob pairs the action to run with a function that computes its remaining
            // time on each query. The idle time is therefore derived live from input timing.
            _idleJob = new DelegateJob("Idle", OnUserIdle, GetIdleRemainingTime);
            // The limit passed here is the property value read once at construction, so later
            // configuration changes do not reach the one-factor or two-factor countdowns.
            _oneFactorJob = new CountdownJob("One Factor reverification", ForceOneFactorReverification,
                TimeAllowedTillOneFactorReverify);
            _twoFactorJob = new CountdownJob("Two Factor Reverification", ForceTwoFactorReverification,
                TimeAllowedTillTwoFactorReverify);
            _idleAdvanceNotificationJob = new DelegateJob("Idle Advance notification", OnIdleAdvanceNotice,
                GetIdleAdvancedNoticeRemainingTime);
            _oneFactorAdvanceNotificationJob = new DelegateJob("One Factor Reverification Notice",
                OnOneFactorAdvanceNotice, GetOneFactorAdvanceNoticeRemainingTime);
            _twoFactorAdvanceNotificationJob = new DelegateJob("Two Factor Reverification Notice",
                OnTwoFactorAdvanceNotice, GetTwoFactorAdvanceNoticeRemainingTime);
            _mobilityPersistenceInProgressJob = new TimerJob("Announcement", AnnouncementEvent);
            // Its remaining time is derived from the two-factor countdown, so it fires a fixed
            // interval before that deadline.
            _convertToTwoFactorReverificationJob = new DelegateJob("Convert to 2 factor Reverification",
                OnConvertToTwoFactorElapsed, GetTimeRemainingUntilConvertToTwoFactorReverfication);

            // A Windows lock and a spine logout both deactivate the organiser, which stops the
            // scheduler.
            _eventAggregator.GetEvent<OnWindowsLockedEvent>().Subscribe(x => HandleWindowsLocking());
            _eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>().Subscribe(x => IsActive = false);
            _eventAggregator.GetEvent<Events.ActiveCertificateChangedEvent>().Subscribe(OnActiveCardChanged);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting false stops the scheduler. Setting true rebuilds and starts it only if it is
        /// stopped, so a repeated true does not restart running timers.
        /// </summary>
        public bool IsActive
        {
            get => _isEnabled;
            set
            {
                if (value == false)
                {
                    Logger.Info("MobilityPersistenceOrganiser - setting IsActive to false");
                    _jobScheduler.Stop();
                }
                else
                {
                    Logger.Info("MobilityPersistenceOrganiser - setting IsActive to true");
                    if (_jobScheduler.IsRunning == false)
                    {
                        ResetJobSchedule();
                        _jobScheduler.Start();
                    }
                }

                // Assigned after the scheduler work, so handlers that run during ResetJobSchedule
                // still see the old value.
                _isEnabled = value;
            }
        }

        public bool IsIdleTimerRunning => _idleJob.IsEnabled;

        public bool IsIdle { get; set; }

        /// <summary>
        /// These flags are set when a reverification is forced and are cleared by ResetJobSchedule
        /// and, for the one-factor flag, by card removal.
        /// </summary>
        public bool IsIdleOrOneFactorReverificationRequired { get; set; }
        public bool IsTwoFactorReverificationRequired { get; set; }

        #endregion

        #region Timing Reverification Settings

        /// <summary>
        /// Each timing setting is read from ConfigReader on every access and capped from above
        /// only, so zero or negative values pass through. For example, an idle limit of 600 yields
        /// 300, and 120 stays 120.
        /// </summary>
        protected int TimeAllowedIdle
        {
            get
            {
                var timeAllowedIdle = ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationApplicationIdleTimeLimit);
                return timeAllowedIdle > 300 ? 300 : timeAllowedIdle;
            }
        }

        protected int TimeAllowedTillOneFactorReverify
        {
            get
            {
                var timeAllowedTillOneFactorReverify = ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationMaximumPeriodBeforeOneFactor);
                // Capped at 3600 seconds, one hour.
                return timeAllowedTillOneFactorReverify > 3600 ? 3600 : timeAllowedTillOneFactorReverify;
            }
        }

        protected int TimeAllowedTillTwoFactorReverify
        {
            get
            {
                var timeAllowedTillTwoFactorReverify = ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationMaximumPeriodBeforeTwoFactor);
                // Capped at 14400 seconds, four hours.
                return timeAllowedTillTwoFactorReverify > 14400 ? 14400 : timeAllowedTillTwoFactorReverify;
            }
        }

        protected int AdvanceNotifyTimeForIdleReverification
        {
            get
            {
                var advanceNotifyTimeForIdleReverification = ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationAdvanceNotifyTimeIdleReverification);
                return advanceNotifyTimeForIdleReverification > 120? 120: advanceNotifyTimeForIdleReverification;
            }
        }

        protected int AdvanceNotifyTimeForOneFactorReverification
        {
            get
            {
                var advanceNotifyTimeForOneFactorReverification = ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationAdvanceNotifyTimeOneFactorReverification);
                return advanceNotifyTimeForOneFactorReverification > 360 ? 360 : advanceNotifyTimeForOneFactorReverification;
            }
        }

        protected int AdvanceNotifyTimeForTwoFactorReverification
        {
            get
            {
                var advanceNotifyTimeForTwoFactorReverification = ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationAdvanceNotifyTimeTwoFactorReverification);
                return advanceNotifyTimeForTwoFactorReverification > 600 ? 600 : advanceNotifyTimeForTwoFactorReverification;
            }
        }

        /// <summary>
        /// Distance before the two-factor deadline at which the convert job fires. For example, a
        /// configured 1500 is cut to 1200.
        /// </summary>
        protected int TimeBeforeTwoFactorIsDueToConvertOneFactor
        {
            get
            {
                var timeBeforeConvertToTwoFactorReverfication = ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationTimeWhenTwoFactorIsDueToConvertOneFactor);
                return timeBeforeConvertToTwoFactorReverfication > 1200 ? 1200 : timeBeforeConvertToTwoFactorReverfication;
            }
        }

        /// <summary>
        /// Compared in ForceOneFactorReverification against the time left until conversion to
        /// two-factor.
        /// </summary>
        protected int TimeToShowOneFactorReverification
        {
            get
            {
                var timeToShowOneFactorReverification = ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationTimeToShowOneFactorReverification);
                return timeToShowOneFactorReverification > 240 ? 240 : timeToShowOneFactorReverification;
            }
        }

        protected int MobilityTimeToShowTwoFactorReverification
        {
            get
            {
                var timeToShowTwoFactorReverification = ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationTimeToShowTwoFactorReverification);
                return timeToShowTwoFactorReverification > 240 ? 240 : timeToShowTwoFactorReverification;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Pauses the same four jobs as the certificate-present branch. The two-factor, convert and
        /// announcement jobs keep running.
        /// </summary>
        public void DisableOneFactorTimers()
        {
            _idleJob.IsEnabled = false;
            _idleAdvanceNotificationJob.IsEnabled = false;
            _oneFactorJob.IsEnabled = false;
            _oneFactorAdvanceNotificationJob.IsEnabled = false;
        }

        /// <summary>
        /// Clears the required flags, stops the scheduler and refills its job list with the eight
        /// jobs, then resets each job. The caller starts the scheduler afterwards.
        /// </summary>
        private void ResetJobSchedule()
        {
            IsIdleOrOneFactorReverificationRequired = false;
            IsTwoFactorReverificationRequired = false;
            IsIdle = false;

            _jobScheduler.Stop();
            // Clearing first keeps repeated activations from adding the same jobs twice.
            _jobScheduler.AllJobs.Clear();

            _jobScheduler.AllJobs.Add(_idleJob);
            _jobScheduler.AllJobs.Add(_oneFactorJob);
            _jobScheduler.AllJobs.Add(_twoFactorJob);
            _jobScheduler.AllJobs.Add(_idleAdvanceNotificationJob);
            _jobScheduler.AllJobs.Add(_oneFactorAdvanceNotificationJob);
            _jobScheduler.AllJobs.Add(_twoFactorAdvanceNotificationJob);
            _jobScheduler.AllJobs.Add(_mobilityPersistenceInProgressJob);
            _jobScheduler.AllJobs.Add(_convertToTwoFactorReverificationJob);
            // Windows idle timing is reset before the jobs, so the idle job's first reading
            // follows the reset.
            _inputTiming.ResetWindowsIdleTimer();

            foreach (var job in _jobScheduler.AllJobs)
            {
                job.Reset();
            }
        }

        /// <summary>
        /// Returns the idle limit minus the seconds since last input. For example, 300 - 45 = 255,
        /// and the result goes negative once the limit has passed. Several callers query it, and
        /// each call updates _previousLastUserInputTime.
        /// </summary>
        private int GetIdleRemainingTime()
        {
           var lastUserInput = _inputTiming.GetLastUserInputTimeInSeconds();

            //if new user input reset the Idle Advanced Notification job
            if (_previousLastUserInputTime > lastUserInput)
            {
                // Only a disabled idle-notice job is reset when new input is detected. An enabled
                // one keeps its state.
                if (!_idleAdvanceNotificationJob.IsEnabled)
                {
                    _idleAdvanceNotificationJob.Reset();
                }
            }

            _previousLastUserInputTime = lastUserInput;
            int remainingTime = TimeAllowedIdle - lastUserInput;
            return remainingTime;
        }

        /// <summary>
        /// Time until the idle warning is due. For example, 255 remaining - 120 advance = 135.
        /// </summary>
        private int GetIdleAdvancedNoticeRemainingTime()
        {
            var remainingTime = GetIdleRemainingTime();
            var advanceTimeToNotify = AdvanceNotifyTimeForIdleReverification;
            return remainingTime - advanceTimeToNotify;
        }

        /// <summary>
        /// Same subtraction against the one-factor countdown. For example, 1000 - 360 = 640.
        /// </summary>
        private int GetOneFactorAdvanceNoticeRemainingTime()
        {
            var remainingTime = _oneFactorJob.GetRemainingTime();
            var advanceTimeToNotify = AdvanceNotifyTimeForOneFactorReverification;
            return remainingTime - advanceTimeToNotify;
        }

        private int GetTwoFactorAdvanceNoticeRemainingTime()
        {
            var remainingTime = _twoFactorJob.GetRemainingTime();
            var advanceTimeToNotify = AdvanceNotifyTimeForTwoFactorReverification;
            return remainingTime - advanceTimeToNotify;
        }

        /// <summary>
        /// For example, 3000 seconds left on the two-factor countdown minus a 1200 threshold gives
        /// 1800. The result goes negative inside the threshold window, when the convert job fires.
        /// </summary>
        public int GetTimeRemainingUntilConvertToTwoFactorReverfication()
        {
            var remainingTime = _twoFactorJob.GetRemainingTime();
            var advanceTimeToNotify = TimeBeforeTwoFactorIsDueToConvertOneFactor;
            return remainingTime - advanceTimeToNotify;
        }

        #endregion

        #region Card in/out

        /// <summary>
        /// Certificate presence pauses the idle and one-factor jobs. Absence restarts them from
        /// scratch. While inactive, only the presence flag is stored.
        /// </summary>
        private void OnActiveCardChanged(bool isCertificatePresent)
        {
            _isCertificatePresent = isCertificatePresent;

            if (!_isEnabled) return;

            if (isCertificatePresent)
            {
                _idleJob.IsEnabled = false;
                _idleAdvanceNotificationJob.IsEnabled = false;
                _oneFactorJob.IsEnabled = false;
                _oneFactorAdvanceNotificationJob.IsEnabled = false;
            }
            else
            {
                // Idle timing and the flags are reset before the jobs are reset, and the jobs are
                // reset before they are re-enabled, so they resume with fresh remaining times.
                _inputTiming.ResetWindowsIdleTimer();
                IsIdleOrOneFactorReverificationRequired = false;
                IsIdle = false;

                _idleJob.Reset();
                _idleAdvanceNotificationJob.Reset();
                _oneFactorJob.Reset();
                _oneFactorAdvanceNotificationJob.Reset();

                _idleJob.IsEnabled = true;
                _idleAdvanceNotificationJob.IsEnabled = true;
                _oneFactorJob.IsEnabled = true;
                _oneFactorAdvanceNotificationJob.IsEnabled = true;
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Publish reverification event to all listeners for the advance notification
        /// of idle time
        /// </summary>
        public void OnIdleAdvanceNotice()
        {

            // The warning is published only while idle time remains, and the seconds are formatted
            // into the resource string.
            var remainingTimeInSeconds = _idleJob.GetRemainingTime();
            if (remainingTimeInSeconds > 0)
            {
                OnNotificationEvent(string.Format(UserInterfaceStrings.MobilityIdleNotification,
                    remainingTimeInSeconds));
            }
        }

        /// <summary>
        /// Publish reverification event to all listeners for the advance notification
        /// of one factor reverification
        /// </summary>
        public void OnOneFactorAdvanceNotice()
        {
            // We are already notifying the user for the idle time re-verification
            _idleAdvanceNotificationJob.IsEnabled = false;

            var remainingTimeInSeconds = _oneFactorJob.GetRemainingTime();
            if (remainingTimeInSeconds > 0)
            {
                OnNotificationEvent(string.Format(UserInterfaceStrings.MobilityOneFactorNotification,
                    remainingTimeInSeconds));
            }
        }

        /// <summary>
        /// Publish reverification event to all listeners for the advance notification
        /// of two factor reverification
        /// </summary>
        public void OnTwoFactorAdvanceNotice()
        {
            // We are already notifying the user for the idle and one factor time re-verification
            _idleAdvanceNotificationJob.IsEnabled = false;
            // The two-factor notice supersedes both lower-level notices.
            _oneFactorAdvanceNotificationJob.IsEnabled = false;

            var remainingTimeInSeconds = _twoFactorJob.GetRemainingTime();
            if (remainingTimeInSeconds > 0)
            {
                OnNotificationEvent(string.Format(UserInterfaceStrings.MobilityTwoFactorNotification,
                    remainingTimeInSeconds));
            }
        }

        private void OnNotificationEvent(string notification)
        {
            // Every advance warning is published through this single notification event.
            _eventAggregator.GetEvent<OnNotificationEvent>().Publish(notification);
        }

        /// <summary>
        /// Set flag to automatically convert one factor reverification to two factor 
        /// reverification
        /// </summary>
        private void OnConvertToTwoFactorElapsed()
        {
            // The flag is set even without a certificate, but the forced two-factor reverification
            // runs only while a certificate is present.
            IsTwoFactorReverificationRequired = true;
            if (_isCertificatePresent)
            {
                ForceTwoFactorReverification();
            }
        }

        /// <summary>
        /// Publishes the remaining times of the reverification timers
        /// </summary>
        public void AnnouncementEvent()
        {
            // Disabled jobs report 0 through GetActiveJobTime, so listeners see zero for paused
            // timers.
            int idleTimerRemainingTime = GetActiveJobTime(_idleJob);
            int oneFactorTimerRemainingTime = GetActiveJobTime(_oneFactorJob);
            int twoFactorTimerRemainingTime = GetActiveJobTime(_twoFactorJob);

            _eventAggregator.GetEvent<Events.OnReverificationTimeUpdateEvent>().Publish(new Events.TimerUpdateEventArgs(_twoFactorJob.StartDate,
                idleTimerRemainingTime, oneFactorTimerRemainingTime, twoFactorTimerRemainingTime));
        }

        /// <summary>
        /// Throws on a null job. It queries the remaining time only for enabled jobs.
        /// </summary>
        private static int GetActiveJobTime(IJob job)
        {
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            var tempTime = 0;
            if (job.IsEnabled)
            {
                tempTime = job.GetRemainingTime();
            }
            return tempTime;
        }

        /// <summary>
        /// An idle timeout is handled as a forced one-factor reverification, which may escalate to
        /// two-factor.
        /// </summary>
        public void OnUserIdle()
        {
            IsIdle = true;
            ForceOneFactorReverification();
        }

        /// <summary>
        /// Not subscribed in this class. A caller must invoke it after a system clock change so
        /// that each scheduled job can run ResetOnTimeChange.
        /// </summary>
        public void HandleTimeChange()
        {
            foreach (var job in _jobScheduler.AllJobs)
            {
                job.ResetOnTimeChange();
            }
        }

        /// <summary>
        /// Notify  users that application needs 
        /// re-verification with card only
        /// </summary>
        private void ForceOneFactorReverification()
        {
            // prevent the idle and card time being triggered again
            _idleJob.IsEnabled = false;
            _idleAdvanceNotificationJob.IsEnabled = false;
            _oneFactorJob.IsEnabled = false;
            _oneFactorAdvanceNotificationJob.IsEnabled = false;
            var timeToShowTheOneFactorReverification = TimeToShowOneFactorReverification;
            var timeBeforeConvertToTwoFactorReverification = _convertToTwoFactorReverificationJob.GetRemainingTime();
            // Skips straight to two-factor when conversion would come before the one-factor
            // prompt's display time ends. For example, with a display time of 240 and 180 seconds
            // until conversion, 240 > 180 chooses two-factor. With 600 seconds until conversion,
            // the one-factor path runs.
            if (timeToShowTheOneFactorReverification > timeBeforeConvertToTwoFactorReverification)
            {
                Logger.Info("User was idle; but the idle timer would last for {0}sec and a 2 factor reverification will be required in {1} - therefore skipping straight to 2 factor reverification", timeToShowTheOneFactorReverification, timeBeforeConvertToTwoFactorReverification);
                ForceTwoFactorReverification();
            }
            else
            {
                Logger.Info("User is now forced to re-verifiy with certificate");
                IsIdleOrOneFactorReverificationRequired = true;

                // The session is locked only if it is not already locked, and the same check
                // appears in the two-factor path.
                if (!_spineConnection.IsLocked)
                {
                    _spineConnection.LockSession();
                }

                // The event carries a null payload. Listeners react to the event itself.
                _eventAggregator.GetEvent<Events.OnOneFactorReverificationMandatoryEvent>().Publish(null);
            }
        }

        /// <summary>
        /// Notify users that application needs re-verification with 
        /// card and passcode
        /// </summary>
        public void ForceTwoFactorReverification()
        {
            // prevent the idle, card times, two factor timer being triggered again
            _idleJob.IsEnabled = false;
            _idleAdvanceNotificationJob.IsEnabled = false;
            _oneFactorJob.IsEnabled = false;
            _oneFactorAdvanceNotificationJob.IsEnabled = false;
            // Unlike the one-factor path, this also disables the two-factor notice. The two-factor
            // countdown and the convert job are left enabled.
            _twoFactorAdvanceNotificationJob.IsEnabled = false;
            Logger.Info("User is now forced to re-verifiy with certificate and pin");

            IsTwoFactorReverificationRequired = true;
            
            if (!_spineConnection.IsLocked)
            {
                _spineConnection.LockSession();
            }

            _eventAggregator.GetEvent<Events.OnTwoFactorReverificationMandatoryEvent>().Publish(null);
        }

        #endregion

        #region Room for extensibility...

        private void HandleWindowsLocking()
        {
            // Uses the same deactivation path as logout, which stops the scheduler.
            IsActive = false;
        }

        /// <summary>
        /// Set the X509Certificate used to verify that a mobility event is
        /// with the same user account. If not then need to do a full authentication. Keeping the
        /// certificate will allow the ability to verify the x509 certificate is the same to be validated
        /// </summary>
        /// <param name="lastCertificate">User certificate</param>
        internal void SetCertificate(X509Certificate2 lastCertificate)
        {
            // A null certificate is rejected, so the field is non-null once this has been called.
            if (lastCertificate == null)
            {
                throw new ArgumentNullException(nameof(lastCertificate));
            }

            _lastCertificate = lastCertificate;
        }

        /// <summary>
        /// Verifies that the certificate is the same as the last certificate for mobility
        /// </summary>
        /// <param name="newCertificate">Proposed user certificate</param>
        internal bool VerifyCertificate(X509Certificate2 newCertificate)
        {
            if (newCertificate == null)
            {
                throw new ArgumentNullException(nameof(newCertificate));
            }

            // X509Certificate.Equals compares issuer and serial number, so a reissued certificate
            // with a different serial does not match.
            var certificatesAreTheSame = _lastCertificate.Equals(newCertificate);
            return certificatesAreTheSame;
        }
        #endregion
    }
}
