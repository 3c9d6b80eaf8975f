/*
 * Tests the job scheduler and the async worker. A JobScheduler driven by TimerScheduler(50) runs
 * the jobs in AllJobs between Start and Stop. A countdown job at 0 runs once and then disables
 * itself, a 60-second one stays pending, a timer job runs on every tick, and a delegate job whose
 * third delegate gives 0 never runs. ASyncDelegateWorker runs a function and hands its result to a
 * completion callback. Cancellation is a flag the running work has to poll.
 */
using System;
using System.Threading;
using GARRADEX.NeoCrossCutter.Scheduler;
using GARRADEX.NeoCrossCutter.Threading;
using Xunit;

namespace Security.Tests.NeoCrossCutter
{
    public class SchedulerTests
    {
        [Fact]
        public void JobSchedulerRunsADueCountdownJobOnceAndATimerJobOnEveryTick()
        {
            int countdownRuns = 0, laterRuns = 0, timerRuns = 0, delegateRuns = 0;
            // The last argument is the countdown in seconds; 0 is due on the first tick.
            var due = new CountdownJob("due", () => Interlocked.Increment(ref countdownRuns), 0);
            var later = new CountdownJob("later", () => Interlocked.Increment(ref laterRuns), 60);
            var timer = new TimerJob("Announcement", () => Interlocked.Increment(ref timerRuns));
            var disabled = new DelegateJob("idle", () => Interlocked.Increment(ref delegateRuns), () => 0);

            using (var scheduler = new JobScheduler(new TimerScheduler(50)))
            {
                scheduler.AllJobs.Add(due);
                scheduler.AllJobs.Add(later);
                scheduler.AllJobs.Add(timer);
                scheduler.AllJobs.Add(disabled);
                due.Reset();
                later.Reset();
                timer.Reset();

                scheduler.Start();
                Assert.True(scheduler.IsRunning);
                // 600 ms spans several scheduler ticks, enough for the timer job to run at least
                // three times.
                Thread.Sleep(600);
                scheduler.Stop();
            }
            // Lets a tick already under way finish before the counts are read.
            Thread.Sleep(100);

            Assert.Equal(1, countdownRuns);
            Assert.False(due.IsEnabled);
            Assert.Equal(0, laterRuns);
            // About 0.6 s has passed, so the 60-second countdown still reads between 58 and 60.
            Assert.InRange(later.GetRemainingTime(), 58, 60);
            Assert.True(timerRuns >= 3, "timer job ran " + timerRuns + " times");
            Assert.Equal(0, delegateRuns);
        }

        [Fact]
        public void WorkerHandsTheResultToItsCompletionCallback()
        {
            var worker = new ASyncDelegateWorker();
            var done = new ManualResetEventSlim();
            TaskResult<int> received = null;
            // The arguments are the work, the completion callback and the input: 21 doubles to 42.
            worker.Start<int, TaskResult<int>>(x => new TaskResult<int> { Result = x * 2 }, r => { received = r; done.Set(); }, 21);

            Assert.True(done.Wait(5000));
            Assert.Equal(42, received.Result);
            Assert.Null(received.Error);
        }

        [Fact]
        public void CancelIsSeenByTheRunningWork()
        {
            var worker = new ASyncDelegateWorker();
            var started = new ManualResetEventSlim();
            var done = new ManualResetEventSlim();
            TaskResult<bool> received = null;
            worker.Start<object, TaskResult<bool>>(o =>
            {
                started.Set();
                var end = DateTime.UtcNow.AddSeconds(5);
                // The work polls IsCancellationPending; the five-second limit ends the loop if
                // Cancel never comes.
                while (!worker.IsCancellationPending && DateTime.UtcNow < end)
                {
                    Thread.Sleep(10);
                }
                // The result records whether cancellation was seen; the work sets the error
                // itself.
                return new TaskResult<bool> { Result = worker.IsCancellationPending, Error = new OperationCanceledException() };
            }, r => { received = r; done.Set(); }, null);

            Assert.True(started.Wait(5000));
            // Cancel comes only after the work has started, so the flag is seen inside the loop.
            worker.Cancel();
            Assert.True(done.Wait(5000));
            Assert.True(received.Result);
            Assert.IsType<OperationCanceledException>(received.Error);
        }
    }
}
