/*
 * Runs a caller-supplied function on a BackgroundWorker thread and passes its return value to a
 * completion callback. BackgroundWorker raises that callback on the synchronization context
 * captured when the run starts, such as a UI thread. Each Start replaces the previous worker, so
 * Cancel and IsCancellationPending refer to the latest run. Cancellation is cooperative: the work
 * function must poll IsCancellationPending itself.
 */
using System;
using System.ComponentModel;

namespace GARRADEX.NeoCrossCutter.Threading
{
    public class ASyncDelegateWorker: IDelegateWorker, IDisposable
    {
        private BackgroundWorker backgroundWorker;
        private bool disposed = false;

        public ASyncDelegateWorker()
        {

        }
        public void Start<TInput, TResult>(Func<TInput, TResult> onStart, Action<TResult> onComplete, TInput parm)
        {
            if(backgroundWorker != null)
            {
                backgroundWorker.Dispose();
            }

            backgroundWorker = new BackgroundWorker();
            // Without this flag, CancelAsync throws InvalidOperationException.
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += (s, e) => DoWorkDelegate<TInput, TResult>(onStart, e);
            backgroundWorker.RunWorkerCompleted += (s, e) => OnCompleteDelegate(onComplete, e);
            // The argument travels as an object through DoWorkEventArgs.Argument and is cast back
            // to TInput on the worker thread.
            backgroundWorker.RunWorkerAsync(parm);

            
            backgroundWorker.DoWork -= (s, e) => DoWorkDelegate<TInput, TResult>(onStart, e);
            backgroundWorker.RunWorkerCompleted -= (s, e) => OnCompleteDelegate(onComplete, e);
            
        }

        /// <summary>
        /// If onStart threw, reading e.Result rethrows that exception wrapped in a
        /// TargetInvocationException on the completing thread.
        /// </summary>
        private static void OnCompleteDelegate<TResult>(Action<TResult> onComplete, RunWorkerCompletedEventArgs e)
        {
            if(onComplete != null)
                onComplete((TResult)e.Result);
        }

        private static void DoWorkDelegate<TInput, TResult>(Func<TInput, TResult> onStart, DoWorkEventArgs e)
        {
            if(onStart != null)
                e.Result = onStart((TInput)e.Argument);
        }

        /// <summary>
        /// Only sets a cancellation request; nothing happens before the first Start.
        /// </summary>
        public void Cancel()
        {
            if(backgroundWorker != null)
                backgroundWorker.CancelAsync();

            
        }

        public bool IsCancellationPending
        {
            get
            {
                return backgroundWorker.CancellationPending;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing && backgroundWorker != null)
            {
                backgroundWorker.Dispose();
            }
            disposed = true;
            
        }

        
    }
}
