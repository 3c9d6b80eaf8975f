/*
 * A subscription that calls its action on the publisher's thread when the filter accepts the
 * payload. Subclasses choose another thread by overriding InvokeAction.
 */
using System;

namespace GARRADEX.NeoCrossCutter
{
    public class EventSubscription<T> : IEventSubscription
    {
        private readonly IDelegateReference actionReference;
        private readonly IDelegateReference filterReference;

        public EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
        {
            if (actionReference == null || !(actionReference.Target is Action<T>))
                throw new ArgumentException("The action must be an Action<" + typeof(T).Name + ">.", nameof(actionReference));
            if (filterReference == null || !(filterReference.Target is Predicate<T>))
                throw new ArgumentException("The filter must be a Predicate<" + typeof(T).Name + ">.", nameof(filterReference));

            this.actionReference = actionReference;
            this.filterReference = filterReference;
        }

        public Action<T> Action
        {
            get { return (Action<T>)actionReference.Target; }
        }

        public Predicate<T> Filter
        {
            get { return (Predicate<T>)filterReference.Target; }
        }

        public SubscriptionToken SubscriptionToken { get; set; }

        /// <summary>
        /// Null once either delegate is gone, which tells the event to drop the subscription.
        /// </summary>
        public virtual Action<object[]> GetExecutionStrategy()
        {
            Action<T> action = this.Action;
            Predicate<T> filter = this.Filter;
            if (action == null || filter == null)
                return null;

            return arguments =>
            {
                T argument = default(T);
                if (arguments != null && arguments.Length > 0 && arguments[0] != null)
                {
                    argument = (T)arguments[0];
                }
                if (filter(argument))
                {
                    InvokeAction(action, argument);
                }
            };
        }

        public virtual void InvokeAction(Action<T> action, T argument)
        {
            action(argument);
        }
    }
}
