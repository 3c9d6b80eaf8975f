/*
 * Drives the smart-card PIN form, showing and hiding it in response to certificate, ticket and
 * Spine login events. When a PIN is entered with exactly one identified certificate, it starts
 * Authenticate on the delegate worker. Authenticate runs the card checks and the Spine challenge,
 * sign and authenticate sequence, reports progress steps to the view, and returns any failure
 * inside a TaskResult. OnAuthenticationCompleted then clears the connecting flag and either shows
 * the error or marks the card active. The _isConnecting flag is shared by these paths: it blocks a
 * second authentication and keeps cancel from hiding the form while connecting.
 */
using Core.Certificates;
using Core.CertificateHandlers;
using Core.CertificateHandlers.SmartCardCryptoProvider;
using Core.Events;
using Core.Extensions;
using Core.Presentables;
using GARRADEX.ICardServiceProvider;
using GARRADEX.ICardServiceProvider.Events;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using GARRADEX.NeoCrossCutter.Threading;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using GARRADEX.TicketAPI;
using GARRADEX.TicketAPI.Events;
using NLog;
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using MessageEventArgs = GARRADEX.SpineClient.Events.MessageEventArgs;

namespace Core.Presenters
{
  public class PinPresenter : IPinObserver
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IApplicationContext _applicationContext;
    private readonly IDelegateWorker _authenticationWorker;
    private readonly CertificatesContext _certificatesContext;
    private readonly IEventAggregator _eventAggregator;
    private readonly IKeyboardProvider _keyboardProvider;
    private readonly System.Threading.Thread _mainUiThread;
    private readonly ISpineConnection _spineConnection;
    private readonly ITicketServer _ticketServer;
    private readonly IPinForm _view;
    private readonly IWindowsSession _windowsSession;
    private readonly IMode _mode;
      /// <summary>
      /// Set when PinChanged starts the worker and cleared in OnAuthenticationCompleted. PinChanged
      /// ignores new PINs while it is true.
      /// </summary>
      private bool _isConnecting;
    /// <summary>
    /// Held only while PinChanged sets the active certificate, the first progress step and the
    /// connecting flag, and starts the worker.
    /// </summary>
    private readonly object _lockObject = new object();

    public PinPresenter(IPinForm pinForm,
      IEventAggregator eventAggregator,
      IApplicationContext applicationContext,
      IWindowsSession windowsSession,
      ISpineConnection spineConnection,
      ITicketServer ticketServer,
      IDelegateWorker authenticationWorker,
      CertificatesContext certificatesContext,
      IKeyboardProvider keyboardProvider,
      System.Threading.Thread mainUIThread,
      IMode mode)
    {
      _view = pinForm;
      _eventAggregator = eventAggregator;
      _spineConnection = spineConnection;
      _windowsSession = windowsSession;
      _ticketServer = ticketServer;
      _authenticationWorker = authenticationWorker;
      _certificatesContext = certificatesContext;
      _applicationContext = applicationContext;
      _keyboardProvider = keyboardProvider;
      _mainUiThread = mainUIThread;
      _mode = mode;

      // Only the logged-out handler is passed through RunOnThread with the main UI thread.
      // Role-selection events and explicit close requests both reset and hide the form.
      _eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>()
        .Subscribe(x => this.RunOnThread(_mainUiThread, OnLoggedOut));

      _eventAggregator.GetEvent<OnLoggedIntoSpineEvent>()
        .Subscribe(x => OnSpineConnected());

      _eventAggregator.GetEvent<OnRoleSelectionRequiredEvent>()
        .Subscribe(x => CloseAndResetForm());

      _eventAggregator.GetEvent<OnPinFormCloseRequiredEvent>()
        .Subscribe(x => CloseAndResetForm());

      _eventAggregator.GetEvent<OnCertificateIdentifiedEvent>()
        .Subscribe(certificateProvider => ShowView(certificateProvider));

      _eventAggregator.GetEvent<OnNoCardsRemainingEvent>()
        .Subscribe(x => HideViewOnDesktop());

      _eventAggregator.GetEvent<OnRequestTicketEvent>()
        .Subscribe(x => OnServerRequestsPin());

      _eventAggregator.GetEvent<OnLogoffUIEvent>()
        .Subscribe(x => OnUICancelledFromTicketAPI());

      _eventAggregator.GetEvent<OnCertificateLoadedEvent>()
        .Subscribe(x => OnCertificateLoaded());
    }

    public void Start()
    {
      _view.AttachPresenter(this);
    }

    /// <summary>
    /// Keeps the shared mode object and the connection's Mobility flag in step. OnLoggedOut resets
    /// only the mode side to false.
    /// </summary>
    public void SetMobilityPersistence(bool isMobilityPersistenceEnabled)
    {
      _mode.IsMobilityPersistenceEnabled = isMobilityPersistenceEnabled;
      _spineConnection.Mobility = isMobilityPersistenceEnabled;
    }

    public void SetTrainingMode(bool isTrainingModeEnabled)
    {
      _spineConnection.TrainingMode = isTrainingModeEnabled;
    }

    /// <summary>
    /// While connecting, the form stays visible. In every case progress is reset, the worker
    /// cancelled, the keyboard hidden and the Spine connection dropped.
    /// </summary>
    public void OnCancelled()
    {
      if (!_isConnecting)
      {
          _view.IsVisible = false;
      }

          ResetProgress();
      _authenticationWorker.Cancel();
      _keyboardProvider.HideKeyboard();
      _spineConnection.Disconnect(true);
    }

        public void ShowKeyboard()
    {
      _keyboardProvider.ShowKeyboard();
    }

    public void HideKeyboard()
    {
      _keyboardProvider.HideKeyboard();
    }

    public void OnTermsClicked()
    {
      var url = ConfigReader.Instance.GetString(ConfigurationKeys.EUATermsUrl);

      _applicationContext.LaunchUrl(url, ConfigurationKeys.LastTermsVisitDatePropertiesSettingsKey);
    }

    public void OnCertificateLoaded()
    {
      // Takes the first identified certificate as active, so at least one must be identified. If
      // the contact certificate fails to load, the form's message is left unchanged.
      _certificatesContext.ActiveCertificate = _certificatesContext?.CertificatesIdentified[0];
      X509Certificate2 certificate =
        _certificatesContext?.ActiveCertificate?.LoadCertificate(LoadCertificateType.Contact);
      if (certificate == null)
      {
        return;
      }
      var UUID = string.Empty;
      var firstName = string.Empty;
      var lastName = string.Empty;

      // A certificate whose name parses into three fields shows its card ID and user name.
      // Otherwise only the error message is cleared.
      if (GetVSCardSubjectAltNameDNUser(certificate, out UUID, out firstName, out lastName))
      {
        var strMessage = "Virtual Smart Card ID: " + UUID + " - " + firstName + " " + lastName;
        _view.SetNormalMessage(strMessage);
      }
      else
      {
        _view.ErrorMessage = string.Empty;
      }
    }

    public void PinChanged(SecureString pin)
    {
      _view.SetMessage(string.Empty);

      if (_isConnecting)
      {
        return;
      }

      // Exactly one identified certificate is required. More than one reports a double insertion,
      // none reports the certificate as unavailable, and in either case no authentication starts.
      if (_certificatesContext.CertificatesIdentified.Count > 1)
      {
        OnDuplicateCertificate();
      }
      else if (!(_certificatesContext.CertificatesIdentified.Count > 0))
      {
        OnNewCertificateUnavailable();
      }
      else
      {
        _view.IsCertificatePresent = true;
        // Under the lock the active certificate is set and progress step 1 is shown. The
        // connecting flag is raised before the worker starts, so later PinChanged calls return
        // early until completion. The PIN reaches Authenticate through the worker.
        lock (_lockObject)
        {
          _certificatesContext.ActiveCertificate = _certificatesContext.CertificatesIdentified[0];
          _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionSettingPin, 1);
          _view.SetProgress(1, string.Empty);
          _isConnecting = true;
          _view.ErrorMessage = string.Empty;
          _authenticationWorker.Start(Authenticate, OnAuthenticationCompleted, pin);
        }
      }
    }

    private void OnSpineConnected()
    {
      // If Windows is locked when Spine login completes, the connection is flagged as locked
      // before the form is reset and hidden.
      if (_windowsSession.IsLocked())
      {
        _spineConnection.IsLocked = true;
      }

      ResetProgress();
      _view.IsVisible = false;
      _keyboardProvider.HideKeyboard();
    }

    private void CloseAndResetForm()
    {
      ResetProgress();
      _view.IsVisible = false;
      _keyboardProvider.HideKeyboard();
    }

    private void ResetProgress()
    {
      _view.SetProgress(0, string.Empty);
    }

    /// <summary>
    /// Behaves like OnCancelled, except that the Spine connection is not disconnected.
    /// </summary>
    private void OnUICancelledFromTicketAPI()
    {
      if (!_isConnecting)
      {
        _view.IsVisible = false;
      }

      ResetProgress();
      _authenticationWorker.Cancel();
      _keyboardProvider.HideKeyboard();
    }

    private void OnServerRequestsPin()
    {
      // Opens the form only when no certificate is active. ShowView(null) skips the virtual-card
      // wait message, and SmartCardRequested then replaces any message it set.
      if (_certificatesContext.ActiveCertificate == null)
      {
        ShowView(null);
        _view.SetMessage(UserInterfaceStrings.SmartCardRequested);
      }
    }

    private void ShowView(GARRADEX.ICardServiceProvider.ICertificateProvider certificateProvider)
    {
      // Does nothing once logged into Spine. Progress and error are reset on every call, but the
      // form is made visible, and the virtual-card wait message set, only when it was hidden.
      if (_spineConnection.IsLoggedIn)
      {
        return;
      }
      _view.SetProgress(0, string.Empty);
      _view.ErrorMessage = string.Empty;

      if (!_view.IsVisible)
      {
        _view.IsVisible = true;
        if (certificateProvider != null && certificateProvider.IsVirtualCard)

          _view.SetNormalMessage("Please Wait. Obtaining User Credentials...");
      }
    }

    private void HideViewOnDesktop()
    {
      // On a tablet PC the form stays open after the last card is removed.
      if (!SystemParameters.IsTabletPC)
      {
        HideView();
      }
    }

    private void HideView()
    {
      _view.IsVisible = false;
      _keyboardProvider.HideKeyboard();
    }

    private void ShowError(Exception exception)
    {
      ResetProgress();
      _view.ErrorMessage = exception.Message;
    }

    private void OnNewCertificateUnavailable()
    {
      _view.IsCertificatePresent = false;
      _view.ErrorMessage = UserInterfaceStrings.PinFormCertificateUnavailableError;
    }

    private void OnDuplicateCertificate()
    {
        _view.IsCertificatePresent = false;
        _view.ErrorMessage = UserInterfaceStrings.DoubleInsertion;
    }

    private void OnLoggedOut()
    {
      // Ignored while the connection still reports logged in. Otherwise mobility persistence is
      // switched off, the active certificate cleared and the form hidden.
      if (_spineConnection.IsLoggedIn)
      {
        return;
      }

      _mode.IsMobilityPersistenceEnabled = false;

      _certificatesContext.ActiveCertificate = null;

      HideView();

      var identifiedCertificates = _certificatesContext.CertificatesIdentified.ToList(); // Copy in case it changes.
      // Null entries and entries with a null provider are skipped. Every other provider is marked
      // not active and present.
      foreach (var identifiedCertificate in identifiedCertificates)
      {
        if (identifiedCertificate?.CertificateProvider != null)
        {
          identifiedCertificate.CertificateProvider.IsCardActiveAndPresent = false;
        }
      }
    }

    /// <summary>
    /// Runs through the worker with the PIN from PinChanged. Progress climbs through 2, 10, 25, 40,
    /// 60, 75 and 100 as each stage finishes. Any exception stops the sequence and is returned in
    /// the result's Error instead of being thrown.
    /// </summary>
    private TaskResult<object> Authenticate(SecureString pin)
    {
      Logger.Trace("Authenticate");

      var result = new TaskResult<object>();

      try
      {
        _certificatesContext.ActiveCertificate.CertificateProvider.RetrieveSmartcardDetails();
        _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionCheckHealingModule, 2);
        _certificatesContext.ActiveCertificate.CertificateProvider.CheckHealingRequired(pin);
        _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionBegin, 10);
        _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionActivating, 25);
        // The challenge is requested before the Spine certificate is loaded. It is signed only
        // after the reader name, PIN and certificate have been set on the connection.
        _spineConnection.RequestChallenge();

        X509Certificate2 certificate =
          _certificatesContext.ActiveCertificate.LoadCertificate(LoadCertificateType.Spine);
        // When the Spine certificate does not load, missing card details fail at once. For N3
        // cards the middleware cache is cleared with the PIN and the certificate reloaded. Any
        // other series, a failed clear or a second null load all end in the same cache-clearance
        // error.
        if (certificate == null)
        {
          SmartCardDetails cardDetails = _certificatesContext.ActiveCertificate.CertificateProvider.cardDetails;
          if (cardDetails == null)
          {
            throw new InvalidOperationException(string.Format(UserInterfaceStrings.PinFormCacheClearanceFailed));
          }

          if (cardDetails.cardSeries == CardSeries.N3)
          {
            var cacheCleared = _certificatesContext.ActiveCertificate.CertificateProvider.ClearMiddlewareCache(pin);
            if (cacheCleared)
            {
              certificate =
                _certificatesContext.ActiveCertificate.ReloadCertificate(LoadCertificateType.Spine);
            }
          }

          if (certificate == null)
          {
            throw new InvalidOperationException(string.Format(UserInterfaceStrings.PinFormCacheClearanceFailed));
          }
        }

        _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionPinSet, 40);
        _spineConnection.Readername = _certificatesContext.ActiveCertificate.CertificateProvider.CardReaderName;
        _spineConnection.Securepin = pin;
        _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionSigning, 60);
        _spineConnection.SetCertificate(certificate);
        _spineConnection.SignChallenge();
        _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionAuthenticating, 75);
        _spineConnection.AuthenticateChallenge();

        // Checked again because OnLoggedOut sets the active certificate to null. If that has
        // happened by this point, the connection is dropped and the attempt fails.
        if (_certificatesContext.ActiveCertificate == null)
        {
          _spineConnection.Disconnect(true);

          throw new InvalidOperationException(UserInterfaceStrings.ActiveCertificateInvalidated);
        }

        _certificatesContext.ActiveCertificate.CertificateProvider.ActivateHealCard();
        _view.AddProgressStep(UserInterfaceStrings.PinFormSpineConnectionEnd, 100);
      }
      catch (Exception e)
      {
        // A blocked PIN is recognised by comparing the exception message with the shared string.
        // Virtual cards get a plain message event, while other cards get the second message event
        // carrying the configured help URL and link text. The error is returned in both cases.
        if (e.Message == GARRADEX.NeoCrossCutter.UserInterfaceStrings.SmartCardErrorPinBlocked)
        {
          if (_certificatesContext?.ActiveCertificate?.CertificateProvider?.IsVirtualCard == true)
          {
            _eventAggregator.GetEvent<OnMessageRequiredEvent>().Publish(
              new MessageEventArgs(GARRADEX.NeoCrossCutter.UserInterfaceStrings.VirtualPinBlockedMessageTitle,
                GARRADEX.NeoCrossCutter.UserInterfaceStrings.VirtualPinBlockedMessage, string.Empty));
          }
          else
          {
            string url = ConfigReader.Instance.GetString(ConfigurationKeys.PinBlockedUrl);
            _eventAggregator.GetEvent<OnMessageRequiredEvent2>()
              .Publish(new MessageEventArgs2(GARRADEX.NeoCrossCutter.UserInterfaceStrings
                  .PinBlockedMessageTitle,
                GARRADEX.NeoCrossCutter.UserInterfaceStrings.PinBlockedNewMessage1, url,
                GARRADEX.NeoCrossCutter.UserInterfaceStrings.PinBlockedLinkMessage,
                GARRADEX.NeoCrossCutter.UserInterfaceStrings.PinBlockedNewMessage2));
          }
        }

        result.Error = e;
        return result;
      }



      return result;
    }

    private void OnAuthenticationCompleted(TaskResult<object> result)
    {
      Logger.Trace("OnAuthenticationCompleted");

      // Cleared first, so a new PIN is accepted whatever the outcome.
      _isConnecting = false;

      if (result?.Error != null)
      {
        // A blocked PIN resets and hides the form, and ShowError then still sets the error text on
        // it.
        if (result.Error.Message == GARRADEX.NeoCrossCutter.UserInterfaceStrings.SmartCardErrorPinBlocked)
        {
          CloseAndResetForm();
        }

        ShowError(result.Error);
      }
      else
      {
        // On success the card is marked active and present. If the active certificate was cleared
        // in the meantime, the connection is dropped instead.
        if (_certificatesContext.ActiveCertificate != null)
        {
          _certificatesContext.ActiveCertificate.CertificateProvider.IsCardActiveAndPresent = true;
        }
        else
        {
          _spineConnection.Disconnect(true);
        }
      }
    }

    /// <summary>
    /// Scans every extension with the OID tested below and formats it as text. It takes the first
    /// value after "=" whose key is two characters, each C or N in any case, and which contains
    /// only letters, digits and underscores. A later well-formed match overwrites an earlier one.
    /// </summary>
    public bool GetVSCardSubjectAltNameDNUser(X509Certificate2 certificate, out string UUID, out string firstName,
      out string lastName)
    {
      bool retVal = false;
      var strUUID = string.Empty;
      var strFname = string.Empty;
      var strLastName = string.Empty;
      try
      {
        if (certificate == null)
          throw new Exception("internal certificate object is invalid");

        foreach (X509Extension extension in certificate.Extensions)
        {
          if (extension.Oid.Value.Equals("2.5.29.17"))
          {
            var asn = new AsnEncodedData(extension.Oid, extension.RawData);
            var subjectAltName = asn.Format(false);

            Regex re = new Regex(@"[CN]{2}\=([a-zA-Z0-9_]*)", RegexOptions.IgnoreCase);
            Match m = re.Match(subjectAltName);
            if (m.Success && m?.Groups?.Count > 0)
            {
              //extract common name - where the common name is cn=uuid_firstname_familyname
              var strCN = m.Groups[1].ToString();
              var splittedCN = strCN.Split('_');
              // Exactly three parts are required, e.g. "cn=ab12_Jo_Smith" gives "ab12", "Jo" and
              // "Smith" and returns true. Two or four parts leave the outputs empty and the result
              // false.
              if (splittedCN?.Length == 3)
              {
                strUUID = splittedCN[0];
                strFname = splittedCN[1];
                strLastName = splittedCN[2];
                retVal = true; //success, the cn is well formed as expected
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        // Any exception, including the one raised for a null certificate, yields false with empty
        // outputs. The finally block assigns the out parameters on every path.
        retVal = false;
        strUUID = string.Empty;
        strFname = string.Empty;
        strLastName = string.Empty;
        Logger.Error("Exception Occurred - " + e.Message);
      }
      finally
      {
        UUID = strUUID;
        firstName = strFname;
        lastName = strLastName;
      }

      return retVal;
    }
    }
}
