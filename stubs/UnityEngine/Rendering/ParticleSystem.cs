// Stand-in for Unity's ParticleSystem (UnityEngine): a counted simulation (particles emitted at the emission rate, each
// living startLifetime) that plays on awake, stops after its duration unless looping, and runs its stop action
// (OnParticleSystemStopped, disable or destroy) once stopped with no particle left. Modules write back to the system.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem system) { s = system; }
            public float duration { get => s.m_Duration; set => s.m_Duration = value; }
            public bool loop { get => s.m_Loop; set => s.m_Loop = value; }
            public MinMaxCurve startLifetime { get => s.m_StartLifetime; set => s.m_StartLifetime = value; }
            public MinMaxCurve startRotation { get => s.m_StartRotation; set => s.m_StartRotation = value; }
            public ParticleSystemStopAction stopAction { get => s.m_StopAction; set => s.m_StopAction = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem system) { s = system; }
            public bool enabled { get => s.m_EmissionEnabled; set => s.m_EmissionEnabled = value; }
        }

        internal float m_Duration = 5f, m_SimulationSpeed = 1f;
        internal bool m_Loop = true, m_PlayOnAwake = true, m_UseUnscaledTime, m_EmissionEnabled = true;
        internal MinMaxCurve m_StartLifetime = 5f, m_StartRotation = 0f, m_RateOverTime = 10f;
        internal int m_MaxParticles = 1000;
        internal ParticleSystemStopAction m_StopAction;

        [NonSerialized] readonly List<float> _lives = new List<float>();
        [NonSerialized] bool _playing, _emitting, _paused;
        [NonSerialized] float _time, _toEmit;
        // a particle system draws from its own seed, not from UnityEngine.Random
        [NonSerialized] readonly System.Random _random = new System.Random(0);

        static readonly HashSet<ParticleSystem> _all = new HashSet<ParticleSystem>();
        static ParticleSystem()
        {
            StandIn.Loop.Update += () => { foreach (var p in new List<ParticleSystem>(_all)) if (p) p.Tick(); };
            StandIn.Engine.ResetHooks += () => _all.Clear();
        }
        void OnEnable() { _all.Add(this); if (m_PlayOnAwake) Play(false); }
        void OnDisable() { _all.Remove(this); _lives.Clear(); _playing = _emitting = _paused = false; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => _playing && !_paused;
        public float time { get => _time; set => _time = value; }

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
            {
                if (p._paused) { p._paused = false; continue; }
                if (!p._emitting) { p._time = 0; p._toEmit = 0; }
                p._playing = p._emitting = true;
            }
        }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Systems(withChildren))
            {
                p._emitting = p._paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p._lives.Clear();
            }
        }
        public void Pause(bool withChildren = true) { foreach (var p in Systems(withChildren)) if (p._playing) p._paused = true; }
        public void Clear(bool withChildren = true) { foreach (var p in Systems(withChildren)) p._lives.Clear(); }
        public void Emit(int count)
        {
            // Each lifetime is drawn between the two constants whatever the curve mode, so a Curve
            // or TwoCurves lifetime is not evaluated as Unity would.
            for (int i = 0; i < count && _lives.Count < m_MaxParticles; i++)
                _lives.Add(m_StartLifetime.constantMin + (float)_random.NextDouble() * (m_StartLifetime.constantMax - m_StartLifetime.constantMin));
        }

        void Tick()
        {
            if (_paused || !gameObject.activeInHierarchy) return;
            float dt = (m_UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * m_SimulationSpeed;
            for (int i = _lives.Count - 1; i >= 0; i--)
                if ((_lives[i] -= dt) <= 0) _lives.RemoveAt(i);
            if (_emitting)
            {
                float step = m_Loop ? dt : Math.Max(0, Math.Min(dt, m_Duration - _time));
                _time += dt;
                if (m_EmissionEnabled)
                {
                    // Only the rate's upper constant is used here, so a rate given as two
                    // constants or a curve is read as that constant, unlike Unity.
                    _toEmit += step * m_RateOverTime.constantMax;
                    int n = (int)_toEmit;
                    _toEmit -= n;
                    Emit(n);
                }
                if (_time >= m_Duration)
                {
                    if (m_Loop) _time %= Math.Max(m_Duration, 1e-3f);
                    else { _time = m_Duration; _emitting = false; }
                }
            }
            if (_playing && !_emitting && _lives.Count == 0)
            {
                _playing = false;
                switch (m_StopAction)
                {
                    case ParticleSystemStopAction.Callback: StandIn.Engine.Send(gameObject, "OnParticleSystemStopped", null, true); break;
                    case ParticleSystemStopAction.Disable: gameObject.SetActive(false); break;
                    case ParticleSystemStopAction.Destroy: Destroy(gameObject); break;
                }
            }
        }
    }
}
