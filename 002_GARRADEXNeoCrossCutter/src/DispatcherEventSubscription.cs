/*
 * A subscription that queues its action on a dispatcher, the UI thread's for ThreadOption.UIThread.
 */
using System;

namespace GARRADEX.NeoCrossCutter
{
    public class DispatcherEventSubscription<T> : EventSubscription<T>
    {
        private readonly IDispatcherFacade dispatcher;

        public DispatcherEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference, IDispatcherFacade dispatcher)
            : base(actionReference, filterReference)
        {
            this.dispatcher = dispatcher;
        }

        public override void InvokeAction(Action<T> action, T argument)
        {
            dispatcher.BeginInvoke(action, argument);
        }
    }
}
