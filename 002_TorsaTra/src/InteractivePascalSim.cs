/*
 * Runs a two-piston hydraulic press demo: each frame it reads the piston radii and either dropped
 * masses or a typed force from the UI, then works out forces and pressures. It then repositions
 * the water columns, pistons, masses and force arrows to match. Start sets the slider ranges,
 * links each slider to its text field both ways, and hooks up the reset button and the drag-end
 * callbacks. The dropdown index picks the mode: index 0 moves the column heights a little each
 * frame from the pressure difference, and index 1 sets them directly from the force. The heights
 * and on-piston flags live in fields, so they persist across frames until ResetSim clears them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InteractivePascalSim : MonoBehaviour
{
    [Header("--- Visual Objects ---")]
    public Transform leftWater;
    public Transform rightWater;
    public Transform leftPiston;
    public Transform rightPiston;
    public Transform connectorPipe;
    public Transform leftContainer;
    public Transform rightContainer;
    [Header("--- Draggable Masses ---")]
    public DraggableMass mass1Obj;
    public DraggableMass mass2Obj;
    public Transform massSpawnPoint1;
    public Transform massSpawnPoint2;
    [Header("--- Force Arrows ---")]
    public LineRenderer arrowF1;
    public LineRenderer arrowF2;
    [Header("--- UI: Sliders ---")]
    public TMP_Dropdown modeDropdown; // ใช้ TMP_Dropdown

    public Slider sliderR1;
    public Slider sliderR2;
    public Slider sliderMass1Value;
    public Slider sliderMass2Value;
    public Slider sliderForceInput;

    [Header("--- UI: Inputs (Text Fields) ---")]
    public TMP_InputField inputR1;
    public TMP_InputField inputR2;
    public TMP_InputField inputMass1;
    public TMP_InputField inputMass2;
    public TMP_InputField inputForce;

    public Button btnReset;

    [Header("--- UI: Display ---")]
    public TextMeshProUGUI txtInfoLeft;
    public TextMeshProUGUI txtInfoRight;
    public TextMeshProUGUI txtEquation;

    // Variables
    private float _towerDist = 4.0f;
    private float _baseH = 3.0f;
    /// <summary>
    /// These persist between frames; in weight mode they build up frame by frame and are clamped to
    /// 0.5–5.5.
    /// </summary>
    private float _currentLeftH, _currentRightH;
    /// <summary>
    /// Set only by CheckDropZone when a drag ends, and cleared by ResetSim.
    /// </summary>
    private bool _mass1OnPiston = false;
    private bool _mass2OnPiston = false;

    // ค่า Local ที่อ่านมาจาก UI
    private float r1 = 1.0f;
    private float r2 = 1.5f;
    private float m1_val = 100f;
    private float m2_val = 200f;

    void Start()
    {
        SetupSlider(sliderR1, 0.5f, 2f, 1f);
        SetupSlider(sliderR2, 0.5f, 2f, 1.5f);
        SetupSlider(sliderMass1Value, 10f, 1000f, 100f);
        SetupSlider(sliderMass2Value, 10f, 1000f, 200f);
        // The force slider's 0–5000 range also normalises the drop height in force mode.
        SetupSlider(sliderForceInput, 0f, 5000f, 0f);

        // Bind Slider <-> InputField Two-Way
        BindSliderAndInput(sliderR1, inputR1, "F1");
        BindSliderAndInput(sliderR2, inputR2, "F1");
        BindSliderAndInput(sliderMass1Value, inputMass1, "F0");
        BindSliderAndInput(sliderMass2Value, inputMass2, "F0");
        BindSliderAndInput(sliderForceInput, inputForce, "F0");

        btnReset.onClick.AddListener(ResetSim);

        mass1Obj.onDragEnd += CheckDropZone;
        mass2Obj.onDragEnd += CheckDropZone;

        _currentLeftH = _baseH;
        _currentRightH = _baseH;
    }

    void Update()
    {
        // 1. รับค่าจาก UI 
        r1 = sliderR1.value;
        r2 = sliderR2.value;

        // อาศัยค่าดรอปดาวน์ตรงๆ เพราะ Unity UI จัดการ Dropdown อย่างสมบูรณ์
        int currentModeIndex = modeDropdown.value;
        // Any index other than 0 or 1 leaves both flags false: all mass and force controls are
        // hidden, neither physics branch runs, both forces stay 0 and the heights hold.
        bool isMassMode = (currentModeIndex == 0);
        bool isForceMode = (currentModeIndex == 1);

        mass1Obj.gameObject.SetActive(isMassMode);
        mass2Obj.gameObject.SetActive(isMassMode);
        if (sliderMass1Value != null) sliderMass1Value.gameObject.SetActive(isMassMode);
        if (sliderMass2Value != null) sliderMass2Value.gameObject.SetActive(isMassMode);
        if (inputMass1 != null) inputMass1.gameObject.SetActive(isMassMode);
        if (inputMass2 != null) inputMass2.gameObject.SetActive(isMassMode);
        if (sliderForceInput != null) sliderForceInput.gameObject.SetActive(isForceMode);
        if (inputForce != null) inputForce.gameObject.SetActive(isForceMode);

        if (isMassMode)
        {
            // The mass sliders are read only in mass mode, so m1_val and m2_val keep their last
            // readings otherwise.
            m1_val = sliderMass1Value.value;
            m2_val = sliderMass2Value.value;
            mass1Obj.SetLabel($"{m1_val:F0}kg");
            mass2Obj.SetLabel($"{m2_val:F0}kg");
        }

        // 2. คำนวณฟิสิกส์
        float F1 = 0f;
        float F2 = 0f;

        // Circular piston areas: r1 = 1 gives A1 ≈ 3.14, and r2 = 1.5 gives A2 ≈ 7.07.
        float A1 = Mathf.PI * (r1 * r1);
        float A2 = Mathf.PI * (r2 * r2);

        if (currentModeIndex == 0) // Weight Mode
        {
            // A mass adds weight (g = 9.8) only while it sits on its piston.
            if (_mass1OnPiston) F1 = m1_val * 9.8f;
            if (_mass2OnPiston) F2 = m2_val * 9.8f;

            // Physics: P = F/A
            float p1 = F1 / A1;
            float p2 = F2 / A2;
            // Pressures do not depend on height, so the columns keep moving every frame while the
            // pressures differ, until the clamp stops them. Example: 100 kg on the left only with
            // r1 = 1 gives F1 = 980, p1 ≈ 312 and a step of ≈ 0.156 per frame.
            float pressureDiff = (p1 - p2) * 0.0005f;

            _currentLeftH -= pressureDiff;

            // Equal volume moves across (A1·Δh1 = A2·Δh2), so with the areas above the right
            // column rises ≈ 0.156 × 0.444 ≈ 0.069 per frame.
            float volumeTransfer = pressureDiff * (A1 / A2);
            _currentRightH += volumeTransfer;

            _currentLeftH = Mathf.Clamp(_currentLeftH, 0.5f, 5.5f);
            _currentRightH = Mathf.Clamp(_currentRightH, 0.5f, 5.5f);
        }
        else if (currentModeIndex == 1) // Force Input Mode
        {
            F1 = sliderForceInput.value;
            // Pascal's law: F1 = 1000 with r1 = 1 and r2 = 1.5 gives F2 = 2250. The left column
            // drops 1000/5000 = 0.2 to 2.8, and the right column rises to ≈ 3.089.
            F2 = F1 * (A2 / A1);

            float dropH = Mathf.Clamp(F1 / 5000f, 0f, 1.5f);
            _currentLeftH = _baseH - dropH;
            _currentRightH = _baseH + dropH * (A1 / A2);
        }

        // Towers are placed after the heights are final, so the pistons and the arrows below use
        // this frame's positions.
        UpdateTower(-_towerDist, r1, _currentLeftH, leftContainer, leftWater, leftPiston);
        UpdateTower(_towerDist, r2, _currentRightH, rightContainer, rightWater, rightPiston);
        UpdateConnector();

        if (isMassMode)
        {
            // Snapping runs after UpdateTower so that a placed mass follows its piston as it
            // moves.
            if (_mass1OnPiston) SnapToPiston(mass1Obj.transform, leftPiston);
            if (_mass2OnPiston) SnapToPiston(mass2Obj.transform, rightPiston);
        }

        UpdateVectorArrows(F1, F2);

        txtInfoLeft.text = $"Area1: {A1:F1}m²\nF1: {F1:F0}N";
        txtInfoRight.text = $"Area2: {A2:F1}m²\nF2: {F2:F0}N";
    }

    /// <summary>
    /// Does nothing if either control is null. The slider writes to the field only when the field
    /// is not focused, so typing is not overwritten. On end-edit, a number is clamped to the slider
    /// range (typing 3 for a radius gives 2.0); text that does not parse is replaced with the
    /// slider's current value.
    /// </summary>
    private void BindSliderAndInput(Slider s, TMP_InputField i, string format)
    {
        if (s == null || i == null) return;

        // Init
        i.text = s.value.ToString(format);

        // Slider -> Input
        s.onValueChanged.AddListener((val) => {
            if (!i.isFocused)
            {
                i.text = val.ToString(format);
            }
        });

        // Input -> Slider
        i.onEndEdit.AddListener((text) => {
            if (float.TryParse(text, out float val))
            {
                float clampedVal = Mathf.Clamp(val, s.minValue, s.maxValue);
                s.value = clampedVal;
                i.text = clampedVal.ToString(format);
            }
            else
            {
                i.text = s.value.ToString(format);
            }
        });
    }

    void CheckDropZone(DraggableMass m)
    {
        // Measures 2D distance to a point one unit above each piston. Each mass is checked only
        // against its own piston: mass1 against the left, mass2 against the right.
        float dist1 = Vector2.Distance(m.transform.position, leftPiston.position + Vector3.up);
        float dist2 = Vector2.Distance(m.transform.position, rightPiston.position + Vector3.up);

        if (m == mass1Obj)
        {
            // Within 1.5 units the mass counts as placed; otherwise it is sent back to its
            // starting position.
            _mass1OnPiston = (dist1 < 1.5f);
            if (!_mass1OnPiston) m.ResetPosition();
        }
        else if (m == mass2Obj)
        {
            _mass2OnPiston = (dist2 < 1.5f);
            if (!_mass2OnPiston) m.ResetPosition();
        }
    }

    void SnapToPiston(Transform mass, Transform piston)
    {
        // Puts the mass 0.6 units above the piston's centre.
        mass.position = piston.position + new Vector3(0, 0.6f, 0);
    }

    void UpdateTower(float x, float r, float h, Transform container, Transform water, Transform piston)
    {
        // Width is the diameter. The container keeps a fixed height of 6 and sits at z 0.1, behind
        // the water.
        float width = r * 2f;
        water.position = new Vector3(x, 0, 0);
        water.localScale = new Vector3(width, h + 0.4f, 1f);

        container.position = new Vector3(x, 0, 0.1f);
        container.localScale = new Vector3(width + 0.2f, 6f, 1f);

        piston.position = new Vector3(x, h, 0);
        piston.localScale = new Vector3(width, 0.5f, 1f);
    }

    void UpdateConnector()
    {
        // The pipe is fixed in place and size; it does not change with the radii or heights.
        connectorPipe.position = new Vector3(0, 0.2f, 0.1f);
        connectorPipe.localScale = new Vector3(_towerDist * 2f, 0.4f, 1f);
    }

    void UpdateVectorArrows(float f1, float f2)
    {
        // 0.02 units per newton, capped at 10: 980 N gives 19.6, which is clamped to 10. An arrow
        // is hidden when its length is 0.1 or less, which means forces up to 5 N.
        float visScale = 0.02f;
        float len1 = Mathf.Clamp(f1 * visScale, 0f, 10f);
        float len2 = Mathf.Clamp(f2 * visScale, 0f, 10f);

        if (len1 > 0.1f)
        {
            arrowF1.enabled = true;
            // The F1 arrow runs from above down to 0.5 over the left piston, showing a push
            // downward.
            Vector3 start = leftPiston.position + (Vector3.up * (1.5f + len1));
            Vector3 end = leftPiston.position + (Vector3.up * 0.5f);
            SetArrow(arrowF1, start, end, Color.red);
        }
        else arrowF1.enabled = false;

        if (len2 > 0.1f)
        {
            arrowF2.enabled = true;
            // The F2 arrow starts 0.5 over the right piston and points upward, showing the output
            // force.
            Vector3 start = rightPiston.position + (Vector3.up * 0.5f);
            Vector3 end = start + (Vector3.up * len2);
            SetArrow(arrowF2, start, end, Color.green);
        }
        else arrowF2.enabled = false;
    }

    void SetArrow(LineRenderer lr, Vector3 s, Vector3 e, Color c)
    {
        lr.SetPosition(0, s);
        lr.SetPosition(1, e);
        lr.startWidth = 0.15f; lr.endWidth = 0.4f;
        lr.material.color = c;
    }

    void ResetSim()
    {
        // Only the heights and masses are reset; the slider values and the selected mode are left
        // as they are.
        _currentLeftH = _baseH;
        _currentRightH = _baseH;
        _mass1OnPiston = false;
        _mass2OnPiston = false;
        mass1Obj.ResetPosition();
        mass2Obj.ResetPosition();
    }

    void SetupSlider(Slider s, float min, float max, float def)
    {
        s.minValue = min;
        s.maxValue = max;
        s.value = def;
    }
}
