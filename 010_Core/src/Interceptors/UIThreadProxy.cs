using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows.Forms;

namespace Core.Interceptors
{
    /// <summary>
    /// Stands in front of a view: a call from another thread is sent to the owning UI thread and
    /// waited for; a call on that thread, or before that thread has a message loop to send to, runs
    /// directly. An exception thrown by the view reaches the caller unwrapped.
    /// </summary>
    internal class UIThreadProxy : RealProxy
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly object _target;
        private readonly Thread _owner;
        private readonly Func<Control> _ownerMarshaller;

        public UIThreadProxy(Type viewInterface, object target, Thread owner, Func<Control> ownerMarshaller)
            : base(viewInterface)
        {
            _target = target;
            _owner = owner;
            _ownerMarshaller = ownerMarshaller;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object result = null;
            Exception error = null;
            MethodInvoker run = () =>
            {
                try
                {
                    result = method.Invoke(_target, call.Args);
                }
                catch (TargetInvocationException e)
                {
                    error = e.InnerException;
                }
            };

            var marshaller = _ownerMarshaller();
            if (Thread.CurrentThread == _owner || marshaller == null || marshaller.IsDisposed || !_owner.IsAlive)
            {
                run();
            }
            else
            {
                Logger.Trace("Sending {0}.{1} to thread {2}", method.DeclaringType.Name, method.Name, _owner.Name);
                marshaller.Invoke(run);
            }

            return error != null ? new ReturnMessage(error, call) : new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
