/*
 * Shows a one-time onboarding overlay that covers the screen except for a padded rectangle around
 * a target UI element, and places an animated tap or click icon near that rectangle. When enabled,
 * it waits 0.4 seconds and then checks a PlayerPrefs key; it calls Show only if that key does not
 * hold 1, and CloseAndMarkSeen writes the 1. Show measures the hole in the root canvas's local
 * space and resets the smoothing state. LateUpdate then eases the hole in from the full canvas
 * over enterDuration, and after that SmoothDamps each edge toward the target. ApplyHole draws the
 * hole as four scrim rects placed around it, and a click outside the hole closes the overlay and
 * marks it seen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Utilities
{
    public class FocusOnboardingOnce : MonoBehaviour, IPointerClickHandler
    {
        [Header("Root")]
        [SerializeField] private GameObject panelRoot;
        [SerializeField] private Canvas rootCanvas;
        
        [Header("Once (per scene)")]
        [SerializeField] private string onboardingId = "MainFocus";      // GameplayA/B 같은 씬도 이름으로 구분 가능
        /// <summary>
        /// When false, the key leaves out the scene, so closing the overlay in one scene hides it
        /// in every scene that uses the same id.
        /// </summary>
        [SerializeField] private bool showOncePerScene = true;           // true면 "씬마다 1회"
        
        [Header("Canvas Sorting (independent prefab)")]
        [SerializeField] private bool overrideSorting = true;            // Awake에서 강제 적용
        [SerializeField] private int sortingOrder = 999;
        
        [Header("Platform")]
        [SerializeField] private PlatformOverride platformOverride = PlatformOverride.Auto;

        [Header("Focus Target")]
        [SerializeField] private RectTransform target;
        /// <summary>
        /// Added in root-canvas local units on every side of the target, before the edges are
        /// clamped to the canvas rect.
        /// </summary>
        [SerializeField] private float padding = 18f;
        /// <summary>
        /// When false, targetHole and iconTargetAnchored keep the values Show computed, even after
        /// SetTarget changes the target.
        /// </summary>
        [SerializeField] private bool followTarget = true;

        [Header("Focus Motion (follow)")]
        [SerializeField, Tooltip("Lower = snappier. Typical 0.10 ~ 0.25")]
        private float focusSmoothTime = 0.16f;

        [Header("Platform Icon (tap/click)")]
        [SerializeField] private RectTransform iconRect;
        [SerializeField] private Image iconImage;
        [SerializeField] private Sprite pcSprite;
        [SerializeField] private Sprite androidSprite;

        [Header("Icon Math Animation Preset")]
        [SerializeField] private IconAnimPreset iconAnim = IconAnimPreset.Auto; // Auto=Android:Touch / PC:Click

        [Header("Enter Ease (only on Show)")]
        [SerializeField] private bool animateFromScreenEdgesOnShow = true;
        [SerializeField] private float enterDuration = 0.45f;
        [SerializeField] private AnimationCurve enterEase = AnimationCurve.EaseInOut(0, 0, 1, 1);
        /// <summary>
        /// Sets the icon's anchoredPosition to zero in Show, so both the enter lerp and the later
        /// SmoothDamp start from the canvas anchor point.
        /// </summary>
        [SerializeField] private bool iconStartFromCenter = true;

        [Header("Scrim Rects (4 Images)")]
        [SerializeField] private RectTransform top, bottom, left, right;

        [Header("Close on background click")]
        [SerializeField] private bool closeOnBackgroundClick = true;
        /// <summary>
        /// The inside test uses the currently drawn hole, not the target hole.
        /// </summary>
        [SerializeField] private bool ignoreClicksInsideHole = true;

        [Header("Icon Motion (follow)")]
        [SerializeField] private Vector2 iconOffset = new Vector2(0f, -80f);
        [SerializeField, Tooltip("Lower = snappier. Typical 0.10 ~ 0.25")]
        private float iconMoveSmoothTime = 0.14f;

        [Header("Icon Tuning (presets)")]
        [SerializeField] private float iconSpeed = 1.6f;
        [SerializeField] private float iconBobPx = 6f;
        [SerializeField] private float iconAlphaPulse = 0.12f;

        // --- Smooth state ---
        private HoleRect currentHole;
        private HoleRect targetHole;
        private float vL, vR, vB, vT;

        /// <summary>
        /// Smoothed icon position before the bob offset. iconVel is its SmoothDamp velocity.
        /// </summary>
        private Vector2 iconBaseAnchored;
        private Vector2 iconTargetAnchored;
        private Vector2 iconVel;

        /// <summary>
        /// Captured in Show. ApplyIconMath scales, rotates and tints relative to these values every
        /// frame, so the animation does not build on itself.
        /// </summary>
        private Vector3 iconBaseScale;
        private float iconBaseRotZ;
        private Color iconBaseColor;

        /// <summary>
        /// Enter animation state. enterT is normalized progress, and it lerps from enterFromHole
        /// and enterFromIcon toward the current targets.
        /// </summary>
        private bool entering;
        private float enterT;
        private HoleRect enterFromHole;
        private Vector2 enterFromIcon;

        private bool isAndroid;

        /// <summary>
        /// For example, id MainFocus in scene "Level" with build index 2 gives
        /// "Onboarding.Seen.MainFocus.2.Level". The key is rebuilt on each access, so it follows
        /// the active scene at call time.
        /// </summary>
        private string SeenKey =>
            showOncePerScene
                ? $"Onboarding.Seen.{onboardingId}.{SceneManager.GetActiveScene().buildIndex}.{SceneManager.GetActiveScene().name}"
                : $"Onboarding.Seen.{onboardingId}";

        public enum PlatformOverride
        {
            Auto,
            ForcePC,
            ForceAndroid
        }

        public enum IconAnimPreset
        {
            Auto,   // Android= Touch / PC= Click
            Click,  // Click: 작았다가 톡 튀었다가 살짝 흔들림
            Touch,  // Touch: 누르는 느낌(스케일 다운 + 약한 펄스)
            Pulse,  // Pulse: 깜빡임(알파)
            None    // 없음
        }
        
        private void Awake()
        {
            // panelRoot falls back to this GameObject. The canvas search also includes inactive
            // children.
            if (!panelRoot) panelRoot = gameObject;
            if (!rootCanvas) rootCanvas = GetComponentInChildren<Canvas>(true);

            // The panel starts hidden and is only activated by Show, so it never flashes for a
            // frame before the seen check runs. When this component lives on the panel itself it
            // stays active, so OnEnable can run the delayed check.
            if (!transform.IsChildOf(panelRoot.transform)) panelRoot.SetActive(false);
            
            // 사용하는 Canvas가 count=0인 경우 다른 Canvas에 덮일수 있어서 이곳에 Canvas를 겹치게 해준다.
            if (rootCanvas && overrideSorting)
            {
                rootCanvas.overrideSorting = true;
                rootCanvas.sortingOrder = sortingOrder;
            }
        }

        /// <summary>
        /// Each enable starts a new delayed check, so enabling the object again repeats the seen
        /// test.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(DelayForAPi());
        }

        private System.Collections.IEnumerator DelayForAPi()
        {
            // Auto 프로퍼티 초기화 시간 기다리기
            yield return new WaitForSeconds(0.4f);

            TryAutoShow();
        }

        private void TryAutoShow()
        {
            // Any stored value other than 1, including a missing key read as 0, counts as unseen.
            if (!panelRoot) return;

            // 여기서 Once 기능 동작
            bool seen = PlayerPrefs.GetInt(SeenKey, 0) == 1;
            if (seen)
            {
                panelRoot.SetActive(false);
                return;
            }
            
            Show();
        }

        /// <summary>
        /// Hides the panel without writing the key, so the next automatic check shows it again.
        /// </summary>
        public void HideGOnBoarding()
        {
            panelRoot.SetActive(false);
        }

        /// <summary>
        /// The panel is activated and the sprite set before the canvas and target checks. Without a
        /// canvas or target, the panel stays visible with no hole layout. With an inactive target,
        /// the panel is hidden again and the key is not written.
        /// </summary>
        public void Show()
        {
            panelRoot.SetActive(true);

            isAndroid = ResolveIsAndroid();
            ApplyPlatformSprite();

            if (!rootCanvas || !target) return;
            if (!target.gameObject.activeInHierarchy)
            {
                panelRoot.SetActive(false);
                return;
            }

            panelRoot.SetActive(true);

            targetHole = ComputeHole(rootCanvas, padding, target);
            iconTargetAnchored = ComputeIconAnchored(target);

            // Enter 시작점
            HoleRect startHole = animateFromScreenEdgesOnShow ? FullscreenHole(rootCanvas) : targetHole;

            // Velocities are zeroed so that no speed left over from an earlier show carries into
            // SmoothDamp.
            currentHole = startHole;

            vL = vR = vB = vT = 0f;
            // Applied immediately so the first rendered frame already shows the start layout
            // rather than stale scrim rects.
            ApplyHole(rootCanvas, currentHole);

            if (iconRect)
            {
                iconRect.gameObject.SetActive(true);

                // Base scale, rotation and colour are read from the icon as it is at this moment.
                iconBaseScale = iconRect.localScale;
                iconBaseRotZ = iconRect.localEulerAngles.z;
                if (iconImage) iconBaseColor = iconImage.color;

                if (iconStartFromCenter)
                    iconRect.anchoredPosition = Vector2.zero;

                iconBaseAnchored = iconRect.anchoredPosition;
                iconVel = Vector2.zero;
            }

            // enterFromIcon uses iconBaseAnchored, so with iconStartFromCenter the icon travels
            // from the canvas anchor to its offset spot during the enter.
            entering = animateFromScreenEdgesOnShow;
            enterT = 0f;
            enterFromHole = startHole;
            enterFromIcon = iconBaseAnchored;
        }

        // Once 했다면 만들어 놓은 key값 저장하게 되면서 저장되고 다음번에는 해당 온보딩이 보이지 않게 된다.
        public void CloseAndMarkSeen()
        {
            // Save writes the preference to storage right away instead of waiting for a normal
            // shutdown.
            PlayerPrefs.SetInt(SeenKey, 1);
            PlayerPrefs.Save();

            if (panelRoot) panelRoot.SetActive(false);
        }

        /// <summary>
        /// Only the velocities are reset, so the hole and icon glide from where they are toward the
        /// new target on the next LateUpdate when followTarget is on.
        /// </summary>
        public void SetTarget(RectTransform newTarget)
        {
            target = newTarget;
            vL = vR = vB = vT = 0f;
            iconVel = Vector2.zero;
        }

        private void LateUpdate()
        {
            // Checks activeSelf, not activeInHierarchy, so an active panel under an inactive
            // parent still updates.
            if (!panelRoot || !panelRoot.activeSelf || !rootCanvas || !target) return;

            if (followTarget)
            {
                targetHole = ComputeHole(rootCanvas, padding, target);
                iconTargetAnchored = ComputeIconAnchored(target);
            }

            float dt = Time.deltaTime;

            if (entering)
            {
                // The floor avoids dividing by zero. With 0.45 seconds at 60 fps, enterT grows
                // about 0.037 per frame and reaches 1 after roughly 27 frames.
                float dur = Mathf.Max(0.0001f, enterDuration);
                enterT += dt / dur;
                float t = Mathf.Clamp01(enterT);
                // A null curve falls back to linear progress.
                float k = enterEase != null ? enterEase.Evaluate(t) : t;

                currentHole = LerpHole(enterFromHole, targetHole, k);
                ApplyHole(rootCanvas, currentHole);

                if (iconRect)
                {
                    // The icon uses the same eased k as the hole, toward a target that may move
                    // each frame while followTarget is on.
                    iconBaseAnchored = Vector2.Lerp(enterFromIcon, iconTargetAnchored, k);
                    ApplyIconMath(iconRect, iconImage, iconBaseAnchored, iconBaseScale, iconBaseRotZ, iconBaseColor);
                }

                // Velocities are zeroed at the handoff so SmoothDamp starts from rest at the end
                // of the enter.
                if (t >= 1f)
                {
                    entering = false;
                    vL = vR = vB = vT = 0f;
                    iconVel = Vector2.zero;
                }

                // Skips SmoothDamp during the enter so the two motions never fight.
                return;
            }

            // Each edge is damped on its own, so the hole can change its aspect ratio while it
            // moves.
            currentHole.l = Mathf.SmoothDamp(currentHole.l, targetHole.l, ref vL, focusSmoothTime);
            currentHole.r = Mathf.SmoothDamp(currentHole.r, targetHole.r, ref vR, focusSmoothTime);
            currentHole.b = Mathf.SmoothDamp(currentHole.b, targetHole.b, ref vB, focusSmoothTime);
            currentHole.t = Mathf.SmoothDamp(currentHole.t, targetHole.t, ref vT, focusSmoothTime);
            ApplyHole(rootCanvas, currentHole);

            if (iconRect)
            {
                iconBaseAnchored = Vector2.SmoothDamp(iconBaseAnchored, iconTargetAnchored, ref iconVel, iconMoveSmoothTime);
                ApplyIconMath(iconRect, iconImage, iconBaseAnchored, iconBaseScale, iconBaseRotZ, iconBaseColor);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Closing needs the option on and the panel active. A closing click also writes the
            // seen key through CloseAndMarkSeen.
            if (!closeOnBackgroundClick) return;
            if (!panelRoot || !panelRoot.activeSelf) return;

            if (ignoreClicksInsideHole && IsScreenPointInsideHole(eventData.position))
                return;

            CloseAndMarkSeen();
        }

        private bool IsScreenPointInsideHole(Vector2 screenPoint)
        {
            if (!rootCanvas) return false;

            var canvasRT = rootCanvas.transform as RectTransform;
            // Screen-space overlay canvases convert with a null camera. Other render modes use the
            // canvas's worldCamera.
            Camera cam = rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera;

            // If the conversion fails, the point counts as outside, so the click closes the
            // overlay.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRT, screenPoint, cam, out Vector2 local))
                return false;

            // Bounds are inclusive and come from currentHole, so during the enter a click is
            // measured against the larger, animated rect.
            return local.x >= currentHole.l && local.x <= currentHole.r &&
                   local.y >= currentHole.b && local.y <= currentHole.t;
        }

        private bool ResolveIsAndroid()
        {
            if (platformOverride == PlatformOverride.ForcePC) return false;
            if (platformOverride == PlatformOverride.ForceAndroid) return true;
            return Application.platform == RuntimePlatform.Android;
        }

        private void ApplyPlatformSprite()
        {
            if (!iconImage) return;
            iconImage.sprite = isAndroid ? androidSprite : pcSprite;
            // The image is disabled when the platform's sprite is unassigned, but its transform is
            // still animated.
            iconImage.enabled = iconImage.sprite != null;
        }

        /// <summary>
        /// The existing presets work as follows. Click raises |sin| to the power 5, which gives a
        /// short spike. At iconSpeed 1.6, the sine runs at 0.88 Hz, so |sin| peaks 1.76 times a
        /// second, with scale reaching 1.12 and alpha 0.88 at iconAlphaPulse 0.12. Touch uses power
        /// 3.5 and scales down to 0.90. Pulse swings scale between 0.92 and 1.08.
        /// </summary>
        private void ApplyIconMath(RectTransform rt, Image img, Vector2 basePos, Vector3 baseScale, float baseRotZ, Color baseColor)
        {
            // Auto면 Android는 Touch, PC는 Click (요구사항)
            IconAnimPreset anim = iconAnim;
            if (anim == IconAnimPreset.Auto)
                anim = isAndroid ? IconAnimPreset.Touch : IconAnimPreset.Click;

            float time = Time.time;
            float w = iconSpeed * Mathf.PI * 2f;

            float bob = Mathf.Sin(time * w * 0.75f) * iconBobPx; // 기본 위아래 흔들림

            float pulseScale = 1f;
            float rot = 0f;
            float alpha = 1f;

            switch (anim)
            {
                case IconAnimPreset.Pulse:
                    pulseScale = 1f + Mathf.Sin(time * w) * 0.08f;
                    alpha = 1f - Mathf.Abs(Mathf.Sin(time * w * 0.5f)) * iconAlphaPulse;
                    break;

                case IconAnimPreset.Click:
                {
                    float p = Mathf.Pow(Mathf.Abs(Mathf.Sin(time * w * 0.55f)), 5f);
                    pulseScale = 1f + p * 0.12f;
                    rot = Mathf.Sin(time * w * 0.9f) * 2.5f * (0.35f + p);
                    alpha = 1f - p * iconAlphaPulse;
                }
                    break;

                case IconAnimPreset.Touch:
                { 
                    float p = Mathf.Pow(Mathf.Abs(Mathf.Sin(time * w * 0.55f)), 3.5f);
                    pulseScale = 1f - p * 0.10f;
                    alpha = 1f - p * iconAlphaPulse;
                }
                    break;

                case IconAnimPreset.None:
                default:
                    break;
            }

            // The bob is applied under every preset, None included.
            rt.anchoredPosition = basePos + new Vector2(0f, bob);
            rt.localScale = baseScale * pulseScale;
            rt.localEulerAngles = new Vector3(0f, 0f, baseRotZ + rot);

            if (img)
            {
                var c = baseColor;
                // Alpha is multiplied into the captured base alpha, so a half-transparent icon
                // stays at half transparency or lower.
                c.a = baseColor.a * alpha;
                img.color = c;
            }
        }

        // ---------------- Holes math/apply ----------------

        private struct HoleRect
        {
            /// <summary>
            /// Left, right, bottom and top edges in the root canvas's local space, measured from
            /// its pivot.
            /// </summary>
            public float l, r, b, t;
        }

        private static HoleRect LerpHole(HoleRect a, HoleRect b, float t)
        {
            return new HoleRect
            {
                l = Mathf.Lerp(a.l, b.l, t),
                r = Mathf.Lerp(a.r, b.r, t),
                b = Mathf.Lerp(a.b, b.b, t),
                t = Mathf.Lerp(a.t, b.t, t)
            };
        }

        /// <summary>
        /// A hole equal to the canvas rect collapses all four scrims to zero size, and SetRect
        /// deactivates them. The enter therefore starts with no scrim visible.
        /// </summary>
        private HoleRect FullscreenHole(Canvas overlayCanvas)
        {
            var canvasRT = overlayCanvas.transform as RectTransform;
            Rect canvasRect = canvasRT.rect;

            return new HoleRect
            {
                l = canvasRect.xMin,
                r = canvasRect.xMax,
                b = canvasRect.yMin,
                t = canvasRect.yMax
            };
        }

        /// <summary>
        /// Each corner goes from world to screen using the target canvas's camera, then to
        /// overlay-local space using the overlay camera. Min and max over the corners cover rotated
        /// targets. For example, x from 100 to 300 with pad 18 gives l 82 and r 318 before
        /// clamping.
        /// </summary>
        private HoleRect ComputeHole(Canvas overlayCanvas, float pad, RectTransform focusTarget)
        {
            var overlayCanvasRT = overlayCanvas.transform as RectTransform;
            var srcCanvas = focusTarget.GetComponentInParent<Canvas>();
            var srcCam = (srcCanvas != null && srcCanvas.renderMode != RenderMode.ScreenSpaceOverlay) ? srcCanvas.worldCamera : null;

            Camera overlayCam = overlayCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : overlayCanvas.worldCamera;

            var corners = new Vector3[4];
            focusTarget.GetWorldCorners(corners);

            Vector2 s0 = RectTransformUtility.WorldToScreenPoint(srcCam, corners[0]);
            Vector2 s1 = RectTransformUtility.WorldToScreenPoint(srcCam, corners[1]);
            Vector2 s2 = RectTransformUtility.WorldToScreenPoint(srcCam, corners[2]);
            Vector2 s3 = RectTransformUtility.WorldToScreenPoint(srcCam, corners[3]);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(overlayCanvasRT, s0, overlayCam, out var lb);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(overlayCanvasRT, s1, overlayCam, out var lt);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(overlayCanvasRT, s2, overlayCam, out var rt);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(overlayCanvasRT, s3, overlayCam, out var rb);

            float l = Mathf.Min(lb.x, lt.x) - pad;
            float r = Mathf.Max(rt.x, rb.x) + pad;
            float b = Mathf.Min(lb.y, rb.y) - pad;
            float t = Mathf.Max(lt.y, rt.y) + pad;

            Rect rect = overlayCanvasRT.rect;
            l = Mathf.Clamp(l, rect.xMin, rect.xMax);
            r = Mathf.Clamp(r, rect.xMin, rect.xMax);
            b = Mathf.Clamp(b, rect.yMin, rect.yMax);
            t = Mathf.Clamp(t, rect.yMin, rect.yMax);

            return new HoleRect { l = l, r = r, b = b, t = t };
        }

        /// <summary>
        /// Top and bottom span the full canvas width. Left and right span only between the hole's
        /// bottom and top, so the four pieces never overlap.
        /// </summary>
        private void ApplyHole(Canvas overlayCanvas, HoleRect hole)
        {
            var canvasRT = overlayCanvas.transform as RectTransform;
            Rect canvasRect = canvasRT.rect;

            void SetRect(RectTransform rt, float xMin, float yMin, float xMax, float yMax)
            {
                if (!rt) return;

                // A zero or negative size, as when the hole touches a canvas edge, deactivates
                // that scrim instead of giving it a negative size.
                if (xMax <= xMin || yMax <= yMin)
                {
                    rt.gameObject.SetActive(false);
                    return;
                }

                rt.gameObject.SetActive(true);

                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.zero;
                rt.pivot = Vector2.zero;

                Vector2 canvasMin = canvasRect.min;
                // The anchor and pivot sit at the bottom-left, so the position is an offset from
                // canvasRect.min. For example, on a 1920-wide centre-pivot canvas with xMin -960
                // and hole.l -200, the left scrim gets x 0 and width 760.
                rt.anchoredPosition = new Vector2(xMin - canvasMin.x, yMin - canvasMin.y);
                rt.sizeDelta = new Vector2(xMax - xMin, yMax - yMin);
            }

            SetRect(top, canvasRect.xMin, hole.t, canvasRect.xMax, canvasRect.yMax);
            SetRect(bottom, canvasRect.xMin, canvasRect.yMin, canvasRect.xMax, hole.b);
            SetRect(left, canvasRect.xMin, hole.b, hole.l, hole.t);
            SetRect(right, hole.r, hole.b, canvasRect.xMax, hole.t);
        }

        /// <summary>
        /// Projects the target's rect centre onto the overlay canvas the same way ComputeHole does,
        /// then adds iconOffset. It returns zero without an icon, canvas or target, and keeps the
        /// icon's current position if the conversion fails.
        /// </summary>
        private Vector2 ComputeIconAnchored(RectTransform focusTarget)
        {
            if (!iconRect || !rootCanvas || !focusTarget) return Vector2.zero;

            var overlayCanvasRT = rootCanvas.transform as RectTransform;

            var srcCanvas = focusTarget.GetComponentInParent<Canvas>();
            Camera srcCam = (srcCanvas != null && srcCanvas.renderMode != RenderMode.ScreenSpaceOverlay) ? srcCanvas.worldCamera : null;

            Camera overlayCam = rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera;

            Vector3 worldCenter = focusTarget.TransformPoint(focusTarget.rect.center);
            Vector2 screen = RectTransformUtility.WorldToScreenPoint(srcCam, worldCenter);

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(overlayCanvasRT, screen, overlayCam, out Vector2 local))
                return local + iconOffset;

            return iconRect.anchoredPosition;
        }

        // ---------------- Debug helpers ----------------

        [ContextMenu("Reset Seen (This Scene)")]
        private void ResetSeenThisScene()
        {
            // Deletes whatever SeenKey resolves to now, which is the global key when
            // showOncePerScene is off. In edit mode it only activates the panel.
            PlayerPrefs.DeleteKey(SeenKey);
            PlayerPrefs.Save();

            if (Application.isPlaying) Show();
            else if (panelRoot) panelRoot.SetActive(true);
        }

        /// <summary>
        /// Shows the panel without reading the seen key. The key is left unchanged until the next
        /// close.
        /// </summary>
        [ContextMenu("Force Show (Ignore Seen)")]
        private void ForceShow()
        {
            if (panelRoot) panelRoot.SetActive(true);
            Show();
        }
    }
}
