// Stand-in for Unity's renderers and their assets (UnityEngine): Renderer, SpriteRenderer, ParticleSystemRenderer,
// Sprite, Texture2D, Material, Shader and MaterialPropertyBlock keep what is set; each frame a renderer's bounds are
// checked against Camera.main's view and OnBecameVisible/OnBecameInvisible are sent when that changes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        [SerializeField] internal Material m_Material;
        [SerializeField] internal string m_SortingLayerName = "Default";
        [SerializeField] internal int m_SortingOrder;
        [NonSerialized] Material _instance;
        [NonSerialized] internal MaterialPropertyBlock _block;
        [NonSerialized] bool _visible;

        static readonly HashSet<Renderer> _all = new HashSet<Renderer>();
        static readonly List<string> _sortingLayers = new List<string> { "Default" };
        static Renderer()
        {
            StandIn.Loop.LateUpdate += CheckVisibility;
            StandIn.Engine.ResetHooks += () => _all.Clear();
        }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>This renderer's own copy of its material, made on first use (a default one when none is set).</summary>
        public Material material
        {
            get
            {
                if (_instance == null || m_Material != _instance)
                {
                    _instance = m_Material != null ? new Material(m_Material) { name = m_Material.name + " (Instance)" } : new Material(Shader.Find("Sprites/Default"));
                    m_Material = _instance;
                }
                return _instance;
            }
            set { m_Material = value; _instance = value; }
        }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value ?? "Default"; }
        public int sortingLayerID
        {
            // The id here is the name's place in a list that grows with each new name, where Unity
            // returns the unique id of a sorting layer defined in the project.
            get { int i = _sortingLayers.IndexOf(m_SortingLayerName); if (i < 0) { i = _sortingLayers.Count; _sortingLayers.Add(m_SortingLayerName); } return i; }
            set => m_SortingLayerName = value >= 0 && value < _sortingLayers.Count ? _sortingLayers[value] : "Default";
        }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public bool isVisible => _visible;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        internal virtual bool Draws => true;

        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block = properties == null ? null : new MaterialPropertyBlock(properties);

        void OnEnable() => _all.Add(this);
        void OnDisable() { _all.Remove(this); SetVisible(false); }

        void SetVisible(bool v)
        {
            if (_visible == v) return;
            _visible = v;
            StandIn.Engine.Send(gameObject, v ? "OnBecameVisible" : "OnBecameInvisible", null, true);
        }

        static void CheckVisibility()
        {
            // Only Camera.main is tested here, where Unity counts a renderer as visible when any
            // camera renders it, the Scene view included in the editor.
            var cam = Camera.main;
            foreach (var r in new List<Renderer>(_all))
                if (r) r.SetVisible(r.m_Enabled && r.Draws && r.gameObject.activeInHierarchy && cam != null && cam.Sees(r.bounds));
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] internal Sprite m_Sprite;
        [SerializeField] internal Color m_Color = Color.white;
        [SerializeField] internal bool m_FlipX, m_FlipY;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }

        internal override bool Draws => m_Sprite != null;
        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null) return base.bounds;
                var lb = m_Sprite.bounds;
                Vector3 c = lb.center, e = lb.extents;
                if (m_FlipX) c.x = -c.x;
                if (m_FlipY) c.y = -c.y;
                var t = transform;
                var b = new Bounds(t.TransformPoint(c - e), Vector3.zero);
                b.Encapsulate(t.TransformPoint(new Vector3(c.x + e.x, c.y - e.y, c.z)));
                b.Encapsulate(t.TransformPoint(new Vector3(c.x - e.x, c.y + e.y, c.z)));
                b.Encapsulate(t.TransformPoint(c + e));
                return b;
            }
        }
    }

    /// <summary>
    /// Adds nothing here, so its bounds are a point at its transform and it always counts as
    /// drawing, where Unity's bounds enclose the live particles.
    /// </summary>
    public sealed class ParticleSystemRenderer : Renderer { }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] internal Texture2D m_Texture;
        [SerializeField] internal Rect m_Rect;
        [SerializeField] internal Vector2 m_Pivot;
        [SerializeField] internal float m_PixelsPerUnit = 100f;

        Sprite() { }
        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;
        public Bounds bounds => new Bounds(new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f),
                                           new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f));

        /// <summary>A sprite over rect of texture; pivot is normalized (0..1) within rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_PixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "Sprite" };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
            return id;
        }
        /// <summary>The shader of that name (one object per name).</summary>
        public static Shader Find(string name)
        {
            // An unknown name makes a new shader here, where Unity returns null for a shader it
            // cannot find.
            if (!_shaders.TryGetValue(name, out var s)) _shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        [SerializeField] internal Shader m_Shader;
        internal Dictionary<int, object> _values = new Dictionary<int, object>();
        internal HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            _values = new Dictionary<int, object>(source._values);
            _keywords = new HashSet<string>(source._keywords);
            name = source.name;
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>
        /// A property never set reads as the type's default here, where Unity returns the shader's
        /// default value.
        /// </summary>
        T Get<T>(int id) => _values.TryGetValue(id, out var v) && v is T t ? t : default;
        /// <summary>
        /// True here only once a value has been set on this material, where Unity checks whether
        /// the shader declares the property.
        /// </summary>
        public bool HasProperty(string name) => _values.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => _values.ContainsKey(nameID);
        public void SetFloat(string name, float value) => _values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get<float>(nameID);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public void SetColor(string name, Color value) => _values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public void SetVector(string name, Vector4 value) => _values[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => _values[nameID] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => Get<Vector4>(nameID);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public MaterialPropertyBlock() { }
        internal MaterialPropertyBlock(MaterialPropertyBlock source) { _values = new Dictionary<int, object>(source._values); }

        public void Clear() => _values.Clear();
        T Get<T>(int id) => _values.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetFloat(string name, float value) => _values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get<float>(nameID);
        public void SetColor(string name, Color value) => _values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public void SetVector(string name, Vector4 value) => _values[Shader.PropertyToID(name)] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(Shader.PropertyToID(name));
    }
}
