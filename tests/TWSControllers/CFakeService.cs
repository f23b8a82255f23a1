/*
 * Fakes a service contract with a remoting proxy. Client hands out a transparent proxy, and every
 * call made through it reaches Invoke, which records the operation name and arguments and answers
 * with Reply. Into swaps that proxy into the contract-typed field of a web-service wrapper. Tests
 * then read the recorded calls back through Args and Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace TWS.Tests.TWSControllers
{
    /// <summary>
    /// Stands in for the TWS server behind one web-service contract: records each operation called
    /// on the contract with its arguments and answers what Reply gives (default: 0 / null).
    /// </summary>
    public class CFakeService<TContract> : RealProxy
    {
        /// <summary>
        /// Calls can arrive from other threads, so every read and write in this class locks the
        /// list itself.
        /// </summary>
        public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

        /// <summary>
        /// If Reply throws, the proxied call throws that same exception to its caller.
        /// </summary>
        public Func<string, object[], object> Reply = (name, args) => null;

        public CFakeService() : base(typeof(TContract))
        {
        }

        public TContract Client
        {
            get { return (TContract)GetTransparentProxy(); }
        }

        public object[] Args(string operation)
        {
            lock (Calls)
            {
                // Returns the arguments of the last call to the operation, or null if it was never
                // called.
                return Calls.Where(c => c.Key == operation).Select(c => c.Value).LastOrDefault();
            }
        }

        public int Count(string operation)
        {
            lock (Calls)
            {
                return Calls.Count(c => c.Key == operation);
            }
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            lock (Calls)
            {
                Calls.Add(new KeyValuePair<string, object[]>(call.MethodName, call.Args));
            }
            Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
            object result;
            try
            {
                result = Reply(call.MethodName, call.Args);
            }
            catch (Exception ex)
            {
                // The exception travels back in the return message, so the contract call throws
                // it.
                return new ReturnMessage(ex, call);
            }
            // A null answer for a value-type result becomes that type's default, for example 0 for
            // int, so the caller can unbox it; void methods keep null.
            if (result == null && returnType.IsValueType && returnType != typeof(void))
            {
                result = Activator.CreateInstance(returnType);
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        /// <summary>
        /// Puts this fake in place of the channel of a CWebSvc&lt;TContract&gt; (its field of the
        /// contract's type).
        /// </summary>
        public CFakeService<TContract> Into(object webSvc)
        {
            // Walks up the base types with DeclaredOnly, because GetFields on a derived type does
            // not return a private field declared in a base class.
            for (Type type = webSvc.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(f => f.FieldType == typeof(TContract));
                if (field != null)
                {
                    field.SetValue(webSvc, Client);
                    return this;
                }
            }
            throw new InvalidOperationException("no client field of " + typeof(TContract).Name);
        }
    }
}
