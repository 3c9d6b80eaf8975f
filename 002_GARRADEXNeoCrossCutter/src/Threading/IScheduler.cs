/*
 * Disposable contract to start, stop and register an action through OnTrigger.
 */
using System;

namespace GARRADEX.NeoCrossCutter.Threading
{
    public interface IScheduler : IDisposable
    {
        void Start();
        void Stop();
        void OnTrigger(Action action);
    }
}
