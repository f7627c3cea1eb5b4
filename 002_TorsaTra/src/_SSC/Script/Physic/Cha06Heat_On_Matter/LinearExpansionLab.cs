/*
 * Finds the linear expansion coefficient α = (L2 − L1) / (L1·(θ2 − θ1)) from four inputs and
 * matches the scaled α against three reference bands to name a material. It also drives the
 * visuals: rod color follows θ2, a blend shape follows α, microscope fill follows L2's slider
 * position, and atoms jitter harder as θ2 rises. L2 can be set from the slider or its field. The
 * slider spans L1 to L1 + 0.1, so submitting L1 resets the range. Calculate re-parses every field
 * on each call. Start caches the rod material and atom positions.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TexDrawLib;

namespace _SSC.Script.Physic.Cha06Heat_On_Matter
{
    public class LinearExpansionLab : MonoBehaviour
    {
        [Header("Inputs")]
        public TMP_InputField l1Input;
        public TMP_InputField t1Input;
        public TMP_InputField t2Input;
        public TMP_InputField l2Input;  
        public Slider l2Slider;
        [SerializeField] private Button resetButton;

        [Header("Real Material")]
        [SerializeField] private GameObject[] realMaterial;

        [Header("Results")]
        public TEXDraw formulaValueText;
        public TMP_Text alphaText;
        public TMP_Text materialText;
        public TMP_Text bMaterialText;
        public TMP_Text errorText;

        [Header("Visual Rods")]
        public SkinnedMeshRenderer microRod;
        [Header("Microscopic View")]
        [SerializeField] private Image microscopeView;
        [SerializeField] private Image microscopeview1;

        [Header("Atoms")]
        public RectTransform[] atoms;
        /// <summary>
        /// Captured once in Start. Jitter is always applied relative to these, so the atoms never
        /// drift.
        /// </summary>
        private Vector3[] _atomInitialPositions;

        private float _l1, _l2, _t1, _t2;
        /// <summary>
        /// Raised while OnL2InputSubmit moves the slider, so OnSliderChange does not rewrite the
        /// field the user just typed.
        /// </summary>
        private bool _isUpdatingFromCode = false;
        private float _atomTimer = 0f;

        /// <summary>
        /// The shared material is used, so a color change affects every renderer using that
        /// material.
        /// </summary>
        private Material _rodMaterial;

        private void OnEnable()
        {
           LoadProblemValues();
        }
        void Start()
        {
            l2Slider.onValueChanged.AddListener(OnSliderChange);
            l1Input.onEndEdit.AddListener(OnL1InputSubmit);
            t1Input.onEndEdit.AddListener((string s) => Calculate());
            t2Input.onEndEdit.AddListener((string s) => Calculate());
            l2Input.onEndEdit.AddListener(OnL2InputSubmit);
            resetButton.onClick.AddListener(LoadProblemValues);

            _rodMaterial = microRod.sharedMaterial;

            if (atoms != null && atoms.Length > 0)
            {
                _atomInitialPositions = new Vector3[atoms.Length];
                for (int i = 0; i < atoms.Length; i++)
                {
                    _atomInitialPositions[i] = atoms[i].anchoredPosition3D;
                }
            }

            Calculate();
        }
        void Update()
        {
            // Limits atom motion to about one step every 0.03 s. Resetting the timer to 0 drops
            // any overshoot.
            _atomTimer += Time.deltaTime;
            if (_atomTimer >= 0.03f)
            {
                AnimateAtoms();
                _atomTimer = 0f;
            }
        }
        /// <summary>
        /// Preset problem: L1 = 100, Δθ = 66.89 − 36.89 = 30 and L2 = 100.033, so α = 0.033 / 3000
        /// = 1.1 × 10⁻⁶ ... scaled 11.0, which falls in the first band.
        /// </summary>
        void LoadProblemValues()
        {

            l1Input.text = "100";
            t1Input.text = "36.89";
            t2Input.text = "66.89";
            // The range is set before the value so that 100.033 lies inside [100, 100.1] and is
            // not clamped.
            UpdateSliderRange(100f);

            l2Slider.value = 100.033f;
            l2Input.text = "100.033";

            Calculate();
        }
        void OnL1InputSubmit(string val)
        {
            // An invalid L1 keeps the old slider range, but the calculation still runs.
            if (float.TryParse(val, out float newL1)) UpdateSliderRange(newL1);
            Calculate();
        }
        void OnL2InputSubmit(string val)
        {
            if (float.TryParse(val, out float newL2))
            {
                _isUpdatingFromCode = true;

                // Widens the range so a typed L2 outside it is kept. The max gets a 0.05 margin,
                // while the min is set exactly.
                if (newL2 > l2Slider.maxValue) l2Slider.maxValue = newL2 + 0.05f;
                if (newL2 < l2Slider.minValue) l2Slider.minValue = newL2;

                l2Slider.value = newL2;

                // Called directly because OnSliderChange returns early while the flag is set.
                UpdateMicroscopeView(newL2);

                _isUpdatingFromCode = false;
                Calculate();
            }
        }
        void OnSliderChange(float val)
        {
            if (_isUpdatingFromCode) return;

            l2Input.text = val.ToString("F3");

            UpdateMicroscopeView(val);
            Calculate();
        }
        void UpdateMicroscopeView(float val)
        {
            float min = l2Slider.minValue;
            float max = l2Slider.maxValue;
            // Guards against equal bounds. The fills run from 0.5 to 1 and from 0.506 to 1, so a
            // mid-range ratio of 0.5 gives 0.75 and 0.753.
            if (Mathf.Approximately(max, min)) max += 0.1f; 
            float ratio = Mathf.InverseLerp(min, max, val);
            microscopeView.fillAmount = 0.5f + (0.5f * ratio);
            microscopeview1.fillAmount = 0.506f + (0.494f * ratio);
        }
        void UpdateSliderRange(float l1)
        {
            l2Slider.minValue = l1;
            l2Slider.maxValue = l1 + 0.1f;
        }

        void Calculate()
        {
            // Skips calculation until all four fields contain text.
            if (string.IsNullOrEmpty(l1Input.text) ||
                string.IsNullOrEmpty(t2Input.text) ||
                string.IsNullOrEmpty(l2Input.text) ||
                string.IsNullOrEmpty(t1Input.text))
            {
                return;
            }

            // Unparsable text stores 0 in the field value.
            float.TryParse(l1Input.text, out _l1);
            float.TryParse(l2Input.text, out _l2);
            float.TryParse(t1Input.text, out _t1);
            float.TryParse(t2Input.text, out _t2);

            // Rejects a rod that shrinks and a zero temperature change, which would divide by
            // zero.
            if (_l2 < _l1 || Mathf.Approximately(_t2, _t1))
            {
                alphaText.text = "Error";
                formulaValueText.text = "Error";
                SetMaterialText("", "", "", Color.gray);
                return;
            }

            float alpha = (_l2 - _l1) / (_l1 * (_t2 - _t1));
            // Converts to units of 10⁻⁶ K⁻¹, e.g. 0.000011 becomes 11.0.
            float alphaScaled = alpha * 1_000_000;

            UpdateAlphaFormula(_l1, _l2, _t1, _t2);
            alphaText.text = $"={alphaScaled:F1} × 10<sup>-6</sup> K<sup>-1</sup>";

            IdentifyMaterial(alphaScaled);
            UpdateVisuals(alpha);
        }
        void UpdateAlphaFormula(float l1, float l2, float t1, float t2)
        {
            // A TEXDraw expression in which doubled braces give literal braces. The numerator's L1
            // is printed without the F3 format the denominator uses.
            formulaValueText.text =
                $"$\\alpha = \\frac{{{l2:F3} - {l1}}}{{{l1:F3}({t2:F2} - {t1:F2})}}$";
        }

        /// <summary>
        /// Bands of ±1 around 11, 17 and 23 are tested in order. They do not overlap, so at most
        /// one matches.
        /// </summary>
        void IdentifyMaterial(float val)
        {
            if (Mathf.Abs(val - 11f) <= 1f)
            {
                SetMaterialText("B¯úvZ", "(Steel)", "", Color.green);

                ToggleRealMaterial(0); 
                return;
            }
            if (Mathf.Abs(val - 17f) <= 1f)
            {
                SetMaterialText("Zvgv", "(Copper)", "", new Color(1f, 0.55f, 0f));
                ToggleRealMaterial(1);
                return;
            }
            if (Mathf.Abs(val - 23f) <= 1f)
            {
                SetMaterialText("A¨vjywgwbqvg", "(Aluminium)", "", Color.yellow);
                    ToggleRealMaterial(2);
                    return;
            }
            
            // When no band matches, the material labels are cleared, the third text is shown and
            // every real-material object is hidden.
            SetMaterialText("", "", "ARvbv avZy", Color.gray);
            foreach (var mat in realMaterial) if (mat != null) mat.SetActive(false);
        }
        void SetMaterialText(string bMaterial, string material, string bUnknown, Color textColor)
        {
            bMaterialText.text = bMaterial;
            materialText.text = material;
            errorText.text = bUnknown;


            materialText.color = textColor;
            bMaterialText.color = textColor;
            errorText.color = textColor;
        }

        void UpdateVisuals(float alpha)
        {
            // θ2 from 0 to 100 maps blue to red, and values outside that range are clamped.
            float tempRatio = Mathf.Clamp01(_t2 / 100f);
            Color tempColor = Color.Lerp(Color.blue, Color.red, tempRatio);

            if (_rodMaterial != null) _rodMaterial.color = tempColor;

            // α × 10⁵ is clamped to 0–1 and then scaled to a 0–100 weight. The preset α of 1.1 ×
            // 10⁻⁵ gives 1.1, which clamps to full weight.
            float morphValue = Mathf.Clamp01(alpha * 100000f) * 100f;
            microRod.SetBlendShapeWeight(0, morphValue);
        }
        void AnimateAtoms()
        {
            if (atoms == null || _atomInitialPositions == null) return;

            // Jitter amplitude is 1 + 0.05·θ2, about 4.34 at 66.89 °C. Each axis offset lies
            // within ±2.5 times that amplitude.
            float intensity = 1f + (_t2 * 0.05f);
            float t = Time.time * 30f;
            for (int i = 0; i < atoms.Length; i++)
            {
                // Unassigned or destroyed atoms are skipped.
                if (!atoms[i]) continue;
                Vector3 basePos = _atomInitialPositions[i];

                float noiseX = (Mathf.PerlinNoise(t + basePos.x, basePos.y) - 0.5f) * 5f;
                // Adding t to a different noise coordinate for each axis makes the X and Y motion
                // differ.
                float noiseY = (Mathf.PerlinNoise(basePos.x, t + basePos.y) - 0.5f) * 5f;
                atoms[i].anchoredPosition3D = basePos + new Vector3(noiseX * intensity, noiseY * intensity, 0);
            }
        }
        /// <summary>
        /// Shows only the chosen material object. Null slots are skipped.
        /// </summary>
        void ToggleRealMaterial(int activeIndex)
        {
            for (int i = 0; i < realMaterial.Length; i++)
            {
                if (realMaterial[i] != null)
                {
                    realMaterial[i].SetActive(i == activeIndex);
                }
            }
        }
    }
}
