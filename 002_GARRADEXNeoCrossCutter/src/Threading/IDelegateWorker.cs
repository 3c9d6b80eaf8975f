using System;

namespace GARRADEX.NeoCrossCutter.Threading
{
    public interface IDelegateWorker
    {
        /// <summary>
        /// Gets whether a cancellation has been requested for this
        /// <see cref="IDelegateWorker"/>.
        /// </summary>
        bool IsCancellationPending { get; }

        /// <summary>
        /// Exposes the ability to start an asynchronous operation on the
        /// <see cref="IDelegateWorker"/>.  Two <see cref="delegate"/>s can be passed
        /// in, an optional callback and a parameter <see cref="object"/> for the operation.
        /// </summary>
        /// <typeparam name="TInput">The type of the <see cref="object"/> being sent into the
        /// delegate for processing</typeparam>
        /// <typeparam name="TResult">The type of the result being returned as a result of
        /// the <paramref name="onStart"/> method.</typeparam>
        /// <param name="onStart">The method that is executing that your are interested in a call
        /// back on</param>
        /// <param name="onComplete">The method you would like called back when the operation
        /// has completed</param>
        /// <param name="parm">The parameter that you would like passed into the
        /// <paramref name="onStart"/> parameter</param>
        void Start<TInput, TResult>(Func<TInput, TResult> onStart, Action<TResult> onComplete, TInput parm);

        /// <summary>
        /// Attempts to cancel the operation, although this may or may not be allowed in the
        /// underlying object doing the work.
        /// </summary>
        void Cancel();
    }
}
