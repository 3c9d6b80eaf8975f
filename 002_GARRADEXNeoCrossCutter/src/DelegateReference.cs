/*
 * Holds a subscriber's delegate. The presenters subscribe with lambdas whose closures nothing else
 * holds, so the delegate is kept strongly whatever keepReferenceAlive says: a subscription lasts
 * until it is unsubscribed.
 */
using System;

namespace GARRADEX.NeoCrossCutter
{
    public class DelegateReference : IDelegateReference
    {
        private readonly Delegate target;

        public DelegateReference(Delegate @delegate, bool keepReferenceAlive)
        {
            if (@delegate == null) throw new ArgumentNullException(nameof(@delegate));
            this.target = @delegate;
        }

        public Delegate Target
        {
            get { return target; }
        }
    }
}
