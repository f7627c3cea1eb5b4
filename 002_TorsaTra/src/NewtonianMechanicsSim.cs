/*
 * Simulates a block pushed along a flat surface against static friction, in five dropdown modes.
 * Two modes report acceleration or friction. The other three solve for the missing force, μ or
 * mass and write it into the locked input. Sliders and text fields edit mass, force and μ in both
 * directions, and each edit reruns RecalculateUnknown. Update recomputes the forces every frame
 * for the arrows and the friction readout. While a run is active, Update also integrates velocity,
 * stops at a Boundary-tagged collider and feeds the velocity graph. _isUpdatingUI blocks listener
 * loops while code writes into the controls.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using TexDrawLib;

public class NewtonianMechanicsSim : MonoBehaviour
{
    [Header("--- Graph System ---")]
    public VelocityGraphUI2 velocityGraph;

    [Header("--- Setup References ---")]
    public Transform objectTransform;
    public Transform surfaceTransform;
    public LineRenderer arrowGravity;
    public LineRenderer arrowNormal;
    public LineRenderer arrowFriction;
    public LineRenderer arrowApplied;
    public LineRenderer arrowNet;

    [Header("--- Live Stats (Legacy Single Text) ---")]
    public TextMeshProUGUI liveStatsText;
    public TextMeshProUGUI frictionStatsText;

    [Header("--- Split Bangla/English Outputs (Recommended) ---")]
    [Header("Feedback: Bangla label + English/value")]
    public TextMeshProUGUI feedbackLabelBN; // বাংলা label (বাম পাশ)
    public TextMeshProUGUI feedbackValueEN; // English value/unit-সহ (ডান পাশ)

    [Header("Live: time Bangla label/value")]
    public TextMeshProUGUI liveTimeLabelBN; // “সময়: ”
    public TextMeshProUGUI liveTimeValueEN; // “1.2 s”

    [Header("Live: accel Bangla label/value")]
    public TextMeshProUGUI liveAccelLabelBN; // “ত্বরণ: ”
    public TextMeshProUGUI liveAccelValueEN; // “1.34 m/s²”

    [Header("Friction: Bangla label + English/value")]
    public TextMeshProUGUI frictionLabelBN; // “সর্বোচ্চ ঘর্ষণ বল: ”
    public TextMeshProUGUI frictionValueEN; // “29.4 N”

    [Header("--- UI Inputs ---")]
    public TMP_Dropdown problemMode;

    [Header("Mass (m) [kg]")]
    public TMP_InputField inputMass;
    public Slider sliderMass;

    [Header("Applied Force (F) [N]")]
    public TMP_InputField inputForce;
    public Slider sliderForce;

    [Header("Static Friction Coeff (μs)")]
    public TMP_InputField inputMu;
    public Slider sliderMu;

    [Header("--- Simulation Controls ---")]
    public Button simulateButton;
    public Button restartButton;

    [Header("--- Feedback (Legacy Single Text) ---")]
    public TextMeshProUGUI feedbackText;

    [Header("--- Formula Output (TEXDraw) ---")]
    public TEXDraw formulaTex;

    // Variables
    private float _m = 10f, _mu = 0.3f, _g = 9.81f;
    /// <summary>
    /// Applied force in newtons along x; its sign sets the push direction, within the slider's -200
    /// to 200 range.
    /// </summary>
    private float _fApp = 0f;

    private float _currentVelocity = 0f;
    private float _currentAcceleration = 0f;
    /// <summary>
    /// Elapsed run time fed to the graph and the time readout; zeroed on every run and reset.
    /// </summary>
    private float _simTime = 0f;
    private bool _isSimulating = false;
    /// <summary>
    /// Set while code writes to the inputs, so their change listeners return early instead of
    /// recalculating re-entrantly.
    /// </summary>
    private bool _isUpdatingUI = false;

    /// <summary>
    /// World position captured in Start; runs and resets return the block here.
    /// </summary>
    private Vector3 _initialPosition;

    void Start()
    {
        _initialPosition = objectTransform.position;

        simulateButton.onClick.AddListener(RunSimulation);
        restartButton.onClick.AddListener(ResetSimulation);
        problemMode.onValueChanged.AddListener(OnModeChanged);

        SetupSliderRange(sliderMass, 0.1f, 100f);
        SetupSliderRange(sliderForce, -200f, 200f);
        SetupSliderRange(sliderMu, 0.01f, 2.0f);

        // Each edit stores the value and recomputes the unknown for the active mode, so the
        // feedback follows the current inputs.
        SetupBidirectional(inputMass, sliderMass, (val) => { _m = val; RecalculateUnknown(); });
        SetupBidirectional(inputForce, sliderForce, (val) => { _fApp = val; RecalculateUnknown(); });
        SetupBidirectional(inputMu, sliderMu, (val) => { _mu = val; RecalculateUnknown(); });

        // লেবেল default সেট করো(চাইলে ইনস্পেক্টরেই সেট করতে পারো)
        SetIf(liveTimeLabelBN, "mgq");
        SetIf(liveAccelLabelBN, "Z¡iY");
        SetIf(frictionLabelBN, "m‡e©v”P w¯’wZkxj ej");

        // Mode 0 is applied before ResetSimulation, which also calls RecalculateUnknown, so the
        // first feedback shown is the acceleration result.
        OnModeChanged(0);
        ResetSimulation();
    }

    void Update()
    {
        Vector3 fGravity, fNormal, fFric, fNet;
        float acceleration;
        float fsMax;
        // Forces are recomputed even when no run is active, so the arrows and the friction readout
        // react to slider changes at once.
        CalculatePhysics(out fGravity, out fNormal, out fFric, out fNet, out acceleration, out fsMax);

        UpdateVisuals(fGravity, fNormal, fFric, fNet);

        // Friction max (alive)
        SetFrictionMax(fsMax);

        if (_isSimulating)
        {
            float dt = Time.deltaTime;
            _simTime += dt;
            _currentAcceleration = acceleration;
            float prevVelocity = _currentVelocity;
            // Explicit Euler step: velocity advances by acceleration × dt each frame.
            _currentVelocity += _currentAcceleration * dt;
            // Crossing zero while static friction can hold the applied force brings the block to
            // rest.
            if (prevVelocity != 0f && Mathf.Sign(prevVelocity) != Mathf.Sign(_currentVelocity) && Mathf.Abs(_fApp) <= _mu * _m * _g)
            {
                _currentVelocity = 0f;
                _currentAcceleration = 0f;
            }

            float moveStep = _currentVelocity * dt;
            Vector3 moveDir = (moveStep >= 0) ? Vector3.right : Vector3.left;
            // The ray reaches 0.55 past the block's position plus this frame's step, so a wall is
            // found before the step would carry the block into it.
            float checkDist = 0.5f + Mathf.Abs(moveStep) + 0.05f;

            bool collisionDetected = false;
            if (Physics.Raycast(objectTransform.position, moveDir, out RaycastHit hit, checkDist))
            {
                if (hit.collider.CompareTag("Boundary"))
                {
                    collisionDetected = true;
                    // Hitting a Boundary ends the run and zeroes motion, and the step for that
                    // frame is skipped.
                    _isSimulating = false;
                    _currentVelocity = 0f;
                    _currentAcceleration = 0f;
                }
            }

            if (!collisionDetected)
                objectTransform.Translate(Vector3.right * moveStep);

            if (velocityGraph)
                velocityGraph.UpdateLivePoint(_simTime, _currentVelocity);

            SetLiveStats(_simTime, _currentAcceleration);
        }
        else
        {
            // render frozen
            SetLiveStats(_simTime, _currentAcceleration);
        }
    }

    /// <summary>
    /// Weight mg points down and the normal force cancels it, so only horizontal forces set the
    /// acceleration. A moving block gets friction of full μmg against its velocity. At rest,
    /// friction cancels the push up to μmg and otherwise takes μmg against it. Example: m 10 and μ
    /// 0.3 give μmg 29.43 N; F 20 gives a = 0, and F 50 gives (50 − 29.43) / 10 ≈ 2.06 m/s².
    /// </summary>
    void CalculatePhysics(out Vector3 fGravity, out Vector3 fNormal, out Vector3 fFric, out Vector3 fNet, out float acceleration, out float fsMax)
    {
        float weight = _m * _g;
        fGravity = Vector3.down * weight;
        fNormal = Vector3.up * weight;

        fsMax = _mu * weight;
        float actualFrictionMag = 0f;

        // The 0.001 threshold treats tiny leftover velocities as rest, so the static branch
        // decides the outcome.
        if (Mathf.Abs(_currentVelocity) > 0.001f)
        {
            actualFrictionMag = -Mathf.Sign(_currentVelocity) * fsMax;
            float accelVal = (_fApp + actualFrictionMag) / _m;
            acceleration = accelVal;
        }
        else
        {
            if (Mathf.Abs(_fApp) <= fsMax)
            {
                actualFrictionMag = -_fApp;
                acceleration = 0f;
            }
            else
            {
                actualFrictionMag = -Mathf.Sign(_fApp) * fsMax;
                float accelVal = (_fApp + actualFrictionMag) / _m;
                acceleration = accelVal;
            }
        }

        fFric = Vector3.right * actualFrictionMag;
        fNet = Vector3.right * (_fApp + actualFrictionMag);
    }

    void RecalculateUnknown()
    {
        // Skipped while code writes to the controls, so listener callbacks do not re-enter the
        // solve.
        if (_isUpdatingUI) return;

        // Dropdown index order matches the solve methods below and the cases in OnModeChanged and
        // UpdateFormulaForMode.
        int mode = problemMode.value;
        switch (mode)
        {
            case 0: SolveForAcceleration(); break;
            case 1: SolveForStaticFriction(); break;
            case 2: SolveForForce(); break;
            case 3: SolveForMu(); break;
            case 4: SolveForMass(); break;
        }
    }

    // ---------------- SUMMARY CALCULATIONS ----------------

    void SolveForAcceleration()
    {
        float weight = _m * _g;
        float fsMax = _mu * weight;
        float accel = 0f;

        // Only a push beyond μmg accelerates the block, and the result is displayed as a
        // magnitude.
        if (Mathf.Abs(_fApp) > fsMax)
        {
            float frictionForce = Mathf.Sign(_fApp) * fsMax;
            accel = (_fApp - frictionForce) / _m;
        }
        else accel = 0f;

        // Bangla label + English/value
        SetFeedbackBN_EN("c~e©vbygvwbZ Z¡iY", $"{Mathf.Abs(accel):F2} m/s²");
    }

    void SolveForStaticFriction()
    {
        float weight = _m * _g;
        float fMax = _mu * weight;
        // Friction equals the push up to μmg and then caps there; e.g. F 50 with μmg 29.43 shows
        // 29.4 N (Max: 29.4 N).
        float frictionMag = (Mathf.Abs(_fApp) <= fMax) ? Mathf.Abs(_fApp) : fMax;

        SetFeedbackBN_EN("cÖK…Z w¯’wZ Nl©Y ej", $"{frictionMag:F1} N  (Max: {fMax:F1} N)");
    }

    void SolveForForce()
    {
        // The least force that starts sliding is μmg, signed to match the current push direction.
        float fReq = _mu * _m * _g;
        if (_fApp < 0) fReq = -fReq;

        // Written through UpdateInputSafe so the slider and field change without triggering
        // RecalculateUnknown again.
        UpdateInputSafe(inputForce, sliderForce, fReq);
        _fApp = fReq;

        SetFeedbackBN_EN("Pj‡Z ïiæ Ki‡Z cÖ‡qvRbxq ej", $"{Mathf.Abs(fReq):F1} N");
    }

    void SolveForMu()
    {
        if (_m <= 0f) return;

        // μ = |F| / (mg); e.g. F 49.05 N and m 10 kg give 0.50. The mass check above keeps the
        // divisor from being zero.
        float muReq = Mathf.Abs(_fApp) / (_m * _g);
        UpdateInputSafe(inputMu, sliderMu, muReq);
        _mu = muReq;

        SetFeedbackBN_EN("w¯’wZ Nl©Y mnM", $"{muReq:F2}");
    }

    void SolveForMass()
    {
        // A very small μ would make the required mass huge, so only a label is shown and no value
        // is computed.
        if (_mu <= 0.001f)
        {
            SetFeedbackBN_EN("w¯’wZ Nl©Y mnM Lye †QvU", "");
            return;
        }

        // m = |F| / (μg); e.g. F 29.43 N and μ 0.3 give 10.0 kg.
        float mReq = Mathf.Abs(_fApp) / (_mu * _g);
        UpdateInputSafe(inputMass, sliderMass, mReq);
        _m = mReq;

        SetFeedbackBN_EN("cÖ‡qvRbxq me©wb¤œ fi", $"{mReq:F1} kg");
    }

    // ---------------- SIMULATION LOGIC ----------------

    void RunSimulation()
    {
        ResetObjectPosition();
        _simTime = 0f;
        _currentVelocity = 0f;
        _currentAcceleration = 0f;
        // Field text is parsed before solving, so a solve mode then overwrites its locked unknown
        // with the computed value.
        ParseInputs();
        RecalculateUnknown();

        float a;
        Vector3 fG, fN, fF, fNet;
        float fsMax;
        // Physics is evaluated once here, with velocity zero, to size the graph.
        CalculatePhysics(out fG, out fN, out fF, out fNet, out a, out fsMax);

        if (velocityGraph)
            velocityGraph.InitializeGraph(0, Mathf.Abs(a) * 5.0f, 5.0f);

        _isSimulating = true;
    }

    void ResetSimulation()
    {
        _isSimulating = false;
        _simTime = 0f;
        _currentVelocity = 0f;
        _currentAcceleration = 0f;

        ResetObjectPosition();

        // For modes 0–4 this feedback is replaced by the RecalculateUnknown call at the end.
        SetFeedbackBN_EN("Ae¯’v", "Ready");

        SetLiveStats(0f, 0f);
        SetFrictionMax(0f);

        if (velocityGraph)
            velocityGraph.InitializeGraph(0, 0, 10f);

        RecalculateUnknown();
    }

    void ResetObjectPosition()
    {
        objectTransform.position = _initialPosition;
        objectTransform.rotation = Quaternion.identity;
    }

    // ---------------- VISUALS ----------------

    void UpdateVisuals(Vector3 g, Vector3 n, Vector3 f, Vector3 net)
    {
        DrawArrow(arrowGravity, g);
        DrawArrow(arrowNormal, n);
        DrawArrow(arrowFriction, f);
        // The net arrow is shifted 0.1 toward −z so it does not sit exactly on the friction arrow,
        // which shares its start and horizontal axis.
        DrawArrow(arrowNet, net, new Vector3(0, 0, -0.1f));
    }

    void DrawArrow(LineRenderer lr, Vector3 vector, Vector3 offset = default)
    {
        if (lr == null) return;
        // Forces under 0.1 N hide the line by clearing its points.
        if (vector.magnitude < 0.1f) { lr.positionCount = 0; return; }

        // 0.02 world units per newton; a 10 kg weight of 98.1 N draws about 1.96 units long.
        float scale = 0.02f;
        Vector3 start = objectTransform.position + offset;
        Vector3 end = start + (vector * scale);

        lr.positionCount = 2;
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);

        lr.widthMultiplier = 1f;
        lr.startWidth = 0.08f;
        lr.endWidth = 0.15f;
    }

    // ---------------- UTILS ----------------

    void OnModeChanged(int mode)
    {
        // The guard is held while interactability and placeholder text change, then released so
        // the final RecalculateUnknown runs.
        _isUpdatingUI = true;
        // All three groups are unlocked first; the chosen mode then locks only its unknown.
        SetGroupInteractable(inputMass, sliderMass, true);
        SetGroupInteractable(inputForce, sliderForce, true);
        SetGroupInteractable(inputMu, sliderMu, true);

        UpdateFormulaForMode(mode);

        switch (mode)
        {
            case 0:
                SetFeedbackBN_EN("ত্বরণ (a) নির্ণয়", "");
                break;
            case 1:
                SetFeedbackBN_EN("স্থিতি ঘর্ষণ বল (Fₛ) নির্ণয়", "");
                break;
            case 2:
                SetGroupInteractable(inputForce, sliderForce, false);
                // "?" does not parse as a float, and ParseInputs skips non-interactable fields, so
                // the placeholder is never read as a value.
                inputForce.text = "?";
                SetFeedbackBN_EN("প্রয়োজনীয় বল (F) নির্ণয়", "");
                break;
            case 3:
                SetGroupInteractable(inputMu, sliderMu, false);
                inputMu.text = "?";
                SetFeedbackBN_EN("স্থিতি ঘর্ষণ সহগ (μₛ) নির্ণয়", "");
                break;
            case 4:
                SetGroupInteractable(inputMass, sliderMass, false);
                inputMass.text = "?";
                SetFeedbackBN_EN("ভর (m) নির্ণয়", "");
                break;
        }
        _isUpdatingUI = false;
        RecalculateUnknown();
    }

    void UpdateFormulaForMode(int mode)
    {
        if (formulaTex == null) return;

        switch (mode)
        {
            case 0:
                formulaTex.text =
                    @"\vec{F}_{net}=m\vec{a}\quad,\quad a=\frac{F_{net}}{m}\quad,\quad F_{net}=F-F_s\quad,\quad F_s\le \mu_s mg";
                break;

            case 1:
                formulaTex.text =
                    @"F_s=\min(|F|,\ \mu_s mg)\quad,\quad F_{s,\max}=\mu_s mg";
                break;

            case 2:
                formulaTex.text =
                    @"F_{min}=\mu_s mg";
                break;

            case 3:
                formulaTex.text =
                    @"\mu_s=\frac{|F|}{mg}";
                break;

            case 4:
                formulaTex.text =
                    @"m=\frac{|F|}{\mu_s g}";
                break;

            default:
                formulaTex.text = "";
                break;
        }
    }

    void UpdateInputSafe(TMP_InputField input, Slider slider, float value)
    {
        _isUpdatingUI = true;

        // NaN or infinity becomes 0 before clamping to the slider range; e.g. a solved mass of 150
        // kg is shown as 100.00.
        if (float.IsNaN(value) || float.IsInfinity(value)) value = 0f;
        if (value > slider.maxValue) value = slider.maxValue;
        if (value < slider.minValue) value = slider.minValue;

        slider.value = value;
        input.text = value.ToString("F2");

        _isUpdatingUI = false;
    }

    void ParseInputs()
    {
        // TryParse writes 0 on failure, so a blank field becomes zero force or μ; mass keeps its
        // last positive value.
        if (inputMass.interactable && float.TryParse(inputMass.text, out float parsedMass) && parsedMass > 0f) _m = parsedMass;
        if (inputForce.interactable) float.TryParse(inputForce.text, out _fApp);
        if (inputMu.interactable) float.TryParse(inputMu.text, out _mu);
    }

    // ---------------- UI HELPERS ----------------

    static void SetupSliderRange(Slider s, float min, float max)
    {
        if (s == null) return;
        s.minValue = min;
        s.maxValue = max;
    }

    /// <summary>
    /// Links a field and a slider both ways. A slider move calls the setter and refreshes the text
    /// unless the field has focus, so typing is not overwritten. Typed text that parses calls the
    /// setter and moves the slider only when it differs by more than 0.01, which stops the two
    /// listeners echoing each other.
    /// </summary>
    void SetupBidirectional(TMP_InputField input, Slider slider, System.Action<float> onValueChange)
    {
        slider.onValueChanged.AddListener((float val) =>
        {
            if (_isUpdatingUI) return;
            onValueChange(val);
            if (!input.isFocused) input.text = val.ToString("F2");
        });

        input.onValueChanged.AddListener((string text) =>
        {
            if (_isUpdatingUI) return;
            if (float.TryParse(text, out float val))
            {
                onValueChange(val);
                if (Mathf.Abs(slider.value - val) > 0.01f) slider.value = val;
            }
        });
    }

    static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state)
    {
        if (input) input.interactable = state;
        if (slider) slider.interactable = state;
    }

    // ---------------- NEW SPLIT OUTPUTS ----------------

    void SetFeedbackBN_EN(string banglaLabel, string englishValue)
    {
        // Preferred split UI
        if (feedbackLabelBN != null || feedbackValueEN != null)
        {
            // When either split field is assigned, the legacy single text is left untouched.
            SetIf(feedbackLabelBN, banglaLabel);
            SetIf(feedbackValueEN, englishValue);
            return;
        }

        // Fallback legacy single text (same TMP)
        if (feedbackText)
            feedbackText.text = string.IsNullOrEmpty(englishValue) ? banglaLabel : (banglaLabel + ": " + englishValue);
    }

    /// <summary>
    /// Labels are rewritten with their own current text, which keeps designer-set wording, while
    /// only the value fields change.
    /// </summary>
    void SetLiveStats(float timeSec, float accel)
    {
        // Preferred split UI
        if (liveTimeValueEN != null || liveAccelValueEN != null || liveTimeLabelBN != null || liveAccelLabelBN != null)
        {
            // labels should remain designer-set; but ensure not null
            SetIf(liveTimeLabelBN, liveTimeLabelBN ? liveTimeLabelBN.text : "");
            SetIf(liveAccelLabelBN, liveAccelLabelBN ? liveAccelLabelBN.text : "");

            SetIf(liveTimeValueEN, $"{timeSec:F1} s");
            SetIf(liveAccelValueEN, $"{accel:F2} m/s²");
            return;
        }

        // Fallback legacy
        if (liveStatsText)
            liveStatsText.text = $"t: {timeSec:F1}s | a: {accel:F2} m/s²";
    }

    /// <summary>
    /// Shows μmg, the current static friction limit, e.g. 29.4 N for 10 kg and μ 0.3.
    /// </summary>
    void SetFrictionMax(float fsMax)
    {
        // Preferred split UI
        if (frictionValueEN != null || frictionLabelBN != null)
        {
            // keep existing label text
            SetIf(frictionLabelBN, frictionLabelBN ? frictionLabelBN.text : "");
            SetIf(frictionValueEN, $"{fsMax:F1} N");
            return;
        }

        // Fallback legacy
        if (frictionStatsText)
            frictionStatsText.text = $"Fs Max: {fsMax:F1}N";
    }

    /// <summary>
    /// Null targets are skipped, and a null string is written as empty.
    /// </summary>
    static void SetIf(TextMeshProUGUI t, string s)
    {
        if (t != null) t.text = s ?? "";
    }
}
