// Stand-in for DOTween (DG.Tweening): the Ease enum and its easing curves.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    internal static class Eases
    {
        /// <summary>Eased ratio for x in [0,1]. Each family is defined by its In curve; Out and InOut mirror it.</summary>
        internal static float Evaluate(Ease e, float x, float overshoot)
        {
            if (e == Ease.Unset) e = DOTween.defaultEaseType;
            if (e == Ease.INTERNAL_Zero) return 0f;
            // Flash, InFlash, OutFlash, InOutFlash and INTERNAL_Custom come out linear here,
            // unlike DOTween, which gives the Flash eases their own flashing curves.
            if (e < Ease.InSine || e > Ease.InOutBounce) return x;
            int family = (e - Ease.InSine) / 3, kind = (e - Ease.InSine) % 3;
            return kind == 0 ? In(family, x, overshoot)
                : kind == 1 ? 1f - In(family, 1f - x, overshoot)
                : x < 0.5f ? In(family, 2f * x, overshoot) / 2f : 1f - In(family, 2f - 2f * x, overshoot) / 2f;
        }

        static float In(int family, float x, float s)
        {
            switch (family)
            {
                case 0: return 1f - MathF.Cos(x * MathF.PI / 2f);
                case 1: case 2: case 3: case 4: return MathF.Pow(x, family + 1);
                case 5: return x <= 0f ? 0f : MathF.Pow(2f, 10f * x - 10f);
                case 6: return 1f - MathF.Sqrt(Math.Max(0f, 1f - x * x));
                case 7: return x <= 0f || x >= 1f ? x : -MathF.Pow(2f, 10f * x - 10f) * MathF.Sin((10f * x - 10.75f) * (2f * MathF.PI / 3f));
                case 8: return x * x * ((s + 1f) * x - s);
                default: return 1f - BounceOut(1f - x);
            }
        }

        static float BounceOut(float x)
        {
            const float n = 7.5625f, d = 2.75f;
            if (x < 1f / d) return n * x * x;
            if (x < 2f / d) { x -= 1.5f / d; return n * x * x + 0.75f; }
            if (x < 2.5f / d) { x -= 2.25f / d; return n * x * x + 0.9375f; }
            x -= 2.625f / d; return n * x * x + 0.984375f;
        }
    }
}
