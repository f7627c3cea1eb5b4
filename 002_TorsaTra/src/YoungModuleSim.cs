/*
 * Simulates a rod stretched by a hanging load and solves the relation F·L0 = Y·A·ΔL for whichever
 * quantity calcTargetDropdown selects, showing the working as TEXDraw equations. Each slider or
 * input edit goes through a Bind listener that sets one field and calls UpdatePhysics.
 * UpdatePhysics solves, writes the results back to the controls while isUpdatingUI is raised, and
 * then rebuilds the equation text. Every frame, UpdateVisuals rescales the rod from the same
 * fields and tints it by stress. Dragging the weight onto the snap point makes force follow mass
 * times G.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class YoungModuleSim : MonoBehaviour
{
    /// <summary>
    /// E_value_Pa is copied into Y when the material is picked, and matColor is the unstressed tint
    /// of the rod.
    /// </summary>
    [System.Serializable]
    public struct MaterialData { public string name; public float E_value_Pa; public Color matColor; }

    [Header("--- Scene Objects ---")]
    public Transform rodAnchor;
    public Transform rodCylinder;
    public Renderer rodRenderer;
    public SimpleDragWeight weightObj;
    public Transform snapPoint;

    [Header("--- UI: Main ---")]
    public TMP_Dropdown calcTargetDropdown;
    public TMP_Dropdown materialDropdown;
    public Button btnReset;

    [Header("--- TEXDraw Equation Box ---")]
    public TexDrawLib.TEXDraw texDrawBox;

    [Header("--- UI: Input Groups ---")]
    public GameObject groupMass;   public Slider sl_Mass;     public TMP_InputField in_Mass;
    public GameObject groupForce;  public Slider sl_Force;    public TMP_InputField in_Force;
    public GameObject groupLen;    public Slider sl_LenOrig;  public TMP_InputField in_LenOrig;
    public GameObject groupRad;    public Slider sl_Radius;   public TMP_InputField in_Radius;
    public GameObject groupArea;   public Slider sl_Area;     public TMP_InputField in_Area;
    public GameObject groupYoung;  public Slider sl_Young;    public TMP_InputField in_Young;
    public GameObject groupDelta;  public Slider sl_DeltaL;   public TMP_InputField in_DeltaL;

    [Header("--- Data ---")]
    public MaterialData[] materials;

    /// <summary>
    /// These fields are shared by the solver, the equation text and the visuals; r and A are kept
    /// linked through A = πr².
    /// </summary>
    private float m, F, L0, r, A, Y, dL;
    private float stress;
    private const float G = 9.81f;
    /// <summary>
    /// While true, F is rebuilt from m·G before every solve except the mass solve, and the force
    /// controls are locked.
    /// </summary>
    private bool isWeightAttached = false;
    /// <summary>
    /// Assigning slider values from code fires onValueChanged, so this guard stops the Bind
    /// listeners from overwriting fields and re-entering UpdatePhysics during write-back.
    /// </summary>
    private bool isUpdatingUI = false;

    /// <summary>
    /// calcTargetDropdown.value is compared against these, so the order of the dropdown options
    /// decides which quantity is solved.
    /// </summary>
    private const int FIND_STRESS = 0, FIND_YOUNG = 1, FIND_MASS   = 2;
    private const int FIND_RADIUS = 3, FIND_LENGTH = 4, FIND_DELTA  = 5;

    void Start()
    {
        // These are the starting ranges; SetVal and typed input can raise a maximum, but no
        // minimum is ever lowered.
        SetupSlider(sl_Mass,   1f,      20000f);
        SetupSlider(sl_Force,  10f,     20000f);
        SetupSlider(sl_LenOrig, 1f,     10f);
        SetupSlider(sl_Radius, 0.01f,   0.6f);
        SetupSlider(sl_Area,   0.0003f, 0.3f);
        SetupSlider(sl_Young,  100000f, 200000000000f);
        SetupSlider(sl_DeltaL, 0.0001f, 1f);

        // Options are added in array order, so a dropdown index can be used directly as an index
        // into materials.
        materialDropdown.ClearOptions();
        var matOptions = new List<string>();
        foreach (var mat in materials) matOptions.Add(mat.name);
        materialDropdown.AddOptions(matOptions);

        // The locks are refreshed before solving so that the newly chosen output is greyed out.
        calcTargetDropdown.onValueChanged.AddListener((int v) => { UpdateUIState(); UpdatePhysics(); });
        materialDropdown.onValueChanged.AddListener(OnMaterialChanged);
        btnReset.onClick.AddListener(OnReset);

        if (weightObj) weightObj.onDragEnd += OnWeightCheck;

        Bind(sl_Mass,   in_Mass,   v => m  = v);
        Bind(sl_Force,  in_Force,  v => F  = v);
        Bind(sl_LenOrig,in_LenOrig,v => L0 = v);
        Bind(sl_Radius, in_Radius, v => r  = v);
        // Radius is derived from the typed area because UpdatePhysics rebuilds A from r; for
        // example A = 0.0314 gives r ≈ 0.1, which recomputes to the same area.
        Bind(sl_Area,   in_Area,   v => { A = v; r = Mathf.Sqrt(A / Mathf.PI); });
        Bind(sl_Young,  in_Young,  v => Y  = v);
        Bind(sl_DeltaL, in_DeltaL, v => dL = v);

        // Sets the defaults and runs the first solve, which leaves every field and control
        // consistent.
        OnReset();
    }

    void Update() { UpdateVisuals(); }

    void UpdatePhysics()
    {
        if (isUpdatingUI) return;

        if (isWeightAttached && calcTargetDropdown.value != FIND_MASS)
            F = m * G;

        // In the radius solve A is the output, so it must not be overwritten from the old r.
        if (calcTargetDropdown.value != FIND_RADIUS)
            A = Mathf.PI * r * r;

        int target = calcTargetDropdown.value;
        switch (target)
        {
            // Stress mode also fills in dL; for example F = 981, r = 0.1 (A ≈ 0.031416) and Y =
            // 2e11 give σ ≈ 31226 Pa and dL ≈ 3.12e-7 m with L0 = 2.
            case FIND_STRESS:  if(A>0) stress = F/A; if(Y*A>0) dL=(F*L0)/(A*Y); break;
            case FIND_YOUNG:   if(A*dL>0) Y=(F*L0)/(A*dL); break;
            // Mass is always taken from F, so when L0 is zero it uses the F left over from
            // earlier.
            case FIND_MASS:    if(L0>0) F=(Y*A*dL)/L0; m=F/G; break;
            // The area is solved first and the radius is taken from it; both are skipped if Y·dL
            // is not positive.
            case FIND_RADIUS:  if(Y*dL>0){A=(F*L0)/(Y*dL);r=Mathf.Sqrt(A/Mathf.PI);} break;
            case FIND_LENGTH:  if(F>0) L0=(Y*A*dL)/F; break;
            case FIND_DELTA:   if(Y*A>0) dL=(F*L0)/(Y*A); break;
        }

        UpdateResultsToUI(target);
        GenerateFeedback(target);
    }

    // =========================================================
    //  MAIN ROUTER
    // =========================================================
    private readonly System.Text.StringBuilder _sb = new System.Text.StringBuilder(1024);

    /// <summary>
    /// Rebuilds the whole equation text from the current fields on each call, reusing one builder.
    /// </summary>
    void GenerateFeedback(int target)
    {
        if (texDrawBox == null) return;
        
        // Stress is refreshed for every target so that the rod tint follows the current F/A; it is
        // zero when A is zero.
        stress = A > 0 ? F / A : 0; // Global update without logging
        _sb.Clear();

        switch (target)
        {
            case FIND_STRESS: BuildStressTex(); break;
            case FIND_YOUNG:  BuildYoungTex();  break;
            case FIND_MASS:   BuildMassTex();   break;
            case FIND_RADIUS: BuildRadiusTex(); break;
            case FIND_LENGTH: BuildLengthTex(); break;
            case FIND_DELTA:  BuildDeltaTex();  break;
        }
        
        texDrawBox.text = _sb.ToString();
    }

    void AreaStepTex()
    {
        _sb.AppendLine(@"\color{#ffffff}{\text{1. Cross-Sectional Area (A)}} \\");
        // The printed value of pi is rounded, while A itself was computed with Mathf.PI, so a hand
        // check can differ in the last digits.
        _sb.AppendLine(@"A = \pi \times r^2 = 3.1416 \times (" + TexNum(r) + ")^2 \\");
        _sb.AppendLine(@"A = " + TexNum(A) + @" \text{ m}^2 \\[15pt]");
    }

    void BuildStressTex()
    {
        AreaStepTex();
        _sb.AppendLine(@"\color{#ffffff}{\text{2. Stress Formula (}\sigma\text{)}} \\");
        _sb.AppendLine(@"\sigma = \frac{F}{A} \\[15pt]");
        _sb.AppendLine(@"\color{#ffffff}{\text{3. Put Values}} \\");
        _sb.AppendLine(@"\sigma = \frac{" + TexNum(F) + "}{" + TexNum(A) + @"} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"\sigma = " + TexNum(stress) + @" \text{ Pa}");
    }

    void BuildYoungTex()
    {
        AreaStepTex();
        _sb.AppendLine(@"\color{#ffffff}{\text{2. Young's Modulus (Y)}} \\");
        _sb.AppendLine(@"Y = \frac{F \times L_0}{A \times \Delta L} \\[15pt]");
        _sb.AppendLine(@"\color{#ffffff}{\text{3. Put Values}} \\");
        _sb.AppendLine(@"Y = \frac{" + TexNum(F) + @" \times " + TexNum(L0) + "}{" + TexNum(A) + @" \times " + TexNum(dL) + @"} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"Y = " + TexNum(Y) + @" \text{ Pa}");
    }

    void BuildMassTex()
    {
        AreaStepTex();
        _sb.AppendLine(@"\color{#ffffff}{\text{2. Find Required Force (F)}} \\");
        _sb.AppendLine(@"F = \frac{Y \times A \times \Delta L}{L_0} \\[10pt]");
        _sb.AppendLine(@"F = \frac{" + TexNum(Y) + @" \times " + TexNum(A) + @" \times " + TexNum(dL) + "}{" + TexNum(L0) + @"} \\");
        _sb.AppendLine(@"F = " + TexNum(F) + @" \text{ N} \\[15pt]");
        _sb.AppendLine(@"\color{#ffffff}{\text{3. Calculate Mass (m)}} \\");
        _sb.AppendLine(@"m = \frac{F}{g} \\[10pt]");
        // Each tripled brace yields one literal TeX brace around the interpolated value; G prints
        // in its default float format.
        _sb.AppendLine($@"m = \frac{{{TexNum(F)}}}{{{G}}} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"m = " + TexNum(m) + @" \text{ kg}");
    }

    /// <summary>
    /// The area step is skipped here because A is the unknown and is derived in step 1 instead.
    /// </summary>
    void BuildRadiusTex()
    {
        _sb.AppendLine(@"\color{#ffffff}{\text{1. Required Area (A)}} \\");
        _sb.AppendLine(@"A = \frac{F \times L_0}{Y \times \Delta L} \\[10pt]");
        _sb.AppendLine(@"A = \frac{" + TexNum(F) + @" \times " + TexNum(L0) + "}{" + TexNum(Y) + @" \times " + TexNum(dL) + @"} \\");
        _sb.AppendLine(@"A = " + TexNum(A) + @" \text{ m}^2 \\[15pt]");
        _sb.AppendLine(@"\color{#ffffff}{\text{2. Radius from Area (r)}} \\");
        _sb.AppendLine(@"r = \sqrt{\frac{A}{\pi}} \\[10pt]");
        _sb.AppendLine(@"r = \sqrt{\frac{" + TexNum(A) + @"}{3.1416}} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"r = " + TexNum(r) + @" \text{ m}");
    }

    void BuildLengthTex()
    {
        AreaStepTex();
        _sb.AppendLine(@"\color{#ffffff}{\text{2. Original Length (}L_0\text{)}} \\");
        _sb.AppendLine(@"L_0 = \frac{Y \times A \times \Delta L}{F} \\[15pt]");
        _sb.AppendLine(@"\color{#ffffff}{\text{3. Put Values}} \\");
        _sb.AppendLine(@"L_0 = \frac{" + TexNum(Y) + @" \times " + TexNum(A) + @" \times " + TexNum(dL) + "}{" + TexNum(F) + @"} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"L_0 = " + TexNum(L0) + @" \text{ m}");
    }

    void BuildDeltaTex()
    {
        AreaStepTex();
        _sb.AppendLine(@"\color{#ffffff}{\text{2. Extension Formula (}\Delta L\text{)}} \\");
        _sb.AppendLine(@"\Delta L = \frac{F \times L_0}{Y \times A} \\[15pt]");
        _sb.AppendLine(@"\color{#ffffff}{\text{3. Put Values}} \\");
        _sb.AppendLine(@"\Delta L = \frac{" + TexNum(F) + @" \times " + TexNum(L0) + "}{" + TexNum(Y) + @" \times " + TexNum(A) + @"} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        // The extension is also shown in millimetres, since it is often tiny in metres.
        _sb.AppendLine(@"\Delta L = " + TexNum(dL) + @" \text{ m} = " + TexNum(dL * 1000) + @" \text{ mm}");
    }

    /// <summary>
    /// Zero, NaN and infinity all print as "0". Magnitudes ≥ 1e5 or ≤ 1e-3 switch to scientific
    /// form, so 2e11 becomes "2E11", which is split and shown as 2 × 10^{11}. Other values keep up
    /// to four decimals.
    /// </summary>
    static string TexNum(float v)
    {
        if (float.IsNaN(v) || float.IsInfinity(v) || v == 0f) return "0";
        float abs = Mathf.Abs(v);
        if (abs >= 1e5f || abs <= 1e-3f)
        {
            string[] parts = v.ToString("0.##E0").Split('E');
            int exp = int.Parse(parts[1]);
            return $@"{parts[0]} \times 10^{{{exp}}}";
        }
        return v.ToString("0.####");
    }

    void UpdateVisuals()
    {
        // The cylinder is scaled to half the rod length and moved down by that half, so its top
        // stays at the parent origin; L0 = 2 gives a y-scale of 1 at y = -1.
        float rodLen = Mathf.Clamp(L0 + dL, 0.1f, 20f);
        // The thickness is the diameter, clamped so the rod stays visible at very small or large
        // radii.
        float thick  = Mathf.Clamp(r * 2, 0.1f, 5f);
        if (rodCylinder) {
            rodCylinder.localScale    = new Vector3(thick, rodLen / 2f, thick);
            rodCylinder.localPosition = new Vector3(0, -(rodLen / 2f), 0);
        }

        if (isWeightAttached && weightObj && weightObj.gameObject.activeSelf && snapPoint) {
            // While attached, the weight is pinned half a unit below the snap point every frame,
            // with no rotation.
            float h = 0.5f;
            weightObj.transform.position = snapPoint.position - new Vector3(0, h, 0);
            weightObj.transform.rotation = Quaternion.identity;
            weightObj.SetMassDisplay(m);
        }

        if (rodRenderer) {
            // Stress is normalised against 2e8 Pa, so 1e8 Pa gives a half-red blend and anything
            // above 2e8 is fully red.
            float stressRatio = Mathf.Clamp01(stress / 200000000f);
            int matIdx = Mathf.Clamp(materialDropdown.value, 0, materials.Length - 1);
            rodRenderer.material.color = Color.Lerp(materials[matIdx].matColor, Color.red, stressRatio);
        }
    }

    /// <summary>
    /// Runs when a drag ends: the weight attaches if dropped within 1.5 units of the snap point;
    /// otherwise it is sent back.
    /// </summary>
    void OnWeightCheck()
    {
        if (!snapPoint) return;
        float dist = Vector3.Distance(weightObj.transform.position, snapPoint.position);
        isWeightAttached = (dist < 1.5f);
        if (!isWeightAttached) weightObj.ResetPosition();
        UpdateUIState();
        UpdatePhysics();
    }

    /// <summary>
    /// Every group is re-enabled first, then the solved-for group is dimmed, so locks from the
    /// previous target never linger.
    /// </summary>
    void UpdateUIState()
    {
        isUpdatingUI = true;
        int target = calcTargetDropdown.value;

        SetGroup(groupMass, true); SetGroup(groupForce, true);
        SetGroup(groupLen, true);  SetGroup(groupRad, true);
        SetGroup(groupArea, true); SetGroup(groupYoung, true); SetGroup(groupDelta, true);
        materialDropdown.interactable = true;

        // Picking a material overwrites Y, so the material choice is locked while Y is the output.
        if (target == FIND_YOUNG)  { SetGroup(groupYoung, false); materialDropdown.interactable = false; }
        if (target == FIND_MASS)   { SetGroup(groupMass,  false); }
        if (target == FIND_RADIUS) { SetGroup(groupRad, false); SetGroup(groupArea, false); }
        if (target == FIND_LENGTH) { SetGroup(groupLen, false); }
        if (target == FIND_DELTA)  { SetGroup(groupDelta, false); }

        // With the weight attached, force is derived from mass. Without it, mass feeds nothing
        // unless it is the unknown.
        if (isWeightAttached)      { SetGroup(groupForce, false); }
        else if (target != FIND_MASS) { SetGroup(groupMass, false); }

        isUpdatingUI = false;
    }

    /// <summary>
    /// Pushes only the values the solve produced back to the controls, leaving the user's inputs
    /// untouched.
    /// </summary>
    void UpdateResultsToUI(int target)
    {
        isUpdatingUI = true;
        if (isWeightAttached) SetVal(sl_Force, in_Force, F);
        // A is rebuilt from r outside the radius solve, and stress mode also refreshes dL.
        if (target != FIND_RADIUS) SetVal(sl_Area, in_Area, A);
        if (target == FIND_STRESS) SetVal(sl_DeltaL, in_DeltaL, dL);
        switch (target)
        {
            case FIND_YOUNG:   SetVal(sl_Young,   in_Young,   Y); break;
            case FIND_MASS:    SetVal(sl_Mass,    in_Mass,    m); SetVal(sl_Force, in_Force, F); break;
            case FIND_RADIUS:  SetVal(sl_Radius,  in_Radius,  r); SetVal(sl_Area, in_Area, A);   break;
            case FIND_LENGTH:  SetVal(sl_LenOrig, in_LenOrig, L0); break;
            case FIND_DELTA:   SetVal(sl_DeltaL,  in_DeltaL,  dL); break;
        }
        isUpdatingUI = false;
    }

    /// <summary>
    /// Adds a CanvasGroup when needed; disabled groups are shown at 0.4 alpha and stop accepting
    /// input.
    /// </summary>
    void SetGroup(GameObject g, bool state)
    {
        if (!g) return;
        var cg = g.GetComponent<CanvasGroup>();
        if (!cg) cg = g.AddComponent<CanvasGroup>();
        cg.alpha = state ? 1f : 0.4f;
        cg.interactable = state;
    }

    void OnReset()
    {
        // Defaults give F = 100 × 9.81 = 981 N on a 2 m rod of radius 0.1 m.
        L0 = 2f; r = 0.1f; m = 100f;
        F = m * G; isWeightAttached = false;
        if (weightObj) weightObj.ResetPosition();
        calcTargetDropdown.value = FIND_DELTA;
        materialDropdown.value = 0;
        // Called directly because setting the dropdown to an index it already shows raises no
        // change event, and Y must still be loaded.
        OnMaterialChanged(0);
        UpdateUIState();
        // Pushes every default into the controls before solving, so the input fields match the
        // fields.
        SyncAllInputs();
        UpdatePhysics();
    }

    void OnMaterialChanged(int index)
    {
        // An index past the end of materials is ignored, leaving Y unchanged.
        if (index < materials.Length) { Y = materials[index].E_value_Pa; isUpdatingUI = true; SetVal(sl_Young, in_Young, Y); isUpdatingUI = false; UpdatePhysics(); }
    }

    /// <summary>
    /// Writes every field to its control while guarded, so no listener fires back into the solver.
    /// </summary>
    void SyncAllInputs()
    {
        isUpdatingUI = true;
        SetVal(sl_Mass,   in_Mass,   m);
        SetVal(sl_Force,  in_Force,  F);
        SetVal(sl_LenOrig,in_LenOrig,L0);
        SetVal(sl_Radius, in_Radius, r);
        SetVal(sl_Area,   in_Area,   A);
        SetVal(sl_Young,  in_Young,  Y);
        SetVal(sl_DeltaL, in_DeltaL, dL);
        isUpdatingUI = false;
    }

    void SetVal(Slider s, TMP_InputField i, float v)
    {
        // A value above the range widens the maximum to 1.5 times the value; for example mass
        // 30000 on a 20000 slider gives a 45000 maximum.
        if (v > s.maxValue) s.maxValue = v * 1.5f;
        s.value = v; i.text = v.ToString("G4");
    }

    /// <summary>
    /// Wires both input paths: the slider path mirrors its value into the text, and the text path
    /// mirrors its value into the slider, each then re-solving.
    /// </summary>
    void Bind(Slider s, TMP_InputField i, System.Action<float> setter)
    {
        s.onValueChanged.AddListener((float v) => {
            if (!isUpdatingUI) { setter(v); i.text = v.ToString("G4"); UpdatePhysics(); }
        });
        i.onEndEdit.AddListener((string str) => {
            // Unparseable text is ignored, so the previous value stays in force.
            // A value above the slider's range widens it, as SetVal does, so the slider keeps it.
            if (!isUpdatingUI && float.TryParse(str, out float val)) { setter(val); if (val > s.maxValue) s.maxValue = val * 1.5f; s.value=val; UpdatePhysics(); }
        });
    }

    void SetupSlider(Slider s, float min, float max) { s.minValue = min; s.maxValue = max; }
}
