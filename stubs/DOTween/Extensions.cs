// Stand-in for DOTween (DG.Tweening): settings, control and shortcut extension methods.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// DOTween also has SetEase overloads taking an overshoot, an amplitude and period, or an
        /// AnimationCurve. This stub has only this one.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
                t.easeType = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && t.active)
                t.loops = loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && t.active)
            {
                t.loops = loops;
                t.loopType = loopType;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active)
                t.delay = delay;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null && t.active)
                t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (t != null && t.active)
                t.link = gameObject;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
                t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s.active && t != null && t.active && t.sequenceParent == null)
                s.appendTween(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s.active && t != null && t.active && t.sequenceParent == null)
                s.joinTween(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s.active)
                s.appendInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s.active && callback != null)
                s.insertCallback(s.duration, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s.active && callback != null)
                s.insertCallback(atPosition, callback);
            return s;
        }
    }

    // Control calls act on live tweens that are not inside a sequence (as in DOTween, which ignores them otherwise).
    public static class TweenExtensions
    {
        static bool controllable(Tween t) => t != null && t.active && t.sequenceParent == null;

        public static T Play<T>(this T t) where T : Tween
        {
            if (controllable(t) && (t.isBackwards ? t.elapsed > 0 : !t.isComplete))
                t.isPlaying = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (controllable(t))
                t.isPlaying = false;
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (!controllable(t))
                return;
            t.isBackwards = false;
            if (!t.isComplete)
                t.isPlaying = true;
        }

        public static void PlayBackwards(this Tween t)
        {
            if (!controllable(t))
                return;
            t.isBackwards = true;
            if (t.elapsed > 0)
                t.isPlaying = true;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!controllable(t))
                return;
            if (complete && t.loops >= 0)
            {
                t.autoKill = false;
                t.moveTo(t.fullDuration, false);
            }
            t.kill();
        }

        // Back to the start, paused; the delay is waited again if includeDelay.
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (!controllable(t))
                return;
            t.isPlaying = false;
            if (includeDelay)
                t.elapsedDelay = 0;
            t.moveTo(0, false);
            t.isComplete = false;
            t.rewound();
        }

        // Jumps to a time (without the delay); plays from there if andPlay, else pauses.
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!controllable(t))
                return;
            t.elapsedDelay = t.delay;
            t.isPlaying = false;
            t.moveTo(to, false);
            if (andPlay && t.active && !t.isComplete)
                t.isPlaying = true;
        }

        /// <summary>
        /// This is internal and takes no arguments here, whereas DOTween's Restart is public and
        /// takes includeDelay and changeDelayTo. This one always waits the delay again, through
        /// Rewind's default.
        /// </summary>
        internal static void Restart(this Tween t)
        {
            t.Rewind();
            t.isBackwards = false;
            t.isPlaying = true;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active)
                return 0;
            if (!includeLoops)
                return t.duration;
            return t.loops < 0 ? float.PositiveInfinity : (float)t.fullDuration;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = default;
            return targeted(new Tweener(duration, () => from = target.position, f => target.position = snap(from + (endValue - from) * f, snapping)), target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = default;
            return targeted(new Tweener(duration, () => from = target.localPosition, f => target.localPosition = snap(from + (endValue - from) * f, snapping)), target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return targeted(new Tweener(duration, () => from = target.localScale, f => target.localScale = from + (endValue - from) * f), target);
        }

        public static Tweener DOColor(this Light target, Color endValue, float duration)
        {
            Color from = default;
            return targeted(new Tweener(duration, () => from = target.color, f => target.color = new Color(
                from.r + (endValue.r - from.r) * f, from.g + (endValue.g - from.g) * f,
                from.b + (endValue.b - from.b) * f, from.a + (endValue.a - from.a) * f)), target);
        }

        static readonly System.Random shakeRandom = new System.Random();

        // Shakes localPosition through vibrato points a second, each a random offset within strength (shrinking if fadeOut),
        // and ends where it started. Linear in time unless an ease is set.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            // The randomness and randomnessMode arguments are not read here. Each point is an
            // independent uniform draw per axis, whereas DOTween uses randomness to limit how far
            // each new shake direction turns from the previous one.
            Vector3 start = default;
            Vector3[] points = null;
            Tweener t = new Tweener(duration,
                () =>
                {
                    start = target.localPosition;
                    int n = Math.Max(2, (int)(vibrato * duration));
                    points = new Vector3[n];
                    for (int i = 0; i < n - 1; i++)
                    {
                        float scale = fadeOut ? (float)(n - 1 - i) / (n - 1) : 1f;
                        points[i] = start + new Vector3(
                            strength.x * scale * (float)(shakeRandom.NextDouble() * 2 - 1),
                            strength.y * scale * (float)(shakeRandom.NextDouble() * 2 - 1),
                            strength.z * scale * (float)(shakeRandom.NextDouble() * 2 - 1));
                    }
                    points[n - 1] = start;
                },
                f =>
                {
                    float s = Math.Clamp(f, 0f, 1f) * points.Length;
                    int i = Math.Min((int)s, points.Length - 1);
                    Vector3 prev = i == 0 ? start : points[i - 1];
                    target.localPosition = snap(prev + (points[i] - prev) * Math.Min(s - i, 1f), snapping);
                });
            t.easeType = Ease.Linear;
            return targeted(t, target);
        }

        static Tweener targeted(Tweener t, UnityEngine.Object target)
        {
            t.target = target;
            return t;
        }

        static Vector3 snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v;
        }
    }
}
