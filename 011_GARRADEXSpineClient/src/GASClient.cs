/*
 * Empty implementation of IAnalyticsAuthN, which declares no members.
 */
namespace GARRADEX.SpineClient
{
    public class GASClient : IAnalyticsAuthN
    {
    }
}
