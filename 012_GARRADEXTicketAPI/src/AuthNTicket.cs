/*
 * Holds a ticket's bytes, its expiry time, and the last error as code and message.
 */
using System;

namespace GARRADEX.TicketAPI
{
    public class AuthNTicket
    {
        public byte[] Ticket { get; set; }
        public ResultCode LastError { get; set; }
        public string LastErrorMessage { get; set; }
        public DateTime ExpiryTime { get; set; }
    }
}
