// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): element schedulers, run by the frame loop in milliseconds of simulated Time.time.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.UIElements
{
    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        void ExecuteLater(long delayMs);
    }

    sealed class Scheduler : IVisualElementScheduler
    {
        readonly VisualElement owner;
        internal Scheduler(VisualElement owner) { this.owner = owner; }
        public IVisualElementScheduledItem Execute(Action timerUpdateEvent) => new ScheduledItem(owner, timerUpdateEvent);

        static readonly List<ScheduledItem> items = new List<ScheduledItem>();
        static bool hooked;

        internal static long nowMs => (long)System.Math.Round(Engine.time * 1000.0);   // simulated Time.time, in ms

        internal static void add(ScheduledItem item)
        {
            if (!hooked) { Engine.uiUpdate += tick; hooked = true; }
            if (!items.Contains(item)) items.Add(item);
        }

        // Each frame: an item whose element is in a panel runs once its delay has passed since it was (re)scheduled;
        // a repeating item then waits its interval, the others are done. Items of elements outside a panel wait.
        static void tick()
        {
            long now = nowMs;
            foreach (ScheduledItem it in items.ToArray())
            {
                if (!it.active || it.element.panel == null || now - it.startMs < it.delayMs) continue;
                if (it.intervalMs > 0) { it.startMs = now; it.delayMs = it.intervalMs; }
                else { it.active = false; items.Remove(it); }
                try { it.action(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }
    }

    sealed class ScheduledItem : IVisualElementScheduledItem
    {
        internal readonly Action action;
        internal long startMs, delayMs, intervalMs;
        internal bool active = true;
        internal readonly VisualElement element;

        internal ScheduledItem(VisualElement element, Action action)
        {
            this.element = element;
            this.action = action;
            startMs = Scheduler.nowMs;
            Scheduler.add(this);
        }

        public IVisualElementScheduledItem StartingIn(long delayMs) { this.delayMs = delayMs; return this; }
        public IVisualElementScheduledItem Every(long intervalMs) { this.intervalMs = intervalMs; return this; }
        public void ExecuteLater(long delayMs)
        {
            startMs = Scheduler.nowMs;
            this.delayMs = delayMs;
            active = true;
            Scheduler.add(this);
        }
    }
}
