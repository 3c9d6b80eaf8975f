/*
 * Runs an action on a given thread: at once when the caller is already on it, else through the
 * dispatcher of that thread, waiting until it has run. A thread with no dispatcher runs the action
 * on the caller's thread. So does every thread under Mono: there the WPF dispatcher is not pumped
 * by a Windows Forms message loop, so a call queued on it would never run.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace GARRADEX.NeoCrossCutter
{
    public static class ThreadExtensions
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        public static void RunOnThread(this object caller, Thread thread, Action action)
        {
            if (thread == null || Thread.CurrentThread == thread)
            {
                action();
                return;
            }

            Dispatcher dispatcher = Dispatcher.FromThread(thread);
            if (dispatcher == null || IsMono)
            {
                Logger.Trace("Thread " + thread.ManagedThreadId + " has no usable dispatcher; running on thread " + Thread.CurrentThread.ManagedThreadId);
                action();
                return;
            }
            dispatcher.Invoke(DispatcherPriority.Normal, action);
        }

        public static void RunOnThread<T>(this object caller, Thread thread, Action<T> action, T arg)
        {
            RunOnThread(caller, thread, () => action(arg));
        }
    }
}
