// Stand-in for Unity's Animator (UnityEngine): keeps its parameters and the current state, whose time advances with the
// frames (scaled or unscaled, times speed); a state's length is that of the controller's clip of the same name (else 1 s).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public class AnimationClip : Object
    {
        [SerializeField] internal float m_Length = 1f;
        [SerializeField] internal bool m_Loop;
        public float length => m_Length;
        public bool isLooping => m_Loop;
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] internal AnimationClip[] m_Clips = new AnimationClip[0];
        public AnimationClip[] animationClips => m_Clips;
    }

    public struct AnimatorStateInfo
    {
        internal string _name;
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public AnimatorUpdateMode updateMode;
        public RuntimeAnimatorController runtimeAnimatorController;
        [NonSerialized] readonly Dictionary<int, object> _params = new Dictionary<int, object>();
        [NonSerialized] string _state = "";
        [NonSerialized] float _stateTime;

        static readonly HashSet<Animator> _all = new HashSet<Animator>();
        static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        static Animator()
        {
            StandIn.Loop.Update += () =>
            {
                // AnimatePhysics is treated like Normal here, advancing in Update by
                // Time.deltaTime, while Unity steps such an animator with the physics loop.
                foreach (var a in new List<Animator>(_all))
                    if (a) a._stateTime += (a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * a.speed;
            };
            StandIn.Engine.ResetHooks += () => _all.Clear();
        }
        void OnEnable() => _all.Add(this);
        void OnDisable() => _all.Remove(this);

        /// <summary>A stable 32-bit hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name) h = (h ^ ch) * 16777619;
            int id = (int)h;
            _names[id] = name;
            return id;
        }

        T Get<T>(int id) => _params.TryGetValue(id, out var v) && v is T t ? t : default;
        /// <summary>
        /// Any name is stored here, even one the controller does not define, and an unset one reads
        /// as the type's default, where Unity warns that the parameter does not exist.
        /// </summary>
        public void SetFloat(string name, float value) => _params[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => _params[id] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetBool(string name, bool value) => _params[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => _params[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetInteger(string name, int value) => _params[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => _params[id] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        /// <summary>
        /// A trigger is only a bool here that stays true until ResetTrigger, where Unity's
        /// transitions consume it.
        /// </summary>
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);

        AnimationClip Clip(string state) =>
            runtimeAnimatorController != null ? Array.Find(runtimeAnimatorController.animationClips ?? new AnimationClip[0], c => c != null && c.name == state) : null;
        float Length(string state) { var c = Clip(state); return c != null && c.length > 0 ? c.length : 1f; }

        /// <summary>Enters the state; it restarts when another state or a normalized time is given, else it goes on.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateName != _state) { _state = stateName; _stateTime = 0; }
            if (!float.IsNegativeInfinity(normalizedTime)) _stateTime = normalizedTime * Length(stateName);
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(_names.TryGetValue(stateNameHash, out var n) ? n : stateNameHash.ToString(), layer, normalizedTime);

        /// <summary>
        /// The layer index is ignored, and the state never changes through transitions, since this
        /// stub has none.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float len = Length(_state);
            var clip = Clip(_state);
            return new AnimatorStateInfo
            {
                _name = _state, shortNameHash = StringToHash(_state), fullPathHash = StringToHash("Base Layer." + _state),
                normalizedTime = _stateTime / len, length = len, speed = speed, loop = clip != null && clip.isLooping,
            };
        }
    }
}
