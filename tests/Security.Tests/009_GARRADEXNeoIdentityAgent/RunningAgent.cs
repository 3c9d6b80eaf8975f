using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoIdentityAgent;
using Microsoft.Win32;
using Unity;
using Xunit;

namespace Security.Tests.NeoIdentityAgent
{
    /// <summary>
    /// The agent as Program starts and ends it (Program.Run on a thread of its own, its main UI
    /// thread, then the bootstrapper's Dispose), on the display of the test run (Xvfb) and the
    /// native stand-ins. Its card goes in and out of the stand-in reader through a state file of
    /// its own; settings are written where ConfigReader reads them and removed afterwards.
    /// </summary>
    internal sealed class RunningAgent : IDisposable
    {
        private readonly string cardState = Path.GetTempFileName();
        private readonly string savedCardState = Environment.GetEnvironmentVariable("SECURITY_CARD_STATE");
        private readonly (ConfigurationKeys key, string value)[] settings;
        private SynchronizationContext mainContext;

        public RunningAgent(params (ConfigurationKeys key, string value)[] settings)
        {
            this.settings = settings;
            using (var key = Registry.CurrentUser.CreateSubKey(DefaultSettings.AgentUserKey))
            {
                foreach (var setting in settings)
                {
                    key.SetValue(setting.key.ToString(), setting.value);
                }
            }

            File.WriteAllText(cardState, "out");
            Environment.SetEnvironmentVariable("SECURITY_CARD_STATE", cardState);

            Bootstrapper = new Bootstrapper(new UnityContainer());
            var started = new ManualResetEventSlim();
            MainThread = new Thread(() =>
            {
                mainContext = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(mainContext);
                started.Set();
                using (Bootstrapper)
                {
                    Program.Run(Bootstrapper);
                }
            }) { Name = "Agent main UI thread" };
            MainThread.SetApartmentState(ApartmentState.STA);
            MainThread.Start();
            started.Wait();
            OnMain(() => { });
        }

        public Bootstrapper Bootstrapper { get; }

        public Thread MainThread { get; }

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
            T result = default(T);
            mainContext.Send(_ => result = action(), null);
            return result;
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
            if (MainThread.IsAlive)
            {
                OnMain(() => Application.Exit());
                MainThread.Join(10000);
            }

            Environment.SetEnvironmentVariable("SECURITY_CARD_STATE", savedCardState);
            File.Delete(cardState);
            using (var key = Registry.CurrentUser.CreateSubKey(DefaultSettings.AgentUserKey))
            {
                foreach (var setting in settings)
                {
                    key.DeleteValue(setting.key.ToString(), false);
                }
            }
        }
    }
}
