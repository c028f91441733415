// Stand-in for Unity's events (UnityEngine.Events): runtime listeners, and persistent calls (a
// target and a method name, as a scene wires a button) that a copy keeps.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// RemoveListener removes only the first matching entry, while Unity removes every listener
    /// registered for that target and method.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<(Object target, string method)> persistent = new List<(Object, string)>();

        public int GetPersistentEventCount() => persistent.Count;
        public string GetPersistentMethodName(int index) => persistent[index].method;
        public Object GetPersistentTarget(int index) => persistent[index].target;

        // A persistent call, as a scene wires it: the target's method by name.
        public void AddPersistentListener(Object target, string method) => persistent.Add((target, method));

        internal UnityEventBase CopyPersistent(Func<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var (target, method) in persistent) copy.persistent.Add((map(target), method));
            return copy;
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (var (target, method) in persistent.ToArray())
            {
                if (target == null) continue;
                // The method is looked up by name alone, while Unity also matches it against the
                // argument types that the persistent call stores.
                var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null) continue;
                // A persistent call's own argument is the parameter's default here.
                var parameters = m.GetParameters();
                var values = args != null && parameters.Length == args.Length ? args
                    : Array.ConvertAll(parameters, p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
                try { m.Invoke(target, values); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var l in listeners.ToArray()) l();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg)
        {
            InvokePersistent(new object[] { arg });
            foreach (var l in listeners.ToArray()) l(arg);
        }
    }
}
