using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter7
{
    /// <summary>
    /// Calculates, in one of four modes chosen by the dropdown, Δλ, f, Vp or Vq from the relation
    /// Δλ = |Vq − Vp| / f, and animates both waves.
    /// </summary>
    public class PhysicsController : MonoBehaviour
    {
        [Header("Wave Objects")]
        public WaveAnimation waveP;
        public WaveAnimation waveQ;

        [Header("UI Components")]
        public TMP_Dropdown modeDropdown;
        public TextMeshProUGUI mathOutput;

        [Header("Inputs")]
        public Slider sl_Vp;
        public Slider sl_Vq;
        public Slider sl_F;
        public Slider sl_Delta;

        [Header("Inputs - Text Fields")]
        public TMP_InputField in_Vp;
        public TMP_InputField in_Vq;
        public TMP_InputField in_F;
        public TMP_InputField in_Delta;

        [Header("Input Containers (For Hiding)")]
        // Parents of the slider rows
        public GameObject groupVp;
        public GameObject groupVq;
        public GameObject groupF;
        public GameObject groupDelta;

        /// <summary>
        /// Re-entrancy guard. It stops the slider and field listeners from echoing each other's
        /// writes.
        /// </summary>
        private bool isSyncing = false;
        private bool isInitialized = false;

        // Stored Default Values (Captured at startup)
        private int defaultMode;
        private float defaultVp;
        private float defaultVq;
        private float defaultF;
        private float defaultDelta;


        void Awake()
        {
            // 1. CAPTURE DEFAULTS
            // We read the values currently set in the Inspector (or whatever Unity loaded)
            defaultMode = modeDropdown.value;
            defaultVp = sl_Vp.value;
            defaultVq = sl_Vq.value;
            defaultF = sl_F.value;
            defaultDelta = sl_Delta.value;
            // Zero f or Δλ would make the default state hit the division-by-zero branches.
            if (Mathf.Approximately(defaultF, 0)) defaultF = 1; // Sanity check
            if (Mathf.Approximately(defaultDelta, 0)) defaultDelta = 1;

            // 2. Setup Sync
            SetupSync(sl_Vp, in_Vp);
            SetupSync(sl_Vq, in_Vq);
            SetupSync(sl_F, in_F);
            SetupSync(sl_Delta, in_Delta);

            modeDropdown.onValueChanged.AddListener(_ => OnUIChange());

            
            // 3. Flag system as ready
            isInitialized = true;
        }

        void OnEnable()
        {
            // This runs EVERY time the Object becomes active.
            // If we are already initialized, we should reset the UI immediately.
            if (isInitialized)
            {
                ResetToDefaults();
            }
        }

        void Start()
        {
            ResetToDefaults();
        }

        // Call this function whenever the Page (Canvas/Panel) is opened
        public void ResetToDefaults()
        {
            // Kept true through all the assignments so that only the single OnUIChange call at the
            // end recalculates.
            isSyncing = true;

            // 1. Reset Visual Components (Sliders & Dropdown)
            modeDropdown.value = defaultMode;
            sl_Vp.value = defaultVp;
            sl_Vq.value = defaultVq;
            sl_F.value = defaultF;
            sl_Delta.value = defaultDelta;

            // 2. Reset Input Fields (The Text Boxes)
            // We format them to 2 decimal places to keep it clean
            in_Vp.text = defaultVp.ToString("0.00");
            in_Vq.text = defaultVq.ToString("0.00");
            in_F.text = defaultF.ToString("0.00");
            in_Delta.text = defaultDelta.ToString("0.00");
            isSyncing = false;
            OnUIChange(); // Update visibility rules
        }

        // --- Generic Function to Handle Slider <-> InputField Sync & Hiding ---
        void SetupSync(Slider slider, TMP_InputField inputField)
        {
            // 1. When Slider Moves -> Update Text Box
            slider.onValueChanged.AddListener((val) =>
            {
                if (isSyncing )
                    return;

                isSyncing = true;
                inputField.text = val.ToString("0.00");
                isSyncing = false;
                OnUIChange();
            });

            // 2. When Input Field Changes -> Update Slider
            inputField.onValueChanged.AddListener((textVal) =>
            {
                if (isSyncing )
                    return;

                if (float.TryParse(textVal, out float result))
                {
                    isSyncing = true;
                    // Typed values outside the range widen the slider instead of being clamped.
                    // The widened bounds are not restored on reset.
                    if (result > slider.maxValue)
                    {
                        slider.maxValue = result;
                    }
                    if (result < slider.minValue)
                    {
                        slider.minValue = result;
                    }
                    slider.value = result;
                    isSyncing = false;
                    OnUIChange();
                }
            });
        }

        // Triggered when Dropdown OR Inputs OR Sliders change
        void OnUIChange()
        {
            int mode = modeDropdown.value;

            // 1. Hide/Show Inputs based on logic
            UpdateVisibility(mode);

            // 2. Calculate Math
            float vP = sl_Vp.value;
            float vQ = sl_Vq.value;
            float f = sl_F.value;
            float delta = sl_Delta.value;
            string formulaText = "";

            switch (mode)
            {
                case 0: // Wavelength
                    // Relation: Requires f. If f is 0, show Error.
                    if (Mathf.Approximately(f, 0))
                    {
                        ShowError("Frequency (f) cannot be zero.\n<size=80%>Division by zero error.</size>");
                        return;
                    }

                    // Example: Vp = 340, Vq = 330, f = 250 gives λp = 1.36, λq = 1.32 and Δλ =
                    // 0.040 m.
                    float lamP = vP / f;
                    float lamQ = vQ / f;
                    float deltaLambda = Mathf.Abs(lamQ - lamP);

                    UpdateWavesVisually(vP, vQ, f);

                    formulaText = $"<b><color=#FFFF00>λ = V / f</color></b>\n" +
                        $"λp = {vP:F2}/{f:F2} = {lamP:F2} m\n" +
                        $"λq = {vQ:F2}/{f:F2} = {lamQ:F2} m\n\n" +
                        $"<b><color=#00FF00>Δλ = |{lamQ:F2} - {lamP:F2}| = {deltaLambda:F3} m</color></b>";
                    break;

                case 1: // Frequency
                    // Relation: Requires Δλ. If Δλ is 0, show Error.
                    if (Mathf.Approximately(delta, 0))
                    {
                        ShowError("Δλ cannot be zero.\n<size=80%>Division by zero error.</size>");
                        return;
                    }

                    // The absolute difference means the order of Vp and Vq does not matter, and f
                    // is never negative here.
                    float diffVel = Mathf.Abs(vQ - vP);
                    float resultF = diffVel / delta;

                    UpdateWavesVisually(vP, vQ, resultF);

                    formulaText = $"<b><color=#FFFF00>f = |Vq - Vp| / Δλ</color></b>\n" +
                        $"f = |{vQ:F2} - {vP:F2}| / {delta:F2}\n" +
                        $"f = {diffVel:F2} / {delta:F2}\n\n" +
                        $"<b><color=#00FF00>f = {resultF:F2} Hz</color></b>";
                    break;

                case 2: // Vp
                    float deltaTerm_P = f * delta;
                    // Only a negative result gets a warning. The waves are still driven with it,
                    // and any value ≤ 0 freezes the animation when it reaches WaveAnimation.
                    float resultVp = vQ - deltaTerm_P;

                    // Warn if physics is invalid (Negative velocity)
                    if (resultVp < 0) formulaText += "<b><color=#FFA500>Warning: Vp is negative.</color></b>\n\n";

                    UpdateWavesVisually(resultVp, vQ, f);

                    formulaText += $"<b><color=#FFFF00>Vp = Vq - (f × Δλ)</color></b>\n" +
                        $"Vp = {vQ:F2} - ({f:F2} × {delta:F2})\n" +
                        $"Vp = {vQ:F2} - {deltaTerm_P:F2}\n\n" +
                        $"<b><color=#00FF00>Vp = {resultVp:F2} m/s</color></b>";
                    break;

                case 3: // Vq
                    float deltaTerm_Q = f * delta;
                    float resultVq = vP + deltaTerm_Q;

                    UpdateWavesVisually(vP, resultVq, f);

                    formulaText = $"<b><color=#FFFF00>Vq = Vp + (f × Δλ)</color></b>\n" +
                        $"Vq = {vP:F2} + ({f:F2} × {delta:F2})\n" +
                        $"Vq = {vP:F2} + {deltaTerm_Q:F2}\n\n" +
                        $"<b><color=#00FF00>Vq = {resultVq:F2} m/s</color></b>";
                    break;
            }

            // Error cases return early above, so they keep the error text instead of being
            // overwritten here.
            if (mathOutput != null) mathOutput.text = formulaText;
        }

        // Helper to send values to wave objects
        void UpdateWavesVisually(float vP, float vQ, float freq)
        {
            if (waveP != null) waveP.UpdateWaveParams(vP, freq);
            if (waveQ != null) waveQ.UpdateWaveParams(vQ, freq);
        }

        // Helper to handle math errors gracefully
        void ShowError(string message)
        {
            if (mathOutput != null)
                mathOutput.text = $"<b><color=#FF0000>Mathematical Error!</color></b>\n{message}";

            // Freeze waves or set to safe default
            if (waveP != null) waveP.UpdateWaveParams(0, 0);
            if (waveQ != null) waveQ.UpdateWaveParams(0, 0);
        }

        void UpdateVisibility(int mode)
        {
            // Hide all first
            if (groupVp != null) groupVp.SetActive(false);
            if (groupVq != null) groupVq.SetActive(false);
            if (groupF != null) groupF.SetActive(false);
            if (groupDelta != null) groupDelta.SetActive(false);

            switch (mode)
            {
                case 0: // Wavelength -> Needs Vp, Vq, f
                    if (groupVp) groupVp.SetActive(true);
                    if (groupVq) groupVq.SetActive(true);
                    if (groupF) groupF.SetActive(true);
                    break;
                case 1: // Frequency -> Needs Vp, Vq, Delta
                    if (groupVp) groupVp.SetActive(true);
                    if (groupVq) groupVq.SetActive(true);
                    if (groupDelta) groupDelta.SetActive(true);
                    break;
                case 2: // Vp -> Needs Vq, f, Delta
                    if (groupVq) groupVq.SetActive(true);
                    if (groupF) groupF.SetActive(true);
                    if (groupDelta) groupDelta.SetActive(true);
                    break;
                case 3: // Vq -> Needs Vp, f, Delta
                    if (groupVp) groupVp.SetActive(true);
                    if (groupF) groupF.SetActive(true);
                    if (groupDelta) groupDelta.SetActive(true);
                    break;
            }
        }
    }
}
