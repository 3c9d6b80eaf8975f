/*
 * Tests EventAggregator's publish and subscribe. GetEvent returns the event for a payload type.
 * Subscribe registers a handler with a thread option and an optional filter, and returns a token.
 * Publish runs the handlers whose filter passes. The tests check delivery, filtering and
 * unsubscribing by token, and that a lambda subscription still delivers after garbage collection.
 * They also check that the background and UI-thread options move delivery to a pool thread and to
 * the subscribing thread's dispatcher.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Events;
using Xunit;

namespace Security.Tests.NeoCrossCutter
{
    public class EventAggregatorTests
    {
        [Fact]
        public void PublishedEventReachesItsSubscribersOnThePublisherThreadUntilUnsubscribed()
        {
            var aggregator = new EventAggregator();
            string received = null;
            int thread = 0;
            // The default subscription runs on the publisher's thread; Unsubscribe and Contains
            // take the returned token.
            var token = aggregator.GetEvent<OnNotificationEvent>().Subscribe(m => { received = m; thread = Thread.CurrentThread.ManagedThreadId; });
            int filtered = 0;
            // Only "wanted" passes the filter, so the first publish leaves this count at 0.
            aggregator.GetEvent<OnNotificationEvent>().Subscribe(m => filtered++, ThreadOption.PublisherThread, false, m => m == "wanted");

            aggregator.GetEvent<OnNotificationEvent>().Publish("Logged in");
            Assert.Equal("Logged in", received);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
            Assert.Equal(0, filtered);

            aggregator.GetEvent<OnNotificationEvent>().Unsubscribe(token);
            Assert.False(aggregator.GetEvent<OnNotificationEvent>().Contains(token));
            aggregator.GetEvent<OnNotificationEvent>().Publish("wanted");
            // The unsubscribed handler no longer sees messages, while the filtered one fires once
            // for "wanted".
            Assert.Equal("Logged in", received);
            Assert.Equal(1, filtered);
        }

        [Fact]
        public void LambdaSubscriptionKeepsDeliveringAfterCollection()
        {
            var aggregator = new EventAggregator();
            var calls = new int[1];
            // The lambda is created in another method, so this method holds no reference to it;
            // delivery after the collections shows the aggregator kept it alive.
            SubscribeCapturing(aggregator, calls);
            // Collect, wait for finalizers, then collect again, so anything left only weakly
            // reachable is reclaimed before publishing.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            aggregator.GetEvent<OnNotificationEvent>().Publish("x");
            Assert.Equal(1, calls[0]);
        }

        private static void SubscribeCapturing(IEventAggregator aggregator, int[] calls)
        {
            var view = new object();
            // Capturing view makes the handler a closure over a local, not a static method.
            aggregator.GetEvent<OnNotificationEvent>().Subscribe(m => { if (view != null) calls[0]++; });
        }

        [Fact]
        public void BackgroundSubscriberRunsOnAPoolThread()
        {
            var aggregator = new EventAggregator();
            var done = new ManualResetEventSlim();
            bool onPool = false;
            // The flag is written before done.Set, so the test reads it only after the handler has
            // set it.
            aggregator.GetEvent<OnNotificationEvent>().Subscribe(m => { onPool = Thread.CurrentThread.IsThreadPoolThread; done.Set(); }, ThreadOption.BackgroundThread);

            aggregator.GetEvent<OnNotificationEvent>().Publish("x");
            Assert.True(done.Wait(5000));
            Assert.True(onPool);
        }

        [Fact]
        public void UIThreadSubscriberRunsOnTheDispatcherOfTheThreadThatSubscribed()
        {
            var aggregator = new EventAggregator();
            var done = new ManualResetEventSlim();
            var subscribed = new ManualResetEventSlim();
            int uiThread = 0, deliveredOn = 0;
            string received = null;
            // A dedicated thread subscribes and then runs a dispatcher loop, so it plays the UI
            // thread.
            var thread = new Thread(() =>
            {
                uiThread = Thread.CurrentThread.ManagedThreadId;
                aggregator.GetEvent<OnNotificationEvent>().Subscribe(m => { received = m; deliveredOn = Thread.CurrentThread.ManagedThreadId; done.Set(); }, ThreadOption.UIThread);
                subscribed.Set();
                // Dispatcher.Run blocks here and processes this thread's queue, which is where
                // UIThread deliveries arrive.
                Dispatcher.Run();
            });
            // A background thread cannot keep the process alive if the shutdown below is never
            // reached.
            thread.IsBackground = true;
            thread.Start();
            // Publishing waits for the subscription, or there would be no handler to deliver to.
            Assert.True(subscribed.Wait(5000));

            aggregator.GetEvent<OnNotificationEvent>().Publish("on ui");
            Assert.True(done.Wait(5000));
            Assert.Equal("on ui", received);
            Assert.Equal(uiThread, deliveredOn);
            // Ends the dispatcher loop so the thread can exit.
            Dispatcher.FromThread(thread).InvokeShutdown();
        }
    }
}
