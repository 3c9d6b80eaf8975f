/*
 * Drives the card check on the main desktop. When the signed-in session is locked by the card's
 * withdrawal while Windows stays unlocked, in a mode that has no card-removed prompt or mobility
 * timers for it (enhanced normal), the form asks for the card again. Reinserting the card shows
 * the reading state; the session's own card closes the form (CertificatesContext unlocks the
 * session), another card shows an error. The user may also lock Windows or log out from it.
 */
using System;
using Core.Events;
using Core.Presentables;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using NLog;

namespace Core.Presenters
{
    public class VerificationPresenter : IVerificationObserver
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IVerificationForm _view;
        private readonly ISpineConnection _spineConnection;
        private readonly IWindowsSession _windowsSession;
        private readonly IKeyboardProvider _keyboardProvider;
        private readonly IMode _mode;
        /// <summary>
        /// Set only by RequestCard and cleared by Close. The reading and mismatch handlers change
        /// the form only while it is set, so card events of an ordinary log-in or unlock leave the
        /// hidden form alone.
        /// </summary>
        private bool _verificationRequired;

        public VerificationPresenter(IVerificationForm view, IEventAggregator eventAggregator, ISpineConnection spineConnection,
            IWindowsSession windowsSession, IKeyboardProvider keyboardProvider, IMode mode)
        {
            _view = view;
            _spineConnection = spineConnection;
            _windowsSession = windowsSession;
            _keyboardProvider = keyboardProvider;
            _mode = mode;

            // The status text is refreshed at each log-in from the validated Cn, so it is ready
            // before the form is ever shown.
            eventAggregator.GetEvent<OnLoggedIntoSpineEvent>().Subscribe(x =>
                _view.SessionStatus = string.Format(UserInterfaceStrings.VerificationFormSessionStatus, _spineConnection.ValidationResponse.Cn));
            eventAggregator.GetEvent<OnSpineSessionLockedEvent>().Subscribe(x => RequestCard());
            eventAggregator.GetEvent<OnCertificateMatchingEvent>().Subscribe(x => OnReadingCard());
            eventAggregator.GetEvent<OnCertificateMatchEvent>().Subscribe(x => Close());
            eventAggregator.GetEvent<CertificateMismatchEvent>().Subscribe(x => OnMismatchCertificate());
            eventAggregator.GetEvent<OnSpineSessionUnlockedEvent>().Subscribe(x => Close());
            eventAggregator.GetEvent<OnWindowsLockedEvent>().Subscribe(x => Close());
            eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>().Subscribe(x => Close());
        }

        public void Start()
        {
            _view.AttachPresenter(this);
        }

        /// <summary>
        /// Close runs first; the logged-out event that Disconnect then publishes calls Close again,
        /// which only repeats the same resets.
        /// </summary>
        public void Logout()
        {
            Close();
            _spineConnection.Disconnect(true);
        }

        public void LockSession()
        {
            Logger.Debug("Locking Windows from LockSession in VerificationPresenter.");
            Close();
            _windowsSession.LockWorkstation();
        }

        public void ShowKeyboard(IntPtr hWnd)
        {
            _keyboardProvider.ShowKeyboard();
        }

        public void HideKeyboard()
        {
            _keyboardProvider.HideKeyboard();
        }

        private void RequestCard()
        {
            // In every other case the form stays as it was and the flag is not set, so later card
            // events change nothing.
            if (_windowsSession.IsLocked() || _mode.IsNormalMode || _mode.IsSessionPersistenceEnabled || _mode.IsMobilityPersistenceEnabled)
            {
                return;
            }

            Logger.Debug("VerificationPresenter - the session is locked: asking for the card.");
            _verificationRequired = true;
            // The reading state and the no-card prompt are reset before the form is shown, so a
            // message from an earlier attempt is not displayed.
            _view.IsReadingCard = false;
            _view.ErrorMessage = UserInterfaceStrings.VerificationNoCardInserted;
            _view.IsVisible = true;
        }

        private void OnReadingCard()
        {
            if (_verificationRequired)
            {
                // The mismatch message from a wrong card is cleared, so it does not stay beside
                // the reading state.
                _view.ErrorMessage = string.Empty;
                _view.IsReadingCard = true;
            }
        }

        private void OnMismatchCertificate()
        {
            if (_verificationRequired)
            {
                // Reading stops and the form keeps waiting; the flag stays set, so the next
                // insertion is handled again.
                _view.IsReadingCard = false;
                _view.ErrorMessage = UserInterfaceStrings.VerificationIncorrectCardInsertedErrorMessage;
            }
        }

        /// <summary>
        /// All close paths end verification, so card events are ignored until the next session
        /// lock.
        /// </summary>
        private void Close()
        {
            _verificationRequired = false;
            _view.IsReadingCard = false;
            _view.IsVisible = false;
        }
    }
}
