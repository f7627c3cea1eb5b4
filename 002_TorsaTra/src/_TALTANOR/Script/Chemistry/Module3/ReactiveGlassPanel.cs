/*
 * Drives a hover glow and a selection glow on a UI Graphic by writing shader properties into a
 * per-object copy of its material. OnEnable caches components, picks the event camera, makes the
 * material copy and sends size, colors and radius. Pointer and select callbacks only set flags and
 * targets. Update, which also runs in edit mode, eases cursor position, cursor opacity and
 * selection amount toward those targets and writes them every frame, while size is sent again
 * whenever the rect's dimensions change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _TALTANOR.Script.Chemistry.Module3
{
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Graphic))]
    public class ReactiveGlassPanel : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [Header("কার্সার প্রতিক্রিয়া (Cursor Glow)")]
        [SerializeField] private Color cursorTintColor = new Color(0.35f, 0.75f, 1f, 1f);
        [SerializeField] private float cursorRadius = 140f;
        /// <summary>
        /// Rate of the exponential cursor smoothing in Update; at 14 and a 0.016 s frame the cursor
        /// covers 1 - e^-0.224 ≈ 20% of the remaining gap.
        /// </summary>
        [SerializeField] private float cursorFollowSpeed = 14f;
        /// <summary>
        /// Opacity units per second, so 6 fades the cursor glow fully in or out in about 0.17 s.
        /// </summary>
        [SerializeField] private float cursorFadeSpeed = 6f;

        [Header("নির্বাচন প্রতিক্রিয়া (Selection Glow)")]
        [SerializeField] private Color selectedTintColor = new Color(0.35f, 0.75f, 1f, 1f);
        /// <summary>
        /// At 5 the selection amount goes from 0 to 1 in 0.2 s.
        /// </summary>
        [SerializeField] private float selectedFadeSpeed = 5f;

        [Tooltip("কোড থেকে সরাসরি সেট করো, অথবা এই GameObject Selectable হলে EventSystem নিজেই এটা বদলাবে")]
        [SerializeField] private bool isSelected;

        private RectTransform _rect;
        private Graphic _graphic;
        /// <summary>
        /// The copy this component owns and writes to, so other Graphics sharing the source
        /// material don't see these property changes.
        /// </summary>
        private Material _instance;
        private Canvas _canvas;
        private Camera _eventCamera;

        private bool _isHovering;
        /// <summary>
        /// Target and current start equal, so the smoothing in Update leaves the position where it
        /// is until a hover sets a new target.
        /// </summary>
        private Vector2 _targetCursorPx  = new Vector2(100000f, 100000f);
        private Vector2 _currentCursorPx = new Vector2(100000f, 100000f);
        private float _cursorOpacityTarget;
        private float _cursorOpacityCurrent;
        private float _selectedCurrent;

        /// <summary>
        /// Shares its backing field with OnSelect and OnDeselect, so whichever writes last, code or
        /// EventSystem, decides the glow.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set => isSelected = value;
        }

        private static readonly int SizeId          = Shader.PropertyToID("_Size");
        private static readonly int CursorPosId     = Shader.PropertyToID("_CursorPos");
        private static readonly int CursorColorId   = Shader.PropertyToID("_CursorColor");
        private static readonly int CursorRadiusId  = Shader.PropertyToID("_CursorRadius");
        private static readonly int CursorOpacityId = Shader.PropertyToID("_CursorOpacity");
        private static readonly int SelectedColorId = Shader.PropertyToID("_SelectedColor");
        private static readonly int SelectedAmountId= Shader.PropertyToID("_SelectedAmount");

        private void OnEnable()
        {
            _rect     = GetComponent<RectTransform>();
            _graphic  = GetComponent<Graphic>();
            _canvas   = GetComponentInParent<Canvas>();
            // Null for overlay canvases and when there is no parent Canvas, which is what
            // RectTransformUtility takes for screen-space overlay; other modes use the canvas's
            // worldCamera.
            _eventCamera = (_canvas != null && _canvas.renderMode != RenderMode.ScreenSpaceOverlay)
                ? _canvas.worldCamera
                : null;

            EnsureInstanceMaterial();
            PushSize();
            // Colors and radius are sent only here, so changing them later shows after the
            // component is next enabled.
            PushStaticProperties();
        }

        private void OnRectTransformDimensionsChange()
        {
            // If _rect is not cached yet, PushSize returns without writing.
            PushSize();
        }

        private void EnsureInstanceMaterial()
        {
            if (_graphic == null || _graphic.material == null) return;
            // An existing copy is kept, so the repeated calls from PushSize and Update make at
            // most one copy.
            if (_instance != null) return;

            _instance = new Material(_graphic.material)
            {
                name = _graphic.material.name + " (Reactive Instance)"
            };
            _graphic.material = _instance;
        }

        private void PushSize()
        {
            EnsureInstanceMaterial();
            if (_instance == null || _rect == null) return;

            var r = _rect.rect;
            // Sends width and height in local units; a 400×200 rect gives (400, 200, 0, 0).
            _instance.SetVector(SizeId, new Vector4(r.width, r.height, 0f, 0f));
        }

        private void PushStaticProperties()
        {
            if (_instance == null) return;
            _instance.SetColor(CursorColorId, cursorTintColor);
            _instance.SetFloat(CursorRadiusId, cursorRadius);
            _instance.SetColor(SelectedColorId, selectedTintColor);
        }

        // ── IPointerEnterHandler ─────────────────────────────────────────
        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovering = true;
            _cursorOpacityTarget = 1f;
        }

        // ── IPointerExitHandler ──────────────────────────────────────────
        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovering = false;
            _cursorOpacityTarget = 0f;
        }

        // ── ISelectHandler / IDeselectHandler (EventSystem-driven) ───────
        // এই GameObject যদি Selectable (Button/Toggle/Slider ইত্যাদি) হয়, তাহলে
        // EventSystem নিজেই controller/gamepad navigation-এর সময় এই callback গুলো
        // ট্রিগার করবে — তখন isSelected field অটোমেটিক বদলে যাবে।
        public void OnSelect(BaseEventData eventData)
        {
            isSelected = true;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            isSelected = false;
        }

        // ── Per-frame ────────────────────────────────────────────────────
        private void Update()
        {
            EnsureInstanceMaterial();
            if (_instance == null || _rect == null) return;

            if (_isHovering)
            {
                // Enter and exit events carry no motion, so the position is polled from Input
                // every frame while hovering.
                var screenPos = (Vector2)Input.mousePosition;
                // On a false return the previous target is kept; after exit the target stays where
                // the cursor left, so only the opacity fades.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                        _rect, screenPos, _eventCamera, out var localPos))
                {
                    _targetCursorPx = localPos;
                }
            }

            // Unscaled time keeps the glow animating when Time.timeScale is 0; outside play mode a
            // fixed 0.016 s step is used per Update call.
            float dt = Application.isPlaying ? Time.unscaledDeltaTime : 0.016f;

            // 1 - exp(-speed·dt) makes the smoothing frame-rate independent: two 8 ms frames cover
            // the same fraction as one 16 ms frame.
            _currentCursorPx = Vector2.Lerp(_currentCursorPx, _targetCursorPx,
                1f - Mathf.Exp(-cursorFollowSpeed * dt));

            // MoveTowards fades linearly and never overshoots the 0 or 1 target.
            _cursorOpacityCurrent = Mathf.MoveTowards(
                _cursorOpacityCurrent, _cursorOpacityTarget, cursorFadeSpeed * dt);

            float selectedTarget = isSelected ? 1f : 0f;
            _selectedCurrent = Mathf.MoveTowards(
                _selectedCurrent, selectedTarget, selectedFadeSpeed * dt);

            _instance.SetVector(CursorPosId, _currentCursorPx);
            _instance.SetFloat(CursorOpacityId, _cursorOpacityCurrent);
            _instance.SetFloat(SelectedAmountId, _selectedCurrent);
        }
    }
}
