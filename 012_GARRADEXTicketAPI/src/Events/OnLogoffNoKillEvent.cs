/*
 * Event type with an object payload, derived from ThreadAwareEvent, adding no members.
 */
using GARRADEX.NeoCrossCutter;

namespace GARRADEX.TicketAPI.Events
{
    public class OnLogoffNoKillEvent : ThreadAwareEvent<object> { }
}
