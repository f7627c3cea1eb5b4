/*
 * Keeps Celsius, Fahrenheit and Kelvin input fields in step. Editing a field or pressing its
 * button parses that field, converts through Celsius, writes the other two fields, fills three
 * gauge images from the Celsius value and shows the worked conversion steps. The _isUpdating flag
 * stops these text writes from firing the other fields' change handlers and recursing. Enabling
 * the component or pressing reset clears everything and reloads 30 °C.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _SSC.Script.Physic.Cha06Heat_On_Matter
{
    public class TemperatureLab : MonoBehaviour
    {
        [Header("Button")]
        [SerializeField] private Button cBtn;
        [SerializeField] private Button fBtn;
        [SerializeField] private Button kBtn;
        [SerializeField] private Button resetBtn;


        [Header("Inputs")]
        [SerializeField] private TMP_InputField inputC;
        [SerializeField] private TMP_InputField inputF;
        [SerializeField] private TMP_InputField inputK;

        [Header("Liquids")]
        [SerializeField] private Image liqC;
        [SerializeField] private Image liqF;
        [SerializeField] private Image liqK;

        [Header("Text")]
        [SerializeField] private TMP_Text mathText;

        // Constraints
        private float _celcius = 30f, MinC = -50f, MaxC = 150f;
        /// <summary>
        /// True while a conversion or reset writes into the input fields, so the onValueChanged
        /// callbacks those writes raise return at once.
        /// </summary>
        private bool _isUpdating = false;

        void OnEnable()
        {
            // On the first enable this runs before Start, so the first load goes through
            // CalculateFromC directly rather than through the listeners.
            ResetAll();
        }

        void Start()
        {
            // Listeners
            cBtn.onClick.AddListener(() => CalculateFromC());
            fBtn.onClick.AddListener(() => CalculateFromF());
            kBtn.onClick.AddListener(() => CalculateFromK());
            resetBtn.onClick.AddListener(ResetAll);

            inputC.onValueChanged.AddListener(a => { if (!_isUpdating) CalculateFromC(); });
            inputF.onValueChanged.AddListener(a => { if (!_isUpdating) CalculateFromF(); });
            inputK.onValueChanged.AddListener(a => { if (!_isUpdating) CalculateFromK(); });

            InitializeLab();
        }

        private void InitializeLab()
        {
            inputC.text = _celcius.ToString();
            CalculateFromC();
        }

        private void CalculateFromC()
        {
            if (_isUpdating) return;
            // Text that does not parse, such as an empty field or a lone minus sign while typing,
            // leaves the other fields and the gauges as they were.
            if (!float.TryParse(inputC.text, out float c)) return;

            _isUpdating = true;
            // Example: 30 °C gives 30 × 9 / 5 + 32 = 86 °F and 303.15 K.
            float f = (c * 9f / 5f) + 32f;
            float k = c + 273.15f;

            inputF.text = f.ToString("F2");
            inputK.text = k.ToString("F2");

            UpdateLiquid(c);
            GenerateBanglaMath("C", c, f, k);
            _isUpdating = false;
        }

        private void CalculateFromF()
        {
            if (_isUpdating) return;
            if (!float.TryParse(inputF.text, out float f)) return;

            _isUpdating = true;
            // Example: 212 °F gives (212 − 32) × 5 / 9 = 100 °C and 373.15 K.
            float c = (f - 32f) * 5f / 9f;
            float k = c + 273.15f;

            inputC.text = c.ToString("F2");
            inputK.text = k.ToString("F2");

            UpdateLiquid(c);
            GenerateBanglaMath("F", c, f, k);
            _isUpdating = false;
        }

        private void CalculateFromK()
        {
            if (_isUpdating) return;
            if (!float.TryParse(inputK.text, out float k)) return;

            _isUpdating = true;
            float c = k - 273.15f;
            float f = (c * 9f / 5f) + 32f;

            inputC.text = c.ToString("F2");
            inputF.text = f.ToString("F2");

            UpdateLiquid(c);
            GenerateBanglaMath("K", c, f, k);
            _isUpdating = false;
        }

        private void UpdateLiquid(float c)
        {
            // InverseLerp clamps, so anything below −50 °C shows an empty gauge and anything above
            // 150 °C a full one; 30 °C gives 80 / 200 = 0.4.
            float normalized = Mathf.InverseLerp(MinC, MaxC, c);
            liqC.fillAmount = normalized;
            liqF.fillAmount = normalized;
            liqK.fillAmount = normalized;
        }

        private void ResetAll()
        {
            // The guard is raised so that clearing the fields starts no conversions.
            _isUpdating = true;
            inputC.text = ""; inputF.text = ""; inputK.text = "";
            // InitializeLab refills the gauges from 30 °C right after this, so these 0.35 values
            // become 0.4.
            liqC.fillAmount = 0.35f; liqF.fillAmount = 0.35f; liqK.fillAmount = 0.35f;
            _isUpdating = false;
            InitializeLab();
        }

        /// <summary>
        /// The steps display 273.15, the same constant the conversion uses.
        /// </summary>
        private void GenerateBanglaMath(string source, float c, float f, float k)
        {
            string result;
            // Each case starts from the field the user edited and then shows the two derived
            // values; an unknown source clears the text.
            switch (source)
            {
                case "C":
                    result = $"C = {c:F2}°\n" +
                             $"F = 9/5(C) + 32\n" +
                             $"   = 9/5({c:F2}) + 32 = {f:F2}°F\n" +
                             $"K = C + 273.15\n" +
                             $"  = {c:F2} + 273.15 = {k:F2}K";
                    break;
                case "F":
                    result = $"F = {f:F2}°\n" +
                             $"C = 5/9(F - 32)\n" +
                             $"   = 5/9({f:F2} - 32) = {c:F2}°C\n" +
                             $"K = C + 273.15\n" +
                             $"   = {c:F2} + 273.15 = {k:F2}K";
                    break;
                case "K":
                    result = $"K = {k:F2}\n" +
                             $"C = K - 273.15\n" +
                             $"   = {k:F2} - 273.15 = {c:F2}°C\n" +
                             $"F = 9/5(C) + 32\n" +
                             $"   = 9/5({c:F2}) + 32 = {f:F2}°F";
                    break;
                default:
                    result = "";
                    break;
            }

            mathText.text = result;
        }
    }
}
