// Stand-in host API for the Input System and the legacy Input/Cursor: the host's devices. It presses, releases and moves
// enabled actions (by name or "Map/Action") or controls (by path), switches the device in use and loses it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Switch;
using UnityEngine.InputSystem.XInput;

namespace StandIn
{
    public enum DeviceKind { KeyboardMouse, Gamepad, Xbox, PlayStation, Switch }

    public static class InputDevices
    {
        internal static readonly List<PlayerInput> _players = new List<PlayerInput>();
        internal static readonly List<InputAction> _enabled = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> _rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();
        static readonly Dictionary<DeviceKind, InputDevice> _kinds = new Dictionary<DeviceKind, InputDevice>();
        static List<InputDevice> _devices;
        static Mouse _mouse;
        static readonly bool[] _mouseButtons = new bool[5];

        static InputDevices() { Init(); Engine.ResetHooks += Reset; }

        /// <summary>Back to a keyboard and mouse in "Keyboard&amp;Mouse", nothing enabled, held or rebinding (runs with Engine.Reset).</summary>
        public static void Reset()
        {
            foreach (var a in _enabled.ToArray()) a.Forget();
            _enabled.Clear(); _rebinds.Clear(); _players.Clear();
            Init();
        }

        static void Init()
        {
            _kinds.Clear();
            Array.Clear(_mouseButtons);
            MousePosition = Vector3.zero;
            Kind = DeviceKind.KeyboardMouse;
            ControlScheme = "Keyboard&Mouse";
            _mouse = new Mouse();
            _devices = new List<InputDevice> { Device(DeviceKind.KeyboardMouse), _mouse };
            CursorTexture = null; CursorHotspot = Vector2.zero; CursorMode = CursorMode.Auto;
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
        }

        public static DeviceKind Kind { get; private set; }
        /// <summary>The PlayerInputs' current control scheme.</summary>
        public static string ControlScheme { get; private set; }
        /// <summary>The devices paired to the player (empty after LoseDevice).</summary>
        public static IReadOnlyList<InputDevice> Devices => _devices;
        public static bool Rebinding => _rebinds.Count > 0;

        // Legacy Input and Cursor state.
        public static Vector3 MousePosition { get; set; }
        public static bool MouseButton(int button) => button >= 0 && button < _mouseButtons.Length && _mouseButtons[button];
        public static Texture2D CursorTexture { get; internal set; }
        public static Vector2 CursorHotspot { get; internal set; }
        public static CursorMode CursorMode { get; internal set; }

        /// <summary>The device of that kind (one per kind; a keyboard for KeyboardMouse).</summary>
        public static InputDevice Device(DeviceKind kind)
        {
            if (!_kinds.TryGetValue(kind, out var d))
                _kinds[kind] = d = kind switch
                {
                    DeviceKind.KeyboardMouse => new Keyboard(),
                    DeviceKind.Xbox => new XInputController(),
                    DeviceKind.PlayStation => new DualShockGamepad(),
                    DeviceKind.Switch => new SwitchProControllerHID(),
                    _ => new Gamepad(),
                };
            return d;
        }

        /// <summary>Switches the player to a device, as when the player picks it up. The scheme defaults to
        /// "Keyboard&amp;Mouse" or "Gamepad" (Unity's default scheme names). Raises onControlsChanged when it changes
        /// and onDeviceRegained after a loss.</summary>
        public static void Use(DeviceKind kind, string controlScheme = null)
        {
            var devices = kind == DeviceKind.KeyboardMouse
                ? new List<InputDevice> { Device(kind), _mouse }
                : new List<InputDevice> { Device(kind) };
            string scheme = controlScheme ?? (kind == DeviceKind.KeyboardMouse ? "Keyboard&Mouse" : "Gamepad");
            bool regained = _devices.Count == 0;
            bool changed = scheme != ControlScheme || !devices.SequenceEqual(_devices);
            Kind = kind; ControlScheme = scheme; _devices = devices;
            foreach (var p in _players.ToArray())
            {
                if (regained) p.RaiseDeviceRegained();
                if (changed) p.RaiseControlsChanged();
            }
        }

        /// <summary>The player's device is unplugged: the devices empty and onDeviceLost is raised (the scheme stays).</summary>
        public static void LoseDevice()
        {
            _devices = new List<InputDevice>();
            foreach (var p in _players.ToArray()) p.RaiseDeviceLost();
        }

        /// <summary>Enabled actions named so ("Move") or "Map/Move", case-insensitive.</summary>
        public static InputAction[] Find(string action)
        {
            int slash = action.IndexOf('/');
            return _enabled.Where(a => slash > 0
                ? string.Equals(a.actionMap?.name, action.Substring(0, slash), StringComparison.OrdinalIgnoreCase)
                  && string.Equals(a.name, action.Substring(slash + 1), StringComparison.OrdinalIgnoreCase)
                : string.Equals(a.name, action, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>Presses every enabled action of that name on the current device; false when none is enabled.</summary>
        public static bool Press(string action) => Drive(action, 1f);
        public static bool Release(string action) => Drive(action, 0f);
        public static bool SetValue(string action, Vector2 value) => Drive(action, value);
        public static bool SetValue(string action, float value) => Drive(action, value);

        static bool Drive(string name, object value)
        {
            var actions = Find(name);
            foreach (var a in actions) a.Drive(value, ControlFor(a));
            return actions.Length > 0;
        }

        /// <summary>The control of the current devices that the action is bound to (or one named after the action).</summary>
        static InputControl ControlFor(InputAction a)
        {
            var devices = _devices.Count > 0 ? _devices : new List<InputDevice> { Device(Kind) };
            foreach (var b in a._bindings)
            {
                string p = b.effectivePath;
                if (string.IsNullOrEmpty(p) || p.IndexOf('/') < 0) continue;
                foreach (var d in devices)
                {
                    var c = d.Control(p.Substring(p.IndexOf('/') + 1));
                    if (InputControlPath.Matches(p, c)) return c;
                }
            }
            return devices[0].Control(a.name ?? "control");
        }

        /// <summary>Presses a control by path ("&lt;Keyboard&gt;/space", "&lt;Gamepad&gt;/buttonSouth"): a running
        /// interactive rebind takes it; otherwise every enabled action bound to it is pressed.</summary>
        public static bool PressControl(string path)
        {
            var c = ControlAt(path);
            if (_rebinds.Count > 0) { _rebinds.Last().Offer(c); return true; }
            return DriveControl(c, 1f);
        }
        public static bool ReleaseControl(string path) => DriveControl(ControlAt(path), 0f);
        public static bool SetControl(string path, Vector2 value) => DriveControl(ControlAt(path), value);
        public static bool SetControl(string path, float value) => DriveControl(ControlAt(path), value);

        /// <summary>Holds or lets go of a mouse button (0 left, 1 right, 2 middle) for Input and the bound actions.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            _mouseButtons[button] = down;
            string path = "<Mouse>/" + (button == 0 ? "leftButton" : button == 1 ? "rightButton" : button == 2 ? "middleButton" : "button" + button);
            if (down) PressControl(path); else ReleaseControl(path);
        }

        static bool DriveControl(InputControl c, object value)
        {
            var actions = _enabled.Where(a => a._bindings.Any(b => InputControlPath.Matches(b.effectivePath, c))).ToArray();
            foreach (var a in actions) a.Drive(value, c);
            return actions.Length > 0;
        }

        /// <summary>The control at a path, on the current device when it has that layout, else on a device of that layout.</summary>
        static InputControl ControlAt(string path)
        {
            var parts = path.Trim('/').Split('/', 2);
            string layout = parts[0].Trim('<', '>');
            var device = _devices.Concat(_kinds.Values).Append(_mouse).FirstOrDefault(d => d.Layouts().Contains(layout, StringComparer.OrdinalIgnoreCase))
                ?? layout.ToLowerInvariant() switch
                {
                    "keyboard" => Device(DeviceKind.KeyboardMouse),
                    "xinputcontroller" => Device(DeviceKind.Xbox),
                    "dualshockgamepad" => Device(DeviceKind.PlayStation),
                    "switchprocontrollerhid" => Device(DeviceKind.Switch),
                    "gamepad" => Device(DeviceKind.Gamepad),
                    _ => throw new ArgumentException($"No device of layout '{layout}' in the stand-in"),
                };
            return parts.Length > 1 ? device.Control(parts[1]) : device;
        }
    }
}
