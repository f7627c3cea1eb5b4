// Stand-in for UnityEngine.UIElements (UI Toolkit): a real element tree (hierarchy, names, class lists,
// queries, styles kept as set) with event callbacks that trickle down and bubble up. Nothing is laid out
// or drawn: layout rectangles stay empty.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }

    public class VisualElement : Focusable
    {
        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly List<string> _classes = new List<string>();
        internal readonly List<(Type type, Delegate callback, TrickleDown phase)> callbacks = new List<(Type, Delegate, TrickleDown)>();
        private bool _enabledSelf = true;

        public VisualElement()
        {
            style = new InlineStyle();
            transform = new ElementTransform();
            schedule = new Scheduler(this);
        }

        public string name { get; set; } = "";
        public VisualElement parent { get; private set; }
        public int childCount => _children.Count;
        public virtual VisualElement contentContainer => this;
        public VisualElement this[int index] => _children[index];
        public IStyle style { get; }
        public IResolvedStyle resolvedStyle => new ResolvedStyle(this);
        public ITransform transform { get; }
        public IVisualElementScheduler schedule { get; }
        public object userData { get; set; }
        public string tooltip { get; set; } = "";
        public PickingMode pickingMode { get; set; } = PickingMode.Position;
        public Rect layout => default;
        public Rect contentRect => default;
        public Rect worldBound => default;
        public Rect localBound => default;

        // Visible unless it or an ancestor is hidden by its style.
        public bool visible
        {
            // Only this element's own inline visibility is read, so a child of a hidden parent
            // still reads true; Unity's visible follows the resolved visibility, which is
            // inherited.
            get => style.visibility.value != Visibility.Hidden;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// Settable here; in Unity enabledSelf is read-only and changes through SetEnabled.
        /// </summary>
        public bool enabledSelf { get => _enabledSelf; set => _enabledSelf = value; }
        public bool enabledInHierarchy => _enabledSelf && (parent == null || parent.enabledInHierarchy);
        public void SetEnabled(bool value) => _enabledSelf = value;

        // ---- hierarchy ----
        public void Add(VisualElement child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            contentContainer.HierarchyInsert(contentContainer._children.Count, child);
        }
        internal void HierarchyInsert(int index, VisualElement child)
        {
            child.parent?._children.Remove(child);
            child.parent = this;
            _children.Insert(Math.Min(index, _children.Count), child);
        }
        public void Insert(int index, VisualElement child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            contentContainer.HierarchyInsert(index, child);
        }
        public void Remove(VisualElement child)
        {
            var host = contentContainer;
            if (child == null || child.parent != host) throw new ArgumentException("This VisualElement is not my child");
            host._children.Remove(child);
            child.parent = null;
        }
        public void RemoveAt(int index) => Remove(contentContainer._children[index]);
        public void RemoveFromHierarchy() { parent?._children.Remove(this); parent = null; }
        public void Clear()
        {
            var host = contentContainer;
            foreach (var c in host._children) c.parent = null;
            host._children.Clear();
        }
        public IEnumerable<VisualElement> Children() => contentContainer._children.ToArray();
        public int IndexOf(VisualElement element) => contentContainer._children.IndexOf(element);
        public VisualElement ElementAt(int index) => contentContainer._children[index];
        public bool Contains(VisualElement child)
        {
            for (var e = child; e != null; e = e.parent) if (e == this) return true;
            return false;
        }
        public void BringToFront() { if (parent != null) { parent._children.Remove(this); parent._children.Add(this); } }
        public void SendToBack() { if (parent != null) { parent._children.Remove(this); parent._children.Insert(0, this); } }
        public void MarkDirtyRepaint() { }

        internal IEnumerable<VisualElement> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in _children) foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        // ---- class list ----
        public void AddToClassList(string className) { if (!_classes.Contains(className)) _classes.Add(className); }
        public void RemoveFromClassList(string className) => _classes.Remove(className);
        public bool ClassListContains(string cls) => _classes.Contains(cls);
        public void ToggleInClassList(string className) { if (!_classes.Remove(className)) _classes.Add(className); }
        public void EnableInClassList(string className, bool enable) { if (enable) AddToClassList(className); else RemoveFromClassList(className); }
        public void ClearClassList() => _classes.Clear();
        public IEnumerable<string> GetClasses() => _classes.ToArray();

        // ---- events ----
        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => callbacks.Add((typeof(TEventType), callback, useTrickleDown));
        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            int i = callbacks.FindIndex(c => c.type == typeof(TEventType) && Equals(c.callback, callback) && c.phase == useTrickleDown);
            if (i >= 0) callbacks.RemoveAt(i);
        }

        // Sends an event to this element: down from the root (trickle-down callbacks), at the target,
        // then back up (bubbling callbacks), until a callback stops its propagation.
        public void SendEvent(EventBase e)
        {
            e.target = this;
            var path = new List<VisualElement>();
            for (var p = parent; p != null; p = p.parent) path.Insert(0, p);
            foreach (var p in path) if (!e.isPropagationStopped) p.Invoke(e, TrickleDown.TrickleDown);
            if (!e.isPropagationStopped) { Invoke(e, TrickleDown.TrickleDown); Invoke(e, TrickleDown.NoTrickleDown); }
            // Here a stopped propagation skips the default action, which runs before bubbling, and
            // isDefaultPrevented is never consulted; in Unity PreventDefault is what cancels
            // ExecuteDefaultAction, which runs after the event has bubbled up.
            if (!e.isPropagationStopped) ExecuteDefaultAction(e);
            if (e.bubbles) for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--) path[i].Invoke(e, TrickleDown.NoTrickleDown);
        }
        private void Invoke(EventBase e, TrickleDown phase)
        {
            e.currentTarget = this;
            foreach (var (type, callback, p) in callbacks.ToArray())
                if (p == phase && type == e.GetType() && !e.isImmediatePropagationStopped)
                    UnityStandIn.Engine.Guard(() => callback.DynamicInvoke(e));
        }
        protected virtual void ExecuteDefaultAction(EventBase evt) { }

        public override string ToString() => GetType().Name + " " + name;

        // ---- nested types ----
        public interface IVisualElementScheduler
        {
            IVisualElementScheduledItem Execute(Action updateEvent);
        }

        private sealed class Scheduler : IVisualElementScheduler
        {
            private readonly VisualElement _owner;
            public Scheduler(VisualElement owner) { _owner = owner; }
            public IVisualElementScheduledItem Execute(Action updateEvent) => new ScheduledItem(_owner, updateEvent);
        }

        // A scheduled callback runs on the player loop: once after its delay, or every interval.
        private sealed class ScheduledItem : IVisualElementScheduledItem
        {
            private readonly Action _action;
            private long _delay, _every = -1;
            private float _next;
            private bool _active;
            public VisualElement element { get; }
            public ScheduledItem(VisualElement owner, Action action) { element = owner; _action = action; Resume(); }
            public bool isActive => _active;
            public IVisualElementScheduledItem StartingIn(long delayMs) { _delay = delayMs; _next = Time.unscaledTime + delayMs / 1000f; return this; }
            public IVisualElementScheduledItem Every(long intervalMs) { _every = intervalMs; return this; }
            public void Pause() { _active = false; UnityStandIn.Engine.FrameTickers.Remove(Tick); }
            public void Resume()
            {
                if (_active) return;
                _active = true;
                _next = Time.unscaledTime + _delay / 1000f;
                UnityStandIn.Engine.FrameTickers.Add(Tick);
            }
            public void ExecuteLater(long delayMs) { _delay = delayMs; Pause(); Resume(); }
            private void Tick()
            {
                if (Time.unscaledTime < _next) return;
                if (_every < 0) Pause(); else _next = Time.unscaledTime + _every / 1000f;
                _action();
            }
        }
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        void Pause();
        void Resume();
        void ExecuteLater(long delayMs);
    }

    public abstract class Focusable : CallbackEventHandler
    {
        public bool focusable { get; set; }
        /// <summary>
        /// Empty: focus does not move and no focus events are sent, while Unity's Focus gives the
        /// element keyboard focus.
        /// </summary>
        public void Focus() { }
        public void Blur() { }
    }

    public abstract class CallbackEventHandler : IEventHandler { }

    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
        Vector3 scale { get; set; }
    }

    internal sealed class ElementTransform : ITransform
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 scale { get; set; } = Vector3.one;
    }

    // Queries: by name and/or class, of a type, over the element and its descendants.
    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
            => Query<T>(e, name, classes).First();
        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) => Q<VisualElement>(e, name, classes);
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
            => new UQueryBuilder<T>(e, name, classes);
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes) => Query<VisualElement>(e, name, classes);
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement _root;
        private readonly string _name;
        private readonly string[] _classes;
        public UQueryBuilder(VisualElement root, string name, string[] classes) { _root = root; _name = name; _classes = classes ?? new string[0]; }

        private IEnumerable<T> Matches()
        {
            var name = _name;
            var classes = _classes;
            return _root == null ? Enumerable.Empty<T>() : _root.SelfAndDescendants().OfType<T>()
                .Where(x => (string.IsNullOrEmpty(name) || x.name == name) && classes.All(x.ClassListContains));
        }
        public T First() => Matches().FirstOrDefault();
        public static implicit operator T(UQueryBuilder<T> query) => query.First();
        public T Last() => Matches().LastOrDefault();
        public List<T> ToList() => Matches().ToList();
        public void ForEach(Action<T> funcCall) { foreach (var x in Matches().ToList()) funcCall(x); }
        public UQueryBuilder<T> Name(string name) => new UQueryBuilder<T>(_root, name, _classes);
        public UQueryBuilder<T> Class(string className) => new UQueryBuilder<T>(_root, _name, _classes.Concat(new[] { className }).ToArray());
    }
}
