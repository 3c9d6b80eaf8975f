/*
 * Implements the ticket server commands by holding the latest sign-in ticket and by publishing
 * events through the event aggregator to request, renew or end sign-in. Code that obtains a ticket
 * stores it through the Ticket setter, which also signals the manual reset event. GetTicket and
 * GetNewTicket block on that event after publishing a request. Results carry the stored ticket's
 * own LastError code, and include the ticket only when that code is Success. Instance numbers come
 * from a counter shared by all objects of the class and are used only for logging.
 */
namespace GARRADEX.TicketAPI
{
    using System;
    using System.Globalization;
    using System.Threading;
    using GARRADEX.NeoCrossCutter;
    using GARRADEX.TicketAPI.Events;
    using NLog;

    /// <summary>
    /// ticket manager.
    /// </summary>
    public class TicketManager : ITicketServer, IDisposable
    {
        /// <summary>
        /// The event aggregator.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// The ticket received event wrapper.
        /// </summary>
        private IManualResetEventWrapper ticketReceivedEventWrapper;

        /// <summary>
        /// The ticket.
        /// </summary>
        private volatile AuthNTicket ticket;

        /// <summary>
        /// The disposed flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The API instance.
        /// </summary>
        private static int ticketApiInstance = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="TicketManager" /> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="manualResetEventWrapper">The manual reset event wrapper.</param>
        public TicketManager(IEventAggregator eventAggregator, IManualResetEventWrapper manualResetEventWrapper)
        {
            this.eventAggregator = eventAggregator;
            this.ticketReceivedEventWrapper = manualResetEventWrapper;
        }

        /// <summary>
        /// Gets or sets the ticket.
        /// </summary>
        /// <value>
        /// The ticket.
        /// </value>
        public AuthNTicket Ticket
        {
            get
            {
                return this.ticket;
            }

            set
            {
                this.ticket = value;
                // The event is signalled on every assignment, including null, so a waiting
                // GetTicket also wakes when no ticket could be obtained; it then reports
                // ErrorTicketNotAvailable.
                this.ticketReceivedEventWrapper.Set();
            }
        }

        /// <summary>
        /// Initializes the specified instance.
        /// </summary>
        /// <returns>instance number.</returns>
        public ApiResult Initialize()
        {
            // The counter is static and incremented atomically, so concurrent pipe callbacks never
            // receive the same number: the first call returns 1 and the next returns 2. After
            // int.MaxValue the value wraps to int.MinValue.
            var instance = Interlocked.Increment(ref ticketApiInstance);

            Logger.Trace(string.Format(CultureInfo.InvariantCulture, "Allocatedinstance {0}", instance));

            // Note, this is deliberately allocating a different instance each time, even for the same process
            return new ApiResult { ResultCode = ResultCode.Success, ReturnValue = instance };
        }

        /// <summary>
        /// get Ticket.
        /// </summary>
        /// <param name="instance">the instance.</param>
        /// <returns>Ticket result</returns>
        public TicketResult GetTicket(uint instance)
        {
            Logger.Trace(string.Format(CultureInfo.InvariantCulture, "Instance {0}", instance));

            var currentTicket = this.Ticket;
            if (currentTicket == null)
            {
                // No ticket available - request one and wait until it arrives
                this.ticketReceivedEventWrapper.Reset();
                // A ticket stored between the read above and the reset lost its signal to the
                // reset, so the event is raised again for it and the wait below ends at once.
                if (this.Ticket != null)
                {
                    this.ticketReceivedEventWrapper.Set();
                }

                Logger.Debug(string.Format(CultureInfo.InvariantCulture, "Instance {0} - no ticket available, requesting a new ticket", instance));
                this.eventAggregator.GetEvent<OnRequestTicketEvent>().Publish(null);

                // Blocks without a timeout until something assigns Ticket, and the calling pipe
                // callback stays blocked for that whole time.
                this.ticketReceivedEventWrapper.WaitOne();
            }

            // Read again because the ticket may have been stored, or set to null, while this call
            // was waiting.
            currentTicket = this.Ticket;

            if (currentTicket == null)
            {
                Logger.Debug(string.Format(CultureInfo.InvariantCulture, "Instance {0} - requesting a new ticket failed", instance));
                return new TicketResult { ResultCode = ResultCode.ErrorTicketNotAvailable };
            }

            Logger.Debug(string.Format(CultureInfo.InvariantCulture, "Instance {0} - result {1}", instance, currentTicket.LastError));

            // A stored ticket can carry a failure in LastError; that code is passed on without any
            // ticket.
            return new TicketResult { ResultCode = currentTicket.LastError, Ticket = (currentTicket.LastError == ResultCode.Success) ? currentTicket.Ticket : null };
        }

        /// <summary>
        /// get ticket without Auth.
        /// </summary>
        /// <param name="instance">the instance.</param>
        /// <returns>Ticket result</returns>
        public TicketResult GetTicketNoAuth(uint instance)
        {
            Logger.Trace(string.Format(CultureInfo.InvariantCulture, "Instance {0}", instance));

            var currentTicket = this.Ticket;
            if (currentTicket == null)
            {
                // Never publishes a request and never waits, so it answers at once from whatever
                // ticket is currently stored.
                return new TicketResult { ResultCode = ResultCode.ErrorTicketNotAvailable };
            }

            return new TicketResult { ResultCode = currentTicket.LastError, Ticket = (currentTicket.LastError == ResultCode.Success) ? currentTicket.Ticket : null };
        }

        /// <summary>
        /// gets the new ticket.
        /// </summary>
        /// <param name="instance">the instance.</param>
        /// <returns>Ticket result</returns>
        public TicketResult GetNewTicket(uint instance)
        {
            Logger.Trace(string.Format(CultureInfo.InvariantCulture, "GetNewTicket {0}", instance));

            // Discard existing ticket and request a new one because the card's access token expired
            this.Ticket = null;
            // Clearing Ticket above also signals the event, but GetTicket resets it before its own
            // request, so the wait still lasts until a new ticket or null is assigned.
            this.eventAggregator.GetEvent<OnLogoffUIEvent>().Publish(null);
            this.eventAggregator.GetEvent<OnLogoffNoKillEvent>().Publish(null);
            // With Ticket now null, GetTicket always publishes a request and waits.
            return this.GetTicket(instance);
        }

        /// <summary>
        /// destroys the ticket.
        /// </summary>
        /// <param name="instance">the instance.</param>
        /// <returns>api result.</returns>
        public ApiResult DestroyTicket(uint instance)
        {
            Logger.Trace(string.Format(CultureInfo.InvariantCulture, "DestroyTicket {0}", instance));

            // Publishes the logoff events and reports success without waiting for them; the stored
            // ticket is not cleared here.
            this.eventAggregator.GetEvent<OnLogoffUIEvent>().Publish(null);
            this.eventAggregator.GetEvent<OnLogoffEvent>().Publish(null);
            return new ApiResult { ResultCode = ResultCode.Success };
        }

        /// <summary>
        /// finalize.
        /// </summary>
        /// <param name="instance">the instance.</param>
        /// <returns>api result.</returns>
        public ApiResult Finalize(uint instance)
        {
            Logger.Trace(string.Format(CultureInfo.InvariantCulture, "Finalize {0}", instance));

            // Changes no state and always reports success.
            return new ApiResult { ResultCode = ResultCode.Success };
        }

        /// <summary>
        /// gets the GA version.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="componentType">Type of the component.</param>
        /// <returns>
        /// api result.
        /// </returns>
        public ApiResult GetGAVersion(uint instance, int componentType)
        {
            // componentType is only logged, and the returned value is always 1.
            Logger.Trace(string.Format(CultureInfo.InvariantCulture, "GetGAVersion {0}, ProductType {1}", instance, componentType));

            // WinRT IMR
            return new ApiResult { ResultCode = ResultCode.Success, ReturnValue = 1 };
        }

        /// <summary>
        /// Disposes the Token Server.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of the Service 
        /// </summary>
        /// <param name="disposing">Set to true to dispose.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                if (this.ticketReceivedEventWrapper != null)
                {
                    // After disposal the wrapper is null, so GetTicket and the Ticket setter are
                    // valid only before Dispose.
                    this.ticketReceivedEventWrapper.Close();
                    this.ticketReceivedEventWrapper = null;
                }
            }

            this.disposed = true;
        }
    }
}
