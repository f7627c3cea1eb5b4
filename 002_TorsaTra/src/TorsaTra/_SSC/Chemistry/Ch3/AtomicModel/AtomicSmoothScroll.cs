/*
 * Gives a ScrollRect eased mouse-wheel scrolling: OnScroll moves a clamped target, and LateUpdate
 * glides the content toward that target until it arrives. OnBeginDrag hands motion back to the
 * ScrollRect's own drag. OnEnable must have cached _sr before any wheel input counts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    [RequireComponent(typeof(ScrollRect))]
    public class AtomicSmoothScroll : MonoBehaviour, IScrollHandler, IBeginDragHandler
    {
        [Range(20f, 400f)] public float wheelStep = 110f;
        [Range(2f, 30f)] public float smoothness = 12f;

        ScrollRect _sr;
        float _target;
        bool _active;

        void OnEnable()
        {
            _sr = GetComponent<ScrollRect>();
            _active = false;
            if (!_sr) return;
            _sr.scrollSensitivity = 0f;   // the native ScrollRect.OnScroll would stack on top
            _sr.movementType = ScrollRect.MovementType.Clamped;
            _sr.inertia = true;
            _sr.decelerationRate = 0.1f;  // stop fast: a wheel tick is not a flick
        }

        /// <summary>
        /// The scrollable distance is content height minus viewport height, floored at 0: content
        /// 1200 tall in a 500 viewport gives 700.
        /// </summary>
        float Range()
        {
            float vh = _sr.viewport != null ? _sr.viewport.rect.height
                                            : ((RectTransform)transform).rect.height;
            return Mathf.Max(0f, _sr.content.rect.height - vh);
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (!_sr || !_sr.content) return;
            float range = Range();
            if (range <= 0f) return;

            if (!_active) _target = _sr.content.anchoredPosition.y;  // start from where it actually is
            _active = true;
            _sr.velocity = Vector2.zero;                              // one owner of the content's motion
            // Each wheel notch moves the target by wheelStep: a target of 300 with a delta of 1
            // and a step of 110 becomes 190.
            _target = Mathf.Clamp(_target - eventData.scrollDelta.y * wheelStep, 0f, range);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _active = false;   // a real drag wins immediately and owns the motion
        }

        void LateUpdate()
        {
            if (!_active || !_sr || !_sr.content) return;
            var rt = _sr.content;
            var p = rt.anchoredPosition;
            // The target is clamped again every frame in case the content or viewport size changes
            // mid-glide.
            _target = Mathf.Clamp(_target, 0f, Range());
            // Closing 1 - e^(-smoothness·dt) of the gap each frame keeps the motion independent of
            // frame rate: at 12 and 1/60 s that is about 18%. Unscaled time keeps the glide moving
            // when timeScale is 0.
            p.y = Mathf.Lerp(p.y, _target, 1f - Mathf.Exp(-smoothness * Time.unscaledDeltaTime));
            // Snapping once within half a unit ends the glide instead of easing toward the target
            // forever.
            if (Mathf.Abs(p.y - _target) < 0.5f) { p.y = _target; _active = false; }
            rt.anchoredPosition = p;
        }
    }
}
