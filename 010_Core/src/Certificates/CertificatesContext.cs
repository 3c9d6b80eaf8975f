/*
 * Keeps the certificates of the cards in the readers, from the card events: each inserted card
 * gets a CertificateLoader in CertificatesIdentified, and leaves the list when it is withdrawn.
 * ActiveCertificate is the card the session is signed in with; whenever it comes or goes,
 * ActiveCertificateChangedEvent tells the mobility timers whether it is present.
 * - Before log-in, an inserted card is announced with OnCertificateLoadedEvent once its certificate
 *   is read, and the last card out with OnNoCardsRemainingEvent.
 * - While the signed-in session is locked, an inserted card is compared with the session's
 *   certificate: CertificateMismatchEvent, or a match. The card alone ends only a card-only
 *   (mobility idle or one-factor) re-verification: it is read (OnCertificateMatchingEvent), becomes
 *   the active card again, the session is unlocked (OnSpineSessionUnlockedEvent) and
 *   OnCertificateMatchEvent follows; any other re-verification stays locked and waits for the PIN.
 * - Withdrawing the active card logs off in normal mode, leaves the session to the mobility
 *   timers in mobility mode, and otherwise locks the session (unless Windows is locked already).
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.CertificateHandlers;
using Core.Events;
using GARRADEX.ICardServiceProvider;
using GARRADEX.ICardServiceProvider.Events;
using GARRADEX.NeoCrossCutter;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using NLog;

namespace Core.Certificates
{
    public class CertificatesContext
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IEventAggregator _eventAggregator;
        private readonly ISpineConnection _spineConnection;
        private readonly MobilityPersistenceOrganiser _mobilityPersistenceOrganiser;
        private readonly IWindowsSession _windowsSession;
        private readonly IMode _mode;
        private readonly object _guard = new object();
        private CertificateLoader _activeCertificate;

        public CertificatesContext(IEventAggregator eventAggregator, ISpineConnection spineConnection,
            MobilityPersistenceOrganiser mobilityPersistenceOrganiser, IWindowsSession windowsSession, IMode mode)
        {
            _eventAggregator = eventAggregator;
            _spineConnection = spineConnection;
            _mobilityPersistenceOrganiser = mobilityPersistenceOrganiser;
            _windowsSession = windowsSession;
            _mode = mode;

            _eventAggregator.GetEvent<OnCertificateIdentifiedEvent>().Subscribe(OnCertificateIdentified);
            _eventAggregator.GetEvent<OnCertificateWithdrawnEvent>().Subscribe(OnCertificateWithdrawn);
            _eventAggregator.GetEvent<OnLoggedIntoSpineEvent>().Subscribe(x => OnLoggedIn());
        }

        public List<CertificateLoader> CertificatesIdentified { get; } = new List<CertificateLoader>();

        public CertificateLoader ActiveCertificate
        {
            get => _activeCertificate;
            set
            {
                var wasPresent = _activeCertificate != null;
                _activeCertificate = value;
                if (wasPresent != (value != null))
                {
                    _eventAggregator.GetEvent<ActiveCertificateChangedEvent>().Publish(value != null);
                }
            }
        }

        private void OnCertificateIdentified(ICertificateProvider certificateProvider)
        {
            var loader = new CertificateLoader(certificateProvider);
            lock (_guard)
            {
                CertificatesIdentified.RemoveAll(x => x.CertificateProvider.Id == certificateProvider.Id);
                CertificatesIdentified.Add(loader);
            }

            // Reading a card's certificate takes a while, so it is not done on the listener's thread.
            Task.Run(() => ReadCertificate(loader));
        }

        private void ReadCertificate(CertificateLoader loader)
        {
            if (!_spineConnection.IsLoggedIn)
            {
                if (loader.LoadCertificate(LoadCertificateType.Contact) != null)
                {
                    _eventAggregator.GetEvent<OnCertificateLoadedEvent>().Publish(null);
                }
            }
            else if (_spineConnection.IsLocked || ActiveCertificate == null)
            {
                VerifySessionCertificate(loader);
            }
        }

        private void VerifySessionCertificate(CertificateLoader loader)
        {
            var cardOnly = !_spineConnection.IsLocked
                || (_mobilityPersistenceOrganiser.IsActive && _mobilityPersistenceOrganiser.IsIdleOrOneFactorReverificationRequired);
            if (cardOnly)
            {
                _eventAggregator.GetEvent<OnCertificateMatchingEvent>().Publish(null);
            }

            var certificate = loader.LoadCertificate(LoadCertificateType.Contact);
            if (certificate != null && _mobilityPersistenceOrganiser.VerifyCertificate(certificate))
            {
                if (!cardOnly)
                {
                    Logger.Info("CertificatesContext - the session's card is back; the re-verification waits for the PIN.");
                    return;
                }

                Logger.Info("CertificatesContext - the inserted card is the session's card.");
                ActiveCertificate = loader;
                if (_spineConnection.IsLocked)
                {
                    _spineConnection.IsLocked = false;
                    _eventAggregator.GetEvent<OnSpineSessionUnlockedEvent>().Publish(null);
                }

                _eventAggregator.GetEvent<OnCertificateMatchEvent>().Publish(null);
            }
            else
            {
                Logger.Info("CertificatesContext - the inserted card is not the session's card.");
                _eventAggregator.GetEvent<CertificateMismatchEvent>().Publish(null);
            }
        }

        private void OnCertificateWithdrawn(string id)
        {
            bool wasActive;
            bool noneLeft;
            lock (_guard)
            {
                wasActive = ActiveCertificate?.CertificateProvider.Id == id;
                CertificatesIdentified.RemoveAll(x => x.CertificateProvider.Id == id);
                noneLeft = CertificatesIdentified.Count == 0;
            }

            if (wasActive)
            {
                ActiveCertificate = null;
                if (_spineConnection.IsLoggedIn)
                {
                    OnActiveCardWithdrawn();
                }
            }

            if (noneLeft)
            {
                _eventAggregator.GetEvent<OnNoCardsRemainingEvent>().Publish(null);
            }
        }

        private void OnActiveCardWithdrawn()
        {
            if (_mode.IsNormalMode)
            {
                Logger.Info("CertificatesContext - the session's card was withdrawn: logging off.");
                _spineConnection.Disconnect(true);
            }
            else if (!_mode.IsMobilityPersistenceEnabled && !_windowsSession.IsLocked() && !_spineConnection.IsLocked)
            {
                Logger.Info("CertificatesContext - the session's card was withdrawn: locking the session.");
                _spineConnection.LockSession();
            }
        }

        /// <summary>
        /// Keeps the certificate the session signed in with (read already for the signing), for
        /// the later comparisons, and starts the mobility timers when the user chose mobility,
        /// from the card's state.
        /// </summary>
        private void OnLoggedIn()
        {
            var certificate = ActiveCertificate?.LoadCertificate(0);
            if (certificate != null)
            {
                _mobilityPersistenceOrganiser.SetCertificate(certificate);
            }

            if (_mode.IsMobilityPersistenceEnabled)
            {
                _mobilityPersistenceOrganiser.IsActive = true;
                // Its start enables every timer; the card the session signed in with holds the
                // idle and one-factor ones while it is in.
                if (ActiveCertificate != null)
                {
                    _mobilityPersistenceOrganiser.DisableOneFactorTimers();
                }
            }
        }
    }
}
