/*
 * Runs registered jobs from an IScheduler: the constructor hooks Interval as its trigger callback,
 * and each tick scans the shared job list, disabling due jobs and queueing them onto the thread
 * pool. Start and Stop set IsRunning and start or stop the scheduler, and Dispose releases that
 * scheduler once.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using GARRADEX.NeoCrossCutter.Threading;

namespace GARRADEX.NeoCrossCutter.Scheduler
{
    public class JobScheduler : IDisposable, IJobScheduler
    {
        private readonly List<IJob> _allJobs;
        private readonly IScheduler _scheduler;
        private bool _disposed;
        public JobScheduler(IScheduler scheduler)
        {
            _allJobs = new List<IJob>();
            _scheduler = scheduler;
            // Hooked up before any job exists, so jobs added later through AllJobs are seen on the
            // next tick.
            _scheduler.OnTrigger(Interval);
        }

        public void Dispose()
        {
            Dispose(true);            
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the live list that Interval enumerates, so it must not change while a tick is
        /// running.
        /// </summary>
        public List<IJob> AllJobs
        {
            get { return _allJobs; }
        }

        public bool IsRunning { get; set; }

        public void Start()
        {
            if (!IsRunning)
            {
                IsRunning = true;
            }
            _scheduler.Start();
        }

        public void Stop()
        {
            IsRunning = false;
            _scheduler.Stop();
        }

        private void Interval()
        {
            foreach (var job in _allJobs)
            {
                if (job.IsEnabled && (job.GetRemainingTime() <= 0))
                {
                    Logger.Trace($"Job {job.Id} timer has elapsed");
                    // Disabled before queueing so later ticks skip it while it runs.
                    job.IsEnabled = false;
                    ThreadPool.QueueUserWorkItem(job.Run);
                }
            }
        }
      
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the scheduler is disposed at most once.
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                if (_scheduler != null)
                {
                    _scheduler.Dispose();
                }
            }
            _disposed = true;
        }
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
