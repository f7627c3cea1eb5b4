/*
 * Solves the thin-lens equation for whichever of image distance, object distance or focal length
 * the formula dropdown selects. It writes the result back into the matching slider and input field
 * and draws a 2D ray diagram. Sliders and input fields feed OnSliderChanged, which reads the free
 * values, computes the third, updates the TEX displays and calls DrawSimulation. The shared
 * _isUpdating flag stops the slider writes made during an update from starting another one. Object
 * distance is entered as a positive number and drawn at -u, left of the lens at the origin.
 */
namespace _SSC.Script.Physic.Chapter9
{
    using TexDrawLib;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    
    public class RealLandInvertedConvex : MonoBehaviour
    {
        [Header("Line Renderers")] public LineRenderer objectArrow;
        public LineRenderer imageArrow;
        public LineRenderer rayCenter;
        public Transform focalPoint;
        public Transform objectPoint;

        [Header("Points")] public Transform focusLeft;
        public Transform focusRight;

        [Header("UI Controls")] public Slider focalSlider;
        public Slider heightSlider;
        public Slider objectDistanceSlider;
        public Slider imageDistanceSlider;

        /// <summary>
        /// World units per optical unit: with 0.2, u = 8 puts the object at x = -1.6.
        /// </summary>
        [Range(0.01f, 1f)] public float visualScale = 0.2f;

        /// <summary>
        /// Only input fields.
        /// </summary>
        public TMP_InputField focalInput;

        public TMP_InputField objectDistanceInput;
        public TMP_InputField imageDistanceInput;

        [Header("UI Text & Input")] public TMP_Dropdown formulaDropdown;
        public GameObject[] formulaExplanation;
        public TMP_Text vText;
        public TMP_Text natureText;
        public TEXDraw calculationText;
        public TEXDraw resultText;
        public RefractionControllers refractionController;

        /// <summary>
        /// These hold the last computed values. Each formula branch overwrites the two it reads
        /// from sliders and the one it solves for, and the drawing code reads these fields.
        /// </summary>
        private float _f = 5f;
        private float _u = 8f; // positive value, used in UI slider
        private float _v;
        private float _ho = 3f;

        /// <summary>
        /// Set while an update or an input-driven slider write is in progress; every handler
        /// returns at once while it is set.
        /// </summary>
        private bool _isUpdating;

        private void Start()
        {
            // Configure slider
            SetSliderRange(focalSlider, -100f, 100f, _f);
            // Listeners are attached only after these values are set, so the initial values raise
            // no updates; UpdateUIState at the end of Start runs the first calculation.
            SetSliderRange(objectDistanceSlider, -100f, 100f, _u);
            SetSliderRange(imageDistanceSlider, -100f, 100f, 0f);
            SetSliderRange(heightSlider, 0f, 5f, _ho);

            // Add listeners for sliders only
            objectDistanceSlider.onValueChanged.AddListener((_ => OnSliderChanged()));
            focalSlider.onValueChanged.AddListener((_ => OnSliderChanged()));
            imageDistanceSlider.onValueChanged.AddListener((_ => OnSliderChanged()));
            heightSlider.onValueChanged.AddListener((_ => OnSliderChanged()));

            // Add input field listeners
            focalInput.onEndEdit.AddListener(OnFocalInputChanged);
            objectDistanceInput.onEndEdit.AddListener(OnObjectDistanceInputChanged);
            imageDistanceInput.onEndEdit.AddListener(OnImageDistanceInputChanged);

            formulaDropdown.onValueChanged.AddListener((_ => UpdateUIState()));
            UpdateUIState();
        }

        #region UI Setup

        /// <summary>
        /// Helper method to set the correct range for sliders
        /// </summary>
        private void SetSliderRange(Slider slider, float min, float max, float startValue)
        {
            // Null sliders are skipped. Others get their range before their value, so startValue
            // is clamped against the new range, not the old one.
            if (slider == null)
            {
                return;
            }

            slider.minValue = min;
            slider.maxValue = max;
            slider.value = startValue;
        }

        /// <summary>
        /// OnEndEdit is called when the user presses Enter or clicks outside the field
        /// </summary>
        private void OnFocalInputChanged(string value)
        {
            if (_isUpdating)
            {
                return;
            }

            // Unparseable text is ignored and no recalculation happens.
            if (!float.TryParse(value, out var inputF))
            {
                return;
            }

            // Raising the flag makes the slider listener fired by the next assignment return
            // early, so the recalculation runs exactly once, in the call below after the flag is
            // cleared.
            _isUpdating = true;

            // Clamp the value within the slider's limit
            inputF = Mathf.Clamp(inputF, focalSlider.minValue, focalSlider.maxValue);
            focalSlider.value = inputF;

            _isUpdating = false;
            OnSliderChanged();
        }

        private void OnObjectDistanceInputChanged(string value)
        {
            if (_isUpdating)
            {
                return;
            }

            if (!float.TryParse(value, out var inputU))
            {
                return;
            }

            // Follows the same pattern as the focal handler: clamp, write the slider under the
            // flag, then recalculate once.
            _isUpdating = true;

            inputU = Mathf.Clamp(inputU, objectDistanceSlider.minValue, objectDistanceSlider.maxValue);
            objectDistanceSlider.value = inputU;

            _isUpdating = false;
            OnSliderChanged();
        }

        private void OnImageDistanceInputChanged(string value)
        {
            if (_isUpdating)
            {
                return;
            }

            if (!float.TryParse(value, out var inputV))
            {
                return;
            }

            _isUpdating = true;

            inputV = Mathf.Clamp(inputV, imageDistanceSlider.minValue, imageDistanceSlider.maxValue);
            imageDistanceSlider.value = inputV;

            _isUpdating = false;
            OnSliderChanged();
        }

        /// <summary>
        /// Enables the two inputs the selected formula reads and disables the one it solves for:
        /// option 0 solves v, 1 solves u, 2 solves f. Any other index changes no controls. It then
        /// recalculates so the display matches the new formula.
        /// </summary>
        private void UpdateUIState()
        {
            var selectedFormula = formulaDropdown.value;
            switch (selectedFormula)
            {
                case 0:
                    SetControlState(imageDistanceSlider, imageDistanceInput, false);
                    SetControlState(objectDistanceSlider, objectDistanceInput);
                    SetControlState(focalSlider, focalInput);
                    break;
                case 1:
                    SetControlState(imageDistanceSlider, imageDistanceInput);
                    SetControlState(objectDistanceSlider, objectDistanceInput, false);
                    SetControlState(focalSlider, focalInput);
                    break;
                case 2:
                    SetControlState(imageDistanceSlider, imageDistanceInput);
                    SetControlState(objectDistanceSlider, objectDistanceInput);
                    SetControlState(focalSlider, focalInput, false);
                    break;
            }

            OnSliderChanged();
        }

        private void SetControlState(Slider slider, TMP_InputField input, bool state = true)
        {
            slider.interactable = state;
            input.interactable = state;
        }

        #endregion

        /// <summary>
        /// This is the single recalculation path. It reads the height and the free values from
        /// sliders, solves for the third, pushes that result into its slider without notification,
        /// refreshes all three input fields and redraws.
        /// </summary>
        private void OnSliderChanged()
        {
            if (_isUpdating)
            {
                return;
            }

            _isUpdating = true;

            // Height calculate: UI (0 to 5), passing the original value
            _ho = heightSlider.value;
            var currentOption = formulaDropdown.value;

            switch (currentOption)
            {
                case 0:
                {
                    ActivateEquation(0);
                    // Calculate v: Image location
                    _u = objectDistanceSlider.value;
                    _f = focalSlider.value;

                    // When u equals f the image is at infinity, and DrawSimulation later skips the
                    // image and rays.
                    if (Mathf.Approximately(_u, _f))
                    {
                        _v = float.PositiveInfinity; // Image at infinity
                        resultText.text = "v = ∞";
                        // Non-finite or undefined results switch the refraction controller out of
                        // ideal-lens mode; finite ones switch it back on.
                        UsedIdelLensMode(false);
                    }
                    else
                    {
                        // v = fu/(u - f): f = 5 and u = 8 give v = 40/3 ≈ 13.33.
                        _v = _f * _u / (_u - _f);
                        resultText.text = $"v = {_v:F2}";
                        UsedIdelLensMode(true);
                    }

                    var uStr = $"{_u:F2}";
                    var fStr = $"{_f:F2}";
                    // The slider clamps to its -100..100 range, so it cannot show infinity or
                    // larger results, while _v keeps the exact value.
                    imageDistanceSlider.SetValueWithoutNotify(_v);
                    // Doubled braces emit literal braces, which form the \frac arguments of the
                    // TEX expression.
                    calculationText.text = $"v = \\frac{{{_f:F1} \\times {uStr}}}{{{_u:F1} - {fStr}}}";
                    break;
                }
                case 1:
                {
                    ActivateEquation(1);
                    // Calculate u: Object location
                    _v = imageDistanceSlider.value;
                    _f = focalSlider.value;

                    if (Mathf.Approximately(_v, _f))
                    {
                        _u = float.PositiveInfinity; // Object at infinity
                        resultText.text = "u = ∞";
                        UsedIdelLensMode(false);
                    }
                    else
                    {
                        // u = fv/(v - f): f = 5 and v = 13.33 give u ≈ 8, inverting case 0.
                        _u = _f * _v / (_v - _f);
                        resultText.text = $"u = {_u:F2}";
                        UsedIdelLensMode(true);
                    }

                    objectDistanceSlider.SetValueWithoutNotify(_u);
                    var vStr = $"{_v:F2}";
                    var fStr2 = $"{_f:F2}";
                    calculationText.text = $"u = \\frac{{{_f:F2} \\times {vStr}}}{{{_v:F2} - {fStr2}}}";
                    break;
                }
                case 2:
                {
                    ActivateEquation(2);
                    // Calculate f
                    _u = objectDistanceSlider.value;
                    _v = imageDistanceSlider.value;
                    // f = uv/(u + v): u = 8 and v = 13.33 give f = 5. When u + v is about zero, f
                    // becomes 0 and both focus markers move to the lens centre.
                    if (Mathf.Approximately(_u + _v, 0f))
                    {
                        _f = 0f; // Cannot divide by 0
                        resultText.text = "f = Undefined";
                        UsedIdelLensMode(false);
                    }
                    else
                    {
                        _f = _u * _v / (_u + _v);
                        resultText.text = $"f = {_f:F2}";
                        UsedIdelLensMode(true);
                    }

                    focalSlider.SetValueWithoutNotify(_f);
                    var vStr3 = $"{_v:F2}";
                    calculationText.text = $"f = \\frac{{{_u:F2} \\times {vStr3}}}{{{_u:F2} + {vStr3}}}";
                    break;
                }
            }

            // Update input fields to show calculated values
            UpdateInputFieldText(focalInput, _f);
            UpdateInputFieldText(objectDistanceInput, _u);
            UpdateInputFieldText(imageDistanceInput, _v);

            DrawSimulation();

            _isUpdating = false;
        }

        /// <summary>
        /// A focused field keeps the user's typing; infinity in either direction shows as ∞, and
        /// any other value is shown with two decimals.
        /// </summary>
        private static void UpdateInputFieldText(TMP_InputField input, float value)
        {
            if (input.isFocused)
            {
                return;
            }

            if (float.IsPositiveInfinity(value) || float.IsNegativeInfinity(value))
            {
                input.text = "∞";
                return;
            }

            input.text = value.ToString("F2");
        }

        #region Ray Diagram

        /// <summary>
        /// renders the 2D ray diagram
        /// </summary>
        private void DrawSimulation()
        {
            // Update focal points location
            UpdateFocusPoints();

            // --- Draw the object ---
            if (!float.IsInfinity(_u)) DrawObject();

            // --- Draw the image ---
            if (float.IsInfinity(_v) || float.IsInfinity(_u) || float.IsNaN(_v))
            {
                // No image in this configuration
                if (vText != null) vText.text = $"Infinity/Undefined";
                // Clearing the point counts hides the image arrow and the principal ray instead of
                // leaving them at their previous positions.
                imageArrow.positionCount = 0;
                rayCenter.positionCount = 0;
                natureText.text = "Undefined";
                return;
            }

            // hi = (v / -u) * ho
            var hi = _u != 0 ? (-_v / _u) * _ho : 0;

            // --- Nature ---
            var isReal = _v > 0;
            // A positive v puts the image right of the lens and is reported as real; zero or
            // negative v is reported as virtual.
            var nature = isReal ? "Real & Inverted" : "Virtual & Erect";

            // With u = 8, v ≈ 13.33 and ho = 3, hi = -(13.33/8)·3 = -5, so the image is drawn
            // below the axis, inverted.
            DrawImage(_v, hi);
            DrawRays(_v, hi);

            if (vText != null) vText.text = $"v = {_v:F2}";
            natureText.text = nature;
        }

        /// <summary>
        /// Calculates the focal point on the screen based on the local scale
        /// </summary>
        private void UpdateFocusPoints()
        {
            // The foci sit symmetrically at ±f on the X axis; a negative f swaps which marker is
            // on the left and which on the right.
            focusLeft.position = new Vector3(-_f * visualScale, 0, 0);
            focusRight.position = new Vector3(_f * visualScale, 0, 0);
        }

        /// <summary>
        /// Calculates and draws the object based on the active lens mode.
        /// </summary>
        private void DrawObject()
        {
            // The object is drawn on the left side at -u
            var objX = -_u * visualScale;
            // The arrow runs from the axis up to height ho: u = 8, ho = 3 and scale 0.2 give a
            // base at (-1.6, 0) and a tip at (-1.6, 0.6).
            var objTop = new Vector3(objX, 0, 0);
            var objTip = new Vector3(objX, _ho * visualScale, 0);

            objectArrow.SetPosition(0, objTop);
            objectArrow.SetPosition(1, objTip);
            objectPoint.position = new Vector3(objX, _ho * visualScale, 0.84f);
        }

        /// <summary>
        /// Calculate image location and draw
        /// </summary>
        private void DrawImage(float v, float hi)
        {
            imageArrow.positionCount = 2;

            // The image sits at +v, right of the lens for a real image; a negative hi points the
            // arrow downward.
            var imgX = v * visualScale;
            var imgTail = new Vector3(imgX, 0, 0);
            var imgTip = new Vector3(imgX, hi * visualScale, 0);

            imageArrow.SetPosition(0, imgTail);
            imageArrow.SetPosition(1, imgTip);
        }

        /// <summary>
        /// Draw principal rays
        /// </summary>
        private void DrawRays(float v, float hi)
        {
            // The line from the object tip to the image tip passes through the origin, because the
            // object tip's slope ho/(-u) equals the image tip's (-v/u)·ho/v. It is therefore the
            // ray through the lens centre.
            rayCenter.positionCount = 2;

            // Center ray: Object Top -> Image Tip
            var rayStart = new Vector3(-_u * visualScale, _ho * visualScale, 0);
            var rayEnd = new Vector3(v * visualScale, hi * visualScale, 0);
            rayCenter.SetPosition(0, rayStart);
            rayCenter.SetPosition(1, rayEnd);

            // When assigned, focalPoint follows the image tip.
            if (focalPoint != null) focalPoint.position = rayEnd;
        }

        #endregion

        #region Helper Methods

        private void ActivateEquation(int index)
        {
            // Shows only the explanation at index; null entries are skipped.
            for (var i = 0; i < formulaExplanation.Length; i++)
            {
                var shouldBeActive = i == index;
                if (formulaExplanation[i] != null)
                {
                    formulaExplanation[i].SetActive(shouldBeActive);
                }
            }
        }

        private void UsedIdelLensMode(bool mode)
        {
            if (refractionController != null)
            {
                refractionController.useIdealLensMode = mode;
            }
        }

        #endregion
    }
}
