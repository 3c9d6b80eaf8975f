/*
 * A one-shot job that falls due a fixed number of seconds after its last Reset. The elapsed time
 * is measured with a Stopwatch, so a change of the system clock does not move it; after such a
 * change ResetOnTimeChange moves StartDate so that it still shows when the countdown began.
 */
using System;
using System.Diagnostics;

namespace GARRADEX.NeoCrossCutter.Scheduler
{
    public class CountdownJob : IJob
    {
        private readonly Action onElapsed;
        private readonly int durationSeconds;
        private readonly Stopwatch elapsed = new Stopwatch();

        public CountdownJob(string id, Action onElapsed, int durationSeconds)
        {
            Id = id;
            this.onElapsed = onElapsed;
            this.durationSeconds = durationSeconds;
            StartDate = DateTime.Now;
            elapsed.Start();
        }

        public string Id { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime StartDate { get; private set; }

        public int GetRemainingTime()
        {
            return durationSeconds - (int)elapsed.Elapsed.TotalSeconds;
        }

        public void Reset()
        {
            StartDate = DateTime.Now;
            elapsed.Restart();
            IsEnabled = true;
        }

        public void ResetOnTimeChange()
        {
            StartDate = DateTime.Now - elapsed.Elapsed;
        }

        public void Run(object state)
        {
            onElapsed();
        }
    }
}
