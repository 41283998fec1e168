// Stand-in for DOTween (DG.Tweening): the shortcut extensions the game calls (Transform, SpriteRenderer, CanvasGroup, TMP_Text).
using System;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static readonly Func<float, float, float, float> LerpF = Mathf.LerpUnclamped;
        static readonly Func<Vector3, Vector3, float, Vector3> LerpV = Vector3.LerpUnclamped;

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
            => TweenManager.Make(t, () => t.localScale, v => t.localScale = v, endValue, duration, LerpV);

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
            => TweenManager.Make(t, () => t.localPosition, v => t.localPosition = snapping ? Round(v) : v, endValue, duration, LerpV);

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false)
            => TweenManager.Make(t, () => t.localPosition.x, x => { var p = t.localPosition; p.x = snapping ? MathF.Round(x) : x; t.localPosition = p; }, endValue, duration, LerpF);

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false)
            => TweenManager.Make(t, () => t.localPosition.y, y => { var p = t.localPosition; p.y = snapping ? MathF.Round(y) : y; t.localPosition = p; }, endValue, duration, LerpF);

        /// <summary>Fast: shortest way per axis; FastBeyond360: the full euler difference; *AxisAdd: adds endValue to the start rotation.</summary>
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion q0 = Quaternion.identity;
            Vector3 e0 = Vector3.zero, change = endValue;
            return new Tweener
            {
                target = t, duration = duration,
                startup = () =>
                {
                    q0 = t.localRotation; e0 = q0.eulerAngles;
                    if (mode == RotateMode.Fast) change = new Vector3(Wrap(endValue.x - e0.x), Wrap(endValue.y - e0.y), Wrap(endValue.z - e0.z));
                    else if (mode == RotateMode.FastBeyond360) change = endValue - e0;
                },
                apply = (r, inc) => t.localRotation = mode == RotateMode.LocalAxisAdd ? q0 * Quaternion.Euler(change * (inc + r))
                    : mode == RotateMode.WorldAxisAdd ? Quaternion.Euler(change * (inc + r)) * q0
                    : Quaternion.Euler(e0 + change * (inc + r)),
            };
        }

        /// <summary>Shakes localPosition through `vibrato` per second random points around the start (fading if fadeOut), ending back on it.</summary>
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3[] pts = null;
            return new Tweener
            {
                target = t, duration = duration, ease = Ease.Linear,
                startup = () =>
                {
                    int n = Math.Max(1, (int)(vibrato * duration));
                    pts = new Vector3[n + 2];
                    pts[0] = pts[n + 1] = t.localPosition;
                    float angle = UnityEngine.Random.Range(0f, 360f);
                    for (int i = 1; i <= n; i++)
                    {
                        if (i > 1) angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
                        float s = fadeOut ? strength * (n + 1 - i) / n : strength, rad = angle * Mathf.Deg2Rad;
                        pts[i] = pts[0] + new Vector3(MathF.Cos(rad) * s, MathF.Sin(rad) * s, 0f);
                    }
                },
                apply = (r, inc) =>
                {
                    float f = Math.Clamp(r, 0f, 1f) * (pts.Length - 1);
                    int i = Math.Min((int)f, pts.Length - 2);
                    var v = Vector3.LerpUnclamped(pts[i], pts[i + 1], f - i);
                    t.localPosition = snapping ? Round(v) : v;
                },
            };
        }

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) => Alpha(r, () => r.color, c => r.color = c, endValue, duration);
        public static Tweener DOFade(this TMP_Text text, float endValue, float duration) => Alpha(text, () => text.color, c => text.color = c, endValue, duration);
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
            => TweenManager.Make(g, () => g.alpha, a => g.alpha = a, endValue, duration, LerpF);

        static Tweener Alpha(object target, Func<Color> get, Action<Color> set, float endValue, float duration)
            => TweenManager.Make(target, () => get().a, a => { var c = get(); c.a = a; set(c); }, endValue, duration, LerpF);

        static float Wrap(float a) { a %= 360f; return a > 180f ? a - 360f : a < -180f ? a + 360f : a; }
        static Vector3 Round(Vector3 v) => new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z));
    }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>DOTween's path data; the game only imports this namespace (Broker.cs).</summary>
    public class Path { }
}
