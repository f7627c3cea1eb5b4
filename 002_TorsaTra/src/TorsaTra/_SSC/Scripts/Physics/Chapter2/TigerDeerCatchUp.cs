/*
 * Simulates a tiger that accelerates from rest after a deer that starts a head-start distance
 * ahead and moves at constant speed, showing the motion, a graph and worked equations. Three
 * parameters come from input-field and slider pairs that are kept in sync, and each change
 * refreshes an idle preview of the equations, graph and start positions. The simulate button
 * parses and validates the inputs and solves for the catch-up time and distance; Update then
 * advances time each frame and moves both transforms on a scale where the catch distance maps to
 * visualEndX, until the catch time, when it snaps both and pops the result image. The shared
 * _suppressUI flag stops programmatic writes to the controls from re-entering their own listeners.
 */
using TexDrawLib;
using DG.Tweening;
using PhysicsSim;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using static Utilities.TextRenderSystem.MultiLangText;

namespace TorsaTra._SSC.Scripts.Physics.Chapter2
{
    public class TigerDeerCatchUp : MonoBehaviour
    {
        [Header("--- Graph System ---")]
        public CatchUpGraph catchUpGraph;

        [Header("--- Object Transforms ---")]
        public Transform tigerTransform;
        public Transform deerTransform;
        [Header("--- Visual Scale ---")]
        public float visualStartX    = -8f;
        public float visualEndX      =  8f;
        public float tigerVisualY    = -1f;
        public float deerVisualY     =  1f;
        public float physicalMaxX    = 500f;

        public TMP_InputField tigerInputA;
        public Slider tigerSliderA;

        public TMP_InputField deerInputV;
        public Slider deerSliderV;

        public TMP_InputField deerInputD;
        public Slider deerSliderD;

        [Header("--- Default Values ---")]
        public float defaultA = 4f;
        public float defaultV = 28f;
        public float defaultD = 30f;

        [SerializeField]
        private TEXDraw eq1ExplanationTxt, eq1ResultTxt;

        [SerializeField]
        private TEXDraw eq2ExplanationTxt, eq2ResultTxt;

        [SerializeField]
        private TextMeshProUGUI
            tigerVelocityLabel,  // "v = 0.0 ms−1" under Tiger
            deerVelocityLabel,   // "v = 20.0 ms−1" under Deer
            graphDisplacementLabel, // "S = 50 m" on X-axis
            timeLabel,           // "t = 0.0 s"
            catchUpLabel;        // Shows result after simulation

        [SerializeField]
        private Image catchUpImage;

        /// <summary>
        /// The pop runs 60% of this duration scaling up to popOvershoot times the base scale and
        /// 40% settling back, so the default 0.45 s splits into 0.27 s and 0.18 s.
        /// </summary>
        public float popDuration = 0.45f;

        public float popOvershoot = 1.15f;

        public float popStartScale = 0.4f;

        public bool popUseUnscaledTime = true;

        [SerializeField] private TextMeshProUGUI mathText;

        public Button simulateButton;
        public Button restartButton;

        /// <summary>
        /// Tiger acceleration, deer speed and head-start distance, as used by S_tiger = ½at² and
        /// S_deer = d + Vt.
        /// </summary>
        private float _a, _V, _d;
        /// <summary>
        /// Set only by a successful RunSimulation and zeroed by ResetSimulation; a positive
        /// _catchDist takes precedence over _previewDist as the visual scale.
        /// </summary>
        private float _catchTime, _catchDist;
        private float _currentTime;
        private bool  _isSimulating;
        /// <summary>
        /// Kept from Awake so positioning changes only x and y.
        /// </summary>
        private float _startZ;
        /// <summary>
        /// While true, the slider and input listeners ignore events so values written by code do
        /// not re-run the change callbacks.
        /// </summary>
        private bool  _suppressUI;
        /// <summary>
        /// Catch distance reported by the graph for the current inputs, or 0 when the graph reports
        /// no catch-up.
        /// </summary>
        private float _previewDist;

        private Sequence _popSeq;
        private Vector3  _catchUpBaseScale = Vector3.one;
        private CanvasGroup _catchUpGroup;

        // ─── Helpers ─────────────────────────────────────────────
        private static bool IsFinite(float x) => !float.IsNaN(x) && !float.IsInfinity(x);

        // ─── Lifecycle ───────────────────────────────────────────
        private void Awake()
        {
            // The default values are loaded here so the first OnEnable, which runs before Start,
            // already has inputs to show.
            if (tigerTransform) _startZ = tigerTransform.position.z;
            _a = defaultA;
            _V = defaultV;
            _d = defaultD;
            CacheCatchUpImage();
        }

        private void OnEnable()
        {
            // On first activation this runs before Start has set slider ranges and listeners, so
            // Start resets again afterwards.
            ResetSimulation();
        }

        private void OnDisable()
        {
            KillPop();
            RestoreCatchUpImageState();
        }

        private void Start()
        {
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);

            // These are starting ranges only; SetInputAndSlider widens a slider when a typed value
            // falls outside it.
            SetupSliderRange(tigerSliderA, 0f, 20f);
            SetupSliderRange(deerSliderV, 0f, 100f);
            SetupSliderRange(deerSliderD, 0f, 200f);

            // Each change stores the new value, stops any running simulation and redraws the idle
            // preview with the new numbers.
            SetupBidirectional(tigerInputA, tigerSliderA, val =>
            {
                _a = val;
                _isSimulating = false;
                RefreshIdlePreview();
            });
            SetupBidirectional(deerInputV, deerSliderV, val =>
            {
                _V = val;
                _isSimulating = false;
                RefreshIdlePreview();
            });
            SetupBidirectional(deerInputD, deerSliderD, val =>
            {
                _d = val;
                _isSimulating = false;
                RefreshIdlePreview();
            });

            ApplyDefaults();
            ResetSimulation();
        }

        // ─── Defaults & Preview ───────────────────────────────────
        private void ApplyDefaults()
        {
            // Only non-finite or negative values are replaced by defaults; valid current values,
            // including 0, are kept and pushed back into the controls.
            _suppressUI = true;
            if (!IsFinite(_a) || _a < 0f) _a = defaultA;
            if (!IsFinite(_V) || _V < 0f) _V = defaultV;
            if (!IsFinite(_d) || _d < 0f) _d = defaultD;
            SetInputAndSlider(tigerInputA,  tigerSliderA, _a);
            SetInputAndSlider(deerInputV,   deerSliderV,  _V);
            SetInputAndSlider(deerInputD,   deerSliderD,  _d);
            _suppressUI = false;
        }

        private void RefreshIdlePreview()
        {
            // BuildGraph must run before PlaceBothAtStart because it updates _previewDist, which
            // PhysToVisX may use to place the deer.
            UpdateResultText();
            BuildGraph();
            MoveGraphMarker(0f);
            UpdateLiveLabels(0f, 0f);
            PlaceBothAtStart();
        }

        // ─── Graph ────────────────────────────────────────────────
        private void BuildGraph()
        {
            if (!catchUpGraph) return;
            // Hands the current acceleration, head start and deer speed to the graph, then reads
            // back its catch distance for preview scaling.
            catchUpGraph.SetData(0f, 0f, _a, _d, _V, 0f);
            _previewDist = catchUpGraph.HasCatchUp ? catchUpGraph.CatchDistance : 0f;
        }

        private void ClearGraph()
        {
            if (catchUpGraph) catchUpGraph.Clear();
        }

        private void MoveGraphMarker(float time)
        {
            if (!catchUpGraph) return;
            // A NaN or infinite time is dropped rather than passed to the graph marker.
            if (!IsFinite(time)) return;
            catchUpGraph.SetMarker(time);
        }

        private void CacheCatchUpImage()
        {
            if (!catchUpImage) return;
            _catchUpBaseScale = catchUpImage.transform.localScale;
            _catchUpGroup = catchUpImage.GetComponent<CanvasGroup>();
            // A CanvasGroup is added when missing so the pop can fade the image in.
            if (!_catchUpGroup) _catchUpGroup = catchUpImage.gameObject.AddComponent<CanvasGroup>();
        }

        private void KillPop()
        {
            // Kill(false) stops the tween without jumping to its end state, so callers restore
            // scale and alpha themselves.
            if (_popSeq != null && _popSeq.IsActive()) _popSeq.Kill(false);
            _popSeq = null;
        }

        private void RestoreCatchUpImageState()
        {
            if (!catchUpImage) return;
            catchUpImage.transform.localScale = _catchUpBaseScale;
            if (_catchUpGroup) _catchUpGroup.alpha = 1;
        }

        private void SetCatchUpImage(bool on)
        {
            if (!catchUpImage) return;
            KillPop();

            if (!on)
            {
                RestoreCatchUpImageState();
                catchUpImage.gameObject.SetActive(false);
                return;
            }

            catchUpImage.gameObject.SetActive(true);
            Transform tr        = catchUpImage.transform;
            // Duration and start scale are clamped to small positive minimums so the tween never
            // runs for zero time or from a zero scale.
            float     duration  = Mathf.Max(0.05f, popDuration);

            tr.localScale = _catchUpBaseScale * Mathf.Max(0.01f, popStartScale);
            if (_catchUpGroup) _catchUpGroup.alpha = 0;

            // The fade is joined to the first scale step, so it runs alongside the overshoot and
            // finishes at 45% of the duration.
            _popSeq = DOTween.Sequence();
            _popSeq.Append(
                tr.DOScale(_catchUpBaseScale * popOvershoot, duration * 0.6f)
                                .SetEase(Ease.OutBack));
            if (_catchUpGroup)
                _popSeq.Join(_catchUpGroup.DOFade(1, duration * 0.45f));
            _popSeq.Append(
                tr.DOScale(_catchUpBaseScale, duration * 0.4f)
                                .SetEase(Ease.OutQuad));

            // With popUseUnscaledTime the pop still plays when Time.timeScale is zero.
            _popSeq.SetUpdate(popUseUnscaledTime);
            // Linking to the image's GameObject ties the sequence's lifetime to that object.
            _popSeq.SetLink(catchUpImage.gameObject);
        }

        // ─── Simulation ───────────────────────────────────────────
        private void RunSimulation()
        {
            // A field that fails to parse or parses to a non-finite number leaves the previous
            // value in place.
            SafeParse(tigerInputA.text, ref _a);
            SafeParse(deerInputV.text,  ref _V);
            SafeParse(deerInputD.text,  ref _d);

            // The parsed values are written back with two decimals while listeners are suppressed,
            // so the controls show exactly what will be simulated.
            _suppressUI = true;
            SetInputAndSlider(tigerInputA, tigerSliderA, _a);
            SetInputAndSlider(deerInputV,  deerSliderV,  _V);
            SetInputAndSlider(deerInputD,  deerSliderD,  _d);
            _suppressUI = false;

            // Update the displayed formula text
            UpdateResultText();

            // On an error everything returns to the start pose, the graph is cleared and the
            // message takes the place of the result label.
            string err = Validate();
            if (err != null)
            {
                _isSimulating = false;
                _currentTime  = 0;
                ClearGraph();
                PlaceBothAtStart();
                UpdateLiveLabels(0f, 0f);
                SetCatchUpImage(false);
                if (catchUpLabel) catchUpLabel.text = err;
                return;
            }

            // t = (V + sqrt(V² + 2ad)) / a
            float det    = _V * _V + 2f * _a * _d;
            // Positive root of at² − 2Vt − 2d = 0, from setting ½at² equal to d + Vt; the negative
            // root is a time before the start.
            _catchTime   = (_V + Mathf.Sqrt(det)) / _a;
            _catchDist   = 0.5f * _a * _catchTime * _catchTime;

            // _catchDist is already set here, so PlaceBothAtStart maps the deer's head start on
            // the scale of this run.
            BuildGraph();
            PlaceBothAtStart();
            _currentTime  = 0f;
            _isSimulating = true;
            MoveGraphMarker(0f);
            UpdateLiveLabels(0f, 0f);
            SetCatchUpImage(false);
            if (catchUpLabel) catchUpLabel.text = "";
        }

        private string Validate()
        {
            if (!IsFinite(_a) || _a <= 0f)
                return "⚠ Tiger acceleration must be > 0!";
            if (!IsFinite(_V) || _V < 0f)
                return "⚠ Deer velocity invalid!";
            if (!IsFinite(_d) || _d < 0f)
                return "⚠ Head start distance invalid!";

            // Recomputes the same discriminant and time RunSimulation will use, so an accepted
            // input always yields a positive finite catch time.
            float det = _V * _V + 2f * _a * _d;
            if (det < 0f)
                return "⚠ No real solution!";

            float t = (_V + Mathf.Sqrt(det)) / _a;
            // For example V = 0 and d = 0 give det = 0 and t = 0, which is rejected here.
            if (!IsFinite(t) || t <= 0f)
                return "⚠ Catch-up time invalid — value check.";

            return null;
        }

        // ─── Loop ─────────────────────────────────────────────────
        private void Update()
        {
            if (!_isSimulating) return;

            if (!IsFinite(_catchTime) || _catchTime <= 0f)
            {
                _isSimulating = false;
                return;
            }

            // Uses scaled delta time, so the chase follows Time.timeScale while the pop image may
            // not.
            _currentTime += Time.deltaTime;

            if (_currentTime >= _catchTime)
            {
                _isSimulating = false;
                // Both animals are snapped to the catch point, which maps to visualEndX because
                // _catchDist is the scale maximum.
                float fx = PhysToVisX(_catchDist);
                if (tigerTransform)
                    tigerTransform.position = new Vector3(fx, tigerVisualY, _startZ);
                if (deerTransform)
                    deerTransform.position  = new Vector3(fx, deerVisualY,  _startZ);
                MoveGraphMarker(_catchTime);
                // The tiger's speed is at, so at the default catch time it shows 4·15 = 60.
                UpdateLiveLabels(_catchTime, _a * _catchTime);
                SetCatchUpImage(true);
                if (catchUpLabel)
                    catchUpLabel.text =
                        $"Time     t  = {_catchTime:F2} s\n" +
                        $"Distance S = {_catchDist:F1} m";
                return;
            }

            float t = _currentTime;
            // Tiger from rest at the origin and deer from its head start; they meet at t =
            // _catchTime.
            float S_tiger = 0.5f * _a * t * t;
            float S_deer  = _d + _V * t;

            if (tigerTransform)
                tigerTransform.position = new Vector3(PhysToVisX(S_tiger), tigerVisualY, _startZ);
            if (deerTransform)
                deerTransform.position  = new Vector3(PhysToVisX(S_deer),  deerVisualY,  _startZ);

            MoveGraphMarker(t);
            UpdateLiveLabels(t, _a * t);
        }

        private void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime  = 0f;
            _catchTime    = 0;
            _catchDist    = 0;
            SetCatchUpImage(false);
            if (catchUpLabel) catchUpLabel.text = "";
            // Zeroing _catchDist first returns PhysToVisX to the preview scale; ApplyDefaults
            // keeps the user's valid values rather than restoring the defaults.
            ApplyDefaults();
            RefreshIdlePreview();
        }

        // ─── Labels ───────────────────────────────────────────────
        private void UpdateLiveLabels(float t, float tigerV)
        {
            // The deer label always shows _V because the deer's speed is constant.
            if (tigerVelocityLabel) tigerVelocityLabel.text = $"v = {tigerV:F1} ms<sup>-1</sup>";
            if (deerVelocityLabel)  deerVelocityLabel.text  = $"v = {_V:F1} ms<sup>-1</sup>";
            if (timeLabel)          timeLabel.text          = $"t = {t:F1} s";
        }

        // ─── Helpers ──────────────────────────────────────────────
        private void PlaceBothAtStart()
        {
            if (tigerTransform)
                tigerTransform.position = new Vector3(visualStartX,        tigerVisualY, _startZ);
            if (!deerTransform) return;
            // The deer starts at its head start mapped onto the visual scale; with 450 m as scale,
            // 30 m maps to about −6.93.
            deerTransform.position = new Vector3(PhysToVisX(_d), deerVisualY, _startZ);
        }

        private void UpdateResultText()
        {
            if (!eq1ExplanationTxt || !eq1ResultTxt ||
                !eq2ExplanationTxt || !eq2ResultTxt) return;

            float det   = _V * _V + 2f * _a * _d;
            // Falls back to t = 0 when a is not positive, so the preview shows zero time and
            // distance instead of dividing by zero.
            float t     = (_a > 0f && det >= 0f) ? (_V + Mathf.Sqrt(det)) / _a : 0f;
            float S     = 0.5f * _a * t * t;

            // Builds the word problem text with the head start, acceleration and deer speed
            // inserted and runs it through MultiLangText.Process.
            mathText.text = Utilities.TextRenderSystem.MultiLangText.Process("একটি বাঘ তার সামনে " + _d.ToString("F1") + " m দূরে অবস্থিত একটি হরিণকে ধরার জন্য স্থির অবস্থা থেকে "+ _a.ToString("F1") +" ms<sup>-2</sup> ত্বরণে ত্বরাণ্বিত হতে থাকে। হরিণটি "+ _V.ToString("F1")  +" ms<sup>-1</sup> সমবেগে একই দিকে চলছে। কত সময় পর বাঘ হরিণকে ধরতে পারবে? এবং দূরত্ব কত?");
            // TeX steps from the quadratic form to the root formula, with the current numbers
            // inserted at one decimal.
            eq1ExplanationTxt.text =
                "\\quad \\Rightarrow \\; \\mathbf{at^2 - 2Vt - 2d = 0} \\\\" +
                "\\quad \\Rightarrow \\; " + _a.ToString("F1") + "t^2 - 2 \\times " + _V.ToString("F1") + "t - 2 \\times " + _d.ToString("F1") + " = 0 \\\\" +
                "\\quad \\Rightarrow \\; t = \\frac{V + \\sqrt{V^2 + 2ad}}{a} \\\\" +
                "\\quad \\Rightarrow \\; t = \\frac{" + _V.ToString("F1") + " + \\sqrt{" + _V.ToString("F1") + "^2 + 2 \\times " + _a.ToString("F1") + " \\times " + _d.ToString("F1") + "}}{" + _a.ToString("F1") + "}";

            eq1ResultTxt.text = "\\quad \\; \\boxed{t = " + t.ToString("F2") + "\\ \\text{s}}";

            eq2ExplanationTxt.text =
                "\\quad \\Rightarrow \\; \\mathbf{S = \\frac{1}{2}at^2} \\\\" +
                "\\quad \\Rightarrow \\; S = \\frac{1}{2} \\times " + _a.ToString("F1") + " \\times " + t.ToString("F2") + "^2";

            eq2ResultTxt.text = "\\quad \\; \\boxed{S = " + S.ToString("F1") + "\\ \\text{m}}";

            // X-axis end label
            graphDisplacementLabel.text = $"S = {S:F1} m";
        }

        private float PhysToVisX(float physS)
        {
            // Example: with a 450 m scale, physS = 225 gives 0.5 and Lerp(−8, 8, 0.5) = 0; values
            // beyond the scale clamp to visualEndX.
            float maxPhys = (_catchDist > 0f) ? _catchDist : _previewDist;
            if (!IsFinite(physS) || maxPhys <= 0f) return visualStartX;
            float t = Mathf.Clamp01(physS / maxPhys);
            return Mathf.Lerp(visualStartX, visualEndX, t);
        }

        private void SetInputAndSlider(TMP_InputField input, Slider slider, float value)
        {
            if (!IsFinite(value)) return;
            if (input) input.text = value.ToString("F2");
            if (!slider) return;
            // The slider range grows to fit the value, so a typed head start of 300 raises the
            // maximum from 200 to 300.
            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;
            slider.value = value;
        }

        private static void SafeParse(string text, ref float target)
        {
            // Invalid text leaves target unchanged instead of zeroing it.
            if (float.TryParse(text, out float v) && IsFinite(v))
                target = v;
        }

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        private void SetupBidirectional(TMP_InputField input, Slider slider,
            System.Action<float> onValueChange)
        {
            if (!slider || !input) return;

            // Slider moves update the value and rewrite the input text, unless the user is
            // currently editing that field.
            slider.onValueChanged.AddListener(val =>
            {
                if (_suppressUI) return;
                onValueChange(val);
                if (!input.isFocused) input.text = val.ToString("F2");
            });

            // Typing updates the slider under suppression, so the slider's own listener does not
            // run the callback a second time.
            input.onValueChanged.AddListener(text =>
            {
                if (_suppressUI) return;
                if (!float.TryParse(text, out float val)) return;
                if (!IsFinite(val)) return;
                _suppressUI = true;
                SetInputAndSlider(null, slider, val);
                _suppressUI = false;
                onValueChange(val);
            });

            // When editing ends the text is reformatted to two decimals; invalid text is left as
            // typed.
            input.onEndEdit.AddListener(text =>
            {
                if (_suppressUI) return;
                if (float.TryParse(text, out float val) && IsFinite(val))
                    input.text = val.ToString("F2");
            });
        }
    }
}
