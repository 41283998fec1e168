// Stand-in for Unity's events (UnityEngine.Events): UnityAction delegates and UnityEvent that really call their
// listeners: first the persistent ones (wired in a scene or prefab: a target object and a method name, copied by
// Instantiate), then the ones added at run time.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
        public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;

        internal void Invoke(object[] dynamicArgs)
        {
            if (callState == UnityEventCallState.Off || !target) return;
            var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            int want = hasArgument ? 1 : dynamicArgs.Length;
            foreach (var m in methods)
            {
                // Methods match by name and parameter count alone, whatever the parameter types;
                // Unity also matches a persistent call's argument types.
                if (m.Name != methodName || m.GetParameters().Length != want) continue;
                m.Invoke(m.IsStatic ? null : target, hasArgument ? new[] { argument } : dynamicArgs);
                return;
            }
            foreach (var p in target.GetType().GetProperties())
                if (p.Name == methodName && p.CanWrite) { p.SetValue(target, hasArgument ? argument : dynamicArgs[0]); return; }
            Debug.LogError($"UnityEvent: no method {methodName} on {target}");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> m_Calls = new List<Delegate>();

        public void RemoveAllListeners() => Calls.Clear();
        List<Delegate> Calls => m_Calls ??= new List<Delegate>();

        /// <summary>Host side: wires a persistent listener, as the inspector does.</summary>
        public void AddPersistentListener(Object target, string methodName) => m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        public void AddPersistentListener(Object target, string methodName, object argument) => m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });

        protected void AddCall(Delegate d) { if (d != null) Calls.Add(d); }
        /// <summary>
        /// Only the first matching entry is removed, so a listener added twice still runs once;
        /// Unity's RemoveListener drops every entry for that target and method.
        /// </summary>
        protected void RemoveCall(Delegate d) { int i = Calls.IndexOf(d); if (i >= 0) Calls.RemoveAt(i); }
        protected void InvokeAll(object[] args, Action<Delegate> runtime)
        {
            foreach (var pc in m_PersistentCalls.ToArray()) pc.Invoke(args);
            foreach (var d in Calls.ToArray()) runtime(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() => InvokeAll(Array.Empty<object>(), d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(new object[] { arg0, arg1, arg2 }, d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
    }
}
