/*
 * Carries the validated roles when there is more than one to choose from.
 */
namespace GARRADEX.SpineClient.Events
{
    using System.Collections.Generic;

    using GARRADEX.NeoCrossCutter;

    public class OnRoleSelectionRequiredEvent : ThreadAwareEvent<IEnumerable<IJobRole>>
    {
    }
}
