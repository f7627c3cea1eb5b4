/*
 * Solves the pressure relation P = F / A for whichever quantity the mode dropdown marks as
 * unknown. Force and mass are linked through gravity, and area comes from a square, rectangle or
 * circle footprint. Every slider/input pair feeds one callback that updates the shared fields and
 * calls Solve. Solve computes the unknown and writes it back through UpdateInputSafe, while the
 * _isUpdatingUI flag stops those write-backs from firing the listeners again. Each frame, Update
 * reshapes the weight object from the dimensions and mass and tints the floor by pressure.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace _TALTANOR.Script.Physic.Chapter5Pressure
{
    /// <summary>
    /// Every handler writes its field before calling Solve, so the fields below always hold the
    /// latest inputs when it runs.
    /// </summary>
    public class PressurePhysicsSim : MonoBehaviour
    {
        [Header("--- 3D Objects ---")]
        public Transform weightObject;      // The object sitting on the sponge
        public Transform contactSurface;    // Where the object touches
        public MeshFilter objectMeshFilter; // To swap Cube/Cylinder
        public Renderer floorRenderer;      // For color feedback
        
        [Header("--- Meshes (Assign in Inspector) ---")]
        public Mesh meshCube;               // Large Cube
        public Mesh meshCylinder;           // Tall Cylinder

        [Header("--- Text Feedback ---")]
        public TMPro.TextMeshProUGUI resultText;
        public TMPro.TextMeshProUGUI formulaText;
        
        [Header("--- Dropdowns ---")]
        public TMPro.TMP_Dropdown shapeDropdown;
        public TMPro.TMP_Dropdown calcModeDropdown;

        [Header("--- Sliders & Inputs ---")]
        // Pressure
        public Slider sliderPressure;
        public TMPro.TMP_InputField inputPressure;
        public GameObject groupPressure;
        
        // Force / Mass
        public Slider sliderForce;
        public TMPro.TMP_InputField inputForce;
        public Slider sliderMass;
        public TMPro.TMP_InputField inputMass;
        public GameObject groupForceMass;
        
        // Area (Primary)
        public GameObject groupArea;
        public TMPro.TextMeshProUGUI areaValueText; // Display Area m^2
        public Slider sliderArea;
        public TMPro.TMP_InputField inputArea;
        
        [Header("--- Dimension Sub-Sliders ---")]
        public GameObject groupDim1;
        public TMPro.TextMeshProUGUI labelDim1; 
        public Slider sliderDim1;
        public TMPro.TMP_InputField inputDim1; 

        [Header("--- Dimension Sub-Sliders 2 ---")]
        public GameObject groupDim2;
        public TMPro.TextMeshProUGUI labelDim2; // e.g. Width
        public Slider sliderDim2;
        public TMPro.TMP_InputField inputDim2;

        // -- Internal State --
        private float _d1 = 1f; // Dim1
        /// <summary>
        /// Read only by the rectangle shape as its width; the square and the circle use _d1 alone,
        /// as side or radius.
        /// </summary>
        private float _d2 = 1f; // Dim2
        /// <summary>
        /// Links force and mass both ways (F = m × g, m = F / g); for example, 10 kg gives 98.1 N.
        /// </summary>
        private float _g = 9.81f;

        // Current Physics State
        private float _P; // Pa
        /// <summary>
        /// _F and _m are kept in step: each place that changes one recomputes the other from _g.
        /// </summary>
        private float _F; // N
        private float _m; // kg
        /// <summary>
        /// Set from the dimensions by CalculateAreaFromDims, from the area controls, or by Solve in
        /// Find Area mode.
        /// </summary>
        private float _A; // Area m^2

        /// <summary>
        /// Re-entrancy guard: while it is true, the bidirectional listeners and Solve return at
        /// once, so values written back by code don't start another solve.
        /// </summary>
        private bool _isUpdatingUI = false;

        /// <summary>
        /// Ranges are set before listeners exist. The closing OnShapeChanged and OnModeChanged
        /// calls run after every listener is attached; with both dimensions at 1, the square gives
        /// A = 1 m², and with no force yet, P = 0.
        /// </summary>
        private void Start()
        {
            // 1. Setup Sliders
            SetupSliderRange(sliderPressure, 0, 5000); 
            SetupSliderRange(sliderForce, 0, 1000);
            SetupSliderRange(sliderMass, 0.1f, 100f);
            SetupSliderRange(sliderArea, 0.1f, 10f);
            SetupSliderRange(sliderDim1, 0.1f, 5f);
            SetupSliderRange(sliderDim2, 0.1f, 5f);

            // 2. Listeners
            shapeDropdown.onValueChanged.AddListener(OnShapeChanged);
            calcModeDropdown.onValueChanged.AddListener(OnModeChanged);

            // Bidirectional Listeners
            SetupBidirectional(inputPressure, sliderPressure, (val) => {
                _P = val;
                Solve();
            });
            
            // The derived mass is written under the guard, so the mass listener doesn't fire back
            // and recompute force.
            SetupBidirectional(inputForce, sliderForce, (val) => {
                _F = val;
                _m = _F / _g;
                UpdateMassUIFromForce();
                Solve();
            });

            SetupBidirectional(inputMass, sliderMass, (val) => {
                _m = val;
                _F = _m * _g;
                UpdateForceUIFromMass();
                Solve();
            });
            
            // Area Input
            SetupBidirectional(inputArea, sliderArea, (val) => {
                _A = val;
                Solve();
            });

            // Dims Input
            SetupBidirectional(inputDim1, sliderDim1, (val) => {
                _d1 = val;
                // The area is recomputed before Solve so that the new dimension is used.
                CalculateAreaFromDims();
                Solve();
            });

            SetupBidirectional(inputDim2, sliderDim2, (val) => {
                _d2 = val;
                CalculateAreaFromDims();
                Solve(); 
            });

            // Init
            OnShapeChanged(0);
            OnModeChanged(0);
        }
        
        private void Update()
        {
             UpdateObjectVisuals();
             
             // Update Floor Color based on Pressure Severity (Visual Feedback)
             float t = Mathf.Clamp01(_P / 2000f); // 2000 Pa max visual threshold
             Color c = Color.Lerp(Color.green, Color.red, t);
             if(floorRenderer) floorRenderer.material.color = c;
        }

        // --- LOGIC ---

        private void CalculateAreaFromDims()
        {
            int mode = shapeDropdown.value; // 0=Square, 1=Rect, 2=Cylinder
            
            // An index outside 0–2 leaves _A unchanged.
            switch (mode)
            {
                case 0: // Square: s*s
                    _A = _d1 * _d1;
                    break;
                case 1: // Rect: l*w
                    _A = _d1 * _d2; // d1=L, d2=W
                    break;
                case 2: // Circle: pi*r^2
                    _A = Mathf.PI * _d1 * _d1; // d1=R
                    break;
            }
            
            areaValueText.text = $"Area: {_A:F2} m²";
            
            // Only update inputs if we are NOT in Calc Area mode (to prevent infinite loop or override)
            if (calcModeDropdown.value != 3) 
            {
                 UpdateInputSafe(inputArea, sliderArea, _A);
            }
        }

        private void Solve()
        {
            // Returns while code is writing values back, so a write from UpdateInputSafe can't
            // start a nested solve.
            if (_isUpdatingUI) return;
            
            int mode = calcModeDropdown.value;
            // 0 = P (Find Pressure)
            // 1 = F (Find Force)
            // 2 = m (Find Mass)
            // 3 = A (Find Area)

            switch (mode)
            {
                case 0: // Calc Pressure (Find P)
                    // At 0.001 m² or less, nothing is updated and the previous result text stays
                    // on screen.
                    if (_A > 0.001f) // Avoid zero division
                    {
                        _P = _F / _A;
                        UpdateInputSafe(inputPressure, sliderPressure, _P);
                        
                        resultText.text = $"Pressure = {_P:F1} Pa";
                        formulaText.text = $"P = {_F:F0}N / {_A:F2}m²";
                    }
                    break;

                case 1: // Calc Force (Find F)
                    // Modes 1 and 2 compute the same F and m and differ only in which control is
                    // filled first and what is reported. For example, P = 500 Pa and A = 2 m² give
                    // F = 1000 N and m ≈ 101.94 kg.
                    _F = _P * _A;
                    _m = _F / _g;
                    
                    UpdateInputSafe(inputForce, sliderForce, _F);
                    UpdateMassUIFromForce();

                    resultText.text = $"Force = {_F:F1} N";
                    formulaText.text = $"F = {_P:F0}Pa × {_A:F2}m²";
                    break;

                case 2: // Calc Mass (Find M)
                    _F = _P * _A;
                    _m = _F / _g; 
                    
                    UpdateInputSafe(inputMass, sliderMass, _m);
                    UpdateForceUIFromMass();

                    resultText.text = $"Mass = {_m:F2} kg";
                    formulaText.text = $"m = ({_P:F0} × {_A:F2}) / 9.8";
                    break;
                    
                case 3: // Calc Area (Find A)
                    // With P at or below 0.001 Pa, the area and the dimensions keep their previous
                    // values.
                    if (_P > 0.001f)
                    {
                        _A = _F / _P;
                        UpdateInputSafe(inputArea, sliderArea, _A);
                        areaValueText.text = $"Req Area: {_A:F2} m²";
                        
                        resultText.text = $"Area = {_A:F2} m²";
                        formulaText.text = $"A = {_F:F0}N / {_P:F0}Pa";

                        // Reverse Solve: Set Sliders based on Area
                        int shape = shapeDropdown.value;
                        // Dimensions are back-solved so the visual object matches the required
                        // area: A = 4 m² gives a square side of 2, and A = π gives a circle radius
                        // of 1.
                        if (shape == 0) // Square: A = s^2 -> s = sqrt(A)
                        {
                            _d1 = Mathf.Sqrt(_A);
                            UpdateInputSafe(inputDim1, sliderDim1, _d1);
                        }
                        else if (shape == 1) // Rect: A = l*w
                        {
                             // A rectangle has no single answer, so both sides get √A; A = 2 gives
                             // about 1.41 × 1.41.
                             _d2 = Mathf.Sqrt(_A); // Make it square
                             _d1 = _d2;
                             
                             UpdateInputSafe(inputDim1, sliderDim1, _d1);
                             UpdateInputSafe(inputDim2, sliderDim2, _d2);
                        }
                        else if (shape == 2) // Circle: A = pi*r^2 -> r = sqrt(A/pi)
                        {
                            _d1 = Mathf.Sqrt(_A / Mathf.PI);
                            UpdateInputSafe(inputDim1, sliderDim1, _d1);
                        }
                    }
                    break;
            }
        }
        
        private void UpdateObjectVisuals()
        {
            if (!weightObject) return;
            
            int shape = shapeDropdown.value;
            
            // Mesh Swapping
            if (shape == 2) objectMeshFilter.mesh = meshCylinder;
            else objectMeshFilter.mesh = meshCube;
            
            // Scaling
            Vector3 scale = Vector3.one;
            // For example, 10 kg gives 0.5 + 0.5 = 1.0; the object's local Y position below is set
            // to this same value.
            float thickness = 0.5f + (_m / 20f); // 0.5 + m/20

            switch (shape)
            {
                case 0: // Square (s)
                    scale = new Vector3(_d1, thickness, _d1);
                    break;
                case 1: // Rect (L, W)
                    scale = new Vector3(_d1, thickness, _d2);
                    break;
                case 2: // Circle (R)
                    scale = new Vector3(_d1 * 2f, thickness, _d1 * 2f); // d1 is Radius so x2 for diameter
                    break;
            }
            
            weightObject.localScale = scale;
            weightObject.localPosition = new Vector3(0, thickness, 0);
        }
        
        // --- UI CALLBACKS ---

        private void OnShapeChanged(int shapeIndex)
        {
            // Dim1 is shown for every shape and Dim2 only for the rectangle. The area is then
            // recomputed with the new formula before solving.
            groupDim1.SetActive(true);
            groupDim2.SetActive(false);

            switch(shapeIndex)
            {
                case 0: // Square
                    labelDim1.text = "Side (s)";
                    break;
                case 1: // Rect
                    labelDim1.text = "Length (l)";
                    groupDim2.SetActive(true); 
                    labelDim2.text = "Width (w)";
                    break;
                case 2: // Circle
                    labelDim1.text = "Radius (r)";
                    break;
            }
            
            CalculateAreaFromDims();
            Solve();
        }

        private void OnModeChanged(int mode)
        {
            // The guard stays on while placeholder texts are written, so those edits never reach
            // the value callbacks. It is cleared before the final Solve, which would otherwise
            // return immediately.
            _isUpdatingUI = true;
            
            // Reset interactability
            SetInteractable(groupPressure, true);
            SetInteractable(groupForceMass, true);
            
            SetInteractable(groupDim1, true);
            SetInteractable(groupDim2, true);
            
            // Area slider only displays the area
            sliderArea.interactable = false;

            // Disable inputs based on target
            switch(mode)
            {
                // Each case locks the controls of the unknown and shows a placeholder; Solve fills
                // in the value afterwards.
                case 0: // Find P (Need F, A)
                    SetInteractable(groupPressure, false);
                    inputPressure.text = "?";
                    break;
                case 1: // Find F (Need P, A)
                    SetInteractable(groupForceMass, false);
                    inputForce.text = "?"; inputMass.text = "?";
                    break;
                case 2: // Find M (Need P, A)
                    SetInteractable(groupForceMass, false);
                    inputForce.text = "?"; inputMass.text = "?";
                    break;
                case 3: // Find A (Need F, P)
                    // The dimensions are locked because Solve sets them from the required area.
                    SetInteractable(groupDim1, false);
                    SetInteractable(groupDim2, false);
                    sliderArea.interactable = false; // Re-locking it
                    
                    inputArea.text = "?";
                    // Shape stays active to define target geometry
                    inputDim1.text = "-"; inputDim2.text = "-";
                    break;
            }
            
            _isUpdatingUI = false;
            Solve();
        }

        private void UpdateMassUIFromForce()
        {
            UpdateInputSafe(inputMass, sliderMass, _m);
        }

        private void UpdateForceUIFromMass()
        {
             UpdateInputSafe(inputForce, sliderForce, _F);
        }

        /// <summary>
        /// A group without a CanvasGroup is left as is; a locked group is drawn at half opacity.
        /// </summary>
        private void SetInteractable(GameObject group, bool state)
        {
            CanvasGroup cg = group.GetComponent<CanvasGroup>();
            if(cg) 
            {
                cg.interactable = state;
                cg.alpha = state ? 1.0f : 0.5f;
            }
        }

        /// <summary>
        /// Writes a computed value into a slider/input pair under the guard. NaN or infinity
        /// becomes 0. A value above the maximum raises the maximum to 1.5 times that value, so 6000
        /// Pa on a 5000 max gives 9000. The guard is cleared on exit whatever its prior state.
        /// </summary>
        private void UpdateInputSafe(TMPro.TMP_InputField input, Slider slider, float value)
        {
            _isUpdatingUI = true;
            
            // Handle NaN/Inf safety
            if (float.IsNaN(value) || float.IsInfinity(value)) value = 0f;

            // Dynamic Slider Max Check
            if (value > slider.maxValue) 
            {
                // Expand by 50%
                slider.maxValue = value * 1.5f; 
            }
            
            slider.value = value;
            input.text = value.ToString("F2");
            _isUpdatingUI = false;
        }

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (s == null) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Links a slider and an input to one callback. A slider move writes formatted text unless
        /// the field has focus, so typing isn't overwritten mid-edit.
        /// </summary>
        private void SetupBidirectional(TMPro.TMP_InputField input, Slider slider, System.Action<float> onValueChange)
        {
            slider.onValueChanged.AddListener((val) => {
                if(_isUpdatingUI) return;
                onValueChange(val);
                if(!input.isFocused) input.text = val.ToString("F2");
            });
            
            input.onValueChanged.AddListener((text) => {
                if(_isUpdatingUI) return;
                // Text that doesn't parse, such as "?" or an empty field, is ignored. Assigning
                // slider.value raises the slider listener when the value changes, so the callback
                // can run again with the slider's in-range value.
                if(float.TryParse(text, out float val))
                {
                    onValueChange(val);
                    slider.value = val;
                }
            });
        }
    }
}
