/*
 * Contract pairing a settable SubscriptionToken with an action that takes an object array.
 */
using System;

namespace GARRADEX.NeoCrossCutter
{
    public interface IEventSubscription
    {
        SubscriptionToken SubscriptionToken { get; set; }

        Action<object[]> GetExecutionStrategy();
    }
}
