/*
 * Turns the end of a mobility one-factor or two-factor check into the outcome form, and carries
 * out the button the user picks. Both completion events go through ShowReverificationOutcome,
 * which shows the form only when mobility persistence is on. Each button handler hides the form
 * and then publishes a status or settings request, locks Windows, or disconnects.
 */
using Core.Events;
using Core.Presentables;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using GARRADEX.SpineClient;

namespace Core.Presenters
{
    /// <summary>
    /// Tells the user how a mobility re-verification (card only, or card and PIN) ended, for a
    /// session in mobility mode only, and offers the status and settings views, a lock and a log-out from there.
    /// </summary>
    public class MobilityReverificationOutcomePresenter : IMobilityReverificationOutcomeObserver
    {
        private readonly IMobilityReverificationOutcomeForm _view;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISpineConnection _spineConnection;
        private readonly IWindowsSession _windowsSession;
        private readonly IMode _mode;

        public MobilityReverificationOutcomePresenter(IMobilityReverificationOutcomeForm view, IEventAggregator eventAggregator,
            ISpineConnection spineConnection, IWindowsSession windowsSession, IMode mode)
        {
            _view = view;
            _eventAggregator = eventAggregator;
            _spineConnection = spineConnection;
            _windowsSession = windowsSession;
            _mode = mode;

            _eventAggregator.GetEvent<OnMobilityOneFactorCompleteEvent>().Subscribe(x => ShowReverificationOutcome(x.IsSuccess));
            _eventAggregator.GetEvent<OnMobilityTwoFactorCompleteEvent>().Subscribe(x => ShowReverificationOutcome(x.IsSuccess));
        }

        public void Start()
        {
            _view.AttachPresenter(this);
        }

        public void ShowReverificationOutcome(bool isSuccess)
        {
            // The mode is read at each event, not at subscription; in any other mode the outcome
            // is dropped and nothing is shown.
            if (_mode.IsMobilityPersistenceEnabled)
            {
                _view.ShowOutcome(isSuccess);
            }
        }

        /// <summary>
        /// Every handler hides the form before acting, so it does not stay up over the status,
        /// settings, lock or log-out that follows.
        /// </summary>
        public void ShowStatusForm()
        {
            _view.IsVisible = false;
            _eventAggregator.GetEvent<OnStatusRequestedEvent>().Publish(null);
        }

        public void ShowSettingsForm()
        {
            _view.IsVisible = false;
            _eventAggregator.GetEvent<OnSettingsRequestedEvent>().Publish(null);
        }

        public void OnCancelled()
        {
            _view.IsVisible = false;
        }

        public void LockSession()
        {
            _view.IsVisible = false;
            _windowsSession.LockWorkstation();
        }

        public void LogOut()
        {
            _view.IsVisible = false;
            // With true, SpineConnection also ends the configured processes after the server
            // logout, as long as a session existed.
            _spineConnection.Disconnect(true);
        }
    }
}
