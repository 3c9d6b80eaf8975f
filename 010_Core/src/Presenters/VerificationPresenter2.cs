/*
 * Drives the re-verification form shown while a national session is signed in. Bus events such as
 * a desktop switch after a Windows unlock, or a mandatory one- or two-factor request, call
 * ReverifyCredentials, which picks the form mode and sets _mandatoryVerificationRequired. A PIN
 * entered on the form runs Authenticate on the worker, which loads the card certificate, signs the
 * challenge and unlocks the session. OnAuthenticationCompleted then either hides the form or shows
 * the error and restarts the countdown. A card withdrawn during that run cancels the worker
 * through _isAuthenticating and _cardPulledDuringAuth, and an expired countdown locks Windows.
 */
namespace Core.Presenters;

using NLog;
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;

using global::Core.Certificates;
using global::Core.CertificateHandlers;
using global::Core.Events;
using global::Core.Presentables;
using global::Core.Properties;

using global::GARRADEX.ICardServiceProvider.Events;

using global::GARRADEX.NeoCrossCutter;
using global::GARRADEX.NeoCrossCutter.Observers;
using global::GARRADEX.NeoCrossCutter.Threading;

using global::GARRADEX.SpineClient.Events;
using Unity;
using global::GARRADEX.SpineClient;

public class VerificationPresenter2 : IVerificationObserver2
{
    private readonly IApplicationContext _applicationContext;
    private readonly IDelegateWorker _authenticationWorker;
    private readonly Core.Certificates.CertificatesContext _certificatesContext;
    private readonly IEventAggregator _eventAggregator;
    private readonly IKeyboardProvider _keyboardProvider;
    private readonly Core.Certificates.MobilityPersistenceOrganiser _mobilityPersistenceOrganiser;
    private readonly ISpineConnection _spineConnection;
    private readonly IDesktopSwitching _desktopSwitching;
    private readonly IVerificationForm2 _view;
    private readonly IWindowsSession _windowsSession;
    private bool _disposed;
    /// <summary>
    /// Set by ReverifyCredentials and cleared by a successful Authenticate or by ResumeSession;
    /// certificate match, mismatch and reading events only change the form while it is true.
    /// </summary>
    private bool _mandatoryVerificationRequired;
    /// <summary>
    /// True from PinChanged until OnAuthenticationCompleted, which is the window in which
    /// OnActiveCardChanged cancels the worker.
    /// </summary>
    private bool _isAuthenticating;
    /// <summary>
    /// Records that a card was withdrawn during a run, so the completion handler reports the
    /// removal even if the task itself ended without error.
    /// </summary>
    private bool _cardPulledDuringAuth;
    private readonly Object _lockObject = new object();

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    public VerificationPresenter2(IVerificationForm2 verificationForm,
        IEventAggregator eventAggregator,
        IWindowsSession windowsSession,
        ISpineConnection spineConnection,
        IApplicationContext applicationContext,
        Core.Certificates.CertificatesContext certificateContext,
        IDelegateWorker authenticationWorker,
        Core.Certificates.MobilityPersistenceOrganiser mobilityPersistenceOrganiser,
        IKeyboardProvider keyboardProvider,
        IDesktopSwitching desktopSwitching)
    {
        _view = verificationForm;
        _eventAggregator = eventAggregator;
        _spineConnection = spineConnection;
        _windowsSession = windowsSession;
        _certificatesContext = certificateContext;
        _authenticationWorker = authenticationWorker;
        _mobilityPersistenceOrganiser = mobilityPersistenceOrganiser;
        _applicationContext = applicationContext;
        _keyboardProvider = keyboardProvider;
        _desktopSwitching = desktopSwitching;
        // The form is hidden when Windows locks; re-verification is requested only after the
        // desktop switch that follows an unlock, not on the lock itself.
        _eventAggregator.GetEvent<OnWindowsLockedEvent>().Subscribe(x => HandleWindowsLocking());

        // The user name stored here is what ReverifyCredentials later formats into the form title.
        _eventAggregator.GetEvent<OnLoggedIntoSpineEvent>().Subscribe(x =>
        {
            _view.SessionStatus = string.Format(UserInterfaceStrings.VerificationFormSessionStatus, _spineConnection.ValidationResponse.Cn);
            _view.UserName = _spineConnection.ValidationResponse.Cn;
        });
        _eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>().Subscribe(x => HideView());

        _eventAggregator.GetEvent<OnDesktopSwitchedAfterWindowsUnlock>().Subscribe(x => HandleWindowsUnlocked());
        // One- and two-factor requests take the same path; ReverifyCredentials decides from the
        // mobility state whether a PIN is asked for.
        _eventAggregator.GetEvent<OnOneFactorReverificationMandatoryEvent>().Subscribe(x => ReverifyCredentials());
        _eventAggregator.GetEvent<OnTwoFactorReverificationMandatoryEvent>().Subscribe(x => ReverifyCredentials());
        _eventAggregator.GetEvent<OnCertificateMatchEvent>().Subscribe(x => ResumeSession());
        _eventAggregator.GetEvent<CertificateMismatchEvent>().Subscribe(x => OnMismatchCertificate());
        _eventAggregator.GetEvent<OnCertificateMatchingEvent>().Subscribe(x => InformUserThatWereReadingCertificate());
        // A card withdrawal only matters while a PIN authentication is running; see
        // OnActiveCardChanged.
        _eventAggregator.GetEvent<OnCertificateWithdrawnEvent>().Subscribe(x => OnActiveCardChanged(x));
        _isAuthenticating = false;
        _cardPulledDuringAuth = false;
    }

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    public void Start()
    {
        _view.AttachPresenter(this);
    }

    public bool IsVisible()
    {
        return _view.IsVisible;
    }

    /// <summary>
    /// Unlike LockSession, this ends the national session instead of leaving it connected; the form
    /// and on-screen keyboard are closed either way.
    /// </summary>
    public void Logout()
    {
        _spineConnection.Disconnect(true);
        _view.IsVisible = false;
        _keyboardProvider.HideKeyboard();
    }

    public void LockSession()
    {
        Logger.Debug("Locking Windows from LockSession in VerificationPresenter2.");
        _windowsSession.LockWorkstation();
        _view.IsVisible = false;
        _keyboardProvider.HideKeyboard();
    }

    public void ShowKeyboard(IntPtr hWnd)
    {
        _keyboardProvider.ShowKeyboard();
    }

    public void HideKeyboard()
    {
        _keyboardProvider.HideKeyboard();
    }

    public void CheckOnSecondDesktop()
    {
        _desktopSwitching.VerifyOnSecondDesktop();
    }

    /// <summary>
    /// Needs exactly one identified certificate. For example, two inserted cards give the
    /// double-insertion message and zero gives the no-card message; in both cases no authentication
    /// starts and the countdown keeps running.
    /// </summary>
    public void PinChanged(SecureString pin)
    {
        Logger.Debug($"Now in PinChanged method");
        if (pin == null)
        {
            throw new ArgumentNullException("pin");
        }
        else if (_certificatesContext.CertificatesIdentified.Count > 1)
        {
            OnDuplicateCertificate();
        }
        else if (_certificatesContext.CertificatesIdentified.Count <= 0)
        {
            OnNewCertificateUnavailable();
        }
        else
        {
            // The flags are set before the worker starts, so a withdrawal from here on cancels
            // this run. The countdown is stopped so it cannot lock Windows mid sign-in;
            // OnAuthenticationCompleted restarts it on failure.
            _isAuthenticating = true;
            _cardPulledDuringAuth = false;
            _view.StopCountdownTimer();
            _view.SetProgress(1, String.Empty);
            // Authenticate runs on the worker with the PIN, and its TaskResult is handed to
            // OnAuthenticationCompleted.
            _authenticationWorker.Start<SecureString, TaskResult<object>>(Authenticate, OnAuthenticationCompleted, pin);
        }
    }

    /// <summary>
    /// Called when the form's countdown runs out and does the same steps as LockSession, so an
    /// unanswered re-verification ends in a locked workstation with the session still connected.
    /// </summary>
    public void VerificationCountdownExpired()
    {
        Logger.Debug("Locking Windows from VerificationCountdownExpired in VerificationPresenter2.");
        _windowsSession.LockWorkstation();
        _view.IsVisible = false;
        _keyboardProvider.HideKeyboard();
    }

    /// <summary>
    /// Runs on the worker. Every failure, including a certificate that cannot be read, is returned
    /// in result.Error instead of being thrown, and the progress bar is reset on every path.
    /// </summary>
    private TaskResult<object> Authenticate(SecureString pin)
    {
        TaskResult<object> result = new TaskResult<object>();
        // PinChanged only starts this when exactly one certificate was identified; this takes the
        // first entry of the list as it stands now.
        CertificateLoader certificateLoader = _certificatesContext.CertificatesIdentified.FirstOrDefault();
        _view.ErrorMessage = String.Empty;

        try
        {
            _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionPinSet, 40);

            X509Certificate2 certificate = certificateLoader.LoadCertificate(LoadCertificateType.Spine);

            if (certificate == null)
            {
                throw new InvalidOperationException(string.Format(UserInterfaceStrings.VerificationIssueReadingCertificate));
            }

            // Reader name and PIN are set on the connection before the certificate is set, the
            // challenge signed and the session unlocked, in that order. If any of these steps
            // throws, the rest are skipped and control goes to the catch.
            _spineConnection.Readername = certificateLoader.CertificateProvider.CardReaderName;
            _spineConnection.Securepin = pin;

            _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionSigning, 60);

            _spineConnection.SetCertificate(certificate);
            _spineConnection.SignChallenge();
            _spineConnection.UnlockSession();

            // This card becomes the active certificate only after a successful unlock, so a failed
            // PIN leaves the previous one in place.
            _certificatesContext.ActiveCertificate = certificateLoader;

            _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionEnd, 100);

            // A completed two-factor check turns mobility mode off, so the next
            // ReverifyCredentials uses the plain CertificateAndPin mode.
            if (_mobilityPersistenceOrganiser.IsActive)
                _mobilityPersistenceOrganiser.IsActive = false;

            _mandatoryVerificationRequired = false;

            _keyboardProvider.HideKeyboard();

            _eventAggregator.GetEvent<OnMobilityTwoFactorCompleteEvent>().Publish(new OnMobilityReverificationCompleteEventArgs(true));
        }
        catch (Exception ex)
        {
            // A blocked PIN is recognised only when the exception message exactly matches the
            // pin-blocked text; other errors simply go back as result.Error.
            if (ex.Message == UserInterfaceStrings.SmartCardErrorPinBlocked)
            {
                // This reads the certificate that was active before this attempt, because
                // ActiveCertificate is only assigned on success above. A virtual card gets the
                // plain blocked message; any other card gets the message with a link read from
                // configuration.
                if (_certificatesContext?.ActiveCertificate?.CertificateProvider?.IsVirtualCard == true)
                {
                    _eventAggregator.GetEvent<OnMessageRequiredEvent>().Publish(new global::GARRADEX.SpineClient.Events.MessageEventArgs(UserInterfaceStrings.VirtualPinBlockedMessageTitle, UserInterfaceStrings.VirtualPinBlockedMessage, ""));
                }
                else
                {
                    string linkAddress = ConfigReader.Instance.GetString(ConfigurationKeys.SmartcardAreaBrowserUrl);
                    _eventAggregator.GetEvent<OnMessageRequiredEvent2>().Publish(new global::GARRADEX.SpineClient.Events.MessageEventArgs2(UserInterfaceStrings.PinBlockedMessageTitle,
                                                                                                becauseMessage: UserInterfaceStrings.PinBlockedNewMessage1,
                                                                                                linkAddress: linkAddress,
                                                                                                linkMessage: UserInterfaceStrings.PinBlockedLinkMessage,
                                                                                                endMessage: UserInterfaceStrings.PinBlockedNewMessage2));
                }
            }

            // The blocked-PIN message is published in addition to this error, which
            // OnAuthenticationCompleted shows on the form.
            result.Error = ex;
        }
        finally
        {
            _view.SetProgress(0, string.Empty);
        }

        return result;
    }

    #region Presenter Methods

    /// <summary>
    /// Decides the form state from the result. A run cancelled otherwise changes nothing; an error or a card
    /// pulled mid-run shows a message and restarts the countdown; success hides the form.
    /// </summary>
    private void OnAuthenticationCompleted(TaskResult<object> result)
    {
        Logger.Trace($"OnAuthenticationCompleted");
        _isAuthenticating = false;
        // _cardPulledDuringAuth stays set on this path; PinChanged clears it before the next run.
        if (_authenticationWorker.IsCancellationPending && !_cardPulledDuringAuth)
        {
            // do nothing as this task was cancelled for a reason other than a pulled card
        }
        else if ((result.Error != null) || _cardPulledDuringAuth)
        {
            // A pulled card takes priority over the task's own error, so the user sees the
            // card-removed message.
            if (_cardPulledDuringAuth)
            {
                Logger.Debug("Resetting countdown timer due to the removal of the Smart Card");
                _view.ErrorMessage = Resources.ERR_SCARD_REMOVED_REVERIFICATION;
            }
            else
            {
                _view.ErrorMessage = result.Error.Message;
            }
            _cardPulledDuringAuth = false;
            // The countdown was stopped in PinChanged; restarting it means an unanswered form
            // still ends in VerificationCountdownExpired.
            _view.StartCountdownTimer();
        }
        else
        {
            _view.IsVisible = false; 
            _keyboardProvider.HideKeyboard();
            // Marks the card that was just used as active and present; if the list has emptied in
            // the meantime, nothing is marked.
            CertificateLoader certificateLoader = _certificatesContext.CertificatesIdentified.FirstOrDefault();

            if (certificateLoader != null)
            {
                certificateLoader.CertificateProvider.IsCardActiveAndPresent = true;
            }
        }
    }
    #endregion

    #region Private Methods

    void HideView()
    {
        _view.IsVisible = false;
    }
    
    /// <summary>
    /// On a certificate match during a mandatory re-verification, the form closes without a PIN. In
    /// mobility mode, the one-factor timers are also stopped and one-factor completion is
    /// published.
    /// </summary>
    void ResumeSession()
    {
        if (_mandatoryVerificationRequired)
        {
            _view.IsReadingCard = false;
            _view.IsVisible = false;

            if (_mobilityPersistenceOrganiser.IsActive)
            {
                _mobilityPersistenceOrganiser.DisableOneFactorTimers();
                _eventAggregator.GetEvent<OnMobilityOneFactorCompleteEvent>().Publish(new OnMobilityReverificationCompleteEventArgs(true));
            }
        }

        // Cleared unconditionally, so repeated match events cannot reopen or re-complete the
        // re-verification.
        _mandatoryVerificationRequired = false;
    }
    
    void HandleWindowsLocking()
    {
        Logger.Debug($"VerificationPresenter - HandleWindowsLocked().");
        _view.IsVisible = false;
        _keyboardProvider.HideKeyboard();
    }

    void HandleWindowsUnlocked()
    {
        Logger.Debug($"VerificationPresenter - Handle OnDesktopSwitchedAfterWindowsUnlocked().");
        ReverifyCredentials();
    }

    void OnNewCertificateUnavailable()
    {
        _view.ErrorMessage = string.Format(UserInterfaceStrings.VerificationNoCardInserted);
    }

    void OnDuplicateCertificate()
    {
        _view.ErrorMessage = UserInterfaceStrings.DoubleInsertion;
    }
    
    /// <summary>
    /// A wrong card only shows an error while re-verification is pending; the form stays open for
    /// the right card.
    /// </summary>
    void OnMismatchCertificate()
    {
        if (_mandatoryVerificationRequired)
        {
            _view.IsReadingCard = false;
            _view.ErrorMessage = UserInterfaceStrings.VerificationIncorrectCardInsertedErrorMessage;
        }
    }

    /// <summary>
    /// Returns at once when there is no session. Otherwise it picks the mode: mobility idle or
    /// one-factor hides the PIN field, while mobility two-factor and the plain case ask for it. For
    /// example, mobility active but neither idle nor one-factor gives Mobility_CertificateAndPin
    /// with the two-factor title.
    /// </summary>
    void ReverifyCredentials()
    {
        Logger.Debug($"VerificationPresenter - ReverifyCredentials().");

        if (!_spineConnection.IsLoggedIn)
            return;

        if (_mobilityPersistenceOrganiser.IsActive)
        {
            if (_mobilityPersistenceOrganiser.IsIdleOrOneFactorReverificationRequired)
            {
                if (_mobilityPersistenceOrganiser.IsIdle)
                {
                    _view.ReverificationType = ReverificationType.Mobility_Idle;
                    _view.HidePIN();
                    _view.Title = UserInterfaceStrings.VerificationOneFactorTitle;
                }
                else
                {
                    _view.ReverificationType = ReverificationType.Mobility_CertificateOnly;
                    _view.HidePIN();
                    _view.Title = string.Format(UserInterfaceStrings.VerificationOneFactorTitle, _view.UserName);
                }
            }
            else
            {
                _view.ReverificationType = ReverificationType.Mobility_CertificateAndPin;
                _view.RequestPIN();
                _view.Title = string.Format(UserInterfaceStrings.VerificationTwoFactorTitle, _view.UserName);
            }
        }
        else
        {
            _view.ReverificationType = ReverificationType.CertificateAndPin;
            _view.RequestPIN();
            _view.Title = string.Format(UserInterfaceStrings.VerificationTwoFactorTitle, _view.UserName);
        }

        // Set after the mode is chosen, so match, mismatch and reading events from here on act on
        // the form; the previous error is cleared for the new attempt.
        _mandatoryVerificationRequired = true;
        _view.IsVisible = true;
        _view.ErrorMessage = string.Empty;
    }
    
    /// <summary>
    /// Only acts while Authenticate is running: the worker is cancelled and the withdrawal
    /// recorded, so OnAuthenticationCompleted can report it.
    /// </summary>
    private void OnActiveCardChanged(string identifier)
    {
        try
        {
            if (_isAuthenticating)
            {
                Logger.Debug("VerificationPresenter2::OnActiveCardChanged: Smart Card removed during reverification. Setting the reset flag to true");
                _authenticationWorker.Cancel(); // cancel the execution of the Authenticate method
                _cardPulledDuringAuth = true;
            }
        }
        catch (Exception)
        {

        }
    }
    
    /// <summary>
    /// While a re-verification is pending, shows the reading state and reopens the form if it is
    /// hidden, for instance after HandleWindowsLocking hid it without clearing the flag.
    /// </summary>
    void InformUserThatWereReadingCertificate()
    {
        if (_mandatoryVerificationRequired)
        {
            _view.Title = UserInterfaceStrings.VerificationCheckingCertificate;
            _view.IsReadingCard = true;
            if (!_view.IsVisible) _view.IsVisible = true;
        }
    }

    #endregion

    /// <summary>
    /// Once _disposed is set, repeated calls return early.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
            return;
        if (disposing)
        {
        }

        _disposed = true;
    }
}
