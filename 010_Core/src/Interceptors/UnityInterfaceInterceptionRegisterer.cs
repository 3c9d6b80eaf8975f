/*
 * A container extension that hands out each view (an object resolved through an interface that
 * extends IPresentable or IPresentable2) wrapped in a UIThreadProxy, so that every call the
 * presenters make on the view runs on the UI thread that owns it: IPresentable views on the main
 * UI thread, IPresentable2 views on the second one. The wrapping happens once, when the view is
 * built, so the container keeps and shares the wrapped view.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using Unity.Builder;
using Unity.Extension;
using Unity.Strategies;

namespace Core.Interceptors
{
    public class UnityInterfaceInterceptionRegisterer : UnityContainerExtension
    {
        private readonly ConcurrentDictionary<Thread, Control> _marshallers = new ConcurrentDictionary<Thread, Control>();
        private Thread _mainUIThread;
        private Thread _secondUIThread;

        public void SetUIDispatchers(Thread mainUIThread, Thread secondUIThread)
        {
            _mainUIThread = mainUIThread;
            _secondUIThread = secondUIThread;
        }

        protected override void Initialize()
        {
            Context.Strategies.Add(new ViewWrappingStrategy(this), UnityBuildStage.PostInitialization);
        }

        private Thread OwnerOf(Type viewInterface)
        {
            if (typeof(IPresentable2).IsAssignableFrom(viewInterface))
            {
                return _secondUIThread;
            }

            return typeof(IPresentable).IsAssignableFrom(viewInterface) ? _mainUIThread : null;
        }

        /// <summary>
        /// A hidden control whose window belongs to the owning thread, so that its Invoke runs a
        /// call in that thread's message loop. It is made on that thread, when the first of its
        /// views is built there. (Mono's WindowsFormsSynchronizationContext sends every call to
        /// one thread, whichever touched it first, so it cannot tell the two UI threads apart.)
        /// </summary>
        private Control MarshallerOf(Thread owner)
        {
            if (Thread.CurrentThread == owner && !_marshallers.ContainsKey(owner))
            {
                var marshaller = new Control();
                var handle = marshaller.Handle;
                _marshallers.TryAdd(owner, marshaller);
            }

            Control known;
            return _marshallers.TryGetValue(owner, out known) ? known : null;
        }

        private object Wrap(Type viewInterface, object view)
        {
            var owner = OwnerOf(viewInterface);
            if (owner == null || view == null || !viewInterface.IsInterface)
            {
                return view;
            }

            MarshallerOf(owner);
            return new UIThreadProxy(viewInterface, view, owner, () => MarshallerOf(owner)).GetTransparentProxy();
        }

        private class ViewWrappingStrategy : BuilderStrategy
        {
            private readonly UnityInterfaceInterceptionRegisterer _registerer;

            public ViewWrappingStrategy(UnityInterfaceInterceptionRegisterer registerer)
            {
                _registerer = registerer;
            }

            public override void PostBuildUp(ref BuilderContext context)
            {
                if (context.RegistrationType != null && context.Existing != null && !RemotingServices.IsTransparentProxy(context.Existing))
                {
                    context.Existing = _registerer.Wrap(context.RegistrationType, context.Existing);
                }
            }
        }
    }
}
