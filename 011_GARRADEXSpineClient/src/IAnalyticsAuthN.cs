namespace GARRADEX.SpineClient
{
    /// <summary>
    /// The analytics client the agent registers; nothing in the program calls it yet.
    /// </summary>
    public interface IAnalyticsAuthN
    {
    }
}
