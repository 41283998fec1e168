// Stand-in for Unity's Physics2D (UnityEngine): overlap queries and ray intersection over the enabled colliders, with
// layer masks and ContactFilter2D; on each fixed step it moves the bodies, then raises OnTrigger*2D / OnCollision*2D
// on both sides (and on each side's Rigidbody2D object) when collider pairs begin, keep or stop overlapping, unless the
// host's layer collision matrix keeps their layers apart or a message earlier in the step switched one of the pair off.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Origin, m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers, useLayerMask;
        public LayerMask layerMask;

        /// <summary>
        /// Only the trigger flag and the layer mask are checked. Unity's ContactFilter2D also has
        /// depth and normal-angle filters, which this stub lacks.
        /// </summary>
        internal bool Accepts(Collider2D c) => (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    /// <summary>What one side of a solid contact is told: collider is the other one.</summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider?.gameObject;
        public Transform transform => gameObject?.transform;
        public Vector2 relativeVelocity { get; internal set; }
        /// <summary>
        /// Unlike Unity's Collision2D, this class exposes no contacts, contactCount or GetContact.
        /// Its one computed contact point is held only internally.
        /// </summary>
        internal ContactPoint2D _contact;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;
        /// <summary>When false (Unity's default), queries see transforms as of the last step, frame or collider change.</summary>
        public static bool autoSyncTransforms;
        public static void SyncTransforms() => _world = null;

        static readonly HashSet<(int, int)> _ignoredLayers = new HashSet<(int, int)>();
        /// <summary>Host hook: the layer collision matrix of the project's Physics 2D settings (pairs of layers whose colliders never touch).</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2) => _ignoredLayers.Add((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));

        internal static readonly HashSet<Collider2D> _colliders = new HashSet<Collider2D>();
        internal static readonly HashSet<Rigidbody2D> _bodies = new HashSet<Rigidbody2D>();
        sealed class Contact { public Collider2D a, b; public Rigidbody2D ra, rb; public bool trigger; }
        static Dictionary<(int, int), Contact> _contacts = new Dictionary<(int, int), Contact>();

        /// <summary>The colliders taking part, with their world shapes: rebuilt after each step, each frame, when colliders change or on SyncTransforms.</summary>
        struct Entry { public Collider2D c; public Shape2D s; public Vector2 e; public Rigidbody2D rb; }
        static List<Entry> _world;
        static int _worldFrame;

        static Physics2D()
        {
            StandIn.Loop.FixedStep += Step;
            StandIn.Engine.ResetHooks += () => { _colliders.Clear(); _bodies.Clear(); _contacts.Clear(); _world = null; };
        }

        internal static void Changed() => _world = null;

        static List<Entry> World()
        {
            if (_world != null && !autoSyncTransforms && _worldFrame == StandIn.Engine.Frame) return _world;
            var w = new List<Entry>();
            foreach (var c in _colliders)
                if (c.Simulated(out var rb)) { var s = c.Shape(); w.Add(new Entry { c = c, s = s, e = s.Extents, rb = rb }); }
            _worldFrame = StandIn.Engine.Frame;
            return _world = w;
        }

        static ContactFilter2D MaskFilter(int layerMask) => new ContactFilter2D { useTriggers = queriesHitTriggers, useLayerMask = true, layerMask = layerMask };

        static int Fill(IEnumerable<Collider2D> found, List<Collider2D> results) { results.Clear(); results.AddRange(found); return results.Count; }
        static int Fill(IEnumerable<Collider2D> found, Collider2D[] results)
        {
            int n = 0;
            foreach (var c in found) { if (n >= results.Length) break; results[n++] = c; }
            return n;
        }

        static List<Collider2D> Overlapping(Shape2D shape, ContactFilter2D filter, Collider2D except = null)
        {
            var found = new List<Collider2D>();
            var e = shape.Extents;
            foreach (var x in World())
            {
                if (Math.Abs(x.s.c.x - shape.c.x) > x.e.x + e.x || Math.Abs(x.s.c.y - shape.c.y) > x.e.y + e.y) continue;
                if (!ReferenceEquals(x.c, except) && x.c && filter.Accepts(x.c) && Shape2D.Overlap(shape, x.s)) found.Add(x.c);
            }
            return found;
        }
        static List<Collider2D> Overlapping(Collider2D collider, ContactFilter2D filter) =>
            collider.Simulated(out _) ? Overlapping(collider.Shape(), filter, collider) : new List<Collider2D>();

        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, List<Collider2D> results) =>
            Fill(Overlapping(Shape2D.Circle(point, radius), contactFilter), results);
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results) =>
            Fill(Overlapping(Shape2D.Circle(point, radius), contactFilter), results);
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Overlapping(Shape2D.Circle(point, radius), MaskFilter(layerMask)).ToArray();
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, List<Collider2D> results) => Fill(Overlapping(collider, contactFilter), results);
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results) => Fill(Overlapping(collider, contactFilter), results);

        /// <summary>The nearest collider that the 3D ray meets where it crosses the collider's z plane.</summary>
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = default(RaycastHit2D);
            float bestT = float.PositiveInfinity;
            var filter = MaskFilter(layerMask);
            foreach (var x in World())
            {
                if (!x.c || !filter.Accepts(x.c)) continue;
                float z = x.c.transform.position.z, t;
                if (Math.Abs(ray.direction.z) > 1e-6f) t = (z - ray.origin.z) / ray.direction.z;
                else if (Math.Abs(ray.origin.z - z) < 1e-4f) t = 0; else continue;
                if (t < 0 || t > distance || t >= bestT) continue;
                var p = ray.GetPoint(t);
                if (!x.s.Contains(p)) continue;
                bestT = t;
                best = new RaycastHit2D { collider = x.c, point = p, normal = -(Vector2)ray.direction, distance = t, fraction = float.IsInfinity(distance) ? 0 : t / distance };
            }
            return best;
        }

        // ---------------- the fixed step ----------------
        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var body in _bodies.ToArray())
                if (body && body.gameObject.activeInHierarchy) body.Step(dt);

            _world = null;
            var items = World().OrderBy(x => x.s.c.x - x.e.x).ToArray();
            var now = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < items.Length; i++)
            {
                var A = items[i];
                float maxX = A.s.c.x + A.e.x;
                for (int j = i + 1; j < items.Length; j++)
                {
                    var B = items[j];
                    if (B.s.c.x - B.e.x > maxX) break;
                    if (Math.Abs(A.s.c.y - B.s.c.y) > A.e.y + B.e.y) continue;
                    if (A.rb is null && B.rb is null || ReferenceEquals(A.rb, B.rb)) continue;
                    int la = A.c.gameObject.layer, lb = B.c.gameObject.layer;
                    if (_ignoredLayers.Contains((Math.Min(la, lb), Math.Max(la, lb)))) continue;
                    bool trigger = A.c.isTrigger || B.c.isTrigger;
                    if (!trigger && A.rb?.bodyType != RigidbodyType2D.Dynamic && B.rb?.bodyType != RigidbodyType2D.Dynamic) continue;
                    if (!Shape2D.Overlap(A.s, B.s)) continue;
                    int ia = A.c.GetInstanceID(), ib = B.c.GetInstanceID();
                    now[ia < ib ? (ia, ib) : (ib, ia)] = new Contact { a = A.c, b = B.c, ra = A.rb, rb = B.rb, trigger = trigger };
                }
            }

            var previous = _contacts;
            _contacts = now;
            foreach (var kv in previous)
                if (!now.ContainsKey(kv.Key)) Notify(kv.Value, "Exit");
            foreach (var kv in now)
            {
                bool had = previous.TryGetValue(kv.Key, out var was);
                if (had && was.trigger != kv.Value.trigger) { Notify(was, "Exit"); had = false; }
                Notify(kv.Value, had ? "Stay" : "Enter");
            }
        }

        static void Notify(Contact k, string stage)
        {
            if (stage != "Exit" && !(k.a.Simulated(out _) && k.b.Simulated(out _))) return;   // switched off by an earlier message of the step
            string message = (k.trigger ? "OnTrigger" : "OnCollision") + stage + "2D";
            Tell(message, k.a, k.ra, k.b, k.rb, k.trigger);
            Tell(message, k.b, k.rb, k.a, k.ra, k.trigger);
        }

        static void Tell(string message, Collider2D self, Rigidbody2D selfBody, Collider2D other, Rigidbody2D otherBody, bool trigger)
        {
            var go = self.gameObject;
            if (go == null) return;
            object arg = other;
            if (!trigger)
            {
                Shape2D s = self.Shape(), o = other.Shape();
                var p = (s.Closest(o.c) + o.Closest(s.c)) * 0.5f;
                var n = (s.c - o.c).sqrMagnitude > 0 ? (s.c - o.c).normalized : Vector2.up;
                arg = new Collision2D
                {
                    collider = other, otherCollider = self,
                    relativeVelocity = (otherBody != null ? otherBody.linearVelocity : Vector2.zero) - (selfBody != null ? selfBody.linearVelocity : Vector2.zero),
                    _contact = new ContactPoint2D { point = p, normal = n, collider = other, otherCollider = self },
                };
            }
            StandIn.Engine.Send(go, message, arg, true);
            if (selfBody != null && selfBody.gameObject != go) StandIn.Engine.Send(selfBody.gameObject, message, arg, true);
        }
    }
}
