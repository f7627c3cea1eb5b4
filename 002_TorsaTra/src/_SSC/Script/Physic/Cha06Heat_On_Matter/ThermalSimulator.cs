/*
 * Lets the user solve the linear expansion relation l2 = l1(1 + αΔθ) for one chosen unknown, and
 * shows the rod, the numbers and the formula. The mode dropdown chooses which variable is
 * computed, locks its controls, hides some helper objects and shows the matching formula object.
 * Slider and input edits store a value and call CalculatePhysics. That method solves for the
 * unknown, pushes all six values back to the controls, rescales and recolours the rod and rewrites
 * the TEXDraw formula text. _isUpdatingUI keeps the control writes made in SyncUI from re-entering
 * OnUIChange.
 */
using System;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using _TALTANOR.Script.Physic.Cha06Heat_On_Matter;

namespace _SSC.Script.Physic.Cha06Heat_On_Matter
{
    public class ThermalSimulator : MonoBehaviour
    {
        [Header("3D Objects")]
        public Transform rodPivot; // For scaling/tilt
        public MeshRenderer rodRenderer;

        [Header("New Visualizers")]
        public AtomicVibration atomicScript;
        public MicroscopeView microscopeView;

        [Header("Dropdowns")]
        public TMP_Dropdown modeDropdown;

        [Header("UI Controls (Slider + Input)")]
        public Slider slider_L1;
        public TMP_InputField input_L1;
        public Slider slider_L2;
        public TMP_InputField input_L2;
        public Slider slider_dL;
        public TMP_InputField input_dL;
        public Slider slider_T1;
        public TMP_InputField input_T1;
        public Slider slider_T2;
        public TMP_InputField input_T2;
        public Slider slider_dT;
        public TMP_InputField input_dT;

        [Header("Formula Display")]
        public TEXDraw mathText;
        public TEXDraw totalText;


        [Header("Color")]
        [SerializeField] private Color coldColor = new(0.2f, 0.2f, 0.5f);
        [SerializeField] private Color hotColor = new(1f, 0.2f, 0.2f);

        [Header("UI")]
        [SerializeField] private GameObject[] objects;

        [Header("Formula Setup")]
        [SerializeField] private GameObject[] formulas;

        // Physics Data
        private float _l1 = 50f; // L1m
        private float _l2 = 50f; // L2m
        private float _t1 = 20f; // θ1°C
        private float _t2 = 100f; // θ2°C
        /// <summary>
        /// CalculatePhysics recomputes _dl in every mode, so this starting value is replaced by the
        /// first solve in Start.
        /// </summary>
        private float _dl = 0f;
        private float _dt = 80f;
        private const float _alpha = 0.000011f; // Coefficient of linear thermal expansion

        /// <summary>
        /// Written into every formula string, so it has to match _alpha for the shown steps to
        /// agree with the computed results.
        /// </summary>
        private readonly string _alphaStr = "0.000011";
        private string _resultText = "";
        private string _totalText = "";
        /// <summary>
        /// Share of _dl added to the displayed rod length in UpdateVisuals.
        /// </summary>
        private float _exaggeration = 0.5f;
        private bool _isUpdatingUI;
        private int _fontsize;

        // Modes for switch expression
        private enum CalcMode
        {
            /// <summary>
            /// This order must match the mode dropdown options and the formulas array, because both
            /// are indexed by the enum's integer value.
            /// </summary>
            Find_L2,
            Find_dL,
            Find_L1,
            Find_T2,
            Find_T1,
            Find_dT
        }

        private CalcMode _currentMode;

        private void Start()
        {
            SetupListeners();
            // Runs the first solve so the controls and the rod show the default values before any
            // input.
            OnModeChanged();
        }

        private void SetupListeners()
        {
            modeDropdown.onValueChanged.AddListener(_ => OnModeChanged());
            slider_L1.onValueChanged.AddListener(val => OnUIChange("l1", val, true));
            // A typed value applies when editing ends, and only if it parses; the dL and Δθ fields
            // get no listeners, so those values change only through their sliders or the solve.
            input_L1.onEndEdit.AddListener(val => { if (float.TryParse(val, out float v)) OnUIChange("l1", v, false); });

            slider_L2.onValueChanged.AddListener(val => OnUIChange("l2", val, true));
            input_L2.onEndEdit.AddListener(val => { if (float.TryParse(val, out float v)) OnUIChange("l2", v, false); });

            slider_T1.onValueChanged.AddListener(val => OnUIChange("t1", val, true));
            input_T1.onEndEdit.AddListener(val => { if (float.TryParse(val, out float v)) OnUIChange("t1", v, false); });

            slider_T2.onValueChanged.AddListener(val => OnUIChange("t2", val, true));
            input_T2.onEndEdit.AddListener(val => { if (float.TryParse(val, out float v)) OnUIChange("t2", v, false); });

            slider_dL.onValueChanged.AddListener(val => OnUIChange("dl", val, true));
            slider_dT.onValueChanged.AddListener(val => OnUIChange("dt", val, true));
        }

        private void OnUIChange(string id, float value, bool fromSlider)
        {
            // Set while CalculatePhysics writes the controls; without it, each slider write would
            // run the solve again on a half-updated state.
            if (_isUpdatingUI) return;

            // Update Data
            switch (id)
            {
                case "l1":
                    _l1 = value;
                    break;
                case "l2":
                    _l2 = value;
                    break;
                case "t1":
                    _t1 = value;
                    break;
                case "t2":
                    _t2 = value;
                    break;
                case "dl":
                    _dl = value;
                    break;
                case "dt":
                    _dt = value;
                    break;
            }

            // Recalculate based on Mode
            CalculatePhysics();
            // Update Atomic Script

            UpdateNewVisuals(_t2);
        }

        private void OnModeChanged()
        {
            // The dropdown index is cast straight to CalcMode, and an index past Find_dT reaches
            // the default case and throws. Every control is unlocked and every object shown first,
            // so only the current mode's locks and hides remain.
            _currentMode = (CalcMode)modeDropdown.value;

            // Default: Enable All
            SetInteractable(slider_L1, input_L1, true);
            SetInteractable(slider_L2, input_L2, true);
            SetInteractable(slider_T1, input_T1, true);
            SetInteractable(slider_T2, input_T2, true);
            SetInteractable(slider_dL, input_dL, true);
            SetInteractable(slider_dT, input_dT, true);
            SetGameObject(objects, true);

            // Disable result variable
            switch (_currentMode)
            {
                // The L2 and dL modes share one solve: L1, θ1 and θ2 are inputs, while L2, ΔL and
                // Δθ are locked outputs; objects 1, 4 and 5 are hidden.
                case CalcMode.Find_L2: // Find L2
                case CalcMode.Find_dL: // Find L2 (New)
                    SetInteractable(slider_L2, input_L2, false);
                    SetInteractable(slider_dL, input_dL, false);
                    SetInteractable(slider_dT, input_dT, false);
                    SetSpecificObjectsActive(new[] { 1, 4, 5 }, false);
                    break;
                // L2, θ1 and θ2 stay editable and L1 is solved; Δθ is recomputed from θ2 − θ1
                // during the solve.
                case CalcMode.Find_L1: // Find L1
                    SetInteractable(slider_L1, input_L1, false);
                    SetInteractable(slider_dL, input_dL, false); // dL found during calc
                    SetSpecificObjectsActive(new[] { 0, 5, 4 }, false);
                    break;
                // L1, L2 and θ1 are inputs, and θ2, Δθ and ΔL are outputs.
                case CalcMode.Find_T2: // Find T2
                case CalcMode.Find_dT: // Find T2 (New)
                    SetInteractable(slider_T2, input_T2, false);
                    SetInteractable(slider_dT, input_dT, false);
                    SetInteractable(slider_dL, input_dL, false); // dL found during calc
                    SetSpecificObjectsActive(new[] { 3, 4, 5 }, false);
                    break;
                // Only θ1 is locked; L1, L2 and θ2 drive the solve.
                case CalcMode.Find_T1: // Find T1
                    SetInteractable(slider_T1, input_T1, false);
                    SetSpecificObjectsActive(new[] { 2, 4, 5 }, false);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            UpdateFormulaVisuals();
            CalculatePhysics(); // Recalculate values
        }

        private void SetInteractable(Slider s, TMP_InputField i, bool state)
        {
            s.interactable = state;
            i.interactable = state;
        }

        private void SetGameObject(GameObject[] gameObjects, bool state)
        {
            if (objects == null) return;

            foreach (var obj in gameObjects)
                obj.SetActive(state);
        }

        private void SetSpecificObjectsActive(int[] indices, bool state)
        {
            if (objects == null) return;

            // Indices outside the array, or pointing at empty slots, are skipped.
            foreach (var index in indices)
                if (index >= 0 && index < objects.Length && objects[index] != null)
                    objects[index].SetActive(state);
        }

        private void UpdateFormulaVisuals()
        {
            if (formulas == null || formulas.Length == 0) return;

            int activeIndex = (int)_currentMode;

            for (int i = 0; i < formulas.Length; i++)
            {
                if (formulas[i] == null) continue;
                bool shouldBeActive = i == activeIndex;
                formulas[i].SetActive(shouldBeActive);
            }
        }

        private void CalculatePhysics()
        {
            // Raised for the whole solve, because the slider writes in SyncUI raise
            // onValueChanged, which would otherwise call back into OnUIChange.
            _isUpdatingUI = true;

            // Equation: L2 = L1 * (1 + alpha * DeltaTheta)

            switch (_currentMode)
            {
                case CalcMode.Find_L2: // Find L2: Fixed L1, DeltaT, calc L2
                case CalcMode.Find_dL: // Find dL: Fixed L1, DeltaT, calc 
                    // Example: L1 50, θ1 20 and θ2 100 give Δθ 80, ΔL = 50 × 0.000011 × 80 = 0.044
                    // and L2 = 50.044.
                    _dt = _t2 - _t1;
                    _dl = _l1 * _alpha * _dt;
                    _l2 = _l1 + _dl;
                    break;
                case CalcMode.Find_L1: // Find L1: Fixed L2, DeltaT, calc L1
                    _dt = _t2 - _t1;
                    // Example: L2 50.044 and Δθ 80 give L1 = 50.044 / 1.00088 = 50; if the divisor
                    // is zero, L1 keeps its last value and ΔL is taken from that.
                    if ((1f + _alpha * _dt) != 0)
                        _l1 = _l2 / (1f + _alpha * _dt);
                    _dl = _l2 - _l1;
                    // Feedback: Re-render Input L1 handled by SyncUI
                    break;
                case CalcMode.Find_T2: // Find T2: Fixed L1, L2
                case CalcMode.Find_dT: // Find dT: Fixed L1, L2, calc dT
                    // (L2 - L1) / (L1 * alpha) = dTheta
                    _dl = _l2 - _l1;
                    if ((_l1 * _alpha) != 0)
                        _dt = _dl / (_l1 * _alpha);
                    _t2 = _t1 + _dt;
                    break;
                case CalcMode.Find_T1: // Find T1: Fixed L1, L2
                    // T1 = T2 - dTheta
                    _dl = _l2 - _l1;
                    if ((_l1 * _alpha) != 0)
                        _dt = _dl / (_l1 * _alpha);
                    _t1 = _t2 - _dt;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Update UI Sliders/Inputs
            SyncUI();
            // Update 3D
            UpdateVisuals();
            // Runs after SyncUI and UpdateVisuals so the formula text uses the solved values; the
            // flag drops only after all three have run.
            UpdateSingleTextFormula();
            _isUpdatingUI = false;
        }

        private void UpdateNewVisuals(float val)
        {
            // Link Atomic Script (Temperature)
            Color t = Color.Lerp(coldColor, hotColor, _t2);
            // The atomic view receives θ2 with a 0 to 200 range, and the microscope receives the
            // θ2 slider with the value passed in; each is skipped when unassigned.
            if (atomicScript != null)
                atomicScript.UpdateTemperature(_t2, 0f, 200f, t);

            // Link Microscope (Zoom) - using dT as the "Difference"
            if (microscopeView != null)
                microscopeView.UpdateZoomView(slider_T2, val, t);
        }

        private void SyncUI()
        {
            // Push physics data back to UI Sliders and Inputs
            slider_L1.value = _l1;
            // Each slider write is clamped to that slider's range, while the text fields show the
            // unclamped field values.
            input_L1.text = _l1.ToString("F4");

            slider_L2.value = _l2;
            input_L2.text = _l2.ToString("F4");

            slider_dL.value = _dl;
            input_dL.text = _dl.ToString("F5");

            slider_T1.value = _t1;
            input_T1.text = _t1.ToString("F2");

            slider_T2.value = _t2;
            input_T2.text = _t2.ToString("F2");

            slider_dT.value = _dt;
            input_dT.text = _dt.ToString("F2");
        }

        private void UpdateVisuals()
        {
            // Scale Rod based on real length (exaggerated for visibility)
            float displayScale = _l1 + (_dl * _exaggeration);
            // Height is the exaggerated length divided by 20, with a minimum of 1: L1 50 and ΔL
            // 0.044 give 50.022 / 20 ≈ 2.501.
            rodPivot.localScale = new Vector3(0.5f, Mathf.Max(1, displayScale / 20), 0.5f);

            // Temperature Color
            float t = Mathf.InverseLerp(0f, 300f, _t2);
            rodRenderer.material.color = Color.Lerp(coldColor, hotColor, t);

            // The emission colour copies the base colour, so the glow has the same tint as the
            // rod.
            rodRenderer.material.SetColor("_EmissionColor", rodRenderer.material.color);
        }

        private void UpdateSingleTextFormula()
        {
            if (mathText == null) return;


            // Each mode writes the substituted right-hand side to mathText and the result line to
            // totalText; the fraction modes use font size 30 instead of 20.
            switch (_currentMode)
            {
                case CalcMode.Find_L2:
                    _resultText =
                        $"={_l1:F2}+({_l1:F2}\u00D7{_alphaStr}\u00D7({_t2:F2}-{_t1:F2}))";
                    _totalText = $"l_2 = {_l2:F4}m";
                    _fontsize = 20;
                    break;

                case CalcMode.Find_dL:
                    _resultText = $"={_alphaStr}\u00D7{_l1:F2}\u00D7({_t2:F2}-{_t1:F2})";
                    _totalText = $"\\Delta l  = {_dl:F4}m";
                    _fontsize = 20;
                    break;

                case CalcMode.Find_L1:
                    string l2S = $"{_l2:F4}";
                    // \frac{l_2}{1 + \alpha(\theta_2 - \theta_1)}
                    _resultText =
                        $"$=\\frac{{{l2S}}}{{1 + {_alphaStr}\\left({_t2:F4} - {_t1:F4}\\right)}}$";
                    _totalText = $"l_1 = {_l1:F4}m";
                    _fontsize = 30;
                    break;

                case CalcMode.Find_dT:
                    string l1N = $"{_l1:F4}";
                    // \frac{l_2 - l_1}{l_1 \alpha}
                    _resultText =
                        $"$=\\frac{{{{\\left({_l2:F4} - {_l1:F4}\\right)}}}} {{{_alphaStr} × {l1N}}}$";
                    // The degree sign is built from ^\circ, with C set in roman type.
                    _totalText = $"Δθ = {_dt:F4}" + "^\\circ \\mathrm{C}";
                    _fontsize = 30;
                    break;

                case CalcMode.Find_T2:
                    string l1T2 = $"{_l1:F4}";
                    _resultText =
                        $"$=\\frac{{{{\\left({_l2:F4} - {_l1:F4}\\right)}}}} {{{_alphaStr} × {l1T2}}}+ {_t1:F2}$";
                    _totalText = $"\\theta_2 = {_t2:F2}" + "^\\circ \\mathrm{C}";
                    _fontsize = 30;
                    break;

                case CalcMode.Find_T1:
                    string l1T1 = $"{_l1:F4}";
                    _resultText =
                        $"$={_t2:F2} -\\frac{{{{\\left({_l2:F4} - {_l1:F4}\\right)}}}} {{{_alphaStr} × {l1T1}}}$";
                    _totalText = $"\\theta_1 = {_t1:F2}" + "^\\circ \\mathrm{C}";
                    _fontsize = 30;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            mathText.text = _resultText;
            mathText.size = _fontsize;
            totalText.text = _totalText;
        }
    }
}
