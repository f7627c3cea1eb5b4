// Stand-in for DOTween (DG.Tweening): the DOTween and DOVirtual entry points, the tween settings and
// control extensions, and the engine that ticks every running tween once a frame of the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandIn;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static readonly List<Tween> Tweens = new List<Tween>();
        internal static Ease defaultEaseType = Ease.OutQuad;

        static DOTween()
        {
            Engine.FrameTickers.Add(Tick);
            Engine.ResetHooks += () => Tweens.Clear();
        }

        internal static T Register<T>(T t) where T : Tween { Tweens.Add(t); return t; }

        private static void Tick()
        {
            foreach (var t in Tweens.ToArray())
            {
                if (!t.active) continue;
                if (t.link is object && (t.link == null || t.linkBehaviour == LinkBehaviour.KillOnDisable && !t.link.activeInHierarchy)
                    || t.tweened is object && t.tweened == null)
                {
                    t.Kill();
                    continue;
                }
                if (!t.playing) continue;
                // A setter that throws is reported as the script's exception, and its tween ends.
                try { t.Tick(t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime); }
                catch (Exception ex) { Engine.Report(ex); t.Kill(); }
            }
        }

        private static readonly Func<float, float, float, float> LerpFloat = Mathf.LerpUnclamped;
        internal static TweenerCore<float> Make(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            Register(new TweenerCore<float>(getter, setter, endValue, duration, LerpFloat));
        internal static TweenerCore<Vector2> Make(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration, Func<Vector2, Vector2, float, Vector2> lerp = null) =>
            Register(new TweenerCore<Vector2>(getter, setter, endValue, duration, lerp ?? Vector2.LerpUnclamped));
        internal static TweenerCore<Vector3> Make(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, Func<Vector3, Vector3, float, Vector3> lerp = null) =>
            Register(new TweenerCore<Vector3>(getter, setter, endValue, duration, lerp ?? Vector3.LerpUnclamped));
        internal static TweenerCore<Color> Make(Func<Color> getter, Action<Color> setter, Color endValue, float duration) =>
            Register(new TweenerCore<Color>(getter, setter, endValue, duration, Color.LerpUnclamped));

        public static Sequence Sequence() => Register(new Sequence());

        public static TweenerCore<float> To(Func<float> getter, Action<float> setter, float endValue, float duration) => Make(getter, setter, endValue, duration);
        public static TweenerCore<int> To(Func<int> getter, Action<int> setter, int endValue, float duration) =>
            Register(new TweenerCore<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t)));

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in Tweens.ToArray())
                if (t.active && t.Matches(targetOrId)) { if (complete) t.DoComplete(false); t.Kill(); n++; }
            return n;
        }

        public static int KillAll()
        {
            int n = 0;
            foreach (var t in Tweens.ToArray()) { t.Kill(); n++; }
            return n;
        }

        public static int Complete(object targetOrId)
        {
            int n = 0;
            foreach (var t in Tweens.ToArray())
                if (t.active && !t.complete && t.Matches(targetOrId)) { t.DoComplete(false); n++; }
            return n;
        }

        public static bool IsTweening(object targetOrId) => Tweens.Exists(t => t.active && t.Matches(targetOrId));
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            return DOTween.Make(() => value, v => { value = v; onVirtualUpdate(v); }, to, duration);
        }

        // The callback fires when the interval ends; by default a delayed call ignores Time.timeScale.
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = DOTween.Sequence().AppendInterval(delay);
            s.onStepComplete = callback;
            s.independentUpdate = ignoreTimeScale;
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        /// <summary>
        /// A loop count below -1 is stored as given here, whereas DOTween turns it into -1 (endless
        /// loops); in both, 0 becomes 1. The overload below does the same.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null && !t.started) t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && !t.started) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; }
            return t;
        }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && !t.started) t.delay = delay; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.independentUpdate = isIndependentUpdate; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { if (t != null) t.autoKill = autoKillOnCompletion; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour = LinkBehaviour.KillOnDestroy) where T : Tween
        {
            if (t != null) { t.link = gameObject; t.linkBehaviour = behaviour; }
            return t;
        }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.DoComplete(false);
            t.Kill();
        }
        public static void Complete(this Tween t, bool withCallbacks = false) => t?.DoComplete(withCallbacks);
        public static bool IsActive(this Tween t) => t != null && t.active;
        /// <summary>
        /// DOTween returns a coroutine (a YieldInstruction) from this; here it is a
        /// CustomYieldInstruction that stops waiting once the tween completes or is killed.
        /// </summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitForCompletionInstruction(t);

        private sealed class WaitForCompletionInstruction : CustomYieldInstruction
        {
            private readonly Tween _tween;
            public WaitForCompletionInstruction(Tween tween) { _tween = tween; }
            public override bool keepWaiting => _tween != null && _tween.active && !_tween.complete;
        }
    }
}
