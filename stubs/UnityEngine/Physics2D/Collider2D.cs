// Stand-in for Unity's 2D colliders (UnityEngine): circle and box shapes in world space (offset, scale and rotation of
// the transform), registered with the Physics2D stand-in while enabled and active.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        [SerializeField] internal bool m_IsTrigger;
        [SerializeField] internal Vector2 m_Offset;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set { m_Offset = value; Physics2D.Changed(); } }
        public Rigidbody2D attachedRigidbody => Body(out _);
        public Bounds bounds => Shape().Bounds(transform.position.z);

        public Vector2 ClosestPoint(Vector2 position) => Shape().Closest(position);
        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results) => Physics2D.OverlapCollider(this, contactFilter, results);

        internal abstract Shape2D Shape();
        /// <summary>The Rigidbody2D on this object or the nearest parent; active tells whether the whole chain is active.</summary>
        internal Rigidbody2D Body(out bool active)
        {
            Rigidbody2D body = null;
            active = true;
            for (var t = transform; t is not null; t = t._parent)
            {
                var go = t.gameObject;
                active &= go._activeSelf;
                if (body is null) foreach (var c in go._components) if (c is Rigidbody2D r && !r._destroyed) { body = r; break; }
            }
            return body;
        }
        /// <summary>Takes part in the simulation and in queries: enabled, on an active live object, its body simulated.</summary>
        internal bool Simulated(out Rigidbody2D rb)
        {
            rb = null;
            if (_destroyed || !enabled || !gameObject.IsLive) return false;
            rb = Body(out bool active);
            return active && (rb is null || rb.simulated);
        }

        void OnEnable() { Physics2D._colliders.Add(this); Physics2D.Changed(); }
        void OnDisable() { Physics2D._colliders.Remove(this); Physics2D.Changed(); }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] internal float m_Radius = 0.5f;
        public float radius { get => m_Radius; set { m_Radius = value; Physics2D.Changed(); } }

        internal override Shape2D Shape()
        {
            var t = transform;
            var s = t.lossyScale;
            return Shape2D.Circle(t.TransformPoint(m_Offset), m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] internal Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set { m_Size = value; Physics2D.Changed(); } }

        internal override Shape2D Shape()
        {
            var t = transform;
            var s = t.lossyScale;
            Vector2 ax = t.rotation * Vector3.right;
            ax = ax.sqrMagnitude > 1e-12f ? ax.normalized : Vector2.right;
            return Shape2D.Box(t.TransformPoint(m_Offset), new Vector2(Math.Abs(m_Size.x * s.x), Math.Abs(m_Size.y * s.y)) * 0.5f, ax);
        }
    }

    /// <summary>A circle (centre, radius) or an oriented box (centre, half size, unit x axis) in world space.</summary>
    internal struct Shape2D
    {
        public bool circle;
        public Vector2 c, h, ax, ay;
        public float r;

        public static Shape2D Circle(Vector2 c, float r) => new Shape2D { circle = true, c = c, r = r };
        public static Shape2D Box(Vector2 c, Vector2 half, Vector2 ax) => new Shape2D { c = c, h = half, ax = ax, ay = new Vector2(-ax.y, ax.x) };

        Vector2 Local(Vector2 p) { var d = p - c; return new Vector2(Vector2.Dot(d, ax), Vector2.Dot(d, ay)); }

        public bool Contains(Vector2 p)
        {
            if (circle) return (p - c).sqrMagnitude <= r * r;
            var l = Local(p);
            return Math.Abs(l.x) <= h.x && Math.Abs(l.y) <= h.y;
        }

        /// <summary>The point of the shape nearest to p (p itself when inside).</summary>
        public Vector2 Closest(Vector2 p)
        {
            if (circle)
            {
                var d = p - c;
                float m = d.magnitude;
                return m <= r ? p : c + d / m * r;
            }
            var l = Local(p);
            return c + ax * Math.Clamp(l.x, -h.x, h.x) + ay * Math.Clamp(l.y, -h.y, h.y);
        }

        public Vector2 Extents => circle ? new Vector2(r, r)
            : new Vector2(h.x * Math.Abs(ax.x) + h.y * Math.Abs(ay.x), h.x * Math.Abs(ax.y) + h.y * Math.Abs(ay.y));

        public Bounds Bounds(float z) { var e = Extents; return new Bounds(new Vector3(c.x, c.y, z), new Vector3(e.x * 2, e.y * 2, 0)); }

        float Project(Vector2 n) => circle ? r : h.x * Math.Abs(Vector2.Dot(ax, n)) + h.y * Math.Abs(Vector2.Dot(ay, n));

        public static bool Overlap(in Shape2D a, in Shape2D b)
        {
            if (a.circle && b.circle) return (a.c - b.c).sqrMagnitude <= (a.r + b.r) * (a.r + b.r);
            if (a.circle || b.circle)
            {
                var circ = a.circle ? a : b; var box = a.circle ? b : a;
                return (box.Closest(circ.c) - circ.c).sqrMagnitude <= circ.r * circ.r;
            }
            var d = b.c - a.c;
            foreach (var n in new[] { a.ax, a.ay, b.ax, b.ay })
                if (Math.Abs(Vector2.Dot(d, n)) > a.Project(n) + b.Project(n)) return false;
            return true;
        }
    }
}
