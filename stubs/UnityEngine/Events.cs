// Stand-in for Unity's events: persistent calls that survive Instantiate.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Events here keep only persistent calls (target, method name, optional fixed argument).
    /// Invoke finds each method by name and parameter count among the target's public instance
    /// methods, and CloneWith copies the calls through a remap.
    /// </summary>
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        private List<(Object target, string method, object argument)> persistent = new List<(Object, string, object)>();

        public void AddPersistentListener(Object target, string method, object argument = null)
        {
            persistent.Add((target, method, argument));
        }

        internal UnityEventBase CloneWith(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var call in persistent)
            {
                copy.persistent.Add(((Object)remap(call.target), call.method, remap(call.argument)));
            }
            return copy;
        }

        protected void InvokePersistent(object dynamicArgument, bool hasDynamic)
        {
            foreach (var (target, method, argument) in persistent.ToArray())
            {
                if (!target)
                {
                    continue;
                }
                int count = argument != null || hasDynamic ? 1 : 0;
                MethodInfo m = Find(target.GetType(), method, count) ?? Find(target.GetType(), method, 0);
                if (m == null)
                {
                    Debug.LogError("Missing method " + method + " on " + target);
                    continue;
                }
                try
                {
                    m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { argument ?? dynamicArgument });
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private static MethodInfo Find(Type type, string name, int count)
        {
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (m.Name == name && m.GetParameters().Length == count)
                {
                    return m;
                }
            }
            return null;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            InvokePersistent(null, false);
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0, true);
        }
    }
}
