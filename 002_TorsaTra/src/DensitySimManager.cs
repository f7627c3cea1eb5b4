/*
 * Runs a scene with two floating blocks. Start fills both material dropdowns from
 * availableMaterials and wires the toggles, dropdowns and sliders so that each block can be
 * spawned, respawned or resized through BuoyancyObject. When code writes the size or mass back to
 * the opposite slider, the _isUpdatingUI flag keeps that slider's listener from reacting. Each
 * frame, Update passes the current water surface to both blocks and sums their submerged volumes.
 * It turns that sum into a level rise over a fixed tank area, then rescales and shifts the water
 * so it grows from its bottom. Start must run first because it records the water baselines that
 * Update works from.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class DensitySimManager : MonoBehaviour
{
    [Header("--- Configuration ---")]
    public DensityMaterialData[] availableMaterials;
    public Material customMaterialVisual;

    [Header("--- Scene Refs ---")]
    public Transform waterObj;
    public Transform tankContainer;
    public Transform waterIndicator; // Mũi tên mực nước (optional)
    public BuoyancyObject blockPrefab;
    public Transform spawnPoint1;
    public Transform spawnPoint2;
    public TextMeshPro textWaterVolume; // Text hiển thị thể tích nước (optional)

    [Header("--- UI: Block 1 ---")]
    public Toggle toggle1;
    public TMP_Dropdown dropdown1;
    public Slider sliderSize1;
    public Slider sliderMass1;
    public GameObject customPanel1;
    public Slider sliderCustomDensity1;
    public TextMeshProUGUI textCustomDensity1;

    [Header("--- UI: Block 2 ---")]
    public Toggle toggle2;
    public TMP_Dropdown dropdown2;
    public Slider sliderSize2;
    public Slider sliderMass2;
    public GameObject customPanel2;
    public Slider sliderCustomDensity2;
    public TextMeshProUGUI textCustomDensity2;

    [Header("--- UI: Density Gauge ---")]
    public RectTransform gaugeBar;
    public RectTransform arrow1;
    public RectTransform arrow2;
    public TextMeshProUGUI gaugeText1;
    public TextMeshProUGUI gaugeText2;

    // Private Vars
    private BuoyancyObject _obj1;
    private BuoyancyObject _obj2;
    private float _initialWaterY;
    private float _initialWaterScaleY;
    /// <summary>
    /// The size and mass listeners return early while this is true, so a value written by code does
    /// not call UpdateSize or UpdateMass and derive the other value a second time.
    /// </summary>
    private bool _isUpdatingUI = false; // Flag chống loop event

    /// <summary>
    /// These are read only in Respawn, so moving a custom density slider does not change a block
    /// that already exists until it is spawned again.
    /// </summary>
    private float _customDensity1 = 1000;
    private float _customDensity2 = 1000;

    void Start()
    {
        // Init Water
        _initialWaterY = waterObj.localPosition.y;
        // Update rebuilds the water scale and position from these two baselines each frame instead
        // of adding to the current values, so the rise never builds up.
        _initialWaterScaleY = waterObj.localScale.y;

        // Init Dropdown
        List<string> dropOptions = new List<string>();
        // Dropdown option indices match the availableMaterials indices, and Respawn and
        // CheckCustomPanel rely on this.
        foreach (var mat in availableMaterials) dropOptions.Add(mat.materialName);

        dropdown1.ClearOptions(); dropdown1.AddOptions(dropOptions);
        dropdown2.ClearOptions(); dropdown2.AddOptions(dropOptions);

        // Init Ranges
        SetupSliderRange(sliderSize1, 0.5f, 2.5f);
        SetupSliderRange(sliderSize2, 0.5f, 2.5f);
        SetupSliderRange(sliderMass1, 1f, 1000f);
        SetupSliderRange(sliderMass2, 1f, 1000f);
        SetupSliderRange(sliderCustomDensity1, 100f, 3000f);
        SetupSliderRange(sliderCustomDensity2, 100f, 3000f);

        // Listeners (Bidirectional Sync)
        toggle1.onValueChanged.AddListener((on) => HandleToggle(1, on));
        // A material change respawns the block only while it is enabled; otherwise it only shows
        // or hides the custom panel.
        dropdown1.onValueChanged.AddListener((val) => {
            CheckCustomPanel(1, val);
            if (toggle1.isOn) Respawn(1);
        });

        // UI -> Object
        sliderSize1.onValueChanged.AddListener((val) => {
            // The sliders stay wired while the block is despawned, so the listener ignores changes
            // when no block exists.
            if (_isUpdatingUI || _obj1 == null) return;
            _obj1.UpdateSize(val); // Tính Density mới
            UpdateMassSliderSafe(sliderMass1, _obj1.mass); // Sync lại Mass Slider
        });

        sliderMass1.onValueChanged.AddListener((val) => {
            if (_isUpdatingUI || _obj1 == null) return;
            _obj1.UpdateMass(val); // Tính Size mới

            // FIX LỖI Ở ĐÂY: Chỉ cập nhật giao diện CỦA ĐỐI TƯỢNG NÀY (Size)
            // KHÔNG GỌI UpdateMassSliderSafe(sliderMass1...) ở đây để tránh Loop ghi đè
            UpdateSizeSliderSafe(sliderSize1, _obj1.size);
        });

        sliderCustomDensity1.onValueChanged.AddListener((val) => {
            _customDensity1 = val;
            textCustomDensity1.text = $"{val:F0}";
        });

        // Block 2
        toggle2.onValueChanged.AddListener((on) => HandleToggle(2, on));
        dropdown2.onValueChanged.AddListener((val) => {
            CheckCustomPanel(2, val);
            if (toggle2.isOn) Respawn(2);
        });

        sliderSize2.onValueChanged.AddListener((val) => {
            if (_isUpdatingUI || _obj2 == null) return;
            _obj2.UpdateSize(val);
            UpdateMassSliderSafe(sliderMass2, _obj2.mass); // Sync lại Mass Slider (Object 2 có thể vẫn cần update nếu size đổi)
        });

        sliderMass2.onValueChanged.AddListener((val) => {
            if (_isUpdatingUI || _obj2 == null) return;
            _obj2.UpdateMass(val);
            // FIX LỖI Ở ĐÂY
            UpdateSizeSliderSafe(sliderSize2, _obj2.size);
        });

        sliderCustomDensity2.onValueChanged.AddListener((val) => {
            _customDensity2 = val;
            textCustomDensity2.text = $"{val:F0}";
        });

        // Initial UI State
        CheckCustomPanel(1, dropdown1.value);
        CheckCustomPanel(2, dropdown2.value);

        // Only toggles that start on are handled here; a toggle that starts off keeps the
        // interactable state set in the inspector.
        if (toggle1.isOn) HandleToggle(1, true);
        if (toggle2.isOn) HandleToggle(2, true);
    }

    void Update()
    {
        // 1. Tính tổng thể tích chiếm chỗ (Submerged Volume Total)
        float totalSubmerged = 0f;

        float waterSurfaceY = GetWaterSurfaceY();

        if (_obj1 != null)
        {
            // The surface comes from the water's scale at the end of the last frame, because the
            // water is resized below, after the blocks have read it.
            _obj1.SetWaterLevel(waterSurfaceY);
            totalSubmerged += _obj1.currentSubmergedVol;
        }
        if (_obj2 != null)
        {
            _obj2.SetWaterLevel(waterSurfaceY);
            totalSubmerged += _obj2.currentSubmergedVol;
        }

        // 2. Water Level (Rise only)

        // Diện tích đáy bể (giả định 20m2) -> Để đổi từ Volume sang Level
        float tankArea = 20f;

        // Example: submerged volumes of 2 and 3 add up to 5, which gives a rise of 5 / 20 = 0.25
        // on top of the initial scale.
        float levelRise = totalSubmerged / tankArea;
        float targetScaleY = _initialWaterScaleY + levelRise;

        // Apply Scale (Rise only)
        waterObj.localScale = new Vector3(waterObj.localScale.x, targetScaleY, waterObj.localScale.z);

        // Bù trừ vị trí Pivot để nước dâng lên từ đáy (Fix pivot center issue)
        float diffY = targetScaleY - _initialWaterScaleY;
        // Scaling about a centre pivot grows the water up and down equally. Moving it up by half
        // the rise keeps the bottom fixed, so a rise of 0.25 moves the centre up 0.125 and the top
        // up 0.25.
        waterObj.localPosition = new Vector3(waterObj.localPosition.x, _initialWaterY + (diffY / 2f), waterObj.localPosition.z);

        // Nếu có mũi tên mực nước (Water Indicator)


        if (waterIndicator)
        {
            // This is the same top-of-water formula as GetWaterSurfaceY, but it uses this frame's
            // target scale.
            float heightVec = waterObj.position.y + (targetScaleY / 2f);
            waterIndicator.position = new Vector3(waterIndicator.position.x, heightVec, waterIndicator.position.z);

            // Nếu có Text hiển thị Volume Water Liters

            float totalL = (tankArea * _initialWaterScaleY + totalSubmerged) * 1000;
            if (textWaterVolume) textWaterVolume.text = $"{totalL:F0} L";
        }

        UpdateGauge();
    }

    // --- LOGIC QUẢN LÝ VẬT THỂ ---
    void HandleToggle(int id, bool isOn)
    {
        // Respawn despawns first, so turning a toggle on again never leaves two blocks for one
        // slot.
        if (isOn) Respawn(id);
        else Despawn(id);

        if (id == 1)
        {
            if (arrow1) arrow1.gameObject.SetActive(isOn);
            sliderSize1.interactable = isOn;
            sliderMass1.interactable = isOn;
            dropdown1.interactable = isOn;
        }
        else
        {
            if (arrow2) arrow2.gameObject.SetActive(isOn);
            sliderSize2.interactable = isOn;
            sliderMass2.interactable = isOn;
            dropdown2.interactable = isOn;
        }
    }

    /// <summary>
    /// Builds a new block from the chosen material, or from the custom density for the "Custom"
    /// entry, at the current size. It then pushes the mass derived by BuoyancyObject back into the
    /// mass slider.
    /// </summary>
    void Respawn(int id)
    {
        Despawn(id);
        int idx = (id == 1) ? dropdown1.value : dropdown2.value;
        DensityMaterialData mData = availableMaterials[idx];

        float density = mData.density;
        Material vis = mData.visualMaterial;

        // The "Custom" entry is recognised only by an exact name match, here and in
        // CheckCustomPanel.
        if (mData.materialName == "Custom")
        {
            density = (id == 1) ? _customDensity1 : _customDensity2;
            vis = customMaterialVisual;
        }

        float size = (id == 1) ? sliderSize1.value : sliderSize2.value;
        Transform spawn = (id == 1) ? spawnPoint1 : spawnPoint2;

        BuoyancyObject newObj = Instantiate(blockPrefab, spawn.position, Quaternion.identity, tankContainer);
        newObj.Initialize(density, size, vis);

        if (id == 1)
        {
            _obj1 = newObj;
            // The guarded setter stops the mass listener from calling UpdateMass with the value
            // that was just derived.
            UpdateMassSliderSafe(sliderMass1, _obj1.mass);
        }
        else
        {
            _obj2 = newObj;
            UpdateMassSliderSafe(sliderMass2, _obj2.mass);
        }
    }

    void Despawn(int id)
    {
        // Destroy takes effect at the end of the frame, but the reference is cleared at once so
        // Update and the listeners stop using the block straight away.
        if (id == 1 && _obj1 != null) { Destroy(_obj1.gameObject); _obj1 = null; }
        if (id == 2 && _obj2 != null) { Destroy(_obj2.gameObject); _obj2 = null; }
    }

    // --- UI HELPER ---
    void CheckCustomPanel(int id, int dropdownIndex)
    {
        // A missing panel is skipped; only the "Custom" entry shows it.
        bool isCustom = availableMaterials[dropdownIndex].materialName == "Custom";
        if (id == 1 && customPanel1) customPanel1.SetActive(isCustom);
        else if (id == 2 && customPanel2) customPanel2.SetActive(isCustom);
    }

    void UpdateGauge()
    {
        if (!gaugeBar) return;
        float w = gaugeBar.rect.width;
        // The gauge covers 0–3000, the same as the custom slider range. Clamp01 pins any higher
        // density at the right end.
        float maxDensity = 3000f;

        // An arrow hidden by its toggle is not moved.
        if (_obj1 != null && arrow1.gameObject.activeSelf)
        {
            // Example: with a width of 400, a density of 1500 maps to 0.5 × 400 − 200 = 0, the
            // centre, and a density of 0 maps to −200, the left edge.
            float pos = Mathf.Clamp01(_obj1.density / maxDensity) * w - (w / 2f);
            arrow1.anchoredPosition = new Vector2(pos, arrow1.anchoredPosition.y);
            if (gaugeText1) gaugeText1.text = $"{_obj1.density:F0}";
        }

        if (_obj2 != null && arrow2.gameObject.activeSelf)
        {
            float pos = Mathf.Clamp01(_obj2.density / maxDensity) * w - (w / 2f);
            arrow2.anchoredPosition = new Vector2(pos, arrow2.anchoredPosition.y);
            if (gaugeText2) gaugeText2.text = $"{_obj2.density:F0}";
        }
    }

    // --- SAFE SETTERS ---
    void UpdateMassSliderSafe(Slider s, float val)
    {
        _isUpdatingUI = true; // Block event

        // Mở rộng range nếu cần thiết
        if (val > s.maxValue) s.maxValue = val * 1.5f;
        s.value = val;

        _isUpdatingUI = false; // Unblock
    }

    void UpdateSizeSliderSafe(Slider s, float val)
    {
        _isUpdatingUI = true;
        // The size range is left at 0.5–2.5, so Slider clamps a derived size outside that range to
        // the nearest end.
        s.value = val;
        _isUpdatingUI = false;
    }

    float GetWaterSurfaceY()
    {
        // The water's height is taken from its local Y scale, with the surface half that height
        // above its centre.
        return waterObj.position.y + (waterObj.localScale.y / 2f);
    }

    static void SetupSliderRange(Slider s, float min, float max)
    {
        // A missing slider is skipped.
        if (s)
        {
            s.minValue = min;
            s.maxValue = max;
        }
    }
}
