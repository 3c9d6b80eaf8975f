/*
 * Signal, reset, wait on and close a manual-reset signal behind an interface.
 */
namespace GARRADEX.TicketAPI
{
    public interface IManualResetEventWrapper
    {
        void Set();
        void Reset();
        void WaitOne();
        void Close();

    }
}
