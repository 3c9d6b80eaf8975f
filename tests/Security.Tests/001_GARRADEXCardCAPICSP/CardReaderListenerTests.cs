using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using GARRADEX.CardCAPICSP;
using GARRADEX.ICardServiceProvider;
using GARRADEX.ICardServiceProvider.Events;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Threading;
using Xunit;

namespace Security.Tests.CardCAPICSP
{
    /// <summary>
    /// The listener against the stand-in card reader (stubs/native/winscard.c), whose card goes in
    /// and out through the state file named by SECURITY_CARD_STATE. Tests that use the stand-in
    /// reader share this collection, so that they do not run at the same time.
    /// </summary>
    [Collection("Stand-in card reader")]
    public class CardReaderListenerTests : StandInCardState
    {
        private const string DefaultReader = "Security Stand-in Reader 0";
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly EventAggregator _eventAggregator = new EventAggregator();
        /// <summary>
        /// Blocking queues let a test wait with TryTake for an event raised on another thread, and
        /// give up after a time limit.
        /// </summary>
        private readonly BlockingCollection<ICertificateProvider> _identified = new BlockingCollection<ICertificateProvider>();
        private readonly BlockingCollection<string> _withdrawn = new BlockingCollection<string>();
        private CardReaderListener _listener;

        public CardReaderListenerTests()
        {
            _eventAggregator.GetEvent<OnCertificateIdentifiedEvent>().Subscribe(_identified.Add, ThreadOption.PublisherThread, true);
            _eventAggregator.GetEvent<OnCertificateWithdrawnEvent>().Subscribe(_withdrawn.Add, ThreadOption.PublisherThread, true);
        }

        /// <summary>
        /// The null check covers tests that fail before Listen. SECURITY_CARD_READER is cleared
        /// because environment variables are process-wide and would otherwise carry a denied name
        /// into the next test.
        /// </summary>
        public override void Dispose()
        {
            _listener?.Stop();
            base.Dispose();
            Environment.SetEnvironmentVariable("SECURITY_CARD_READER", null);
        }

        private void Listen()
        {
            _listener = new CardReaderListener(_eventAggregator, new ASyncDelegateWorker(), new ASyncDelegateWorker());
            _listener.Listen();
        }

        /// <summary>
        /// Polls every 50 ms until exactly count readers are connected or ten seconds pass, and
        /// returns either way. A timeout shows up only in the assertions that follow.
        /// </summary>
        private void WaitForReaders(int count)
        {
            var deadline = DateTime.UtcNow + Wait;
            while (_listener.ConnectedReaderNames.Count != count && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void CardPutInIsIdentifiedAndTakenOutIsWithdrawn()
        {
            Listen();
            WaitForReaders(1);

            File.WriteAllText(_cardState, "in");
            Assert.True(_identified.TryTake(out var card, Wait), "no OnCertificateIdentifiedEvent");
            Assert.Equal(DefaultReader, card.CardReaderName);
            Assert.Same(card, _listener.Readers[0].SmartCard);

            File.WriteAllText(_cardState, "out");
            Assert.True(_withdrawn.TryTake(out var identifier, Wait), "no OnCertificateWithdrawnEvent");
            Assert.Equal(card.Id, identifier);
            Assert.Null(_listener.Readers[0].SmartCard);
        }

        [Fact]
        public void ReaderOnTheDenyListIsNotWatched()
        {
            // The first name on the shipped deny list (DefaultSettings SmartCardReaderDeniedList).
            Environment.SetEnvironmentVariable("SECURITY_CARD_READER", "OMNIKEY CardMan 3121 0");
            // The card is already in before listening starts, so any identified event within two
            // seconds would mean the denied reader was watched.
            File.WriteAllText(_cardState, "in");
            Listen();

            Assert.False(_identified.TryTake(out _, TimeSpan.FromSeconds(2)));
            Assert.Empty(_listener.ConnectedReaderNames);
            Assert.Empty(_listener.Readers);
        }

        [Fact]
        public void EmptyEntriesOfTheDenyListDenyNoReader()
        {
            // The deny list is read once a process: it is set in a domain of its own.
            var domain = AppDomain.CreateDomain("deny list", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The instance is created in the new domain and reached through a proxy, so its
                // settings and its listener are unloaded with that domain.
                var listener = (ListenerWithDenyList)domain.CreateInstanceAndUnwrap(typeof(ListenerWithDenyList).Assembly.FullName, typeof(ListenerWithDenyList).FullName);
                Assert.Equal(1, listener.ReadersWatched("OMNIKEY CardMan 3121 0;;"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public sealed class ListenerWithDenyList : MarshalByRefObject
        {
            public int ReadersWatched(string deniedList)
            {
                ConfigReader.Instance.SetCommandLineArguments(new[] { "SmartCardReaderDeniedList=" + deniedList });
                var listener = new CardReaderListener(new EventAggregator(), new ASyncDelegateWorker(), new ASyncDelegateWorker());
                listener.Listen();
                var deadline = DateTime.UtcNow + Wait;
                while (listener.ConnectedReaderNames.Count == 0 && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(50);
                }

                listener.Stop();
                return listener.ConnectedReaderNames.Count;
            }
        }
    }
}
