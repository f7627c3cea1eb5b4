/*
 * Solves the heat equation Q = m·s·(θ2 − θ1) for whichever quantity the dropdown selects, using
 * the other four stored in fields. Each quantity has a slider and an input field kept in step, and
 * either one triggers CalculateAndSimulate. That method computes the target, writes it back to its
 * own controls without notification, renders the TEXDraw working and result, and updates the
 * water's scale, color and temperature label. UpdateUIState locks the solved quantity's controls
 * and switches formula objects by enum index. Awake attaches listeners and sets isInitialized;
 * OnEnable then restores the defaults.
 */
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _SSC.Script.Physic.Cha06Heat_On_Matter
{
    public class HeatSimulation : MonoBehaviour
    {
        /// <summary>
        /// The order matters: a dropdown index is cast straight to this enum, and the value is used
        /// to index formulas and sliderFunctions, so both must follow Q, M, S, T1, T2.
        /// </summary>
        public enum SolveTarget { Q, M, S, T1, T2 }
        public SolveTarget currentTarget = SolveTarget.Q;

        [Header("UI Inputs")]
        public Slider qSlider, mSlider, sSlider, t1Slider, t2Slider;
        public TMP_InputField qInput, mInput, sInput, t1Input, t2Input;
        public TMP_Dropdown targetDropdown;

        public TEXDraw mathStepsText, resultText;

        [Header("Visual Elements")]
        public Transform waterObject;
        public Renderer waterRenderer;
        public TMP_Text tempDisplay3D;

        [SerializeField] private GameObject[] formulas;
        [SerializeField] private GameObject[] sliderFunctions;

        /// <summary>
        /// Current working values. CalculateAndSimulate overwrites whichever one is the target.
        /// </summary>
        private float Q, m, s, t1, t2;
        /// <summary>
        /// Q has no default because a reset solves for it: 1 × 800 × (40 − 10) = 24000 J.
        /// </summary>
        [SerializeField] private float defulteS = 800, defulteM = 1f, defulteT1 = 10f, defulteT2 = 40f;
        /// <summary>
        /// Slider callbacks can fire before Awake finishes wiring, and this flag keeps
        /// CalculateAndSimulate from running until then.
        /// </summary>
        private bool isInitialized = false;

        void Awake()
        {
            targetDropdown.onValueChanged.AddListener(OnTargetChanged);

            qSlider.onValueChanged.AddListener(_ => SyncFromSlider("Q"));
            mSlider.onValueChanged.AddListener(_ => SyncFromSlider("m"));
            sSlider.onValueChanged.AddListener(_ => SyncFromSlider("s"));
            t1Slider.onValueChanged.AddListener(_ => SyncFromSlider("t1"));
            t2Slider.onValueChanged.AddListener(_ => SyncFromSlider("t2"));

            qInput.onEndEdit.AddListener(_ => SyncFromInput("Q"));
            mInput.onEndEdit.AddListener(_ => SyncFromInput("m"));
            sInput.onEndEdit.AddListener(_ => SyncFromInput("s"));
            t1Input.onEndEdit.AddListener(_ => SyncFromInput("t1"));
            t2Input.onEndEdit.AddListener(_ => SyncFromInput("t2"));

            isInitialized = true;
        }
        private void OnEnable()
        {
            ResetValue();
        }
        void OnTargetChanged(int index)
        {
            currentTarget = (SolveTarget)index;
            UpdateUIState();
            CalculateAndSimulate();
        }

        /// <summary>
        /// Unparsable text leaves both the value and the slider unchanged but still recalculates.
        /// SetValueWithoutNotify keeps SyncFromSlider from firing back.
        /// </summary>
        void SyncFromInput(string key)
        {
            switch (key)
            {
                case "Q": if (float.TryParse(qInput.text, out float q)) { Q = q; qSlider.SetValueWithoutNotify(Q); } break;
                case "m": if (float.TryParse(mInput.text, out float m_val)) { m = m_val; mSlider.SetValueWithoutNotify(m); } break;
                case "s": if (float.TryParse(sInput.text, out float s_val)) { s = s_val; sSlider.SetValueWithoutNotify(s); } break;
                case "t1": if (float.TryParse(t1Input.text, out float t_1)) { t1 = t_1; t1Slider.SetValueWithoutNotify(t1); } break;
                case "t2": if (float.TryParse(t2Input.text, out float t_2)) { t2 = t_2; t2Slider.SetValueWithoutNotify(t2); } break;
            }
            CalculateAndSimulate();
        }

        /// <summary>
        /// Writing the field's text does not raise onEndEdit, so no loop back into SyncFromInput
        /// occurs.
        /// </summary>
        void SyncFromSlider(string key)
        {
            switch (key)
            {
                case "Q": Q = qSlider.value; qInput.text = Q.ToString("F2"); break;
                case "m": m = mSlider.value; mInput.text = m.ToString("F2"); break;
                case "s": s = sSlider.value; sInput.text = s.ToString("F2"); break;
                case "t1": t1 = t1Slider.value; t1Input.text = t1.ToString("F2"); break;
                case "t2": t2 = t2Slider.value; t2Input.text = t2.ToString("F2"); break;
            }
            CalculateAndSimulate();
        }

        void CalculateAndSimulate()
        {
            if (!isInitialized) return;

            string steps = "";
            string resultStr = "";
            float dt = t2 - t1;

            switch (currentTarget)
            {
                case SolveTarget.Q:
                    Q = m * s * dt;
                    qSlider.SetValueWithoutNotify(Q);
                    qInput.SetTextWithoutNotify(Q.ToString("F2"));
                    // The doubled braces in these verbatim interpolated strings produce the
                    // literal braces TEXDraw needs.
                    steps = $@"Q = {m:F2} \times {s:F2} \times ({t2:F2} - {t1:F2})";
                    resultStr = $@"Q = {Q:F2} \, J";
                    break;

                case SolveTarget.M:
                    // A zero divisor yields 0 instead of an infinite or NaN value. Example: 24000
                    // / (800 × 30) = 1 kg.
                    m = (s * dt == 0) ? 0 : Q / (s * dt);
                    mSlider.SetValueWithoutNotify(m);
                    mInput.SetTextWithoutNotify(m.ToString("F3"));
                    steps = $@"m = \frac{{{Q:F2}}}{{{s:F2} \times ({t2:F2} - {t1:F2})}}";
                    resultStr = $@"m = {m:F3} \, kg";
                    break;

                case SolveTarget.S:
                    // m·dt is the divisor for s. With Q = 24000, m = 1 and dt = 30, s = 800.
                    float heatCap = m * dt;
                    s = (heatCap == 0) ? 0 : Q / heatCap;
                    sSlider.SetValueWithoutNotify(s);
                    sInput.SetTextWithoutNotify(s.ToString("F1"));
                    steps = $@"s = \frac{{{Q:F2}}}{{{m:F2} \times ({t2:F2} - {t1:F2})}}";
                    resultStr = $@"s = {s:F1} \, J \, kg^{{-1}} \, K^{{-1}}";
                    break;

                case SolveTarget.T2:
                    // With m·s = 0, θ2 falls back to θ1. Example: 24000 / (1 × 800) + 10 = 40.
                    t2 = (m * s == 0) ? t1 : Q / (m * s) + t1;
                    t2Slider.SetValueWithoutNotify(t2);
                    t2Input.SetTextWithoutNotify(t2.ToString("F2"));
                    steps = $@"\theta_2 = \frac{{{Q:F2}}}{{{m:F2} \times {s:F2}}} + {t1:F2}";
                    resultStr = $@"\theta_2 = {t2:F2} \, ^\circ C";
                    break;

                case SolveTarget.T1:
                    // Mirrors the θ2 case: 40 − 24000 / 800 = 10. A zero product keeps θ1 equal to
                    // θ2.
                    t1 = (m * s == 0) ? t2 : t2 - (Q / (m * s));
                    t1Slider.SetValueWithoutNotify(t1);
                    t1Input.SetTextWithoutNotify(t1.ToString("F2"));
                    steps = $@"\theta_1 = {t2:F2} - \frac{{{Q:F2}}}{{{m:F2} \times {s:F2}}}";
                    resultStr = $@"\theta_1 = {t1:F2} \, ^\circ C";
                    break;
            }

            mathStepsText.text = steps;
            resultText.text = resultStr;
            UpdateVisuals();
        }

        void UpdateUIState()
        {
            // The chained assignment locks both the slider and the field of the solved quantity.
            qSlider.interactable = qInput.interactable = (currentTarget != SolveTarget.Q);
            mSlider.interactable = mInput.interactable = (currentTarget != SolveTarget.M);
            sSlider.interactable = sInput.interactable = (currentTarget != SolveTarget.S);
            t1Slider.interactable = t1Input.interactable = (currentTarget != SolveTarget.T1);
            t2Slider.interactable = t2Input.interactable = (currentTarget != SolveTarget.T2);

            for (int i = 0; i < formulas.Length; i++)
            {
                if (formulas[i] != null)
                    formulas[i].SetActive(i == (int)currentTarget);
            }

            // The inverse of the formulas loop: every slider-function object except the solved one
            // stays visible.
            for (int i = 0; i < sliderFunctions.Length; i++)
            {
                if (sliderFunctions[i] != null)
                    sliderFunctions[i].SetActive(i != (int)currentTarget);
            }
        }

        void UpdateVisuals()
        {
            // Mass sets the cube size: m = 1 gives 0.5, and m = 10 is clamped to 2.5.
            float volumeScale = Mathf.Clamp(m * 0.5f, 0.2f, 2.5f);
            waterObject.localScale = new Vector3(volumeScale, volumeScale, volumeScale);

            // θ2 from 0 to 100 °C maps blue to red. For example, 40 °C gives ratio 0.4.
            float heatRatio = Mathf.InverseLerp(0, 100, t2);
            waterRenderer.material.color = Color.Lerp(new Color(0, 0.5f, 1), Color.red, heatRatio);
            tempDisplay3D.text = t2.ToString("F1") + "°C";
        }
        public void ResetValue()
        {
            currentTarget = SolveTarget.Q;
            // SetValueWithoutNotify keeps OnTargetChanged from running part-way through the reset.
            targetDropdown.SetValueWithoutNotify(0);
            // Setting value can fire SyncFromSlider and recalculate with half-reset fields. The
            // final CalculateAndSimulate, run after all four fields are assigned, produces the
            // consistent result.
            mSlider.value = defulteM;
            sSlider.value = defulteS;

            t1Slider.value = defulteT1;
            t2Slider.value = defulteT2;

            // The fields are also assigned directly, because slider.value notifies only on an
            // actual change.
            m = defulteM;
            s = defulteS;
            t1 = defulteT1;
            t2 = defulteT2;

            mInput.text = m.ToString("F2");
            sInput.text = s.ToString("F2");
            t1Input.text = t1.ToString("F2");
            t2Input.text = t2.ToString("F2");

            UpdateUIState();
            CalculateAndSimulate();
        }
    }
}
