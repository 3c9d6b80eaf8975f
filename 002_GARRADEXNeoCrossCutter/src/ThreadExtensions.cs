/*
 * Runs an action on a given thread: at once when the caller is already on it, else through the
 * dispatcher of that thread, waiting until it has run. A thread with no dispatcher runs the action
 * on the caller's thread.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace GARRADEX.NeoCrossCutter
{
    public static class ThreadExtensions
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public static void RunOnThread(this object caller, Thread thread, Action action)
        {
            if (thread == null || Thread.CurrentThread == thread)
            {
                action();
                return;
            }

            Dispatcher dispatcher = Dispatcher.FromThread(thread);
            if (dispatcher == null)
            {
                Logger.Warn("Thread " + thread.ManagedThreadId + " has no dispatcher; running on thread " + Thread.CurrentThread.ManagedThreadId);
                action();
                return;
            }
            dispatcher.Invoke(action);
        }

        public static void RunOnThread<T>(this object caller, Thread thread, Action<T> action, T arg)
        {
            RunOnThread(caller, thread, () => action(arg));
        }
    }
}
