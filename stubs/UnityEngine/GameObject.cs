// Stand-in for Unity's GameObject (UnityEngine): components, activation down the hierarchy (Awake, OnEnable, OnDisable
// through StandIn.Engine), layer, tag and scene. Objects made while the host builds assets are prefabs: never live.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal Transform _transform;
        [NonSerialized] internal bool _activeSelf = true;
        [NonSerialized] internal bool _isAsset;
        [NonSerialized] internal Scene _scene;
        /// <summary>
        /// Any int is kept here; Unity only accepts layers from 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string can be stored here; Unity's tag setter rejects a tag that is not defined in
        /// the project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _isAsset = StandIn.Engine.CreatingAssets > 0;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            _transform = rect ? new RectTransform() : new Transform();
            Attach(_transform);
            if (!_isAsset)
            {
                _scene = SceneManager.SceneForNewObjects;
                StandIn.Engine.Register(this);
            }
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy);
        public bool IsLive => !_isAsset && !_destroyed;
        public Scene scene => _transform.root.gameObject._scene;

        internal void MoveToScene(Scene s) { _transform.root.gameObject._scene = s; }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            if (!_isAsset) StandIn.Engine.Register(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (rt == typeof(RectTransform) && _transform is not RectTransform) UseRectTransform();
                    else if (rt != null && !typeof(Transform).IsAssignableFrom(rt) && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
                }
            var c = (Component)Activator.CreateInstance(type, true);
            StandIn.Cloner.FillSerializedDefaults(c);
            Attach(c);
            if (IsLive && activeInHierarchy) StandIn.Engine.Awaken(c);
            return c;
        }

        /// <summary>A UI component needs a RectTransform: the plain Transform is swapped for one, keeping place and family.</summary>
        void UseRectTransform()
        {
            var old = _transform;
            var rt = new RectTransform { _localPosition = old._localPosition, _localRotation = old._localRotation, _localScale = old._localScale, _parent = old._parent, _gameObject = this };
            rt._children.AddRange(old._children);
            foreach (var c in old._children) c._parent = rt;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            _components[_components.IndexOf(old)] = rt;
            _transform = rt;
            old._destroyed = true;
            if (!_isAsset) StandIn.Engine.Register(rt);
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            bool after = activeInHierarchy;
            if (IsLive && before != after) StandIn.Engine.ActiveChanged(this, after);
        }

        /// <summary>
        /// A plain string compare: an undefined tag just gives false here, while Unity reports the
        /// unknown tag as an error.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        // ---- components ----
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => c._alive && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) => _components.FirstOrDefault(c => c._alive && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() => _components.Where(c => c._alive && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => _components.Where(c => c._alive && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in _transform._children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var g in SelfAndDescendants(includeInactive))
            {
                var c = g.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (var g in SelfAndDescendants(includeInactive)) { var c = g.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = _transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = _transform; t != null; t = t._parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) => StandIn.Engine.Send(this, methodName, null, true);
        public void SendMessage(string methodName, object value) => StandIn.Engine.Send(this, methodName, value, true);

        /// <summary>
        /// Matches the whole name only; Unity's GameObject.Find also accepts a slash-separated
        /// hierarchy path.
        /// </summary>
        public static GameObject Find(string name) => StandIn.Engine.LiveObjects().OfType<GameObject>().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
    }
}
