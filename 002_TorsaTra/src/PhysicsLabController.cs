/*
 * Models gravitational potential energy for a hanging weight. Mass and height come from sliders or
 * typed decimal input; typed values are clamped and pushed into the sliders, and slider changes
 * set the target mass and height. Each frame the height eases toward its target, which moves the
 * weight and redraws the rope from the ceiling to the top of the weight. Mass widens the weight,
 * and the text shows mass times earthGravity times the smoothed height. Start must run first
 * because all placement is relative to the position and scale it records.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PhysicsLabController : MonoBehaviour
{
    [Header("Scene Objects")]
    public Transform weightObject;
    public LineRenderer ropeRenderer;
    public Transform ceilingPoint;

    [Header("UI Slider")]
    public Slider massSlider;
    public Slider heightSlider;
    public Dropdown valueDropdown;

    
    [Header("UI Inputs")]
    [SerializeField] private TMP_InputField massInput;
    [SerializeField] private TMP_InputField heightInput;

    [Header("UI Display")]
    public TextMeshProUGUI infoText;
    public TextMeshProUGUI calculationText;
    public float earthGravity = 9.8f;
    public float moonGravity = 9.8f;

    // 設定範圍
    private readonly Vector2 _massLimits = new Vector2(1f, 50f);
    /// <summary>
    /// Height is in world units and is added to the weight's starting y position.
    /// </summary>
    private readonly Vector2 _heightLimits = new Vector2(0f, 1.65f);

    /// <summary>
    /// Used as the Lerp factor Time.deltaTime * 5, so at 60 fps each frame closes about 8% of the
    /// remaining gap.
    /// </summary>
    const float SmoothSpeed = 5f;
    float _targetMass;
    float _targetHeight;
    /// <summary>
    /// This starts at 0, so a height slider that starts above 0 makes the weight rise over the
    /// first frames.
    /// </summary>
    float _currentSmoothHeight;

    Vector3 _initialScale;
    Vector3 _initialPosition;

    void Start()
    {
        if (weightObject == null)
        {
            // Disabling stops Update, and the UI listeners are never registered.
            enabled = false;
            return;
        }

        _initialScale = weightObject.localScale;
        _initialPosition = weightObject.position;

        // Point 0 is the ceiling and point 1 is the top of the weight.
        if (ropeRenderer != null) ropeRenderer.positionCount = 2;

        SetupUI();
        // The argument is ignored because both slider values are read directly, so both sliders
        // must be assigned.
        OnSliderChanged(0);
    }

    void SetupUI()
    {
        // [新增] 設定 Slider 範圍並監聽
        if (massSlider)
        {
            massSlider.minValue = _massLimits.x;
            massSlider.maxValue = _massLimits.y;
            massSlider.onValueChanged.AddListener(OnSliderChanged);
        }

        if (heightSlider)
        {
            heightSlider.minValue = _heightLimits.x;
            heightSlider.maxValue = _heightLimits.y;
            heightSlider.onValueChanged.AddListener(OnSliderChanged);
        }

        // [新增] 設定 Input Field 選項並監聽
        if (massInput)
        {
            massInput.contentType = TMP_InputField.ContentType.DecimalNumber;
            massInput.onValueChanged.AddListener(OnMassInputTyping);
        }

        if (heightInput)
        {
            heightInput.contentType = TMP_InputField.ContentType.DecimalNumber;
            heightInput.onValueChanged.AddListener(OnHeightInputTyping);
        }
    }

    void Update()
    {
        // 平滑移動 (Slider 改變時會觸發)
        if (Mathf.Abs(_currentSmoothHeight - _targetHeight) > 0.001f)
        {
            // Exponential easing. Updates stop once the height is within 0.001 of the target.
            _currentSmoothHeight = Mathf.Lerp(_currentSmoothHeight, _targetHeight, Time.deltaTime * SmoothSpeed);
            UpdateObjectTransform();
            UpdateRope();
            // Text refreshes here while moving; a mass change at rest is shown by UpdateObjectMass.
            UpdateInfoText();
        }
    }

    // Slider 改變事件
    void OnSliderChanged(float val)
    {
        _targetMass = massSlider.value;
        _targetHeight = heightSlider.value;

        // 雙向連動：更新輸入框的文字
        // 使用 IsFocused 檢查是否正在打字，避免打字時被強制覆寫造成鬼打牆
        if (massInput && !massInput.isFocused)
        {
            // Skipping a focused field keeps partial input such as "2." from being rewritten while
            // the user types.
            massInput.text = _targetMass.ToString("F1"); // 顯示一位小數
        }

        if (heightInput && !heightInput.isFocused)
        {
            heightInput.text = _targetHeight.ToString("F2"); // 顯示兩位小數
        }

        UpdateObjectMass();
    }

    // 輸入框改變事件 (當使用者打字時)
    void OnMassInputTyping(string text)
    {
        // 嘗試解析數字
        if (float.TryParse(text, out float parsedVal))
        {
            // 增加安全範圍限制
            float clampedVal = Mathf.Clamp(parsedVal, _massLimits.x, _massLimits.y);

            // 即時更新 Slider
            if (massSlider)
            {
                // For example, typing 80 sets the slider to 50, but the focused field keeps
                // showing "80".
                massSlider.value = clampedVal;
                // 注意：修改 Slider.value 會自動觸發 OnSliderChanged，
                // 進而執行物件更新和輸入框更新 (由 OnSliderChanged 的 guard 保護)
            }
        }
    }

    void OnHeightInputTyping(string text)
    {
        // Text that cannot be parsed, such as "" or "-", leaves the slider unchanged.
        if (float.TryParse(text, out float parsedVal))
        {
            float clampedVal = Mathf.Clamp(parsedVal, _heightLimits.x, _heightLimits.y);

            if (heightSlider)
            {
                heightSlider.value = clampedVal;
            }
        }
    }

    void UpdateObjectTransform()
    {
        float y = _initialPosition.y + _currentSmoothHeight;
        weightObject.position = new Vector3(_initialPosition.x, y, _initialPosition.z);
    }

    void UpdateObjectMass()
    {
        // Width grows linearly with mass: mass 1 gives 1.01 and mass 50 gives 1.5. The vertical
        // scale is left unchanged.
        float scaleFactor = 1f + (_targetMass / 100f);
        weightObject.localScale = new Vector3(_initialScale.x * scaleFactor, _initialScale.y, _initialScale.x * scaleFactor);

        // When settled, Update no longer redraws the rope or text, so they are redrawn here.
        if (Mathf.Abs(_currentSmoothHeight - _targetHeight) < 0.001f)
        {
            UpdateRope();
            UpdateInfoText();
        }
    }

    void UpdateRope()
    {
        if (!ropeRenderer || !ceilingPoint) return;
        ropeRenderer.SetPosition(0, ceilingPoint.position);
        // The rope attaches half the local y scale above the pivot.
        Vector3 attachPoint = weightObject.position + Vector3.up * (weightObject.localScale.y / 2f);
        ropeRenderer.SetPosition(1, attachPoint);
    }

    public void UpdateInfoText()
    {
        // Both text fields must be assigned, or neither one is updated.
        if (!infoText)
            return;
        if (!calculationText)
            return;
        // The target mass is paired with the smoothed height, so the value follows the moving
        // weight. For example, 10 kg at 1.5 m gives 10 × 9.8 × 1.5 = 147 J.
        float energy = _targetMass * earthGravity * _currentSmoothHeight;

        calculationText.text = $"{_targetMass:F2} kg * {earthGravity:F2} m/s<sup>2</sup> * {_currentSmoothHeight:F2}m";
        infoText.text = $"Potential Energy = {energy:F2}J";

    }
}
