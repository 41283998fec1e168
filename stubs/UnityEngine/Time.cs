// Stand-in for Unity's Time (UnityEngine): scaled and unscaled time, advanced by the host's frames (StandIn.Engine.Step).
namespace UnityEngine
{
    public static class Time
    {
        static float _time, _unscaledTime, _deltaTime, _unscaledDeltaTime;
        internal static float _fixedAccumulator, _fixedTime;
        internal static bool _inFixed;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;

        public static float time => _inFixed ? _fixedTime : _time;
        public static float unscaledTime => _unscaledTime;
        /// <summary>
        /// This stub's value only moves when Advance steps a frame, whereas Unity's
        /// realtimeSinceStartup reads the real clock, even within a frame.
        /// </summary>
        public static float realtimeSinceStartup => _unscaledTime;
        public static float deltaTime => _inFixed ? fixedDeltaTime : _deltaTime;
        public static float unscaledDeltaTime => _unscaledDeltaTime;

        internal static void Advance(float dt)
        {
            _unscaledDeltaTime = dt;
            _unscaledTime += dt;
            _deltaTime = dt * timeScale;
            _time += _deltaTime;
        }

        internal static void Reset()
        {
            _time = _unscaledTime = _deltaTime = _unscaledDeltaTime = _fixedAccumulator = _fixedTime = 0f;
            timeScale = 1f; fixedDeltaTime = 0.02f; _inFixed = false;
        }
    }
}
