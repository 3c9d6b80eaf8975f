using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoIdentityAgent;
using Unity;
using Security.Tests.SpineClient;
using Xunit;

namespace Security.Tests.NeoIdentityAgent
{
    /// <summary>
    /// The agent as Program starts and ends it (Program.Run on its main UI thread, then the
    /// bootstrapper's Dispose), on the display of the test run (Xvfb) and the
    /// native stand-ins. Its card goes in and out of the stand-in reader through a state file of
    /// its own.
    /// </summary>
    internal sealed class RunningAgent : IDisposable
    {
        private static readonly BlockingCollection<Action> MainThreadWork = new BlockingCollection<Action>();
        private static Control mainMarshaller;
        private readonly string cardState = Path.GetTempFileName();
        private readonly string savedCardState = Environment.GetEnvironmentVariable("SECURITY_CARD_STATE");

        /// <summary>
        /// Mono's Windows Forms sends every synchronisation-context call to the thread that first
        /// made one, so the agents of all tests run one after the other on one main UI thread.
        /// </summary>
        static RunningAgent()
        {
            MainThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                var marshaller = new Control();
                marshaller.CreateControl();
                mainMarshaller = marshaller;
                foreach (var work in MainThreadWork.GetConsumingEnumerable())
                {
                    work();
                }
            }) { Name = "Agent main UI thread", IsBackground = true };
            MainThread.SetApartmentState(ApartmentState.STA);
            MainThread.Start();
        }

        public RunningAgent()
        {
            File.WriteAllText(cardState, "out");
            Environment.SetEnvironmentVariable("SECURITY_CARD_STATE", cardState);

            Bootstrapper = new AgentBootstrapper(this);
            MainThreadWork.Add(() =>
            {
                using (Bootstrapper)
                {
                    Program.Run(Bootstrapper);
                }

                Ended.Set();
            });
            WaitUntil(() => mainMarshaller != null, "no main UI thread");
            OnMain(() => { });
        }

        public static Thread MainThread { get; }

        /// <summary>Set when Program.Run has returned and the bootstrapper is disposed.</summary>
        public ManualResetEventSlim Ended { get; } = new ManualResetEventSlim();

        public Bootstrapper Bootstrapper { get; }

        /// <summary>The Spine stand-in that the agent signs in to, with the software card's signer.</summary>
        public StandInSpine Spine { get; private set; }

        public IEventAggregator Events => Resolve<IEventAggregator>();

        public T Resolve<T>() => Bootstrapper.Container.Resolve<T>();

        /// <summary>The form behind a view that the container hands out wrapped for its UI thread.</summary>
        public static TForm Form<TForm>(object view)
        {
            var proxy = RemotingServices.IsTransparentProxy(view) ? RemotingServices.GetRealProxy(view) : null;
            return (TForm)(proxy == null ? view : proxy.GetType().GetField("_target", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy));
        }

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>Runs on the main UI thread, once its message loop runs.</summary>
        public T OnMain<T>(Func<T> action)
        {
            return (T)mainMarshaller.Invoke(action);
        }

        public void OnMain(Action action) => OnMain(() => { action(); return 0; });

        public void Card(bool inserted) => File.WriteAllText(cardState, inserted ? "in" : "out");

        public static void WaitUntil(Func<bool> condition, string what, int timeoutMs = 15000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, what);
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            if (Ended.IsSet)
            {
                Spine?.StopServer();
            }
            else
            {
                Spine?.Dispose();
                OnMain(() => Application.Exit());
                Ended.Wait(15000);
            }

            Environment.SetEnvironmentVariable("SECURITY_CARD_STATE", savedCardState);
            File.Delete(cardState);
        }

        /// <summary>
        /// The agent's bootstrapper with the Spine stand-in: the card's signer, which only Windows
        /// has, is the software card, registered before anything resolves it.
        /// </summary>
        private sealed class AgentBootstrapper : Bootstrapper
        {
            private readonly RunningAgent agent;

            public AgentBootstrapper(RunningAgent agent) : base(new UnityContainer())
            {
                this.agent = agent;
            }

            public override void Configure()
            {
                base.Configure();
                agent.Spine = new StandInSpine(Container);
            }
        }
    }
}
