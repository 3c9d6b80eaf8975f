namespace GARRADEX.TicketAPI
{
    /// <summary>
    /// Numbered from 0 in declared order, so GetTicket is 0 and GetVersion is 5.
    /// </summary>
    public enum TicketRequestEventType
    {
        GetTicket,
        GetNewTicket,
        GetTicketNoAuth,
        GetLastError,
        GetLastErrorMessage,
        GetVersion,
    }
}
