/*
 * Runs an interactive free-fall demonstration in Unity. The user picks one of five problem modes
 * from a dropdown and sets mass, height and, in some modes, one extra quantity through paired
 * input fields and sliders; the script then derives fall distance, speed, elapsed time and the
 * split between potential and kinetic energy. Any input change stops playback and calls
 * RefreshGroundPreview, which recomputes the physics and rewrites the TeX formula panels, labels,
 * marker, bars and HUD. Play lets Update animate a rise to full height and a fall to the computed
 * point, then snaps to exact values.
 */
using System;

using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FreeFallingKineticEnergy : MonoBehaviour
{
    /// <summary>
    /// Gravitational acceleration in m/s². The literal 19.6 used in several expressions below
    /// equals 2 × G and has to be kept in step with it.
    /// </summary>
    private const float G = 9.8f;

    /// <summary>
    /// Hex colours placed into TeX \color commands by Sym and Var, so a symbol and its substituted
    /// number share one colour in the formula panels.
    /// </summary>
    private const string ColM = "#FF6B6B";
    private const string ColH = "#22C55E";
    private const string ColT = "#F97316";
    private const string ColV = "#F43F5E";
    private const string ColX = "#38BDF8";
    private const string ColG = "#A78BFA";
    private const string ColEp = "#F97316";
    private const string ColEk = "#3B82F6";
    private const string ColResult = "#FACC15";

    [Header("3D Ball")]
    [SerializeField] private Transform ball3D;

    [Header("UI - Dropdown")]
    [SerializeField] private TMP_Dropdown modeDropdown;

    [Header("UI - Mass")]
    [SerializeField] private TMP_InputField inputM;
    [SerializeField] private Slider sliderM;

    [Header("UI - Height")]
    [SerializeField] private TMP_InputField inputH;
    [SerializeField] private Slider sliderH;

    [Header("UI - Time")]
    [SerializeField] private TMP_InputField inputT;
    [SerializeField] private Slider sliderT;

    [Header("UI - Velocity")]
    [SerializeField] private TMP_InputField inputV;
    [SerializeField] private Slider sliderV;

    [Header("UI - Fallen Distance (x)")]
    [SerializeField] private TMP_InputField inputX;
    [SerializeField] private Slider sliderX;

    [Header("UI - Text Panels")]
    [SerializeField] private TextMeshProUGUI exampleLabel;
    /// <summary>
    /// Receives the TeX summary of the active mode's formula and given values; the four eq fields
    /// below hold the worked steps and boxed results.
    /// </summary>
    [SerializeField] private TEXDraw panelInfoTxt;
    [SerializeField] private TEXDraw eq1ExplanationTxt;
    [SerializeField] private TEXDraw eq1ResultTxt;
    [SerializeField] private TEXDraw eq2ExplanationTxt;
    [SerializeField] private TEXDraw eq2ResultTxt;

    [Header("Stage Labels")]
    [SerializeField] private TextMeshProUGUI topHeightLabel;
    [SerializeField] private TextMeshProUGUI groundHeightLabel;
    [SerializeField] private TextMeshProUGUI targetMarkerLabel;

    [Header("Optional UI Marker")]
    [SerializeField] private RectTransform targetMarkerLine;
    [SerializeField] private RectTransform verticalHeightLine;

    [Header("Energy Bars (Image Type = Filled, Vertical, Origin = Bottom)")]
    [SerializeField] private Image kineticBarFill;
    [SerializeField] private Image potentialBarFill;

    [Header("HUD Labels")]
    [SerializeField] private TextMeshProUGUI hudHeightLabel;
    [SerializeField] private TextMeshProUGUI hudVelocityLabel;
    [SerializeField] private TextMeshProUGUI hudEkLabel;
    [SerializeField] private TextMeshProUGUI hudEpLabel;
    [SerializeField] private TextMeshProUGUI hudTimeLabel;

    [Header("Buttons")]
    [SerializeField] private Button playButton;
    [SerializeField] private Button resetButton;

    [Header("3D Ball World Position")]
    [SerializeField] private float worldGroundY = -3f;
    [SerializeField] private float worldTopY = 3f;

    [Header("3D Ball Rotation")]
    [SerializeField] private bool rotateBall = true;
    [SerializeField] private float rotationSpeed = 360f;

    [Header("UI Stage Y")]
    [SerializeField] private float uiGroundY = -250f;
    [SerializeField] private float uiTopY = 250f;

    [Tooltip("যত বেশি, বার তত দ্রুত target-এ পৌঁছায়")]
    [SerializeField] private float barSmoothSpeed = 6f;

    [Header("Animation Duration")]
    [SerializeField] private float riseAnimationDuration = 1.5f;
    [SerializeField] private float fallAnimationDuration = 1.7f;

    /// <summary>
    /// Current inputs in kg, m, s, m/s and m. Mode 0 reads _v, mode 1 reads _t and mode 3 reads _x;
    /// the other modes read only mass and height.
    /// </summary>
    private float _m;
    private float _h;
    private float _t;
    private float _v;
    private float _x;

    /// <summary>
    /// Stays -1 until OnModeChanged first runs; a value outside 0 to 4 matches no physics case.
    /// </summary>
    private int _activeMode = -1;

    /// <summary>
    /// Set by CalculatePhysics. In every mode the two add up to _h, since the fall distance is
    /// limited to _h.
    /// </summary>
    private float _fallDistance;
    private float _remainHeight;

    /// <summary>
    /// Speed and time at the end of the fall, shown in the final HUD snap and in the marker and
    /// formula texts.
    /// </summary>
    private float _targetVelocity;
    private float _targetTime;

    /// <summary>
    /// _totalEnergy is m·g·h at the top; _ep is whatever part of it _ek leaves, floored at zero.
    /// </summary>
    private float _totalEnergy;
    private float _ep;
    private float _ek;

    /// <summary>
    /// Seconds since Play was pressed; StopOnly resets it.
    /// </summary>
    private float _animTime;
    private bool _isPlaying;

    /// <summary>
    /// Kept between frames so that UpdateEnergyBarsSmooth eases from the previous fill;
    /// SnapEnergyBars overwrites them directly.
    /// </summary>
    private float _epFillCurrent;
    private float _ekFillCurrent;

    /// <summary>
    /// Coloured TeX symbols that never change, built once in Awake.
    /// </summary>
    private string _symM;
    private string _symH;
    private string _symT;
    private string _symV;
    private string _symX;
    private string _symG;
    private string _symEp;
    private string _symEk;

    /// <summary>
    /// Set only after Start has wired the listeners, so that OnEnable knows whether resetting is
    /// possible yet.
    /// </summary>
    private bool _isInitialized;

    /// <summary>
    /// Runs before Start, so the symbols exist when the first RefreshFormulaUI call reads them.
    /// </summary>
    private void Awake()
    {
        CacheSymbols();
    }

    /// <summary>
    /// Slider ranges and listeners must be in place before the defaults are pushed, because
    /// ClampDependentInputs then narrows the T, V and X maxima to the chosen height.
    /// </summary>
    private void Start()
    {
        SetupDropdown();
        SetupButtons();
        SetupSliders();
        SetupInputBindings();

        _isInitialized = true;

        InitializeToDefaultState();
    }

    /// <summary>
    /// On the first activation Unity calls OnEnable before Start, so the flag skips it; each later
    /// re-enable returns to mode 0 with its default values.
    /// </summary>
    private void OnEnable()
    {
        if (!_isInitialized)
        {
            return;
        }

        InitializeToDefaultState();
    }

    /// <summary>
    /// Halts playback only; the ball and bars stay where they are.
    /// </summary>
    private void OnDisable()
    {
        StopOnly();
    }

    /// <summary>
    /// Per-frame work happens only during playback; previews are driven by input events.
    /// </summary>
    private void Update()
    {
        if (!_isPlaying)
        {
            return;
        }

        UpdateSimulation();
    }

    private void CacheSymbols()
    {
        _symM = Sym(ColM, "m");
        _symH = Sym(ColH, "h");
        _symT = Sym(ColT, "t");
        _symV = Sym(ColV, "v");
        _symX = Sym(ColX, "x");
        _symG = Sym(ColG, "g");
        _symEp = Sym(ColEp, "E_p");
        _symEk = Sym(ColEk, "E_k");
    }

    /// <summary>
    /// Selecting index 0 without notifying avoids firing OnModeChanged here. Removing the listener
    /// before adding it keeps it from being registered twice.
    /// </summary>
    private void SetupDropdown()
    {
        if (modeDropdown == null)
        {
            return;
        }

        modeDropdown.SetValueWithoutNotify(0);
        modeDropdown.onValueChanged.RemoveListener(OnModeChanged);
        modeDropdown.onValueChanged.AddListener(OnModeChanged);
    }

    /// <summary>
    /// The same remove-then-add pattern keeps a single click handler per button.
    /// </summary>
    private void SetupButtons()
    {
        if (playButton != null)
        {
            playButton.onClick.RemoveListener(PlaySimulation);
            playButton.onClick.AddListener(PlaySimulation);
        }

        if (resetButton != null)
        {
            resetButton.onClick.RemoveListener(ResetSimulation);
            resetButton.onClick.AddListener(ResetSimulation);
        }
    }

    /// <summary>
    /// Mass spans 0.5 to 10 kg and height 10 to 300 m. The T, V and X maxima set here are later
    /// replaced by ClampDependentInputs from the current height.
    /// </summary>
    private void SetupSliders()
    {
        SetupSliderRange(sliderM, 0.5f, 10f);
        SetupSliderRange(sliderH, 10f, 300f);
        SetupSliderRange(sliderT, 0f, 20f);
        SetupSliderRange(sliderV, 0f, 100f);
        SetupSliderRange(sliderX, 0f, 300f);
    }

    /// <summary>
    /// Each callback stores a clamped value, stops playback and rebuilds the preview. Typed text
    /// has already been clamped to the slider range before these callbacks see it.
    /// </summary>
    private void SetupInputBindings()
    {
        SetupBidirectional(inputM, sliderM, value =>
        {
            // The 0.01 floor keeps the mass positive.
            _m = Mathf.Max(0.01f, value);
            StopOnly();
            RefreshGroundPreview();
        });

        SetupBidirectional(inputH, sliderH, value =>
        {
            _h = Mathf.Max(0.01f, value);
            // Changing the height moves the reachable T, V and X limits, so these are clamped
            // before the preview is computed.
            ClampDependentInputs();
            StopOnly();
            RefreshGroundPreview();
        });

        SetupBidirectional(inputT, sliderT, value =>
        {
            // Time to reach the ground from rest is √(2h/G); h = 100 gives about 4.52 s.
            float maxT = _h > 0f ? Mathf.Sqrt((2f * _h) / G) : 0f;
            _t = Mathf.Clamp(value, 0f, maxT);
            // When the value was clamped, the slider and text are rewritten without notification
            // so that they show the stored value without calling back here.
            if (!Mathf.Approximately(_t, value))
            {
                SetSafeUI(inputT, sliderT, _t);
            }
            StopOnly();
            RefreshGroundPreview();
        });

        SetupBidirectional(inputV, sliderV, value =>
        {
            // Impact speed is √(2·G·h), with 19.6 standing for 2·G; h = 100 gives about 44.27 m/s.
            float maxV = _h > 0f ? Mathf.Sqrt(19.6f * _h) : 0f;
            _v = Mathf.Clamp(value, 0f, maxV);
            if (!Mathf.Approximately(_v, value))
            {
                SetSafeUI(inputV, sliderV, _v);
            }
            StopOnly();
            RefreshGroundPreview();
        });

        SetupBidirectional(inputX, sliderX, value =>
        {
            // Fallen distance cannot exceed the drop height.
            _x = Mathf.Clamp(value, 0f, _h);
            if (!Mathf.Approximately(_x, value))
            {
                SetSafeUI(inputX, sliderX, _x);
            }
            StopOnly();
            RefreshGroundPreview();
        });
    }

    /// <summary>
    /// Forces the dropdown to mode 0 without an event and then applies mode 0 directly, so the
    /// fields, visible groups and texts match whatever state came before.
    /// </summary>
    private void InitializeToDefaultState()
    {
        StopOnly();

        if (modeDropdown != null)
        {
            modeDropdown.SetValueWithoutNotify(0);
        }

        _activeMode = -1;
        OnModeChanged(0);
    }

    /// <summary>
    /// Hides every input group, loads the mode's defaults, then shows mass and height plus the
    /// mode's extra control. Modes 2 and 4 fix the end point at half height and at the ground, so
    /// they show no extra control.
    /// </summary>
    private void OnModeChanged(int mode)
    {
        _activeMode = mode;

        HideAllInputGroups();
        RestoreModeDefaults(mode);

        switch (_activeMode)
        {
            case 0:
                SetGroupActive(inputM, sliderM, true);
                SetGroupActive(inputH, sliderH, true);
                SetGroupActive(inputV, sliderV, true);
                SetModeDefaults(2f, 100f, 0f, 20f, 0f);
                // The example text is a fixed literal and is not rebuilt when the user edits the
                // values.
                if (exampleLabel != null)
                    exampleLabel.text = "2 †KwR f‡ii e¯‘‡K 100 wgUvi D”PZv †_‡K †Q‡o †`Iqv n‡jv| e¯‘wUi †e‡Mi gvb 20 wgUvi/‡m‡KÛ   n‡j MwZkw³ KZ?";
                break;
            case 1:
                SetGroupActive(inputM, sliderM, true);
                SetGroupActive(inputH, sliderH, true);
                SetGroupActive(inputT, sliderT, true);
                SetModeDefaults(2f, 100f, 2f, 0f, 0f);
                if (exampleLabel != null)
                    exampleLabel.text = "2 †KwR f‡ii e¯‘‡K 100 wgUvi D”PZv †_‡K †Q‡o †`Iqv n‡jv| 2 †m‡KÛ ci e¯‘wUi MwZkw³ KZ?";
                break;
            case 2:
                SetGroupActive(inputM, sliderM, true);
                SetGroupActive(inputH, sliderH, true);
                SetModeDefaults(3f, 100f, 0f, 0f, 0f);
                if (exampleLabel != null)
                    exampleLabel.text = "3 †KwR f‡ii e¯‘‡K 100 wgUvi D”PZv †_‡K †Q‡o †`Iqv n‡jv| e¯‘wU A‡a©K D”PZvq †b‡g Avm‡j MwZkw³ KZ?";
                break;
            case 3:
                SetGroupActive(inputM, sliderM, true);
                SetGroupActive(inputH, sliderH, true);
                SetGroupActive(inputX, sliderX, true);
                SetModeDefaults(1f, 100f, 0f, 0f, 40f);
                if (exampleLabel != null)
                    exampleLabel.text = "1 †KwR f‡ii e¯‘‡K 100 wgUvi D”PZv †_‡K †Q‡o w`‡j e¯‘wU 40 wgUvi wb‡P †b‡g Avm‡j MwZkw³ KZ?";
                break;
            case 4:
                SetGroupActive(inputM, sliderM, true);
                SetGroupActive(inputH, sliderH, true);
                SetModeDefaults(1f, 100f, 0f, 0f, 0f);
                if (exampleLabel != null)
                    exampleLabel.text = "1 †KwR f‡ii e¯‘‡K 100 wgUvi D”PZv †_‡K †Q‡o w`‡j f‚-c„ô ¯úk© Kivi gyn~‡Z© MwZkw³ KZ?";
                break;
        }

        // Slider limits are recomputed for the new height before the preview is built.
        ClampDependentInputs();
        RefreshGroundPreview();
    }

    private void HideAllInputGroups()
    {
        SetGroupActive(inputM, sliderM, false);
        SetGroupActive(inputH, sliderH, false);
        SetGroupActive(inputT, sliderT, false);
        SetGroupActive(inputV, sliderV, false);
        SetGroupActive(inputX, sliderX, false);
    }

    /// <summary>
    /// ClampDependentInputs runs before the UI writes because a slider clamps a value to its own
    /// range, so a stale maximum would change the shown value. The writes do not notify, so no
    /// input callbacks fire.
    /// </summary>
    private void SetModeDefaults(float m, float h, float t, float v, float x)
    {
        _m = m;
        _h = h;
        _t = t;
        _v = v;
        _x = x;
        ClampDependentInputs();

        SetSafeUI(inputM, sliderM, _m);
        SetSafeUI(inputH, sliderH, _h);
        SetSafeUI(inputT, sliderT, _t);
        SetSafeUI(inputV, sliderV, _v);
        SetSafeUI(inputX, sliderX, _x);
    }

    /// <summary>
    /// Works out the fall distance, remaining height, final speed and time for the active mode,
    /// then splits the total energy. Only the inputs that the mode uses are read.
    /// </summary>
    private void CalculatePhysics()
    {
        // For example m = 2 and h = 100 give 2·9.8·100 = 1960 J.
        _totalEnergy = _m * G * _h;

        switch (_activeMode)
        {
            // From v² = 2gx: v = 20 gives x = 400/19.6 ≈ 20.41 m, leaving about 79.59 m, with t =
            // 20/9.8 ≈ 2.04 s.
            case 0:
                float maxV = Mathf.Sqrt(2f * G * _h);
                float v = Mathf.Clamp(_v, 0f, maxV);
                _fallDistance = (v * v) / 19.6f;
                _remainHeight = Mathf.Max(_h - _fallDistance, 0f);
                _targetVelocity = v;
                _targetTime = v / G;
                break;

            // t = 2 gives ½·9.8·4 = 19.6 m fallen and v = 19.6 m/s.
            case 1:
                float maxT = Mathf.Sqrt(2f * _h / G);
                float t = Mathf.Clamp(_t, 0f, maxT);
                _fallDistance = 0.5f * G * t * t;
                _remainHeight = Mathf.Max(_h - _fallDistance, 0f);
                _targetVelocity = G * t;
                _targetTime = t;
                break;

            // Half the height falls, so v² = g·h; h = 100 gives v ≈ 31.30 m/s and t = √(100/9.8) ≈
            // 3.19 s.
            case 2:
                _fallDistance = _h * 0.5f;
                _remainHeight = _h * 0.5f;
                _targetVelocity = Mathf.Sqrt(G * _h);
                _targetTime = Mathf.Sqrt(2f * _fallDistance / G);
                break;

            // x = 40 gives v = √784 = 28 m/s and t = √(80/9.8) ≈ 2.86 s.
            case 3:
                _fallDistance = Mathf.Clamp(_x, 0f, _h);
                _remainHeight = Mathf.Max(_h - _fallDistance, 0f);
                _targetVelocity = Mathf.Sqrt(19.6f * _fallDistance);
                _targetTime = Mathf.Sqrt(2f * _fallDistance / G);
                break;

            // The whole height falls; h = 100 gives v ≈ 44.27 m/s and t ≈ 4.52 s.
            case 4:
                _fallDistance = _h;
                _remainHeight = 0f;
                _targetVelocity = Mathf.Sqrt(19.6f * _h);
                _targetTime = Mathf.Sqrt(2f * _h / G);
                break;
        }

        // m·g·x equals ½mv² because v² = 2gx. In mode 0 with m = 2 and v = 20: 2·9.8·20.41 ≈ 400 J
        // = ½·2·20².
        _ek = _m * G * _fallDistance;
        _ep = Mathf.Max(_totalEnergy - _ek, 0f);
    }

    /// <summary>
    /// Limits the T, V and X sliders to what the current height allows, pulling any stored value
    /// above the new maximum down to it. The 0.1 and 1 floors keep each slider range non-empty.
    /// CalculatePhysics clamps t and v again against the exact limits.
    /// </summary>
    private void ClampDependentInputs()
    {
        if (_h <= 0f)
        {
            return;
        }

        float maxT = Mathf.Sqrt(2f * _h / G);
        float maxV = Mathf.Sqrt(19.6f * _h);

        if (sliderT != null)
        {
            sliderT.maxValue = Mathf.Max(maxT, 0.1f);
            if (_t > sliderT.maxValue)
            {
                _t = sliderT.maxValue;
                SetSafeUI(inputT, sliderT, _t);
            }
        }

        if (sliderV != null)
        {
            sliderV.maxValue = Mathf.Max(maxV, 1f);
            if (_v > sliderV.maxValue)
            {
                _v = sliderV.maxValue;
                SetSafeUI(inputV, sliderV, _v);
            }
        }

        if (sliderX != null)
        {
            sliderX.maxValue = Mathf.Max(_h, 1f);
            if (_x > sliderX.maxValue)
            {
                _x = sliderX.maxValue;
                SetSafeUI(inputX, sliderX, _x);
            }
        }
    }

    /// <summary>
    /// Physics is recomputed first, because the marker and the final snap read its results.
    /// Everything is then placed in the ground state so that the first Update frame starts the rise
    /// from zero.
    /// </summary>
    private void PlaySimulation()
    {
        CalculatePhysics();

        _animTime = 0f;
        _isPlaying = true;

        UpdateBall3D(0f);
        UpdateVerticalLineUI(0f);
        UpdateTargetMarkerUI();
        SnapEnergyBars(0f, 0f);
        UpdateHud(0f, 0f, 0f, 0f, 0f);
    }

    /// <summary>
    /// Restores the defaults of the current mode while keeping the selected mode and the visible
    /// input groups.
    /// </summary>
    private void ResetSimulation()
    {
        StopOnly();
        RestoreModeDefaults(_activeMode);
        ClampDependentInputs();
        RefreshGroundPreview();
    }

    /// <summary>
    /// Holds the same numbers as OnModeChanged; a mode outside 0 to 4 leaves the values unchanged.
    /// </summary>
    private void RestoreModeDefaults(int mode)
    {
        switch (mode)
        {
            case 0:
                SetModeDefaults(2f, 100f, 0f, 20f, 0f);
                break;
            case 1:
                SetModeDefaults(2f, 100f, 2f, 0f, 0f);
                break;
            case 2:
                SetModeDefaults(3f, 100f, 0f, 0f, 0f);
                break;
            case 3:
                SetModeDefaults(1f, 100f, 0f, 0f, 40f);
                break;
            case 4:
                SetModeDefaults(1f, 100f, 0f, 0f, 0f);
                break;
        }
    }

    /// <summary>
    /// Touches only the playback state; callers refresh the visuals themselves.
    /// </summary>
    private void StopOnly()
    {
        _isPlaying = false;
        _animTime = 0f;
    }

    /// <summary>
    /// Shows a static preview: the ball sits on the ground and the bars and HUD read zero, while
    /// the formulas and marker already show the computed result. CalculatePhysics must come first
    /// because every later call reads its fields.
    /// </summary>
    private void RefreshGroundPreview()
    {
        CalculatePhysics();

        RefreshFormulaUI();
        UpdateStaticLabels();
        UpdateTargetMarkerUI();

        UpdateBall3D(0f);
        UpdateVerticalLineUI(0f);
        SnapEnergyBars(0f, 0f);
        UpdateHud(0f, 0f, 0f, 0f, 0f);
    }

    /// <summary>
    /// Plays two phases in sequence: an eased rise from the ground to _h, then a fall to
    /// _remainHeight. The defaults give 1.5 + 1.7 = 3.2 s in total.
    /// </summary>
    private void UpdateSimulation()
    {
        _animTime += Time.deltaTime;

        float rise = Mathf.Max(riseAnimationDuration, 0.1f);
        // When almost nothing falls, as in mode 0 with v = 0, the fall phase is zero, so the ball
        // rises and then holds at the top.
        float fall = _fallDistance > 0.001f ? Mathf.Max(fallAnimationDuration, 0.1f) : 0f;
        float total = rise + fall;

        float currentHeight;
        float currentVelocity;
        float currentTime;
        float currentEk;
        float currentEp;

        if (_animTime <= rise)
        {
            float p = Mathf.Clamp01(_animTime / rise);
            // SmoothStep eases the start and end of the rise.
            float smooth = Mathf.SmoothStep(0f, 1f, p);

            currentHeight = Mathf.Lerp(0f, _h, smooth);
            currentVelocity = 0f;
            currentTime = 0f;
            currentEp = _m * G * currentHeight;
            currentEk = 0f;
        }
        else if (fall > 0f)
        {
            // Time advances linearly over the fall phase, so the distance fallen grows
            // quadratically and the ball visibly speeds up. In mode 4 with h = 100, halfway gives
            // t ≈ 2.26 s but only 25 m fallen.
            float q = Mathf.Clamp01((_animTime - rise) / fall);

            currentTime = Mathf.Lerp(0f, _targetTime, q);

            float fallen = 0.5f * G * currentTime * currentTime;
            // Clamping to the target distance and to _remainHeight keeps float overshoot from
            // carrying the ball past the end point.
            fallen = Mathf.Clamp(fallen, 0f, _fallDistance);

            currentHeight = Mathf.Max(_h - fallen, _remainHeight);
            currentVelocity = G * currentTime;
            currentEk = _m * G * fallen;
            currentEp = Mathf.Max(_totalEnergy - currentEk, 0f);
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
        UpdateEnergyBarsSmooth(currentEp, currentEk);
        UpdateHud(currentHeight, currentVelocity, currentEk, currentEp, currentTime);

        if (rotateBall && ball3D != null)
        {
            // Spins the ball about the world X axis at rotationSpeed degrees per second for the
            // whole playback.
            ball3D.Rotate(Vector3.right, rotationSpeed * Time.deltaTime, Space.World);
        }

        // The smoothed bars lag behind their targets, so the last step writes the exact derived
        // values.
        if (_animTime >= total)
        {
            _isPlaying = false;

            UpdateBall3D(_remainHeight);
            UpdateVerticalLineUI(_remainHeight);
            SnapEnergyBars(_ep, _ek);
            UpdateHud(_remainHeight, _targetVelocity, _ek, _ep, _targetTime);
        }
    }

    /// <summary>
    /// Unity's bool conversion on an object also treats a destroyed object as missing.
    /// </summary>
    private void UpdateBall3D(float currentHeight)
    {
        if (!ball3D)
        {
            return;
        }

        float worldY = HeightToWorldY(currentHeight);
        ball3D.position = new Vector3(ball3D.position.x, worldY, ball3D.position.z);
    }

    /// <summary>
    /// Maps a height onto the world range. With h = 100, height 79.59 gives p ≈ 0.796 and Y ≈ -3 +
    /// 6·0.796 ≈ 1.78.
    /// </summary>
    private float HeightToWorldY(float height)
    {
        float p = _h > 0f ? Mathf.Clamp01(height / _h) : 0f;
        return Mathf.Lerp(worldGroundY, worldTopY, p);
    }

    /// <summary>
    /// The same mapping onto anchored UI Y; with the default range, half of _h lands at 0.
    /// </summary>
    private float HeightToUIY(float height)
    {
        float p = _h > 0f ? Mathf.Clamp01(height / _h) : 0f;
        return Mathf.Lerp(uiGroundY, uiTopY, p);
    }

    /// <summary>
    /// The top label follows the current height; the ground label is fixed.
    /// </summary>
    private void UpdateStaticLabels()
    {
        if (topHeightLabel != null)
        {
            topHeightLabel.text = $"h = {Num(_h)} m";
        }

        if (groundHeightLabel != null)
        {
            groundHeightLabel.text = $"h = 0";
        }
    }

    /// <summary>
    /// Moves the marker line and its label to the UI height of the stopping point. The label shows
    /// the mode's key value; mode 4 uses a fixed ground label and any other mode gets empty text.
    /// </summary>
    private void UpdateTargetMarkerUI()
    {
        float y = HeightToUIY(_remainHeight);

        if (targetMarkerLine != null)
        {
            targetMarkerLine.anchoredPosition = new Vector2(
                targetMarkerLine.anchoredPosition.x,
                y
            );

            targetMarkerLine.gameObject.SetActive(true);
        }

        if (targetMarkerLabel == null)
        {
            return;
        }

        targetMarkerLabel.rectTransform.anchoredPosition = new Vector2(
            targetMarkerLabel.rectTransform.anchoredPosition.x,
            y
        );

        targetMarkerLabel.text = _activeMode switch
        {
            0 => $"v = {Num(_targetVelocity)} m/s",
            1 => $"t = {Num(_targetTime)} s",
            2 => $"h/2 = {Num(_remainHeight)} m",
            3 => $"x = {Num(_fallDistance)} m",
            4 => "ভূমি (h = 0)",
            _ => ""
        };

        targetMarkerLabel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sizes the line from ground to the current height and centres it on the midpoint, which spans
    /// those two points only when the line's pivot is vertically centred. At full height the
    /// defaults give length 500 at Y 0; under 0.1 the line is hidden.
    /// </summary>
    private void UpdateVerticalLineUI(float currentHeight)
    {
        if (!verticalHeightLine)
        {
            return;
        }

        float groundY = HeightToUIY(0f);
        float currentY = HeightToUIY(currentHeight);

        float length = Mathf.Abs(currentY - groundY);
        float midY = (groundY + currentY) * 0.5f;

        verticalHeightLine.anchoredPosition =
            new Vector2(verticalHeightLine.anchoredPosition.x, midY);

        verticalHeightLine.sizeDelta =
            new Vector2(verticalHeightLine.sizeDelta.x, length);

        verticalHeightLine.gameObject.SetActive(length > 0.1f);
    }

    /// <summary>
    /// Each fill moves a fixed fraction of its remaining gap per frame, so it approaches its target
    /// without reaching it exactly. A total energy of zero gives empty targets.
    /// </summary>
    private void UpdateEnergyBarsSmooth(float ep, float ek)
    {
        float epTarget = _totalEnergy > 0f ? Mathf.Clamp01(ep / _totalEnergy) : 0f;
        float ekTarget = _totalEnergy > 0f ? Mathf.Clamp01(ek / _totalEnergy) : 0f;

        _epFillCurrent = Mathf.Lerp(
            _epFillCurrent,
            epTarget,
            Time.deltaTime * barSmoothSpeed
        );

        _ekFillCurrent = Mathf.Lerp(
            _ekFillCurrent,
            ekTarget,
            Time.deltaTime * barSmoothSpeed
        );

        ApplyBarFill();
    }

    /// <summary>
    /// Sets the fills at once as fractions of the total energy.
    /// </summary>
    private void SnapEnergyBars(float ep, float ek)
    {
        _epFillCurrent =
            _totalEnergy > 0f ? Mathf.Clamp01(ep / _totalEnergy) : 0f;

        _ekFillCurrent =
            _totalEnergy > 0f ? Mathf.Clamp01(ek / _totalEnergy) : 0f;

        ApplyBarFill();
    }

    private void ApplyBarFill()
    {
        if (potentialBarFill != null)
        {
            potentialBarFill.fillAmount = _epFillCurrent;
        }

        if (kineticBarFill != null)
        {
            kineticBarFill.fillAmount = _ekFillCurrent;
        }
    }

    /// <summary>
    /// Writes each value with up to two decimals and its unit.
    /// </summary>
    private void UpdateHud(
        float height,
        float velocity,
        float ek,
        float ep,
        float time)
    {
        if (hudHeightLabel != null)
        {
            hudHeightLabel.text = $"{Num(height)} m";
        }

        if (hudVelocityLabel != null)
        {
            hudVelocityLabel.text = $"{Num(velocity)} m/s";
        }

        if (hudEkLabel != null)
        {
            hudEkLabel.text = $"{Num(ek)} J";
        }

        if (hudEpLabel != null)
        {
            hudEpLabel.text = $"{Num(ep)} J";
        }

        if (hudTimeLabel != null)
        {
            hudTimeLabel.text = $"{Num(time)} s";
        }
    }

    /// <summary>
    /// The strings are verbatim, so backslashes pass through to TeX unchanged; doubled braces
    /// become literal braces and \\ starts a new TeX line. The panel's default arm covers mode 4 as
    /// well as any other value.
    /// </summary>
    private void RefreshFormulaUI()
    {
        string mv = Var(ColM, _m);
        string hv = Var(ColH, _h);
        string tv = Var(ColT, _t);
        string vv = Var(ColV, _v);
        string xv = Var(ColX, _x);
        string vResult = Var(ColResult, _targetVelocity);

        if (panelInfoTxt != null)
        {
            panelInfoTxt.text = _activeMode switch
            {
                0 =>
                    $@"{_symEk} = \frac{{1}}{{2}}{_symM}{_symV}^2 \\"
                    + $@"{_symM} = {mv}\ \text{{kg}} \\"
                    + $@"{_symH} = {hv}\ \text{{m}} \\"
                    + $@"{_symV} = {vv}\ \text{{m/s}} \\"
                    + $@"{_symG} = 9.8\ \text{{m/s}}^2",

                1 =>
                    $@"{_symEk} = \frac{{1}}{{2}}{_symM}({_symG}{_symT})^2 \\"
                    + $@"v = gt \quad [\because u = 0] \\"
                    + $@"{_symM} = {mv}\ \text{{kg}} \\"
                    + $@"{_symH} = {hv}\ \text{{m}} \\"
                    + $@"{_symT} = {tv}\ \text{{s}} \\"
                    + $@"{_symG} = 9.8\ \text{{m/s}}^2",

                2 =>
                    $@"{_symEk} = \frac{{{_symM}{_symG}{_symH}}}{{2}} \\"
                    + $@"v^2 = gh \quad [\text{{at half height}}] \\"
                    + $@"{_symM} = {mv}\ \text{{kg}} \\"
                    + $@"{_symH} = {hv}\ \text{{m}} \\"
                    + $@"{_symG} = 9.8\ \text{{m/s}}^2",

                3 =>
                    $@"{_symEk} = {_symM}{_symG}{_symX} \\"
                    + $@"v^2 = 2gx \\"
                    + $@"{_symM} = {mv}\ \text{{kg}} \\"
                    + $@"{_symH} = {hv}\ \text{{m}} \\"
                    + $@"{_symX} = {xv}\ \text{{m}} \\"
                    + $@"{_symG} = 9.8\ \text{{m/s}}^2",

                _ =>
                    $@"{_symEk} = {_symM}{_symG}{_symH} \\"
                    + $@"v^2 = 2gh \quad [\text{{at ground}}] \\"
                    + $@"{_symM} = {mv}\ \text{{kg}} \\"
                    + $@"{_symH} = {hv}\ \text{{m}} \\"
                    + $@"{_symG} = 9.8\ \text{{m/s}}^2"
            };
        }

        // This switch has no default, so a mode outside 0 to 4 leaves the previous equation texts
        // in place.
        switch (_activeMode)
        {
            case 0:
                SetTex(
                    eq1ExplanationTxt,
                    $@"\quad \mathbf{{E_k = \frac{{1}}{{2}}mv^2}} \\"
                    + $@"\quad E_k = \frac{{1}}{{2}} \times {mv} \times {vv}^2"
                );

                SetTex(
                    eq1ResultTxt,
                    $@"\quad \boxed{{E_k = {Num(_ek)}\ \text{{J}}}}"
                );

                // Mode 0 needs only one step, so the second pair of texts is cleared.
                SetTex(eq2ExplanationTxt, "");
                SetTex(eq2ResultTxt, "");
                break;

            case 1:
                SetTex(
                    eq1ExplanationTxt,
                    $@"\quad \mathbf{{v = gt}} \quad [\because u = 0] \\"
                    + $@"\quad v = 9.8 \times {tv}"
                );

                SetTex(
                    eq1ResultTxt,
                    $@"\quad v = {Num(_targetVelocity)}\ \text{{m/s}}"
                );

                // The computed speed vResult is inserted in the result colour as the value of gt.
                SetTex(
                    eq2ExplanationTxt,
                    $@"\quad \mathbf{{E_k = \frac{{1}}{{2}}m(gt)^2}} \\"
                    + $@"\quad E_k = \frac{{1}}{{2}} \times {mv} \times {vResult}^2"
                );

                SetTex(
                    eq2ResultTxt,
                    $@"\quad \boxed{{E_k = {Num(_ek)}\ \text{{J}}}}"
                );
                break;

            case 2:
                SetTex(
                    eq1ExplanationTxt,
                    $@"\quad v^2 = 0^2 + 2g \times \frac{{h}}{{2}} \\"
                    + $@"\quad \Rightarrow \mathbf{{v^2 = gh}}"
                );

                // This line shows the substitution for v², not its computed value.
                SetTex(
                    eq1ResultTxt,
                    $@"\quad v^2 = 9.8 \times {hv}"
                );

                SetTex(
                    eq2ExplanationTxt,
                    $@"\quad \mathbf{{E_k = \frac{{1}}{{2}}m(gh) = \frac{{mgh}}{{2}}}} \\"
                    + $@"\quad E_k = \frac{{{mv} \times 9.8 \times {hv}}}{{2}}"
                );

                SetTex(
                    eq2ResultTxt,
                    $@"\quad \boxed{{E_k = {Num(_ek)}\ \text{{J}}}}"
                );
                break;

            case 3:
                SetTex(
                    eq1ExplanationTxt,
                    $@"\quad v^2 = 0^2 + 2gx \\"
                    + $@"\quad \Rightarrow \mathbf{{v^2 = 2gx}}"
                );

                SetTex(
                    eq1ResultTxt,
                    $@"\quad v^2 = 2 \times 9.8 \times {xv}"
                );

                SetTex(
                    eq2ExplanationTxt,
                    $@"\quad \mathbf{{E_k = \frac{{1}}{{2}}m(2gx) = mgx}} \\"
                    + $@"\quad E_k = {mv} \times 9.8 \times {xv}"
                );

                SetTex(
                    eq2ResultTxt,
                    $@"\quad \boxed{{E_k = {Num(_ek)}\ \text{{J}}}}"
                );
                break;

            case 4:
                SetTex(
                    eq1ExplanationTxt,
                    $@"\quad v^2 = 0^2 + 2gh \\"
                    + $@"\quad \Rightarrow \mathbf{{v^2 = 2gh}}"
                );

                SetTex(
                    eq1ResultTxt,
                    $@"\quad v^2 = 2 \times 9.8 \times {hv}"
                );

                SetTex(
                    eq2ExplanationTxt,
                    $@"\quad \mathbf{{E_k = \frac{{1}}{{2}}m(2gh) = mgh}} \\"
                    + $@"\quad E_k = {mv} \times 9.8 \times {hv}"
                );

                SetTex(
                    eq2ResultTxt,
                    $@"\quad \boxed{{E_k = {Num(_ek)}\ \text{{J}}}}"
                );
                break;
        }
    }

    /// <summary>
    /// A missing slider is skipped.
    /// </summary>
    private static void SetupSliderRange(
        Slider slider,
        float min,
        float max)
    {
        if (slider == null)
        {
            return;
        }

        slider.minValue = min;
        slider.maxValue = max;
    }

    /// <summary>
    /// Links a text field and a slider in both directions with three listeners. The shared callback
    /// runs once for each slider move and for each parsable keystroke. If either control is
    /// missing, nothing is wired.
    /// </summary>
    private static void SetupBidirectional(
        TMP_InputField input,
        Slider slider,
        Action<float> onValueChanged)
    {
        if (input == null || slider == null)
        {
            return;
        }

        slider.onValueChanged.AddListener(value =>
        {
            onValueChanged?.Invoke(value);

            // The text is not overwritten while the user is typing in the field.
            if (!input.isFocused)
            {
                input.SetTextWithoutNotify(value.ToString("0.##"));
            }
        });

        input.onValueChanged.AddListener(text =>
        {
            // Text that does not parse, such as an empty field or a lone minus sign, is ignored.
            // TryParse uses the current culture's number format.
            if (!float.TryParse(text, out float value))
            {
                return;
            }

            value = Mathf.Clamp(value, slider.minValue, slider.maxValue);
            // Moving the slider without notification keeps its own listener from running the
            // callback a second time.
            slider.SetValueWithoutNotify(value);
            onValueChanged?.Invoke(value);
        });

        // After editing ends, the text is rewritten as the clamped, formatted value. The callback
        // is not called again because the keystroke handler already ran it.
        input.onEndEdit.AddListener(text =>
        {
            if (!float.TryParse(text, out float value))
            {
                return;
            }

            value = Mathf.Clamp(value, slider.minValue, slider.maxValue);
            input.SetTextWithoutNotify(value.ToString("0.##"));
        });
    }

    /// <summary>
    /// Writes both controls without notification, so setting a value from code never re-enters the
    /// input callbacks.
    /// </summary>
    private static void SetSafeUI(
        TMP_InputField input,
        Slider slider,
        float value)
    {
        if (slider != null)
        {
            slider.SetValueWithoutNotify(value);
        }

        if (input != null)
        {
            input.SetTextWithoutNotify(value.ToString("0.##"));
        }
    }

    /// <summary>
    /// Toggles the parent object so that any label or container around the control hides with it.
    /// If the input and slider share a parent, both calls set the same object.
    /// </summary>
    private static void SetGroupActive(
        TMP_InputField input,
        Slider slider,
        bool state)
    {
        if (input != null)
        {
            Transform parent = input.transform.parent;

            if (parent != null)
            {
                parent.gameObject.SetActive(state);
            }
            else
            {
                input.gameObject.SetActive(state);
            }
        }

        if (slider != null)
        {
            Transform parent = slider.transform.parent;

            if (parent != null)
            {
                parent.gameObject.SetActive(state);
            }
            else
            {
                slider.gameObject.SetActive(state);
            }
        }
    }

    private static void SetTex(TEXDraw tex, string value)
    {
        if (tex != null)
        {
            tex.text = value;
        }
    }

    /// <summary>
    /// Up to two decimals with trailing zeros dropped: 20.408 becomes "20.41" and 400 becomes
    /// "400".
    /// </summary>
    private static string Num(float value)
    {
        return value.ToString("0.##");
    }

    /// <summary>
    /// Wraps a formatted number in a coloured TeX group, for example {\color{#FF6B6B}2}.
    /// </summary>
    private static string Var(string color, float value)
    {
        return "{\\color{" + color + "}" + value.ToString("0.##") + "}";
    }

    /// <summary>
    /// Wraps a fixed symbol in a coloured TeX group in the same way as Var.
    /// </summary>
    private static string Sym(string color, string symbol)
    {
        return "{\\color{" + color + "}" + symbol + "}";
    }
}
