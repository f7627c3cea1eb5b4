/*
 * Converts a non-negative integer, entered as decimal text or picked on a slider, into decimal,
 * binary, octal and hexadecimal labels. Start wires the button, end-of-edit and slider events, and
 * OnDestroy removes those same listeners. Typed input is parsed and pushed to the slider, slider
 * moves are written back into the input, and UpdateDisplays fills each assigned label.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Phys.HSC_Part2.CH10
{
    public class NumberSystemVisualizer : MonoBehaviour
    {
        [Header("UI References")] public TMP_InputField decimalInput;

        public Button convertButton;
        public TextMeshProUGUI decimalText;
        public TextMeshProUGUI binaryText;
        public TextMeshProUGUI octalText;
        public TextMeshProUGUI hexText;
        public Slider numberSlider; // 0 .. 2^maxBits-1

        [Header("Settings")] public int maxBits = 32; // limits to 2147483647 by default

        private void Start()
        {
            if (convertButton != null)
                convertButton.onClick.AddListener(OnConvertClicked);

            if (decimalInput != null)
            {
                decimalInput.contentType = TMP_InputField.ContentType.IntegerNumber;
                decimalInput.onEndEdit.AddListener(OnInputEndEdit);
            }

            if (numberSlider != null)
            {
                numberSlider.minValue = 0;
                // Bits are capped at 31 so the range fits a non-negative int; maxBits 8 gives 0 to
                // 255, and the default 32 gives 0 to 2147483647.
                double maxVal = System.Math.Min(int.MaxValue, System.Math.Pow(2, Mathf.Min(maxBits, 31)) - 1);
                numberSlider.maxValue = (float)maxVal;
                numberSlider.onValueChanged.AddListener(OnSliderChanged);
            }

            UpdateDisplays(0);
        }

        void OnInputEndEdit(string s)
        {
            OnConvertClicked();
        }

        void OnSliderChanged(float v)
        {
            // The float max rounds up to 2^31, which int can't hold, so the rounded value is
            // clamped to int.MaxValue before converting.
            int n = (int)System.Math.Min(int.MaxValue, System.Math.Round((double)v));
            if (decimalInput != null)
                decimalInput.text = n.ToString();
            UpdateDisplays(n);
        }

        void OnConvertClicked()
        {
            if (decimalInput == null) return;

            if (int.TryParse(decimalInput.text, out int n))
            {
                // Negative input is clamped to 0.
                n = Mathf.Max(0, n);

                if (numberSlider != null)
                    numberSlider.value = n;

                UpdateDisplays(n);
            }
            else
            {
                // Text that does not parse as an int, such as empty or out-of-range text, shows 0
                // and leaves the input and slider untouched.
                UpdateDisplays(0);
            }
        }

        void UpdateDisplays(int n)
        {
            if (decimalText != null)
                decimalText.text = n.ToString();

            if (binaryText != null)
                binaryText.text = ToBinaryTrimmed(n);

            if (octalText != null)
                octalText.text = ToOctal(n);

            if (hexText != null)
                hexText.text = ToHex(n);
        }

        // trimmed
        static string ToBinaryTrimmed(int n)
        {
            if (n == 0) return "0";

            StringBuilder sb = new StringBuilder();
            bool started = false;

            // supports up to 32 bits internally
            for (int i = 31; i >= 0; i--)
            {
                // Scans from bit 31 down and drops bits until the first 1, so 5 becomes 101.
                int bit = (n >> i) & 1;

                if (!started)
                {
                    if (bit == 1)
                    {
                        started = true;
                        sb.Append('1');
                    }
                    continue;
                }

                sb.Append(bit == 1 ? '1' : '0');
            }

            return sb.ToString();
        }

        // octal representation
        static string ToOctal(int n)
        {
            if (n == 0) return "0";

            StringBuilder sb = new StringBuilder();
            int x = n;
            while (x > 0)
            {
                // Takes three bits per octal digit from the low end and prepends each one; 83
                // yields digits 3, 2 and 1, read as 123.
                int val = x & 0x7;
                sb.Insert(0, (char)('0' + val));
                x >>= 3;
            }
            return sb.ToString();
        }

        // hexadecimal
        static string ToHex(int n)
        {
            // Uppercase hex with no padding; for example, 255 gives FF.
            return n.ToString("X");
        }

        void OnDestroy()
        {
            if (convertButton != null) convertButton.onClick.RemoveListener(OnConvertClicked);
            if (decimalInput != null) decimalInput.onEndEdit.RemoveListener(OnInputEndEdit);
            if (numberSlider != null) numberSlider.onValueChanged.RemoveListener(OnSliderChanged);
        }
    }
}
