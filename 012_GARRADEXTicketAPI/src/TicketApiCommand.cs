namespace GARRADEX.TicketAPI
{
    /// <summary>
    /// Numbered from 1, so Initialize is 1 and Finalize is 7; reordering changes every value after
    /// it.
    /// </summary>
    public enum TicketApiCommand
    {
        Initialize = 1,
        GetGAVersion,
        GetTicket,
        GetTicketNoAuth,
        GetNewTicket,
        DestroyTicket,
        Finalize
    }
}
