/*
 * Shows that a temperature change has the same size in Celsius and Kelvin and is 1.8 times larger
 * in Fahrenheit. Three input fields are kept in step, and three bars grow in proportion to each
 * change. Both preset buttons and the input handler do the same work: compute all three values,
 * write them into the fields, set the bar targets and choose which equation object is visible.
 * Update then eases each bar toward its target every frame. The shared isCodeUpdating flag stops
 * field writes made by code from re-entering the input handler.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Physic.Cha06Heat_On_Matter
{
    public class DeltaSimulation : MonoBehaviour
    {
        [Header("Input Field")]
        [SerializeField] private Button celciusBtn;
        [SerializeField] private Button farenhightBtn;
        [SerializeField] private Button resetBtn;

        [Header("Input Fields")]
        public TMP_InputField inputDeltaC;
        public TMP_InputField inputDeltaF;
        public TMP_InputField inputDeltaK;

        [Header("Visual Bars (RectTransform)")]
        public RectTransform barC; 
        public RectTransform barF;
        public RectTransform barK;

        [Header("UI Text")]
        public TMP_Text explanationText;
        [SerializeField] private GameObject[] equationText;

        /// <summary>
        /// Bar height per unit of change, e.g. ΔC = 50 gives a target of 150 and ΔF = 90 gives 270.
        /// </summary>
        private float visualScale = 3f;
        /// <summary>
        /// Multiplied by Time.deltaTime to give each frame's lerp fraction, so larger values close
        /// the gap faster.
        /// </summary>
        private float animSpeed = 8f;

        /// <summary>
        /// Written by SetTargets and read every frame by Update.
        /// </summary>
        private float targetH_C, targetH_F, targetH_K;

        /// <summary>
        /// Set around every text write made by code, because those writes raise onValueChanged and
        /// would otherwise recompute and rewrite the other fields.
        /// </summary>
        private bool isCodeUpdating = false; 
        private void OnEnable()
        {
            ResetAll();
        }
        void Start()
        {
            celciusBtn.onClick.AddListener(OnClick_Math4);
            farenhightBtn.onClick.AddListener(OnClick_Math5);
            resetBtn.onClick.AddListener(OnClick_Custom);
            // Each lambda tags its source field so OnInputChanged knows which value the user typed
            // and which two to derive.
            inputDeltaC.onValueChanged.AddListener((string val) => OnInputChanged('C', val));
            inputDeltaF.onValueChanged.AddListener((string val) => OnInputChanged('F', val));
            inputDeltaK.onValueChanged.AddListener((string val) => OnInputChanged('K', val));

            ResetAll();
        }

        void Update()
        {
            LerpBar(barC, targetH_C);
            LerpBar(barF, targetH_F);
            LerpBar(barK, targetH_K);
        }
        /// <summary>
        /// Preset: ΔC = 50 gives ΔF = 50 × 1.8 = 90 and ΔK = 50, and shows equation 0.
        /// </summary>
        void OnClick_Math4()
        {
            isCodeUpdating = true;

            float val = 50f;
            float varF = val * 1.8f;
            float varK = val;

            inputDeltaC.text = val.ToString();
            inputDeltaF.text = varF.ToString();
            inputDeltaK.text = varK.ToString();

            SetTargets(val, varF, varK);
            ActivateEquation(0);

            isCodeUpdating = false;
        }

        void OnClick_Math5()
        {
            isCodeUpdating = true;

            float val = 108f;
            // 108 / 1.8 = 60, shown as "60.0" with F1, and Kelvin takes the same value. Equation 1
            // is shown.
            float varC = val / 1.8f;
            float varK = varC;

            inputDeltaC.text = varC.ToString("F1");
            inputDeltaF.text = val.ToString();
            inputDeltaK.text = varK.ToString("F1");

            SetTargets(varC, val, varK);
            ActivateEquation(1);
            isCodeUpdating = false;
        }

        void OnClick_Custom()
        {
            ResetAll();
        }

        void OnInputChanged(char type, string value)
        {
            if (isCodeUpdating) return;

            // When parsing fails, for example on empty text or a lone "-", inputVal is 0, so the
            // other fields show 0.0.
            float.TryParse(value, out float inputVal);
            bool isCorrected = false;

            // Only an upper cap is applied, so negative changes pass through. The edited field is
            // rewritten only when capped, which leaves a normal entry such as "1" as typed instead
            // of reformatting it to "1.0" mid-edit.
            if (inputVal > 300f)
            {
                inputVal = 300f;
                isCorrected = true;
            }

            float c = 0, f = 0, k = 0;
            // Raised before writing the other two fields, since each of those writes fires this
            // handler again.
            isCodeUpdating = true;

            switch (type)
            {
                case 'C':
                    c = inputVal;
                    f = c * 1.8f;
                    k = c;
                    if (isCorrected) inputDeltaC.text = c.ToString("F1");

                    inputDeltaF.text = f.ToString("F1");
                    inputDeltaK.text = k.ToString("F1");
                    break;

                case 'F':
                    f = inputVal;
                    c = f / 1.8f;
                    k = c;
                    if (isCorrected) inputDeltaF.text = f.ToString("F1");

                    inputDeltaC.text = c.ToString("F1");
                    inputDeltaK.text = k.ToString("F1");
                    break;

                case 'K':
                    k = inputVal;
                    c = k;
                    f = k * 1.8f;
                    if (isCorrected) inputDeltaK.text = k.ToString("F1");

                    inputDeltaC.text = c.ToString("F1");
                    inputDeltaF.text = f.ToString("F1");
                    break;
            }
            // Equation index 2 is the one used for free entry and after a reset.
            ActivateEquation(2);

            SetTargets(c, f, k);
            explanationText.text = $"ΔC={c:F1}, ΔF={f:F1}, ΔK={k:F1} ";

            isCodeUpdating = false;
        }

        void SetTargets(float c, float f, float k)
        {
            // Abs makes a negative change draw a bar of the same height as the positive one.
            targetH_C = Mathf.Abs(c) * visualScale;
            targetH_F = Mathf.Abs(f) * visualScale;
            targetH_K = Mathf.Abs(k) * visualScale;
        }

        /// <summary>
        /// Exponential easing: each frame closes the fraction deltaTime × animSpeed of the
        /// remaining gap, about 0.13 at 60 fps. Mathf.Lerp clamps that fraction to 1 on long
        /// frames.
        /// </summary>
        void LerpBar(RectTransform bar, float target)
        {
            Vector2 size = bar.sizeDelta;
            size.y = Mathf.Lerp(size.y, target, Time.deltaTime * animSpeed);
            bar.sizeDelta = size;
        }
        /// <summary>
        /// Shows only the object at the index and hides the rest. Null slots are skipped, and an
        /// index outside the array hides them all.
        /// </summary>
        void ActivateEquation(int indexToActivate)
        {
            for (int i = 0; i < equationText.Length; i++)
            {
                if (equationText[i] != null)
                {
                    equationText[i].SetActive(i == indexToActivate);
                }
            }
        }
        /// <summary>
        /// Runs from OnEnable and again in Start after the listeners exist. The flag keeps the zero
        /// writes from reaching OnInputChanged.
        /// </summary>
        void ResetAll()
        {
            isCodeUpdating = true;

            inputDeltaC.text = "0";
            inputDeltaF.text = "0";
            inputDeltaK.text = "0";

            SetTargets(0, 0, 0);
            explanationText.text = "";
            ActivateEquation(2);

            isCodeUpdating = false;
        }
    }
}
