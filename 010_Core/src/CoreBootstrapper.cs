/*
 * Builds the dependency container, two UI threads and a second Windows desktop, then starts the
 * presenters on them. Configure must run first: it captures the main UI thread, creates the
 * unstarted second thread, calls the subclass's ConfigureNativeDesktop, adds an interception
 * extension tied to both threads, reads both desktop handles and registers every service as a
 * container-wide singleton. InitialiseViews then resolves and starts the main presenters,
 * publishes the views-initialised event and starts the second thread. That thread binds itself to
 * the second desktop and runs its own presenters inside its own message loop.
 */
using Core.Certificates;
using Core.Interceptors;
using Core.Presentables;
using Core.Presenters;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using GARRADEX.NeoCrossCutter.Threading;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Structures;
using GARRADEX.TicketAPI;
using System;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Registration;
using Unity.Resolution;

namespace Core
{
    public abstract class CoreBootstrapper : IDisposable
    {
        private readonly IUnityContainer container;

        /// <summary>
        /// Both handles stay IntPtr.Zero until Configure. The registrations that use them come
        /// after they are read, because InjectionConstructor captures their values at registration
        /// time.
        /// </summary>
        protected IntPtr hMainDesktop = IntPtr.Zero;
        protected IntPtr hSecondDesktop = IntPtr.Zero;
        /// <summary>
        /// Both are set in Configure; secondUIThread is created unstarted and is started only at
        /// the end of InitialiseViews.
        /// </summary>
        protected Thread mainUIThread = null;
        protected Thread secondUIThread = null;
        private bool disposed;

        public CoreBootstrapper(IUnityContainer container)
        {
            this.container = container;
        }

        public IUnityContainer Container => container;
        public abstract void ConfigureViews();

        public abstract void ConfigureNativeDesktop();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public virtual void Initialise() { }

        public virtual void Configure()
        {
            // By default this returns the calling thread, so whichever thread calls Configure
            // becomes the main UI thread that is handed to the presenters.
            mainUIThread = GetMainUIThread();
            secondUIThread = GetSecondUIThread();

            Logger.Debug("Bootstrapper - Main Thread handle is: {0}.  Second Thread Handle is: {1}", mainUIThread.ManagedThreadId, secondUIThread.ManagedThreadId);

            ConfigureNativeDesktop();

            var interceptor = new UnityInterfaceInterceptionRegisterer();
            // The extension receives both threads and is added before any registration below.
            interceptor.SetUIDispatchers(this.mainUIThread, this.secondUIThread);

            Container.AddExtension(interceptor);

            int currentThreadId = NativeMethods.GetCurrentThreadId();
            // The main desktop is the one the calling thread is already on; the second desktop is
            // created by name with full desktop access.
            hMainDesktop = NativeMethods.GetThreadDesktop(currentThreadId);
            hSecondDesktop = NativeMethods.CreateDesktop("IASecondDesktop", IntPtr.Zero, IntPtr.Zero, 0, (uint)NativeMethods.DESKTOP_ACCESS_FLAGS.DESKTOP_ALL, IntPtr.Zero);

            Logger.Debug("CoreBootstrapper - Main Desktop handle is: {0}.  Second Desktop Handle is: {1}", hMainDesktop, hSecondDesktop);

            // Every registration uses ContainerControlledLifetimeManager, so each type is created
            // once on its first resolve and then shared. For example, the curtain and notification
            // presenters both receive the same ApplicationController instance.
            container.RegisterType<IMode, Mode>(new ContainerControlledLifetimeManager());

            container.RegisterType<ISetRoleRequestFactory, SetRoleRequestFactory>(new ContainerControlledLifetimeManager());
            container.RegisterType<IWebRequestResponse, WebRequestResponse>(new ContainerControlledLifetimeManager());
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            container.RegisterType<ITicketAPI, NamedPipeServer>(new ContainerControlledLifetimeManager());
            container.RegisterType<IManualResetEventWrapper, ManualResetEventWrapper>(new ContainerControlledLifetimeManager());
            container.RegisterType<ITicketServer, TicketManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<ApplicationController>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISpineConnection, SpineConnection>(new ContainerControlledLifetimeManager());
            container.RegisterType<IApplicationContext, ApplicationContext>(new ContainerControlledLifetimeManager());
            // InjectionConstructor mixes types to be resolved with fixed values; here
            // hSecondDesktop is passed as the handle value read above.
            container.RegisterType<IAppsOnSecondDesktop, AppsOnSecondDesktop>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IEventAggregator), hSecondDesktop));
            container.RegisterType<IDesktopSwitching, DesktopSwitching>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IEventAggregator), hMainDesktop, hSecondDesktop, typeof(INativeDesktop), typeof(IAppsOnSecondDesktop), typeof(IMode), typeof(IDelegateWorker)));

            Container.RegisterType<IKeyboardProvider, KeyboardProvider>(new ContainerControlledLifetimeManager());

            container.RegisterType<IMessageObserver, MessagePresenter>(new ContainerControlledLifetimeManager());
            // mainUIThread is passed as a fixed Thread value, and the pin, status and notification
            // presenters below repeat this pattern.
            container.RegisterType<ICurtainObserver, CurtainPresenter>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(ICurtainForm), typeof(IEventAggregator), typeof(ApplicationController), mainUIThread));
            container.RegisterType<IVerificationObserver, VerificationPresenter>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVerificationObserver2, VerificationPresenter2>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICardRemovedObserver, CardRemovedPresenter>(new ContainerControlledLifetimeManager());
            container.RegisterType<IRoleObserver, RolePresenter>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAuthMessageObserver, AuthMessagePresenter>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMobilityReverificationOutcomeObserver, MobilityReverificationOutcomePresenter>(new ContainerControlledLifetimeManager());

            Container.RegisterType<IInputTiming, WindowsInput>(new ContainerControlledLifetimeManager());

            // The MobilityPersistenceOrganiser it depends on is registered on the next line; this
            // order works because Unity resolves dependencies only when the object is resolved.
            container.RegisterType<CertificatesContext>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IEventAggregator), typeof(ISpineConnection), typeof(MobilityPersistenceOrganiser), typeof(IWindowsSession), typeof(IMode)));
            container.RegisterType<MobilityPersistenceOrganiser>(new ContainerControlledLifetimeManager());

            container.RegisterType<IPinObserver, PinPresenter>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IPinForm), typeof(IEventAggregator), typeof(IApplicationContext),typeof(IWindowsSession), typeof(ISpineConnection), typeof(ITicketServer), typeof(IDelegateWorker), typeof(CertificatesContext), typeof(IKeyboardProvider), mainUIThread, typeof(IMode)));
            container.RegisterType<IStatusObserver, StatusPresenter>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IStatusForm), typeof(IEventAggregator), typeof(ISpineConnection), mainUIThread, typeof(IMode)));
            container.RegisterType<INotificationObserver, NotificationPresenter>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(INotificationArea), typeof(IEventAggregator), typeof(ISpineConnection), typeof(CertificatesContext), typeof(ApplicationController), mainUIThread, typeof(IMode)));
        }

        protected virtual Thread GetMainUIThread()
        {
            return Thread.CurrentThread;
        }

        protected virtual Thread GetSecondUIThread()
        {
            // The thread will run WorkThreadFunction but is not started here; InitialiseViews
            // makes it a background STA thread and starts it.
            Thread result = new Thread(this.WorkThreadFunction);
            result.Name = "UI Thread 2";
            return result;
        }

        public void InitialiseViews()
        {
            // Each resolve creates its singleton presenter on the calling thread. The presenters
            // start in this fixed order, before the views-initialised event is published.
            var statusObserver = container.Resolve<IStatusObserver>();
            statusObserver.Start();

            var curtainObserver = container.Resolve<ICurtainObserver>();
            curtainObserver.Start();

            var verificationObserver = container.Resolve<IVerificationObserver>();
            verificationObserver.Start();

            var notificationObserver = container.Resolve<INotificationObserver>();
            notificationObserver.Start();

            var pinObserver = container.Resolve<IPinObserver>();
            pinObserver.Start();

            var roleObserver = container.Resolve<IRoleObserver>();
            roleObserver.Start();

            var authMessageObserver = container.Resolve<IAuthMessageObserver>();
            authMessageObserver.Start();

            var messageObserver = container.Resolve<IMessageObserver>();
            messageObserver.Start();
            
            var mobilityReverificationOutcomeObserver = container.Resolve<IMobilityReverificationOutcomeObserver>();
            mobilityReverificationOutcomeObserver.Start();

            var eventAggregator = container.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<Core.Events.OnViewsInitialisedEvent>().Publish(null);

            // As a background thread it does not keep the process alive. The STA apartment is set
            // before Start because the apartment state cannot change once the thread is running.
            this.secondUIThread.IsBackground = true;
            this.secondUIThread.TrySetApartmentState(ApartmentState.STA);
            this.secondUIThread.Start();
        }

        public void WorkThreadFunction()
        {
            // Binds the thread to the second desktop before any window exists on it; Windows
            // refuses to change a thread's desktop once the thread owns windows or hooks.
            NativeMethods.SetThreadDesktop(hSecondDesktop);
            // Reading CurrentDispatcher creates a WPF dispatcher for this thread if it has none.
            Dispatcher disp = Dispatcher.CurrentDispatcher;

            // These presenters are resolved and started on the second thread, so their windows
            // belong to the second desktop.
            var verificationObserver2 = container.Resolve<IVerificationObserver2>();
            verificationObserver2.Start();

            var cardRemovedObserver = container.Resolve<ICardRemovedObserver>();
            cardRemovedObserver.Start();

            // Runs a message loop with no form until Application.Exit, which
            // ApplicationController.ApplicationExit calls, ends the message loops on all threads.
            Application.Run();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Disposing the container also disposes the singletons it created that
                    // implement IDisposable.
                    container?.Dispose();
                }

                disposed = true;
            }
        }
    }
}
