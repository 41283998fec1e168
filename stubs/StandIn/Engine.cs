// Stand-in host API: the engine loop that plays Unity's part. It keeps the live objects, calls the lifecycle messages
// by name (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit), runs
// coroutines and Invoke, destroys at the end of the frame, and advances Time. The host steps it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        static readonly List<Object> _live = new List<Object>();
        static readonly List<Component> _components = new List<Component>();
        static readonly List<CoroutineRunner> _coroutines = new List<CoroutineRunner>();
        static readonly List<(Object obj, float at)> _pendingDestroy = new List<(Object, float)>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int _suspended;
        static readonly List<Component> _awaitingAwake = new List<Component>();

        /// <summary>While above zero, new GameObjects are assets (prefabs): never live, never sent messages.</summary>
        public static int CreatingAssets;
        public static float FrameDuration = 1f / 60f;
        public static int Frame { get; private set; }
        public static bool Quitting { get; private set; }

        /// <summary>Scope in which the host builds prefab assets.</summary>
        public static IDisposable BuildingAssets() { CreatingAssets++; return new Scope(() => CreatingAssets--); }

        /// <summary>Scope in which live objects are built like a scene being loaded: Awake/OnEnable run when it ends, once every field is set.</summary>
        public static IDisposable BuildingScene()
        {
            _suspended++;
            return new Scope(() =>
            {
                if (--_suspended > 0) return;
                var list = _awaitingAwake.ToArray();
                _awaitingAwake.Clear();
                foreach (var c in list)
                    if (c._alive && c.gameObject.activeInHierarchy) Awaken(c);
            });
        }

        sealed class Scope : IDisposable
        {
            Action _onDispose;
            public Scope(Action a) { _onDispose = a; }
            public void Dispose() { _onDispose?.Invoke(); _onDispose = null; }
        }

        internal static void Register(Object o)
        {
            _live.Add(o);
            if (o is Component c) _components.Add(c);
        }

        public static IEnumerable<Object> LiveObjects() => _live.Where(o => !o._destroyed).ToArray();

        // ---------------- messages ----------------
        public static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsAbstract && !x.ContainsGenericParameters);
                if (m != null) break;
            }
            _methods[key] = m;
            return m;
        }

        static object Call(Component c, string name, object arg = null, bool hasArg = false)
        {
            var m = FindMessage(c.GetType(), name, hasArg ? 1 : 0);
            if (m == null && hasArg) m = FindMessage(c.GetType(), name, 0);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters().Length;
                var result = m.Invoke(c, ps == 1 ? new[] { arg } : null);
                if (result is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
                return result;
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, c); }
            catch (ArgumentException ex) { Debug.LogException(ex, c); }
            return null;
        }

        /// <summary>Sends a message to every component of the object that has a method of that name.</summary>
        public static void Send(GameObject go, string methodName, object arg, bool includeDisabled)
        {
            if (go == null || !go.IsLive) return;
            foreach (var c in go._components.ToArray())
            {
                if (!c._alive) continue;
                if (!includeDisabled && c is Behaviour b && !b.enabled) continue;
                Call(c, methodName, arg, arg != null);
            }
        }

        // ---------------- lifecycle ----------------
        internal static void Awaken(Component c)
        {
            if (_suspended > 0) { _awaitingAwake.Add(c); return; }
            if (!c._alive || !c.gameObject.IsLive) return;
            if (!c._awoken)
            {
                c._awoken = true;
                Call(c, "Awake");
            }
            if (c._alive && c.gameObject.activeInHierarchy && (c is not Behaviour b || b.enabled)) Enable(c);
        }

        internal static void Enable(Component c)
        {
            if (c._enabledCalled) return;
            c._enabledCalled = true;
            Call(c, "OnEnable");
        }

        internal static void Disable(Component c)
        {
            if (!c._enabledCalled) return;
            c._enabledCalled = false;
            Call(c, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            var objects = go.SelfAndDescendants(true).ToList();
            if (active)
            {
                foreach (var g in objects)
                    if (g.activeInHierarchy)
                        foreach (var c in g._components.ToArray())
                            if (c._alive) Awaken(c);
            }
            else
            {
                foreach (var g in objects)
                    foreach (var c in g._components.ToArray())
                    {
                        if (!c._alive) continue;
                        Disable(c);
                        if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                    }
            }
        }

        /// <summary>Awake and OnEnable of an asset made at run time (ScriptableObject.CreateInstance).</summary>
        internal static void AwakenAsset(Object o) => Call2(o, "Awake", "OnEnable");

        internal static void ScheduleDestroy(Object o, float t) => _pendingDestroy.Add((o, Time.time + t));

        internal static void DestroyNow(Object o)
        {
            if (o._destroyed) return;
            switch (o)
            {
                case GameObject go:
                    // Unity disables, then destroys, a whole hierarchy before any of its components is gone.
                    var all = go.SelfAndDescendants(true).SelectMany(g => g._components).Where(c => !c._destroyed).ToArray();
                    if (go.IsLive)
                    {
                        foreach (var c in all) { Disable(c); if (c is MonoBehaviour mb) StopAllCoroutines(mb); CancelInvoke(c as MonoBehaviour, null); }
                        foreach (var c in all) if (c._awoken) Call(c, "OnDestroy");
                    }
                    foreach (var g in go.SelfAndDescendants(true).ToArray()) g._destroyed = true;
                    foreach (var c in all) c._destroyed = true;
                    go.transform._parent?._children.Remove(go.transform);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component; destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject._components.Remove(c);
                    break;
                default:
                    if (o is ScriptableObject) Call2(o, "OnDisable", "OnDestroy");
                    o._destroyed = true;
                    break;
            }
        }

        static void Call2(Object o, params string[] names)
        {
            foreach (var n in names)
            {
                var m = FindMessage(o.GetType(), n, 0);
                try { m?.Invoke(o, null); } catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c.gameObject.IsLive)
            {
                Disable(c);
                if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                if (c._awoken) Call(c, "OnDestroy");
                CancelInvoke(c as MonoBehaviour, null);
            }
            c._destroyed = true;
        }

        // ---------------- coroutines ----------------
        internal sealed class CoroutineRunner
        {
            public MonoBehaviour Owner;
            public Coroutine Handle;
            public IEnumerator Root;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public object Waiting;
            public float WaitUntilTime;
            public int ResumeFrame;
            public bool Done;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var r = new CoroutineRunner { Owner = owner, Root = routine, Handle = new Coroutine() };
            r.Handle._runner = r;
            r.Stack.Push(routine);
            _coroutines.Add(r);
            Advance(r);
            return r.Handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine c) { if (c?._runner != null) Finish(c._runner); }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator e)
        {
            foreach (var r in _coroutines.ToArray()) if (r.Owner == owner && r.Root == e) Finish(r);
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var r in _coroutines.ToArray()) if (ReferenceEquals(r.Owner, owner)) Finish(r);
        }
        static void Finish(CoroutineRunner r) { r.Done = true; r.Handle._done = true; _coroutines.Remove(r); }

        static bool Ready(CoroutineRunner r, string phase)
        {
            switch (r.Waiting)
            {
                case null: return phase == "update" && Frame >= r.ResumeFrame;
                case WaitForSeconds _: return phase == "update" && Time.time >= r.WaitUntilTime;
                case WaitForEndOfFrame _: return phase == "end";
                case WaitForFixedUpdate _: return phase == "fixed";
                case Coroutine c: return phase == "update" && c._done;
                case AsyncOperation op: return phase == "update" && op.isDone;
                default: return phase == "update" && Frame >= r.ResumeFrame;
            }
        }

        static void Advance(CoroutineRunner r)
        {
            while (!r.Done)
            {
                var top = r.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, r.Owner); Finish(r); return; }
                if (r.Done) return;
                if (!moved)
                {
                    r.Stack.Pop();
                    if (r.Stack.Count == 0) { Finish(r); return; }
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator nested && cur is not CustomYieldInstructionMarker) { r.Stack.Push(nested); continue; }
                r.Waiting = cur;
                r.ResumeFrame = Frame + 1;
                if (cur is WaitForSeconds w) r.WaitUntilTime = Time.time + w.Seconds;
                if (cur is Coroutine c && c._done) { r.Waiting = null; continue; }
                return;
            }
        }

        static void RunCoroutines(string phase)
        {
            foreach (var r in _coroutines.ToArray())
            {
                if (r.Done) continue;
                if (!r.Owner || !r.Owner.gameObject.activeInHierarchy) { Finish(r); continue; }
                if (Ready(r, phase)) { r.Waiting = null; Advance(r); }
            }
        }

        // ---------------- Invoke ----------------
        sealed class InvokeEntry { public MonoBehaviour Owner; public string Method; public float At; public float Repeat; }
        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat) =>
            _invokes.Add(new InvokeEntry { Owner = owner, Method = method, At = Time.time + delay, Repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            _invokes.RemoveAll(i => ReferenceEquals(i.Owner, owner) && (method == null || i.Method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => _invokes.Any(i => ReferenceEquals(i.Owner, owner) && i.Method == method);

        static void RunInvokes()
        {
            foreach (var i in _invokes.ToArray())
            {
                if (!i.Owner) { _invokes.Remove(i); continue; }
                if (Time.time < i.At || !i.Owner.isActiveAndEnabled) continue;
                if (i.Repeat > 0) i.At += i.Repeat; else _invokes.Remove(i);
                Call(i.Owner, i.Method);
            }
        }

        static readonly List<(AsyncOperation op, Action<AsyncOperation> cb)> _whenDone = new List<(AsyncOperation, Action<AsyncOperation>)>();
        internal static void WhenDone(AsyncOperation op, Action<AsyncOperation> cb) => _whenDone.Add((op, cb));
        /// <summary>Keeps asking an operation whether it is done, once a frame, so that it completes even when nobody waits on it.</summary>
        internal static void Poll(AsyncOperation op) => _whenDone.Add((op, _ => { }));
        public static void DestroyNowPublic(Object o) => DestroyNow(o);
        static void RunWhenDone()
        {
            foreach (var w in _whenDone.ToArray())
                if (w.op.isDone) { _whenDone.Remove(w); w.cb(w.op); }
        }

        // ---------------- the frame ----------------
        static IEnumerable<Component> ActiveComponents() =>
            _components.ToArray().Where(c => c._alive && c._enabledCalled && c.gameObject.activeInHierarchy);

        /// <summary>Runs one frame of the given real duration (defaults to FrameDuration).</summary>
        public static void Step(float? duration = null)
        {
            float dt = duration ?? FrameDuration;
            Frame++;
            Time.Advance(dt);

            // Start comes before a behaviour's first FixedUpdate, as in Unity
            foreach (var c in ActiveComponents())
                if (!c._started && c is MonoBehaviour) { c._started = true; Call(c, "Start"); }

            // fixed steps on scaled time
            Time._fixedAccumulator += dt * Time.timeScale;
            while (Time._fixedAccumulator >= Time.fixedDeltaTime)
            {
                Time._fixedAccumulator -= Time.fixedDeltaTime;
                Time._inFixed = true;
                Time._fixedTime += Time.fixedDeltaTime;
                foreach (var c in ActiveComponents()) Call(c, "FixedUpdate");
                Loop.RaiseFixedStep();
                Time._inFixed = false;
                RunCoroutines("fixed");
            }

            foreach (var c in ActiveComponents())
                if (!c._started && c is MonoBehaviour) { c._started = true; Call(c, "Start"); }
            foreach (var c in ActiveComponents())
                if (c._started) Call(c, "Update");
            Loop.RaiseUpdate();
            RunInvokes();
            RunWhenDone();
            RunCoroutines("update");
            foreach (var c in ActiveComponents())
                if (c._started) Call(c, "LateUpdate");
            Loop.RaiseLateUpdate();
            ImGui.BeginPass();
            // OnGUI is called once a frame here. Unity calls it several times a frame, once for
            // each GUI event such as layout and repaint.
            foreach (var c in ActiveComponents())
                if (c._started) Call(c, "OnGUI");
            RunCoroutines("end");

            foreach (var (obj, at) in _pendingDestroy.ToArray())
                if (Time.time >= at) { _pendingDestroy.Remove((obj, at)); DestroyNow(obj); }
            _live.RemoveAll(o => o._destroyed);
            _components.RemoveAll(c => c._destroyed);
        }

        /// <summary>Runs frames for the given seconds of real time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameDuration));
            for (int i = 0; i < frames && !Quitting; i++) Step();
        }

        /// <summary>Ends the application: OnApplicationQuit on every live component, then the Quit hook.</summary>
        public static void Quit()
        {
            if (Quitting) return;
            Quitting = true;
            foreach (var c in _components.ToArray())
                if (c._alive && c._awoken) Call(c, "OnApplicationQuit");
            Loop.RaiseQuit();
            // Quitting ends with OnDisable here. In Unity the scene's objects are then destroyed
            // as the player shuts down, so OnDestroy also runs after OnDisable.
            foreach (var c in _components.ToArray())
                if (c._alive && c._awoken && c.gameObject.activeInHierarchy) { Disable(c); }
        }

        /// <summary>Forgets every object and resets time: a fresh engine for the next test or start.</summary>
        public static void Reset()
        {
            foreach (var o in _live.ToArray()) o._destroyed = true;
            _live.Clear(); _components.Clear(); _coroutines.Clear(); _pendingDestroy.Clear(); _invokes.Clear(); _awaitingAwake.Clear(); _whenDone.Clear();
            _suspended = 0; CreatingAssets = 0; Frame = 0; Quitting = false;
            Time.Reset();
            UnityEngine.SceneManagement.SceneManager.Reset();
            Application.Reset();
            PlayerPrefs.Forget();
            ResetHooks?.Invoke();
        }

        /// <summary>Library stand-ins that keep static state subscribe here to be cleared by Reset.</summary>
        public static event Action ResetHooks;
    }

    /// <summary>Yield instructions that the engine waits on through their own IEnumerator (CustomYieldInstruction) are ordinary nested enumerators; this marks nothing yet.</summary>
    internal interface CustomYieldInstructionMarker { }
}
