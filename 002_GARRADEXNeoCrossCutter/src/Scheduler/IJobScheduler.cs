/*
 * Contract for starting and stopping jobs; AllJobs is a getter-only List, yet callers can still
 * change its contents.
 */
using System.Collections.Generic;

namespace GARRADEX.NeoCrossCutter.Scheduler
{
    public interface IJobScheduler 
    {
        List<IJob> AllJobs { get; }
        bool IsRunning { get; set; }

        void Start();
        void Stop();
    }
}
