// Part of the stand-in IDE: presents one of its plain service classes under the IDE's interop interfaces.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Microsoft.VisualStudio;

namespace VisualStudioStandIn
{
    /// <summary>
    /// Casts to any interface and calls the target's public member of the same name (get_X for a property X),
    /// handing out and ref values back. A member the target doesn't have answers E_NOTIMPL.
    /// </summary>
    public sealed class ServiceProxy : RealProxy, IRemotingTypeInfo
    {
        #region Class Member Declarations
        private readonly object _target;
        #endregion

        private ServiceProxy(object target) : base(typeof(IDisposable))
        {
            _target = target;
        }

        /// <summary>
        /// Gets the transparent proxy of the given plain object.
        /// </summary>
        public static object Wrap(object target)
        {
            return new ServiceProxy(target).GetTransparentProxy();
        }

        /// <summary>
        /// Gets or sets the type name that remoting reports.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Any interface can be asked for.
        /// </summary>
        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface;
        }

        /// <summary>
        /// Calls the target's member of the interface member's name.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            MethodInfo target = _target.GetType().GetMethods().FirstOrDefault(m => m.Name == method.Name && m.GetParameters().Length == args.Length);
            if(target == null)
            {
                if(method.ReturnType != typeof(int))
                {
                    return new ReturnMessage(new NotImplementedException(method.Name), call);
                }
                return new ReturnMessage(VSConstants.E_NOTIMPL, args, args.Length, call.LogicalCallContext, call);
            }
            try
            {
                object result = target.Invoke(_target, args);
                if(result != null && method.ReturnType.IsInterface && !method.ReturnType.IsInstanceOfType(result))
                {
                    result = Wrap(result);
                }
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch(TargetInvocationException ex)
            {
                return new ReturnMessage(ex.InnerException, call);
            }
        }
    }
}
