/*
 * Declares operations to start, stop and restart listening, with no result values.
 */
namespace GARRADEX.TicketAPI
{
    public interface ITicketAPI
    {
        void RestartListening();
        void StartListening();
        void StopListening();
    }
}
