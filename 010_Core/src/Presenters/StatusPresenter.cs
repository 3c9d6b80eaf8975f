/*
 * Keeps a status form in step with the Spine login state and the session-expiry countdowns. The
 * constructor subscribes handlers to aggregator events and to the mode's PropertyChanged. Login,
 * logout and view-initialised events repopulate the identity fields. Reverification updates, a
 * Windows lock, two-factor completion and turning mobility persistence off rewrite the countdown
 * fields. Start must be called to attach the presenter to the view, while Open and Close only set
 * its visibility.
 */
using Core.Events;
using Core.Presentables;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Core.Presenters
{
    public class StatusPresenter : IStatusObserver
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Thread _mainUIThread;
        private readonly ISpineConnection _spineConnection;
        private readonly IStatusForm _view;
        private readonly IMode _mode;

        /// <summary>
        /// All subscriptions are made here, so events published before construction are not seen,
        /// and the view may receive values before Start attaches the presenter.
        /// </summary>
        public StatusPresenter(IStatusForm statusForm, IEventAggregator eventAggregator, ISpineConnection spineConnection,
            Thread mainUIThread, IMode mode)
        {
            _view = statusForm;
            _spineConnection = spineConnection;
            _eventAggregator = eventAggregator;
            _mainUIThread = mainUIThread;
            _mode = mode;
            // Only the logout handler is passed through RunOnThread with the stored UI thread;
            // every other handler calls its method directly.
            _eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>().Subscribe(x => this.RunOnThread(_mainUIThread, RefreshStatus));
            _eventAggregator.GetEvent<OnLoggedIntoSpineEvent>().Subscribe(x => RefreshStatus());
            _eventAggregator.GetEvent<OnStatusRequestedEvent>().Subscribe(x => Open());
            _eventAggregator.GetEvent<OnViewsInitialisedEvent>().Subscribe(x => RefreshStatus());
            _eventAggregator.GetEvent<OnReverificationTimeUpdateEvent>().Subscribe(
                x => UpdateSessionExpiryStatus(x.TimeStarted, x.IdleSecondsRemaining, x.OneFactorSecondsRemaining, x.TwoFactorSecondsRemaining));
            // A Windows lock or a completed mobility two-factor passes zero for every count, which
            // blanks all countdown fields and the card-removal time.
            _eventAggregator.GetEvent<OnWindowsLockedEvent>().Subscribe(x => UpdateSessionExpiryStatus(System.DateTime.Now, 0, 0, 0));
            _eventAggregator.GetEvent<OnMobilityTwoFactorCompleteEvent>().Subscribe(x => UpdateSessionExpiryStatus(System.DateTime.Now, 0, 0, 0));
            _mode.PropertyChanged += mode_PropertyChanged;
        }

        public void Start()
        {
            _view.AttachPresenter(this);
        }

        public void Close()
        {
            _view.IsVisible = false;
        }


        private void mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a switch of mobility persistence to off clears the countdowns; switching it on
            // leaves the current values in place.
            if (e.PropertyName.Equals(nameof(IMode.IsMobilityPersistenceEnabled)))
            {
                if (!_mode.IsMobilityPersistenceEnabled)
                {
                    UpdateSessionExpiryStatus(System.DateTime.Now, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Writes every identity field in both branches, so the form never keeps values from the
        /// previous session; the version is filled either way.
        /// </summary>
        private void RefreshStatus()
        {
            if (_spineConnection.IsLoggedIn)
            {
                var currentUserRole = _spineConnection.CurrentUserRole;
                var validateResponse = _spineConnection.ValidationResponse;
                _view.Status = UserInterfaceStrings.StatusLoggedOn;
                _view.Username = _spineConnection.ValidationResponse.Cn;
                // A user without a current role shows NoRolesAssigned for both role and
                // organisation instead of dereferencing null.
                _view.Role = currentUserRole != null ? currentUserRole.Position : UserInterfaceStrings.NoRolesAssigned;
                _view.Organisation = currentUserRole != null ? currentUserRole.Organisation : UserInterfaceStrings.NoRolesAssigned;
                // Stored times are converted to local time and written with the full date/time
                // pattern "F" through the shared format provider.
                _view.LogonTime = validateResponse.LogonTime.ToLocalTime().ToString("F", Constants.DateFormatProvider);
                _view.ExpiryTime = validateResponse.ExpiryTime.ToLocalTime().ToString("F", Constants.DateFormatProvider);
                _view.Version = this.GetFileVersion();
            }
            else
            {
                _view.Status = UserInterfaceStrings.StatusLoggedOff;
                _view.Username = UserInterfaceStrings.StatusFormNotLoggedIn;
                _view.Role = UserInterfaceStrings.StatusFormNotLoggedIn;
                _view.Organisation = UserInterfaceStrings.StatusFormNotLoggedIn;
                _view.LogonTime = UserInterfaceStrings.StatusFormNotLoggedIn;
                _view.ExpiryTime = UserInterfaceStrings.StatusFormNotLoggedIn;
                _view.Version = this.GetFileVersion();
            }
        }

        public void Open()
        {
            _view.IsVisible = true;
        }

        /// <summary>
        /// Reads the file version from the entry assembly's file on disk, returning an empty string
        /// when there is no entry assembly.
        /// </summary>
        private string GetFileVersion()
        {
            string result = string.Empty;
            var assembly = Assembly.GetEntryAssembly();

            if (assembly != null)
            {
                var path = assembly.Location;
                result = FileVersionInfo.GetVersionInfo(path).FileVersion;
            }

            return result;
        }

        /// <summary>
        /// Each count is in seconds; a positive value becomes "H hour M minutes S seconds", and
        /// zero or less blanks that field. For example, 3725 seconds gives 1 hour 2 minutes 5
        /// seconds.
        /// </summary>
        private void UpdateSessionExpiryStatus(DateTime timeRemoved, 
            int idleTimeRemaining, int oneFactorTimeRemaining, int twoFactorTimeRemaining) {
            if (idleTimeRemaining > 0)
            {
                var idleTimeSpan = TimeSpan.FromSeconds(idleTimeRemaining);
                var stringOut = String.Format("{0:D1} hour {1:D1} minutes {2:D1} seconds", idleTimeSpan.Hours, idleTimeSpan.Minutes, idleTimeSpan.Seconds);
                _view.IdleRequiredIn = stringOut;
            }
            else
            {
                _view.IdleRequiredIn = string.Empty;
            }

            if (oneFactorTimeRemaining > 0)
            {
                var oneFactorTimeSpan = TimeSpan.FromSeconds(oneFactorTimeRemaining);
                var stringOut = String.Format("{0:D1} hour {1:D1} minutes {2:D1} seconds", oneFactorTimeSpan.Hours, oneFactorTimeSpan.Minutes, oneFactorTimeSpan.Seconds);
                _view.OneFactorRequiredIn = stringOut;
            }
            else
            {
                _view.OneFactorRequiredIn = string.Empty;
            }

            if (twoFactorTimeRemaining > 0 )
            {
                var twoFactorTimeSpan = TimeSpan.FromSeconds(twoFactorTimeRemaining);
                var stringOut = String.Format("{0:D1} hour {1:D1} minutes {2:D1} seconds", twoFactorTimeSpan.Hours, twoFactorTimeSpan.Minutes, twoFactorTimeSpan.Seconds);
                _view.TwoFactorRequiredIn = stringOut;
                // The removal time is shown only alongside a positive two-factor countdown and is
                // cleared together with it; it is written as a long time string in the current
                // culture.
                _view.SmartCardRemovedTime = timeRemoved.ToLongTimeString();
            }
            else
            {
                _view.TwoFactorRequiredIn = string.Empty;
                _view.SmartCardRemovedTime = string.Empty;
            }
        }
    }
}
