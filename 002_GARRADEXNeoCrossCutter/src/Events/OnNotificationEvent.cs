/*
 * A string-payload event that adds nothing to its ThreadAwareEvent base class.
 */
using GARRADEX.NeoCrossCutter.Events;

namespace GARRADEX.NeoCrossCutter.Events
{
    public class OnNotificationEvent : ThreadAwareEvent<string>
    {
    }
}
