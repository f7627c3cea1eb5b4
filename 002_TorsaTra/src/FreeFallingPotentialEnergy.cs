/*
 * Simulates a falling object and explains its potential and kinetic energy in four modes chosen
 * from a dropdown: staying at height h, falling to h/2, falling for time t, or falling until speed
 * v. Changing the mode or any input stops playback, recomputes the derived fields in
 * CalculatePhysics and redraws the formulas, labels, marker, ball, bars and HUD in a ground-state
 * preview. Play recomputes the physics, and Update then animates the ball rising from ground to h
 * and falling to the remaining height. It ends by snapping every display to the computed results.
 * All display methods read the shared derived fields, so CalculatePhysics must run before them.
 */
using DG.Tweening;
using TMPro;
using TexDrawLib;
using UnityEngine;
using UnityEngine.UI;

public class FreeFallingPotentialEnergy : MonoBehaviour
{
    // ==========================================
    // CONFIG - PHYSICS
    // ==========================================

    private const float G = 9.8f;

    // ==========================================
    // CONFIG - UI COLORS (TexDrawLib format)
    // ==========================================

    private const string ColM        = "#FF6B6B"; // Mass - Red
    /// <summary>
    /// These hex strings are placed verbatim inside TexDrawLib \color{} wrappers by Sym and Var.
    /// </summary>
    private const string ColH        = "#22C55E"; // Height - Green
    private const string ColT        = "#F97316"; // Time - Orange
    private const string ColV        = "#F43F5E"; // Velocity - Pink
    private const string ColG        = "#A78BFA"; // Gravity - Purple
    /// <summary>
    /// This shares its hex value with ColT, so the time symbol and the potential-energy symbol
    /// render in the same color.
    /// </summary>
    private const string ColEp       = "#F97316"; // Potential Energy
    private const string ColEk       = "#3B82F6"; // Kinetic Energy
    /// <summary>
    /// RefreshFormulaUI uses this for intermediate values, the remaining height h' and the fall
    /// distance x.
    /// </summary>
    private const string ColResult   = "#FACC15"; // Highlighted result

    // ==========================================
    // INSPECTOR - 3D SCENE
    // ==========================================

    [Header("3D Ball")]
    [SerializeField] private Transform ball3D;

    /// <summary>
    /// HeightToWorldY maps height 0 to worldGroundY and height _h to worldTopY, so the ball always
    /// spans the same world range whatever h is. With the defaults, h = 100 and height 50 give
    /// world Y 0.
    /// </summary>
    [Header("3D Ball World Position")]
    [SerializeField] private float worldGroundY = -3f;
    [SerializeField] private float worldTopY    =  3f;

    /// <summary>
    /// Rotation is applied only while playing, around the world X axis, during both the rise and
    /// the fall.
    /// </summary>
    [Header("3D Ball Rotation")]
    [SerializeField] private bool  rotateBall      = true;
    [SerializeField] private float rotationSpeed   = 360f; // degrees/sec

    /// <summary>
    /// HeightToUIY maps height 0 to uiGroundY and _h to uiTopY for the anchored Y of the target
    /// marker and the vertical line. With the defaults, 50 of 100 m lands at UI Y 0.
    /// </summary>
    [Header("UI Stage Y")]
    [SerializeField] private float uiGroundY = -250f;
    [SerializeField] private float uiTopY    =  250f;

    // ==========================================
    // INSPECTOR - UI INPUT
    // ==========================================

    [Header("UI - Dropdown")]
    [SerializeField] private TMP_Dropdown modeDropdown;

    /// <summary>
    /// Each input field is paired with a slider by SetupBidirectional. Each pair is shown or hidden
    /// per mode by SetGroupActive.
    /// </summary>
    [Header("UI - Mass")]
    [SerializeField] private TMP_InputField inputM;
    [SerializeField] private Slider         sliderM;

    [Header("UI - Height")]
    [SerializeField] private TMP_InputField inputH;
    [SerializeField] private Slider         sliderH;

    [Header("UI - Time")]
    [SerializeField] private TMP_InputField inputT;
    [SerializeField] private Slider         sliderT;

    [Header("UI - Velocity")]
    [SerializeField] private TMP_InputField inputV;
    [SerializeField] private Slider         sliderV;

    // ==========================================
    // INSPECTOR - UI TEXT ELEMENTS
    // ==========================================

    [Header("UI - Text Panels")]
    [SerializeField] private TextMeshProUGUI exampleLabel;
    /// <summary>
    /// panelInfoTxt lists the formula and the given values. The eq1 and eq2 pairs show worked steps
    /// and results. Mode 0 clears the eq2 pair because it has only one step.
    /// </summary>
    [SerializeField] private TEXDraw         panelInfoTxt;
    [SerializeField] private TEXDraw         eq1ExplanationTxt;
    [SerializeField] private TEXDraw         eq1ResultTxt;
    [SerializeField] private TEXDraw         eq2ExplanationTxt;
    [SerializeField] private TEXDraw         eq2ResultTxt;

    [Header("Stage Labels")]
    [SerializeField] private TextMeshProUGUI topHeightLabel;
    [SerializeField] private TextMeshProUGUI groundHeightLabel;  // h = 0
    /// <summary>
    /// This label is moved to the UI Y of the remaining height. Its text depends on the mode.
    /// </summary>
    [SerializeField] private TextMeshProUGUI targetMarkerLabel;

    [Header("Optional UI Marker")]
    [SerializeField] private RectTransform targetMarkerLine;
    /// <summary>
    /// This line is stretched from the ground position up to the ball's current height.
    /// </summary>
    [SerializeField] private RectTransform verticalHeightLine;

    // ==========================================
    // INSPECTOR - ENERGY BARS
    // ==========================================

    [Header("Energy Bars (Image Type = Filled, Vertical, Origin = Bottom)")]
    [SerializeField] private Image kineticBarFill;
    /// <summary>
    /// Each bar's fillAmount is that energy's fraction of the total energy m·g·h.
    /// </summary>
    [SerializeField] private Image potentialBarFill;

    /// <summary>
    /// This is multiplied by Time.deltaTime to form the Lerp factor. At 60 fps with a value of 6,
    /// each frame closes about 10% of the remaining gap to the target.
    /// </summary>
    [Tooltip("যত বেশি, বার তত দ্রুত target-এ পৌঁছায় (smooth fill speed)")]
    [SerializeField] private float barSmoothSpeed = 6f;

    // ==========================================
    // INSPECTOR - HUD LABELS
    // ==========================================

    [Header("HUD Labels")]
    [SerializeField] private TextMeshProUGUI hudHeightLabel;    // "Height=..."
    [SerializeField] private TextMeshProUGUI hudVelocityLabel;  // "Velocity=..."
    [SerializeField] private TextMeshProUGUI hudEkLabel;        // "Ek= ..."
    [SerializeField] private TextMeshProUGUI hudEpLabel;        // "Ep= ..."
    [SerializeField] private TextMeshProUGUI hudTimeLabel;      // "Time=..."

    // ==========================================
    // INSPECTOR - BUTTONS
    // ==========================================

    [Header("Buttons")]
    [SerializeField] private Button playButton;
    [SerializeField] private Button resetButton;

    // ==========================================
    // ANIMATION DURATION
    // ==========================================

    [Header("Animation Duration")]
    [SerializeField] private float riseAnimationDuration = 1.5f;
    /// <summary>
    /// Only the visual length of the fall. The physical fall time _targetTime is stretched over it,
    /// so playback is not real time.
    /// </summary>
    [SerializeField] private float fallAnimationDuration = 1.7f;
    /// <summary>
    /// A value of -1 means no mode is active. RestoreModeDefaults ignores it, and CalculatePhysics
    /// leaves the derived fields untouched for it.
    /// </summary>
    private int _activeMode = -1;

    // ==========================================
    // RUNTIME - VALUES & STATE
    // ==========================================

    private float _m, _h, _t, _v;

    // Calculated simulation results
    private float _fallDistance;
    /// <summary>
    /// This is the height at the end of the motion. The final Ep, the target marker and the last
    /// animation frame all use it.
    /// </summary>
    private float _remainHeight;
    private float _targetVelocity;
    private float _targetTime;
    /// <summary>
    /// The total energy m·g·h is the denominator for both bar fills and the source of Ek by
    /// conservation.
    /// </summary>
    private float _totalEnergy;
    private float _ep;
    private float _ek;

    // Animation state
    private float _animTime;
    /// <summary>
    /// Update does nothing unless this is true. StopOnly clears it, and so does the last animation
    /// frame.
    /// </summary>
    private bool  _isPlaying;

    // Bar smooth current values
    private float _epFillCurrent;
    /// <summary>
    /// These current fills persist between frames so UpdateEnergyBarsSmooth can ease toward its
    /// targets. SnapEnergyBars overwrites them.
    /// </summary>
    private float _ekFillCurrent;

    // Cached TEXDraw symbols
    private string _symM, _symH, _symT, _symV, _symG, _symEp, _symEk;

    // Flag to know if Start() has run
    private bool _isInitialized;

    // ==========================================
    // UNITY LIFECYCLE
    // ==========================================

    private void Awake()
    {
        // The symbols are cached here, before Start, so the first RefreshFormulaUI call from Start
        // already has them.
        CacheSymbols();
    }

    private void Start()
    {
        // Listeners are wired before the default state is applied. The default state writes the UI
        // through WithoutNotify calls, so none of these listeners fire during that.
        SetupDropdown();
        SetupButtons();
        SetupSliders();
        SetupInputBindings();

        // This is set before InitializeToDefaultState so later OnEnable calls know setup is
        // complete.
        _isInitialized = true;

        InitializeToDefaultState();
    }

    private void OnEnable()
    {
        // Skip on first enable (before Start has wired things up)
        if (!_isInitialized)
            return;

        // Re-enabling the object always returns to mode 0 and its defaults, discarding the
        // previous dropdown choice and inputs.
        InitializeToDefaultState();
    }

    private void OnDisable()
    {
        // This stops playback without moving the ball or the bars. OnEnable redraws everything
        // anyway.
        StopOnly();
    }

    private void Update()
    {
        if (!_isPlaying)
            return;

        // The animation advances only here, once per frame, while _isPlaying is true.
        UpdateSimulation();
    }
    // ==========================================
    // SYMBOL CACHING
    // ==========================================

    private void CacheSymbols()
    {
        // Each symbol becomes a TexDrawLib colored group, for example {\color{#FF6B6B}m}.
        _symM  = Sym(ColM,  "m");
        _symH  = Sym(ColH,  "h");
        _symT  = Sym(ColT,  "t");
        _symV  = Sym(ColV,  "v");
        _symG  = Sym(ColG,  "g");
        _symEp = Sym(ColEp, "E_p");
        _symEk = Sym(ColEk, "E_k");
    }

    // ==========================================
    // SETUP
    // ==========================================

    private void SetupDropdown()
    {
        if (modeDropdown == null) return;

        // The value is set without notify so OnModeChanged does not run before the inputs are
        // bound. InitializeToDefaultState applies mode 0 explicitly afterwards.
        modeDropdown.SetValueWithoutNotify(0);
        // Removing before adding keeps a single registration of the handler even if setup runs
        // again.
        modeDropdown.onValueChanged.RemoveListener(OnModeChanged);
        modeDropdown.onValueChanged.AddListener(OnModeChanged);
    }

    private void SetupButtons()
    {
        if (playButton != null)
        {
            // The same remove-then-add pattern prevents duplicate click handlers.
            playButton.onClick.RemoveListener(PlaySimulation);
            playButton.onClick.AddListener(PlaySimulation);
        }

        if (resetButton != null)
        {
            resetButton.onClick.RemoveListener(ResetSimulation);
            resetButton.onClick.AddListener(ResetSimulation);
        }
    }

    // ==========================================
    // SLIDER RANGE
    // ==========================================

    private void SetupSliders()
    {
        // Mass: 0.5 kg to 10 kg
        SetupSliderRange(sliderM, 0.5f, 10f);

        // Height: 10 m to 300 m
        SetupSliderRange(sliderH, 10f, 300f);

        // Time and velocity ranges are dynamic
        SetupSliderRange(sliderT, 0f, 20f);
        // The time and velocity maxima here are only starting values. ClampTimeAndVelocity
        // replaces them from h whenever h or the mode changes.
        SetupSliderRange(sliderV, 0f, 100f);
    }

    private static void SetupSliderRange(Slider slider, float min, float max)
    {
        // A missing slider is skipped, and its variable then changes only through the mode
        // defaults.
        if (slider == null) return;

        slider.minValue = min;
        slider.maxValue = max;
    }

    // ==========================================
    // INPUT BINDINGS
    // ==========================================

    private void SetupInputBindings()
    {
        // Every input callback stores the value, stops any running animation and redraws the
        // ground preview. Editing during playback therefore cancels it.
        SetupBidirectional(inputM, sliderM, value =>
        {
            _m = Mathf.Max(0.01f, value);
            StopOnly();
            RefreshGroundPreview();
        });

        SetupBidirectional(inputH, sliderH, value =>
        {
            _h = Mathf.Max(0.01f, value);
            // Changing h moves the time and velocity slider maxima, and it pulls t and v down if
            // they now exceed the new limits.
            ClampTimeAndVelocity();
            StopOnly();
            RefreshGroundPreview();
        });

        SetupBidirectional(inputT, sliderT, value =>
        {
            // sqrt(2h/g) is the time to fall the full height. For h = 100 that is about 4.52 s, so
            // t can never put the object below ground.
            float maxTime = (_h > 0) ? Mathf.Sqrt((2f * _h) / G) : 0f;
            _t = Mathf.Clamp(value, 0f, maxTime);
            // When clamping changes the value, it is written back to both controls without notify,
            // so no listener loop starts.
            if (!Mathf.Approximately(_t, value))
                SetSafeUI(inputT, sliderT, _t);
            StopOnly();
            RefreshGroundPreview();
        });

        SetupBidirectional(inputV, sliderV, value =>
        {
            // sqrt(2gh) is the impact speed from height h. For h = 100 that is about 44.27 m/s,
            // which caps v.
            float maxVel = (_h > 0) ? Mathf.Sqrt(2f * G * _h) : 0f;
            _v = Mathf.Clamp(value, 0f, maxVel);
            if (!Mathf.Approximately(_v, value))
                SetSafeUI(inputV, sliderV, _v);
            StopOnly();
            RefreshGroundPreview();
        });
    }

    /// <summary>
    /// Slider <-> InputField two-way sync.
    /// </summary>
    private static void SetupBidirectional(TMP_InputField input, Slider slider, System.Action<float> onValueChanged)
    {
        // Both controls are required. If either is missing, no binding is made for the pair.
        if (input == null || slider == null) return;

        // Slider -> Input
        slider.onValueChanged.AddListener(value =>
        {
            // The model callback runs first. The text is then reformatted unless the user is
            // typing in the field, so an edit in progress is not overwritten.
            onValueChanged?.Invoke(value);

            if (!input.isFocused)
                input.SetTextWithoutNotify(value.ToString("0.##"));
        });

        // Input -> Slider
        input.onValueChanged.AddListener(text =>
        {
            // Text that does not parse, such as an empty field or a lone minus sign, is ignored
            // until it becomes a number. Parsing uses the current culture.
            if (!float.TryParse(text, out float value))
                return;

            // The typed value is clamped to the slider range before it reaches the slider and the
            // callback. The field itself keeps the raw text until editing ends.
            value = Mathf.Clamp(value, slider.minValue, slider.maxValue);
            slider.SetValueWithoutNotify(value);
            onValueChanged?.Invoke(value);
        });

        // Finalize on end edit
        input.onEndEdit.AddListener(text =>
        {
            // On end edit, the field's text is rewritten to the clamped value in "0.##" form. The
            // callback is not invoked again, since it already received the clamped value while
            // typing.
            if (float.TryParse(text, out float value))
            {
                value = Mathf.Clamp(value, slider.minValue, slider.maxValue);
                input.SetTextWithoutNotify(value.ToString("0.##"));
            }
        });
    }

    /// <summary>
    /// This writes both controls without notify so programmatic changes never trigger the binding
    /// callbacks. Null controls are skipped.
    /// </summary>
    private static void SetSafeUI(TMP_InputField input, Slider slider, float value)
    {
        if (slider != null)
            slider.SetValueWithoutNotify(value);

        if (input != null)
            input.SetTextWithoutNotify(value.ToString("0.##"));
    }

    // ==========================================
    // MODE INITIALIZATION
    // ==========================================

    private void InitializeToDefaultState()
    {
        // Playback stops first so no animation frame runs against the defaults being restored.
        StopOnly();

        if (modeDropdown != null)
            modeDropdown.SetValueWithoutNotify(0);

        // Clearing the mode before OnModeChanged(0) makes the reset independent of whatever mode
        // was active.
        _activeMode = -1;
        OnModeChanged(0);
    }

    private void OnModeChanged(int mode)
    {
        _activeMode = mode;

        // All groups are hidden first. Then only mass and height, plus time for mode 2 or velocity
        // for mode 3, are shown again.
        HideAllInputGroups();
        // The mode's defaults are applied before the switch below, which sets the visible groups
        // and the example text.
        RestoreModeDefaults(mode);

        switch (_activeMode)
        {
            case 0: // h পর্যন্ত নামে
                SetGroupActive(inputM, sliderM, true);
                SetGroupActive(inputH, sliderH, true);
                SetModeDefaults(m: 2f, h: 100f, t: 0f, v: 0f);
                if (exampleLabel != null) exampleLabel.text = "2 †KwR f‡ii e¯‘ 100 wgUvi D”PZvq _vK‡j wefe kw³ KZ?";
                break;
            case 1: // h/2 পর্যন্ত নামে
                SetGroupActive(inputM, sliderM, true);
                SetGroupActive(inputH, sliderH, true);
                SetModeDefaults(m: 2f, h: 100f, t: 0f, v: 0f);
                if (exampleLabel != null) exampleLabel.text = "2 †KwR  f‡ii e¯‘ 100 wgUvi D”PZv †_‡K A‡a©K D”PZvq G‡j wefe kw³ KZ?";
                break;
            case 2: // t সময় পতন
                SetGroupActive(inputM, sliderM, true);
                SetGroupActive(inputH, sliderH, true);
                SetGroupActive(inputT, sliderT, true);
                SetModeDefaults(m: 2f, h: 100f, t: 2f, v: 0f);
                if (exampleLabel != null) exampleLabel.text = "2 †KwR f‡ii e¯‘ 100 wgUvi D”PZv †_‡K †Q‡o w`‡j 2 s c‡i wefe kw³ KZ?";
                break;
            case 3: // v বেগ
                SetGroupActive(inputM, sliderM, true);
                SetGroupActive(inputH, sliderH, true);
                SetGroupActive(inputV, sliderV, true);
                SetModeDefaults(m: 1f, h: 100f, t: 0f, v: 30f);
                if (exampleLabel != null) exampleLabel.text = "1 †KwR f‡ii e¯‘ 100 wgUvi D”PZv †_‡K c‡o †eM 30 wgUvi/‡m‡KÛ  n‡j wefe kw³ KZ?";
                break;
        }

        // The slider maxima are reconciled with the new h before the preview is computed and
        // drawn.
        ClampTimeAndVelocity();
        RefreshGroundPreview();
    }

    private void HideAllInputGroups()
    {
        SetGroupActive(inputM, sliderM, false);
        SetGroupActive(inputH, sliderH, false);
        SetGroupActive(inputT, sliderT, false);
        SetGroupActive(inputV, sliderV, false);
    }

    /// <summary>
    /// The values are assigned, then the slider limits are clamped, then the UI is written. A
    /// Slider clamps to its current range, so writing t or v before the maxima follow h could alter
    /// them.
    /// </summary>
    private void SetModeDefaults(float m, float h, float t, float v)
    {
        _m = m; _h = h; _t = t; _v = v;
        ClampTimeAndVelocity();

        SetSafeUI(inputM, sliderM, _m);
        SetSafeUI(inputH, sliderH, _h);
        SetSafeUI(inputT, sliderT, _t);
        SetSafeUI(inputV, sliderV, _v);
    }

    // ==========================================
    // PHYSICS CALCULATION
    // ==========================================

    private void CalculatePhysics()
    {
        // With m = 2 and h = 100, the total energy is 2 × 9.8 × 100 = 1960 J.
        _totalEnergy = _m * G * _h;

        switch (_activeMode)
        {
            // Mode 0 has no fall. The object stays at h, so Ep = 1960 J and Ek = 0 with the
            // defaults.
            case 0:
                _fallDistance = 0f;
                _remainHeight = _h;
                _targetVelocity = 0f;
                _targetTime = 0f;
                break;

            // Mode 1 falls h/2. For h = 100 that is 50 m, with v = sqrt(980) ≈ 31.3 m/s, t =
            // sqrt(100/9.8) ≈ 3.19 s and Ep = 2 × 9.8 × 50 = 980 J.
            case 1:
                _fallDistance = _h / 2f;
                _remainHeight = _h / 2f;
                _targetVelocity = Mathf.Sqrt(2f * G * _fallDistance);
                _targetTime = Mathf.Sqrt((2f * _fallDistance) / G);
                break;

            case 2:
                float maxTime = Mathf.Sqrt((2f * _h) / G);
                // t is clamped again here so the fall cannot exceed h even if _t was set
                // elsewhere.
                float safeTime = Mathf.Clamp(_t, 0f, maxTime);

                // 4.9 is half of G, giving x = ½gt². With t = 2, x = 19.6 m, the remaining height
                // is 80.4 m, v = 19.6 m/s and Ep ≈ 1575.84 J for m = 2.
                _fallDistance = 4.9f * safeTime * safeTime;
                _remainHeight = Mathf.Max(_h - _fallDistance, 0f);
                _targetVelocity = G * safeTime;
                _targetTime = safeTime;
                break;

            case 3:
                float maxVelocity = Mathf.Sqrt(2f * G * _h);
                // v is clamped to the impact speed so x cannot exceed h.
                float safeVelocity = Mathf.Clamp(_v, 0f, maxVelocity);

                // x = v²/2g. With m = 1 and v = 30, x ≈ 45.92 m, the remaining height is about
                // 54.08 m, t ≈ 3.06 s and Ep = 980 − 450 = 530 J.
                _fallDistance = (safeVelocity * safeVelocity) / (2f * G);
                _remainHeight = Mathf.Max(_h - _fallDistance, 0f);
                _targetVelocity = safeVelocity;
                _targetTime = safeVelocity / G;
                break;
        }

        _ep = _m * G * _remainHeight;
        // Ek follows from conservation, total minus Ep. It matches ½mv², for example 450 J in the
        // mode 3 default. The Max guards against a tiny negative result from float rounding.
        _ek = Mathf.Max(_totalEnergy - _ep, 0f);
    }

    private void ClampTimeAndVelocity()
    {
        // A non-positive h would make the limits zero or undefined, so the maxima stay as they
        // are.
        if (_h <= 0f)
            return;

        float maxTime = Mathf.Sqrt((2f * _h) / G);
        float maxVelocity = Mathf.Sqrt(2f * G * _h);

        if (sliderT != null)
        {
            // The floors of 0.1 s and 1 m/s keep each slider from collapsing to a zero-width
            // range. For h = 10, the limits are about 1.43 s and 14 m/s.
            sliderT.maxValue = Mathf.Max(maxTime, 0.1f);
            if (_t > sliderT.maxValue)
            {
                _t = sliderT.maxValue;
                SetSafeUI(inputT, sliderT, _t);
            }
        }

        if (sliderV != null)
        {
            sliderV.maxValue = Mathf.Max(maxVelocity, 1f);
            if (_v > sliderV.maxValue)
            {
                _v = sliderV.maxValue;
                SetSafeUI(inputV, sliderV, _v);
            }
        }
    }

    // ==========================================
    // SIMULATION STATE CONTROL
    // ==========================================

    private void PlaySimulation()
    {
        // The physics is recomputed at the moment Play is pressed, so the animation uses the
        // latest inputs.
        CalculatePhysics();

        _animTime   = 0f;
        _isPlaying  = true;

        // Playback starts with the ball at ground level and the bars snapped empty, so the rise
        // animation and the smoothing both begin from zero.
        UpdateBall3D(0f);
        UpdateVerticalLineUI(0f);
        UpdateTargetMarkerUI();
        SnapEnergyBars(0f, 0f);
        UpdateHud(0f, 0f, 0f, 0f, 0f);
    }

    /// <summary>
    /// Reset keeps the current mode and dropdown choice, and restores only that mode's defaults.
    /// </summary>
    private void ResetSimulation()
    {
        StopOnly();

        // শুধু active mode-এর default value restore
        RestoreModeDefaults(_activeMode);

        // UI + text + marker live preview refresh
        RefreshGroundPreview();
    }

    /// <summary>
    /// An unrecognized mode, including -1, matches no case and changes nothing.
    /// </summary>
    private void RestoreModeDefaults(int mode)
    {
        switch (mode)
        {
            case 0: // h পর্যন্ত নামে
                SetModeDefaults(m: 2f, h: 100f, t: 0f, v: 0f);
                break;

            case 1: // h/2 পর্যন্ত নামে
                SetModeDefaults(m: 2f, h: 100f, t: 0f, v: 0f);
                break;

            case 2: // t সময় পতন
                SetModeDefaults(m: 2f, h: 100f, t: 2f, v: 0f);
                break;

            case 3: // বেগ
                SetModeDefaults(m: 1f, h: 100f, t: 0f, v: 30f);
                break;
        }
    }

    /// <summary>
    /// This only clears the playback state. Callers are responsible for redrawing the ball, bars
    /// and HUD.
    /// </summary>
    private void StopOnly()
    {
        _isPlaying  = false;
        _animTime   = 0f;
    }

    // ==========================================
    // LIVE PREVIEW
    // ==========================================

    private void RefreshGroundPreview()
    {
        // CalculatePhysics runs first because the formula text, labels and marker all read the
        // fields it sets.
        CalculatePhysics();
        RefreshFormulaUI();
        UpdateStaticLabels();
        UpdateTargetMarkerUI();

        // The preview shows the ball at ground with empty bars and a zeroed HUD, while the formula
        // panels already show the final answers.
        UpdateBall3D(0f);
        UpdateVerticalLineUI(0f);
        SnapEnergyBars(0f, 0f);

        UpdateHud(0f, 0f, 0f, 0f, 0f);
    }

    // ==========================================
    // SIMULATION UPDATE
    // ==========================================

    private void UpdateSimulation()
    {
        // The timeline runs as a rise phase of length rise, followed by a fall phase of length
        // fall.
        _animTime += Time.deltaTime;

        // The 0.1 s floor prevents a division by zero when computing rise progress.
        float rise = Mathf.Max(riseAnimationDuration, 0.1f);
        // Mode 0, and any case with a negligible fall distance, gets no fall phase, so the total
        // time is just the rise.
        float fall = _fallDistance > 0.001f
            ? Mathf.Max(fallAnimationDuration, 0.1f)
            : 0f;

        float total = rise + fall;

        float currentHeight;
        float currentVelocity;
        float currentEk;
        float currentEp;
        float currentTime;

        if (_animTime <= rise)
        {
            float riseProgress = Mathf.Clamp01(_animTime / rise);
            // SmoothStep eases the lift in and out, so the ball slows near the ground and near the
            // top.
            float easedRiseProgress = Mathf.SmoothStep(0f, 1f, riseProgress);

            currentHeight = Mathf.Lerp(0f, _h, easedRiseProgress);
            currentVelocity = 0f;
            currentTime = 0f;

            // During the lift, Ep grows with height and Ek is held at zero, so the bars show only
            // stored energy.
            currentEp = _m * G * currentHeight;
            currentEk = 0f;
        }
        else if (fall > 0f)
        {
            // Progress is linear in animation time but mapped onto physical time, and height then
            // follows ½gt², so the ball visibly accelerates. Halfway through the mode 1 fall, t ≈
            // 1.6 s and only about 12.5 of the 50 m have been covered.
            float fallProgress = Mathf.Clamp01((_animTime - rise) / fall);

            currentTime = Mathf.Lerp(0f, _targetTime, fallProgress);

            float fallenDistance = 4.9f * currentTime * currentTime;
            fallenDistance = Mathf.Clamp(fallenDistance, 0f, _fallDistance);

            // The Max keeps the ball from dropping below the target height despite rounding.
            currentHeight = Mathf.Max(_h - fallenDistance, _remainHeight);
            currentVelocity = G * currentTime;

            currentEp = _m * G * currentHeight;
            currentEk = Mathf.Max(_totalEnergy - currentEp, 0f);
        }
        else
        {
            currentHeight = _h;
            currentVelocity = 0f;
            currentTime = 0f;

            currentEp = _totalEnergy;
            currentEk = 0f;
        }

        UpdateBall3D(currentHeight);
        UpdateVerticalLineUI(currentHeight);
        // The bars ease toward their targets each frame rather than jumping there.
        UpdateEnergyBarsSmooth(currentEp, currentEk);
        UpdateHud(currentHeight, currentVelocity, currentEk, currentEp, currentTime);

        if (rotateBall && ball3D)
        {
            ball3D.Rotate(Vector3.right, rotationSpeed * Time.deltaTime, Space.World);
        }

        // Playback continues until the full timeline has elapsed.
        if (_animTime < total)
            return;

        _isPlaying = false;

        // The final frame overwrites everything with the exact computed results, so no lerp or
        // smoothing residue is left on screen.
        UpdateBall3D(_remainHeight);
        UpdateVerticalLineUI(_remainHeight);
        SnapEnergyBars(_ep, _ek);
        UpdateHud(
            _remainHeight,
            _targetVelocity,
            _ek,
            _ep,
            _targetTime
        );
    }

    // ==========================================
    // COORDINATE HELPERS
    // ==========================================

    private void UpdateBall3D(float currentHeight)
    {
        if (ball3D == null)
            return;

        float worldY = HeightToWorldY(currentHeight);
        ball3D.position = new Vector3(
            ball3D.position.x,
            worldY,
            ball3D.position.z
        );
    }
    /// <summary>
    /// The height is normalized by _h and clamped to 0..1, so a non-positive _h puts the ball on
    /// the ground.
    /// </summary>
    private float HeightToWorldY(float height)
    {
        float t = (_h > 0) ? Mathf.Clamp01(height / _h) : 0f;
        return Mathf.Lerp(worldGroundY, worldTopY, t);
    }

    private float HeightToUIY(float height)
    {
        // This is the same normalization as the world mapping, but onto the UI stage range.
        float t = (_h > 0) ? Mathf.Clamp01(height / _h) : 0f;
        return Mathf.Lerp(uiGroundY, uiTopY, t);
    }

    // ==========================================
    // STAGE UI UPDATE
    // ==========================================

    private void UpdateStaticLabels()
    {
        // The top label always shows the full starting height h.
        if (topHeightLabel != null)
            topHeightLabel.text = "h = " + Num(_h) + " m";

        if (groundHeightLabel != null)
            groundHeightLabel.text = "h = 0";
    }

    private void UpdateTargetMarkerUI()
    {
        // In mode 1 with h = 100, the remaining height is 50, which puts the marker at UI Y 0 with
        // the default stage range.
        float targetUIY = HeightToUIY(_remainHeight);

        if (targetMarkerLine != null)
        {
            targetMarkerLine.anchoredPosition = new Vector2(
                targetMarkerLine.anchoredPosition.x,
                targetUIY
            );

            // The marker is forced visible on every refresh.
            targetMarkerLine.gameObject.SetActive(true);
        }

        if (targetMarkerLabel == null)
            return;

        targetMarkerLabel.rectTransform.anchoredPosition = new Vector2(
            targetMarkerLabel.rectTransform.anchoredPosition.x,
            targetUIY
        );

        // Modes 2 and 3 label the marker with the input t or v, while the marker itself still sits
        // at the remaining height.
        targetMarkerLabel.text =
            _activeMode == 0 ? "h = "   + Num(_remainHeight) + " m" :
            _activeMode == 1 ? "h/2 = " + Num(_remainHeight) + " m" :
            _activeMode == 2 ? "t = "   + Num(_t)            + " s" :
            _activeMode == 3 ? "v = "   + Num(_v)            + " m/s" :
            "";

        targetMarkerLabel.gameObject.SetActive(true);
    }
    private void UpdateVerticalLineUI(float currentHeight)
    {
        if (!verticalHeightLine)
            return;

        // The line runs from the ground position to the current height. Its center and length are
        // derived from both endpoints.
        float groundUIY = HeightToUIY(0f);
        float currentUIY = HeightToUIY(currentHeight);

        float lineHeight = Mathf.Abs(currentUIY - groundUIY);

        // For a full 100 of 100 m on the default stage, the endpoints are −250 and 250, so the
        // center is 0 and the length is 500.
        verticalHeightLine.anchoredPosition = new Vector2(
            verticalHeightLine.anchoredPosition.x,
            (groundUIY + currentUIY) / 2f
        );

        verticalHeightLine.sizeDelta = new Vector2(
            verticalHeightLine.sizeDelta.x,
            lineHeight
        );

        // The line is hidden when its length is 0.1 units or less, which means the ball is at
        // ground.
        verticalHeightLine.gameObject.SetActive(lineHeight > 0.1f);
    }

    // ==========================================
    // ENERGY BAR UPDATE
    // ==========================================

    private void UpdateEnergyBarsSmooth(float ep, float ek)
    {
        // The targets are fractions of the total energy, and they become zero when the total
        // energy is zero so no division by zero occurs.
        float targetEpFill = (_totalEnergy > 0) ? Mathf.Clamp01(ep / _totalEnergy) : 0f;
        float targetEkFill = (_totalEnergy > 0) ? Mathf.Clamp01(ek / _totalEnergy) : 0f;

        // Mathf.Lerp clamps its factor to 1, so on a long frame the bar jumps straight to its
        // target.
        _epFillCurrent = Mathf.Lerp(_epFillCurrent, targetEpFill, Time.deltaTime * barSmoothSpeed);
        _ekFillCurrent = Mathf.Lerp(_ekFillCurrent, targetEkFill, Time.deltaTime * barSmoothSpeed);

        ApplyBarFill();
    }

    private void SnapEnergyBars(float ep, float ek)
    {
        // Snapping sets the fills directly. It is used at Play, in the preview and on the final
        // frame.
        _epFillCurrent = (_totalEnergy > 0) ? Mathf.Clamp01(ep / _totalEnergy) : 0f;
        _ekFillCurrent = (_totalEnergy > 0) ? Mathf.Clamp01(ek / _totalEnergy) : 0f;

        ApplyBarFill();
    }

    private void ApplyBarFill()
    {
        // Missing bar images are skipped.
        if (potentialBarFill) potentialBarFill.fillAmount = _epFillCurrent;
        if (kineticBarFill)   kineticBarFill.fillAmount   = _ekFillCurrent;
    }

    // ==========================================
    // HUD UPDATE
    // ==========================================

    private void UpdateHud(float height, float velocity, float ek, float ep, float time)
    {
        if (hudHeightLabel)
            hudHeightLabel.text = "Height= " + Num(height) + " m";

        if (hudVelocityLabel)
            hudVelocityLabel.text = "Velocity= " + Num(velocity) + " m/s";

        // The HUD uses TextMeshPro rich-text <sub> tags, not TexDrawLib syntax.
        if (hudEkLabel)
            hudEkLabel.text = "E<sub>k</sub>= " + Num(ek) + " J";

        if (hudEpLabel)
            hudEpLabel.text = "E<sub>p</sub>= " + Num(ep) + " J";

        if (hudTimeLabel)
            hudTimeLabel.text = "Time= " + Num(time) + " s";
    }

    // ==========================================
    // FORMULA / RESULT TEXT UPDATE
    // ==========================================

    private void RefreshFormulaUI()
    {
        // Var produces colored TexDrawLib number groups for the input values.
        string vM = Var(ColM, _m);
        string vH = Var(ColH, _h);
        string vT = Var(ColT, _t);
        string vV = Var(ColV, _v);
        // The remaining height and the fall distance share the result color to mark them as
        // computed intermediates.
        string hp = Var(ColResult, _remainHeight);
        string x  = Var(ColResult, _fallDistance);

        if (panelInfoTxt != null)
        {
            // The C# literal "\\\\" yields a TeX "\\" line break. Each mode lists its formula,
            // then each given value with its unit, ending with g.
            panelInfoTxt.text =
                _activeMode == 0 ? _symEp + " = mgh \\\\" + _symM + " = " + vM + "\\ \\text{kg} \\\\" + _symH + " = " + vH + "\\ \\text{m} \\\\" + _symG + " = 9.8\\ \\text{m/s}^2" :
                _activeMode == 1 ? _symEp + " = mgh' \\\\h' = \\frac{h}{2} \\\\" + _symM + " = " + vM + "\\ \\text{kg} \\\\" + _symH + " = " + vH + "\\ \\text{m} \\\\" + _symG + " = 9.8\\ \\text{m/s}^2" :
                _activeMode == 2 ? _symEp + " = mg(h-x) \\\\x = \\frac{1}{2}gt^2 \\\\" + _symM + " = " + vM + "\\ \\text{kg} \\\\" + _symH + " = " + vH + "\\ \\text{m} \\\\" + _symT + " = " + vT + "\\ \\text{s} \\\\" + _symG + " = 9.8\\ \\text{m/s}^2" :
                _activeMode == 3 ? _symEp + " = mg(h-x) \\\\x = \\frac{v^2}{2g} \\\\" + _symM + " = " + vM + "\\ \\text{kg} \\\\" + _symH + " = " + vH + "\\ \\text{m} \\\\" + _symV + " = " + vV + "\\ \\text{m/s} \\\\" + _symG + " = 9.8\\ \\text{m/s}^2" :
                "";
        }

        // Mode 0 needs one step and blanks the second pair. The other modes compute an
        // intermediate (h' or x) in eq1 and then Ep in eq2.
        switch (_activeMode)
        {
            case 0:
                SetTex(eq1ExplanationTxt, "\\quad \\mathbf{E_p = mgh} \\\\" + "\\quad E_p = " + vM + " \\times 9.8 \\times " + vH);
                SetTex(eq1ResultTxt,      "\\quad \\boxed{E_p = " + Num(_ep) + "\\ \\text{J}}");
                SetTex(eq2ExplanationTxt, "");
                SetTex(eq2ResultTxt,      "");
                break;

            case 1:
                SetTex(eq1ExplanationTxt, "\\quad \\mathbf{h' = \\frac{h}{2}} \\\\" + "\\quad h' = " + "\\frac{" + vH + "}{2}");
                SetTex(eq1ResultTxt,      "\\quad h' = " + Num(_remainHeight) + "\\ \\text{m}");
                SetTex(eq2ExplanationTxt, "\\quad \\mathbf{E_p = mgh'} \\\\" + "\\quad E_p = " + vM + " \\times 9.8 \\times " + hp);
                SetTex(eq2ResultTxt,      "\\quad \\boxed{E_p = " + Num(_ep) + "\\ \\text{J}}");
                break;

            case 2:
                // The displayed x is rounded by Num, for example 19.6 m when t = 2.
                SetTex(eq1ExplanationTxt, "\\quad \\mathbf{x = \\frac{1}{2}gt^2} \\\\" + "\\quad x = " + "\\frac{1}{2}" + " \\times 9.8 \\times " + vT + "^2" );
                SetTex(eq1ResultTxt,      "\\quad x = " + Num(_fallDistance) + "\\ \\text{m}");
                SetTex(eq2ExplanationTxt, "\\quad \\mathbf{E_p = mg(h-x)} \\\\" + "\\quad E_p = " + vM + " \\times 9.8 \\times (" + vH + " - " + x + ")");
                SetTex(eq2ResultTxt,      "\\quad \\boxed{E_p = " + Num(_ep) + "\\ \\text{J}}");
                break;

            case 3:
                SetTex(eq1ExplanationTxt, "\\quad \\mathbf{x = \\frac{v^2}{2g}} \\\\" + "\\quad x = " + "\\frac{" + vV + "^2}{2 \\times 9.8}");
                SetTex(eq1ResultTxt,      "\\quad x = " + Num(_fallDistance) + "\\ \\text{m}");
                SetTex(eq2ExplanationTxt, "\\quad \\mathbf{E_p = mg(h-x)} \\\\" + "\\quad E_p = " + vM + " \\times 9.8 \\times (" + vH + " - " + x + ")");
                SetTex(eq2ResultTxt,      "\\quad \\boxed{E_p = " + Num(_ep) + "\\ \\text{J}}");
                break;
        }
    }

    // ==========================================
    // UI HELPERS
    // ==========================================

    private static void SetGroupActive(TMP_InputField input, Slider slider, bool state)
    {
        // The parent object is toggled when there is one, so anything grouped with the control
        // hides with it. Otherwise only the control itself is toggled.
        if (input != null)
        {
            Transform groupInput = input.transform.parent;
            (groupInput != null ? groupInput.gameObject : input.gameObject).SetActive(state);
        }

        if (slider != null)
        {
            Transform groupSlider = slider.transform.parent;
            (groupSlider != null ? groupSlider.gameObject : slider.gameObject).SetActive(state);
        }
    }

    private static void SetTex(TEXDraw tex, string value)
    {
        if (tex != null)
            tex.text = value;
    }

    /// <summary>
    /// Clean number formatting - "2" not "2.00", "2.5" not "2.50".
    /// </summary>
    private static string Num(float value)
    {
        // The "0.##" format drops trailing zeros and rounds to two decimals, so 1575.836 becomes
        // "1575.84". It uses the current culture's decimal separator.
        return value.ToString("0.##");
    }

    /// <summary>
    /// TexDrawLib colored variable wrapper.
    /// Output: {\color{#FF6B6B}2}
    /// </summary>
    private static string Var(string color, float value)
    {
        // The number is formatted by Num before it is wrapped, so colored values follow the same
        // rounding as the HUD.
        return "{\\color{" + color + "}" + Num(value) + "}";
    }

    /// <summary>
    /// TexDrawLib colored symbol wrapper.
    /// Output: {\color{#FF6B6B}m}
    /// </summary>
    private static string Sym(string color, string symbol)
    {
        return "{\\color{" + color + "}" + symbol + "}";
    }
}
