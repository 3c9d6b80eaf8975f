/*
 * Declares the operations of a ticket server. Most take an instance number, and each returns a
 * result that carries a ResultCode, with ticket bytes where a ticket is fetched.
 */
using GARRADEX.TicketAPI;

namespace GARRADEX.TicketAPI
{
    public interface ITicketServer
    {
        ApiResult Initialize();
        TicketResult GetTicket(uint instance);
        TicketResult GetTicketNoAuth(uint instance);
        TicketResult GetNewTicket(uint instance);
        ApiResult DestroyTicket(uint instance);
        ApiResult Finalize(uint instance);
        ApiResult GetGAVersion(uint instance, int componentType);

        AuthNTicket Ticket { get; set; }
    }
}
