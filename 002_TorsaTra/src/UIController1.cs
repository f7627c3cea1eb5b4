/*
 * Keeps a 2D lens ray-tracing scene and its UI controls in step, in both directions. Each slider
 * and input field writes its parsed and clamped value into the ray tracer or lens model, and then
 * mirrors that value into its partner control. Ray-parameter changes trigger a retrace, while
 * lens-parameter changes recompute the focal length readout. Presets and reset push a whole
 * configuration into both models, and then refresh every control from them. Start must build
 * presets, register listeners and apply the first preset in that order, and Update refreshes the
 * focal length each frame unless paused.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// UI Controller for the ray optics simulation.
/// Handles input fields, sliders, and display updates.
/// </summary>
public class UIController1 : MonoBehaviour
{
    /// <summary>
    /// The handlers null-check these references before use, but UpdateAllDisplays reads rayTracer
    /// and lensModel directly, so both must be assigned for Start to complete.
    /// </summary>
    [Header("References")]
    public RayTracer2D rayTracer;
    public LensModel lensModel;
    public Renderer2D renderer2D;
    public DebugPanel debugPanel;
    
    [Header("UI Elements - Ray Parameters")]
    public Slider angleSlider;
    public TMP_InputField angleInput;
    public Slider rayCountSlider;
    public TMP_InputField rayCountInput;
    public Slider raySpacingSlider;
    public TMP_InputField raySpacingInput;
    
    [Header("UI Elements - Lens Parameters")]
    public Slider refractiveIndexSlider;
    public TMP_InputField refractiveIndexInput;
    public Slider thicknessSlider;
    public TMP_InputField thicknessInput;
    public Slider r1Slider;
    public TMP_InputField r1Input;
    public Slider r2Slider;
    public TMP_InputField r2Input;
    public Slider focalLengthSlider;
    public TMP_InputField focalLengthInput;
    
    [Header("UI Elements - Controls")]
    public Toggle linkFocalLengthToggle;
    public Button playPauseButton;
    public Button stepButton;
    public Button resetButton;
    public TMP_Dropdown presetDropdown;
    
    [Header("UI Elements - Display")]
    public TMP_Text statusText;
    public TMP_Text focalLengthDisplay;
    public TMP_Text lensTypeDisplay;
    
    [Header("Settings")]
    public bool isPaused = false;
    /// <summary>
    /// When true, the focal length controls drive R2 through the lens model; when false they are
    /// read-only mirrors of the value computed from the radii.
    /// </summary>
    public bool linkFocalLength = false;
    
    // Preset configurations
    private LensPreset[] presets;
    
    /// <summary>
    /// Presets must exist before the dropdown fires or the default is applied. Listeners are
    /// registered before LoadDefaultPreset, so the slider assignments made while applying the
    /// preset also run their handlers.
    /// </summary>
    private void Start()
    {
        InitializePresets();
        SetupUICallbacks();
        LoadDefaultPreset();
        UpdateAllDisplays();
    }
    
    private void InitializePresets()
    {
        // The array order is the dropdown order, so OnPresetChanged can use the dropdown index
        // directly as an array index.
        presets = new LensPreset[]
        {
            new LensPreset
            {
                name = "Biconvex (Converging)",
                n = 1.5f, R1 = 0.5f, R2 = -0.5f, d = 0.05f,
                rayCount = 11, raySpacing = 0.02f, angle = 0f
            },
            new LensPreset
            {
                name = "Biconcave (Diverging)",
                n = 1.5f, R1 = -0.5f, R2 = 0.5f, d = 0.05f,
                rayCount = 11, raySpacing = 0.02f, angle = 0f
            },
            new LensPreset
            {
                name = "Plano-Convex",
                n = 1.5f, R1 = float.MaxValue, R2 = -0.5f, d = 0.05f,
                rayCount = 11, raySpacing = 0.02f, angle = 0f
            },
            new LensPreset
            {
                name = "Strong Converging",
                n = 1.8f, R1 = 0.3f, R2 = -0.3f, d = 0.08f,
                rayCount = 15, raySpacing = 0.015f, angle = 0f
            },
            new LensPreset
            {
                name = "Angled Incidence",
                n = 1.5f, R1 = 0.5f, R2 = -0.5f, d = 0.05f,
                rayCount = 11, raySpacing = 0.02f, angle = 15f
            },
            new LensPreset
            {
                name = "TIR Demonstration",
                n = 1.8f, R1 = 0.4f, R2 = -0.4f, d = 0.1f,
                rayCount = 21, raySpacing = 0.025f, angle = 45f
            }
        };
        
        // Populate dropdown
        if (presetDropdown != null)
        {
            // Removes any options set up in the scene so that dropdown index i matches presets[i].
            presetDropdown.ClearOptions();
            var options = new System.Collections.Generic.List<string>();
            foreach (var preset in presets)
            {
                options.Add(preset.name);
            }
            presetDropdown.AddOptions(options);
        }
    }
    
    private void SetupUICallbacks()
    {
        // Angle controls
        if (angleSlider != null)
            angleSlider.onValueChanged.AddListener(OnAngleSliderChanged);
        if (angleInput != null)
            angleInput.onEndEdit.AddListener(OnAngleInputChanged);
        
        // Ray count controls
        if (rayCountSlider != null)
            rayCountSlider.onValueChanged.AddListener(OnRayCountSliderChanged);
        if (rayCountInput != null)
            rayCountInput.onEndEdit.AddListener(OnRayCountInputChanged);
        
        // Ray spacing controls
        if (raySpacingSlider != null)
            raySpacingSlider.onValueChanged.AddListener(OnRaySpacingSliderChanged);
        if (raySpacingInput != null)
            raySpacingInput.onEndEdit.AddListener(OnRaySpacingInputChanged);
        
        // Lens parameter controls
        if (refractiveIndexSlider != null)
            refractiveIndexSlider.onValueChanged.AddListener(OnRefractiveIndexSliderChanged);
        if (refractiveIndexInput != null)
            refractiveIndexInput.onEndEdit.AddListener(OnRefractiveIndexInputChanged);
        
        if (thicknessSlider != null)
            thicknessSlider.onValueChanged.AddListener(OnThicknessSliderChanged);
        if (thicknessInput != null)
            thicknessInput.onEndEdit.AddListener(OnThicknessInputChanged);
        
        if (r1Slider != null)
            r1Slider.onValueChanged.AddListener(OnR1SliderChanged);
        if (r1Input != null)
            r1Input.onEndEdit.AddListener(OnR1InputChanged);
        
        if (r2Slider != null)
            r2Slider.onValueChanged.AddListener(OnR2SliderChanged);
        if (r2Input != null)
            r2Input.onEndEdit.AddListener(OnR2InputChanged);
        
        if (focalLengthSlider != null)
            focalLengthSlider.onValueChanged.AddListener(OnFocalLengthSliderChanged);
        if (focalLengthInput != null)
            focalLengthInput.onEndEdit.AddListener(OnFocalLengthInputChanged);
        
        // Controls
        if (linkFocalLengthToggle != null)
            linkFocalLengthToggle.onValueChanged.AddListener(OnLinkFocalLengthToggled);
        
        if (playPauseButton != null)
            playPauseButton.onClick.AddListener(OnPlayPauseClicked);
        
        if (stepButton != null)
            stepButton.onClick.AddListener(OnStepClicked);
        
        if (resetButton != null)
            resetButton.onClick.AddListener(OnResetClicked);
        
        if (presetDropdown != null)
            presetDropdown.onValueChanged.AddListener(OnPresetChanged);
    }
    
    private void LoadDefaultPreset()
    {
        // With the six presets built above this always applies "Biconvex (Converging)", and it is
        // shared by Start and the reset button.
        if (presets.Length > 0)
        {
            ApplyPreset(presets[0]);
        }
    }
    
    #region UI Callbacks
    
    /// <summary>
    /// Slider values are bounded by the slider's own range, so no clamp is applied here, unlike the
    /// typed input path.
    /// </summary>
    private void OnAngleSliderChanged(float value)
    {
        if (rayTracer != null)
            rayTracer.incomingAngle = value;
        if (angleInput != null)
            angleInput.text = value.ToString("F1");
        
        // The null-conditional call skips the retrace when no tracer is assigned, matching the
        // guarded assignment above.
        rayTracer?.ForceRetrace();
    }
    
    private void OnAngleInputChanged(string value)
    {
        // Text that fails to parse is ignored, leaving the model, slider and typed text unchanged.
        // Parsing uses the current culture's decimal separator.
        if (float.TryParse(value, out float angle))
        {
            // For example, typing 100 stores and shows 89 on the slider, though the field still
            // shows 100 until it is edited again.
            angle = Mathf.Clamp(angle, -89f, 89f);
            if (rayTracer != null)
                rayTracer.incomingAngle = angle;
            if (angleSlider != null)
                angleSlider.value = angle;
            
            rayTracer?.ForceRetrace();
        }
    }
    
    private void OnRayCountSliderChanged(float value)
    {
        // Mathf.RoundToInt rounds halves to even, so a slider at 10.5 gives 10 rays and 11.5 gives
        // 12.
        int count = Mathf.RoundToInt(value);
        if (rayTracer != null)
            rayTracer.rayCount = count;
        if (rayCountInput != null)
            rayCountInput.text = count.ToString();
        
        rayTracer?.ForceRetrace();
    }
    
    private void OnRayCountInputChanged(string value)
    {
        if (int.TryParse(value, out int count))
        {
            // Keeps the count between 1 and 51; typing 0 yields a single ray and typing 80 yields
            // 51.
            count = Mathf.Clamp(count, 1, 51);
            if (rayTracer != null)
                rayTracer.rayCount = count;
            if (rayCountSlider != null)
                rayCountSlider.value = count;
            
            rayTracer?.ForceRetrace();
        }
    }
    
    private void OnRaySpacingSliderChanged(float value)
    {
        if (rayTracer != null)
            rayTracer.raySpacing = value;
        if (raySpacingInput != null)
            raySpacingInput.text = value.ToString("F3");
        
        rayTracer?.ForceRetrace();
    }
    
    private void OnRaySpacingInputChanged(string value)
    {
        if (float.TryParse(value, out float spacing))
        {
            // Spacing is kept between 0.001 and 0.1; a typed 0.5 becomes 0.1 in both the tracer
            // and the slider.
            spacing = Mathf.Clamp(spacing, 0.001f, 0.1f);
            if (rayTracer != null)
                rayTracer.raySpacing = spacing;
            if (raySpacingSlider != null)
                raySpacingSlider.value = spacing;
            
            rayTracer?.ForceRetrace();
        }
    }
    
    private void OnRefractiveIndexSliderChanged(float value)
    {
        if (lensModel != null)
            lensModel.n = value;
        if (refractiveIndexInput != null)
            refractiveIndexInput.text = value.ToString("F3");
        
        // Lens edits only recompute and show the focal length here; the retrace is not requested
        // by these handlers.
        UpdateFocalLengthDisplay();
    }
    
    private void OnRefractiveIndexInputChanged(string value)
    {
        if (float.TryParse(value, out float n))
        {
            // Indices below 1 are raised to 1.0, and anything above 3 is capped at 3.0.
            n = Mathf.Clamp(n, 1.0f, 3.0f);
            if (lensModel != null)
                lensModel.n = n;
            if (refractiveIndexSlider != null)
                refractiveIndexSlider.value = n;
            
            UpdateFocalLengthDisplay();
        }
    }
    
    private void OnThicknessSliderChanged(float value)
    {
        if (lensModel != null)
            lensModel.d = value;
        if (thicknessInput != null)
            thicknessInput.text = value.ToString("F4");
        
        UpdateFocalLengthDisplay();
    }
    
    private void OnThicknessInputChanged(string value)
    {
        if (float.TryParse(value, out float d))
        {
            // Thickness is limited to 0.001 through 0.2, so zero or negative input becomes 0.001.
            d = Mathf.Clamp(d, 0.001f, 0.2f);
            if (lensModel != null)
                lensModel.d = d;
            if (thicknessSlider != null)
                thicknessSlider.value = d;
            
            UpdateFocalLengthDisplay();
        }
    }
    
    private void OnR1SliderChanged(float value)
    {
        if (lensModel != null)
            lensModel.R1 = value;
        if (r1Input != null)
            r1Input.text = value.ToString("F3");
        
        // In linked mode the focal controls are updated without notify, so changing R1 cannot feed
        // back through the focal slider into R2.
        if (linkFocalLength)
            UpdateFocalLengthFromRadii();
        else
            UpdateFocalLengthDisplay();
    }
    
    private void OnR1InputChanged(string value)
    {
        if (float.TryParse(value, out float r1))
        {
            // Radii outside plus or minus 2 are clamped, so a typed 5 becomes 2 in both the model
            // and the slider.
            r1 = Mathf.Clamp(r1, -2.0f, 2.0f);
            if (lensModel != null)
                lensModel.R1 = r1;
            if (r1Slider != null)
                r1Slider.value = r1;
            
            if (linkFocalLength)
                UpdateFocalLengthFromRadii();
            else
                UpdateFocalLengthDisplay();
        }
    }
    
    private void OnR2SliderChanged(float value)
    {
        if (lensModel != null)
            lensModel.R2 = value;
        if (r2Input != null)
            r2Input.text = value.ToString("F3");
        
        if (linkFocalLength)
            UpdateFocalLengthFromRadii();
        else
            UpdateFocalLengthDisplay();
    }
    
    private void OnR2InputChanged(string value)
    {
        if (float.TryParse(value, out float r2))
        {
            r2 = Mathf.Clamp(r2, -2.0f, 2.0f);
            if (lensModel != null)
                lensModel.R2 = r2;
            if (r2Slider != null)
                r2Slider.value = r2;
            
            if (linkFocalLength)
                UpdateFocalLengthFromRadii();
            else
                UpdateFocalLengthDisplay();
        }
    }
    
    private void OnFocalLengthSliderChanged(float value)
    {
        // Only linked mode writes to the model. Otherwise this handler runs only because
        // UpdateFocalLengthDisplay assigns the slider value, and it just copies that value into
        // the text field.
        if (linkFocalLength && lensModel != null)
        {
            lensModel.SetFocalLengthAndUpdateR2(value);
            // Setting r2Slider.value raises OnR2SliderChanged, which, with linking on, recomputes
            // f from the radii and shows it without notifying the focal slider, ending the chain
            // there.
            UpdateR2Display();
        }
        // In unlinked mode this F3 text is overwritten at once with F4 text by
        // UpdateFocalLengthDisplay, which assigns the slider before the input text.
        if (focalLengthInput != null)
            focalLengthInput.text = value.ToString("F3");
    }
    
    private void OnFocalLengthInputChanged(string value)
    {
        if (float.TryParse(value, out float f))
        {
            // Typed focal lengths are not clamped here; the slider assignment below clamps only
            // the slider's own value to its range.
            if (linkFocalLength && lensModel != null)
            {
                lensModel.SetFocalLengthAndUpdateR2(f);
                UpdateR2Display();
            }
            if (focalLengthSlider != null)
                focalLengthSlider.value = f;
        }
    }
    
    private void OnLinkFocalLengthToggled(bool isOn)
    {
        // The focal controls accept input only while linked, because in unlinked mode they are
        // overwritten from the radii on every refresh.
        linkFocalLength = isOn;
        
        // Enable/disable focal length controls based on link state
        if (focalLengthSlider != null)
            focalLengthSlider.interactable = isOn;
        if (focalLengthInput != null)
            focalLengthInput.interactable = isOn;
        
        // Turning linking on seeds the focal controls from the current radii. Turning it off
        // leaves them as they are until the next UpdateFocalLengthDisplay call.
        if (isOn)
        {
            UpdateFocalLengthFromRadii();
        }
    }
    
    private void OnPlayPauseClicked()
    {
        // Only flips the flag and relabels the button; the per-frame refresh in Update reads the
        // flag.
        isPaused = !isPaused;
        UpdatePlayPauseButton();
    }
    
    private void OnStepClicked()
    {
        if (debugPanel != null)
            debugPanel.StepToNextRay();
    }
    
    private void OnResetClicked()
    {
        // Restores the first preset's values but does not change the dropdown's selected entry.
        LoadDefaultPreset();
    }
    
    private void OnPresetChanged(int index)
    {
        // Guards against an index outside the presets array, for example when the dropdown holds
        // more options than there are presets.
        if (index >= 0 && index < presets.Length)
        {
            ApplyPreset(presets[index]);
        }
    }
    
    #endregion
    
    #region Display Updates
    
    /// <summary>
    /// Writes all lens and ray values first and refreshes the controls afterwards, so each control
    /// reflects the whole preset rather than a mix of old and new values.
    /// </summary>
    private void ApplyPreset(LensPreset preset)
    {
        if (lensModel != null)
        {
            lensModel.n = preset.n;
            lensModel.R1 = preset.R1;
            lensModel.R2 = preset.R2;
            lensModel.d = preset.d;
        }
        
        if (rayTracer != null)
        {
            rayTracer.incomingAngle = preset.angle;
            rayTracer.rayCount = preset.rayCount;
            rayTracer.raySpacing = preset.raySpacing;
        }
        
        UpdateAllDisplays();
        // A final retrace covers the case where no angle, count or spacing slider fired, for
        // example when unassigned sliders or unchanged values raise no event.
        rayTracer?.ForceRetrace();
    }
    
    /// <summary>
    /// Assigning Slider.value raises onValueChanged when the value changes, so each assigned slider
    /// also runs its handler, which writes the slider's possibly range-clamped value back to the
    /// model.
    /// </summary>
    private void UpdateAllDisplays()
    {
        // Update angle
        if (angleSlider != null)
            angleSlider.value = rayTracer.incomingAngle;
        if (angleInput != null)
            angleInput.text = rayTracer.incomingAngle.ToString("F1");
        
        // Update ray count
        if (rayCountSlider != null)
            rayCountSlider.value = rayTracer.rayCount;
        if (rayCountInput != null)
            rayCountInput.text = rayTracer.rayCount.ToString();
        
        // Update ray spacing
        if (raySpacingSlider != null)
            raySpacingSlider.value = rayTracer.raySpacing;
        if (raySpacingInput != null)
            raySpacingInput.text = rayTracer.raySpacing.ToString("F3");
        
        // Update lens parameters
        if (refractiveIndexSlider != null)
            refractiveIndexSlider.value = lensModel.n;
        if (refractiveIndexInput != null)
            refractiveIndexInput.text = lensModel.n.ToString("F3");
        
        if (thicknessSlider != null)
            thicknessSlider.value = lensModel.d;
        if (thicknessInput != null)
            thicknessInput.text = lensModel.d.ToString("F4");
        
        // R1 alone is set without notify, so a preset radius outside the slider range, such as the
        // float.MaxValue used by Plano-Convex, is clamped only on the slider and never written
        // back into lensModel.R1.
        if (r1Slider != null)
            r1Slider.SetValueWithoutNotify(lensModel.R1);
        if (r1Input != null)
            r1Input.text = lensModel.R1.ToString("F3");
        
        // This assignment can raise OnR2SliderChanged, which stores the slider's value in
        // lensModel.R2 and refreshes the focal length.
        if (r2Slider != null)
            r2Slider.value = lensModel.R2;
        if (r2Input != null)
            r2Input.text = lensModel.R2.ToString("F3");
        
        UpdateFocalLengthDisplay();
        UpdateLensTypeDisplay();
    }
    
    private void UpdateFocalLengthDisplay()
    {
        if (lensModel != null)
        {
            // Recomputes from the model's current n, R1, R2 and d before reading FocalLength, so
            // the readout never shows a value from before an edit.
            lensModel.RecalculateFocalLength();
            float f = lensModel.FocalLength;
            
            if (focalLengthDisplay != null)
            {
                // Shows the focal length with four decimals in metres and the model's Power with
                // two decimals, for example "f = 0.5000 m (2.00 D)".
                focalLengthDisplay.text = $"f = {f:F4} m ({lensModel.Power:F2} D)";
            }
            
            // Update focal length controls (if not linked)
            if (focalLengthSlider != null && !linkFocalLength)
                focalLengthSlider.value = f;
            // Assigning the focal slider's value raises OnFocalLengthSliderChanged; with linking
            // off, that handler only rewrites this same text field.
            if (focalLengthInput != null && !linkFocalLength)
                focalLengthInput.text = f.ToString("F4");
        }
    }
    
    private void UpdateFocalLengthFromRadii()
    {
        if (lensModel != null)
        {
            lensModel.RecalculateFocalLength();
            float f = lensModel.FocalLength;
            
            // Update focal length controls to show computed value
            if (focalLengthSlider != null)
                focalLengthSlider.SetValueWithoutNotify(f);
            if (focalLengthInput != null)
                focalLengthInput.text = f.ToString("F4");
            
            if (focalLengthDisplay != null)
            {
                focalLengthDisplay.text = $"f = {f:F4} m ({lensModel.Power:F2} D)";
            }
        }
    }
    
    private void UpdateR2Display()
    {
        if (lensModel != null)
        {
            // Run after SetFocalLengthAndUpdateR2 changes R2 in the model, so the R2 controls
            // follow the value derived from the requested focal length.
            if (r2Slider != null)
                r2Slider.value = lensModel.R2;
            if (r2Input != null)
                r2Input.text = lensModel.R2.ToString("F3");
        }
    }
    
    private void UpdateLensTypeDisplay()
    {
        if (lensModel != null && lensTypeDisplay != null)
        {
            lensTypeDisplay.text = $"Type: {lensModel.Type}";
        }
    }
    
    private void UpdatePlayPauseButton()
    {
        if (playPauseButton != null)
        {
            // Takes the first TMP_Text on the button or its children as its label, and leaves the
            // label alone if there is none.
            TMP_Text buttonText = playPauseButton.GetComponentInChildren<TMP_Text>();
            if (buttonText != null)
            {
                // The label names the action a click will perform: Play while paused, Pause while
                // running.
                buttonText.text = isPaused ? "Play" : "Pause";
            }
        }
    }
    
    #endregion
    
    private void Update()
    {
        // Update displays every frame if not paused
        if (!isPaused)
        {
            // Recalculates each frame so that lens changes made outside these controls still reach
            // the readout; while paused the readout updates only when a lens control changes.
            UpdateFocalLengthDisplay();
        }
    }
}

/// <summary>
/// Preset configuration for lens setups.
/// </summary>
[System.Serializable]
public class LensPreset
{
    /// <summary>
    /// Shown as the dropdown entry text. The remaining fields are copied as they are into the lens
    /// model and ray tracer by ApplyPreset.
    /// </summary>
    public string name;
    public float n;
    public float R1;
    public float R2;
    public float d;
    public int rayCount;
    public float raySpacing;
    public float angle;
}
