// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): events, callback registration and dispatch (trickle down, at target, bubble up).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase : IDisposable
    {
        internal bool propagationStopped;
        internal virtual bool bubbles => true;
        public void StopPropagation() { propagationStopped = true; }
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        public static T GetPooled() => new T();
    }

    public class ClickEvent : EventBase<ClickEvent> { }
    public class MouseUpEvent : EventBase<MouseUpEvent> { }
    public class PointerDownEvent : EventBase<PointerDownEvent> { }
    public class WheelEvent : EventBase<WheelEvent> { }
    public class GeometryChangedEvent : EventBase<GeometryChangedEvent> { internal override bool bubbles => false; }
    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent> { }
    public class NavigationMoveEvent : EventBase<NavigationMoveEvent>
    {
        public enum Direction { None, Left, Up, Right, Down, Next, Previous }
        public Direction direction { get; internal set; }
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; private set; }
        public T newValue { get; private set; }
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue) => new ChangeEvent<T> { previousValue = previousValue, newValue = newValue };
    }

    public abstract class CallbackEventHandler
    {
        sealed class Registration
        {
            public Type type; public Delegate original; public Action<EventBase> invoke; public TrickleDown phase;
        }
        List<Registration> callbacks;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null) throw new ArgumentException("callback parameter is null");
            callbacks ??= new List<Registration>();
            foreach (Registration r in callbacks)
                if (r.type == typeof(TEventType) && r.phase == useTrickleDown && r.original.Equals(callback)) return;
            callbacks.Add(new Registration { type = typeof(TEventType), original = callback, invoke = e => callback((TEventType)e), phase = useTrickleDown });
        }

        internal bool hasCallback(Type eventType)
        {
            if (callbacks == null) return false;
            foreach (Registration r in callbacks) if (r.type == eventType) return true;
            return false;
        }

        // Runs this handler's callbacks for evt in the given phase; an exception out of a callback is logged, as Unity does.
        internal void invokeCallbacks(EventBase evt, TrickleDown phase)
        {
            if (callbacks == null) return;
            foreach (Registration r in callbacks.ToArray())
            {
                if (r.type != evt.GetType() || r.phase != phase) continue;
                try { r.invoke(evt); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        // What the element itself does with an event that reaches it (Button clicks, Toggle flips), before its callbacks.
        internal virtual void defaultAction(EventBase evt) { }
    }

    static class EventDispatch
    {
        // Sends evt to target: trickle-down callbacks from the root to the target, then the target's own handling,
        // then bubble-up callbacks from the target to the root. Events are dispatched only inside a panel, as in Unity.
        internal static void send(VisualElement target, EventBase evt)
        {
            if (target.panel == null) return;
            var path = new List<VisualElement>();
            for (VisualElement e = target; e != null; e = e.hierarchyParent) path.Add(e);
            for (int i = path.Count - 1; i >= 1 && !evt.propagationStopped; i--) path[i].invokeCallbacks(evt, TrickleDown.TrickleDown);
            if (evt.propagationStopped) return;
            target.defaultAction(evt);
            target.invokeCallbacks(evt, TrickleDown.TrickleDown);
            target.invokeCallbacks(evt, TrickleDown.NoTrickleDown);
            if (!evt.bubbles) return;
            for (int i = 1; i < path.Count && !evt.propagationStopped; i++)
            {
                path[i].defaultAction(evt);
                path[i].invokeCallbacks(evt, TrickleDown.NoTrickleDown);
            }
        }
    }
}
