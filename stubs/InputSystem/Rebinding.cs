// Stand-in for the Input System's rebinding (UnityEngine.InputSystem.InputActionRebindingExtensions): binding overrides,
// their JSON, display strings, and interactive rebinding that takes the next control the host presses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path) => action.SetOverride(bindingIndex, path);
        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => action.SetOverride(bindingIndex, null);

        public static void RemoveAllBindingOverrides(this InputActionAsset asset)
        {
            foreach (var a in asset)
                for (int i = 0; i < a._bindings.Count; i++) a.SetOverride(i, null);
        }

        public static string SaveBindingOverridesAsJson(this InputActionAsset asset)
        {
            // Interactions and processors are always written as empty strings here. Unity saves a
            // binding's override interactions and processors along with its override path.
            var list = asset.SelectMany(a => a._bindings.Where(b => b.overridePath != null).Select(b => new Dictionary<string, string>
            {
                ["action"] = a.ToString(), ["id"] = b.id.ToString(), ["path"] = b.overridePath, ["interactions"] = "", ["processors"] = ""
            })).ToList();
            return JsonSerializer.Serialize(new Dictionary<string, object> { ["bindings"] = list },
                new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        /// <summary>Overrides are matched to bindings by id; an empty string only clears (with removeExisting).</summary>
        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true)
        {
            if (removeExisting) asset.RemoveAllBindingOverrides();
            if (string.IsNullOrWhiteSpace(json)) return;
            using var doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("bindings", out var arr)) return;
            foreach (var e in arr.EnumerateArray())
            {
                if (!e.TryGetProperty("id", out var idEl) || !Guid.TryParse(idEl.GetString(), out var id)) continue;
                string path = e.TryGetProperty("path", out var p) ? p.GetString() : null;
                foreach (var a in asset)
                    for (int i = 0; i < a._bindings.Count; i++)
                        if (a._bindings[i].id == id) a.SetOverride(i, path);
            }
        }

        /// <summary>The display text of the action's first binding that has a path (the current device's bindings first).</summary>
        public static string GetBindingDisplayString(this InputAction action, InputBinding.DisplayStringOptions options = 0)
        {
            // Only the first binding that has a path is shown here. Unity's overload without an
            // index joins the display strings of all the action's bindings, separated by " | ".
            for (int i = 0; i < action._bindings.Count; i++)
                if (!string.IsNullOrEmpty(action._bindings[i].effectivePath)) return action.GetBindingDisplayString(i, out _, out _, options);
            return "";
        }

        /// <summary>"&lt;Gamepad&gt;/buttonSouth" gives layout "Gamepad", control path "buttonSouth" and "Button South".</summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, out string deviceLayoutName, out string controlPath,
            InputBinding.DisplayStringOptions options = 0)
        {
            if (bindingIndex < 0 || bindingIndex >= action._bindings.Count)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Binding index {bindingIndex} is out of range on action '{action}'");
            var b = action._bindings[bindingIndex];
            string path = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? b.path : b.effectivePath;
            deviceLayoutName = controlPath = null;
            if (string.IsNullOrEmpty(path)) return "";
            int slash = path.IndexOf('/');
            string device = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? "" : path.Substring(slash + 1);
            if (device.StartsWith("<") && device.EndsWith(">"))
            {
                deviceLayoutName = device.Substring(1, device.Length - 2);
                controlPath = rest;
            }
            // The text comes from the path itself, with each segment split into words where the
            // case changes. Unity instead uses the display names that its control layouts define,
            // so the result can differ from Unity's (a mouse's left button gives "Left Button"
            // here).
            return string.Join("/", (rest.Length > 0 ? rest : device.Trim('<', '>')).Split('/').Select(Humanize));
        }

        static string Humanize(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && char.IsUpper(s[i]) && !char.IsUpper(s[i - 1])) sb.Append(' ');
                sb.Append(i == 0 ? char.ToUpperInvariant(s[i]) : s[i]);
            }
            return sb.ToString();
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) =>
            new RebindingOperation(action, bindingIndex < 0 ? 0 : bindingIndex);

        /// <summary>Once started, takes the next control the host presses (StandIn.InputDevices.PressControl) that passes its path filters.</summary>
        public sealed class RebindingOperation : IDisposable
        {
            readonly List<string> _matchPaths = new List<string>();
            Action<RebindingOperation> _onPotentialMatch, _onComplete, _onCancel;
            readonly int _bindingIndex;

            internal RebindingOperation(InputAction action, int bindingIndex) { this.action = action; _bindingIndex = bindingIndex; }

            public InputAction action { get; }
            public InputControl selectedControl { get; private set; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithControlsHavingToMatchPath(string path) { _matchPaths.Add(path); return this; }
            public RebindingOperation OnPotentialMatch(Action<RebindingOperation> callback) { _onPotentialMatch = callback; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { _onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { _onCancel = callback; return this; }

            public RebindingOperation Start()
            {
                if (action.enabled) throw new InvalidOperationException($"Cannot rebind action '{action}' while it is enabled");
                if (started) return this;
                started = true; completed = canceled = false; selectedControl = null;
                StandIn.InputDevices._rebinds.Add(this);
                return this;
            }

            /// <summary>Applies the selected control as the binding's override, generalised to its base layout ("&lt;Gamepad&gt;/buttonSouth").</summary>
            public void Complete()
            {
                if (!started) return;
                Stop();
                completed = true;
                if (selectedControl != null)
                    action.ApplyBindingOverride(_bindingIndex, $"<{selectedControl.device.BaseLayout}>/{selectedControl.name}");
                _onComplete?.Invoke(this);
            }

            public void Cancel()
            {
                if (!started) return;
                Stop();
                canceled = true;
                _onCancel?.Invoke(this);
            }

            public void Dispose() => Stop();

            void Stop() { started = false; StandIn.InputDevices._rebinds.Remove(this); }

            internal void Offer(InputControl control)
            {
                if (_matchPaths.Count > 0 && !_matchPaths.Any(p => InputControlPath.Match(p, control, true))) return;
                selectedControl = control;
                if (_onPotentialMatch != null) _onPotentialMatch(this);
                else Complete();
            }
        }
    }
}
