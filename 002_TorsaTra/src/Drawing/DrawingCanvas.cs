using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem.EnhancedTouch;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace Drawing
{
    /// <summary>
    /// Pen overlay that paints into a CPU-side RGBA32 texture shown by drawSurface. Input is read
    /// only while the pen is on, and edits are uploaded to the GPU at most once per frame.
    /// </summary>
    public class DrawingCanvas : MonoBehaviour
    {
        public RawImage drawSurface;
        public Button penButton;

        public Color drawColor = Color.cyan;
        public int brushSize = 10; // pixel radius

        public Button clearButton;
        public Button eraseButton;
        public GameObject[] panels;

        private Texture2D _drawTexture;
        private RectTransform _rectTransform;
        private Vector2? _lastDrawPoint;
        private Color[] _brushPixels;
        private int _brushDiameter;
        private bool _needsApply = false;
        private bool _isPenActive = false;
        public Image _penImage;
        public Image _buttonImageColor;
        public Image _eraseImageColor;

        public float opacity = 0.7f;

        private TouchController _touchController;
        private Unity.Collections.NativeArray<UnityEngine.Color32> _pixels;
        private float[] _brushAlpha;
        private Vector2 _smoothedPos;
        private Vector2? _lastStampPos;

        private void OnEnable()
        {
            // Touch.activeTouches reports nothing until enhanced touch is enabled. Enable and
            // Disable are paired across OnEnable and OnDisable.
            EnhancedTouchSupport.Enable();
        }

        private void OnDisable()
        {
            EnhancedTouchSupport.Disable();
        }

        // Start is called before the first frame update
        void Start()
        {
            _rectTransform = drawSurface.GetComponent<RectTransform>();
            // The texture is built only here, from the rect size at Start. Input is mapped as
            // fractions of the rect, so a later resize stretches the drawing instead of misplacing
            // strokes.
            CreateTexture();

            // The surface starts hidden to match the pen starting off. TogglePen shows and hides
            // it together with the pen.
            drawSurface.gameObject.SetActive(false);

            clearButton.onClick.AddListener(ClearTexture);
            eraseButton.onClick.AddListener(ToggleEraser);

            penButton.onClick.AddListener(TogglePen);
        }

        // ---------- STROKE SYNTHESIS -------------------------------------
        //
        // Design goals: smooth curves, stamp spacing that does not depend on the
        // frame rate or on how fast the finger moves, and brushes that are
        // generated analytically per pixel (O(r^2)).

        /// <summary>True while the pen is on and accepting input.</summary>
        public bool IsPenActive => _isPenActive;

        public bool IsErasing => _erasing;

        [Range(0f, 1f)] public float hardness = 0.6f;          // 0 = fully soft edge, 1 = hard disc
        [Range(0f, 0.9f)] public float inputSmoothing = 0.4f;  // 0 = raw samples, higher = smoother
        [Range(0.05f, 1f)] public float spacingFactor = 0.2f;  // stamp spacing as a fraction of the brush size
        [Range(0.05f, 0.6f)] public float strokeBreakDistance = 0.2f;

        private int _activeTouchId = -1;
        private float _texScale = 1f;            // texture pixels per canvas unit

        // --- texture size / runtime performance ---
        // Desktop gets 2K, phones and tablets are cut at 1280 px. Every blend pass
        // (per stamp) and every upload (per frame) costs O(pixels), so this is what
        // keeps the runtime fast.
        [Range(0.25f, 1f)]
        public float resolutionScale = 1f;          // < 1 trades sharpness for speed/memory
        [Tooltip("Safety clamp for very high-res screens.")]
        public int maxTextureDimension = 2048;
        [Tooltip("Largest drawing texture side on phones, tablets and Android boards. Smaller = less work per frame, the line keeps its on-screen thickness.")]
        public int mobileMaxTextureDimension = 1280;

        [Tooltip("When the drawing panel closes: switch the pen off and wipe the drawing, so model drags made later are not drawn and old lines do not come back over a moved model")]
        public bool clearOnClose = true;

        private void CreateTexture()
        {
            float baseScale = 1f;
            // The canvas scale factor turns rect units into screen pixels, so the texture
            // resolution follows the real on-screen size.
            if (drawSurface.canvas)
                baseScale = drawSurface.canvas.scaleFactor;

            Rect r = _rectTransform.rect;
            float localW = Mathf.Max(1f, r.width * baseScale);
            float localH = Mathf.Max(1f, r.height * baseScale);
            int maxDim = Application.isMobilePlatform
                ? Mathf.Min(maxTextureDimension, mobileMaxTextureDimension)
                : maxTextureDimension;
            // Example: a 2400x1080 rect on mobile gives maxDim 1280 and a scale of 1280/2400 =
            // 0.533, so the texture is 1280x576. A 1920x1080 rect on desktop stays at a scale of
            // 1.
            float scaleFactor = Mathf.Min(resolutionScale, maxDim / Mathf.Max(localW, localH));

            // Each side is at least 64, so a zero or tiny rect still yields a valid texture.
            _texW = Mathf.Max(64, Mathf.RoundToInt(localW * scaleFactor));
            _texH = Mathf.Max(64, Mathf.RoundToInt(localH * scaleFactor));
            // The brush radius is multiplied by this. At 0.533, brushSize 10 becomes 5.33 texels,
            // which still shows as 10 screen pixels.
            _texScale = _texW / localW;

            // RGBA32 matches the Color32 view taken below. Without mipmaps, Apply has nothing else
            // to rebuild.
            _drawTexture = new Texture2D(_texW, _texH, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            // The pixel buffer is taken once as a native array over the texture's own
            // data, so stamps write straight into it without per-stamp copies of the
            // whole texture.
            _pixels = _drawTexture.GetRawTextureData<Color32>();
            // The canvas starts fully transparent, and the GPU copy is synced once before any
            // stroke.
            ClearBuffer();
            PushBufferToTexture();

            drawSurface.texture = _drawTexture;
        }

        private void Update()
        {
            // This runs before the pen check, so a panel closing is noticed even while the pen is
            // off.
            WatchPanel();
            if (!_isPenActive) return;

            if (!ProcessTouches())
                ProcessMouseFallback();

            // However many stamps landed this frame, the texture is uploaded once.
            if (_needsApply)
            {
                PushBufferToTexture();
                _needsApply = false;
            }
        }

        // ------------------------------------------------------------------
        // Input sampling
        // ------------------------------------------------------------------

        // Returns true when a touch was handled, so the mouse fallback should NOT run.
        // The mouse is faked from touch events on mobile, so both paths feeding the
        // same stroke at once would double every input.
        private bool ProcessTouches()
        {
            if (Touch.activeTouches.Count == 0)
            {
                // Only a touch-started stroke is closed here. A mouse stroke has _activeTouchId -1
                // and is ended by the mouse path.
                if (_strokeActive && _activeTouchId != -1)
                    FinishStroke();
                return false;
            }

            // Only the first active touch draws. Extra fingers are ignored.
            var t = Touch.activeTouches[0];

            // When a different finger becomes first, the old stroke is closed so the two are not
            // joined by a line.
            if (_strokeActive && t.touchId != _activeTouchId)
                FinishStroke();

            switch (t.phase)
            {
                case UnityEngine.InputSystem.TouchPhase.Began:
                    if (TryScreenToTexture(t.screenPosition, out var p))
                    {
                        BeginStroke(p);
                        _activeTouchId = t.touchId;
                        // _lastSampleTime marks the last consumed sample. History entries at or
                        // before it are skipped later.
                        _lastSampleTime = t.time;
                    }
                    break;

                case UnityEngine.InputSystem.TouchPhase.Moved:
                    if (!_strokeActive)
                    {
                        // Missed Began (frame was behind) - start from here.
                        if (TryScreenToTexture(t.screenPosition, out var p0))
                        {
                            BeginStroke(p0);
                            _activeTouchId = t.touchId;
                            _lastSampleTime = t.time;
                        }
                        break;
                    }

                    // History holds the samples the device produced since the last frame,
                    // usually several per frame. Replaying them is what makes the stroke
                    // identical regardless of frame rate.
                    var history = t.history;
                    // The loop walks from the last index down, so with newer entries at lower
                    // indices the points are added oldest first.
                    for (int i = history.Count - 1; i >= 0; i--)
                    {
                        var s = history[i];
                        if (s.time <= _lastSampleTime) continue;
                        if (TryScreenToTexture(s.screenPosition, out var hp))
                            AddPoint(hp);
                        // The mark advances even when projection fails, so a sample that cannot be
                        // projected is never retried.
                        _lastSampleTime = s.time;
                    }

                    // The Moved event's own position is the freshest one (samples at/after
                    // it may not be in history yet).
                    if (t.time > _lastSampleTime &&
                        TryScreenToTexture(t.screenPosition, out var cur))
                    {
                        AddPoint(cur);
                        _lastSampleTime = t.time;
                    }
                    break;

                case UnityEngine.InputSystem.TouchPhase.Ended:
                case UnityEngine.InputSystem.TouchPhase.Canceled:
                    if (_strokeActive) FinishStroke();
                    break;
            }
            // This returns true for any phase, including Stationary or a Began that missed the
            // surface, so the mouse path stays off while a finger is down.
            return true;
        }

        private void ProcessMouseFallback()
        {
            // Synchronous poll: GetMouseButtonDown/Up are only updated in Update() and can
            // be missed when the panel opens during a frame update.
            bool pressed = Input.GetMouseButton(0);

            if (pressed)
            {
                if (TryScreenToTexture(Input.mousePosition, out var p))
                {
                    // A press starts a new stroke when the button was up last frame or no stroke
                    // is open, for example after TogglePen dropped one.
                    if (!_mouseWasDown || !_strokeActive) BeginStroke(p);
                    else AddPoint(p);
                }
            }
            else if (_mouseWasDown && _strokeActive)
            {
                FinishStroke();
            }
            _mouseWasDown = pressed;
        }

        /// Converts a screen position (touch or mouse, including stylus/pen) into
        /// texture-pixel coordinates, or false when the point cannot be projected onto the surface.
        private bool TryScreenToTexture(Vector2 screenPos, out Vector2 texPos)
        {
            texPos = default;

            // Null camera: correct for a Screen Space - Overlay canvas.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    _rectTransform, screenPos, null, out var local))
            {
                return false;
            }

            var r = _rectTransform.rect;    // local space, centered at (0,0)
            // Example: in an 800-wide rect, local.x -400 gives u 0 and +400 gives u 1.
            float u = (local.x - r.xMin) / r.width;
            float v = (local.y - r.yMin) / r.height;
            // There is no bounds check. Points off the rect give coordinates outside the texture,
            // and StampAt clips those stamps to the texture.
            texPos = new Vector2(u * _texW, v * _texH);
            return true;
        }

        private bool _strokeActive;
        private bool _erasing;
        private int _texW;
        private int _texH;
        private Vector2 _p0, _p1;                   // last two filtered samples
        private int _pointCount;
        private bool _strokeStamped;
        private bool _wasTouching;
        private double _lastSampleTime;
        private bool _panelWasOpen;
        private bool _mouseWasDown;

        // ------------------------------------------------------------------
        // Stroke synthesis
        // ------------------------------------------------------------------

        private void BeginStroke(Vector2 p)
        {
            _p0 = p;
            _p1 = p;
            // A count of 1 means no segment has been drawn yet. The next AddPoint draws a straight
            // piece from the start point.
            _pointCount = 1;
            // If the stroke ends still unstamped, FinishStroke places a single dab, so a tap
            // leaves a dot.
            _strokeStamped = false;
            _strokeActive = true;
        }

        /// <summary>
        /// Adds the next filtered sample. Only emits curve up to the midpoint of
        /// the last two samples, so the stroke always connects seamlessly, and
        /// stamps a quadratic Bezier (from knot/control/knot) as one continuous
        /// curve - corners get rounded.
        /// </summary>
        private void AddPoint(Vector2 raw)
        {
            // Example: with smoothing 0.4, _p1 at (0,0) and raw at (10,0), the filtered point is
            // (6,0).
            var filtered = Vector2.Lerp(raw, _p1, inputSmoothing);
            // A move under half a texel is dropped, so a resting finger does not restamp the same
            // spot on every sample.
            if (Vector2.Distance(filtered, _p1) < 0.5f) return;

            if (_pointCount == 1)
            {
                StampLine(_p1, Midpoint(_p1, filtered));
            }
            else
            {
                // Each curve runs from the previous midpoint through _p1 to the new midpoint.
                // Every piece therefore starts exactly where the last one ended.
                StampQuadBezier(Midpoint(_p0, _p1), _p1, Midpoint(_p1, filtered));
            }

            _p0 = _p1;
            _p1 = filtered;
            _pointCount++;
            _strokeStamped = true;
        }

        private void FinishStroke()
        {
            // Flush the tail from the last midpoint to the real final position.
            if (!_strokeStamped)
                StampAt(_p1);
            else
                StampLine(Midpoint(_p0, _p1), _p1);

            // Clearing _activeTouchId keeps ProcessTouches from finishing this stroke a second
            // time.
            _pointCount = 0;
            _strokeStamped = false;
            _strokeActive = false;
            _activeTouchId = -1;
        }

        private static Vector2 Midpoint(Vector2 a, Vector2 b) => (a + b) * 0.5f;

        /// <summary>
        /// Stamps a quadratic Bezier through a -> (control) -> b, spacing the stamps so
        /// consecutive brushes always overlap (no dotted gaps).
        /// </summary>
        private void StampQuadBezier(Vector2 a, Vector2 control, Vector2 b)
        {
            // The control-polygon length is never shorter than the curve, so the step count errs
            // towards denser stamps.
            float estimated = Vector2.Distance(a, control) + Vector2.Distance(control, b);
            // Example: radius 10 and factor 0.2 give a 2-texel spacing. The spacing is never below
            // 1 texel.
            float spacing = Mathf.Max(1f, BrushRadius * spacingFactor);
            int steps = Mathf.Max(1, Mathf.CeilToInt(estimated / spacing));
            // The loop starts at i = 1 because point a was already stamped as the end of the
            // previous piece.
            for (int i = 1; i <= steps; i++)
            {
                float t = i / (float)steps;
                float mt = 1f - t;
                StampAt(mt * mt * a + 2f * mt * t * control + t * t * b);
            }
        }

        /// <summary>
        /// Stamps along a straight segment at a fixed interval: no two consecutive
        /// stamps are more than one spacing apart, whatever the direction or speed.
        /// </summary>
        private void StampLine(Vector2 from, Vector2 to)
        {
            float dist = Vector2.Distance(from, to);
            if (dist < 0.001f)
            {
                StampAt(to);
                return;
            }

            float spacing = Mathf.Max(1f, BrushRadius * spacingFactor);
            int steps = Mathf.Max(1, Mathf.CeilToInt(dist / spacing));
            // Both ends are stamped, which makes steps + 1 dabs. A 10-texel line at spacing 2 gets
            // 6 dabs.
            for (int i = 0; i <= steps; i++)
                StampAt(Vector2.Lerp(from, to, i / (float)steps));
        }

        private float BrushRadius => Mathf.Max(1f, brushSize * _texScale);

        /// <summary>
        /// Stamps one brush dab, analytically per pixel, so the footprint is a true
        /// smooth disc/soft blob of the brush radius at any size.
        /// </summary>
        private void StampAt(Vector2 pos)
        {
            float r = BrushRadius;
            // The feather is at least 1.5 texels, so even hardness 1 keeps an antialiased rim.
            // Radius 10 at hardness 0.6 gives feather 4 and a solid core of 6.
            float feather = Mathf.Max(1.5f, (1f - hardness) * r);
            float inner = Mathf.Max(0f, r - feather);

            float r2 = r * r;
            float inner2 = inner * inner;

            // The box is clipped to the texture. A stamp wholly off the texture ends with min
            // greater than max, and nothing runs.
            int minX = Mathf.Max(0, Mathf.FloorToInt(pos.x - r));
            int maxX = Mathf.Min(_texW - 1, Mathf.CeilToInt(pos.x + r));
            int minY = Mathf.Max(0, Mathf.FloorToInt(pos.y - r));
            int maxY = Mathf.Min(_texH - 1, Mathf.CeilToInt(pos.y + r));

            float R = drawColor.r, G = drawColor.g, B = drawColor.b;

            for (int py = minY; py <= maxY; py++)
            {
                float dy = py + 0.5f - pos.y;
                float dy2 = dy * dy;
                // Rows are bottom-up in Unity texture data, matching v measured from yMin.
                int rowBase = py * _texW;
                for (int px = minX; px <= maxX; px++)
                {
                    float dx = px + 0.5f - pos.x;
                    float d2 = dx * dx + dy2;
                    if (d2 >= r2) continue;

                    float s;
                    if (d2 <= inner2)
                    {
                        s = 1f;
                    }
                    else
                    {
                        // smoothstep falloff across the feathered rim
                        float t = (Mathf.Sqrt(d2) - inner) / feather;
                        // t runs from 0 at the core edge to 1 at the radius, so the coverage falls
                        // smoothly from 1 to 0.
                        s = 1f - (t * t * (3f - 2f * t));
                    }

                    int idx = rowBase + px;
                    var d = _pixels[idx];
                    if (_erasing)
                    {
                        // The eraser only scales alpha down and leaves the colour as it is.
                        // Overlapping erase dabs compound.
                        d.a = (byte)(d.a * (1f - s));
                        _pixels[idx] = d;
                        continue;
                    }
                    // Opacity caps the stroke alpha. With 0.7, no pixel goes above alpha 178.
                    float b = s * opacity;

                    float da = d.a * (1f / 255f);
                    // Alpha is a max, not a sum, so denser stamp spacing never makes a stroke more
                    // opaque.
                    float outA = Mathf.Max(da, b);

                    // Equal-alpha weighted average: a stroke drawn on top of itself keeps
                    // its colour and alpha instead of washing out, and overlapping
                    // brushes average instead of darkening.
                    float ws = b;
                    float wd = da * (1f - b);
                    float sum = ws + wd;
                    // When both weights are about zero, the colour is left alone and the pixel
                    // stays transparent.
                    if (sum > 0.0001f)
                    {
                        float inv = 1f / sum;
                        d.r = (byte)((R * ws + (d.r * (1f / 255f)) * wd) * inv * 255f);
                        d.g = (byte)((G * ws + (d.g * (1f / 255f)) * wd) * inv * 255f);
                        d.b = (byte)((B * ws + (d.b * (1f / 255f)) * wd) * inv * 255f);
                    }
                    d.a = (byte)(outA * 255f);
                    _pixels[idx] = d;
                }
            }

            _needsApply = true;
        }

        /// <summary>
        /// Uploads the edited buffer to the GPU.
        /// </summary>
        private void PushBufferToTexture()
        {
            if (_drawTexture) _drawTexture.Apply(updateMipmaps: false);
        }

        private void ClearBuffer()
        {
            // Before CreateTexture there is no buffer, so clearing does nothing.
            if (!_pixels.IsCreated) return;
            var clear = new Color32(0, 0, 0, 0);
            for (int i = 0; i < _pixels.Length; i++)
                _pixels[i] = clear;
        }

        private void ClearTexture()
        {
            ClearBuffer();
            PushBufferToTexture();
        }

        private void OnDestroy()
        {
            // A texture created in code is not freed with this object, so it is destroyed here.
            // _pixels points into it and must not be used afterwards.
            if (_drawTexture) Destroy(_drawTexture);
        }

        private void ToggleEraser()
        {
            _erasing = !_erasing;
            
            if (_eraseImageColor)
                _eraseImageColor.color = _erasing ? Color.green : Color.white;
        }

        private void WatchPanel()
        {
            if (!clearOnClose || !drawSurface) return;

            // The panel is taken to be the surface's direct parent.
            var panel = drawSurface.transform.parent;   // the sidebar panel
            bool open = panel && panel.gameObject.activeInHierarchy;

            // Only an open-to-closed transition resets. _panelWasOpen starts false, so a panel
            // that is already closed at startup triggers nothing.
            if (_panelWasOpen && !open) ResetDrawing();
            _panelWasOpen = open;
        }

        /// <summary>
        /// Wipes the drawing and hands input back to the model: pen off, eraser off, buffer
        /// cleared. Called when the panel closes so the next model drag is not painted over
        /// and stale lines cannot reappear on a model that was moved while the panel was shut.
        /// </summary>
        public void ResetDrawing()
        {
            if (_strokeActive) FinishStroke();
            // TogglePen flips the state, so it is called only when the pen is on. An unconditional
            // call would switch the pen on.
            if (_isPenActive) TogglePen();

            _erasing = false;
            if (_eraseImageColor) _eraseImageColor.color = Color.white;

            // ResetDrawing is public and can run before Start has created the texture.
            if (_drawTexture) ClearTexture();
            HidePanels();
        }

        private void TogglePen()
        {
            _isPenActive = !_isPenActive;

            if (_penImage)
                _penImage.color = _isPenActive ? Color.green : Color.white;

            if (drawSurface)
                drawSurface.gameObject.SetActive(_isPenActive);

            // Drop any stroke in progress, which would otherwise leave the finger
            // tracked and the next click joined to it.
            _strokeActive = false;
            _pointCount = 0;
            _strokeStamped = false;
            _activeTouchId = -1;
        }

        public void SetDrawColor(Color newColor)
        {
            drawColor = newColor;
            // drawing canvas button color update
            if (_buttonImageColor) _buttonImageColor.color = drawColor;

            // Picking a colour leaves the eraser and returns to drawing.
            _erasing = false;
            
            if (_eraseImageColor)
                _eraseImageColor.color = Color.white;

            HidePanels();
        }

        public void SetSize(int size)
        {
            brushSize = Mathf.Max(1, size);
            HidePanels();
        }

        private void HidePanels()
        {
            // Every pick closes all option panels. Null entries are skipped.
            foreach (var panel in panels)
            {
                if (panel) panel.SetActive(false);
            }
        }
    }
}
