/*
 * Two pointer-driven UI helpers. MolarityBoat is dragged within its parent rect; dropping it
 * within reach of target plays a tip animation that calls onTip partway. Any other drop, and the
 * end of a tip, calls onSnap, and Update then springs the boat back to its position at
 * initialisation. MolarityHold reports whether a press is held and for how long, clearing on
 * pointer up, exit or disable.
 */
using System;
using System.Collections;
using System.Linq;
using Mathf = UnityEngine.Mathf;
using Vector2 = UnityEngine.Vector2;
using Time = UnityEngine.Time;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DG.Tweening;
using TMPro;

namespace WellaLio.Chemistry.ChapterSix
{
    public class MolarityBoat : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform target;
        public float reach = 120;
        public System.Action onTip, onGrab, onSnap;
        /// <summary>
        /// Both locked and Busy block a new drag; Busy is true only while the tip coroutine runs.
        /// </summary>
        public bool locked;
        public bool Busy { get; private set; }
        public bool Hovering { get; private set; }
        RectTransform rt, parentRt;
        Vector2 home, vel, grab;
        bool dragging, init;
        float angle;

        /// <summary>
        /// Init runs lazily so Home and Position work before Awake; home is the anchored position
        /// at that moment.
        /// </summary>
        void Init()
        {
            if (init) return;
            init = true;
            rt = (RectTransform)transform;
            parentRt = (RectTransform)rt.parent;
            home = rt.anchoredPosition;
        }
        void Awake() { Init(); }
        public Vector2 Home { get { Init(); return home; } }
        public Vector2 Position { get { Init(); return rt.anchoredPosition; } }

        /// <summary>
        /// Stopping coroutines cancels a tip in progress, so its remaining callbacks are not
        /// called.
        /// </summary>
        public void ResetPose()
        {
            Init(); StopAllCoroutines();
            Busy = dragging = Hovering = false; vel = Vector2.zero; angle = 0f;
            rt.anchoredPosition = home; rt.localRotation = Quaternion.identity;
        }
        public void OnBeginDrag(PointerEventData e)
        {
            Init();
            if (locked || Busy) return;
            dragging = true; vel = Vector2.zero;
            Vector2 p;
            // grab keeps the pointer-to-object offset so the boat does not jump under the pointer.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, e.position, e.pressEventCamera, out p))
                grab = rt.anchoredPosition - p;
            if (onGrab != null) onGrab();
        }
        public void OnDrag(PointerEventData e)
        {
            if (!dragging) return;
            Vector2 p;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, e.position, e.pressEventCamera, out p))
                rt.anchoredPosition = p + grab;
        }
        public void OnEndDrag(PointerEventData e)
        {
            if (!dragging) return;
            dragging = false;
            if (target != null && Vector2.Distance(rt.anchoredPosition, target.anchoredPosition) < reach) { StartCoroutine(Tip()); return; }
            if (onSnap != null) onSnap();
        }
        /// <summary>
        /// Runs on unscaled time in three phases. It eases out to the target over 0.22 s while
        /// tilting to -62 degrees, wobbles between -62 and -68 for 0.5 s, then rights itself over
        /// 0.2 s.
        /// </summary>
        IEnumerator Tip()
        {
            Busy = true; Hovering = false;
            var start = rt.anchoredPosition; var end = target.anchoredPosition;
            float a0 = angle;
            float t = 0;
            while (t < 1)
            {
                t += Time.unscaledDeltaTime / 0.22f;
                float k = Mathf.Clamp01(t), eased = 1 - (1 - k) * (1 - k);
                rt.anchoredPosition = Vector2.Lerp(start, end, eased);
                angle = Mathf.Lerp(a0, -62f, eased); rt.localRotation = Quaternion.Euler(0, 0, angle);
                yield return null;
            }
            if (onTip != null) onTip();
            t = 0;
            while (t < 0.5f)
            {
                t += Time.unscaledDeltaTime;
                rt.localRotation = Quaternion.Euler(0, 0, -62f - Mathf.Abs(Mathf.Sin(t * 28f)) * 6f);
                yield return null;
            }
            // angle is not written during the wobble, so a1 is the -62 from the first phase.
            float a1 = angle;
            t = 0;
            while (t < 1) { t += Time.unscaledDeltaTime / 0.2f; angle = Mathf.Lerp(a1, 0, Mathf.Clamp01(t)); rt.localRotation = Quaternion.Euler(0, 0, angle); yield return null; }
            vel = Vector2.zero; Busy = false;
            if (onSnap != null) onSnap();
        }
        void Update()
        {
            if (!init || Busy) return;
            // Capping dt at 0.033 s keeps a long frame from overshooting the spring.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.033f);
            if (dragging)
            {
                Hovering = target != null && Vector2.Distance(rt.anchoredPosition, target.anchoredPosition) < reach;
                angle = Mathf.Lerp(angle, Hovering ? -24f : 0f, 1 - Mathf.Exp(-12f * dt));
                rt.localRotation = Quaternion.Euler(0, 0, angle);
            }
            else
            {
                Hovering = false;
                angle = Mathf.Lerp(angle, 0, 1 - Mathf.Exp(-14f * dt)); rt.localRotation = Quaternion.Euler(0, 0, angle);
                Vector2 d = home - rt.anchoredPosition;
                if (d.sqrMagnitude > 0.04f || vel.sqrMagnitude > 0.04f)
                {
                    // A damped spring: acceleration is 240 times the offset from home and velocity
                    // decays by exp(-9·dt); once both fall below 0.2 units it snaps exactly home.
                    vel += d * 240f * dt; vel *= Mathf.Exp(-9f * dt);
                    rt.anchoredPosition += vel * dt;
                }
                else rt.anchoredPosition = home;
            }
        }
    }
    public class MolarityHold : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public bool interactable = true;
        public bool Held { get; private set; }
        public float HeldTime { get; private set; }
        /// <summary>
        /// Each frame adds at most 0.05 s, so a stalled frame cannot jump the hold time.
        /// </summary>
        void Update() { if (Held) HeldTime += Mathf.Min(Time.unscaledDeltaTime, 0.05f); }
        public void OnPointerDown(PointerEventData e) { if (!interactable) return; Held = true; HeldTime = 0; }
        public void OnPointerUp(PointerEventData e) { Release(); }
        public void OnPointerExit(PointerEventData e) { Release(); }
        void OnDisable() { Release(); }
        public void Release() { Held = false; HeldTime = 0; }
        /// <summary>
        /// Unlike a pointer down, Press leaves HeldTime as it was.
        /// </summary>
        public void Press() { if (!interactable) return; Held = true; }
    }
}
