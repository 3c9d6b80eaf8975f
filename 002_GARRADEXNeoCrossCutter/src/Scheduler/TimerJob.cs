/*
 * A job that is always due: it runs on every scheduler tick and enables itself again after each
 * run.
 */
using System;

namespace GARRADEX.NeoCrossCutter.Scheduler
{
    public class TimerJob : IJob
    {
        private readonly Action onTick;

        public TimerJob(string id, Action onTick)
        {
            Id = id;
            this.onTick = onTick;
        }

        public string Id { get; set; }
        public bool IsEnabled { get; set; }

        public int GetRemainingTime()
        {
            return 0;
        }

        public void Reset()
        {
            IsEnabled = true;
        }

        public void ResetOnTimeChange()
        {
        }

        public void Run(object state)
        {
            onTick();
            IsEnabled = true;
        }
    }
}
