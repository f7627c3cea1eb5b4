using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Ch6
{
    /// <summary>
    /// Keeps one mole amount as the single source of truth; every slider maps back to moles and all
    /// four pillars are redrawn from it.
    /// </summary>
    public class MoleConverterController : MonoBehaviour
    {
        [Header("--- UI References ---")]
        public TextMeshProUGUI txtInstruction;
        public TextMeshProUGUI txtNotebookMath;

        [Header("--- Controls (The 4 Pillars) ---")]
        public Slider sldMoles;   // Pillar 1: n (Mole)
        public Slider sldMass;    // Pillar 2: W (Mass)
        public Slider sldVolume;  // Pillar 3: V (Volume - Gas Only)
        public Slider sldParticles; // Pillar 4: N (Number of Particles)

        [Header("--- Element & Challenges ---")]
        public TMP_Dropdown dropdownElement; // C, H2O, CO2, H2
        public Button btnChallenge1; // CO2 1L -> Particles
        public Button btnChallenge2; // CO2 5 Particles -> Volume
        public Button btnChallenge3; // H2 10g -> Volume

        [Header("--- 3D/2D Visual Elements ---")]
        public Transform scalePan;      // Physical scale pan which moves down with mass
        public TextMeshPro txtScaleReadout; // 3D text for exact mass

        public Transform balloonObj;    // Visual balloon that grows with Gas Volume
        public TextMeshPro txtBalloonVolume;

        public ParticleSystem particleHologram; // Visual particle counter
        public TextMeshPro txtParticleCount;

        // Data
        private float currentMolarMass = 44f; // g/mol (Default: CO2)
        private bool isGas = true;
        private string elementSymbol = "CO_2"; // LaTeX syntax for TEXDraw

        // State tracking to avoid recursive infinite loops during UI update
        private bool isUpdatingUI = false;
        /// <summary>
        /// Avogadro's number is stored as a mantissa in units of 10^23, so particle slider values
        /// and readouts are also in units of 10^23.
        /// </summary>
        private const float AVOGADRO = 6.023f;
        /// <summary>
        /// Litres per mole of gas at standard conditions; used both to convert the volume slider
        /// and in the notebook formula.
        /// </summary>
        private const float MOLAR_VOLUME = 22.4f;
        private float currentMoles = 1.0f;

        private void Start()
        {
            // Setup Listeners
            if (dropdownElement) dropdownElement.onValueChanged.AddListener(OnElementChanged);

            // Connect Chain Sliders: Moving ANY slider updates the global universe
            if (sldMoles) sldMoles.onValueChanged.AddListener(v => { SyncUniverseFromMoles(v, "n"); });
            // Each slider converts its own unit back to moles, e.g. a mass of 22 g with CO2 gives
            // 22 / 44 = 0.5 mol.
            if (sldMass) sldMass.onValueChanged.AddListener(v => { SyncUniverseFromMoles(v / currentMolarMass, "W"); });
            if (sldVolume) sldVolume.onValueChanged.AddListener(v => { SyncUniverseFromMoles(v / MOLAR_VOLUME, "V"); });
            if (sldParticles) sldParticles.onValueChanged.AddListener(v => { SyncUniverseFromMoles(v / AVOGADRO, "N"); });

            // Setup Challenges
            if (btnChallenge1) btnChallenge1.onClick.AddListener(RunChallenge1);
            if (btnChallenge2) btnChallenge2.onClick.AddListener(RunChallenge2);
            if (btnChallenge3) btnChallenge3.onClick.AddListener(RunChallenge3);

            // Initialize to CO2 (Gas)
            OnElementChanged(2);
        }

        /// <summary>
        /// Index order must match the dropdown options; an index outside 0 to 3 leaves the previous
        /// element's data in place.
        /// </summary>
        private void OnElementChanged(int index)
        {
            // index 0: Carbon, 1: Water, 2: CO2, 3: H2
            switch (index)
            {
                case 0: currentMolarMass = 12f; isGas = false; elementSymbol = "C"; break;
                case 1: currentMolarMass = 18f; isGas = false; elementSymbol = "H_2O"; break;
                case 2: currentMolarMass = 44f; isGas = true; elementSymbol = "CO_2"; break;
                case 3: currentMolarMass = 2f; isGas = true; elementSymbol = "H_2"; break;
            }

            // Toggle Volume Slider based on gas phase
            if (sldVolume)
            {
                sldVolume.interactable = isGas;
                var group = sldVolume.GetComponent<CanvasGroup>();
                // A CanvasGroup is added on first use so the slider can be dimmed; interactable
                // alone does not fade it.
                if (group == null) group = sldVolume.gameObject.AddComponent<CanvasGroup>();
                group.alpha = isGas ? 1.0f : 0.4f;
            }

            // Reset universe to 1 mole on element change
            SyncUniverseFromMoles(1.0f, "n");

            string topicText = "১ মোল " + elementSymbol + " তৈরি করো। স্লাইডার টেনে দেখো কীভাবে ভর, আয়তন ও অণুর সংখ্যা একসাথে পরিবর্তিত হয়।";
            if(txtInstruction) txtInstruction.text = Utilities.TextRenderSystem.MultiLangText.Process(topicText);
        }

        /// <summary>
        /// Setting dropdown values or sliders can fire listeners that call back in here; the flag
        /// drops those nested calls so one change does not recurse.
        /// </summary>
        private void SyncUniverseFromMoles(float moles, string source)
        {
            if (isUpdatingUI) return;
            isUpdatingUI = true;

            // 1. Basic Calculations
            currentMoles = Mathf.Clamp(moles, 0.001f, 5f);
            float mass = currentMoles * currentMolarMass;
            float volume = currentMoles * MOLAR_VOLUME;
            float particles = currentMoles * AVOGADRO; // Returns value in x 10^23

            // 2. Update Sliders to match
            if (sldMoles) sldMoles.SetValueWithoutNotify(currentMoles);
            if (sldMass) sldMass.SetValueWithoutNotify(mass);
            if (sldParticles) sldParticles.SetValueWithoutNotify(particles);
            // For solids the volume slider is parked at zero rather than showing a gas volume.
            if (isGas && sldVolume) sldVolume.SetValueWithoutNotify(volume);
            else if (!isGas && sldVolume) sldVolume.SetValueWithoutNotify(0f);

            // 3. Update 3D Scale (Mass: goes down as heavier)
            if (txtScaleReadout) txtScaleReadout.text = mass.ToString("F2") + " g";
            if (scalePan)
            {
                // Slightly lower the pan along Y axis based on mass (e.g. max drop of 0.2m)
                float tiltY = Mathf.Lerp(0f, -0.2f, mass / (5f * currentMolarMass));
                scalePan.localPosition = new Vector3(0, tiltY, 0);
            }

            // 4. Update Balloon (Gas Volume: scales up)
            if (isGas && balloonObj)
            {
                balloonObj.gameObject.SetActive(true);
                // Scale effect from 0.1 to 3.0 max
                float balloonScale = Mathf.Lerp(0.1f, 3.0f, volume / 112f);
                balloonObj.localScale = Vector3.one * balloonScale;
                if (txtBalloonVolume) txtBalloonVolume.text = volume.ToString("F2") + " L";
            }
            else if (!isGas && balloonObj)
            {
                balloonObj.gameObject.SetActive(false);
                if (txtBalloonVolume) txtBalloonVolume.text = "গ্যাস নয় (Not a Gas)";
            }

            // 5. Update Particle Hologram Count & Emission Rate
            if (txtParticleCount) txtParticleCount.text = particles.ToString("F3") + " x 10²³";
            if (particleHologram)
            {
                var emission = particleHologram.emission;
                // 1 mole = 50/sec emission rate visual
                emission.rateOverTime = Mathf.Clamp(currentMoles * 50f, 5f, 250f);
            }

            // 6. Render Notebook Equations with dynamic terms
            GenerateNotebookMath(source, mass, volume, particles);

            isUpdatingUI = false;
        }

        // Challenge 1: 1 Liter CO2 -> Particles
        private void RunChallenge1()
        {
            // Setting the dropdown value fires OnElementChanged, which resets to 1 mole; the
            // target amount must be applied after this line.
            if (dropdownElement) dropdownElement.value = 2; // CO2
            
            // 1 L CO2 = 1 / 22.4 moles
            float targetMoles = 1.0f / MOLAR_VOLUME;
            SyncUniverseFromMoles(targetMoles, "V_Ch1");

            string problem = "<b>চ্যালেঞ্জ ১:</b> আদর্শ তাপমাত্রা ও চাপে ১ লিটার CO₂ গ্যাসে কতটি অণু থাকে?";
            if(txtInstruction) txtInstruction.text = Utilities.TextRenderSystem.MultiLangText.Process(problem);
        }

        // Challenge 2: 5 Particles -> Volume
        private void RunChallenge2()
        {
            if (dropdownElement) dropdownElement.value = 2; // CO2
            
            // 5 particles is far below the slider range, so use the smallest mole value
            float targetMoles = 0.001f;
            SyncUniverseFromMoles(targetMoles, "N_Ch2");

            string problem = "<b>চ্যালেঞ্জ ২:</b> প্রমাণ অবস্থায় ৫টি CO₂ অণুর আয়তন কত?";
            if(txtInstruction) txtInstruction.text = Utilities.TextRenderSystem.MultiLangText.Process(problem);
            
            // For very small scale, text readouts
            if(txtParticleCount) txtParticleCount.text = "5 টি";
            // 5 / 6.023 × 10^23 × 22.4 ≈ 1.86 × 10^-22 L.
            if(txtBalloonVolume) txtBalloonVolume.text = "1.86 x 10⁻²² L";
            if(txtScaleReadout) txtScaleReadout.text = "0.00 g"; // Negligible
            if(balloonObj) balloonObj.localScale = Vector3.one * 0.05f; // Shrinking balloon
        }

        // Challenge 3: 10g H2 -> Volume
        private void RunChallenge3()
        {
            if (dropdownElement) dropdownElement.value = 3; // H2
            
            // 10g H2 -> mass = 5 mole (10 / 2)
            float targetMoles = 10f / 2f;
            SyncUniverseFromMoles(targetMoles, "W_Ch3");

            string problem = "<b>চ্যালেঞ্জ ৩:</b> প্রমাণ অবস্থায় ১০ গ্রাম হাইড্রোজেন (H₂) গ্যাসের আয়তন কত?";
            if(txtInstruction) txtInstruction.text = Utilities.TextRenderSystem.MultiLangText.Process(problem);
        }

        // =====================================================================
        // DYNAMIC NOTEBOOK WRITER
        // =====================================================================
        private void GenerateNotebookMath(string source, float w, float v, float n)
        {
            string symbol = elementSymbol;
            // TEXDraw subscript syntax is turned into rich-text subscripts for the notebook.
            if (elementSymbol == "CO_2") symbol = "CO<sub>2</sub>";
            else if (elementSymbol == "H_2O") symbol = "H<sub>2</sub>O";
            else if (elementSymbol == "H_2") symbol = "H<sub>2</sub>";

            string equation = "";
            // Plain slider sources show live values; each challenge tag shows its fixed worked
            // solution instead.
            if (source == "n" || source == "W" || source == "V" || source == "N")
            {
                equation = "<b>সাধারণ সূত্র:</b>\nn = W / M = V / 22.4 = N / (6.023 × 10<sup>23</sup>)\n\n" +
                           "<b>বর্তমান অবস্থা (" + symbol + "):</b>\n" +
                           $"মোল (n) = {currentMoles:F3} mol\n" +
                           $"ভর (W) = {w:F2} g\n";
                if(isGas) equation += $"আয়তন (V) = {v:F2} L\n";
                equation += $"অণুর সংখ্যা (N) = {n:F3} × 10<sup>23</sup> টি";
            }
            else if (source == "V_Ch1")
            {
                equation = "<b>সমাধান:</b>\nদেওয়া আছে, V = 1 L\nআমরা জানি, V / 22.4 = N / (6.023 × 10<sup>23</sup>)\n" +
                           "বা, 1 / 22.4 = N / (6.023 × 10<sup>23</sup>)\n" +
                           "<color=#35D0C8>∴ N = 2.69 × 10<sup>22</sup> টি অণু।</color>";
            }
            else if (source == "N_Ch2")
            {
                equation = "<b>সমাধান:</b>\nদেওয়া আছে, N = 5\nআমরা জানি, V / 22.4 = N / (6.023 × 10<sup>23</sup>)\n" +
                           "বা, V / 22.4 = 5 / (6.023 × 10<sup>23</sup>)\n" +
                           "<color=#35D0C8>∴ V = 1.86 × 10<sup>-22</sup> লিটার।</color>";
            }
            else if (source == "W_Ch3")
            {
                equation = "<b>সমাধান:</b>\nদেওয়া আছে, W = 10 g, M = 2 g/mol\nআমরা জানি, W / M = V / 22.4\n" +
                           "বা, 10 / 2 = V / 22.4\n" +
                           "<color=#35D0C8>∴ V = 112 লিটার।</color>";
            }

            if(txtNotebookMath) txtNotebookMath.text = Utilities.TextRenderSystem.MultiLangText.Process(equation);
        }
    }
}
