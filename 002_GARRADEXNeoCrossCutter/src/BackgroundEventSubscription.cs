/*
 * A subscription that queues each action on a thread-pool thread, so publishing does not wait for
 * the handler to finish.
 */
using System;
using System.Threading;

namespace GARRADEX.NeoCrossCutter
{
    public class BackgroundEventSubscription<T> : EventSubscription<T>
    {
        public BackgroundEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference) : base(actionReference, filterReference) 
        { 
        }
        public override void InvokeAction(Action<T> action, T argument)
        {
            ThreadPool.QueueUserWorkItem((state) => 
            {
                action.Invoke(argument);
            });
        }
    }
}
