/*
 * Keeps the set of watched readers in step with a list of reader names, and runs up to two timed
 * card removal checks. Listen starts a background thread running CardReaderDetectionPnP with this
 * listener, then one timer per enabled check. AddNewCardReaders and RemoveDevicesNoLongerConnected
 * compare _readers with ConnectedReaderNames and change _readers under _guard, then start, stop
 * and withdraw readers after leaving the lock. Stop works in order: it clears the flag, waits for
 * the detection thread, disposes the timers, shuts down the V2 check and stops the readers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Threading;
using NLog;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
using Timer = System.Timers.Timer;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// Keeps a SmartCardReader for each connected, supported reader that CardReaderDetectionPnP
    /// finds, and runs the broken spring checks that the settings switch on.
    /// </summary>
    public class CardReaderListener : ICardReaderListener
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// In milliseconds, as System.Timers.Timer takes its interval, so each enabled check's
        /// handler fires once a second.
        /// </summary>
        private const double BrokenSpringCheckInterval = 1000;

        /// <summary>
        /// The aggregator and both workers are not used here; they are handed unchanged to each
        /// SmartCardReader that AddNewCardReaders creates.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly IDelegateWorker _cardHealWorker;
        private readonly IDelegateWorker _certRemoveWorker;
        /// <summary>
        /// Guards _readers, which is changed and copied only while this lock is held.
        /// </summary>
        private readonly object _guard = new object();
        private readonly List<SmartCardReader> _readers = new List<SmartCardReader>();
        /// <summary>
        /// Only Listen and Stop touch this list, and they do so without a lock.
        /// </summary>
        private readonly List<Timer> _brokenSpringTimers = new List<Timer>();

        /// <summary>
        /// Kept in a field, unlike the V1 check, so Stop can shut it down and removed readers can
        /// be dropped from it. It is null when the V2 setting is off.
        /// </summary>
        private BrokenSpringCheckV2 _brokenSpringCheckV2;
        private Thread _detectionThread;
        /// <summary>
        /// volatile so a write from Stop on one thread is seen by any other thread that reads
        /// IsListening.
        /// </summary>
        private volatile bool _isListening;

        public CardReaderListener(IEventAggregator eventAggregator, IDelegateWorker cardHealWorker, IDelegateWorker certRemoveWorker)
        {
            _eventAggregator = eventAggregator;
            _cardHealWorker = cardHealWorker;
            _certRemoveWorker = certRemoveWorker;
            ConnectedReaderNames = new List<string>();
        }

        public List<SmartCardReader> Readers
        {
            get
            {
                lock (_guard)
                {
                    // Returns a copy taken under the lock, so a caller can enumerate it while
                    // readers are added or removed, and changes to the copy leave the listener's
                    // list alone.
                    return _readers.ToList();
                }
            }
        }

        /// <summary>
        /// The same list object for the listener's whole life; the code here reads it but never
        /// adds to it.
        /// </summary>
        public List<string> ConnectedReaderNames { get; }

        public bool IsListening => _isListening;

        public void Listen()
        {
            // A second call while listening returns at once, so no second detection thread and no
            // duplicate timers are started.
            if (_isListening)
            {
                return;
            }

            _isListening = true;
            // Copied from settings into a static field. SmartCardReader waits this value times
            // 1000 ms when SCardEstablishContext fails, so 5 gives a 5000 ms wait.
            NativeWinSCardMethods.smartCardServiceUnavailableRetryCount = ConfigReader.Instance.GetInt32(ConfigurationKeys.SCardSvcUnavailableRetryCount);

            // IsBackground lets the process exit while this thread still runs; Stop joins it.
            _detectionThread = new Thread(new CardReaderDetectionPnP(this).ListenForCardReaderChangesViaGetStatusChange) { IsBackground = true, Name = "CardReaderDetectionPnP" };
            _detectionThread.Start();

            // Both checks can be on at the same time, and each then gets its own timer.
            if (ConfigReader.Instance.GetBool(ConfigurationKeys.CardRemovalCheck))
            {
                StartBrokenSpringTimer(new BrokenSpringCheckV1(this).brokenSpringCheck);
            }

            if (ConfigReader.Instance.GetBool(ConfigurationKeys.CardRemovalCheckV2))
            {
                _brokenSpringCheckV2 = new BrokenSpringCheckV2(this);
                StartBrokenSpringTimer(_brokenSpringCheckV2.brokenSpringCheck);
            }

            Logger.Info("Listening for card readers.");
        }

        /// <summary>
        /// Stops the reader detection, the broken spring checks and every reader.
        /// </summary>
        public void Stop()
        {
            _isListening = false;
            // Blocks until the detection thread returns; the null check covers a Stop without a
            // prior Listen.
            _detectionThread?.Join();
            // Disposing stops each timer. Clearing the list lets a later Listen start fresh
            // timers.
            _brokenSpringTimers.ForEach(timer => timer.Dispose());
            _brokenSpringTimers.Clear();
            _brokenSpringCheckV2?.shutDownSpringCheck();
            // Uses the Readers copy, so StopListening, which joins each reader's thread, runs
            // outside _guard. The readers stay in _readers after Stop.
            Readers.ForEach(reader => reader.StopListening());
        }

        public void RemoveDevicesNoLongerConnected()
        {
            List<SmartCardReader> goneReaders;
            lock (_guard)
            {
                // Picks readers whose name is missing from ConnectedReaderNames. For example, with
                // readers A and B and names [A], only B is gone. The pick and the removal share
                // one lock, so no reader can be added between them.
                goneReaders = _readers.Where(reader => !ConnectedReaderNames.Contains(reader.ReaderName)).ToList();
                // Contains compares references here, so exactly the picked reader objects are
                // removed.
                _readers.RemoveAll(goneReaders.Contains);
            }

            // Runs outside the lock because StopListening blocks until the reader's thread ends.
            foreach (var reader in goneReaders)
            {
                Logger.Info($"Card reader '{reader.ReaderName}' is no longer connected.");
                // The reader's thread is stopped first, so it cannot publish an insert or a
                // removal while the card is withdrawn just below. The withdrawal event is
                // published only if a card was in.
                reader.StopListening();
                _brokenSpringCheckV2?.removeDeadReader(reader);
                reader.OnCompleteSmartcardRemove();
            }
        }

        public void AddNewCardReaders()
        {
            // The names are enumerated outside _guard. For each name, the check and the add happen
            // under one lock, so two callers cannot create two readers with the same name.
            foreach (var readerName in ConnectedReaderNames)
            {
                SmartCardReader reader;
                lock (_guard)
                {
                    if (_readers.Any(known => known.ReaderName == readerName))
                    {
                        continue;
                    }

                    reader = new SmartCardReader(readerName, _eventAggregator, _cardHealWorker, _certRemoveWorker);
                    _readers.Add(reader);
                }

                Logger.Info($"Listening to card reader '{readerName}'.");
                // Started outside the lock once the reader is in the list.
                reader.StartListening();
            }
        }

        private void StartBrokenSpringTimer(ElapsedEventHandler brokenSpringCheck)
        {
            // AutoReset defaults to true, so the handler fires every second on a thread pool
            // thread until Stop disposes the timer. A handler that runs longer than a second can
            // overlap the next tick.
            var timer = new Timer(BrokenSpringCheckInterval);
            timer.Elapsed += brokenSpringCheck;
            _brokenSpringTimers.Add(timer);
            timer.Start();
        }
    }
}
