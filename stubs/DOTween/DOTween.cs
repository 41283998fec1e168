// Stand-in for DOTween (DG.Tweening): the DOTween entry points and the tween control/settings extensions.
using System.Collections;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static bool useSmoothDeltaTime;
        public static Ease defaultEaseType = Ease.OutQuad;

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenManager.Make(null, () => getter(), v => setter(v), endValue, duration, Mathf.LerpUnclamped);
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.IsActive() || t.parent != null) return;
            if (complete && t.loops >= 0) t.Goto(t.Full);
            TweenManager.Kill(t);
        }

        public static void Complete(this Tween t)
        {
            if (!t.IsActive() || t.parent != null || t.loops < 0) return;
            t.Goto(t.Full);
            if (t.complete && t.active) { t.playing = false; if (t.autoKill) TweenManager.Kill(t); }
        }

        public static T Play<T>(this T t) where T : Tween { if (t.IsActive()) t.playing = true; return t; }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (!t.IsActive() || t.parent != null) return;
            if (changeDelayTo >= 0f) t.delay = changeDelayTo;
            t.Goto(-1f);
            if (!includeDelay) t.Goto(t.delay);
            t.playing = true;
        }


        /// <summary>Advances the tween by hand (unscaled delta for tweens set to independent update).</summary>
        public static void ManualUpdate(this Tween t, float deltaTime, float unscaledDeltaTime)
        {
            if (t.IsActive()) TweenManager.Step(t, t.independent ? unscaledDeltaTime : deltaTime);
        }

        /// <summary>Yield it from a coroutine: waits until the tween completes or is killed.</summary>
        public static IEnumerator WaitForCompletion(this Tween t) { while (t.IsActive() && !t.complete) yield return null; }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; t.easeFn = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween { t.curve = curve; t.easeFn = null; return t; }
        public static T SetEase<T>(this T t, EaseFunction f) where T : Tween { t.easeFn = f; t.curve = null; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t.parent == null) { t.loops = loops == 0 ? 1 : loops < 0 && t.duration <= 0f ? 1 : loops; t.loopType = loopType; }
            return t;
        }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t.SetUpdate(UpdateType.Normal, isIndependentUpdate);
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            t.updateType = updateType; t.independent = isIndependentUpdate; return t;
        }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
