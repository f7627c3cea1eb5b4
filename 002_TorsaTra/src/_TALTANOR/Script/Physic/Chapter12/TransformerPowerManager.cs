/*
 * Keeps primary and secondary voltage and current in sync across sliders, text inputs and value
 * labels, and renders a TeX worked calculation of primary and secondary power. A slider change, or
 * an input change that parses as a number, rounds the value to two decimals, stores it in the
 * matching private field, mirrors it to the paired control and rebuilds the text. Each rebuild
 * ends by raising OnValuesChanged, so listeners reading the getters see the stored values.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TexDrawLib;
using System;

namespace _TALTANOR.Script.Physic.Chapter12
{
    public class TransformerPowerManager : MonoBehaviour
    {
        [Header("UI Dropdown")]
        public TMP_Dropdown targetDropdown; 

        [Header("Sliders")]
        public Slider sliderVp; 
        public Slider sliderVs;
        public Slider sliderIp;
        public Slider sliderIs;

        [Header("Input Fields")]
        public TMP_InputField inputVp;
        public TMP_InputField inputVs;
        public TMP_InputField inputIp;
        public TMP_InputField inputIs;

        public TEXDraw mathStepsText;
        
        [Header("Show Value")]
        public TextMeshProUGUI ipValue;
        public TextMeshProUGUI isValue;
        public TextMeshProUGUI vpValue;
        public TextMeshProUGUI vsValue;
        
        // Giá trị mặc định ban đầu
        private float _vp = 220f;
        private float _vs = 110f;
        private float _ip = 5f;
        private float _is = 10f;

        /// <summary>
        /// Listeners are attached before the sliders get their starting values, so setting them
        /// runs UpdateValue and fills the inputs and labels. A Unity Slider raises onValueChanged
        /// only when its value changes, so the final CalculateAndDisplayMath still renders text if
        /// a slider already held its value.
        /// </summary>
        private void Start()
        {
            // Lắng nghe sự kiện thay đổi từ Slider
            sliderVp.onValueChanged.AddListener((val) => UpdateValue(ref _vp, val, inputVp, vpValue, " V"));
            sliderVs.onValueChanged.AddListener((val) => UpdateValue(ref _vs, val, inputVs, vsValue, " V"));
            sliderIp.onValueChanged.AddListener((val) => UpdateValue(ref _ip, val, inputIp, ipValue, " A"));
            sliderIs.onValueChanged.AddListener((val) => UpdateValue(ref _is, val, inputIs, isValue, " A"));

            // Lắng nghe sự kiện thay đổi từ Input Field
            inputVp.onValueChanged.AddListener((val) => UpdateFromInput(ref _vp, val, sliderVp));
            inputVs.onValueChanged.AddListener((val) => UpdateFromInput(ref _vs, val, sliderVs));
            inputIp.onValueChanged.AddListener((val) => UpdateFromInput(ref _ip, val, sliderIp));
            inputIs.onValueChanged.AddListener((val) => UpdateFromInput(ref _is, val, sliderIs));

            // Cập nhật khi đổi Target
            targetDropdown.onValueChanged.AddListener((a) =>
            {
                CalculateAndDisplayMath();
            });

            // Set giá trị ban đầu cho UI
            sliderVp.value = _vp;
            sliderVs.value = _vs;
            sliderIp.value = _ip;
            sliderIs.value = _is;
        
            CalculateAndDisplayMath();
        }

        /// <summary>
        /// The field is passed by ref so one helper serves all four quantities. For example,
        /// 3.14159 is stored and shown as 3.14.
        /// </summary>
        private void UpdateValue(ref float targetVar, float newValue, TMP_InputField inputField, TextMeshProUGUI textUI, string unit)
        {
            targetVar = (float)Math.Round(newValue, 2);
            if(inputField != null) inputField.text = targetVar.ToString();
            if(textUI != null) textUI.text = targetVar.ToString() + unit;
            CalculateAndDisplayMath();
        }

        /// <summary>
        /// Text that fails float.TryParse, such as an empty field or a lone minus sign while
        /// typing, is ignored, so the stored value and the math text stay as they were.
        /// </summary>
        private void UpdateFromInput(ref float targetVar, string stringValue, Slider slider)
        {
            if (float.TryParse(stringValue, out float result))
            {
                targetVar = (float)Math.Round(result, 2);
                if (slider != null) slider.value = targetVar;
                CalculateAndDisplayMath();
            }
        }

        private void CalculateAndDisplayMath() 
        {
            float Pp = _vp * _ip;
            float Ps = _vs * _is;

            // Index 0 shows both power blocks plus the ideal/real verdict, 1 only the primary
            // block and 2 only the secondary block; any other index yields an empty string.
            int selectedIndex = targetDropdown.value;
            string mathString = "";

            if (selectedIndex == 0 || selectedIndex == 1) // Primary
            {
                mathString += "\\color{#ff9800}Primary Power:\\\\\n";
                mathString += "P_p = V_p \\times I_p\\\\\n";
                mathString += $"P_p = {_vp} \\times {_ip}\\\\\n";
                mathString += $"\\textbf{{P_p = {Pp:F2} W}}\\\\\n\n";
            }
            
            if (selectedIndex == 0 || selectedIndex == 2) // Secondary
            {
                mathString += "\\color{#00bcd4}Secondary Power:\\\\\n";
                mathString += "P_s = V_s \\times I_s\\\\\n";
                mathString += $"P_s = {_vs} \\times {_is}\\\\\n";
                mathString += $"\\textbf{{P_s = {Ps:F2} W}}\\\\\n";
            }

            if (selectedIndex == 0)
            {
                // Powers within 0.1 W count as equal. With 220 V × 5 A = 1100 W and 110 V × 10 A =
                // 1100 W the result is Ideal; with 110 V × 9 A = 990 W it is Real.
                if (Mathf.Abs(Pp - Ps) < 0.1f)
                    mathString += "\\vspace{10}\\color{#4caf50}\\textbf{Ideal Transformer (P_p = P_s)}";
                else
                    mathString += "\\vspace{10}\\color{#f44336}\\textbf{Real Transformer (P_p \\neq P_s)}";
            }

            if (mathStepsText != null) mathStepsText.text = mathString;
            // Raised on every rebuild, including dropdown changes, so subscribers can be notified
            // with unchanged values.
            OnValuesChanged?.Invoke();
        }

        public float GetVp() => _vp;
        public float GetVs() => _vs;
        public float GetIp() => _ip;
        public float GetIs() => _is;
        public event Action OnValuesChanged;
    }
}
