/*
 * Computes an area expansion coefficient from a starting area A1 at temperature T1 and a heated
 * area A2 at T2. It keeps four input fields and four sliders in step and redraws a scaled, tinted
 * plate. The sliders hold the working values: slider edits are echoed into the fields, while field
 * edits are parsed and pushed into the sliders without notification. Both paths end in
 * CalculateAndVisualize, which shows the substituted formula and the result. UpdateObjectVisuals
 * then rescales the plate, tints it by T2, passes the temperature on to AtomicVibration and
 * MicroscopeView, and moves the area labels. Nothing is recalculated until Start has set the
 * initialization flag.
 */
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using _SSC.Script.Physic.Cha06Heat_On_Matter;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter
{
    public class AreaExpansionSim : MonoBehaviour
    {
        [Header("Inputs")] public TMP_InputField a1Input; // คิว1 (A1)

        public TMP_InputField a2Input; // A2 (ตรง)
        public TMP_InputField t1Input; // ก่อนร้อน (T1)
        public TMP_InputField t2Input; // หลังร้อน (T2)

        [Header("Slider")] public Slider a1Slider; // คิว1 (A1)

        public Slider a2Slider; // A2 (ตรง)
        public Slider t1Slider; // ก่อนร้อน (T1)
        public Slider t2Slider; // หลังร้อน (T2)

        [SerializeField] private Button resetButton;
        [SerializeField] private AtomicVibration _atomicVibration;
        [SerializeField] private MicroscopeView _microscopeView;

        /// <summary>
        /// Starting values written by ResetValues to both sliders and fields; A2 sits only 0.5
        /// above A1, and A2 is shown with two decimals everywhere while A1 uses one.
        /// </summary>
        private readonly float _defaultA1 = 24f;
        private readonly float _defaultT1 = 10f;
        private readonly float _defaultT2 = 90f;
        private readonly float _defaultA2 = 24.5f;

        [Header("Area Text value show")] [SerializeField]
        private TextMeshProUGUI a1Value;

        [SerializeField] private TextMeshProUGUI a2Value;

        [Header("Results")] public TEXDraw formulaValueText; // Shows the filled values

        public TextMeshProUGUI resultText; // Shows the final gamma value


        [Header("Visualization")] [SerializeField]
        private GameObject areaObject; // วัสดุ

        /// <summary>
        /// Per-renderer material instance taken from Renderer.material and tinted in
        /// UpdateObjectVisuals; stays null when areaObject is unassigned, and the tint is then
        /// skipped.
        /// </summary>
        private Material _objectMaterial; 
        /// <summary>
        /// Set in Start; until then every slider and field callback returns at once, including
        /// callbacks raised while the controls are first set up.
        /// </summary>
        private bool _isInitialized;

        // แต่งสี
        private readonly float _maxTemp = 100f;
        /// <summary>
        /// Never assigned, so it stays 0 and the colour and vibration scale runs from 0 to _maxTemp
        /// (100); T2 values outside that range clamp to the cold or hot end.
        /// </summary>
        private readonly float _minTemp;
        [Header("Color")] [SerializeField] private Color coldColor;
        [SerializeField] private Color hotColor;
        [SerializeField] private float scaleFactor = 0.2f;

        [SerializeField] private float textOffset = 1f;

        private void Awake()
        {
            if (areaObject != null)
            {
                _objectMaterial = areaObject.GetComponent<Renderer>().material;
            }

            // Area sliders cover 0 to 100 and temperature sliders −20 to 150; because all
            // calculation reads the sliders, typed values outside these ranges end up clamped.
            SetupSlider(a1Slider, 0f, 100f);
            SetupSlider(a2Slider, 0f, 100f);
            SetupSlider(t1Slider, -20f, 150f);
            SetupSlider(t2Slider, -20f, 150f);

            // Add Listeners
            AddListeners();

            if (resetButton != null)
            {
                resetButton.onClick.AddListener(ResetValues);
            }
        }

        /// <summary>
        /// The first enable runs before Start, while the flag is still false, so only later
        /// re-enables reset here; Start handles the first reset.
        /// </summary>
        private void OnEnable()
        {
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

            // Each text assignment can raise that field's onValueChanged and reach OnInputChange,
            // which writes back with SetValueWithoutNotify, so the exchange stops after one round.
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

            // Read and Clamp inputs to prevent out of range errors
            float a1 = ParseInput(a1Input);
            float t1 = ParseInput(t1Input);
            float t2 = ParseInput(t2Input);
            float a2 = ParseInput(a2Input);

            // SetValueWithoutNotify clamps to each slider's range and raises no event, so
            // OnSliderChange does not run and the typed text stays as entered; an empty or
            // unparsable field becomes 0, which for A1 leads to the error branch.
            a1Slider.SetValueWithoutNotify(a1);
            t1Slider.SetValueWithoutNotify(t1);
            t2Slider.SetValueWithoutNotify(t2);
            a2Slider.SetValueWithoutNotify(a2);

            CalculateAndVisualize();
        }

        /// <summary>
        /// All values come from the sliders, not the fields, so the clamped values are the ones
        /// computed and shown.
        /// </summary>
        private void CalculateAndVisualize()
        {
            if (!_isInitialized)
            {
                return;
            }

            // Get Values
            float a1 = a1Slider.value;
            float t1 = t1Slider.value;
            float t2 = t2Slider.value;
            float a2 = a2Slider.value;

            if (a1Value != null)
            {
                a1Value.text = $"A1: {a1:F1} m²";
            }

            if (a2Value != null)
            {
                a2Value.text = $"A2: {a2:F2} m²";
            }

            // Guards both divisors: A1 = 0, or T1 ≈ T2 making ΔT zero. On this path the formula
            // text and the plate keep their previous state; only the area labels above were
            // refreshed.
            if (a1 == 0f || Mathf.Approximately(t1, t2))
            {
                if (resultText != null)
                {
                    resultText.text = "Error: Invalid Input";
                }

                return;
            }

            //Formula Formatting
            if (formulaValueText != null)
            {
                // \frac{\text{Value} - \text{Initial}}{\text{Initial} \times \Delta T}
                formulaValueText.text = $@"= \frac{{{a2:F2} - {a1:F1}}}{{{a1:F1}({t2:F1} - {t1:F1})}}";
            }

            //Final Calculation
            float deltaA = a2 - a1;
            float deltaT = t2 - t1;
            // The factor 10⁴ matches the × 10⁻⁴ in the result string. With the defaults, ΔA = 0.5
            // and ΔT = 80, so 0.5 / (24 × 80) = 0.00026042, and × 10⁴ gives about 2.604.
            float gamma = deltaA / (a1 * deltaT) * 10000f;

            // Show the result
            if (resultText != null)
            {
                resultText.text = $"= {gamma:F3} × 10<sup>-4</sup> K<sup>-1</sup>";
            }

            UpdateObjectVisuals(a1, a2, t1, t2);
        }
        
        /// <summary>
        /// Stretches the plate on X by A1 and on Z by A2, with a fixed 0.05 thickness; the defaults
        /// with scaleFactor 0.2 give 4.8 × 4.9. It then derives one colour from T2 and shares it
        /// with the plate and both views, where T2 = 90 gives t = 0.9, nine tenths of the way from
        /// cold to hot.
        /// </summary>
        private void UpdateObjectVisuals(float a1, float a2, float t1, float t2)
        {
            if (areaObject == null)
            {
                return;
            }

            //Scale วัสดุ ให้ขยาย
            areaObject.transform.localScale = new Vector3(a1 * scaleFactor, 0.05f, a2 * scaleFactor);

            //เปลียนสี
            var t = Mathf.InverseLerp(_minTemp, _maxTemp, t2);
            Color targetColor = Color.Lerp(coldColor, hotColor, t);
            
            if (_atomicVibration != null)
            {
                _atomicVibration.UpdateTemperature(t2, _minTemp, _maxTemp, targetColor);
            }
            
            if (_microscopeView != null)
            {
                _microscopeView.UpdateZoomView( t2Slider, t2, targetColor);
            }

            if (_objectMaterial != null)
            {
                _objectMaterial.color = targetColor;
            }
          
            // เลื่อนตามข้าง
            UpdatedTextPosition(a1, a2);
         
        }
        
        /// <summary>
        /// Places each label just past the plate edge along the plate's right and forward axes.
        /// With A1 = 24 and scaleFactor 0.2 the half-width is 2.4, so the A1 label sits 3.4 units
        /// out; A2 = 24.5 gives 2.45 + 0.5 = 2.95.
        /// </summary>
        private void UpdatedTextPosition(float a1, float a2)
        {
            if (areaObject == null)
            {
                return;
            }

            Vector3 center = areaObject.transform.position;
            float halfSizeX = a1 * scaleFactor / 2f;
            float halfSizeZ = a2* scaleFactor / 2f;

            if (a1Value != null)
            {
                a1Value.transform.position = center + (areaObject.transform.right * (halfSizeX + textOffset));
            }

            if (a2Value != null)
            {
                a2Value.transform.position = center + (areaObject.transform.forward * (halfSizeZ + textOffset *0.5f));
            }
        }
        private void ResetValues()
        {
            if (a1Slider == null)
            {
                return;
            }

            // Prepare Reset Default เคลียร์ค่าใหม่
            a1Slider.value = _defaultA1;
            // Slider assignments raise their listeners and can already recalculate; the final call
            // still recalculates when every value was already at its default and no event fired.
            t1Slider.value = _defaultT1;
            t2Slider.value = _defaultT2;
            a2Slider.value = _defaultA2;

            a1Input.text = _defaultA1.ToString("F1");
            t1Input.text = _defaultT1.ToString("F1");
            t2Input.text = _defaultT2.ToString("F1");
            a2Input.text = _defaultA2.ToString("F2");

            CalculateAndVisualize();
        }

        /// <summary>
        /// Maps a missing field, empty text, or text that float.TryParse rejects under the current
        /// culture to 0, so bad input never throws here.
        /// </summary>
        private static float ParseInput(TMP_InputField input)
        {
            if (input == null || string.IsNullOrEmpty(input.text))
            {
                return 0f;
            }

            if (!float.TryParse(input.text, out var result))
            {
                return 0f;
            }

            return result;
        }
    }
}
