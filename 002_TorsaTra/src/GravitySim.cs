/*
 * This Unity component demonstrates Newtonian gravity in two switchable modes. In the object mode
 * two bodies attract with F = G·m₁·m₂/d². In the planet mode the component computes the field
 * strength g at height h above a planet's surface. Start binds each slider and input pair with
 * BindDouble; those callbacks write private double fields and trigger a recalculation, and Update
 * recomputes the active mode every frame, redrawing arrows and result text. The shared _uiLock
 * flag stops slider and input callbacks from re-triggering each other. In object mode
 * EnforceNonOverlapAndSyncDistance keeps _d and the body transforms consistent, and a snapshot
 * taken in Start lets ResetSimulation restore the starting state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GravitySim : MonoBehaviour
{
    [Header("--- Constants ---")]
    [SerializeField] double G = 6.6743e-11;

    /// <summary>
    /// Values double as dropdown indices; every cast from a dropdown index first clamps to 0..1, so
    /// any index above 1 is treated as PlanetMode.
    /// </summary>
    public enum SimMode
    {
        ObjectMode = 0,
        PlanetMode = 1
    }

    [SerializeField] private Button resetButton;

    // Snapshot of initial setup (so UI buttons always restore the first configuration)
    private Vector3 _body1InitPos;
    private Vector3 _body2InitPos;
    private Vector3 _planetInitPos;
    private Vector3 _manInitPos;

    /// <summary>
    /// Filled by CaptureInitialSnapshot at the end of Start and copied back by ResetSimulation.
    /// </summary>
    private double _initM1, _initM2, _initD, _initR1, _initR2;
    private double _initPlanetM, _initPlanetR, _initH;
    private int _initMode;

    [Header("--- Mode UI ---")]
    [SerializeField] private TMP_Dropdown modeDropdown;

    [SerializeField] private GameObject objectModeUIRoot;
    [SerializeField] private GameObject planetModeUIRoot;

    [Header("--- Optional Explanation Text ---")]
    [SerializeField] private TextMeshProUGUI explanationText;

    // ---------------- Sliders / inputs (ObjectMode) ----------------
    [Header("=== Object Mode: Inputs ===")]
    [SerializeField] private Slider m1Slider;
    [SerializeField] private TMP_InputField m1Input;

    [SerializeField] private Slider m2Slider;
    [SerializeField] private TMP_InputField m2Input;

    [SerializeField] private Slider dSlider;     // distance between centers
    [SerializeField] private TMP_InputField dInput;

    /// <summary>
    /// Object-mode state in kilograms and meters (one world unit is one meter). _d is written by
    /// the distance control, and while dragging is allowed it is also read back from the body
    /// transforms every frame.
    /// </summary>
    private double _m1 = 10, _m2 = 10, _d = 0.5;

    // Radius controls (World units)
    [Header("Object Radius Controls (world units = meters)")]
    [SerializeField] private Slider r1Slider;
    [SerializeField] private TMP_InputField r1Input;

    [SerializeField] private Slider r2Slider;
    [SerializeField] private TMP_InputField r2Input;

    private double _r1 = 0.35; // Desired world radius for body 1
    private double _r2 = 0.35; // Desired world radius for body 2

    // ---------------- Visuals (ObjectMode) ----------------
    [Header("=== Object Mode: Visuals ===")]
    [SerializeField] private Transform body1;
    [SerializeField] private Transform body2;
    [SerializeField] private LineRenderer forceArrowOnBody1;
    [SerializeField] private LineRenderer forceArrowOnBody2;
    [SerializeField] private LineRenderer distanceLine;
    [SerializeField] private TextMeshProUGUI objectResultText;

    /// <summary>
    /// Added to r1 + r2 in MinCenterDistance, so the edges of the two bodies stay slightly apart
    /// instead of touching.
    /// </summary>
    private const float MinGap = 0.02f;

    /// <summary>
    /// Created in Start by SetupArrow; either can be null when its LineRenderer is not assigned,
    /// hence the ?. calls.
    /// </summary>
    private LineArrowWithLabel _arrow1, _arrow2;

    // Cache of intrinsic (scale=1) radius for each body's sprite
    private float _body1SpriteRadiusScale1 = 1f;
    private float _body2SpriteRadiusScale1 = 1f;

    // ---------------- Planet mode (single variable h) ----------------
    [Header("=== Planet Mode: Inputs ===")]
    [SerializeField] private Slider planetMassSlider;
    [SerializeField] private TMP_InputField planetMassInput;

    [SerializeField] private Slider planetRadiusSlider;
    [SerializeField] private TMP_InputField planetRadiusInput;

    [SerializeField] private Slider heightSlider;   // h only
    [SerializeField] private TMP_InputField heightInput;

    [Header("Planet Mode: Force arrow")]
    [SerializeField] private LineRenderer planetForceArrow;

    /// <summary>
    /// Planet-mode state in kilograms and meters, with h measured above the surface. While _planetR
    /// equals referenceRadiusMeters, the planet is drawn at exactly planetVisualRadiusUnits.
    /// </summary>
    private double _planetM = 5.972e24;
    private double _planetR = 6371000;
    private double _h = 100000;

    [Header("Planet Mode: Visualization Scaling")]
    [SerializeField] private float planetVisualRadiusUnits = 2.0f;     // Desired world radius for planet
    /// <summary>
    /// Meters per world unit is this value divided by planetVisualRadiusUnits; with the defaults
    /// that is 6371000 / 2 = 3185500 m per unit.
    /// </summary>
    [SerializeField] private double referenceRadiusMeters = 6371000.0; // Reference radius for world unit scaling
    [SerializeField] private float planetSpriteRadiusAtScale1 = 0.5f;  // Sprite radius at scale 1

    [Header("Planet Mode: Test mass for force arrow")]
    [SerializeField] private double testMassKg = 1.0;

    // ---------------- Arrow scaling ----------------
    [Header("Object Mode: Arrow scaling")]
    [SerializeField] private float arrowMinLen = 1f;
    [SerializeField] private float arrowMaxLen = 2.5f;
    [SerializeField] private bool useLogArrowScale = true;
    [SerializeField] private float logScale = 1f;

    [Header("=== Planet Mode: Visuals ===")]
    [SerializeField] private Transform planet;
    [SerializeField] private Transform man;
    [SerializeField] private TextMeshProUGUI planetResultText;

    [Header("Object Mode: Dragging")]
    [SerializeField] private bool allowDrag = true;
    [SerializeField] private bool constrainDragToXAxis = true;
    public bool AllowDrag => allowDrag;
    public bool ConstrainDragToXAxis => constrainDragToXAxis;

    private LineArrowWithLabel _planetArrow;

    /// <summary>
    /// Re-entrancy guard shared by every bound control: while set, slider and input callbacks
    /// return at once, so a slider moved by its input field does not call back into the same
    /// handler.
    /// </summary>
    private bool _uiLock = false;
    private SimMode _mode = SimMode.ObjectMode;

    /// <summary>
    /// Sprite radii are read before Start, so the first ApplyBodyRadius and UpdatePlanetVisuals
    /// calls already use them.
    /// </summary>
    private void Awake()
    {
        AutoDetectPlanetSpriteRadius();
        AutoDetectBodySpriteRadii();
    }

    private void OnEnable()
    {
        if (modeDropdown != null)
        {
            // Removing before adding keeps a single listener when the component is disabled and
            // enabled repeatedly.
            modeDropdown.onValueChanged.RemoveListener(OnModeDropdownChanged);
            modeDropdown.onValueChanged.AddListener(OnModeDropdownChanged);
        }
    }

    private void Start()
    {
        _arrow1 = SetupArrow(forceArrowOnBody1);
        _arrow2 = SetupArrow(forceArrowOnBody2);
        _planetArrow = SetupArrow(planetForceArrow);

        // Wire UI
        BindDouble(m1Slider, m1Input, 0.1, 1000000, _m1, v => { _m1 = v; RecalcObjectMode(); });
        BindDouble(m2Slider, m2Input, 0.1, 1000000, _m2, v => { _m2 = v; RecalcObjectMode(); });

        // Changing d moves body2 onto body1's +x axis at the new distance, raised to the
        // non-overlap minimum if needed.
        BindDouble(dSlider, dInput, 0.001, 1000, _d, v =>
        {
            _d = v;
            EnforceNonOverlapAndSyncDistance(applyToTransforms: true);
            RecalcObjectMode();
        });

        // Object radii
        BindDouble(r1Slider, r1Input, 0.05, 1.0, _r1, v =>
        {
            _r1 = v;
            ApplyBodyRadius(body1, (float)_r1, _body1SpriteRadiusScale1);
            EnforceNonOverlapAndSyncDistance(applyToTransforms: true);
            RecalcObjectMode();
        });

        BindDouble(r2Slider, r2Input, 0.05, 1.0, _r2, v =>
        {
            _r2 = v;
            ApplyBodyRadius(body2, (float)_r2, _body2SpriteRadiusScale1);
            EnforceNonOverlapAndSyncDistance(applyToTransforms: true);
            RecalcObjectMode();
        });

        // Planet params
        BindDouble(planetMassSlider, planetMassInput, 1e10, 1e26, _planetM, v => { _planetM = v; RecalcPlanetMode(); });
        BindDouble(planetRadiusSlider, planetRadiusInput, 1000, 1e8, _planetR, v => { _planetR = v; RecalcPlanetMode(); });
        BindDouble(heightSlider, heightInput, 0, 1e8, _h, v => { _h = v; RecalcPlanetMode(); });

        SetupDraggables();
        // Taken before SetMode applies radii and repositions body2, so the stored positions are
        // the scene's own.
        CaptureInitialSnapshot();

        if (resetButton)
            resetButton.onClick.AddListener(ResetSimulation);

        // Initialize mode from dropdown if present, otherwise default ObjectMode
        if (modeDropdown != null)
            SetMode((SimMode)Mathf.Clamp(modeDropdown.value, 0, 1));
        else
            SetMode(SimMode.ObjectMode);
    }

    /// <summary>
    /// In object mode with dragging allowed, the transforms are authoritative, because
    /// GravityDraggable may have moved them; _d is re-read from them before the force is
    /// recomputed.
    /// </summary>
    private void Update()
    {
        if (_mode == SimMode.ObjectMode)
        {
            if (allowDrag)
                EnforceNonOverlapAndSyncDistance(applyToTransforms: false);

            RecalcObjectMode();
            return;
        }

        RecalcPlanetMode();
    }

    private void OnModeDropdownChanged(int idx)
    {
        SetMode((SimMode)Mathf.Clamp(idx, 0, 1));
    }

    private void SetMode(SimMode mode)
    {
        _mode = mode;

        // Keep dropdown synced
        if (modeDropdown)
        {
            // SetValueWithoutNotify avoids firing OnModeDropdownChanged, which would call SetMode
            // again.
            if (modeDropdown.value != (int)mode) modeDropdown.SetValueWithoutNotify((int)mode);
            modeDropdown.RefreshShownValue();
        }

        // UI panels
        if (objectModeUIRoot) objectModeUIRoot.SetActive(mode == SimMode.ObjectMode);
        if (planetModeUIRoot) planetModeUIRoot.SetActive(mode == SimMode.PlanetMode);

        // Stage visuals per mode
        if (body1) body1.gameObject.SetActive(mode == SimMode.ObjectMode);
        if (body2) body2.gameObject.SetActive(mode == SimMode.ObjectMode);
        if (distanceLine) distanceLine.gameObject.SetActive(mode == SimMode.ObjectMode);
        if (forceArrowOnBody1) forceArrowOnBody1.gameObject.SetActive(mode == SimMode.ObjectMode);
        if (forceArrowOnBody2) forceArrowOnBody2.gameObject.SetActive(mode == SimMode.ObjectMode);

        if (planet) planet.gameObject.SetActive(mode == SimMode.PlanetMode);
        if (man) man.gameObject.SetActive(mode == SimMode.PlanetMode);
        if (planetForceArrow) planetForceArrow.gameObject.SetActive(mode == SimMode.PlanetMode);

        // Entering object mode re-applies both scales and re-places body2 at _d along +x from
        // body1, discarding any dragged direction.
        if (mode == SimMode.ObjectMode)
        {
            ApplyBodyRadius(body1, (float)_r1, _body1SpriteRadiusScale1);
            ApplyBodyRadius(body2, (float)_r2, _body2SpriteRadiusScale1);

            EnforceNonOverlapAndSyncDistance(applyToTransforms: true);
            RecalcObjectMode();
            SetExplanationObject();
        }
        else
        {
            RecalcPlanetMode();
            SetExplanationPlanet();
        }
    }

    // ---------------- Body radius auto-detection ----------------
    private void AutoDetectBodySpriteRadii()
    {
        _body1SpriteRadiusScale1 = DetectSpriteRadiusScale1(body1, fallback: 0.5f);
        _body2SpriteRadiusScale1 = DetectSpriteRadiusScale1(body2, fallback: 0.5f);
    }

    // If there is no transform or sprite to read bounds from, use fallback.
    private float DetectSpriteRadiusScale1(Transform t, float fallback)
    {
        if (!t) return fallback;

        var sr = t.GetComponent<SpriteRenderer>();
        if (!sr || !sr.sprite) return fallback;

        var b = sr.sprite.bounds;
        float rx = b.extents.x;
        float ry = b.extents.y;
        float r = Mathf.Max(rx, ry);

        return r;
    }

    // Apply radius to Transform.localScale based on intrinsic sprite size.
    private void ApplyBodyRadius(Transform t, float desiredRadius, float spriteRadiusScale1)
    {
        if (!t) return;

        // Uniform scale = desired / intrinsic radius, e.g. 0.35 / 0.5 = 0.7; the 0.0001 floor
        // prevents division by zero. z stays 1 for 2D sprites.
        float s = desiredRadius / Mathf.Max(spriteRadiusScale1, 0.0001f);
        t.localScale = new Vector3(s, s, 1f);
    }

    // ---------------- Non-overlap constraint & distance sync ----------------
    private float MinCenterDistance()
    {
        // With both radii at 0.35 this is 0.35 + 0.35 + 0.02 = 0.72; the 0.05 floor applies only
        // when the radii sum is tiny.
        return Mathf.Max((float)(_r1 + _r2) + MinGap, 0.05f);
    }

    /// applyToTransforms:
    /// true  -> enforce/sync d (used when user changes d or radii by UI)
    /// false -> just clamp transforms so d never goes below MinCenterDistance (used while dragging / simulation running)
    private void EnforceNonOverlapAndSyncDistance(bool applyToTransforms)
    {
        // Does nothing unless both bodies exist, so _d then keeps whatever the UI set.
        if (!body1 || !body2) return;

        Vector3 delta = body2.position - body1.position;
        float dist = delta.magnitude;

        // Falls back to +x when the centers coincide, since normalizing a zero vector has no
        // direction.
        Vector3 dir = (dist > 1e-6f) ? (delta / dist) : Vector3.right;
        float minD = MinCenterDistance();

        if (applyToTransforms)
        {
            // UI mode: _d is authoritative. It is raised to the minimum, body2 is placed along +x
            // from body1, and the corrected value is echoed back to the controls.
            _d = Math.Max(_d, minD);
            body2.position = body1.position + Vector3.right * (float)_d;
            SetUIWithoutNotify(dSlider, dInput, _d);
        }
        else
        {
            // Drag mode: body2 is pushed outward along its current direction until the gap is
            // reached, then _d follows the actual distance.
            if (dist < minD)
            {
                body2.position = body1.position + dir * minD;
                dist = minD;
            }
            _d = dist;
            SetUIWithoutNotify(dSlider, dInput, _d);
        }
    }

    // ---------------- Drag attach ----------------
    private void SetupDraggables()
    {
        // Each body gets a GravityDraggable, reusing an existing one, and each is handed this
        // component so it can read AllowDrag and ConstrainDragToXAxis.
        if (!body1 || !body2) return;

        var d1 = body1.GetComponent<GravityDraggable>();
        if (!d1) d1 = body1.gameObject.AddComponent<GravityDraggable>();
        d1.Init(this);

        var d2 = body2.GetComponent<GravityDraggable>();
        if (!d2) d2 = body2.gameObject.AddComponent<GravityDraggable>();
        d2.Init(this);
    }

    public void NotifyBodyDragged()
    {
    }

    // ---------------- Object Mode recalc ----------------
    private void RecalcObjectMode()
    {
        // The force uses _d, floored at the minimum. With m1 = m2 = 10 kg and d = 0.5 m:
        // 6.6743e-11 · 100 / 0.25 ≈ 2.67e-8 N, shown as "2.67E-8".
        double minD = MinCenterDistance();
        double dEff = Math.Max(_d, minD);

        double F = G * _m1 * _m2 / (dEff * dEff);

        if (body1 && body2)
        {
            // Arrows start at each body's center and point toward the other body, so they are
            // equal in length and opposite in direction.
            Vector3 dir = (body2.position - body1.position);
            float dist = dir.magnitude;
            if (dist < 1e-6f) dir = Vector3.right;
            else dir /= dist;

            float arrowLen = ForceToArrowLength((float)F);
            _arrow1?.Set(body1.position, body1.position + dir * arrowLen, "F = " + FormatSci(F) + " N");
            _arrow2?.Set(body2.position, body2.position - dir * arrowLen, "F = " + FormatSci(F) + " N");

            DrawDistanceLine();
        }

        if (objectResultText)
        {
            objectResultText.text =
                "F = G·m₁·m₂ / d²\n" +
                $"m₁ = {_m1:F2} kg,  m₂ = {_m2:F2} kg\n" +
                $"d (center-to-center) = {_d:F2} m\n" +
                $"F = {FormatSci(F)} N";
        }
    }

    /// <summary>
    /// The sign is dropped, so only magnitude sets the length. In log mode L = log10(F + 1) ·
    /// logScale; for 2.67e-8 N that is about 1.2e-8, which is clamped up to arrowMinLen. In linear
    /// mode L = F · 0.0005.
    /// </summary>
    private float ForceToArrowLength(float forceN)
    {
        if (forceN < 0) forceN = -forceN;

        float L = useLogArrowScale
            ? (Mathf.Log10(forceN + 1f) * logScale)
            : (forceN * 0.0005f);

        return Mathf.Clamp(L, arrowMinLen, arrowMaxLen);
    }

    private void DrawDistanceLine()
    {
        if (!distanceLine || !body1 || !body2) return;

        // Re-set on every recalculation, so the line follows dragged bodies.
        distanceLine.positionCount = 2;
        distanceLine.SetPosition(0, body1.position);
        distanceLine.SetPosition(1, body2.position);
        distanceLine.textureMode = LineTextureMode.Stretch;
    }

    // ---------------- Planet mode ----------------
    private void AutoDetectPlanetSpriteRadius()
    {
        if (!planet) return;
        var sr = planet.GetComponent<SpriteRenderer>();
        if (!sr || sr.sprite == null) return;

        var b = sr.sprite.bounds;
        float r = Mathf.Max(b.extents.x, b.extents.y);
        if (r > 1e-6f) planetSpriteRadiusAtScale1 = r;
    }

    private void RecalcPlanetMode()
    {
        // R is floored at 1 m and h at 0, keeping r positive so the division below stays finite.
        double R = Math.Max(_planetR, 1.0);
        double h = Math.Max(_h, 0.0);
        double r = R + h;

        // Gravity field strength
        double g = G * _planetM / (r * r);

        // Force on test mass
        double F = testMassKg * g;

        // Relative g to surface (g0 = G*M/R^2)
        double g0 = G * _planetM / (R * R);
        // Equals (R/r)²; with defaults (6371000 / 6471000)² ≈ 0.969. When the mass is not
        // positive, g0 is not positive and the ratio is shown as 0.
        double ratio = (g0 > 0) ? (g / g0) : 0.0;

        UpdatePlanetVisuals(R, h);

        DrawPlanetForceArrow(F);

        if (planetResultText)
        {
            planetResultText.text =
                "g(r) = G·M / (R+h)²\n" +
                $"M = {FormatSci(_planetM)} kg\n" +
                $"R = {FormatSci(R)} m,  h = {FormatSci(h)} m\n" +
                $"g = {g:F4} m/s²  (g/g₀ = {ratio:F3})\n" +
                $"Force on {testMassKg} kg: F = {FormatSci(F)} N";
        }
    }

    private void DrawPlanetForceArrow(double forceN)
    {
        if (_planetArrow == null || !man || !planet) return;

        // The arrow points from the man toward the planet's center, falling back to straight down
        // if the two coincide.
        Vector3 dir = (planet.position - man.position);
        float dist = dir.magnitude;
        if (dist < 1e-6f) dir = Vector3.down;
        else dir /= dist; 

        float arrowLen = ForceToArrowLength((float)forceN);

        Vector3 arrowFrom = man.position;
        Vector3 arrowTo = arrowFrom + dir * arrowLen;

        _planetArrow.Set(arrowFrom, arrowTo, "F = " + FormatSci(forceN) + " N");
    }

    private void UpdatePlanetVisuals(double R, double h)
    {
        if (!planet) return;

        // local scale so that:
        // world radius R_world = planetVisualRadiusUnits

        double metersPerUnit = referenceRadiusMeters / Math.Max(planetVisualRadiusUnits, 0.001f);

        float R_world = (float)(R / metersPerUnit);
        float h_world = (float)(h / metersPerUnit);

        float sLocal = R_world / Mathf.Max(planetSpriteRadiusAtScale1, 0.0001f);
        planet.localScale = Vector3.one * sLocal;

        if (man)
        {
            Vector3 center = planet.position;
            Vector3 up = planet.up;

            // The man is placed along the planet's local up axis at R_world + h_world from its
            // center; this runs every frame in planet mode, so the planet's rotation sets where he
            // stands.
            Vector3 surfacePoint = center + up * (R_world + h_world);
            man.position = surfacePoint;
        }
    }

    private void SetExplanationObject()
    {
        if (!explanationText) return;
        explanationText.text =
            "Ae‡R± †gvW (`yB-e¯‘i gnvKl©)\nej mgvb Ges wecixZgyLx|\n`~iZ¡ evov‡j → ej `ªæZ K‡g hvq (wecixZ-eM© m~Î)|";
    }

    private void SetExplanationPlanet()
    {
        if (!explanationText) return;
        explanationText.text =
            "Planet Mode (Gravity of a planet)\n" +
            "• g(r) = GM / (R+h)²\n" +
            "• Height increases → g decreases (inverse-square).\n" +
            "• Force on a mass: F = m g";
    }

    // ---------------- UI helpers ----------------
    private LineArrowWithLabel SetupArrow(LineRenderer lr)
    {
        // Returns null when no renderer is assigned; otherwise it reuses or adds a
        // LineArrowWithLabel, points it at this renderer and calls Ensure.
        if (!lr) return null;
        var a = lr.GetComponent<LineArrowWithLabel>();
        if (!a) a = lr.gameObject.AddComponent<LineArrowWithLabel>();
        a.main = lr;
        a.Ensure();
        return a;
    }

    private void BindDouble(Slider slider, TMP_InputField input, double min, double max, double initial, Action<double> onChanged)
    {
        if (slider)
        {
            slider.minValue = (float)min;
            slider.maxValue = (float)max;
            slider.value = (float)initial;
            // Mirrors the slider into the input as two decimals, except while the input is
            // focused, so the user's typing is not overwritten.
            slider.onValueChanged.AddListener((float v) =>
            {
                if (_uiLock) return;
                _uiLock = true;

                double val = v;
                if (input && !input.isFocused) input.text = val.ToString("F2");
                onChanged?.Invoke(val);

                _uiLock = false;
            });
        }

        if (input)
        {
            input.text = initial.ToString("F2");
            input.onValueChanged.AddListener((string s) =>
            {
                if (_uiLock) return;
                // Text that does not parse with the current culture, such as "" or "-" mid-typing,
                // is ignored until it does.
                if (!double.TryParse(s, out double val)) return;

                // Typed values are clamped to the same range as the slider before being applied,
                // so out-of-range entries move the slider to its end.
                val = Math.Clamp(val, min, max);

                _uiLock = true;
                // Setting slider.value fires the slider listener, which returns early because
                // _uiLock is set.
                if (slider) slider.value = (float)val;
                onChanged?.Invoke(val);
                _uiLock = false;
            });
        }
    }

    private void SetUIWithoutNotify(Slider slider, TMP_InputField input, double value)
    {
        // Sets _uiLock as well, so values pushed in here never re-run the bound callbacks; it
        // clears the lock on exit.
        _uiLock = true;
        if (slider) slider.SetValueWithoutNotify((float)value);
        if (input && !input.isFocused) input.SetTextWithoutNotify(value.ToString("F2"));
        _uiLock = false;
    }

    private string FormatSci(double x)
    {
        if (x == 0) return "0";
        double ax = Math.Abs(x);
        // Values of magnitude 1e6 or more, or 1e-3 or less, use an exponent with up to three
        // decimals (5.972e24 → "5.972E+24", 0.001 → "1E-3"); others print plainly (100000 →
        // "100000").
        if (ax >= 1e6 || ax <= 1e-3) return x.ToString("0.###E+0");
        return x.ToString("0.###");
    }

    // ---------------- Reset ----------------
    private void CaptureInitialSnapshot()
    {
        // Stores the raw dropdown index; it is clamped to 0..1 only when used in ResetSimulation.
        _initMode = modeDropdown ? modeDropdown.value : (int)SimMode.ObjectMode;

        _initM1 = _m1; _initM2 = _m2; _initD = _d; _initR1 = _r1; _initR2 = _r2;
        _initPlanetM = _planetM; _initPlanetR = _planetR; _initH = _h;

        if (body1) _body1InitPos = body1.position;
        if (body2) _body2InitPos = body2.position;
        if (planet) _planetInitPos = planet.position;
        if (man) _manInitPos = man.position;
    }

    public void ResetSimulation()
    {
        _uiLock = true;

        // Restores fields and positions first, so the non-overlap step below works from body1's
        // starting position and the starting _d.
        _m1 = _initM1; _m2 = _initM2; _d = _initD; _r1 = _initR1; _r2 = _initR2;
        _planetM = _initPlanetM; _planetR = _initPlanetR; _h = _initH;

        if (body1) body1.position = _body1InitPos;
        if (body2) body2.position = _body2InitPos;
        if (planet) planet.position = _planetInitPos;
        if (man) man.position = _manInitPos;

        SetUIWithoutNotify(m1Slider, m1Input, _m1);
        SetUIWithoutNotify(m2Slider, m2Input, _m2);
        SetUIWithoutNotify(dSlider, dInput, _d);

        SetUIWithoutNotify(r1Slider, r1Input, _r1);
        SetUIWithoutNotify(r2Slider, r2Input, _r2);

        SetUIWithoutNotify(planetMassSlider, planetMassInput, _planetM);
        SetUIWithoutNotify(planetRadiusSlider, planetRadiusInput, _planetR);
        SetUIWithoutNotify(heightSlider, heightInput, _h);

        if (modeDropdown)
        {
            modeDropdown.SetValueWithoutNotify(_initMode);
            modeDropdown.RefreshShownValue();
        }

        _uiLock = false;

        if (_mode == SimMode.ObjectMode)
        {
            ApplyBodyRadius(body1, (float)_r1, _body1SpriteRadiusScale1);
            ApplyBodyRadius(body2, (float)_r2, _body2SpriteRadiusScale1);

            EnforceNonOverlapAndSyncDistance(applyToTransforms: true);
            RecalcObjectMode();
            SetExplanationObject();
        }
        else
        {
            RecalcPlanetMode();
            SetExplanationPlanet();
        }

        // SetMode then switches to the starting mode, resetting panel visibility and recomputing
        // that mode.
        SetMode((SimMode)Mathf.Clamp(_initMode, 0, 1));
    }
}
