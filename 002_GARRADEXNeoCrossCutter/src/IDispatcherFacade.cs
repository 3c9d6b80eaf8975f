/*
 * Contract for invoking a delegate with a single argument through BeginInvoke.
 */
using System;

namespace GARRADEX.NeoCrossCutter
{
    public interface IDispatcherFacade
    {
        void BeginInvoke(Delegate method, object arg);
    }
}
