// Stand-in for Unity's Camera (UnityEngine): keeps its settings and converts between world, viewport and screen points
// from its transform, orthographic size (or field of view) and the Screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        /// <summary>Normalized viewport rect on the screen.</summary>
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        static readonly List<Camera> _all = new List<Camera>();
        static Camera() => StandIn.Engine.ResetHooks += () => _all.Clear();
        void OnEnable() { if (!_all.Contains(this)) _all.Add(this); }
        void OnDisable() => _all.Remove(this);

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in _all) if (c && c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        /// <summary>
        /// This is always computed from the pixel rect, and is 1 when the height is zero; Unity's
        /// Camera.aspect can also be assigned, but this stub has no setter.
        /// </summary>
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>Half the view's height at distance z in front of the camera.</summary>
        float HalfHeight(float z) => orthographic ? orthographicSize : z * MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight(l.z);
            if (hh == 0) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3(l.x / (2f * hh * aspect) + 0.5f, l.y / (2f * hh) + 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z);
            var l = new Vector3((position.x - 0.5f) * 2f * hh * aspect, (position.y - 0.5f) * 2f * hh, position.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var r = pixelRect;
            return ViewportToWorldPoint(new Vector3(r.width > 0 ? (position.x - r.x) / r.width : 0.5f, r.height > 0 ? (position.y - r.y) / r.height : 0.5f, position.z));
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            var start = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(start, orthographic ? transform.forward : start - transform.position);
        }

        /// <summary>Whether a world box lies (partly) within the view.</summary>
        internal bool Sees(Bounds b)
        {
            Vector3 mn = b.min, mx = b.max;
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var p in new[] { mn, mx, new Vector3(mn.x, mx.y, mn.z), new Vector3(mx.x, mn.y, mx.z) })
            {
                var v = WorldToViewportPoint(p);
                if (!orthographic && v.z <= 0) continue;
                x0 = Math.Min(x0, v.x); y0 = Math.Min(y0, v.y); x1 = Math.Max(x1, v.x); y1 = Math.Max(y1, v.y);
            }
            return x1 >= 0 && x0 <= 1 && y1 >= 0 && y0 <= 1;
        }
    }
}
