/*
 * Animates a travelling sine wave y = A·sin(kx − ωt) and solves v = f·λ for whichever quantity the
 * dropdown selects (0 velocity, 1 frequency, 2 wavelength), locking that quantity's slider and
 * field. Edits to the other two pass through OnUIChanged into _v, _f and _lambda. CalculatePhysics
 * then derives the third, writes it back, and rewrites the equation and result texts, after which
 * UpdateStaticVisuals refreshes k, ω, the axis line and the λ bracket. Each frame, Update advances
 * a time value scaled by the speed slider and redraws the wave and a particle. The _isUpdatingUI
 * flag suppresses callbacks while code writes to the controls itself.
 */
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter7
{
    public class WaveSimulations : MonoBehaviour
    {
        [Header("--- Calculation Mode ---")]
        public TMP_Dropdown calculationModeDropdown;

        [Header("--- VELOCITY Controls (v) ---")]
        public Slider velocitySlider;

        public TMP_InputField inputVelocity;

        public Slider freqSlider;
        public TMP_InputField inputFrequency;
        public Slider wlenSlider;
        public TMP_InputField inputWavelength;

        [Header("--- Other Controls ---")]
        public Slider ampSlider;

        public Slider timeScaleSlider;

        // --- Visual Components ---
        [Header("--- Visual Output ---")]
        public LineRenderer waveLine;

        public LineRenderer centerLine;
        public LineRenderer lambdaGuide;
        public Transform lambdaTextObj;
        public TMP_Text lambdaLabelText;

        [Header("--- Particle ---")]
        public Transform particle;

        public float particleXPosition = 3.0f;
        [Header("Settings")] public int resolution = 200;
        public float length = 15f;
        private float _currentTime;

        [Header("--- Equation & Result ---")]
        public TEXDraw equationDisplay;

        public TEXDraw equationCalculationDisplay;
        public TMP_Text resultText;
        /// <summary>
        /// Used both in the TEXDraw colour commands and in the TextMeshPro colour tags, so each
        /// quantity has the same colour in the equation and in the result.
        /// </summary>
        private string _vHex = "#4ADE80";
        private string _fHex = "#DE3F87";
        private string _lambdaHex = "#F3AE2B";

        // --- Variables ---
        private float _v, _f, _lambda, _amplitude, _timeScale;
        private int _mode;
        /// <summary>
        /// True while code writes to the controls; OnUIChanged and ResetToDefaults return early
        /// while it is set, so writes from CalculatePhysics and ResetToDefaults do not feed back
        /// in.
        /// </summary>
        private bool _isUpdatingUI;

        // Wave Math
        private float _k, _w;

        // Default
        private float _defaultV, _defaultF, _defaultLambda, _defaultAmp, _defaultTimeScale;

        private void Awake()
        {
            // Point counts are fixed before any SetPosition call: resolution samples for the wave,
            // two ends for the axis, and four corners for the λ bracket.
            waveLine.positionCount = resolution;
            centerLine.positionCount = 2;
            lambdaGuide.positionCount = 4;

            // Defaults are the sliders' inspector values, captured here; Unity runs Awake before
            // the first OnEnable, so ResetToDefaults already has them.
            _defaultV = velocitySlider.value;
            _defaultF = freqSlider.value;
            _defaultLambda = wlenSlider.value;
            _defaultAmp = ampSlider.value;
            _defaultTimeScale = timeScaleSlider.value;

            calculationModeDropdown.onValueChanged.AddListener(OnModeChanged);
            velocitySlider.onValueChanged.AddListener(_ => OnUIChanged(0));
            freqSlider.onValueChanged.AddListener(_ => OnUIChanged(1));
            wlenSlider.onValueChanged.AddListener(_ => OnUIChanged(2));
            ampSlider.onValueChanged.AddListener(OnAmpSliderChanged);
            timeScaleSlider.onValueChanged.AddListener(OnSpeedSliderChanged);
            inputVelocity.onValueChanged.AddListener(_ => OnUIChanged(0));
            inputFrequency.onValueChanged.AddListener(_ => OnUIChanged(1));
            inputWavelength.onValueChanged.AddListener(_ => OnUIChanged(2));
        }

        private void OnEnable()
        {
            ResetToDefaults();
        }

        private void Update()
        {
            // Time advances by frame time multiplied by the speed factor, so a factor of 0 freezes
            // the motion while the wave shape still follows edits.
            _currentTime += Time.deltaTime * _timeScale;
            DrawWave();
            MoveParticle();
        }

        #region Logic Control

        private void ResetToDefaults()
        {
            if (_isUpdatingUI)
            {
                return;
            }

            // Raising the flag makes the slider and field assignments below return early in
            // OnUIChanged instead of overwriting the values being restored.
            _isUpdatingUI = true;

            _v = _defaultV;
            _f = _defaultF;
            _lambda = _defaultLambda;
            _amplitude = _defaultAmp;
            _timeScale = _defaultTimeScale;

            _currentTime = 0.5f;
            velocitySlider.value = _v;
            inputVelocity.text = _v.ToString("F2");

            freqSlider.value = _f;
            inputFrequency.text = _f.ToString("F2");

            wlenSlider.value = _lambda;
            inputWavelength.text = _lambda.ToString("F2");

            ampSlider.value = _amplitude;
            timeScaleSlider.value = 0.5f;

            calculationModeDropdown.value = 0;
            _isUpdatingUI = false;
            // Called directly after the flag is cleared, so the lock state and a full
            // recalculation happen even when the dropdown was already at 0 and raised no change
            // event.
            OnModeChanged(0);
        }

        private void OnModeChanged(int modeIndex)
        {
            _mode = modeIndex;
            _isUpdatingUI = true;

            // The computed quantity is locked; OnUIChanged also skips any source whose slider is
            // not interactable, so only the two inputs can change.
            velocitySlider.interactable = (_mode != 0);
            inputVelocity.interactable = (_mode != 0);
            freqSlider.interactable = (_mode != 1);
            inputFrequency.interactable = (_mode != 1);
            wlenSlider.interactable = (_mode != 2);
            inputWavelength.interactable = (_mode != 2);

            _isUpdatingUI = false;
            CalculatePhysics();
        }

        private void OnUIChanged(int source)
        {
            // source is 0 for velocity, 1 for frequency and 2 for wavelength, matching the
            // listeners set in Awake.
            if (_isUpdatingUI)
            {
                return;
            }

            _isUpdatingUI = true;

            switch (source)
            {
                case 0:
                    if (velocitySlider.interactable)
                    {
                        if (inputVelocity.isFocused)
                        {
                            // A focused field is the one being typed in, so its text wins over the
                            // slider; float.TryParse leaves 0 when the text does not parse, so a
                            // half-typed entry such as "-" counts as 0 until it is completed.
                            float.TryParse(inputVelocity.text, out _v);
                        }
                        else
                        {
                            _v = velocitySlider.value;
                        }

                        // Echoing the value back normalises the controls, except a focused field,
                        // which keeps the text being typed. Assigning a slider
                        // clamps to its range, while the field keeps the unclamped value, so typed
                        // values outside the slider range still take part in the calculation.
                        velocitySlider.value = _v;
                        if (!inputVelocity.isFocused) inputVelocity.text = _v.ToString("F2");
                    }

                    break;
                case 1:
                    if (freqSlider.interactable)
                    {
                        if (inputFrequency.isFocused)
                        {
                            float.TryParse(inputFrequency.text, out _f);
                        }
                        else
                        {
                            _f = freqSlider.value;
                        }

                        freqSlider.value = _f;
                        if (!inputFrequency.isFocused) inputFrequency.text = _f.ToString("F2");
                    }

                    break;
                case 2:
                    if (wlenSlider.interactable)
                    {
                        if (inputWavelength.isFocused)
                        {
                            float.TryParse(inputWavelength.text, out _lambda);
                        }
                        else
                        {
                            _lambda = wlenSlider.value;
                        }

                        wlenSlider.value = _lambda;
                        if (!inputWavelength.isFocused) inputWavelength.text = _lambda.ToString("F2");
                    }

                    break;
            }

            _isUpdatingUI = false;
            CalculatePhysics();
        }

        private void CalculatePhysics()
        {
            // The flag covers the writes to the computed control so they do not re-enter
            // OnUIChanged.
            _isUpdatingUI = true;

            switch (_mode)
            {
                case 0:
                    // Example: f = 2 and λ = 1.5 give v = 3.00. The slider assignment clamps to
                    // its range, but _v keeps the full product, which the field and the texts
                    // display.
                    _v = _f * _lambda;
                    velocitySlider.value = _v;
                    inputVelocity.text = _v.ToString("F2");
                    // Doubled braces in these interpolated strings produce the literal braces
                    // TEXDraw needs around colour codes and fraction parts.
                    equationDisplay.text =
                        $"\\color{{{_vHex}}}v \\color{{white}}= \\color{{{_fHex}}}f \\color{{white}}\\times \\color{{{_lambdaHex}}}\\lambda";
                    equationCalculationDisplay.text =
                        $"\\color{{{_vHex}}}v \\color{{white}}= \\color{{{_fHex}}}{_f:F2} \\color{{white}}\\times \\color{{{_lambdaHex}}}{_lambda:F2}";
                    resultText.text = $"Result (v) = <color={_vHex}>{_v:F2} ms<sup>-1</sup></color>";
                    break;
                case 1:
                    // Division is skipped when λ is 0.01 or less, giving f = 0; otherwise v = 3
                    // and λ = 1.5 give f = 2.
                    _f = _lambda > 0.01f ? _v / _lambda : 0;
                    freqSlider.value = _f;
                    inputFrequency.text = _f.ToString("F2");
                    equationDisplay.text =
                        $"\\color{{{_fHex}}}f \\color{{white}}= \\frac{{\\color{{{_vHex}}}v}}{{\\color{{{_lambdaHex}}}\\lambda}}";
                    equationCalculationDisplay.text =
                        $"\\color{{{_fHex}}}f \\color{{white}}= \\frac{{\\color{{{_vHex}}}{_v:F2}}}{{\\color{{{_lambdaHex}}}{_lambda:F2}}}";
                    resultText.text = $"Result (f) = <color={_fHex}>{_f:F2} Hz</color>";
                    break;
                case 2:
                    // The same guard applies to f; v = 3 and f = 2 give λ = 1.5.
                    _lambda = _f > 0.01f ? _v / _f : 0;
                    wlenSlider.value = _lambda;
                    inputWavelength.text = _lambda.ToString("F2");
                    equationDisplay.text =
                        $"\\color{{{_lambdaHex}}}\\lambda \\color{{white}}= \\frac{{\\color{{{_vHex}}}v}}{{\\color{{{_fHex}}}f}}";
                    equationCalculationDisplay.text =
                        $"\\color{{{_lambdaHex}}}\\lambda \\color{{white}}= \\frac{{\\color{{{_vHex}}}{_v:F2}}}{{\\color{{{_fHex}}}{_f:F2}}}";
                    resultText.text = $"Result (λ) = <color={_lambdaHex}>{_lambda:F2} m</color>";
                    break;
            }

            _isUpdatingUI = false;
            UpdateStaticVisuals();
        }

        private void OnSpeedSliderChanged(float val)
        {
            _timeScale = val;
        }

        private void OnAmpSliderChanged(float val)
        {
            // The λ bracket hangs below the trough, so an amplitude change must redraw it; the
            // speed slider needs no redraw because Update reads _timeScale every frame.
            _amplitude = val;
            UpdateStaticVisuals();
        }

        #endregion

        #region Wave & Particle Logic

        private void UpdateStaticVisuals()
        {
            // λ is floored at 0.1 for k only, so λ = 0 gives k = 2π/0.1 ≈ 62.8 instead of dividing
            // by zero. Example: λ = 2 and f = 0.5 give k = π and ω = π, so crests move at ω/k = 1
            // unit per unit of scaled time.
            float safeLambda = Mathf.Max(_lambda, 0.1f);
            _k = 2f * Mathf.PI / safeLambda;
            _w = 2f * Mathf.PI * _f;

            DrawCenterLine();
            DrawLambdaGuide();
        }

        private void DrawCenterLine()
        {
            centerLine.SetPosition(0, new Vector3(0, 0, 0));
            centerLine.SetPosition(1, new Vector3(length, 0, 0));
        }

        private void DrawLambdaGuide()
        {
            float x1 = 1f;
            float safeLambda = Mathf.Max(_lambda, 0.1f); // ต่ำสุด 0.1
            var waveLength = _lambda;
            float x2 = x1 + safeLambda;

            // The bracket sits 0.8 below the wave's lowest point and has end ticks 0.2 high. With
            // A = 1 and λ = 2 it runs from (1, −1.6) down to (1, −1.8), across to (3, −1.8) and up
            // to (3, −1.6), and the label is centred at (2, −2.3).
            float yPos = -_amplitude - 0.8f;

            lambdaGuide.SetPosition(0, new Vector3(x1, yPos + 0.2f, 0));
            lambdaGuide.SetPosition(1, new Vector3(x1, yPos, 0));
            lambdaGuide.SetPosition(2, new Vector3(x2, yPos, 0));
            lambdaGuide.SetPosition(3, new Vector3(x2, yPos + 0.2f, 0));

            if (lambdaTextObj)
            {
                lambdaTextObj.position = new Vector3((x1 + x2) / 2, yPos - 0.5f, 0);

                if (lambdaLabelText)
                {
                    // The label shows the unfloored _lambda, so it can read 0.00 while the bracket
                    // is still 0.1 wide.
                    lambdaLabelText.text = $"Wave length (λ) = {waveLength:F2} m";
                }
            }
        }

        private void DrawWave()
        {
            for (var i = 0; i < resolution; i++)
            {
                // The 1f forces float division. Samples run from 0 up to length·(resolution −
                // 1)/resolution, for example 14.925 for 200 samples over 15.
                float x = 1f * i / resolution * length;
                // The kx − ωt phase moves crests toward +x as _currentTime grows; a negative
                // _timeScale reverses them.
                float y = _amplitude * Mathf.Sin(_k * x - _currentTime * _w);
                waveLine.SetPosition(i, new Vector3(x, y, 0));
            }
        }

        private void MoveParticle()
        {
            float x = particleXPosition;
            // Uses the same expression at a fixed x, so the particle moves only vertically and
            // stays on the drawn wave at that point.
            float y = _amplitude * Mathf.Sin(_k * x - _currentTime * _w);
            particle.position = new Vector3(x, y, 0);
        }

        #endregion
    }
}
