// Stand-in for UnityEngine.UIElements (UI Toolkit): events and their callbacks.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public bool bubbles { get; protected set; } = true;
        public long timestamp { get; } = (long)(Time.realtimeSinceStartup * 1000);
        internal bool isPropagationStopped, isImmediatePropagationStopped;
        public bool isDefaultPrevented { get; private set; }
        public void StopPropagation() => isPropagationStopped = true;
        public void StopImmediatePropagation() { isPropagationStopped = true; isImmediatePropagationStopped = true; }
        public void PreventDefault() => isDefaultPrevented = true;
        public void Dispose() { }
    }

    public interface IEventHandler { }

    // Which handler holds each pointer: the one that captured it last, until it releases it.
    public static class PointerCaptureHelper
    {
        private static readonly Dictionary<int, IEventHandler> Captures = new Dictionary<int, IEventHandler>();
        public static void CapturePointer(this IEventHandler handler, int pointerId) => Captures[pointerId] = handler;
        public static void ReleasePointer(this IEventHandler handler, int pointerId)
        {
            if (Captures.TryGetValue(pointerId, out var holder) && holder == handler) Captures.Remove(pointerId);
        }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// Each call builds a new event and Dispose does nothing, so no event is pooled or reused;
        /// Unity hands events out of a pool and takes them back on Dispose.
        /// </summary>
        public static T GetPooled() => new T();
    }

    public class ClickEvent : EventBase<ClickEvent>
    {
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; } = 1;
        public int pointerId { get; set; }
    }

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Vector3 deltaPosition { get; set; }
        public int button { get; set; }
        public int pressedButtons { get; set; }
        public int pointerId { get; set; }
        public string pointerType { get; set; } = "mouse";
    }

    public class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public class PointerEnterEvent : PointerEventBase<PointerEnterEvent> { public PointerEnterEvent() { bubbles = false; } }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public GeometryChangedEvent() { bubbles = false; }
        public Rect oldRect { get; set; }
        public Rect newRect { get; set; }
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }
}
