// Stand-in for DOTween (DG.Tweening): tweens, sequences and their timeline, advanced with the host's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum UpdateType { Normal, Late, Fixed, Manual }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    /// <summary>A timeline: delay, then `loops` runs of `duration`; Goto(t) renders any point of it and fires the callbacks crossed.</summary>
    public abstract class Tween
    {
        public TweenCallback onComplete, onKill, onStart, onUpdate, onStepComplete;
        public object id, target;
        internal float duration, delay, time, lastT = -1f, overshoot = 1.70158f, period;
        internal int loops = 1, doneLoops;
        internal LoopType loopType;
        internal UpdateType updateType;
        internal bool independent, active = true, playing = true, autoKill = true, started, complete;
        internal Sequence parent;
        internal Ease ease;
        internal AnimationCurve curve;
        internal EaseFunction easeFn;

        internal Tween() => TweenManager.roots.Add(this);
        internal float Full => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        internal virtual void Startup() { }
        internal abstract void Apply(float pos, int increment);
        internal virtual void Rewound() => Apply(0f, 0);
        internal virtual bool TargetDestroyed() => target is UnityEngine.Object o && o == null;
        internal virtual void Deactivate() { active = false; playing = false; }

        internal float EaseRatio(float pos)
        {
            if (duration <= 0f) return 1f;
            if (easeFn != null) return easeFn(pos, duration, overshoot, period);
            if (curve != null)
            {
                var keys = curve.keys;
                return curve.Evaluate(keys.Length == 0 ? pos / duration : keys[keys.Length - 1].time * pos / duration);
            }
            return Eases.Evaluate(ease, pos / duration, overshoot);
        }

        /// <summary>Renders total time t (delay included); t &lt; 0 rewinds to before the start.</summary>
        internal void Goto(float t)
        {
            float full = Full;
            t = t < 0f ? -1f : Math.Min(t, full);
            if (t == lastT) return;
            lastT = t;
            if (t < 0f) { time = 0f; doneLoops = 0; complete = false; if (started) Rewound(); return; }
            time = t;
            if (!started)
            {
                if (t <= delay && t < full) return;
                started = true;
                Startup();
                onStart?.Invoke();
            }
            float p = Math.Max(0f, t - delay);
            bool end = t >= full;
            int loop = end ? loops - 1 : duration > 0f ? (int)(p / duration) : 0;
            if (doneLoops > loop) doneLoops = loop;
            while (doneLoops < loop)
            {
                Render(doneLoops, duration);
                doneLoops++;
                if (loopType != LoopType.Yoyo) Rewound();
                onStepComplete?.Invoke();
            }
            Render(loop, end ? duration : p - loop * duration);
            onUpdate?.Invoke();
            if (end && !complete)
            {
                complete = true;
                onStepComplete?.Invoke();
                onComplete?.Invoke();
            }
            else if (!end) complete = false;
        }

        void Render(int loop, float lp) => Apply(loopType == LoopType.Yoyo && (loop & 1) == 1 ? duration - lp : lp,
            loopType == LoopType.Incremental ? loop : 0);
    }

    /// <summary>Moves one value: `apply(easedRatio, increment)` after `startup` captured the start.</summary>
    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float, int> apply;
        internal Tweener() => ease = DOTween.defaultEaseType;
        internal override void Startup() => startup?.Invoke();
        internal override void Apply(float pos, int increment) => apply?.Invoke(EaseRatio(pos), increment);
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween t)> kids = new();
        float lastStart, lastPos = -1f;
        internal Sequence() => ease = Ease.Linear;

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.parent != null) return this;
            TweenManager.roots.Remove(t);
            t.parent = this;
            if (t.loops < 0) t.loops = 1;
            int i = kids.Count;
            while (i > 0 && kids[i - 1].at > atPosition) i--;
            kids.Insert(i, (atPosition, t));
            lastStart = atPosition;
            duration = Math.Max(duration, atPosition + t.Full);
            return this;
        }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);
        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            float at = lastStart;
            Insert(atPosition, new Tweener { onComplete = callback });
            lastStart = at;
            return this;
        }

        internal override void Apply(float pos, int increment)
        {
            if (pos > 0f && ease != Ease.Linear) pos = EaseRatio(pos) * duration;
            bool forward = pos >= lastPos;
            lastPos = pos;
            var ks = kids.ToArray();
            for (int n = 0; n < ks.Length; n++)
            {
                var (at, t) = ks[forward ? n : ks.Length - 1 - n];
                if (t.active) t.Goto(pos - at);
            }
        }
        internal override void Rewound() => Apply(-1f, 0);
        internal override bool TargetDestroyed() { foreach (var k in kids) if (k.t.TargetDestroyed()) return true; return false; }
        internal override void Deactivate() { base.Deactivate(); foreach (var k in kids) k.t.Deactivate(); }
    }

    /// <summary>Root tweens, ticked by the frame hooks by their UpdateType (Manual ones only by ManualUpdate).</summary>
    internal static class TweenManager
    {
        internal static readonly List<Tween> roots = new();

        static TweenManager()
        {
            StandIn.Loop.Update += () => Tick(UpdateType.Normal, Time.deltaTime, Time.unscaledDeltaTime);
            StandIn.Loop.LateUpdate += () => Tick(UpdateType.Late, Time.deltaTime, Time.unscaledDeltaTime);
            StandIn.Loop.FixedStep += () => Tick(UpdateType.Fixed, Time.fixedDeltaTime, Time.fixedDeltaTime);
        }

        static void Tick(UpdateType type, float dt, float unscaledDt)
        {
            foreach (var t in roots.ToArray())
                if (t.updateType == type) Step(t, t.independent ? unscaledDt : dt);
        }

        internal static void Step(Tween t, float dt)
        {
            if (!t.active || t.parent != null || !t.playing) return;
            if (t.TargetDestroyed()) { Kill(t); return; }
            // The delta is added to the tween's time as it comes; this stub has no time scale,
            // unlike DOTween, which multiplies the delta by the tween's timeScale and the global
            // DOTween.timeScale before advancing it.
            t.Goto(t.time + dt);
            if (t.complete && t.active)
            {
                t.playing = false;
                if (t.autoKill) Kill(t);
            }
        }

        internal static void Kill(Tween t)
        {
            if (!t.active) return;
            t.Deactivate();
            roots.Remove(t);
            t.onKill?.Invoke();
        }

        internal static Tweener Make<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            T start = default;
            return new Tweener { target = target, duration = duration, startup = () => start = get(), apply = (r, inc) => set(lerp(start, end, inc + r)) };
        }
    }
}
