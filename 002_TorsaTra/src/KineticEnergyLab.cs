/*
 * Runs an interactive lab for the kinetic energy of a ball thrown straight up, with five question
 * modes picked from a dropdown. Start wires the buttons, sliders and input fields; each edit
 * writes one of the input fields (_m, _u, _v, _t, _h) and calls RefreshUI, which rebuilds the
 * LaTeX panels with the given values and a worked solution. RunSimulation uses the current mode
 * and inputs to fill the shared _physics* fields and _ek. Update then plays the rise over a fixed
 * real-time duration, moving the ball and the readouts. ResetSimulation puts the ball back on the
 * ground and re-renders the panels.
 */
using System;
using DG.Tweening;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KineticEnergyLab : MonoBehaviour
{
    /// <summary>
    /// Used as g in every formula below, e.g. peak height u²/(2G) and time to apex u/G, and shown
    /// as 9.8 in the panels.
    /// </summary>
    private const float G = 9.8f;

    /// <summary>
    /// Last rounded values written to the readouts. MinValue makes the first comparison of a run
    /// always differ, so the first frame writes all three labels.
    /// </summary>
    private float _lastDispH = float.MinValue;
    private float _lastDispV = float.MinValue;
    private float _lastDispT = float.MinValue;

    /// <summary>
    /// Hex colours passed into LaTeX \color commands through Sym and Var, so each quantity keeps
    /// one colour in its symbol and its numbers.
    /// </summary>
    private const string ColM = "#38BDF8";
    private const string ColU = "#22C55E";
    private const string ColV = "#EC0E00";
    private const string ColT = "#F97316";
    private const string ColH = "#A78BFA";
    private const string ColG = "#C8A2C8";
    private const string ColEk = "#FFFFFF";
    private const string ColResult = "#FFFFFF";

    [Header("Ball Object")]
    public GameObject ballObject;
    /// <summary>
    /// Used only for the x and z of the ruler and marker lines; the ball itself keeps its own
    /// current x and z.
    /// </summary>
    public float ballX;
    public float ballZ;

    [Header("World-Space Positions")]
    [Tooltip("Y-coordinate of the ground line in world space.")]
    public float groundY = -3.0f;
    [Tooltip("Y-coordinate of the top of the height ruler in world space.")]
    public float peakY = 3.0f;

    [Header("Animation")]
    [Tooltip("Seconds the ball takes to rise from ground to its measurement height.")]
    public float animationDuration = 2.5f;

    [Header("Optional Visual Aids (disabled by default)")]
    public LineRenderer heightRuler;
    public LineRenderer measurementMarker;
    /// <summary>
    /// Read in Awake and again on every ruler or marker update, so changing it while running takes
    /// effect on the next update.
    /// </summary>
    public bool showVisualAids = false;

    [Header("UI — Mode")]
    public TMP_Dropdown modeDropdown;

    [Header("UI — Inputs")]
    public TMP_InputField inputM;
    public Slider sliderM;
    public TMP_InputField inputU;
    public Slider sliderU;
    public TMP_InputField inputV;
    public Slider sliderV;
    public TMP_InputField inputT;
    public Slider sliderT;
    public TMP_InputField inputH;
    public Slider sliderH;

    [Header("UI — Text Panels")]
    [SerializeField] private TextMeshProUGUI exampleLabel;
    [SerializeField] private TEXDraw panelInfoTxt;
    [SerializeField] private TEXDraw eq1ExplanationTxt;
    [SerializeField] private TEXDraw eq1ResultTxt;
    [SerializeField] private TEXDraw eq2ExplanationTxt;
    [SerializeField] private TEXDraw eq2ResultTxt;

    [Header("UI — Live Readouts")]
    [SerializeField] private TextMeshProUGUI heightLabel;
    [SerializeField] private TextMeshProUGUI velocityLabel;
    [SerializeField] private TextMeshProUGUI ekLabel;
    [SerializeField] private TextMeshProUGUI timeLabel;

    [Header("UI — Buttons")]
    public Button simulateButton;
    public Button restartButton;

    /// <summary>
    /// Current inputs in kg, m/s, m/s, s and m. They are written by the slider and field callbacks
    /// or by SetModeDefaults.
    /// </summary>
    private float _m;
    private float _u;
    private float _v;
    private float _t;
    private float _h;
    /// <summary>
    /// Computed only in RunSimulation. It is shown in ekLabel once the animation ends, or at once
    /// when no animation is needed.
    /// </summary>
    private float _ek;

    /// <summary>
    /// Starts at -1 so the first OnModeChanged call gets past the same-mode guard even for mode 0.
    /// </summary>
    private int _activeMode = -1;

    /// <summary>
    /// Apex height u²/(2g); for u = 39.2 it is 1536.64 / 19.6 = 78.4 m. It also sets the scale that
    /// maps height to world Y.
    /// </summary>
    private float _physicsMaxH;
    /// <summary>
    /// Target height, physical time to reach it and speed there, as set by RunSimulation for the
    /// active mode.
    /// </summary>
    private float _physicsMeasureH;
    private float _physicsTimeToMeasure;
    private float _physicsMeasureV;

    private float _simDuration;
    private float _currentTime;
    private bool _isSimulating;
    private bool _ekShown;

    /// <summary>
    /// Coloured LaTeX symbols, built once here and reused in every RefreshUI call.
    /// </summary>
    private string _symM, _symG, _symH, _symU, _symV, _symT, _symEk;
    private Transform _ballTr;

    #region Unity Lifecycle

    private void Awake()
    {
        _symM = Sym(ColM, "m");
        _symG = Sym(ColG, "g");
        _symH = Sym(ColH, "h");
        _symU = Sym(ColU, "u");
        _symV = Sym(ColV, "v");
        _symT = Sym(ColT, "t");
        _symEk = Sym(ColEk, "E_k");

        if (ballObject != null)
            _ballTr = ballObject.transform;

        // Line renderers start hidden unless the aids are turned on.
        if (heightRuler != null)
            heightRuler.enabled = showVisualAids;
        if (measurementMarker != null)
            measurementMarker.enabled = showVisualAids;
    }

    private void OnEnable()
    {
        // On first enable this runs before Start, while _activeMode is still -1. Height preview
        // then gives 0, and RefreshUI writes only its default info panel. It runs again on every
        // later re-enable.
        ResetSimulation();
    }

    private void Start()
    {
        simulateButton?.onClick.AddListener(RunSimulation);
        restartButton?.onClick.AddListener(ResetSimulation);
        modeDropdown?.onValueChanged.AddListener(OnModeChanged);

        // Starting ranges only. Typing a value outside a range in the matching field widens that
        // slider.
        SetupSliderRange(sliderM, 0f, 100f);
        SetupSliderRange(sliderU, 0f, 200f);
        SetupSliderRange(sliderV, 0f, 200f);
        SetupSliderRange(sliderT, 0f, 60f);
        SetupSliderRange(sliderH, 0f, 500f);

        // Each binding stores the value and re-renders the panels; it does not start or reset a
        // simulation.
        SetupBidirectional(inputM, sliderM, (val) =>
        {
            _m = val;
            RefreshUI();
        });
        SetupBidirectional(inputU, sliderU, (val) =>
        {
            _u = val;
            RefreshUI();
        });
        SetupBidirectional(inputV, sliderV, (val) =>
        {
            _v = val;
            RefreshUI();
        });
        SetupBidirectional(inputT, sliderT, (val) =>
        {
            _t = val;
            RefreshUI();
        });
        SetupBidirectional(inputH, sliderH, (val) =>
        {
            _h = val;
            RefreshUI();
        });

        // Applies the dropdown's current mode, or mode 0 when there is no dropdown. This loads
        // that mode's defaults and resets.
        OnModeChanged(modeDropdown != null ? modeDropdown.value : 0);
    }

    private void Update()
    {
        // Nothing moves until RunSimulation sets the flag.
        if (!_isSimulating)
            return;

        // ratio goes from 0 to 1 over _simDuration. At 2.5 s and about 60 fps it grows about
        // 0.0067 per frame, and the clamp stops it from going past 1.
        _currentTime += Time.deltaTime;
        float ratio = Mathf.Clamp01(_currentTime / _simDuration);

        AnimateBall(ratio);
        UpdateLiveReadouts(ratio);

        // On the last frame the ball snaps exactly to the target height. Only now is E_k revealed,
        // and _ekShown makes sure it is written just once.
        if (ratio >= 1f)
        {
            _isSimulating = false;
            SetBallToHeight(_physicsMeasureH);

            if (!_ekShown && ekLabel)
            {
                ekLabel.text = "E_k = " + Num(_ek) + " J";
                _ekShown = true;
            }
        }
    }

    #endregion

    #region Mode & Logic

    /// <summary>
    /// Switches the visible input groups, loads the mode's example values and prompt, then resets
    /// the scene.
    /// </summary>
    private void OnModeChanged(int mode)
    {
        // Reselecting the active mode keeps the user's edited values instead of reloading the
        // defaults.
        if (_activeMode == mode)
            return;
        _activeMode = mode;

        // Every group is shown first, and each case hides only what its mode does not use. Groups
        // from the previous mode therefore never stay hidden.
        SetGroupActive(inputM, sliderM, true);
        SetGroupActive(inputU, sliderU, true);
        SetGroupActive(inputV, sliderV, true);
        SetGroupActive(inputT, sliderT, true);
        SetGroupActive(inputH, sliderH, true);

        switch (mode)
        {
            case 0:
                SetGroupActive(inputV, sliderV, false);
                SetGroupActive(inputT, sliderT, false);
                SetGroupActive(inputH, sliderH, false);
                // Argument order is m, u, v, t, h. Unused inputs are set to 0.
                SetModeDefaults(2, 39.2f, 0, 0, 0);
                if (exampleLabel)
                    exampleLabel.text = "2 †KwR f‡ii GKwU e¯‘‡K 39.2 wgUvi/‡m‡KÛ †e‡M Lvov Dc‡ii w`‡K wb‡¶c Kiv n‡jv| wb‡¶‡ci gyn~‡Z© e¯‘wUi MwZkw³ KZ?";
                break;
            case 1:
                SetGroupActive(inputT, sliderT, false);
                SetGroupActive(inputH, sliderH, false);
                SetModeDefaults(3, 39.2f, 19.6f, 0, 0);
                if (exampleLabel)
                    exampleLabel.text = "3 †KwR f‡ii GKwU e¯‘‡K 39.2 wgUvi/‡m‡KÛ †e‡M Lvov Dc‡ii w`‡K wb‡¶c Kiv n‡j e¯‘wUi †e‡Mi gvb hLb 19.6 wgUvi/‡m‡KÛ ZLb MwZkw³ KZ?";
                break;
            case 2:
                SetGroupActive(inputV, sliderV, false);
                SetGroupActive(inputH, sliderH, false);
                SetModeDefaults(1, 49, 0, 2, 0);
                if (exampleLabel)
                    exampleLabel.text = "1 †KwR f‡ii GKwU e¯‘‡K 49 wgUvi/‡m‡KÛ †e‡M Lvov Dc‡ii w`‡K wb‡¶c Ki‡j 2 †m‡KÛ ci e¯‘wUi MwZkw³ KZ?";
                break;
            case 3:
                SetGroupActive(inputV, sliderV, false);
                SetGroupActive(inputT, sliderT, false);
                SetModeDefaults(2, 49, 0, 0, 50);
                if (exampleLabel)
                    exampleLabel.text = "2 †KwR f‡ii GKwU e¯‘‡K 49 wgUvi/‡m‡KÛ †e‡M Lvov Dc‡ii w`‡K wb‡¶c Ki‡j 50 wgUvi D”PZvq e¯‘i MwZkw³ KZ?";
                break;
            case 4:
                SetGroupActive(inputV, sliderV, false);
                SetGroupActive(inputT, sliderT, false);
                SetGroupActive(inputH, sliderH, false);
                SetModeDefaults(2, 49, 0, 0, 0);
                if (exampleLabel)
                    exampleLabel.text = "2 †KwR f‡ii GKwU e¯‘‡K 49 wgUvi/‡m‡KÛ †e‡M Lvov Dc‡ii w`‡K wb‡¶c Ki‡j m‡e©v”P D”PZvi A‡a©K D”PZvq MwZkw³ KZ?";
                break;
        }

        // Must come after SetModeDefaults so the preview height, marker and panels use the new
        // values.
        ResetSimulation();
    }

    private void RunSimulation()
    {
        // Recomputed from the current u because u may have changed since the last reset.
        _physicsMaxH = _u * _u / (2.0f * G);

        switch (_activeMode)
        {
            case 0:
                // Mode 0 measures at launch: h = 0, t = 0, v = u. The zero time sends it to the
                // instant branch below.
                _physicsMeasureH = 0f;
                _physicsTimeToMeasure = 0f;
                _physicsMeasureV = _u;
                break;
            case 1:
                // Mode 1 solves v² = u² − 2gh for h. With u = 39.2 and v = 19.6: (1536.64 −
                // 384.16) / 19.6 = 58.8 m, and time (39.2 − 19.6) / 9.8 = 2 s. If v > u the time
                // is negative and the instant branch shows h = 0.
                float hRaw1 = Mathf.Max((_u * _u - _v * _v) / (2.0f * G), 0f);
                _physicsMeasureH = Mathf.Min(hRaw1, _physicsMaxH);
                _physicsTimeToMeasure = (_u - _v) / G;
                _physicsMeasureV = _v;
                break;
            case 2:
                // Mode 2 caps t at the time to the apex, so the ball never goes past the top. With
                // u = 49 and t = 2: h = 98 − 19.6 = 78.4 m and v = 29.4 m/s.
                float totalTime = _u / G;
                float t = Mathf.Min(_t, totalTime);
                _physicsMeasureH = Mathf.Max((_u * t) - (0.5f * G * t * t), 0f);
                _physicsTimeToMeasure = t;
                _physicsMeasureV = Mathf.Max(_u - G * t, 0f);
                break;
            case 3:
                // Mode 3 caps h at the apex. With u = 49 and h = 50: max height 122.5 m, v² = 2401
                // − 980 = 1421, v ≈ 37.70 m/s, time ≈ 1.15 s.
                _physicsMeasureH = Mathf.Min(_h, _physicsMaxH);
                _physicsTimeToMeasure = TimeToHeight(_physicsMeasureH);
                _physicsMeasureV = Mathf.Sqrt(Mathf.Max(_u * _u - 2f * G * _physicsMeasureH, 0f));
                break;
            case 4:
                // Mode 4 measures at half the apex height, so v² = u²/2. For u = 49 this gives h =
                // 61.25 m and v² = 1200.5.
                _physicsMeasureH = _physicsMaxH * 0.5f;
                _physicsTimeToMeasure = TimeToHeight(_physicsMeasureH);
                _physicsMeasureV = Mathf.Sqrt(Mathf.Max(_u * _u - 2f * G * _physicsMeasureH, 0f));
                break;
        }

        // ½mv² at the measured speed; for mode 3 with m = 2 it is 1421 J.
        _ek = 0.5f * _m * _physicsMeasureV * _physicsMeasureV;

        // For times under 0.05 s, including mode 0, u = 0 and negative mode 1 times, the animation
        // is skipped and the final values are written at once.
        if (_physicsTimeToMeasure < 0.05f)
        {
            PlaceAtStart();
            SetBallToHeight(_physicsMeasureH);
            if (ekLabel)
                ekLabel.text = "E_k = " + Num(_ek) + " J";
            if (velocityLabel)
                velocityLabel.text = "v = " + Num(_physicsMeasureV) + " m/s";
            if (heightLabel)
                heightLabel.text = "h = " + Num(_physicsMeasureH) + " m";
            _isSimulating = false;
            return;
        }

        // Playback length is unrelated to _physicsTimeToMeasure; the physical time is only scaled
        // onto it.
        _simDuration = Mathf.Max(animationDuration, 0.5f);

        PlaceAtStart();
        UpdateMeasurementMarker();

        _currentTime = 0f;
        // Cleared so the first Update frame writes all three readouts.
        _lastDispH = float.MinValue;
        _lastDispV = float.MinValue;
        _lastDispT = float.MinValue;
        _ekShown = false;
        _isSimulating = true;

        // E_k stays blank while the ball moves, and Update fills it in at the end.
        if (ekLabel)
            ekLabel.text = string.Empty;
        if (heightLabel)
            heightLabel.text = string.Empty;
        if (velocityLabel)
            velocityLabel.text = string.Empty;
        if (timeLabel)
            timeLabel.text = string.Empty;
    }

    /// <summary>
    /// Takes the smaller root of h = ut − ½gt², the time on the way up. A target above the apex
    /// gives the time to the apex, u/g. For u = 49 and h = 50: (49 − 37.70) / 9.8 ≈ 1.15 s.
    /// </summary>
    private float TimeToHeight(float targetH)
    {
        float term = _u * _u - 2f * G * targetH;
        if (term < 0f)
            return _u / G;
        return (_u - Mathf.Sqrt(term)) / G;
    }

    private void ResetSimulation()
    {
        _isSimulating = false;
        _currentTime = 0f;
        _ekShown = false;

        _physicsMaxH = _u * _u / (2.0f * G);
        // Only the height is previewed, so the marker can show the target before any run. Time and
        // speed wait for RunSimulation.
        _physicsMeasureH = ComputeMeasureHeightPreview();

        PlaceAtStart();
        UpdateMeasurementMarker();

        if (heightLabel)
            heightLabel.text = string.Empty;
        if (velocityLabel)
            velocityLabel.text = string.Empty;
        if (ekLabel)
            ekLabel.text = string.Empty;
        if (timeLabel)
            timeLabel.text = string.Empty;

        // _isSimulating was cleared above, so RefreshUI is not skipped.
        RefreshUI();
    }

    /// <summary>
    /// Repeats the height branches of RunSimulation without time or speed; the two must agree for
    /// the marker to match the run. Unknown modes, including -1, give 0.
    /// </summary>
    private float ComputeMeasureHeightPreview()
    {
        float maxH = _u * _u / (2f * G);
        switch (_activeMode)
        {
            case 0: return 0f;
            case 1: return Mathf.Min(Mathf.Max((_u * _u - _v * _v) / (2f * G), 0f), maxH);
            case 2:
                float tRaw = Mathf.Min(_t, _u / G);
                return Mathf.Max(_u * tRaw - 0.5f * G * tRaw * tRaw, 0f);
            case 3: return Mathf.Min(_h, maxH);
            case 4: return maxH * 0.5f;
        }
        return 0f;
    }

    /// <summary>
    /// Maps the animation ratio linearly onto physical time, then uses h = ut − ½gt². The result is
    /// clamped to [0, target], so the ball never overshoots. A speed of 0.01 or less keeps it on
    /// the ground.
    /// </summary>
    private float GetPhysicsHeightAt(float ratio)
    {
        if (_u <= 0.01f)
            return 0f;
        float linearT = ratio * _physicsTimeToMeasure;
        float h = _u * linearT - 0.5f * G * linearT * linearT;
        return Mathf.Min(Mathf.Max(h, 0f), _physicsMeasureH);
    }

    /// <summary>
    /// Speed at the same scaled time, v = u − gt, floored at 0.
    /// </summary>
    private float GetPhysicsVelocityAt(float ratio)
    {
        float linearT = ratio * _physicsTimeToMeasure;
        return Mathf.Max(_u - G * linearT, 0f);
    }

    #endregion

    #region Ball Visual Helpers

    private void AnimateBall(float ratio)
    {
        if (!_ballTr)
            return;
        SetBallToHeight(GetPhysicsHeightAt(ratio));
    }

    private void SetBallToHeight(float physH)
    {
        if (!_ballTr)
            return;
        float worldYPos = MapHeightToWorldY(physH);
        // Keeps the ball's current x and z, so only its height follows the physics.
        _ballTr.position = new Vector3(ballObject.transform.position.x, worldYPos, ballObject.transform.position.z);
        UpdateHeightRuler(worldYPos);
    }

    private float MapHeightToWorldY(float physH)
    {
        // The 0.01 floor avoids dividing by zero when u = 0. Example: h = 58.8 of 78.4 gives 0.75,
        // and Lerp(−3, 3, 0.75) = 1.5.
        float safeMaxH = Mathf.Max(_physicsMaxH, 0.01f);
        float physTRatio = Mathf.Clamp01(physH / safeMaxH);
        return Mathf.Lerp(groundY, peakY, physTRatio);
    }

    private void PlaceAtStart()
    {
        if (!_ballTr)
            return;
        _ballTr.position = new Vector3(ballObject.transform.position.x, groundY, ballObject.transform.position.z);
        UpdateHeightRuler(groundY);
    }

    private void UpdateHeightRuler(float currentY)
    {
        if (!heightRuler)
            return;
        // Synced on every call so a runtime toggle hides or shows the ruler.
        heightRuler.enabled = showVisualAids;
        if (!showVisualAids)
            return;
        heightRuler.SetPosition(0, new Vector3(ballX + 0.7f, groundY, ballZ));
        heightRuler.SetPosition(1, new Vector3(ballX + 0.7f, currentY, ballZ));
    }

    private void UpdateMeasurementMarker()
    {
        if (!measurementMarker)
            return;
        // Hidden when the target is at ground level, as in mode 0, where the marker would sit on
        // the ground.
        measurementMarker.enabled = showVisualAids && _physicsMeasureH > 0.01f;
        if (!measurementMarker.enabled)
            return;
        float markerY = MapHeightToWorldY(_physicsMeasureH);
        measurementMarker.SetPosition(0, new Vector3(ballX - 1.0f, markerY, ballZ));
        measurementMarker.SetPosition(1, new Vector3(ballX + 1.0f, markerY, ballZ));
    }

    /// <summary>
    /// Values are rounded to 0.1, and a label is rewritten only when its rounded value moves. A
    /// threshold of 0.05 lets any one-step change through while equal values skip the string work.
    /// </summary>
    private void UpdateLiveReadouts(float ratio)
    {
        float rawH = GetPhysicsHeightAt(ratio);
        float rawV = GetPhysicsVelocityAt(ratio);
        float rawT = ratio * _physicsTimeToMeasure;

        float h = Mathf.Round(rawH * 10f) / 10f;
        float v = Mathf.Round(rawV * 10f) / 10f;
        float t = Mathf.Round(rawT * 10f) / 10f;

        if (Mathf.Abs(h - _lastDispH) > 0.05f)
        {
            _lastDispH = h;
            if (heightLabel)
                heightLabel.text = "h = " + Num(h) + " m";
        }
        if (Mathf.Abs(v - _lastDispV) > 0.05f)
        {
            _lastDispV = v;
            if (velocityLabel)
                velocityLabel.text = "v = " + Num(v) + " m/s";
        }
        if (Mathf.Abs(t - _lastDispT) > 0.01f)
        {
            _lastDispT = t;
            if (timeLabel)
                timeLabel.text = "t = " + Num(t) + " s";
        }
    }

    #endregion

    #region LaTeX Builder

    /// <summary>
    /// Skipped during playback so the panels stay fixed while the ball moves. The first switch
    /// lists the given values, and the second writes the step-by-step solution. Both use the raw
    /// inputs, not the _physics* results.
    /// </summary>
    private void RefreshUI()
    {
        if (_isSimulating || panelInfoTxt == null || eq1ExplanationTxt == null)
            return;

        string mV = Var(ColM, _m);
        string uV = Var(ColU, _u);
        string vV = Var(ColV, _v);
        string tV = Var(ColT, _t);
        string hV = Var(ColH, _h);

        // The default branch serves mode 4 and also the -1 state before any mode is set.
        switch (_activeMode)
        {
            case 0:
                panelInfoTxt.text =
                    _symEk + " = \\frac{1}{2}mu^2 \\\\" +
                    _symM + " = " + mV + "\\ \\text{kg} \\\\" +
                    _symU + " = " + uV + "\\ \\text{m/s}";
                break;
            case 1:
                panelInfoTxt.text =
                    _symEk + " = \\frac{1}{2}mv^2 \\\\" +
                    _symM + " = " + mV + "\\ \\text{kg} \\\\" +
                    _symU + " = " + uV + "\\ \\text{m/s} \\\\" +
                    _symV + " = " + vV + "\\ \\text{m/s}";
                break;
            case 2:
                panelInfoTxt.text =
                    _symEk + " = \\frac{1}{2}mv^2 \\\\" +
                    "\\mathbf{v = u - gt} \\\\" +
                    _symM + " = " + mV + "\\ \\text{kg} \\\\" +
                    _symU + " = " + uV + "\\ \\text{m/s} \\\\" +
                    _symT + " = " + tV + "\\ \\text{s} \\\\" +
                    _symG + " = 9.8\\ \\text{m/s}^2";
                break;
            case 3:
                panelInfoTxt.text =
                    _symEk + " = \\frac{1}{2}m(u^2 - 2gh) \\\\" +
                    _symM + " = " + mV + "\\ \\text{kg} \\\\" +
                    _symU + " = " + uV + "\\ \\text{m/s} \\\\" +
                    _symH + " = " + hV + "\\ \\text{m} \\\\" +
                    _symG + " = 9.8\\ \\text{m/s}^2";
                break;
            default:
                panelInfoTxt.text =
                    _symEk + " = \\frac{1}{2}mv^2 \\\\" +
                    "\\mathbf{h = \\frac{H}{2} = \\frac{u^2}{4g}} \\\\" +
                    _symM + " = " + mV + "\\ \\text{kg} \\\\" +
                    _symU + " = " + uV + "\\ \\text{m/s} \\\\" +
                    _symG + " = 9.8\\ \\text{m/s}^2";
                break;
        }

        // No default here, so with mode -1 the solution texts are left as they are.
        switch (_activeMode)
        {
            case 0:
                // Mode 0: m = 2, u = 39.2 gives 0.5 × 2 × 1536.64 = 1536.64 J.
                float stepEk0 = 0.5f * _m * _u * _u;
                eq1ExplanationTxt.text =
                    "\\quad " + _symEk + " = \\frac{1}{2}" + _symM + _symU + "^2 \\\\" +
                    "\\quad " + _symEk + " = \\frac{1}{2} \\times " + mV + " \\times " + uV + "^2";
                eq1ResultTxt.text = "\\quad \\boxed{" + _symEk + " = " + Var(ColResult, stepEk0) + "\\ \\text{J}}";
                eq2ExplanationTxt.text = string.Empty;
                eq2ResultTxt.text = string.Empty;
                break;

            case 1:
                // Mode 1 uses the entered v directly: m = 3, v = 19.6 gives 0.5 × 3 × 384.16 =
                // 576.24 J.
                float stepEk1 = 0.5f * _m * _v * _v;
                eq1ExplanationTxt.text =
                    "\\quad " + _symEk + " = \\frac{1}{2}" + _symM + _symV + "^2 \\\\" +
                    "\\quad " + _symEk + " = \\frac{1}{2} \\times " + mV + " \\times " + vV + "^2";
                eq1ResultTxt.text = "\\quad \\boxed{" + _symEk + " = " + Var(ColResult, stepEk1) + "\\ \\text{J}}";
                eq2ExplanationTxt.text = string.Empty;
                eq2ResultTxt.text = string.Empty;
                break;

            case 2:
                // Only the speed is floored at 0 here; t is not capped. With m = 1, u = 49 and t =
                // 2: v = 29.4 and Ek = 432.18 J.
                float vCalc2 = Mathf.Max(_u - G * _t, 0f);
                float stepEk2 = 0.5f * _m * vCalc2 * vCalc2;
                string resV2 = Var(ColResult, vCalc2);

                eq1ExplanationTxt.text =
                    "\\quad " + _symV + " = " + _symU + " - " + _symG + _symT + " \\\\" +
                    "\\quad " + _symV + " = " + uV + " - " + tV + " \\times 9.8";
                eq1ResultTxt.text = "\\quad " + _symV + " = " + resV2 + "\\ \\text{m/s}";

                eq2ExplanationTxt.text =
                    "\\quad " + _symEk + " = \\frac{1}{2}" + _symM + _symV + "^2 \\\\" +
                    "\\quad " + _symEk + " = \\frac{1}{2} \\times " + mV + " \\times " + resV2 + "^2";
                eq2ResultTxt.text = "\\quad \\boxed{" + _symEk + " = " + Var(ColResult, stepEk2) + "\\ \\text{J}}";
                break;

            case 3:
                // v² is kept squared so the panel shows it without a square root. With u = 49 and
                // h = 50, v² = 1421, and with m = 2, Ek = 1421 J.
                float vSq3 = Mathf.Max((_u * _u) - (2f * G * _h), 0f);
                float stepEk3 = 0.5f * _m * vSq3;
                string resVSq3 = Var(ColResult, vSq3);

                eq1ExplanationTxt.text =
                    "\\quad " + _symV + "^2 = " + _symU + "^2 - 2" + _symG + _symH + " \\\\" +
                    "\\quad " + _symV + "^2 = " + uV + "^2 - 2 \\times 9.8 \\times " + hV;
                eq1ResultTxt.text = "\\quad " + _symV + "^2 = " + resVSq3 + "\\ \\text{m}^2/\\text{s}^2";

                eq2ExplanationTxt.text =
                    "\\quad " + _symEk + " = \\frac{1}{2}" + _symM + _symV + "^2 \\\\" +
                    "\\quad " + _symEk + " = \\frac{1}{2} \\times " + mV + " \\times " + resVSq3;
                eq2ResultTxt.text = "\\quad \\boxed{" + _symEk + " = " + Var(ColResult, stepEk3) + "\\ \\text{J}}";
                break;

            case 4:
                // Half the apex height leaves v² = u²/2. For u = 49 that is 1200.5, and with m =
                // 2, Ek = 1200.5 J.
                float vSq4 = (_u * _u) * 0.5f;
                float stepEk4 = 0.5f * _m * vSq4;
                string resVSq4 = Var(ColResult, vSq4);

                eq1ExplanationTxt.text =
                    "\\quad H = \\frac{" + _symU + "^2}{2" + _symG + "}, \\ " +
                    _symH + " = \\frac{H}{2} = \\frac{" + _symU + "^2}{4" + _symG + "} \\\\" +
                    "\\quad " + _symV + "^2 = " + _symU + "^2 - 2" + _symG + _symH + " = \\frac{" + _symU + "^2}{2}";
                eq1ResultTxt.text = "\\quad " + _symV + "^2 = " + resVSq4 + "\\ \\text{m}^2/\\text{s}^2";

                eq2ExplanationTxt.text =
                    "\\quad " + _symEk + " = \\frac{1}{2}" + _symM + _symV + "^2 = \\frac{1}{4}" + _symM + _symU + "^2 \\\\" +
                    "\\quad " + _symEk + " = \\frac{1}{2} \\times " + mV + " \\times " + resVSq4;
                eq2ResultTxt.text = "\\quad \\boxed{" + _symEk + " = " + Var(ColResult, stepEk4) + "\\ \\text{J}}";
                break;
        }
    }

    /// <summary>
    /// At most two decimals with trailing zeros dropped: 37.696 becomes "37.7" and 2 becomes "2".
    /// </summary>
    private static string Num(float val)
    {
        return val.ToString("0.##");
    }

    /// <summary>
    /// Formats the same way as Num and wraps the number in a \color group for TEXDraw.
    /// </summary>
    private static string Var(string hex, float val)
    {
        return "\\color{" + hex + "}{" + val.ToString("0.##") + "}";
    }

    /// <summary>
    /// Wraps a LaTeX symbol in a \color group.
    /// </summary>
    private static string Sym(string hex, string sym)
    {
        return "\\color{" + hex + "}{" + sym + "}";
    }

    #endregion

    #region UI Utilities

    /// <summary>
    /// Toggles the parent object so a row's label or container hides with its control. Without a
    /// parent, it toggles the control itself.
    /// </summary>
    private static void SetGroupActive(TMP_InputField input, Slider slider, bool state)
    {
        if (input != null)
        {
            Transform parent = input.transform.parent;
            (parent != null ? parent.gameObject : input.gameObject).SetActive(state);
        }

        if (slider != null)
        {
            Transform parent = slider.transform.parent;
            (parent != null ? parent.gameObject : slider.gameObject).SetActive(state);
        }
    }

    private static void SetupSliderRange(Slider s, float min, float max)
    {
        if (!s)
            return;
        s.minValue = min;
        s.maxValue = max;
    }

    /// <summary>
    /// Keeps a field and slider in step and calls the handler once per change. Missing either one
    /// leaves both unwired.
    /// </summary>
    private static void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
    {
        if (!slider || !input)
            return;

        // A slider drag updates the text unless the field has focus, so typing is not overwritten
        // mid-edit.
        slider.onValueChanged.AddListener((val) =>
        {
            onValueChange(val);
            if (!input.isFocused)
                input.SetTextWithoutNotify(val.ToString("0.##"));
        });

        input.onValueChanged.AddListener((text) =>
        {
            // Partial text such as "" or "-" fails to parse and is ignored, so the last valid
            // value stays.
            if (!float.TryParse(text, out float parsedVal))
                return;
            // Typed values outside the range widen it; entering 250 for u raises the maximum from
            // 200 to 250, so the slider does not clamp it.
            if (parsedVal > slider.maxValue)
                slider.maxValue = parsedVal;
            if (parsedVal < slider.minValue)
                slider.minValue = parsedVal;
            // The silent set stops the slider listener above from firing and calling the handler a
            // second time.
            slider.SetValueWithoutNotify(parsedVal);
            onValueChange(parsedVal);
        });

        // When editing ends, the text is normalised to the shared format, e.g. "39.200" becomes
        // "39.2".
        input.onEndEdit.AddListener((text) =>
        {
            if (float.TryParse(text, out float parsedVal))
                input.SetTextWithoutNotify(parsedVal.ToString("0.##"));
        });
    }

    /// <summary>
    /// Writes the fields and pushes them to the controls silently, so no per-field RefreshUI fires.
    /// The caller's ResetSimulation renders once afterwards.
    /// </summary>
    private void SetModeDefaults(float m, float u, float v, float t, float h)
    {
        _m = m;
        _u = u;
        _v = v;
        _t = t;
        _h = h;

        SetSafeUI(inputM, sliderM, m);
        SetSafeUI(inputU, sliderU, u);
        SetSafeUI(inputV, sliderV, v);
        SetSafeUI(inputT, sliderT, t);
        SetSafeUI(inputH, sliderH, h);
    }

    private static void SetSafeUI(TMP_InputField input, Slider slider, float value)
    {
        slider?.SetValueWithoutNotify(value);
        input?.SetTextWithoutNotify(value.ToString("0.##"));
    }

    #endregion
}
