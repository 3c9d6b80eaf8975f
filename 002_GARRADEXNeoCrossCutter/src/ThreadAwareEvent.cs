/*
 * A typed publish/subscribe event in which each subscriber chooses where its action runs: the
 * publisher's thread, a pool thread or the captured UI dispatcher. Subscribe wraps the action and
 * an optional filter in delegate references, picks the matching subscription class and registers
 * it with the base event. Publish hands the payload to the base as a one-element array.
 */
using System;
using System.Windows;

namespace GARRADEX.NeoCrossCutter
{
    public class ThreadAwareEvent<T> : EventBase
    {
        private IDispatcherFacade uiDispatcher;
        /// <summary>
        /// Created on the first UIThread subscription, it captures the dispatcher of whichever
        /// thread makes that call. That first UI subscription must come from the UI thread for
        /// later deliveries to reach it.
        /// </summary>
        private IDispatcherFacade UIDispatcher
        {
            get
            {
                if (this.uiDispatcher == null)
                {
                    this.uiDispatcher = new DefaultDispatcher();
                }

                return this.uiDispatcher;
            }
        }
        /// <summary>
        /// The shorter overloads default to publisher-thread delivery, no keep-alive and no filter.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action<T> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread);
        }

        public virtual SubscriptionToken Subscribe(Action<T> action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false);
        }

        public SubscriptionToken Subscribe(Action<T> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        }

        public virtual SubscriptionToken Subscribe(Action<T> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<T> filter)
        {
            IDelegateReference actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            IDelegateReference filterReference;
            if (filter != null)
            {
                filterReference = new DelegateReference(filter, keepSubscriberReferenceAlive);
            }
            else
            {
                // Without a filter, every payload is accepted. This lambda has no other owner, so
                // its reference is created with keep-alive set.
                filterReference = new DelegateReference(new Predicate<T>((T t) => true), true);
            }

            EventSubscription<T> eventSubscription;
            switch (threadOption)
            {
                case ThreadOption.PublisherThread:
                    eventSubscription = new EventSubscription<T>(actionReference, filterReference);
                    break;
                case ThreadOption.BackgroundThread:
                    eventSubscription = new BackgroundEventSubscription<T>(actionReference, filterReference);
                    break;
                case ThreadOption.UIThread:
                    eventSubscription = new DispatcherEventSubscription<T>(actionReference, filterReference, UIDispatcher);
                    break;
                // Unrecognised options fall back to publisher-thread delivery.
                default:
                    eventSubscription = new EventSubscription<T>(actionReference, filterReference);
                    break;
            }

            return base.InternalSubscribe(eventSubscription);
        }

        public virtual void Publish(T payload)
        {
            base.InternalPublish(new object[] { payload });
        }
    }


    /// <summary>
    /// Wraps the WPF dispatcher of the constructing thread. BeginInvoke queues the call at Normal
    /// priority and returns without waiting.
    /// </summary>
    public class DefaultDispatcher : IDispatcherFacade
    {
        private readonly System.Windows.Threading.Dispatcher currentDispatcher;

        public DefaultDispatcher()
        {
            currentDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        public void BeginInvoke(Delegate method, object arg)
        {
            if (currentDispatcher != null)
            {
                currentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, method, arg);
            }
        }
    }
}
