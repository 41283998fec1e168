// Stand-in for the Input System's actions (UnityEngine.InputSystem): assets, maps, actions and bindings that raise
// started/performed/canceled when the host (StandIn.InputDevices) presses, releases or moves them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public struct InputBinding
    {
        [Flags] public enum DisplayStringOptions { DontUseShortDisplayNames = 1, DontOmitDevice = 2, DontIncludeInteractions = 4, IgnoreBindingOverrides = 8 }

        public string name, path, overridePath, groups, interactions, action;
        public Guid id;
        public InputBinding(string path, string action = null, string groups = null)
        { name = null; this.path = path; overridePath = null; this.groups = groups; interactions = null; this.action = action; id = Guid.NewGuid(); }
        public string effectivePath => overridePath ?? path;
        public override string ToString() => $"{action}:{effectivePath}";
    }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            readonly object _value;
            internal CallbackContext(InputAction action, InputActionPhase phase, object value, InputControl control)
            { this.action = action; this.phase = phase; _value = value; this.control = control; }
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public InputControl control { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value, action);
            public override string ToString() => $"{{ action={action} phase={phase} }}";
        }

        internal readonly List<InputBinding> _bindings = new List<InputBinding>();
        object _value;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (!string.IsNullOrEmpty(binding)) AddBinding(binding);
        }

        public string name { get; }
        public Guid id { get; } = Guid.NewGuid();
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(_bindings.ToArray());
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool inProgress => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
        public InputControl activeControl { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value, this);

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            // No initial state check is made here, so a Value action whose control is already
            // actuated waits for the next Drive. Unity checks the bound controls' state on enable
            // and performs the action.
            phase = InputActionPhase.Waiting;
            StandIn.InputDevices._enabled.Add(this);
        }

        /// <summary>Disabling an action in progress cancels it, as Unity does.</summary>
        public void Disable()
        {
            if (!enabled) return;
            if (inProgress) Cancel();
            enabled = false;
            phase = InputActionPhase.Disabled;
            StandIn.InputDevices._enabled.Remove(this);
        }

        internal void Forget() { enabled = false; phase = InputActionPhase.Disabled; _value = null; activeControl = null; }

        /// <summary>Host side: adds a binding (e.g. "&lt;Gamepad&gt;/buttonSouth"); id left default gets a new one.</summary>
        public InputBinding AddBinding(string path, string groups = null, Guid id = default)
        {
            // The stub returns a copy of the stored struct, so changing the result leaves the
            // action's binding as it was. Unity's AddBinding returns a syntax object for changing
            // the added binding instead.
            var b = new InputBinding(path, ToString(), groups);
            if (id != Guid.Empty) b.id = id;
            _bindings.Add(b);
            return b;
        }

        internal void SetOverride(int index, string path)
        {
            var b = _bindings[index];
            b.overridePath = path;
            _bindings[index] = b;
        }

        /// <summary>Takes a new value from a control: raises the phase changes that Unity's default interaction raises.</summary>
        internal void Drive(object value, InputControl control)
        {
            if (!enabled) return;
            float mag = value is Vector2 v ? v.magnitude : value is float f ? Math.Abs(f) : 0f;
            if (type == InputActionType.PassThrough)
            {
                _value = value; activeControl = control;
                Raise(InputActionPhase.Performed);
                return;
            }
            bool actuated = type == InputActionType.Button ? mag >= 0.5f : mag > 0f;
            if (!actuated) { if (inProgress) Cancel(); else _value = null; return; }
            bool wasInProgress = inProgress;
            _value = value; activeControl = control;
            if (!wasInProgress) Raise(InputActionPhase.Started);
            if (!wasInProgress || type == InputActionType.Value) Raise(InputActionPhase.Performed);
        }

        void Cancel()
        {
            var control = activeControl;
            _value = null;
            Raise(InputActionPhase.Canceled, control);
            activeControl = null;
            if (enabled) phase = InputActionPhase.Waiting;
        }

        void Raise(InputActionPhase p, InputControl control = null)
        {
            phase = p;
            var ctx = new CallbackContext(this, p, _value, control ?? activeControl);
            var handler = p == InputActionPhase.Started ? started : p == InputActionPhase.Performed ? performed : canceled;
            if (handler == null) return;
            foreach (Action<CallbackContext> h in handler.GetInvocationList())
            {
                try { h(ctx); }
                catch (Exception e) { Debug.LogException(e); } // Unity logs exceptions thrown by action callbacks and goes on
            }
        }

        internal static TValue Convert<TValue>(object value, InputAction action) where TValue : struct
        {
            if (value == null) return default;
            if (value is TValue t) return t;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{action}' (value is a {value.GetType().Name})");
        }

        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;
    }

    public sealed class InputActionMap : IEnumerable<InputAction>
    {
        internal readonly List<InputAction> _actions = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; }
        public Guid id { get; } = Guid.NewGuid();
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(_actions.ToArray());
        public bool enabled => _actions.Any(a => a.enabled);
        public void Enable() { foreach (var a in _actions) a.Enable(); }
        public void Disable() { foreach (var a in _actions) a.Disable(); }
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var a = _actions.FirstOrDefault(x => InputActionAsset.NameOrIdIs(actionNameOrId, x.name, x.id));
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
            return a;
        }

        /// <summary>Host side: adds an action with an optional first binding.</summary>
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var a = new InputAction(name, type) { actionMap = this };
            if (!string.IsNullOrEmpty(binding)) a.AddBinding(binding);
            _actions.Add(a);
            return a;
        }

        public IEnumerator<InputAction> GetEnumerator() => _actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => name;
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        [NonSerialized] internal readonly List<InputActionMap> _maps = new List<InputActionMap>();
        public bool enabled => _maps.Any(m => m.enabled);
        public void Enable() { foreach (var m in _maps) m.Enable(); }
        public void Disable() { foreach (var m in _maps) m.Disable(); }

        /// <summary>Host side: adds an action map to build the asset in code.</summary>
        public InputActionMap AddActionMap(string name)
        {
            var m = new InputActionMap(name) { asset = this };
            _maps.Add(m);
            return m;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var m = _maps.FirstOrDefault(x => NameOrIdIs(nameOrId, x.name, x.id));
            if (m == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
            return m;
        }

        /// <summary>By action name, "Map/Action" or id (with or without braces); names are case-insensitive.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            if (!string.IsNullOrEmpty(actionNameOrId))
            {
                int slash = actionNameOrId.IndexOf('/');
                found = slash > 0
                    ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                    : _maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            }
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
            return found;
        }

        internal static bool NameOrIdIs(string key, string name, Guid id) =>
            !string.IsNullOrEmpty(key) && (string.Equals(key, name, StringComparison.OrdinalIgnoreCase) || Guid.TryParse(key, out var g) && g == id);

        public IEnumerator<InputAction> GetEnumerator() => _maps.SelectMany(m => m._actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] InputAction _action;
        public InputAction action => _action;
        /// <summary>
        /// Any action is accepted here, including one in no map or asset, and the action itself is
        /// kept. Unity's Set throws InvalidOperationException unless the action belongs to an
        /// InputActionAsset.
        /// </summary>
        public void Set(InputAction action) { _action = action; name = action?.ToString(); }
        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.Set(action);
            return r;
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] _items;
        public ReadOnlyArray(TValue[] items) { _items = items ?? Array.Empty<TValue>(); }
        public int Count => _items?.Length ?? 0;
        public TValue this[int index] => _items[index];
        public int IndexOf(Predicate<TValue> predicate) => _items == null ? -1 : Array.FindIndex(_items, predicate);
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(_items ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
