/*
 * Runs one background thread per reader that polls SCardGetStatusChange and turns changes of the
 * present bit into insert and removal handling. The thread owns a user-scope context: it
 * re-establishes the context when it is invalid, and releases it after a failed poll and when the
 * loop ends. _guard covers _smartCard and _listeningThread, while events are published outside the
 * lock. StopListening clears the flag and joins the thread, and the loop checks that flag between
 * polls of at most 500 ms.
 */
using System;
using System.Threading;
using GARRADEX.ICardServiceProvider;
using GARRADEX.ICardServiceProvider.Events;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Threading;
using NLog;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// Watches one card reader: a card going in gets a SmartCardCertificateProvider, published as
    /// OnCertificateIdentifiedEvent; its going out publishes OnCertificateWithdrawnEvent with the
    /// provider's Id.
    /// </summary>
    public class SmartCardReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// SCARD_STATE_* bits from winscard.h. Passing UNAWARE (0) as the current state makes the
        /// first poll return the reader's state at once.
        /// </summary>
        private const uint SCARD_STATE_UNAWARE = 0x0;
        private const uint SCARD_STATE_CHANGED = 0x2;
        private const uint SCARD_STATE_PRESENT = 0x20;
        /// <summary>
        /// In milliseconds. It is also the pause taken after a failed poll.
        /// </summary>
        private const uint StatusChangeTimeout = 500;

        private readonly IEventAggregator _eventAggregator;
        private readonly IDelegateWorker _cardHealWorker;
        private readonly IDelegateWorker _certRemoveWorker;
        private readonly object _guard = new object();

        /// <summary>
        /// Set on insert and cleared on removal, always under _guard.
        /// </summary>
        private ICertificateProvider _smartCard;
        private Thread _listeningThread;
        /// <summary>
        /// volatile because the loop thread reads it without taking _guard.
        /// </summary>
        private volatile bool _isListening;

        public SmartCardReader(string readerName, IEventAggregator eventAggregator, IDelegateWorker cardHealWorker, IDelegateWorker certRemoveWorker)
        {
            ReaderName = readerName;
            _eventAggregator = eventAggregator;
            _cardHealWorker = cardHealWorker;
            _certRemoveWorker = certRemoveWorker;
        }

        /// <summary>
        /// The reader of the card that is active and present, if any.
        /// </summary>
        public static string ActiveReaderName { get; set; }

        public string ReaderName { get; }

        /// <summary>
        /// The card in the reader, null when there is none.
        /// </summary>
        public ICertificateProvider SmartCard
        {
            get
            {
                lock (_guard)
                {
                    return _smartCard;
                }
            }
        }

        public void StartListening()
        {
            lock (_guard)
            {
                _isListening = true;
                // A second call starts no second thread. A thread that has ended, for example
                // after an exception left its loop, is replaced.
                if (_listeningThread == null || !_listeningThread.IsAlive)
                {
                    _listeningThread = new Thread(ListenForCardChanges) { IsBackground = true, Name = "SmartCardReader " + ReaderName };
                    _listeningThread.Start();
                }
            }
        }

        public void StopListening()
        {
            Thread listeningThread;
            lock (_guard)
            {
                _isListening = false;
                // The thread is taken and cleared under the lock but joined outside it. The loop
                // thread takes _guard when it handles an insert or a removal, so joining while
                // holding the lock could deadlock.
                listeningThread = _listeningThread;
                _listeningThread = null;
            }

            listeningThread?.Join();
        }

        /// <summary>
        /// The card has gone: withdraws its certificate. Does nothing when no card is in.
        /// </summary>
        public void OnCompleteSmartcardRemove()
        {
            ICertificateProvider smartCard;
            lock (_guard)
            {
                // Taking and clearing happen in one locked step, so if two threads call this, only
                // one sees the card and publishes the withdrawal.
                smartCard = _smartCard;
                _smartCard = null;
            }

            if (smartCard == null)
            {
                return;
            }

            Logger.Info($"Smart Card removed from reader '{ReaderName}'.");
            // Marked inactive before the withdrawal event is published.
            smartCard.IsCardActiveAndPresent = false;
            _eventAggregator.GetEvent<OnCertificateWithdrawnEvent>().Publish(smartCard.Id);
        }

        private void OnSmartcardInsert()
        {
            // Upper-casing makes the match case-insensitive, so a name like "Virtual Smart Card 0"
            // counts as a virtual card.
            var isVirtualCard = ReaderName.ToUpper().Contains("VIRTUAL SMART CARD");
            var smartCard = new SmartCardCertificateProvider(_eventAggregator, _cardHealWorker, _certRemoveWorker, ReaderName, isVirtualCard);
            lock (_guard)
            {
                _smartCard = smartCard;
            }

            Logger.Info($"Smart Card inserted into reader '{ReaderName}'.");
            // Published after the field is set, so a subscriber that reads SmartCard gets this
            // provider.
            _eventAggregator.GetEvent<OnCertificateIdentifiedEvent>().Publish(smartCard);
        }

        private void ListenForCardChanges()
        {
            // The context is kept across passes. Zero is not a valid context, so the first pass
            // always establishes one.
            IntPtr context = IntPtr.Zero;
            uint currentState = SCARD_STATE_UNAWARE;
            var readerState = new SCARD_READERSTATE[1];

            try
            {
                while (_isListening)
                {
                    if (NativeWinSCardMethods.SCardIsValidContext(context) != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                    {
                        var established = NativeWinSCardMethods.SCardEstablishContext(SCardScope.SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out context);
                        if (established != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                        {
                            Logger.Warn($"SCardEstablishContext failed for reader '{ReaderName}' - {NativeWinSCardMethods.WinScardErrorString(established)}");
                            context = IntPtr.Zero;
                            // Waits the retry count in seconds, so 5 waits 5000 ms before the next
                            // try.
                            NativeWinSCardMethods.WaitForSmartCardService((uint)(NativeWinSCardMethods.smartCardServiceUnavailableRetryCount * 1000));
                            continue;
                        }
                    }

                    // Refilled on each pass because the call writes dwEventState and the ATR back
                    // into this element. A fresh 36-byte buffer matches the marshalled size.
                    readerState[0].szReader = ReaderName;
                    readerState[0].dwCurrentState = currentState;
                    readerState[0].rgbAtr = new byte[36];

                    // Blocks until the reader's state differs from currentState or 500 ms pass.
                    var result = NativeWinSCardMethods.SCardGetStatusChange(context, StatusChangeTimeout, readerState, 1);
                    if (result == SCardFunctionReturnCodes.SCARD_E_TIMEOUT)
                    {
                        // A timeout means no change, so the loop only checks the listening flag
                        // again.
                        continue;
                    }

                    if (result != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                    {
                        Logger.Warn($"SCardGetStatusChange failed for reader '{ReaderName}' - {NativeWinSCardMethods.WinScardErrorString(result)}");
                        // The context is released and zeroed, so the next pass establishes a new
                        // one. The 500 ms sleep keeps a lasting error from spinning the loop.
                        NativeWinSCardMethods.SCardReleaseContext(context);
                        context = IntPtr.Zero;
                        Thread.Sleep((int)StatusChangeTimeout);
                        continue;
                    }

                    var eventState = readerState[0].dwEventState;
                    // Only transitions count. On the first poll with a card already in, current is
                    // 0 (UNAWARE) and the event is 0x22 (present and changed), so this runs as an
                    // insert.
                    if ((eventState & SCARD_STATE_PRESENT) != 0 && (currentState & SCARD_STATE_PRESENT) == 0)
                    {
                        OnSmartcardInsert();
                    }
                    else if ((eventState & SCARD_STATE_PRESENT) == 0 && (currentState & SCARD_STATE_PRESENT) != 0)
                    {
                        OnCompleteSmartcardRemove();
                    }

                    // CHANGED is masked off so the next call waits for a change from this state;
                    // 0x22 becomes 0x20, for example.
                    currentState = eventState & ~SCARD_STATE_CHANGED;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the thread but leaves _smartCard as it was; a later
                // StartListening starts a new thread.
                Logger.Error($"Exception Occurred watching reader '{ReaderName}' - {ex.Message}");
            }
            finally
            {
                // Zero means no context is held, because each failure path resets it to zero.
                if (context != IntPtr.Zero)
                {
                    NativeWinSCardMethods.SCardReleaseContext(context);
                }
            }
        }
    }
}
