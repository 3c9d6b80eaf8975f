using System;
using System.IO;
using System.Threading.Tasks;
using GARRADEX.CardCAPICSP;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Threading;
using Xunit;

namespace Security.Tests.CardCAPICSP
{
    /// <summary>
    /// The provider's card reading against the stand-in card reader (stubs/native/winscard.c).
    /// </summary>
    [Collection("Stand-in card reader")]
    public class SmartCardCertificateProviderTests : StandInCardState
    {
        // A reader that is gone (the connect keeps failing), and a smart-card service that stays
        // stopped (the context keeps failing): the reading gives up after its retries.
        [Theory]
        [InlineData("Security Stand-in Reader 9", "in")]
        [InlineData("Security Stand-in Reader 0", "stopped")]
        public void ReadingTheCardDetailsEndsWhenTheReaderOrServiceKeepsFailing(string readerName, string state)
        {
            File.WriteAllText(_cardState, state);
            var provider = new SmartCardCertificateProvider(new EventAggregator(), new ASyncDelegateWorker(), new ASyncDelegateWorker(), readerName, false);

            Assert.True(Task.Run(() => provider.RetrieveSmartcardDetails()).Wait(TimeSpan.FromSeconds(20)), "the card reading did not end");
            Assert.Null(provider.cardDetails);
        }
    }
}
