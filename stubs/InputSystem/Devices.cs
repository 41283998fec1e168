// Stand-in for the Input System's devices, controls and PlayerInput (UnityEngine.InputSystem and its XInput, DualShock,
// Switch and Interactions namespaces): devices are plain objects that the host (StandIn.InputDevices) uses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal InputControl(InputDevice device, string name) { _device = device; this.name = name; }
        readonly InputDevice _device;
        /// <summary>Path below the device, e.g. "buttonSouth" or "leftStick/up".</summary>
        public string name { get; protected set; }
        public InputDevice device => _device ?? (InputDevice)this;
        public string layout => device.GetType().Name;
        public virtual string path => $"/{device.name}/{name}";
        public override string ToString() => path;
    }

    public class InputDevice : InputControl
    {
        readonly Dictionary<string, InputControl> _controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        public InputDevice() : base(null, null) { name = GetType().Name; }
        public override string path => "/" + name;
        /// <summary>The layouts this device is: its own and its bases (XInputController, Gamepad).</summary>
        internal IEnumerable<string> Layouts()
        {
            for (var t = GetType(); t != typeof(InputDevice); t = t.BaseType) yield return t.Name;
        }
        internal string BaseLayout => Layouts().Last();
        internal InputControl Control(string controlName)
        {
            if (!_controls.TryGetValue(controlName, out var c)) _controls[controlName] = c = new InputControl(this, controlName);
            return c;
        }
    }

    public class Gamepad : InputDevice { }
    public class Keyboard : InputDevice { }
    public class Mouse : InputDevice { }

    public static class InputControlPath
    {
        /// <summary>Whether a control path ("&lt;Gamepad&gt;/buttonSouth", "/Keyboard/space", "*/leftButton") names this control.</summary>
        public static bool Matches(string expected, InputControl control) => Match(expected, control, false);

        /// <summary>A device component "&lt;Layout&gt;" matches the device's layout or a base layout; a bare name matches its name only.
        /// With prefix, a path also matches the controls below it (a device path matches that device's controls).</summary>
        internal static bool Match(string expected, InputControl control, bool prefix)
        {
            if (string.IsNullOrEmpty(expected) || control == null) return false;
            var parts = expected.Trim('/').Split('/');
            var dev = control.device;
            string d = parts[0];
            bool layout = d.StartsWith("<") && d.EndsWith(">");
            if (layout) d = d.Substring(1, d.Length - 2);
            bool devOk = d == "*" || layout && dev.Layouts().Contains(d, StringComparer.OrdinalIgnoreCase)
                         || !layout && string.Equals(d, dev.name, StringComparison.OrdinalIgnoreCase);
            if (!devOk) return false;
            var own = control is InputDevice ? Array.Empty<string>() : control.name.Split('/');
            if (parts.Length - 1 > own.Length || !prefix && parts.Length - 1 != own.Length) return false;
            for (int i = 1; i < parts.Length; i++)
                if (parts[i] != "*" && !string.Equals(parts[i], own[i - 1], StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }
    }

    /// <summary>Raises its events when the host switches devices (StandIn.InputDevices.Use) or loses one.</summary>
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] string m_DefaultControlScheme;

        public InputActionAsset actions { get => m_Actions; set => m_Actions = value; }
        public string defaultControlScheme { get => m_DefaultControlScheme; set => m_DefaultControlScheme = value; }
        public string currentControlScheme => StandIn.InputDevices.ControlScheme;
        public ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(StandIn.InputDevices.Devices.ToArray());

        public event Action<PlayerInput> onDeviceLost;
        public event Action<PlayerInput> onDeviceRegained;
        public event Action<PlayerInput> onControlsChanged;

        void OnEnable() { if (!StandIn.InputDevices._players.Contains(this)) StandIn.InputDevices._players.Add(this); }
        void OnDisable() => StandIn.InputDevices._players.Remove(this);

        internal void RaiseControlsChanged() => onControlsChanged?.Invoke(this);
        internal void RaiseDeviceLost() => onDeviceLost?.Invoke(this);
        internal void RaiseDeviceRegained() => onDeviceRegained?.Invoke(this);
    }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad { }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad { }
}

namespace UnityEngine.InputSystem.Interactions
{
    /// <summary>Declaration only (the game imports the namespace): the stand-in's actions use the default press behaviour.</summary>
    public class HoldInteraction { }
}
