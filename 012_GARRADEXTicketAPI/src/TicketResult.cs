/*
 * Result of a ticket fetch: the ticket bytes and the ResultCode.
 */
namespace GARRADEX.TicketAPI
{
    public class TicketResult
    {
        public byte[] Ticket { get; set; }
        public ResultCode ResultCode { get; set; }
    }
}
