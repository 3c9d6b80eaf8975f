/*
 * Calls a registered action repeatedly on thread-pool threads through System.Threading.Timer until
 * Stop or Dispose. OnTrigger can be set before or after Start, since each tick reads the current
 * action.
 */
using System;
using System.Threading;

namespace GARRADEX.NeoCrossCutter.Threading
{
    public class TimerScheduler : IScheduler, IDisposable
    {
        private readonly int _interval;
        private Action _action;
        private bool _disposed;
        private Timer _timer;

        public TimerScheduler(int milliseconds)
        {
            _interval = milliseconds;
        }

        public void Start()
        {
            // A due time of 0 fires at once; with an interval of 500, ticks come at 0, 500, 1000
            // ms and so on.
            _timer = new Timer(timer_Elapsed, null, 0, _interval);
        }

        public void Stop()
        {
            // Lets Stop be called twice or before Start.
            if (_timer == null) return;

            _timer.Dispose();
            _timer = null;
        }

        public void OnTrigger(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void timer_Elapsed(object sender)
        {
            if (_action != null)
                _action();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing && _timer!=null)
            {
                _timer.Dispose();
            }

            _disposed = true;
        }
    }
}
