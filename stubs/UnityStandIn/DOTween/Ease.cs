// Stand-in for DOTween (DG.Tweening): the Ease types and their formulas (the classic easing equations).
using System;

namespace DG.Tweening
{
    /// <summary>
    /// Unlike DOTween's enum, this one has no Flash eases and no internal values.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    internal static class EaseManager
    {
        private const float Overshoot = 1.70158f;
        private const float HalfPi = (float)(Math.PI / 2), Pi = (float)Math.PI, TwoPi = (float)(Math.PI * 2);

        internal static float Evaluate(Ease ease, float time, float duration) =>
            duration <= 0f ? 1f : Evaluate(ease, Math.Max(0f, Math.Min(1f, time / duration)));

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Unset: return Evaluate(DOTween.defaultEaseType == Ease.Unset ? Ease.OutQuad : DOTween.defaultEaseType, t);
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return 1f + u * u * u * u * u; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f : ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f) / 2f;
                case Ease.InElastic: return Elastic(t, 0.3f, true);
                case Ease.OutElastic: return Elastic(t, 0.3f, false);
                case Ease.InOutElastic:
                    return t < 0.5f ? Elastic(2f * t, 0.45f, true) / 2f : 0.5f + Elastic(2f * t - 1f, 0.45f, false) / 2f;
                case Ease.InBack: return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((Overshoot + 1f) * u + Overshoot) + 1f; }
                case Ease.InOutBack:
                {
                    const float s = Overshoot * 1.525f;
                    float u = 2f * t;
                    if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
                    u -= 2f;
                    return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
                }
                case Ease.InBounce: return 1f - BounceOut(1f - t);
                case Ease.OutBounce: return BounceOut(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
                default: return t;
            }
        }

        // An elastic curve with the default amplitude (the overshoot value) and the given period.
        private static float Elastic(float t, float period, bool easeIn)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float a = Overshoot, s = period / TwoPi * (float)Math.Asin(1f / a);
            if (easeIn)
            {
                float u = t - 1f;
                return -(a * (float)Math.Pow(2, 10 * u) * (float)Math.Sin((u - s) * TwoPi / period));
            }
            return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * TwoPi / period) + 1f;
        }

        private static float BounceOut(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
