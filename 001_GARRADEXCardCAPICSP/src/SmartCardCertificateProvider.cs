/*
 * Tracks the signing certificate and card state for one smart card reader, and drives optional
 * card repair and middleware cache clearing for that reader. LoadCertificate reads the certificate
 * through a SmartCardSigning instance built for the reader and caches it, and Get and Equals work
 * from that cache. Card details must be set first, either by RetrieveSmartcardDetails or by the
 * cardDetails setter, because CheckHealingRequired, ActivateHealCard and ClearMiddlewareCache
 * return early or fail while they are null. CheckHealingRequired starts a background check that
 * writes a shared status field, and ActivateHealCard later polls that field and repairs the card
 * when the check found it necessary. Setting IsCardActiveAndPresent also updates the static active
 * reader name held by SmartCardReader.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using GARRADEX.ICardServiceProvider;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Events;
using GARRADEX.NeoCrossCutter.Threading;
using NLog;
using TaltaRen;
using AuthenticationWorker = GARRADEX.NeoCrossCutter.Threading.IDelegateWorker;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// Two instances count as equal when their cached certificates share serial number and subject,
    /// not by Id or reader name.
    /// </summary>
    public class SmartCardCertificateProvider : ICertificateProvider, IEquatable<ICertificateProvider>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Runs the heal requirement check in the background. The certificate removal worker is
        /// passed on to SmartCardSigning and is not kept here.
        /// </summary>
        private readonly IDelegateWorker _cardHealWorker;
        /// <summary>
        /// Reader name exactly as supplied, possibly with control or NUL characters. It is the one
        /// given to the ATR lookup, the cache clear call and the static active reader name.
        /// </summary>
        private readonly String _cardReaderName;
        /// <summary>
        /// Name with CR, LF, tab and NUL trimmed from both ends only, used by the card check and
        /// repair calls.
        /// </summary>
        private readonly String _cleanCardReaderName;
        /// <summary>
        /// Serialises LoadCertificate, so concurrent reads cannot interleave their updates of the
        /// cached certificate and the read time.
        /// </summary>
        private readonly object _guard = new object();

        private readonly String _id;

        private X509Certificate2 _certificate;
        /// <summary>
        /// PIN kept from the last CheckHealingRequired or ClearMiddlewareCache call, and read later
        /// by the background check and by ActivateHealCard.
        /// </summary>
        private SecureString _pin;
        private bool _isDisabled;

        private readonly ISmartCardSigning _signingContext;

        /// <summary>
        /// Set only when a read returns a certificate, so it records the last successful read
        /// rather than the last attempt.
        /// </summary>
        private DateTimeOffset _lastRead;

        SmartCardDetails _cardDetails = null;
        /// <summary>
        /// Heal status shared with the background check: 2 means the check is pending, 1 means
        /// repair is needed and 0 means it is not. It stays at its default 0 until
        /// CheckHealingRequired runs.
        /// </summary>
        private int _ishealRequired;
        private string _serialnumber;
        private bool _isCardActiveAndPresent;
        private bool _isVirtualCard;

        public SmartCardCertificateProvider(IEventAggregator eventAggregator,
                                            IDelegateWorker cardHealWorker,
                                            IDelegateWorker certRemoveWorker,
                                            String cardReaderName,
                                            bool isVirtualCard)
        {
            _id = Guid.NewGuid().ToString();
            _cardReaderName = cardReaderName;
            // Example: "Reader 0\0\0" trims to "Reader 0", while characters inside the name are
            // kept.
            _cleanCardReaderName = _cardReaderName.Trim("\r\n\t\0".ToCharArray());
            // Every NUL is removed, not only trailing ones, before the name is handed to the
            // signing context.
            var noNullsCertReaderName = _cardReaderName.Replace("\0", string.Empty);

            // Common
            _eventAggregator = eventAggregator;

            _signingContext = new SmartCardSigning(noNullsCertReaderName, certRemoveWorker);

            _cardHealWorker = cardHealWorker;

            _isCardActiveAndPresent = false;
            _cardDetails = null;

            _isVirtualCard = isVirtualCard;
        }

        public bool IsVirtualCard
        {
            get { return _isVirtualCard; }
        }

        public String CardReaderName
        {
            get { return _cardReaderName; }
        }

        public String Id
        {
            get { return _id; }
        }

        public SmartCardDetails cardDetails
        {
            get
            {
                return _cardDetails;
            }

            set
            {
                _cardDetails = value;
            }
        }

        public bool IsDisabled
        {
            get
            {
                return _isDisabled;
            }

            set
            {
                _isDisabled = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return _serialnumber;
            }

            set
            {
                _serialnumber = value;
            }
        }

        public bool IsCardActiveAndPresent
        {
            get
            {
                return _isCardActiveAndPresent;
            }

            set
            {
                // Setting true always claims the static active reader name for this reader, even
                // when another provider claimed it earlier.
                if (value)
                {
                    Logger.Info($"Active card set to card in reader {_cardReaderName}...");
                    _isCardActiveAndPresent = true;
                    SmartCardReader.ActiveReaderName = CardReaderName;
                }
                else if (!value)
                {
                    // Setting false clears the shared name only if this instance was active, so
                    // deactivating an inactive provider leaves another reader's claim in place.
                    if (_isCardActiveAndPresent)
                    {
                        Logger.Info("Active card set to null...");
                        _isCardActiveAndPresent = false;
                        SmartCardReader.ActiveReaderName = null;
                    }
                }
            }
        }

        internal ISmartCardSigning SigningContext
        {
            get { return _signingContext; }
        }

        public DateTimeOffset LastRead
        {
            get { return _lastRead; }
        }

        /// <summary>
        /// Returns true when the card yielded a certificate. The first certificate read is cached,
        /// and later successful reads only refresh LastRead, so a different certificate on a later
        /// read does not replace it. A null read or an exception drops the cache, and the next
        /// successful read caches again.
        /// </summary>
        public bool LoadCertificate()
        {
            bool res = false;

            X509Certificate2 cert = null;

            lock (_guard)
            {
                try
                {
                    cert = _signingContext.GetSmartCardCertificate();

                    if (cert != null)
                    {
                        _lastRead = DateTimeOffset.UtcNow;

                        if (_certificate == null)
                        {
                            _certificate = cert;
                        }

                        res = true;
                    }
                    else
                    {
                        _certificate = null;
                        res = false;
                    }
                }
                catch (Exception exp)
                {
                    Logger.Error($"Exception Occurred - {exp.Message}");
                    res = false;
                    _certificate = null;
                }
            }

            return res;
        }

        /// <summary>
        /// Does nothing unless repair is enabled in configuration, card details are set and the
        /// manufacturer matches one fixed value. Otherwise it stores the PIN and marks the status
        /// as pending before starting the worker, so ActivateHealCard sees pending even if the
        /// worker has not run yet.
        /// </summary>
        public void CheckHealingRequired(SecureString pin)
        {
            bool repairCardsEnabled = ConfigReader.Instance.GetBool(ConfigurationKeys.IsEnableRepairCards);

            if (!repairCardsEnabled)
            {
                return;
            }

            if (_cardDetails == null)
            {
                return;
            }

            if (_cardDetails.manufacturer != "Gemalto")
            {
                return;
            }

            _pin = pin;
            _ishealRequired = 2;

            _cardHealWorker.Start<object, TaskResult<object>>(CheckHealRequired, OnRepairCardCompleted, null);
        }

        /// <summary>
        /// Runs on the heal worker, where a true result from the card check means repair is needed.
        /// The returned result carries nothing, and the completion callback ignores it.
        /// </summary>
        private TaskResult<object> CheckHealRequired(object param)
        {
            _ishealRequired = 2;

            var res = new TaskResult<object>();

            Logger.Debug($"{nameof(AuthenticationWorker)}: Starting card heal requirement check on reader {_cleanCardReaderName}...");

            if (CardManagement.CheckCard(_cleanCardReaderName, _pin))
            {
                _ishealRequired = 1;
                Logger.Debug($"{nameof(AuthenticationWorker)}: Card heal required on reader {_cleanCardReaderName}...");
                return res;
            }

            _ishealRequired = 0;
            Logger.Debug($"{nameof(AuthenticationWorker)}: Card heal not required on reader {_cleanCardReaderName}...");

            return res;
        }

        /// <summary>
        /// Uses the same gates as CheckHealingRequired. While the check is still pending it waits
        /// in 5 s steps, up to three times (15 s), and stops early once the status changes.
        /// </summary>
        public void ActivateHealCard()
        {
            bool repairCardsEnabled = ConfigReader.Instance.GetBool(ConfigurationKeys.IsEnableRepairCards);

            if (!repairCardsEnabled)
            {
                return;
            }

            if (_cardDetails == null)
            {
                return;
            }

            if (_cardDetails.manufacturer != "Gemalto")
            {
                return;
            }

            if (_ishealRequired == 2)
            {
                for (int i = 0; i < 3; i++)
                {
                    Thread.Sleep(5000);

                    if (_ishealRequired != 2)
                    {
                        break;
                    }
                }
            }

            // If the status is still 2 after the wait, or is 0, no repair is attempted and nothing
            // is published.
            if (_ishealRequired == 1)
            {
                // The warning is published before RepairCard runs on this thread, so it reaches
                // the user ahead of the repair.
                _eventAggregator.GetEvent<OnNotificationEvent>().Publish("Please do not remove card as card update in operation...");

                var healResult = CardManagement.RepairCard(_cleanCardReaderName, _pin);

                // Only a return of 1 counts as success; any other value is logged and reported as
                // unsuccessful.
                if (healResult.Equals(1u))
                {
                    Logger.Info($"{nameof(AuthenticationWorker)}: Card heal complete on reader {_cleanCardReaderName}...");
                    _eventAggregator.GetEvent<OnNotificationEvent>().Publish("Card repair completed successfully.  Spine login successful.");
                }
                else
                {
                    Logger.Debug($"{nameof(AuthenticationWorker)}: Card heal did not complete on reader {_cleanCardReaderName}, result {healResult}.");
                    _eventAggregator.GetEvent<OnNotificationEvent>().Publish("Card repair was not successful - please see your supervisor.  Spine login successful.");
                }
            }
        }

        /// <summary>
        /// Returns true only when both middleware mode checks pass and the card content check
        /// reports valid content (1) or a reset cache (2).
        /// </summary>
        public bool ClearMiddlewareCache(SecureString pin)
        {
            // Check with Embedded Smart Card if Applet Content is found/substantial 
            bool res = false;

            CommonReturnCode result = CommonReturnCode.SUCCESS;

            OberthurSmartCardDLLAccess OberthurSmartCardDLLAccessWrapper = null;

            AtrMode atrMode = AtrMode.UNKNOWN;

            OTEnrollmentMode otEnrollmentMode = OTEnrollmentMode.UNKNOWN;

            try
            {
                Logger.Info("Invoking Middleware Cache Clearance for Series 8 Smart Card");

                // For argument failures a code is recorded before throwing, so the catch block can
                // log it next to the message.
                if (pin == null)
                {
                    res = false;
                    result = CommonReturnCode.INVALID_ARG;
                    throw new Exception("Pin argument is invalid.");
                }

                if (_cardDetails == null)
                {
                    res = false;
                    result = CommonReturnCode.INVALID_MEM;
                    throw new Exception("Smart Card Details are invalid.");
                }

                _pin = pin;

                OberthurSmartCardDLLAccessWrapper = new OberthurSmartCardDLLAccess(null);

                res = OberthurSmartCardDLLAccessWrapper.GetSeries8ATRMiddlewareDetection(ref atrMode, null);

                if (!res)
                {
                    result = CommonReturnCode.INTERNAL_ERR;
                    throw new Exception("Failed to determine Middleware Detection");
                }

                res = OberthurSmartCardDLLAccessWrapper.GetEnrollmentMode(ref otEnrollmentMode, null);
               
                if (!res)
                {
                    result = CommonReturnCode.INTERNAL_ERR;
                    throw new Exception("Failed to determine Enrollment Mode");
                }

                // Both the detected mode and the enrollment mode must match the expected values.
                // Otherwise the reason is logged as a warning and false is returned without
                // calling the card content check.
                if (atrMode != AtrMode.OBERTHUR || otEnrollmentMode!= OTEnrollmentMode.AGILE)
                {
                    if (atrMode != AtrMode.OBERTHUR)
                    {
                        Logger.Warn("Oberthur Middleware is either not installed or not configured to handle the series 8 Smart Card.");
                    }
                    if (atrMode == AtrMode.OBERTHUR && otEnrollmentMode != OTEnrollmentMode.AGILE)
                    {
                        Logger.Warn("Oberthur Enrollment mode is not set to 'Agile'.");
                    }

                    res = false;
                    return res;
                }

                // The untrimmed reader name is passed here, and the PIN is converted to a plain
                // string for the call.
                int cacheClearResult = OberthurSmartCardDLLAccessWrapper.CheckCardContentAndCacheClear(_cardReaderName, Utilities.ConvertToUnsecureString(_pin), "OTCacheClear.log");
                // Results map as follows: negative is an error, 0 means clearing did not help, 1
                // means valid content, 2 means the cache was reset, 3 means the middleware was not
                // found, and anything else is unexpected. Only 1 and 2 return true.
                if (cacheClearResult < 0)
                {
                    res = false;
                    Logger.Error($"An error occurred whilst attempting to clear the Smart Card Cache. Result: ({cacheClearResult})");
                }
                else if (cacheClearResult == 0)
                {
                    res = false;
                    Logger.Error("Clearing the Smart Card Cache failed to rectify the issue. Visit your R.A and report the failure.");
                }
                else if (cacheClearResult == 1)
                {
                    res = true;
                    Logger.Info("The Smart Card contains valid content, it should perform as expected in the target environment.");
                }
                else if (cacheClearResult == 2)
                {
                    res = true;
                    Logger.Info("The Smart Card Cache has been successfully reset.");
                }
                else if (cacheClearResult == 3)
                {
                    res = false;
                    Logger.Error("Failed to detect Oberthur middleware when attempting to execute Cache Clearance");
                }
                else
                {
                    res = false;
                    Logger.Error("Unexpected error occured whilst attempting to perform Cache Clearance.");
                }
            }
            catch (Exception exp)
            {
                res = false;
                Logger.Error($"Exception occurred - {exp.Message}. Error Code {Utilities.CommonErrorToString(result)}");
            }
            finally
            {
                // The finally block only drops the reference to the wrapper.
                if (OberthurSmartCardDLLAccessWrapper != null)
                {
                    OberthurSmartCardDLLAccessWrapper = null;
                }
            }

            return res;
        }

        /// <summary>
        /// Completion callback for the heal worker. The check's outcome reaches ActivateHealCard
        /// through the status field instead.
        /// </summary>
        private void OnRepairCardCompleted(TaskResult<object> result)
        {
            //  Result code is unused so no action here...
        }

        /// <summary>
        /// Returns the certificate cached by LoadCertificate without reading the card. It is null
        /// until a read succeeds and again after one fails.
        /// </summary>
        public X509Certificate2 Get()
        {
            return _certificate;
        }

        /// <summary>
        /// Reads the card's ATR and replaces the stored details. On failure they become null, which
        /// turns repair into a no-op and makes cache clearing fail.
        /// </summary>
        public void RetrieveSmartcardDetails()
        {
            _cardDetails = GetSmartCardDetails();

            if (_cardDetails == null)
            {
                Logger.Info($"Failed to get smartcard details.");
                return;
            }

            Logger.Info($"SmartCard details retrieved.  Manufacturer: {_cardDetails.manufacturer} , Series: {_cardDetails.cardSeriesDescription}.");
        }

        /// <summary>
        /// Returns whatever the ATR lookup gives, or null when the ATR read fails or throws. Errors
        /// are logged, not rethrown.
        /// </summary>
        private SmartCardDetails GetSmartCardDetails()
        {
            byte[] atr;
            uint atrLen = 0;

            SmartCardDetails smartCardDetails = null;

            try
            {
                // Determine the card ATR
                var retVal = NativeWinSCardMethods.GetSmartCardATR(_cardReaderName, out atr, out atrLen);

                if (retVal != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                {
                    throw new Exception($"GetSmartCardATR failed. Error Code - {NativeWinSCardMethods.WinScardErrorString(retVal)}.");
                }

                smartCardDetails = SmartCardATRLookup.FindSmartCardDetails(atr);
            }
            catch (Exception exp)
            {
                Logger.Error($"Exception Occurred - {exp.Message}");
            }

            return smartCardDetails;
        }
        #region ICertificateProvider members

        /// <summary>
        /// Only another SmartCardCertificateProvider can be equal, and both must hold a
        /// certificate, so a provider with no cached certificate is not equal even to itself.
        /// Serial numbers and subjects are compared with ordinal string equality.
        /// </summary>
        public bool Equals(ICertificateProvider other)
        {
            if (!ReferenceEquals(other, null))
            {
                var compareTo = other as SmartCardCertificateProvider;

                if (!ReferenceEquals(compareTo, null))
                {
                    var cert = Get();

                    if (cert == null)
                    {
                        return false;
                    }

                    var otherCert = compareTo.Get();

                    if (otherCert == null)
                    {
                        return false;
                    }

                    if (!cert.SerialNumber.Equals(otherCert.SerialNumber))
                    {
                        return false;
                    }

                    if (!cert.Subject.Equals(otherCert.Subject))
                    {
                        return false;
                    }

                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
