/*
 * A one-shot job whose remaining time comes from a caller's function. JobScheduler disables it
 * before running it, so it runs again only after Reset.
 */
using System;

namespace GARRADEX.NeoCrossCutter.Scheduler
{
    public class DelegateJob : IJob
    {
        private readonly Action onElapsed;
        private readonly Func<int> getRemainingSeconds;

        public DelegateJob(string id, Action onElapsed, Func<int> getRemainingSeconds)
        {
            Id = id;
            this.onElapsed = onElapsed;
            this.getRemainingSeconds = getRemainingSeconds;
        }

        public string Id { get; set; }
        public bool IsEnabled { get; set; }

        public int GetRemainingTime()
        {
            return getRemainingSeconds();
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
            onElapsed();
        }
    }
}
