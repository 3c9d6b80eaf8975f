/*
 * Checks that the reader poller can run to its end and then be started again with no card in. The
 * start callback names the reader. The removal and failure callbacks both answer with a shutdown
 * code, so each run's polling thread ends by itself and waitForPollingThread returns.
 */
using GARRADEX.CardCAPICSP;
using Xunit;

namespace Security.Tests.CardCAPICSP
{
    /// <summary>
    /// The poller against the stand-in card reader (stubs/native/winscard.c), with no card in.
    /// </summary>
    [Collection("Stand-in card reader")]
    public class PollSmartCardReaderHandlerTests : StandInCardState
    {
        [Fact]
        public void PollingThatEndedStartsAgain()
        {
            var handler = new PollSmartCardReaderHandler();
            handler.onStartPollingEvent += (poller, obj) =>
            {
                poller.readerName = "Security Stand-in Reader 0";
                return PollResultCode.SUCCESS;
            };
            handler.onRemovedEvent += (poller, obj, result) => PollResultCode.EVENT_SUCCESS_SHUTDOWN;
            handler.onFailingEvent += (poller, obj, result) => PollResultCode.EVENT_SUCCESS_SHUTDOWN;

            for (var run = 0; run < 2; run++)
            {
                // The poller clears doPolling when its thread ends, as the assert below shows, so
                // each run has to set it again before starting.
                handler.doPolling = true;
                Assert.Equal(PollResultCode.SUCCESS, handler.startPollingThread(null));
                Assert.Equal(PollResultCode.SUCCESS, handler.waitForPollingThread());
                Assert.False(handler.doPolling);
            }
        }
    }
}
