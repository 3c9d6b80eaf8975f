using System;

namespace GARRADEX.TicketAPI
{
    /// <summary>
    /// Event data for a ticket request: request type, ticket as a string, and last error as code
    /// and message.
    /// </summary>
    public class TicketAPIEventArgs : EventArgs
    {
        public TicketRequestEventType RequestType { get; set; }
        public string Ticket { get; set; }
        public string LastErrorMessage { get; set; }
        public int LastError { get; set; }
    }
}
