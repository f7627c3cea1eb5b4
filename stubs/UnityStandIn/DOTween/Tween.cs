// Stand-in for DOTween (DG.Tweening): tweens, tweeners and sequences. They interpolate over the player
// loop's time (DOTween's ticker) with real ease formulas, loops and delays, and fire their callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Plays tweens on a timeline. Tick waits out the delay. Goto then clamps time to the finite
    /// loops, applies the end of each loop crossed and the position inside the current one, and
    /// fires the update, step and complete callbacks. It kills a finished autoKill tween unless a
    /// Sequence owns it. A TweenerCore reads its start through its getter on its first step unless
    /// From set one, then eases and lerps. A Sequence keeps children sorted by start and moves each
    /// to its local time.
    /// </summary>
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// DOTween's LoopType also has Incremental, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    /// <summary>
    /// DOTween's RotateMode also has FastBeyond360 and LocalAxisAdd, which this stub lacks.
    /// </summary>
    public enum RotateMode { Fast, WorldAxisAdd }
    /// <summary>
    /// DOTween's LinkBehaviour also has pause, play, restart, complete and rewind options; this
    /// stub keeps only the two kill ones.
    /// </summary>
    public enum LinkBehaviour { KillOnDisable, KillOnDestroy }

    public abstract class Tween
    {
        internal object id, target;
        // The object that a shortcut tweens: the tween dies with it.
        internal UnityEngine.Object tweened;
        internal float delay, duration, elapsed;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease;
        internal bool autoKill = true, independentUpdate, active = true, playing = true, started, complete, completing;
        internal Sequence parent;
        internal GameObject link;
        internal LinkBehaviour linkBehaviour;
        internal TweenCallback onUpdate, onStepComplete, onComplete, onKill;

        // The length that a sequence gives it: delay, then every loop (an infinite one counts once).
        internal float FullLength => delay + duration * Math.Max(1, loops);

        internal abstract void Startup();
        // Puts the tween at a position inside one loop (0..duration).
        internal abstract void Apply(float position, int loop, bool fire);

        internal void Call(TweenCallback callback) { if (callback != null) UnityStandIn.Engine.Guard(() => callback()); }

        /// <summary>Moves the tween to a time after its delay, across loops, firing callbacks when asked.</summary>
        internal void Goto(float to, bool fire)
        {
            if (!active) return;
            if (!started) { started = true; Startup(); }
            if (to < 0f) to = 0f;
            if (loops >= 0) to = Math.Min(to, duration * loops);
            if (to < elapsed)
            {
                complete = false;
                completedLoops = duration <= 0f ? 0 : Math.Min((int)(to / duration), loops < 0 ? int.MaxValue : loops - 1);
            }
            elapsed = to;
            bool finished = duration <= 0f || loops >= 0 && to >= duration * loops;
            int done = finished ? Math.Max(loops, 1) : (int)(to / duration);
            int crossed = Math.Max(0, done - completedLoops);
            for (; completedLoops < done && active; completedLoops++) Apply(duration, completedLoops, fire);
            if (!finished) Apply(to - done * duration, done, fire);
            if (fire) Call(onUpdate);
            bool own = fire || completing;
            for (int i = 0; i < crossed && active; i++) if (own) Call(onStepComplete);
            if (finished && !complete && active)
            {
                complete = true;
                playing = false;
                if (own) Call(onComplete);
                if (autoKill && parent == null) Kill();
            }
        }

        internal void Tick(float dt)
        {
            if (!delayDone)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                delayDone = true;
                dt = elapsedDelay - delay;
            }
            Goto(elapsed + dt, true);
        }
        internal float elapsedDelay;
        internal bool delayDone;

        internal void DoComplete(bool withCallbacks)
        {
            if (!active || complete || loops < 0) return;
            completing = true;
            try { Goto(duration * loops, withCallbacks); }
            finally { completing = false; }
        }

        internal void Kill()
        {
            if (!active) return;
            active = false;
            playing = false;
            DOTween.Tweens.Remove(this);
            Call(onKill);
            if (this is Sequence s) foreach (var item in s.items) item.tween?.Kill();
        }

        internal bool Matches(object targetOrId) => targetOrId != null && (ReferenceEquals(target, targetOrId) || Equals(id, targetOrId));
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { ease = DOTween.defaultEaseType; }
    }

    /// <summary>A tweener of one value through a getter and a setter.</summary>
    public sealed class TweenerCore<T> : Tweener
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        internal T startValue, endValue;
        internal bool startSet;

        internal TweenerCore(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter; _setter = setter; this.endValue = endValue; this.duration = duration; _lerp = lerp;
        }

        internal override void Startup() { if (!startSet) { startValue = _getter(); startSet = true; } }

        internal override void Apply(float position, int loop, bool fire)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1) position = duration - position;
            float t = EaseManager.Evaluate(ease, position, duration);
            _setter(_lerp(startValue, endValue, t));
        }

        /// <summary>Makes it a FROM tween: it starts at the given value (set at once) and goes to its end value.</summary>
        public TweenerCore<T> From(T fromValue)
        {
            startValue = fromValue;
            startSet = true;
            _setter(fromValue);
            return this;
        }
    }

    public sealed class Sequence : Tween
    {
        internal struct Item { public float start; public Tween tween; public TweenCallback callback; }
        internal readonly List<Item> items = new List<Item>();
        private float _lastInsert, _lastPosition = -1f;
        private int _lastLoop = -1;

        internal Sequence() { ease = Ease.Linear; }

        private Sequence Add(float at, Tween t, TweenCallback callback)
        {
            if (t != null)
            {
                DOTween.Tweens.Remove(t);
                t.parent = this;
                t.playing = true;
                _lastInsert = at;
                duration = Math.Max(duration, at + t.FullLength);
            }
            else duration = Math.Max(duration, at);
            int i = items.Count;
            while (i > 0 && items[i - 1].start > at) i--;
            items.Insert(i, new Item { start = at, tween = t, callback = callback });
            return this;
        }

        public Sequence Append(Tween t) => Add(duration, t, null);
        public Sequence Join(Tween t) => Add(_lastInsert, t, null);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) => Add(duration, null, callback);

        internal override void Startup() { }

        internal override void Apply(float position, int loop, bool fire)
        {
            float t = ease == Ease.Linear || duration <= 0f ? position : EaseManager.Evaluate(ease, position, duration) * duration;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = duration - t;
            if (loop != _lastLoop)
            {
                // A new loop: a restart winds the nested tweens back to their start first.
                if (_lastLoop >= 0 && loopType == LoopType.Restart) { Rewind(); _lastPosition = -1f; }
                _lastLoop = loop;
            }
            if (t >= _lastPosition)
            {
                foreach (var item in items.ToArray())
                {
                    if (!active) return;
                    if (item.start > t) break;
                    if (item.callback != null) { if (item.start > _lastPosition && fire) Call(item.callback); }
                    else if (!item.tween.complete || t - item.start < item.tween.FullLength) GotoChild(item, t, fire);
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0; i--)
                    if (items[i].tween != null && items[i].tween.started && items[i].start < _lastPosition) GotoChild(items[i], t, false);
            }
            // Back at the start, the callbacks at 0 fire again on the way forward.
            _lastPosition = t <= 0f && t < _lastPosition ? -1f : t;
        }

        private static void GotoChild(Item item, float t, bool fire)
        {
            float local = Math.Min(t - item.start, item.tween.FullLength) - item.tween.delay;
            if (local < 0f && !item.tween.started) return;
            item.tween.Goto(local, fire);
        }

        private void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
                if (items[i].tween != null && items[i].tween.started) items[i].tween.Goto(0f, false);
        }
    }
}
