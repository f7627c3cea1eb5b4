/*
 * Computes an expansion coefficient from start and end sizes A1, A2 and temperatures T1, T2 as (A2
 * − A1)/(A1·(T2 − T1)), shown in units of 10^-4 per kelvin. It shows the change by scaling and
 * tinting an object. Each value has a slider and an input field wired both ways: moving a slider
 * rewrites all four fields, and editing a field sets the sliders without notifying them. The
 * calculation always reads the slider values. Nothing runs until Start sets the initialized flag,
 * and re-enabling the component restores the defaults.
 */
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using _SSC.Script.Physic.Cha06Heat_On_Matter;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter
{
    public class VolumeExpansion : MonoBehaviour
    {
        [SerializeField] private float scaleFactor = 0.2f;
        [SerializeField] private float textOffset = 1f;

        [Header("Inputs")]
        public TMP_InputField a1Input;
        public TMP_InputField a2Input;
        public TMP_InputField t1Input;
        public TMP_InputField t2Input;
        [Header("Slider")]
        public Slider a1Slider;
        public Slider a2Slider;
        public Slider t1Slider;
        public Slider t2Slider;
        [SerializeField] private Button resetButton;
        [SerializeField] private AtomicVibration _atomicVibration;
        [SerializeField] private MicroscopeView _microscopeView;
        [Header("Results")]
        public TEXDraw formulaValueText;
        public TextMeshProUGUI resultText;

        [Header("Visualization")]
        [SerializeField] private GameObject areaObject;
        private Material _objectMaterial;
        
        /// <summary>
        /// Stays false through Awake, so callbacks raised during setup return early; Start sets it
        /// before the first reset.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// The defaults give (24.5 − 10)/(10 × 80) = 0.018125, displayed as 181.250 × 10^-4 K^-1.
        /// </summary>
        private readonly float _defaultA1 = 10f;
        private readonly float _defaultT1 = 10f;
        private readonly float _defaultT2 = 90f;
        private readonly float _defaultA2 = 24.5f;
        /// <summary>
        /// The tint and atomic view use 0 to 100, narrower than the -20 to 150 slider range, so
        /// temperatures outside 0 to 100 clamp to the end colours.
        /// </summary>
        private readonly float _minTemp = 0f;
        private readonly float _maxTemp = 100f;
        [Header("Color")]
        [SerializeField] private Color coldColor;
        [SerializeField] private Color hotColor;

        private void Awake()
        {
            if (areaObject != null)
            {
                // Renderer.material makes an instance owned by this object, so tinting it leaves
                // other users of the material unchanged.
                _objectMaterial = areaObject.GetComponent<Renderer>().material;
            }
            SetupSlider(a1Slider, 0f, 100f);
            SetupSlider(a2Slider, 0f, 100f);
            SetupSlider(t1Slider, -20f, 150f);
            SetupSlider(t2Slider, -20f, 150f);

            AddListeners();
            if (resetButton != null)
            {
                resetButton.onClick.AddListener(ResetValues);
            }
        }

        private void OnEnable()
        {
            // On the first enable OnEnable runs before Start, so the flag skips it and Start does
            // the reset; later enables reset here.
            if (_isInitialized)
            {
                ResetValues();
            }
        }

        private void Start()
        {
            _isInitialized = true;
            ResetValues();
        }

        private void SetupSlider(Slider slider, float min, float max)
        {
            if (slider == null)
            {
                return;
            }
            slider.minValue = min;
            slider.maxValue = max;
        }

        private void AddListeners()
        {
            a1Input.onValueChanged.AddListener(_ => OnInputChange());
            t1Input.onValueChanged.AddListener(_ => OnInputChange());
            t2Input.onValueChanged.AddListener(_ => OnInputChange());
            a2Input.onValueChanged.AddListener(_ => OnInputChange());

            a1Slider.onValueChanged.AddListener(_ => OnSliderChange());
            t1Slider.onValueChanged.AddListener(_ => OnSliderChange());
            t2Slider.onValueChanged.AddListener(_ => OnSliderChange());
            a2Slider.onValueChanged.AddListener(_ => OnSliderChange());
        }

        private void OnSliderChange()
        {
            if (!_isInitialized)
            {
                return;
            }
            // Setting these texts fires each field's onValueChanged, so OnInputChange also runs.
            // It sets the sliders without notification, which ends the chain.
            a1Input.text = a1Slider.value.ToString("F1");
            t1Input.text = t1Slider.value.ToString("F1");
            t2Input.text = t2Slider.value.ToString("F1");
            a2Input.text = a2Slider.value.ToString("F2");
            CalculateAndVisualize();
        }

        private void OnInputChange()
        {
            if (!_isInitialized)
            {
                return;
            }
            // Empty or unparsable text counts as 0, which for A1 makes the calculation report
            // invalid input.
            float v1 = ParseInput(a1Input);
            float v2 = ParseInput(t1Input);
            float v3 = ParseInput(t2Input);
            float v4 = ParseInput(a2Input);

            // SetValueWithoutNotify keeps OnSliderChange from running and overwriting the text
            // being typed. Values outside a slider's range are still clamped.
            a1Slider.SetValueWithoutNotify(v1);
            t1Slider.SetValueWithoutNotify(v2);
            t2Slider.SetValueWithoutNotify(v3);
            a2Slider.SetValueWithoutNotify(v4);

            CalculateAndVisualize();
        }

        private void CalculateAndVisualize()
        {
            if (!_isInitialized)
            {
                return;
            }
            float rawA1 = a1Slider.value;
            float rawT1 = t1Slider.value;
            float rawT2 = t2Slider.value;
            float rawA2 = a2Slider.value;

            // A zero A1 or equal temperatures would divide by zero, so only the error text is
            // shown and the formula and object keep their previous state.
            if (rawA1 == 0 || Mathf.Approximately(rawT1, rawT2))
            {
                if (resultText != null)
                {
                    resultText.text = "Error: Invalid Input";
                }
                return;
            }

            string formattedA1 = $"{rawA1:F2}";

            if (formulaValueText != null)
            {
                // Doubled braces in the verbatim interpolated string produce the single braces
                // that \frac needs.
                formulaValueText.text = $@"= \frac{{{rawA2:F2} - {formattedA1}}}{{{formattedA1}({rawT2:F1} - {rawT1:F1})}}";
            }

            float deltaA = rawA2 - rawA1;
            float deltaT = rawT2 - rawT1;
            // Multiplying by 10000 expresses the result as a multiple of 10^-4, matching the unit
            // suffix below.
            float result = deltaA / (rawA1 * deltaT) * 10000f;

            if (resultText != null)
            {
                resultText.text = $@"= {result:F3} × 10<sup>-4</sup> K<sup>-1</sup>";
            }

            UpdateObjectVisuals(rawA1, rawA2, rawT1, rawT2);
        }
        
        private void UpdateObjectVisuals(float a1, float a2, float t1, float t2)
        {
            if (areaObject == null)
            {
                return;
            }

            // A zero A1 is replaced by 0.001 so the ratio stays finite.
            if (Mathf.Approximately(a1, 0)) a1 = 0.001f;
            float ratio = a2 / a1;

            // The defaults give a ratio of 2.45, scaled to 1 + 1.45 × 0.2 = 1.29, whose cube root
            // is about 1.089.
            float scaledRatio = 1f + (ratio - 1f) * scaleFactor;
            scaledRatio = Mathf.Max(0.01f, scaledRatio);

            float sphereScale = Mathf.Pow(scaledRatio, 1f / 3f);

            // Non-finite results fall back to the unscaled size of 1.
            if (float.IsNaN(sphereScale) || float.IsInfinity(sphereScale)) 
            {
                sphereScale = 1f;
            }

            areaObject.transform.localScale = new Vector3(sphereScale, sphereScale, sphereScale);
            ColorChange(t2);
        }
        
        private void ColorChange(float t2)
        {
            // T2 = 90 maps to 0.9, close to the hot colour.
            float lerpFactor = Mathf.InverseLerp(_minTemp, _maxTemp, t2);

            Color vibrationColor = Color.Lerp(coldColor, hotColor, lerpFactor);
            if (_atomicVibration != null)
            {
                _atomicVibration.UpdateTemperature(t2, _minTemp, _maxTemp, vibrationColor);
            }

            if (_microscopeView != null)
            {
                _microscopeView.UpdateZoomView(t2Slider, t2Slider.value, vibrationColor);
            }

            if (_objectMaterial != null)
            {
                _objectMaterial.color = vibrationColor;
            }
        }

        private void ResetValues()
        {
            if (a1Slider == null)
            {
                return;
            }
            // Each assignment that changes a slider fires OnSliderChange while the other sliders
            // still hold old values. The call at the end computes with all four defaults in place.
            a1Slider.value = _defaultA1;
            t1Slider.value = _defaultT1;
            t2Slider.value = _defaultT2;
            a2Slider.value = _defaultA2;

            a1Input.text = _defaultA1.ToString("F1");
            t1Input.text = _defaultT1.ToString("F1");
            t2Input.text = _defaultT2.ToString("F1");
            a2Input.text = _defaultA2.ToString("F2");

            CalculateAndVisualize();
        }
        
        private static float ParseInput(TMP_InputField input)
        {
            if (input == null || string.IsNullOrEmpty(input.text))
            {
                return 0;
            }

            return !float.TryParse(input.text, out float val) ? 0 : val;
        }
    }
}
