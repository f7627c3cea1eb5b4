/*
 * Runs an interactive Young's-modulus calculator: the user picks the quantity to solve for, sets
 * the others through slider and input pairs or the material list, and sees the solved value plus a
 * step-by-step TEX derivation. All quantities live in shared private fields. Slider and input
 * callbacks write a field and call UpdatePhysics, which solves the chosen target, pushes the
 * results back through SetVal and rebuilds the equation text. The isUpdatingUI flag stops those
 * programmatic writes from re-entering UpdatePhysics. Each frame, Update only redraws the rod, the
 * hanging weight and the stress colour from the fields.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TexDrawLib;

public class Youngs : MonoBehaviour
{
    [Header("--- Scene Objects ---")]
    public Transform rodAnchor;
    public Transform rodCylinder;
    public Renderer rodRenderer;
    /// <summary>
    /// When this drag weight is released within 1.5 units of snapPoint it counts as attached, and
    /// its weight m × G then drives F.
    /// </summary>
    public SimpleDragWeight weightObj;
    public Transform snapPoint;

    [Header("--- UI: Main ---")]
    public TMP_Dropdown calcTargetDropdown;
    public TMP_Dropdown materialDropdown;
    public Button btnReset;

    [Header("--- TEXDraw Equation Box ---")]
    public TEXDraw texDrawBox;

    /// <summary>
    /// Each group pairs a slider and an input field for one quantity. SetGroup dims the GameObject
    /// and makes it non-interactive when that quantity is solved or derived.
    /// </summary>
    [Header("--- UI: Input Groups ---")]
    public GameObject groupMass;   public Slider sl_Mass;    public TMP_InputField in_Mass;
    public GameObject groupForce;  public Slider sl_Force;   public TMP_InputField in_Force;
    public GameObject groupLen;    public Slider sl_LenOrig; public TMP_InputField in_LenOrig;
    public GameObject groupRad;    public Slider sl_Radius;  public TMP_InputField in_Radius;
    public GameObject groupArea;   public Slider sl_Area;    public TMP_InputField in_Area;
    public GameObject groupYoung;  public Slider sl_Young;   public TMP_InputField in_Young;
    public GameObject groupDelta;  public Slider sl_DeltaL;  public TMP_InputField in_DeltaL;

    [Header("--- Data ---")]
    public MaterialData[] materials;

    /// <summary>
    /// SI state shared by the solve, display and visual methods: mass in kg, force in N, lengths
    /// and radius in m, area in m², modulus and stress in Pa.
    /// </summary>
    private float m;
    private float F;
    private float L0;
    private float r;
    private float A;
    private float Y;
    private float dL;
    private float stress;

    private const float G = 9.81f;
    private bool isWeightAttached = false;
    private bool isUpdatingUI = false;

    private void Start()
    {
        SetupSlider(sl_Mass,  1f,   20000f);
        SetupSlider(sl_Force, 10f,  20000f);
        SetupSlider(sl_LenOrig,1f, 10f);
        SetupSlider(sl_Radius,0.01f, 0.6f);
        SetupSlider(sl_Area,  0.0003f,0.3f);
        SetupSlider(sl_Young, 1e5f, 2e11f);
        SetupSlider(sl_DeltaL,1e-4f, 1f);

        // Options are added in array order, so the dropdown index doubles as the index into
        // materials.
        materialDropdown.ClearOptions();
        List<string> matNames = new();
        foreach (var mat in materials)
            matNames.Add(mat.name);
        materialDropdown.AddOptions(matNames);

        // UpdateUIState runs first, so the group locks match the new target before the solve. It
        // clears isUpdatingUI on exit, so UpdatePhysics is not skipped.
        calcTargetDropdown.onValueChanged.AddListener(v => { UpdateUIState(); UpdatePhysics(); });
        materialDropdown .onValueChanged.AddListener(OnMaterialChanged);
        btnReset.onClick.AddListener(OnReset);
        if (weightObj) weightObj.onDragEnd += OnWeightCheck;

        Bind(sl_Mass,  in_Mass,  v => m  = v);
        Bind(sl_Force, in_Force, v => F  = v);
        Bind(sl_LenOrig,in_LenOrig,v => L0 = v);
        Bind(sl_Radius,in_Radius, v => r  = v);
        // Setting the area also derives the radius, e.g. A = 0.0314 gives r ≈ 0.1. UpdatePhysics
        // rebuilds A from r in every mode except the radius solve, so without this step a typed
        // area would be discarded.
        Bind(sl_Area,  in_Area,   v =>
        {
            A = v;
            r = Mathf.Sqrt(A / Mathf.PI);
        });
        Bind(sl_Young, in_Young, v => Y  = v);
        Bind(sl_DeltaL,in_DeltaL,v => dL = v);

        OnReset();
    }

    private void Update() => UpdateVisuals();

    /// <summary>
    /// Each division is guarded by a &gt; 0 test on its denominator. If the test fails, the target
    /// keeps its previous value, except in the mass case, where m is still set from the current F.
    /// </summary>
    private void UpdatePhysics()
    {
        if (isUpdatingUI) return;
        // An attached weight makes the force follow the mass, except when mass is the unknown and
        // F must be solved.
        if (isWeightAttached && calcTargetDropdown.value != FIND_MASS)
            F = m * G;

        // In the radius solve A is the output, so it must not be overwritten from the old r.
        if (calcTargetDropdown.value != FIND_RADIUS)
            A = Mathf.PI * r * r;

        int target = calcTargetDropdown.value;

        switch (target)
        {
            case FIND_STRESS:
                if (A > 0)  stress = F / A;
                if (Y * A > 0) dL = (F * L0) / (A * Y);
                break;
            case FIND_YOUNG:
                if (A * dL > 0) Y = (F * L0) / (A * dL);
                break;
            case FIND_MASS:
                if (L0 > 0) F = (Y * A * dL) / L0;
                m = F / G;
                break;
            case FIND_RADIUS:
                if (Y * dL > 0)
                {
                    A = (F * L0) / (Y * dL);
                    r = Mathf.Sqrt(A / Mathf.PI);
                }
                break;
            case FIND_LENGTH:
                if (F > 0) L0 = (Y * A * dL) / F;
                break;
            case FIND_DELTA:
                // Example after reset, with a material of Y = 2e11 Pa: F = 981 N, L0 = 2 m and A =
                // 0.031416 m², so ΔL = 1962 / 6.2832e9 ≈ 3.12e-7 m.
                if (Y * A > 0) dL = (F * L0) / (Y * A);
                break;
        }
        UpdateResultsToUI(target);
        GenerateFeedback(target);
    }

    /// <summary>
    /// Reused buffer: GenerateFeedback clears it, one Build…Tex method appends the lines, and the
    /// text is copied out in a single assignment.
    /// </summary>
    readonly StringBuilder _sb = new StringBuilder(1024);

private void GenerateFeedback(int target)
    {
        if (!texDrawBox) return;

        // Stress is recomputed here for every target, not only in the stress solve, so the rod
        // colour in UpdateVisuals follows the current load.
        stress = A > 0 ? F / A : 0f;

        _sb.Clear();

        switch (target)
        {
            case FIND_STRESS: BuildStressTex(); break;
            case FIND_YOUNG: BuildYoungTex(); break;
            case FIND_MASS: BuildMassTex(); break;
            case FIND_RADIUS: BuildRadiusTex(); break;
            case FIND_LENGTH: BuildLengthTex(); break;
            case FIND_DELTA: BuildDeltaTex(); break;
        }

        texDrawBox.text = _sb.ToString();
    }

    /// <summary>
    /// This is the first step of every derivation except radius, where A is the result. π is
    /// printed as 3.1416, while A was computed with Mathf.PI.
    /// </summary>
    void AreaStepTex()
    {
        _sb.AppendLine(@"\color{#888888}{\text{1. Cross-Sectional Area (A)}} \\");
        _sb.AppendLine(@"A = \pi \times r^2 = 3.1416 \times (" + TexNum(r) + @")^2 \\");
        _sb.AppendLine(@"A = " + TexNum(A) + @" \text{ m}^2 \\[15pt]");
    }

    void BuildStressTex()
    {
        AreaStepTex();
        _sb.AppendLine(@"\color{#888888}{\text{2. Stress Formula (}\sigma\text{)}} \\");
        _sb.AppendLine(@"\sigma = \frac{F}{A} \\[15pt]");
        _sb.AppendLine(@"\color{#888888}{\text{3. Put Values}} \\");
        _sb.AppendLine(@"\sigma = \frac{" + TexNum(F) + @"}{" + TexNum(A) + @"} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"\sigma = " + TexNum(stress) + @" \text{ Pa}");
    }

    void BuildYoungTex()
    {
        AreaStepTex();
        _sb.AppendLine(@"\color{#888888}{\text{2. Young's Modulus (Y)}} \\");
        _sb.AppendLine(@"Y = \frac{F \times L_0}{A \times \Delta L} \\[15pt]");
        _sb.AppendLine(@"\color{#888888}{\text{3. Put Values}} \\");
        _sb.AppendLine(@"Y = \frac{" + TexNum(F) + @" \times " + TexNum(L0) + @"}{" + TexNum(A) + @" \times " + TexNum(dL) + @"} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"Y = " + TexNum(Y) + @" \text{ Pa}");
    }

    void BuildMassTex()
    {
        AreaStepTex();
        _sb.AppendLine(@"\color{#888888}{\text{2. Find Required Force (F)}} \\");
        _sb.AppendLine(@"F = \frac{Y \times A \times \Delta L}{L_0} \\[10pt]");
        _sb.AppendLine(@"F = \frac{" + TexNum(Y) + @" \times " + TexNum(A) + @" \times " + TexNum(dL) + @"}{" + TexNum(L0) + @"} \\");
        _sb.AppendLine(@"F = " + TexNum(F) + @" \text{ N} \\[15pt]");
        _sb.AppendLine(@"\color{#888888}{\text{3. Calculate Mass (m)}} \\");
        _sb.AppendLine(@"m = \frac{F}{g} \\[10pt]");
        _sb.AppendLine($@"m = \frac{{{TexNum(F)}}}{{{G}}} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"m = " + TexNum(m) + @" \text{ kg}");
    }

    void BuildRadiusTex()
    {
        _sb.AppendLine(@"\color{#888888}{\text{1. Required Area (A)}} \\");
        _sb.AppendLine(@"A = \frac{F \times L_0}{Y \times \Delta L} \\[10pt]");
        _sb.AppendLine(@"A = \frac{" + TexNum(F) + @" \times " + TexNum(L0) + @"}{" + TexNum(Y) + @" \times " + TexNum(dL) + @"} \\");
        _sb.AppendLine(@"A = " + TexNum(A) + @" \text{ m}^2 \\[15pt]");
        _sb.AppendLine(@"\color{#888888}{\text{2. Radius from Area (r)}} \\");
        _sb.AppendLine(@"r = \sqrt{\frac{A}{\pi}} \\[10pt]");
        _sb.AppendLine(@"r = \sqrt{\frac{" + TexNum(A) + @"}{3.1416}} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"r = " + TexNum(r) + @" \text{ m}");
    }

    void BuildLengthTex()
    {
        AreaStepTex();
        _sb.AppendLine(@"\color{#888888}{\text{2. Original Length (}L_0\text{)}} \\");
        _sb.AppendLine(@"L_0 = \frac{Y \times A \times \Delta L}{F} \\[15pt]");
        _sb.AppendLine(@"\color{#888888}{\text{3. Put Values}} \\");
        _sb.AppendLine(@"L_0 = \frac{" + TexNum(Y) + @" \times " + TexNum(A) + @" \times " + TexNum(dL) + @"}{" + TexNum(F) + @"} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"L_0 = " + TexNum(L0) + @" \text{ m}");
    }

    void BuildDeltaTex()
    {
        AreaStepTex();
        _sb.AppendLine(@"\color{#888888}{\text{2. Extension Formula (}\Delta L\text{)}} \\");
        _sb.AppendLine(@"\Delta L = \frac{F \times L_0}{Y \times A} \\[15pt]");
        _sb.AppendLine(@"\color{#888888}{\text{3. Put Values}} \\");
        _sb.AppendLine(@"\Delta L = \frac{" + TexNum(F) + @" \times " + TexNum(L0) + @"}{" + TexNum(Y) + @" \times " + TexNum(A) + @"} \\[15pt]");
        _sb.AppendLine(@"\color{#2ecc71}{\mathbf{Result}} \\");
        _sb.AppendLine(@"\Delta L = " + TexNum(dL) + @" \text{ m} = " + TexNum(dL * 1000f) + @" \text{ mm}");
    }

    /// <summary>
    /// NaN, infinity and zero all print as 0. Magnitudes of at least 1e5 or at most 1e-3 switch to
    /// scientific form: 250000 formats as 2.5E5 and becomes 2.5 \times 10^{5}. Other values keep up
    /// to four decimals, e.g. 1.23456 prints as 1.2346.
    /// </summary>
    static string TexNum(float v)
    {
        if (float.IsNaN(v) || float.IsInfinity(v) || v == 0f) return "0";

        float abs = Mathf.Abs(v);
        if (abs >= 1e5f || abs <= 1e-3f)
        {
            string[] p   = v.ToString("0.##E0").Split('E');
            int      exp = int.Parse(p[1]);
            return $@"{p[0]} \times 10^{{{exp}}}";
        }
        return v.ToString("0.####");
    }

    void UpdateVisuals()
    {
        // Length and diameter are clamped only for display, so extreme values still give a visible
        // rod. The fields themselves are untouched.
        float totalLength = Mathf.Clamp(L0 + dL, 0.1f, 20f);
        float visualWidth = Mathf.Clamp(r * 2f, 0.1f, 5f);

        if (rodCylinder)
        {
            // Unity's built-in cylinder mesh is two units tall, so a Y scale of half the length
            // gives the full length. Shifting it down by half keeps the top end at the parent's
            // origin.
            rodCylinder.localScale    = new Vector3(visualWidth, totalLength / 2f, visualWidth);
            rodCylinder.localPosition = new Vector3(0, -(totalLength / 2f), 0);
        }

        if (isWeightAttached && weightObj && weightObj.gameObject.activeSelf && snapPoint)
        {
            float h = 0.5f;
            weightObj.transform.position = snapPoint.position - new Vector3(0, h, 0);
            weightObj.transform.rotation = Quaternion.identity;

            // 🧠 ส่งค่ามวลไปโชว์บนวัตถุโดยตรง
            weightObj.SetMassDisplay(m);
        }

        if (rodRenderer)
        {
            // A stress of 2e8 Pa or more gives full red; e.g. 1e8 Pa blends halfway from the
            // material colour.
            float t = Mathf.Clamp01(stress / 200000000f);
            int   matIdx = Mathf.Clamp(materialDropdown.value, 0, materials.Length - 1);
            rodRenderer.material.color = Color.Lerp(materials[matIdx].matColor, Color.red, t);
        }
    }

    /// <summary>
    /// Within 1.5 units of the snap point the weight attaches; otherwise it is sent back. The UI
    /// locks and the solve are then refreshed, because attachment decides whether F is derived from
    /// m.
    /// </summary>
    private void OnWeightCheck()
    {
        if (!snapPoint) return;
        float dist = Vector3.Distance(weightObj.transform.position, snapPoint.position);
        isWeightAttached = dist < 1.5f;

        if (!isWeightAttached) weightObj.ResetPosition();

        UpdateUIState();
        UpdatePhysics();
    }

    private void UpdateUIState()
    {
        isUpdatingUI = true;
        // All groups are first unlocked, then the target's group and any derived group are locked,
        // so the lock from a previous target never lingers.
        int target = calcTargetDropdown.value;

        SetGroup(groupMass, true);
        SetGroup(groupForce, true);
        SetGroup(groupLen, true);
        SetGroup(groupRad, true);
        SetGroup(groupArea, true);
        SetGroup(groupYoung, true);
        SetGroup(groupDelta, true);

        materialDropdown.interactable = true;

        // ล็อค UI ตาม Target (เลือกคำนวณอะไร ช่องนั้นจะล็อค เพราะเป็นค่าที่เราต้องการหา)
        if (target == FIND_YOUNG) { SetGroup(groupYoung, false); materialDropdown.interactable = false; }
        if (target == FIND_MASS) SetGroup(groupMass, false);
        if (target == FIND_RADIUS) { SetGroup(groupRad, false); SetGroup(groupArea, false); }
        if (target == FIND_LENGTH) SetGroup(groupLen, false);
        if (target == FIND_DELTA) SetGroup(groupDelta, false);

        // 🧠 ถ้าแขวนน้ำหนัก Force จะถูกล็อค เพราะแรงคือน้ำหนัก (m x 9.81) เสมอ
        if (isWeightAttached)
        {
            SetGroup(groupForce, false); 
        }
        else
        {
            // 🧠 ถ้าไม่แขวน และยังไม่ใช่ Target หา Mass ช่อง Mass จะถูกล็อค
            if (target != FIND_MASS) SetGroup(groupMass, false); 
        }

        isUpdatingUI = false;
    }

    private void UpdateResultsToUI(int target)
    {
        // The flag keeps the SetVal writes below from triggering the Bind listeners and
        // re-entering UpdatePhysics.
        isUpdatingUI = true;

        if (isWeightAttached) SetVal(sl_Force, in_Force, F);
        // A is rebuilt from r outside the radius solve, and stress mode also refreshes dL.
        if (target != FIND_RADIUS) SetVal(sl_Area, in_Area, A);
        if (target == FIND_STRESS) SetVal(sl_DeltaL, in_DeltaL, dL);
        
        if (target == FIND_YOUNG) SetVal(sl_Young, in_Young, Y);
        
        if (target == FIND_MASS) 
        {
            SetVal(sl_Mass, in_Mass, m);
            SetVal(sl_Force, in_Force, F);
        }

        if (target == FIND_RADIUS) 
        {
            SetVal(sl_Radius, in_Radius, r);
            SetVal(sl_Area, in_Area, A);
        }

        if (target == FIND_LENGTH) SetVal(sl_LenOrig, in_LenOrig, L0);
        if (target == FIND_DELTA) SetVal(sl_DeltaL, in_DeltaL, dL);

        isUpdatingUI = false;
    }

    private void SetGroup(GameObject g, bool state)
    {
        if (!g) return;
        CanvasGroup cg = g.GetComponent<CanvasGroup>();
        if (!cg) cg = g.AddComponent<CanvasGroup>();
        
        cg.alpha = state ? 1f : 0.4f; // ทำให้ UI เป็นสีทึบ เบลอนิดๆ
        cg.interactable = state;      // ล็อค Slider กับ InputField
    }

    /// <summary>
    /// Restores L0 = 2 m, r = 0.1 m, m = 100 kg and F = 981 N. Setting the dropdowns fires their
    /// listeners only when the value changes, so OnMaterialChanged(0) is also called directly to
    /// load Y. SyncAllInputs then writes every field to its controls before the final solve.
    /// </summary>
    private void OnReset()
    {
        L0 = 2.0f; r = 0.1f; m = 100; F = m * G;
        isWeightAttached = false;
        if (weightObj) weightObj.ResetPosition();

        calcTargetDropdown.value = FIND_DELTA; // 🧠 ค่าเริ่มต้น ให้เป็น "หาระยะยืด (ของจริง)"
        materialDropdown.value   = 0;

        OnMaterialChanged(0);
        UpdateUIState();
        SyncAllInputs();
        UpdatePhysics();
    }

    private void OnMaterialChanged(int index)
    {
        // An index past the end of materials is ignored, and Y stays unchanged.
        if (index < materials.Length) 
        {
            Y = materials[index].E_value_Pa;
            isUpdatingUI = true;
            SetVal(sl_Young, in_Young, Y);
            isUpdatingUI = false;
            UpdatePhysics(); 
        }
    }

    private void SyncAllInputs()
    {
        isUpdatingUI = true;
        SetVal(sl_Mass, in_Mass, m); SetVal(sl_Force, in_Force, F);
        SetVal(sl_LenOrig, in_LenOrig, L0); SetVal(sl_Radius, in_Radius, r);
        SetVal(sl_Area, in_Area, A); SetVal(sl_Young, in_Young, Y);
        SetVal(sl_DeltaL, in_DeltaL, dL);
        isUpdatingUI = false;
    }

    /// <summary>
    /// Example: a value of 30000 on the mass slider, whose maximum is 20000, raises that maximum to
    /// 45000 before the value is set. The text always shows the value in G4 format.
    /// </summary>
    private void SetVal(Slider s, TMP_InputField i, float v)
    {
        if (v > s.maxValue) s.maxValue = v * 1.5f; // 🧠 ทีเด็ด! Slider ยืดหยุ่นได้ ถ้าค่าจริงเกิน
        s.value = v; 
        i.text = v.ToString("G4");
    }

    /// <summary>
    /// A slider change runs act, mirrors the value into the text and re-solves. A finished text
    /// edit that parses runs act, moves the slider and re-solves. Both paths do nothing while
    /// isUpdatingUI is set, and text that does not parse is ignored.
    /// </summary>
    private void Bind(Slider s, TMP_InputField i, System.Action<float> act)
    {
        s.onValueChanged.AddListener(v => 
        { 
            if (!isUpdatingUI){ act(v); i.text = v.ToString("G4"); UpdatePhysics(); }
        });
        
        i.onEndEdit.AddListener(str => 
        { 
            if (!isUpdatingUI && float.TryParse(str, out float v)) 
            { 
                act(v); 
                // A value above the slider's range widens it, as SetVal does, so the slider keeps it.
                if (v > s.maxValue) s.maxValue = v * 1.5f;
                s.value = v; 
                UpdatePhysics(); 
            } 
        });
    }

    private void SetupSlider(Slider s, float min, float max)
    {
        s.minValue = min;
        s.maxValue = max;
    }

    /// <summary>
    /// name fills the material dropdown, E_value_Pa becomes Y when the material is selected, and
    /// matColor is the rod's unstressed colour.
    /// </summary>
    [System.Serializable]
    public struct MaterialData { public string name; public float E_value_Pa; public Color matColor; }

    // Target Enum
    private const int FIND_STRESS = 0;
    /// <summary>
    /// These values are compared directly with calcTargetDropdown.value, so they must match the
    /// order of that dropdown's options.
    /// </summary>
    private const int FIND_YOUNG  = 1;
    private const int FIND_MASS   = 2;
    private const int FIND_RADIUS = 3;
    private const int FIND_LENGTH = 4;
    private const int FIND_DELTA  = 5;
}
