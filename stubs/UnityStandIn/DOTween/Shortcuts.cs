// Stand-in for DOTween (DG.Tweening): the shortcut tweens on Transform, RectTransform, CanvasGroup and
// Material. Each tween has its object as target, so DOKill and DOTween.Kill(target) find it, and it dies with it.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static T On<T>(Object target, T t) where T : Tween { t.target = target; t.tweened = target; return t; }

        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration) =>
            On(target, DOTween.Make(() => target.position, v => target.position = v, endValue, duration));
        public static TweenerCore<Vector3> DOMoveX(this Transform target, float endValue, float duration) =>
            On(target, DOTween.Make(() => target.position, v => { var p = target.position; p.x = v.x; target.position = p; }, new Vector3(endValue, 0f, 0f), duration, AxisX));
        public static TweenerCore<Vector3> DOMoveY(this Transform target, float endValue, float duration) =>
            On(target, DOTween.Make(() => target.position, v => { var p = target.position; p.y = v.y; target.position = p; }, new Vector3(0f, endValue, 0f), duration, AxisY));
        public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            On(target, DOTween.Make(() => target.localPosition, v => target.localPosition = v, endValue, duration));

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration) =>
            On(target, DOTween.Make(() => target.localScale, v => target.localScale = v, endValue, duration));
        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static TweenerCore<Vector3> DOScaleX(this Transform target, float endValue, float duration) =>
            On(target, DOTween.Make(() => target.localScale, v => { var s = target.localScale; s.x = v.x; target.localScale = s; }, new Vector3(endValue, 0f, 0f), duration, AxisX));
        public static TweenerCore<Vector3> DOScaleY(this Transform target, float endValue, float duration) =>
            On(target, DOTween.Make(() => target.localScale, v => { var s = target.localScale; s.y = v.y; target.localScale = s; }, new Vector3(0f, endValue, 0f), duration, AxisY));
        public static TweenerCore<Vector3> DOScaleZ(this Transform target, float endValue, float duration) =>
            On(target, DOTween.Make(() => target.localScale, v => { var s = target.localScale; s.z = v.z; target.localScale = s; }, new Vector3(0f, 0f, endValue), duration, AxisZ));

        // One-axis tweens move that axis alone; the setters write only it.
        private static Vector3 AxisX(Vector3 a, Vector3 b, float t) { a.x = Mathf.LerpUnclamped(a.x, b.x, t); return a; }
        private static Vector3 AxisY(Vector3 a, Vector3 b, float t) { a.y = Mathf.LerpUnclamped(a.y, b.y, t); return a; }
        private static Vector3 AxisZ(Vector3 a, Vector3 b, float t) { a.z = Mathf.LerpUnclamped(a.z, b.z, t); return a; }

        // Fast: each Euler angle turns the short way to its end. WorldAxisAdd: the end value is a turn added around the world axes.
        public static TweenerCore<Vector3> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.WorldAxisAdd)
            {
                Quaternion? from = null;
                return On(target, DOTween.Make(() => Vector3.zero, v => target.rotation = Quaternion.Euler(v) * (from ??= target.rotation), endValue, duration));
            }
            // Any other mode, FastBeyond360 and LocalAxisAdd among them, takes this short-way path
            // here, whereas DOTween turns past 360 degrees for FastBeyond360 and adds the turn
            // around the local axes for LocalAxisAdd.
            return On(target, DOTween.Make(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, ShortAngles));
        }
        /// <summary>
        /// DOTween's DOLocalRotate also takes a RotateMode; this one has no mode parameter and
        /// turns each angle the short way.
        /// </summary>
        public static TweenerCore<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            On(target, DOTween.Make(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, ShortAngles));
        private static Vector3 ShortAngles(Vector3 a, Vector3 b, float t) => new Vector3(
            a.x + Mathf.DeltaAngle(a.x, b.x) * t, a.y + Mathf.DeltaAngle(a.y, b.y) * t, a.z + Mathf.DeltaAngle(a.z, b.z) * t);

        // The scale swings around its start value with the punch, vibrato half swings fading to nothing; elasticity
        // is how far (0..1) it swings past the start the other way.
        public static TweenerCore<Vector3> DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            // DOTween gives vibrato a default of 10 and elasticity a default of 1; here both must
            // be passed, and the shape is this fading sine.
            elasticity = Mathf.Clamp01(elasticity);
            return On(target, DOTween.Make(() => target.localScale, v => target.localScale = v, punch, duration, (start, p, t) =>
            {
                float swing = Mathf.Sin(t * Mathf.Max(1, vibrato) * Mathf.PI);
                if (swing < 0f) swing *= elasticity;
                return start + p * (swing * (1f - t));
            }).SetEase(Ease.Linear));
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOComplete(this Component target) => DOTween.Complete(target);
        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);

        public static TweenerCore<Color> DOColor(this Material target, Color endValue, float duration) =>
            On(target, DOTween.Make(() => target.color, v => target.color = v, endValue, duration));
    }

    public static partial class DOTweenModuleUI
    {
        public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration) =>
            ShortcutExtensions.On(target, DOTween.Make(() => target.alpha, v => target.alpha = v, endValue, duration));

        public static TweenerCore<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            ShortcutExtensions.On(target, DOTween.Make(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration));
        public static TweenerCore<Vector2> DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            ShortcutExtensions.On(target, DOTween.Make(() => target.anchoredPosition, v => { var p = target.anchoredPosition; p.x = v.x; target.anchoredPosition = p; },
                new Vector2(endValue, 0f), duration, (a, b, t) => new Vector2(Mathf.LerpUnclamped(a.x, b.x, t), a.y)));
        public static TweenerCore<Vector2> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) =>
            ShortcutExtensions.On(target, DOTween.Make(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration));
    }
}
