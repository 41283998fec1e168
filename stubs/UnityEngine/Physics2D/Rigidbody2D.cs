// Stand-in for Unity's Rigidbody2D (UnityEngine): a body that moves its transform on the fixed step (velocity, gravity,
// forces, damping, constraints, MovePosition/MoveRotation); no collision response.
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public float gravityScale = 1f;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public float mass = 1f;
        public RigidbodyConstraints2D constraints;
        /// <summary>
        /// Step never reads interpolation or collisionDetectionMode. Interpolate, Extrapolate and
        /// Continuous therefore have no effect here, unlike in Unity.
        /// </summary>
        public RigidbodyInterpolation2D interpolation;
        public CollisionDetectionMode2D collisionDetectionMode;
        public Vector2 linearVelocity;
        public float angularVelocity;

        [NonSerialized] Vector2 _force, _movePosition;
        [NonSerialized] float _moveRotation;
        [NonSerialized] bool _hasMove, _hasRotation;

        [SerializeField] bool m_Simulated = true;
        public bool simulated { get => m_Simulated; set { m_Simulated = value; Physics2D.Changed(); } }
        public Vector2 velocity { get => linearVelocity; set => linearVelocity = value; }
        public float drag { get => linearDamping; set => linearDamping = value; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }

        public void MovePosition(Vector2 target) { _movePosition = target; _hasMove = true; }
        public void MoveRotation(float angle) { _moveRotation = angle; _hasRotation = true; }
        public void MoveRotation(Quaternion angle) => MoveRotation(angle.eulerAngles.z);

        void OnEnable() => Physics2D._bodies.Add(this);
        void OnDisable() => Physics2D._bodies.Remove(this);

        internal void Step(float dt)
        {
            if (m_Simulated && bodyType != RigidbodyType2D.Static)
            {
                if (bodyType == RigidbodyType2D.Dynamic)
                {
                    linearVelocity += (Physics2D.gravity * gravityScale + (mass > 0 ? _force / mass : Vector2.zero)) * dt;
                    linearVelocity *= 1f / (1f + dt * linearDamping);
                    angularVelocity *= 1f / (1f + dt * angularDamping);
                }
                if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) linearVelocity.x = 0;
                if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) linearVelocity.y = 0;
                if ((constraints & RigidbodyConstraints2D.FreezeRotation) != 0) angularVelocity = 0;
                var p = position;
                var next = _hasMove ? _movePosition : p + linearVelocity * dt;
                if (next != p) position = next;
                if (_hasRotation) rotation = _moveRotation;
                else if (angularVelocity != 0) rotation += angularVelocity * dt;
            }
            _force = Vector2.zero;
            _hasMove = _hasRotation = false;
        }
    }
}
