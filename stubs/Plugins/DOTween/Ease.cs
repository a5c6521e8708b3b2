// Stand-in for DOTween's Ease and LoopType (DG.Tweening): the easing curves that shape a tween's progress.
using System;

namespace DG.Tweening
{
    // In the library's order, so a serialized ease keeps its meaning.
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    // The curves, shared with the HOTween stand-in. Each family is written as its "In" curve; "Out" mirrors it
    // and "InOut" runs the "In" half then the "Out" half. Back and Elastic take the overshoot (amplitude).
    internal static class EaseMath
    {
        internal const float DefaultOvershoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            if (ease <= Ease.Linear) return t;
            int family = (ease - Ease.InSine) / 3;
            switch ((ease - Ease.InSine) % 3)
            {
                case 0: return In(family, t, overshoot);
                case 1: return 1f - In(family, 1f - t, overshoot);
                default:
                    if (family == 8) overshoot *= 1.525f;
                    return t < 0.5f ? In(family, t * 2f, overshoot) * 0.5f : 1f - In(family, 2f - t * 2f, overshoot) * 0.5f;
            }
        }

        static float In(int family, float t, float s)
        {
            switch (family)
            {
                case 0: return 1f - (float)Math.Cos(t * Math.PI * 0.5);
                case 1: return t * t;
                case 2: return t * t * t;
                case 3: return t * t * t * t;
                case 4: return t * t * t * t * t;
                case 5: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case 7:
                {
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    const double period = 0.3;
                    double a = Math.Max(1f, s);
                    double phase = period / (2 * Math.PI) * Math.Asin(1 / a);
                    return (float)(-a * Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1 - phase) * 2 * Math.PI / period));
                }
                case 8: return t * t * ((s + 1f) * t - s);
                default: return 1f - OutBounce(1f - t);
            }
        }

        static float OutBounce(float t)
        {
            const float k = 7.5625f, d = 2.75f;
            if (t < 1f / d) return k * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return k * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return k * t * t + 0.9375f; }
            t -= 2.625f / d;
            return k * t * t + 0.984375f;
        }
    }
}
