/*
 * Builds the agent's dependency-injection container and starts its background listeners.
 * Configure, ConfigureNativeDesktop and ConfigureViews only register types. Most registrations use
 * a container-wide singleton lifetime. Initialise then resolves the card reader listener, the
 * Windows session watcher and the ticket API, and starts each one. Dispose stops those listeners
 * and closes the second desktop handle. A flag keeps that cleanup from running twice.
 */
using GARRADEX.CardCAPICSP;
using Core;
using Core.Presentables;
using NLog;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Scheduler;
using GARRADEX.NeoCrossCutter.Threading;
using GARRADEX.NeoIdentityAgent.Views;
using GARRADEX.SpineClient;
using GARRADEX.TicketAPI;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
namespace GARRADEX.NeoIdentityAgent
{
    public class Bootstrapper : CoreBootstrapper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set once cleanup has run, so any later Dispose call returns at once and the base class
        /// is not disposed a second time.
        /// </summary>
        private  bool                 disposed = false;

        /// <summary>
        /// These fields are filled only by Initialise. Until then they stay null, which is why
        /// StopNamedPipe checks ticketApi for null.
        /// </summary>
        private ICardReaderListener cardReaderListener;
        private ITicketAPI          ticketApi;
        private IWindowsSession     windowsSession;
        
        public Bootstrapper(IUnityContainer container)
            : base(container)
        {

        }
                           
        public override void Configure()
        {
            base.Configure();
            
            // ContainerControlledLifetimeManager makes the container build one instance and return
            // that same instance on every resolve.
            Container.RegisterType<IAnalyticsAuthN, GASClient>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IWindowsSession, WindowsSession>(new ContainerControlledLifetimeManager());
            
            Container.RegisterType<IChallengeSigner, CertificateSigner>(new ContainerControlledLifetimeManager());
            
            // No lifetime manager is given, so every resolve creates a new ASyncDelegateWorker.
            Container.RegisterType<IDelegateWorker, ASyncDelegateWorker>();

            // InjectionConstructor selects the TimerScheduler constructor that takes an int and
            // passes it 1000. This registration is also transient.
            Container.RegisterType<IScheduler, TimerScheduler>(new InjectionConstructor(1000));
            Container.RegisterType<IJobScheduler, JobScheduler>(new ContainerControlledLifetimeManager());
        }
        
        public override void ConfigureNativeDesktop()
        {
            Container.RegisterType<INativeDesktop, NativeDesktop>(new ContainerControlledLifetimeManager());
        }

        public override void ConfigureViews()
        {
            Container.RegisterType<IPinForm, PinForm>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISelectRoleForm, SelectRoleForm>(new ContainerControlledLifetimeManager());
            Container.RegisterType<INotificationArea, NotificationArea>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IStatusForm, StatusForm>(new ContainerControlledLifetimeManager());
            // secondUIThread comes from the base class and is passed straight into the
            // CardRemovedForm constructor. VerificationForm2 gets it too, after an
            // IEventAggregator resolved from the container.
            Container.RegisterType<ICardRemovedView, CardRemovedForm>(new ContainerControlledLifetimeManager(), new InjectionConstructor(secondUIThread));
            Container.RegisterType<IVerificationForm, Views.VerificationForm>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IVerificationForm2, Views.VerificationForm2>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(IEventAggregator), secondUIThread));
            Container.RegisterType<IAuthMessageForm, AuthMessageForm>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IMobilityReverificationOutcomeForm, MobilityReverificationOutcomeForm>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ICurtainForm, CurtainForm>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IMessageForm, MessageForm>(new ContainerControlledLifetimeManager());
        }

        public override void Initialise()
        {
            // The listener is registered here rather than in Configure. It is resolved and started
            // straight away.
            Container.RegisterType<ICardReaderListener, CardReaderListener>(new ContainerControlledLifetimeManager());
            cardReaderListener = Container.Resolve<ICardReaderListener>();
            cardReaderListener.Listen();
            
            windowsSession = Container.Resolve<IWindowsSession>();
            windowsSession.ListenForSessionChanges();

            ticketApi = Container.Resolve<ITicketAPI>();
            ticketApi.StartListening();
            
        }

        public void StopNamedPipe()
        {
            // ticketApi is null if Initialise never got as far as resolving it. In that case there
            // is nothing to stop.
            if (ticketApi is null)
            {
                return;
            }
            
            ticketApi.StopListening();
        }

        private void CloseSecondDesktop() {
            // hSecondDesktop is a base-class field. This releases its handle through the native
            // CloseDesktop call.
            NativeMethods.CloseDesktop(hSecondDesktop);  
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // Listeners and the desktop handle are released only on an explicit Dispose, not when
            // disposing is false.
            if (disposing)
            {
                StopNamedPipe();
                (cardReaderListener as CardReaderListener)?.Stop();
                CloseSecondDesktop();
            }

            // The flag is set before base.Dispose, so any re-entrant call skips this cleanup.
            disposed = true;
            base.Dispose(disposing);
        }
    }
}
