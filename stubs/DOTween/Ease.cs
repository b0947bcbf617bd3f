// Stand-in for DOTween (DG.Tweening): the ease and loop enums and the easing curves.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's Ease also has Flash, InFlash, OutFlash, InOutFlash and internal values after
    /// InOutBounce. This stub stops at InOutBounce.
    /// </summary>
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
        InBounce, OutBounce, InOutBounce,
    }

    /// <summary>
    /// DOTween's LoopType also has Incremental, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    public enum ShakeRandomnessMode { Full, Harmonic }

    static class EaseManager
    {
        /// <summary>
        /// Back always uses this overshoot and Elastic a fixed 0.3 period. Unlike DOTween, this
        /// stub offers no SetEase overload that takes an overshoot, amplitude or period.
        /// </summary>
        const float overshoot = 1.70158f;

        // The eased fraction (0 at the start, 1 at the end; Back and Elastic go beyond) for a time within the duration.
        public static float evaluate(Ease ease, float time, float duration)
        {
            float t = duration > 0 ? Math.Clamp(time / duration, 0f, 1f) : 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - MathF.Cos(t * MathF.PI / 2);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1);
                case Ease.InQuad: return inPow(t, 2);
                case Ease.Unset:
                case Ease.OutQuad: return outPow(t, 2);
                case Ease.InOutQuad: return inOutPow(t, 2);
                case Ease.InCubic: return inPow(t, 3);
                case Ease.OutCubic: return outPow(t, 3);
                case Ease.InOutCubic: return inOutPow(t, 3);
                case Ease.InQuart: return inPow(t, 4);
                case Ease.OutQuart: return outPow(t, 4);
                case Ease.InOutQuart: return inOutPow(t, 4);
                case Ease.InQuint: return inPow(t, 5);
                case Ease.OutQuint: return outPow(t, 5);
                case Ease.InOutQuint: return inOutPow(t, 5);
                case Ease.InExpo: return t == 0 ? 0 : MathF.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t == 1 ? 1 : 1 - MathF.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t == 0 || t == 1) return t;
                    return t < 0.5f ? 0.5f * MathF.Pow(2, 20 * t - 10) : 1 - 0.5f * MathF.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1 - MathF.Sqrt(1 - t * t);
                case Ease.OutCirc: return MathF.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5f ? 0.5f * (1 - MathF.Sqrt(1 - 4 * t * t)) : 0.5f * (MathF.Sqrt(1 - (2 * t - 2) * (2 * t - 2)) + 1);
                case Ease.InElastic: return t == 0 || t == 1 ? t : -MathF.Pow(2, 10 * (t - 1)) * MathF.Sin((t - 1.075f) * (2 * MathF.PI) / 0.3f);
                case Ease.OutElastic: return t == 0 || t == 1 ? t : MathF.Pow(2, -10 * t) * MathF.Sin((t - 0.075f) * (2 * MathF.PI) / 0.3f) + 1;
                case Ease.InOutElastic:
                    return t < 0.5f ? 0.5f * evaluate(Ease.InElastic, 2 * t, 1) : 0.5f + 0.5f * evaluate(Ease.OutElastic, 2 * t - 1, 1);
                case Ease.InBack: return t * t * ((overshoot + 1) * t - overshoot);
                case Ease.OutBack: { float u = t - 1; return u * u * ((overshoot + 1) * u + overshoot) + 1; }
                case Ease.InOutBack:
                    return t < 0.5f ? 0.5f * evaluate(Ease.InBack, 2 * t, 1) : 0.5f + 0.5f * evaluate(Ease.OutBack, 2 * t - 1, 1);
                case Ease.InBounce: return 1 - outBounce(1 - t);
                case Ease.OutBounce: return outBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1 - outBounce(1 - 2 * t)) : 0.5f * outBounce(2 * t - 1) + 0.5f;
            }
            return t;
        }

        static float inPow(float t, int p) => MathF.Pow(t, p);
        static float outPow(float t, int p) => 1 - MathF.Pow(1 - t, p);
        static float inOutPow(float t, int p) => t < 0.5f ? 0.5f * MathF.Pow(2 * t, p) : 1 - 0.5f * MathF.Pow(2 - 2 * t, p);

        static float outBounce(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
