using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;


using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace _TALTANOR.Script.Physic.Chapter7Fluid
{
    /// <summary>
    /// Liquid column pressure solver, P = ρ g h, for a square-based or round jar; the dropdown
    /// picks pressure, height or density as the unknown.
    /// </summary>
    public class LiquidPressureSim : MonoBehaviour
    {
        // ================ INSPECTOR ================

        #region Anchors

        [Header("--- Anchors ---")]
        public Transform spawnAnchor; // Where the jar appears
        public Transform pourOrigin;  // The "Pipe" point above
        #endregion

        #region Jar Objects

        [Header("--- Jar Objects ---")]
        public Transform jarRectParent; // Rect Jar
        public Transform jarCylParent;  // Cyl Jar

        #endregion

        #region Liquid Visuals

        [Header("--- Liquid Visuals ---")]
        public Transform liquidVisual;      // The Fill Mesh
        public MeshFilter liquidMeshFilter;
        public Renderer liquidRenderer;
        public Mesh meshCube;
        public Mesh meshCylinder;

        #endregion

        #region Indicators & Text

        [Header("--- Indicators ---")]
        public Transform waterLevelIndicator; // The small arrow/ball on side
        public TMPro.TextMeshPro textIndicator; // Floating 3D Text near indicator

        #endregion
        
        #region Animation
        
        [Header("--- Animation ---")]
        public LineRenderer pourStream; // The line showing water falling
        public GameObject waterPourSpriteObj;
        
        #endregion

        #region Text Feedback

        [Header("--- 3D Labels ---")]
        public TMPro.TextMeshPro area3DText;

        #endregion

        #region Controls

        [Header("--- UI: Controls ---")]
        public Button btnRect;
        public Button btnCyl;
        public Button btnPour;
        public Button btnDrain;

        #endregion

        #region Dimensions

        [Header("--- UI: Dimensions ---")]
        public Slider sliderWidth;
        public Slider sliderHeight; // JarH
        public TMPro.TextMeshProUGUI dimValueText;

        #endregion

        #region Physics Inputs

        [Header("--- UI: Physics Inputs ---")]
        public TMPro.TMP_Dropdown calcModeDropdown;

        [Header("--- Sliders (Inputs/Outputs) ---")]
        public Slider sliderDensity;
        public TMPro.TMP_InputField inputDensity;

        public Slider sliderLiquidHeight;
        public TMPro.TMP_InputField inputLiquidHeight;

        public Slider sliderPressure;
        public TMPro.TMP_InputField inputPressure;

        #endregion

        #region Results

        [Header("--- Results ---")]
        public TMPro.TextMeshProUGUI resultText;
        public TMPro.TextMeshProUGUI statsText;

        #endregion

        #region Private Vars

        private int _currentShape;
        private float _jarHeight = 3f; // Glass Height
        private float _dimWidth = 1f;  // Diameter or Width
        /// <summary>
        /// Stays within 0 and the jar height wherever it is clamped.
        /// </summary>
        private float _liquidH;        // Current Level (Unknown if Finding H)
        /// <summary>
        /// Kept within 500..2000 kg/m³ by the slider range and by the clamp in the reverse solve.
        /// </summary>
        private float _density = 1000f; // Known if Finding H, Unknown if Finding Density

        // P = rho * g * h
        private float _pressure;
        private const float _g = 9.81f;
        
        private float _calculatedArea;
        private float _calculatedMass;
        private float _calculatedForce;

        #endregion

        // ================ ADDITIONAL FIELDS ================
        
        private bool _isAnimating = false;
        /// <summary>
        /// Guards against listener re-entry while code writes values; each setter must reset it.
        /// </summary>
        private bool _isUpdatingUI = false;
        
        /// <summary>
        /// Thickness of the glass jar base (for visual calculations)
        /// </summary>
        private const float GLASS_THICKNESS = 0.05f;
        
        /// <summary>
        /// Used for density 500 kg/m³; colorHighDensity is used for 2000, interpolated in between.
        /// </summary>
        public Color colorLowDensity = new Color(0.4f, 0.8f, 1.0f, 0.8f); // Light Blue
        public Color colorHighDensity = new Color(0.1f, 0.1f, 0.6f, 0.9f); // Dark Blue
        
        // ================ ADDITIONAL INSPECTOR FIELDS ================

        [Header("--- Hold Pour/Drain Settings ---")]
        public float pourRateMetersPerSecond = 0.8f; // how fast height increases while holding
        public float drainRateMetersPerSecond = 0.8f;

        // Internal states for holding
        private bool _holdPour;
        private bool _holdDrain;

        // ================ ADDITIONAL METHODS ================

        // Attach these to EventTrigger PointerDown/PointerUp
        public void OnPourPointerDown()
        {
            _holdPour = true;
            _holdDrain = false;
            StartHoldFx(filling: true);
        }

        public void OnPourPointerUp()
        {
            _holdPour = false;
            StopHoldFx();
        }

        public void OnDrainPointerDown()
        {
            _holdDrain = true;
            _holdPour = false;
            StartHoldFx(filling: false);
        }

        public void OnDrainPointerUp()
        {
            _holdDrain = false;
            StopHoldFx();
        }
        
        // ---------------- Lifecycle ----------------

        private void Start()
        {
            // fallback
            if (spawnAnchor == null) spawnAnchor = transform;

            // Sliders Range setup
            SetupSlider(sliderWidth, 0.5f, 3f);
            SetupSlider(sliderHeight, 1f, 5f);
            SetupSlider(sliderDensity, 500f, 2000f);
            // Its maximum follows the jar height once the height slider moves.
            SetupSlider(sliderLiquidHeight, 0f, 5f);
            SetupSlider(sliderPressure, 0f, 50000f); // High range for PA

            // Hide pour stream initially
            if (pourStream != null) pourStream.enabled = false;
            if (waterPourSpriteObj != null) waterPourSpriteObj.SetActive(false);

            // Listeners
            btnRect.onClick.AddListener(() => SetShape(0));
            btnCyl.onClick.AddListener(() => SetShape(1));

            sliderWidth.onValueChanged.AddListener(v =>
            {
                _dimWidth = v;
                UpdateGeometry();
                Solve();
            });
            sliderHeight.onValueChanged.AddListener(v =>
            {
                _jarHeight = v;
                // Keeps the height slider within the jar; an existing level above the new top is
                // not clamped here.
                sliderLiquidHeight.maxValue = _jarHeight;
                UpdateGeometry();
                Solve();
            });

            // Bind inputs and sliders properly
            BindSliderInput(sliderDensity, inputDensity, v =>
            {
                // Finding density makes this slider an output, so slider changes written by the
                // solver are ignored here.
                if (calcModeDropdown.value == 2) return; // Don't manually update if finding density
                _density = v;
                UpdateLiquidColor();
                Solve();
            }, format: "F0");

            BindSliderInput(sliderLiquidHeight, inputLiquidHeight, v =>
            {
                if (calcModeDropdown.value == 1) return; // Don't manually update if finding height
                // A typed value above the jar is stored at the jar height: 4 m in a 3 m jar
                // becomes 3 m.
                _liquidH = Mathf.Clamp(v, 0, _jarHeight);
                UpdateGeometry();
                Solve();
            }, format: "F2");

            BindSliderInput(sliderPressure, inputPressure, v =>
            {
                if (calcModeDropdown.value == 0) return; // Don't manually update if finding pressure
                _pressure = v;
                // Pressure is an input only in Find Height and Find Density, so the solve goes
                // backwards.
                SolveReverse(); // Solves for current "Unknown" (Height or Density)
            }, format: "F0");

            // Mode Dropdown Listener
            calcModeDropdown.onValueChanged.AddListener(v => 
            {
                UpdateUIState();
                Solve();
            });

            // Defaults
            SetShape(0);
            // Set after SetShape, so the first geometry and stats use an empty jar.
            _liquidH = 0f;
            UpdateUIState();
            UpdateGeometry();
        }
        
        /// <summary>
        /// Runs on the physics tick; Time.deltaTime there returns the fixed step, so pour speed in
        /// metres per second is kept.
        /// </summary>
        private void FixedUpdate()
        {
            // Update Text Pos
            if (area3DText && spawnAnchor)
            {
                // Position next to the jar (offset width/2 + some padding)
                Vector3 pos = spawnAnchor.position;
                // Places the label 0.6 beyond the jar's outer side.
                pos.x += (_dimWidth / 2f) + 0.6f; 
                pos.y += 0.2f; // Slightly above ground
                area3DText.transform.position = pos;
                
                area3DText.text = $"Area (A)\n{_calculatedArea:F2} m²";
            }

            // Hold pour behavior
            if (_holdPour)
            {
                // At 0.8 m/s a 3 m jar fills from empty in about 3.75 s.
                _liquidH += pourRateMetersPerSecond * Time.deltaTime;
                _liquidH = Mathf.Clamp(_liquidH, 0f, _jarHeight);
                UpdateGeometry();

                // Reflect updates into the numeric display
                UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH);

                // Update pressure per tick
                _pressure = _density * _g * _liquidH;
                UpdateInputSafe(inputPressure, sliderPressure, _pressure);

                // If UI is set to "Find Pressure", full Solve to update results
                if (calcModeDropdown.value == 0)
                {
                    Solve();
                }
                else
                {
                    // Otherwise compute derived stats only
                    CalculateStats();
                }

                // Update pour stream
                if (pourStream != null && pourOrigin != null)
                {
                    pourStream.SetPosition(0, pourOrigin.position);
                    // Stop visually at current fill surface
                    float fillTopY = spawnAnchor.position.y + GLASS_THICKNESS + _liquidH;
                    // The stream ends at the current liquid surface, not the jar bottom.
                    pourStream.SetPosition(1, new Vector3(spawnAnchor.position.x, fillTopY, spawnAnchor.position.z));
                }
            }
            else if (_holdDrain)
            {
                _liquidH -= drainRateMetersPerSecond * Time.deltaTime;
                _liquidH = Mathf.Clamp(_liquidH, 0f, _jarHeight);
                UpdateGeometry();

                UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH);
                _pressure = _density * _g * _liquidH;
                UpdateInputSafe(inputPressure, sliderPressure, _pressure);

                // Draining leaves the stream hidden, as StartHoldFx shows it only when filling.
                if (calcModeDropdown.value == 0) Solve();
                else CalculateStats();
            }
        }

        // ================ HELPERS ================

        private void UpdateGeometry()
        {
            // Apply Shape
            if (jarRectParent != null) jarRectParent.gameObject.SetActive(_currentShape == 0);
            if (jarCylParent != null) jarCylParent.gameObject.SetActive(_currentShape == 1);

            // Jar meshes are centered, so shift Y up by H/2 for it to sit on the ground.
            Vector3 rootPos = spawnAnchor.position;
            // Jar meshes are centred, so raising by half the height puts the jar bottom on the
            // anchor: a 3 m jar is centred 1.5 m up.
            rootPos.y += _jarHeight / 2f;

            // -- Geometry Logic ---
            float finalArea = 0;

            if (_currentShape == 0) // RECT (Cube)
            {
                // The rectangle jar uses width for both sides, so its base is square: 2 m gives 4
                // m².
                finalArea = _dimWidth * _dimWidth; // W * D
                
                jarRectParent.localScale = new Vector3(_dimWidth, _jarHeight, _dimWidth);
                jarRectParent.position = rootPos;
                liquidMeshFilter.mesh = meshCube;
            }
            else // CYLINDER
            {
                // Area = pi * r^2
                float r = _dimWidth / 2f;
                // A width of 2 m is a diameter, so r = 1 and the area ≈ 3.14 m².
                finalArea = Mathf.PI * r * r;
                
                // The built-in cylinder is 2 units tall, hence half the height as Y scale.
                jarCylParent.localScale = new Vector3(_dimWidth, _jarHeight / 2f, _dimWidth); // Unity Cylinder default height is 2 (radius 0.5)
                jarCylParent.position = rootPos;
                liquidMeshFilter.mesh = meshCylinder;
            }

            // Physics uses the outer width, while the liquid drawn below is 90% as wide.
            _calculatedArea = finalArea;

            // --- Liquid Logic ---
            float innerW = _dimWidth * 0.9f; // Slightly smaller than glass outside
            
            // The liquid mesh is centred, so half its height above the base puts its bottom on the
            // glass floor.
            float yOffset = GLASS_THICKNESS + (_liquidH / 2f);
            
            // Liquid Visual Position relative to World
            Vector3 liqPos = spawnAnchor.position;
            liqPos.y += yOffset;
            
            // Liquid Scale depends on the unit shape (Cube height 1, Cylinder height 2)
            if (_currentShape == 0)
                liquidVisual.localScale = new Vector3(innerW, _liquidH, innerW);
            else
                liquidVisual.localScale = new Vector3(innerW, _liquidH / 2f, innerW);
            
            // Position
            liquidVisual.position = liqPos;

            // Update Indicator
            if (waterLevelIndicator)
            {
                float indicY = (spawnAnchor.position.y + GLASS_THICKNESS + _liquidH);
                // Position on the side, visible to camera
                float sideX = spawnAnchor.position.x + (_dimWidth / 2f) + 0.2f;
                waterLevelIndicator.position = new Vector3(sideX, indicY, spawnAnchor.position.z);
            }

            // Update Text (liters in the jar)
            if(textIndicator)
            {
                // Liters = Area(m2) * Height(m) * 1000
                float volM3 = _calculatedArea * _liquidH;
                // 1 m³ = 1000 L: 4 m² at 0.5 m holds 2 m³, shown as 2000 L.
                float liters = volM3 * 1000f;
                textIndicator.text = $"{liters:F0} L\n({_liquidH:F2}m)"; 
            }

            dimValueText.text = $"Width: {_dimWidth:F1}m | Jar H: {_jarHeight:F1}m";
        }

        private void UpdateLiquidColor()
        {
            // Lerp Color based on Density (500 - 2000)
            if(liquidRenderer)
            {
                 // Normalize 500..2000 -> 0..1
                 float t = Mathf.InverseLerp(500f, 2000f, _density);
                 liquidRenderer.material.color = Color.Lerp(colorLowDensity, colorHighDensity, t);
            }
        }

        private void Solve()
        {
            // Pressure = Density * g * Height
            
            // Calculate Pressure fully
            if (calcModeDropdown.value == 0) // Find P (Height & Rho known)
            {
                // Example: water at 1000 kg/m³ and 2 m gives 1000 × 9.81 × 2 = 19620 Pa.
                _pressure = _density * _g * _liquidH;
                UpdateInputSafe(inputPressure, sliderPressure, _pressure);
                resultText.text = $"Pressure = {_pressure:F0} Pa";
            }
            
            CalculateStats();
        }

        private void SolveReverse()
        {
            // Inputs: P and Rho or Height
            if (calcModeDropdown.value == 1) // Find Height h = P / (rho * g)
            {
                 // Guards against dividing by zero; the slider minimum of 500 keeps density
                 // positive.
                 if (_density > 0)
                 {
                     float newH = _pressure / (_density * _g);
                     // A pressure needing more height than the jar has shows a full jar, so P and
                     // ρ g h no longer match.
                     _liquidH = Mathf.Clamp(newH, 0, _jarHeight);
                     
                     UpdateGeometry();
                     UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH);
                     resultText.text = $"Height = {_liquidH:F2} m";
                 }
            }
            else if (calcModeDropdown.value == 2) // Find Density rho = P / (g * h)
            {
                 // A near-empty jar leaves density unchanged instead of dividing by almost zero.
                 if (_liquidH > 0.01f)
                 {
                     float newRho = _pressure / (_g * _liquidH);
                     // 19620 Pa at 1 m gives 2000 kg/m³; values beyond the range are held at 500
                     // or 2000.
                     _density = Mathf.Clamp(newRho, 500, 2000);
                     
                     UpdateLiquidColor();
                     UpdateInputSafe(inputDensity, sliderDensity, _density);
                     resultText.text = $"Density = {_density:F0} kg/m³";
                 }
            }
            
            CalculateStats();
        }

        private void CalculateStats()
        {
           // Volume
           float vol = _calculatedArea * _liquidH;
           _calculatedMass = _density * vol;
           // Force on the base equals the liquid weight, ρ g h A, which matches pressure times
           // area for straight-sided jars.
           _calculatedForce = _calculatedMass * _g;
           
           statsText.text = $"Density: {_density:F0} | Height: {_liquidH:F2}m\nForce on Base: {_calculatedForce:F0}N";
        }

        private void SetShape(int shapeIndex)
        {
            _currentShape = shapeIndex;
            UpdateGeometry();
            Solve();
        }

        /// <summary>
        /// Animates a 0.5 m level step over one second and locks the buttons until it ends.
        /// </summary>
        private IEnumerator WaterAnimRoutine(bool filling)
        {
            _isAnimating = true;
            btnPour.interactable = false;
            btnDrain.interactable = false;

            // Show stream if filling
            if (filling && pourStream != null) pourStream.enabled = true;
            if (filling && waterPourSpriteObj != null) waterPourSpriteObj.SetActive(true);

            float step = 0.5f; // Chunk size
            
            // The step stops at the jar top or the empty base, so a near-full jar rises less than
            // 0.5 m.
            float targetH = filling ? Mathf.Min(_liquidH + step, _jarHeight) : Mathf.Max(_liquidH - step, 0f);
            float startH = _liquidH;
            
            // Duration-based animation for smoothness
            float duration = 1.0f; 
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // The last frame can push t above 1; Mathf.Lerp clamps it, so the level ends
                // exactly on target.
                float t = elapsed / duration;
                _liquidH = Mathf.Lerp(startH, targetH, t);
                
                UpdateGeometry();
                UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH);
                
                // Update numeric outputs during animation
                if (calcModeDropdown.value == 0) // Find Pressure
                {
                    Solve();
                }
                else if (calcModeDropdown.value == 1) // Find Height
                {
                   // Pressure = Density * g * CurrentHeight
                   _pressure = _density * _g * _liquidH;
                   UpdateInputSafe(inputPressure, sliderPressure, _pressure);
                }

                // Stream positioning
                if (filling && pourStream != null && pourOrigin != null)
                {
                    // Update Stream End to interpolated height
                    pourStream.SetPosition(0, pourOrigin.position);
                    float fillTopY = spawnAnchor.position.y + GLASS_THICKNESS + _liquidH;
                    pourStream.SetPosition(1, new Vector3(spawnAnchor.position.x, fillTopY, spawnAnchor.position.z));
                }

                yield return null;
            }

            if (pourStream != null) pourStream.enabled = false;
            if (waterPourSpriteObj != null) waterPourSpriteObj.SetActive(false);
            
            _isAnimating = false;
            btnPour.interactable = true;
            btnDrain.interactable = true;
        }
        
        private void UpdateUIState()
        {
            // 0: Find Pressure -> Pressure is Output. Disable Pressure Slider.
            // 1: Find Height -> Height is Output. Disable Height Slider & Pour/Drain buttons.
            // 2: Find Density -> Density is Output. Disable Density Slider.
            
            int mode = calcModeDropdown.value;
            // Toggling interactable does not change values; the flag is raised for consistency
            // with other UI writes.
            _isUpdatingUI = true;
            
            sliderPressure.interactable = (mode != 0); inputPressure.interactable = (mode != 0);
            sliderLiquidHeight.interactable = (mode != 1); inputLiquidHeight.interactable = (mode != 1);
            
            // Pour and drain change the height, which in Find Height mode is the output.
            btnPour.interactable = (mode != 1);
            btnDrain.interactable = (mode != 1);

            sliderDensity.interactable = (mode != 2); inputDensity.interactable = (mode != 2);
            
            _isUpdatingUI = false;
        }

        // ================ UI HELPERS ================
        
        private void SetupSlider(Slider s, float min, float max) {
            if(s) { s.minValue = min; s.maxValue = max; }
        }
        
        private void UpdateInputSafe(TMPro.TMP_InputField input, Slider slider, float value)
        {
            _isUpdatingUI = true; 
            // Grows the range by 20% above an out-of-range value; the range never shrinks.
            if (value > slider.maxValue) slider.maxValue = value * 1.2f; // Dynamic Scale
            if(float.IsNaN(value)) value = 0;
            slider.value = value;
            // F0 drops decimals, so a 0.75 m height shows as "1" in its field.
            input.text = value.ToString("F0");
            _isUpdatingUI = false;
        }
        
        // Bidirectional helper that sets up slider.onValueChanged and input.onValueChanged to:
        // - set input.text when slider changes
        // - clamp and set slider.value when input changes
        private void BindSliderInput(Slider slider, TMPro.TMP_InputField input, Action<float> onChanged, string format = "F0")
        {
            if (slider == null || input == null) return;

            // Slider -> Input
            slider.onValueChanged.AddListener(v =>
            {
                if (_isUpdatingUI) return;
                // Raised around the callback so the value writes it triggers do not feed back into
                // this pair.
                _isUpdatingUI = true;
                // update input text without invoking its onValueChanged
                input.SetTextWithoutNotify(v.ToString(format));
                onChanged?.Invoke(v);
                _isUpdatingUI = false;
            });

            // Input -> Slider
            input.onValueChanged.AddListener(txt =>
            {
                if (_isUpdatingUI) return;
                if (float.TryParse(txt, out float val))
                {
                    // Clamp to slider range
                    val = Mathf.Clamp(val, slider.minValue, slider.maxValue);
                    _isUpdatingUI = true;
                    slider.SetValueWithoutNotify(val);
                    onChanged?.Invoke(val);
                    _isUpdatingUI = false;
                }
            });
        }

        private void StartHoldFx(bool filling)
        {
            if (filling)
            {
                if (pourStream != null) pourStream.enabled = true;
                if (waterPourSpriteObj != null) waterPourSpriteObj.SetActive(true);
            }
        }

        private void StopHoldFx()
        {
            if (pourStream != null) pourStream.enabled = false;
            if (waterPourSpriteObj != null) waterPourSpriteObj.SetActive(false);
        }
        
    }
}
