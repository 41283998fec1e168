// Stand-in host API: the frame loop's hooks, for the library stand-ins that tick with the frames (tweens, physics, audio).
using System;

namespace StandIn
{
    public static class Loop
    {
        /// <summary>After the behaviours' FixedUpdate, once per fixed step (physics moves bodies and raises its callbacks here).</summary>
        public static event Action FixedStep;
        /// <summary>After the behaviours' Update, before coroutines resume.</summary>
        public static event Action Update;
        /// <summary>After the behaviours' LateUpdate.</summary>
        public static event Action LateUpdate;
        /// <summary>When the host stops (application quit), after OnApplicationQuit.</summary>
        public static event Action Quit;

        internal static void RaiseFixedStep() => FixedStep?.Invoke();
        internal static void RaiseUpdate() => Update?.Invoke();
        internal static void RaiseLateUpdate() => LateUpdate?.Invoke();
        internal static void RaiseQuit() => Quit?.Invoke();
    }
}
