// Stand-in for DOTween (DG.Tweening): tweens and sequences, advanced by the stand-in engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // A tween plays as soon as it is made (from the next tween update), is killed when it completes unless SetAutoKill(false),
    // waits its delay once, and runs its loops (-1: forever). Time is counted without the delay; values are set through setters.
    public abstract class Tween
    {
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal float delay;
        internal Ease easeType = Ease.OutQuad;
        internal bool autoKill = true;
        internal TweenCallback onComplete;
        internal GameObject link;                 // SetLink: killed when this GameObject is destroyed
        internal UnityEngine.Object target;       // shortcut target: killed when it is destroyed (DOTween's safe mode)
        internal Sequence sequenceParent;         // nested tweens are driven by their sequence
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isBackwards;
        internal bool isComplete;
        internal bool startupDone;
        internal float elapsedDelay;
        internal double elapsed;

        internal Tween()
        {
            TweenManager.add(this);
        }

        internal double fullDuration => loops < 0 ? double.PositiveInfinity : (double)duration * Math.Max(loops, 1);

        internal float delayedLength => delay + (float)(loops < 0 ? duration : fullDuration);

        // Captures start values (from the getter or the target), once, when the tween is first rendered.
        internal abstract void startup();

        // Renders the given time within the given loop (already mirrored for Yoyo).
        internal abstract void render(int loop, float local, bool update);

        internal virtual void kill()
        {
            active = false;
            isPlaying = false;
        }

        internal virtual void rewound() { }

        internal void update(float dt)
        {
            if ((!ReferenceEquals(link, null) && link == null) || (!ReferenceEquals(target, null) && target == null))
            {
                kill();
                return;
            }
            if (!isPlaying)
                return;
            if (!isBackwards && elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay)
                    return;
                dt = elapsedDelay - delay;
            }
            moveTo(elapsed + (isBackwards ? -dt : dt), true);
            if (active && isBackwards && elapsed <= 0)
                isPlaying = false;
        }

        // Moves to a time (0 .. full duration), renders it and fires OnComplete when the end is reached.
        internal void moveTo(double to, bool update)
        {
            if (!active)
                return;
            double total = fullDuration;
            to = Math.Max(0, Math.Min(to, total));
            elapsed = to;
            int loop;
            float local;
            if (duration <= 0 || to >= total)
            {
                loop = loops < 0 ? 0 : Math.Max(loops, 1) - 1;
                local = duration;
            }
            else
            {
                loop = (int)Math.Floor(to / duration);
                local = (float)(to - (double)loop * duration);
            }
            if (loopType == LoopType.Yoyo && (loop & 1) == 1)
                local = duration - local;
            try
            {
                if (!startupDone)
                {
                    startupDone = true;
                    startup();
                }
                render(loop, local, update);
            }
            catch (Exception e)
            {
                // As DOTween's safe mode: a tween whose target or setter fails is killed.
                Debug.LogWarning("DOTween: a tween was killed because its target or setter failed: " + e);
                kill();
                return;
            }
            if (!active)
                return;
            bool wasComplete = isComplete;
            isComplete = to >= total;
            if (isComplete && !wasComplete)
            {
                if (sequenceParent == null)
                    isPlaying = false;
                if (update || sequenceParent == null)
                    call(onComplete);
                if (autoKill && sequenceParent == null && active)
                    kill();
            }
        }

        internal static void call(TweenCallback callback)
        {
            if (callback == null)
                return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }
    }

    // A tween of one value: the setter gets the eased fraction of the way from the start to the end value.
    public class Tweener : Tween
    {
        internal Action onStartup;
        internal Action<float> apply;

        internal Tweener(float duration, Action onStartup, Action<float> apply)
        {
            this.duration = duration;
            this.onStartup = onStartup;
            this.apply = apply;
        }

        internal override void startup() => onStartup?.Invoke();

        internal override void render(int loop, float local, bool update)
        {
            apply(EaseManager.evaluate(easeType, local, duration));
        }
    }

    // A timeline of tweens and callbacks. Tweens are rendered when the playhead passes over them; callbacks fire when
    // the playhead passes their time while playing forward.
    public sealed class Sequence : Tween
    {
        struct Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        bool sorted = true;
        float lastTweenTime;
        float lastPosition = -1;
        int lastLoop;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void insert(float time, Tween t)
        {
            t.sequenceParent = this;
            t.isPlaying = false;
            add(new Item { time = time, tween = t });
            lastTweenTime = time;
            duration = Math.Max(duration, time + t.delayedLength);
        }

        internal void appendTween(Tween t) => insert(duration, t);

        internal void joinTween(Tween t) => insert(lastTweenTime, t);

        internal void insertCallback(float time, TweenCallback callback)
        {
            add(new Item { time = time, callback = callback });
            duration = Math.Max(duration, time);
        }

        internal void appendInterval(float interval)
        {
            duration += interval;
        }

        void add(Item item)
        {
            if (items.Count > 0 && items[items.Count - 1].time > item.time)
                sorted = false;
            items.Add(item);
        }

        internal override void startup() { }

        internal override void rewound()
        {
            lastPosition = -1;
        }

        internal override void kill()
        {
            base.kill();
            foreach (Item item in items)
            {
                if (item.tween != null)
                    item.tween.kill();
            }
        }

        internal override void render(int loop, float local, bool update)
        {
            if (!sorted)
            {
                // Stable by time, so callbacks at one time fire in the order they were added.
                Item[] byTime = items.ToArray();
                int[] order = new int[byTime.Length];
                for (int i = 0; i < order.Length; i++)
                    order[i] = i;
                Array.Sort(order, (a, b) => byTime[a].time != byTime[b].time ? byTime[a].time.CompareTo(byTime[b].time) : a.CompareTo(b));
                items.Clear();
                foreach (int i in order)
                    items.Add(byTime[i]);
                sorted = true;
            }
            float position = EaseManager.evaluate(easeType, local, duration) * duration;
            if (loop != lastLoop)
            {
                if (loopType == LoopType.Restart)
                {
                    if (update && loop > lastLoop)
                        renderRange(lastPosition, duration, update);
                    lastPosition = -1;
                }
                lastLoop = loop;
            }
            renderRange(lastPosition, position, update);
            lastPosition = position;
        }

        void renderRange(float from, float to, bool update)
        {
            bool forward = to >= from;
            float lo = Math.Min(from, to), hi = Math.Max(from, to);
            for (int k = 0; k < items.Count && active; k++)
            {
                Item item = items[forward ? k : items.Count - 1 - k];
                if (item.callback != null)
                {
                    if (update && forward && item.time > from && item.time <= to)
                        call(item.callback);
                    continue;
                }
                if (item.time > hi || item.time + item.tween.delayedLength < lo)
                    continue;
                item.tween.moveTo(to - item.time - item.tween.delay, update);
            }
        }
    }

    static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.tweenUpdate += update;
        }

        internal static void add(Tween t) => tweens.Add(t);

        // Tweens made during this update start with the next one.
        static void update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && t.sequenceParent == null)
                    t.update(dt);
            }
            tweens.RemoveAll(t => !t.active || t.sequenceParent != null);
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(duration, () => from = getter(), f => setter(from + (endValue - from) * f));
        }

        // The virtual tween: from and to are given.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return new Tweener(duration, null, f => setter(startValue + (endValue - startValue) * f));
        }

        public static Sequence Sequence()
        {
            return new DG.Tweening.Sequence();
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Tweener t = new Tweener(delay, null, f => { });
            t.easeType = Ease.Linear;
            t.onComplete = callback;
            return t;
        }
    }
}
