/*
 * Wraps one ManualResetEvent behind IManualResetEventWrapper so callers signal and wait through
 * the interface.
 */
using System.Threading;

namespace GARRADEX.TicketAPI
{
    public class ManualResetEventWrapper : IManualResetEventWrapper
    {
        /// <summary>
        /// Starts unsignaled, so WaitOne blocks until Set is called; once set, it stays signaled
        /// until Reset.
        /// </summary>
        private ManualResetEvent ticketReceivedEvent = new ManualResetEvent(false);

        public ManualResetEventWrapper()
        {
        }

        public void Set()
        {
            ticketReceivedEvent.Set();
        }

        public void Reset()
        {
            ticketReceivedEvent.Reset();
        }

        public void WaitOne()
        {
            // Waits with no timeout.
            ticketReceivedEvent.WaitOne();
        }

        public void Close()
        {
            // Releases the handle; later calls on the event throw ObjectDisposedException.
            ticketReceivedEvent.Close();
        }
    }
}
