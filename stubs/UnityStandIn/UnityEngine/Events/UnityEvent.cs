// Stand-in for UnityEngine.Events: UnityEvent and UnityAction. The persistent listeners that a scene holds
// (a target, a public method, its fixed argument or the event's own) are called in order, then the listeners
// added at run time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();
        private readonly List<Persistent> _persistent = new List<Persistent>();

        // A scene's listener: the method is called with its fixed argument, or with the event's own (dynamic).
        private sealed class Persistent
        {
            public Object target; public string method; public object argument; public bool dynamic;
            public UnityEventCallState state = UnityEventCallState.RuntimeOnly;
        }

        protected void Add(Delegate d) { if (d != null) _listeners.Add(d); }
        protected void Remove(Delegate d) { int i = _listeners.LastIndexOf(d); if (i >= 0) _listeners.RemoveAt(i); }
        // Listeners added or removed while it runs take effect from the next call.
        protected IEnumerable<Delegate> Listeners => _listeners.ToArray();
        public void RemoveAllListeners() => _listeners.Clear();
        public int GetPersistentEventCount() => _persistent.Count;
        public string GetPersistentMethodName(int index) => _persistent[index].method;
        public Object GetPersistentTarget(int index) => _persistent[index].target;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => _persistent[index].state = state;

        /// <summary>Not Unity's (the scene file holds them): a persistent listener, as the Player's wiring gives it.</summary>
        internal void AddPersistent(Object target, string method, object argument, bool dynamic) =>
            _persistent.Add(new Persistent { target = target, method = method, argument = argument, dynamic = dynamic });
        // Instantiate copies the scene's listeners, their targets inside the copy pointed at the copy.
        internal void CopyPersistentTo(UnityEventBase copy, Func<Object, Object> map)
        {
            foreach (var p in _persistent) copy._persistent.Add(new Persistent { target = map(p.target), method = p.method, argument = p.argument, dynamic = p.dynamic, state = p.state });
        }

        // The scene's listeners, in order: a destroyed target or one switched off is skipped, as in Unity.
        protected void InvokePersistent(Type[] types, params object[] args)
        {
            foreach (var p in _persistent.ToArray())
            {
                if (p.state == UnityEventCallState.Off || !Object.Alive(p.target)) continue;
                var method = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == p.method && Fits(m.GetParameters(), p, types))
                    ?? throw new MissingMethodException(p.target.GetType().Name, p.method);
                try { method.Invoke(p.target, p.dynamic ? args : method.GetParameters().Length == 0 ? new object[0] : new[] { p.argument }); }
                catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            }
        }

        private static bool Fits(ParameterInfo[] parameters, Persistent p, Type[] types)
        {
            if (p.dynamic) return parameters.Length == types.Length && parameters.Select((x, i) => x.ParameterType.IsAssignableFrom(types[i])).All(ok => ok);
            if (p.argument == null) return parameters.Length == 0 || parameters.Length == 1 && !parameters[0].ParameterType.IsValueType;
            return parameters.Length == 1 && parameters[0].ParameterType.IsInstanceOfType(p.argument);
        }
        /// <summary>The run-time listeners: not Unity's, for the Player's view of a control.</summary>
        internal int ListenerCount => _listeners.Count;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { InvokePersistent(Type.EmptyTypes); foreach (UnityAction l in Listeners) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { InvokePersistent(new[] { typeof(T0) }, arg0); foreach (UnityAction<T0> l in Listeners) l(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(new[] { typeof(T0), typeof(T1) }, arg0, arg1); foreach (UnityAction<T0, T1> l in Listeners) l(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokePersistent(new[] { typeof(T0), typeof(T1), typeof(T2) }, arg0, arg1, arg2); foreach (UnityAction<T0, T1, T2> l in Listeners) l(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { InvokePersistent(new[] { typeof(T0), typeof(T1), typeof(T2), typeof(T3) }, arg0, arg1, arg2, arg3); foreach (UnityAction<T0, T1, T2, T3> l in Listeners) l(arg0, arg1, arg2, arg3); }
    }
}
