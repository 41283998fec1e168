// Stand-in for Unity's scene management (UnityEngine.SceneManagement): a scene is loaded by name from the contents that
// the host registered for it (StandIn.Scenes; none: an empty scene), raises sceneLoaded, unloads by destroying its
// objects, and objects move between scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        internal int _handle;
        public int handle => _handle;
        public string name => SceneManager.NameOf(_handle);
        /// <summary>
        /// Same as the name here, where Unity gives the asset path of the scene file.
        /// </summary>
        public string path => name;
        public bool isLoaded => SceneManager.IsLoaded(_handle);
        public bool IsValid() => _handle != 0;
        public GameObject[] GetRootGameObjects() { int h = _handle; return StandIn.Engine.LiveObjects().OfType<GameObject>().Where(g => g.transform.parent == null && g._scene._handle == h).ToArray(); }
        public bool Equals(Scene other) => _handle == other._handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => _handle;
        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;
        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, string> _loaded = new Dictionary<int, string>();
        static int _nextHandle = 2;
        static Scene _active;
        static Scene? _building;
        internal static readonly Scene DontDestroyOnLoadScene = new Scene { _handle = 1 };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static string NameOf(int handle) => handle == 1 ? "DontDestroyOnLoad" : _loaded.TryGetValue(handle, out var n) ? n : null;
        internal static bool IsLoaded(int handle) => handle == 1 || _loaded.ContainsKey(handle);

        internal static Scene SceneForNewObjects
        {
            get
            {
                if (_building.HasValue) return _building.Value;
                if (!_active.IsValid()) { _active = new Scene { _handle = _nextHandle++ }; _loaded[_active._handle] = "Untitled"; }
                return _active;
            }
        }

        public static Scene GetActiveScene() => SceneForNewObjects;
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = _active; _active = scene;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneByName(string name) => _loaded.Where(kv => kv.Value == name).Select(kv => new Scene { _handle = kv.Key }).FirstOrDefault();

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // A child object or invalid scene is silently ignored here, where Unity reports an
            // error.
            if (go == null || go.transform.parent != null || !scene.IsValid()) return;
            go._scene = scene;
        }

        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        public static void LoadScene(int index) => LoadScene(StandIn.Scenes.NameAt(index), LoadSceneMode.Single);
        public static void LoadScene(string name, LoadSceneMode mode) => Load(name, mode);

        static Scene Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var h in _loaded.Keys.ToArray()) Unload(h);
            // A name with no registered builder still loads as an empty scene here, where Unity
            // reports that the scene cannot be loaded; the load also completes within the call,
            // while Unity finishes LoadScene in the next frame.
            var scene = new Scene { _handle = _nextHandle++ };
            _loaded[scene._handle] = name;
            var previous = _building;
            _building = scene;
            using (StandIn.Engine.BuildingScene())
            {
                try { StandIn.Scenes.Build(name); }
                finally { _building = previous; }
            }
            if (mode == LoadSceneMode.Single || !_active.IsValid()) SetActiveScene(scene);
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        static void Unload(int handle)
        {
            if (!_loaded.ContainsKey(handle)) return;
            var scene = new Scene { _handle = handle };
            foreach (var root in scene.GetRootGameObjects()) StandIn.Engine.DestroyNowPublic(root);
            _loaded.Remove(handle);
            if (_active._handle == handle) _active = _loaded.Count > 0 ? new Scene { _handle = _loaded.Keys.First() } : default;
            sceneUnloaded?.Invoke(scene);
        }

        public static AsyncOperation LoadSceneAsync(string name) => LoadSceneAsync(name, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(StandIn.Scenes.NameAt(index), mode);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            bool done = false;
            int startFrame = StandIn.Engine.Frame;
            op._isDone = () =>
            {
                if (!done && op.allowSceneActivation && StandIn.Engine.Frame > startFrame) { done = true; Load(name, mode); }
                return done;
            };
            op._progress = () => done ? 1f : 0.9f;
            StandIn.Engine.Poll(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string name) => UnloadSceneAsync(GetSceneByName(name));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The scene is unloaded at once and the operation is not tied to it, and even the last
            // loaded scene is unloaded, which Unity refuses.
            Unload(scene._handle);
            return new AsyncOperation();
        }

        internal static void Reset() { _loaded.Clear(); _active = default; _building = null; }
    }
}

namespace StandIn
{
    /// <summary>Host side: what each scene holds. A builder makes the scene's objects (inside a scene-loading scope).</summary>
    public static class Scenes
    {
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        static readonly List<string> _buildOrder = new List<string>();
        public static void Register(string name, Action build)
        {
            _builders[name] = build;
            if (!_buildOrder.Contains(name)) _buildOrder.Add(name);
        }
        public static void Clear() { _builders.Clear(); _buildOrder.Clear(); }
        internal static void Build(string name) { if (_builders.TryGetValue(name, out var b)) b(); }
        internal static string NameAt(int index) => index >= 0 && index < _buildOrder.Count ? _buildOrder[index] : null;
    }
}
