using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoIdentityAgent;
using GARRADEX.SpineClient;
using Security.Tests.SpineClient;
using Microsoft.Win32;
using Unity;
using Xunit;

namespace Security.Tests.Core
{
    /// <summary>
    /// The container as the agent's bootstrapper configures it (Configure only: no views, no
    /// listeners), with settings written where ConfigReader reads them and removed afterwards.
    /// The native calls go to the stand-ins in stubs/native.
    /// </summary>
    internal sealed class CoreContainer : IDisposable
    {
        private readonly List<string> settingNames = new List<string>();
        private readonly Bootstrapper bootstrapper;
        private StandInSpine spineStandIn;

        public CoreContainer(params (ConfigurationKeys key, string value)[] settings)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(DefaultSettings.AgentUserKey))
            {
                foreach (var setting in settings)
                {
                    key.SetValue(setting.key.ToString(), setting.value);
                    settingNames.Add(setting.key.ToString());
                }
            }

            Container = new UnityContainer();
            bootstrapper = new Bootstrapper(Container);
            bootstrapper.Configure();
            // The card signs through its CryptoAPI provider, which only Windows has: here it is
            // the software card of the SpineClient tests.
            Container.RegisterInstance<IChallengeSigner>(new SoftwareCard());
        }

        public IUnityContainer Container { get; }

        public IEventAggregator Events => Container.Resolve<IEventAggregator>();

        public T Resolve<T>() => Container.Resolve<T>();

        public Recorder<T> Record<TEvent, T>() where TEvent : ThreadAwareEvent<T>, new()
        {
            var recorder = new Recorder<T>();
            Events.GetEvent<TEvent>().Subscribe(recorder.Add, ThreadOption.PublisherThread, true);
            return recorder;
        }

        /// <summary>
        /// A log-in with one role against the Spine stand-in (started as the SpineClient tests
        /// start it, where ActivatePOSTURL points), as PinPresenter runs it from the challenge on.
        /// </summary>
        public ISpineConnection LogIn()
        {
            spineStandIn = new StandInSpine();

            var spine = Resolve<ISpineConnection>();
            spine.RequestChallenge();
            spine.Readername = "Security Stand-in Reader 0";
            spine.Securepin = new SecureString();
            spine.SetCertificate(SoftwareCard.Certificate(StandInSpine.OneRole));
            spine.SignChallenge();
            spine.AuthenticateChallenge();
            Assert.True(spine.IsLoggedIn);
            return spine;
        }

        public void Dispose()
        {
            bootstrapper.Dispose();
            spineStandIn?.Dispose();
            using (var key = Registry.CurrentUser.CreateSubKey(DefaultSettings.AgentUserKey))
            {
                settingNames.ForEach(name => key.DeleteValue(name, false));
            }
        }
    }

    internal sealed class Recorder<T>
    {
        private readonly BlockingCollection<T> payloads = new BlockingCollection<T>();

        public void Add(T payload) => payloads.Add(payload);

        public int Count => payloads.Count;

        /// <summary>The next payload published, or a failed test after the timeout.</summary>
        public T Next(int timeoutMs = 5000)
        {
            T payload;
            Assert.True(payloads.TryTake(out payload, timeoutMs), typeof(T).Name + " event not published in time");
            return payload;
        }

        public bool None(int waitMs)
        {
            T payload;
            return !payloads.TryTake(out payload, waitMs);
        }
    }
}
