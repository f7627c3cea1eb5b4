/*
 * Runs an interactive demo of three-phase motion: a vehicle starts from rest, speeds up uniformly
 * for t1, holds the speed it reached for t2, then slows uniformly to rest over t3. Four
 * input-field and slider pairs write the acceleration and the three durations into shared fields.
 * Each change recomputes the phase distances, rebuilds the velocity–time graph and refreshes the
 * equation panel. The simulate button re-reads the inputs and starts a clock in Update. Each
 * frame, Update turns the elapsed time into distance and speed, maps the distance onto an X
 * position and moves the graph marker; reset stops the clock and puts the vehicle back at the
 * start.
 */
using System.Collections.Generic;
using DG.Tweening;
using PhysicsSim;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;


namespace TorsaTra._TALTANOR.Scripts.Physics.Chapter2
{
    public class ThreePhaseMotion : MonoBehaviour
    {
        [Header("--- Graph ---")]
        [SerializeField] private GraphRenderer graph;
        /// <summary>
        /// Passed to graph.SetSegments on every BuildGraph call.
        /// </summary>
        [SerializeField] private bool showGraphLabels = true;

        [Header("--- Object Transform ---")]
        public Transform vehicleTransform;
        /// <summary>
        /// Every repositioning writes this Y value, so the vehicle's own starting Y is replaced as
        /// soon as it is placed.
        /// </summary>
        public float vehicleVisualY;

        [Header("--- Visual Scale ---")]
        public float visualStartX = -8f;
        public float visualEndX = 8f;

        // ================ INSPECTOR ================
        [Header("=== PHASE 1: Acceleration (A→B) ===")]
        public TMP_InputField p1InputA;
        /// <summary>
        /// Start applies these limits through SetupSliderRange, but a typed value beyond them
        /// widens the slider through SetInputAndSlider.
        /// </summary>
        public Slider p1SliderA;         // range: 0 – 20
        public TMP_InputField p1InputT;  // τ₁
        public Slider p1SliderT;         // range: 0 – 60


        [Header("=== PHASE 2: Constant Velocity (B→C) ===")]
        public TMP_InputField p2InputT;  // τ₂
        /// <summary>
        /// Start gives this slider the same 0–60 range as the other duration sliders.
        /// </summary>
        public Slider p2SliderT;

        [Header("=== PHASE 3: Deceleration (C→D) ===")]
        public TMP_InputField p3InputT;  // τ₃
        public Slider p3SliderT;

        [Header("=== RESULT PANEL ===")]
        [Tooltip("Phase 1: S1 = ½at1²  and  V = u + at1")]
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;
        [Tooltip("Phase 2: S2 = V·t2")]
        [SerializeField] private TEXDraw eq2ExplanationTxt;
        [SerializeField] private TEXDraw eq2ResultTxt;
        [Tooltip("Phase 3: S3 = ((V+V')/2)·t3")]
        [SerializeField] private TEXDraw eq3ExplanationTxt;
        [SerializeField] private TEXDraw eq3ResultTxt;
        [Tooltip("Total: S = S1+S2+S3")]
        [SerializeField] private TEXDraw eqTotalTxt;
        [SerializeField] private TEXDraw eqTotalResultTxt;

        [Header("--- Live Labels ---")]
        [SerializeField] private TextMeshProUGUI velocityLabel;
        [SerializeField] private TextMeshProUGUI timeLabel;
        [SerializeField] private TextMeshProUGUI graphVelocityLabel;
        [SerializeField] private TextMeshProUGUI phaseLabel;

        [SerializeField] private TextMeshProUGUI mathText;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;

        // ================ CALCULATED ================
        private float _a, _t1, _t2, _t3, _V;
        private float _s1, _s2, _s3, _sTotal;
        private float _totalTime;

        // ================ RUNTIME ================
        private float _currentTime;
        /// <summary>
        /// Update does nothing unless this is set. While it is set, UpdatePanelTexts leaves the
        /// live labels and the marker alone.
        /// </summary>
        private bool _isSimulating;
        /// <summary>
        /// Every repositioning keeps this depth, so the vehicle moves only in X.
        /// </summary>
        private float _startZ;
        /// <summary>
        /// The same list is reused on every rebuild; it only ever holds three segments.
        /// </summary>
        private readonly List<SegmentResult> _graphSegments = new(3);

        // ============================================================
        private void Awake()
        {
            if (vehicleTransform != null)
                _startZ = vehicleTransform.position.z;
        }

        /// <summary>
        /// Runs on every enable. On the first enable it runs before Start has set any defaults, so
        /// every calculated value is zero.
        /// </summary>
        private void OnEnable() => ResetSimulation();

        private void Start()
        {
            // Reads the depth again, so a Z change made between Awake and Start is kept.
            if (vehicleTransform != null)
                _startZ = vehicleTransform.position.z;

            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);

            // Ranges are set before the defaults go in below, so the values 4, 10, 5 and 10 fall
            // inside them.
            SetupSliderRange(p1SliderA, 0f, 20f);
            SetupSliderRange(p1SliderT, 0f, 60f);
            SetupSliderRange(p2SliderT, 0f, 60f);
            SetupSliderRange(p3SliderT, 0f, 60f);

            // Each callback writes one shared field, then rebuilds the graph. The equation panel
            // is held while a run is in progress, but Update reads these fields every frame, so an
            // edit during a run changes the motion already under way.
            SetupBidirectional(p1InputA, p1SliderA, v => { _a = v; UpdatePanelTexts(); if (!_isSimulating) UpdateResultText(); });
            SetupBidirectional(p1InputT, p1SliderT, v => { _t1 = v; UpdatePanelTexts(); if (!_isSimulating) UpdateResultText(); });
            SetupBidirectional(p2InputT, p2SliderT, v => { _t2 = v; UpdatePanelTexts(); if (!_isSimulating) UpdateResultText(); });
            SetupBidirectional(p3InputT, p3SliderT, v => { _t3 = v; UpdatePanelTexts(); if (!_isSimulating) UpdateResultText(); });

            // The listeners are already attached, so these assignments also reach the fields
            // through the callbacks. With these defaults, V = 40, S1 = S2 = S3 = 200, and the run
            // covers 600 m in 25 s.
            SetInputAndSlider(p1InputA, p1SliderA, 4f);
            SetInputAndSlider(p1InputT, p1SliderT, 10f);
            SetInputAndSlider(p2InputT, p2SliderT, 5f);
            SetInputAndSlider(p3InputT, p3SliderT, 10f);

            UpdatePanelTexts();
            UpdateResultText();
            ResetSimulation();
        }

        // ============================================================
        private static void SetInputAndSlider(TMP_InputField input, Slider slider, float value)
        {
            // Two decimals, so 4 is shown as 4.00.
            if (input) input.text = value.ToString("F2");
            if (!slider) return;
            // The slider range is widened rather than the value clamped: a typed 75 for t1 raises
            // the max to 75. A range never shrinks back.
            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;
            slider.value = value;
        }

        // ============================================================
        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        // ============================================================
        private static void SetupBidirectional(TMP_InputField input, Slider slider, System.Action<float> onValueChange)
        {
            if (!slider || !input) return;

            // Slider moves always update the field. The focus check stops a slider change caused
            // by typing from rewriting text under the cursor, for example turning a partial "1."
            // into "1.00".
            slider.onValueChanged.AddListener(val =>
            {
                onValueChange(val);
                if (!input.isFocused)
                    input.text = val.ToString("F2");
            });

            input.onValueChanged.AddListener(text =>
            {
                // Partial or unparseable text such as "" or "-" is ignored, and the last value
                // stays in effect. Parsing follows the current culture.
                if (!float.TryParse(text, out float val)) return;
                onValueChange(val);
                // Null is passed so that only the slider moves and the text being typed is left
                // alone.
                SetInputAndSlider(null, slider, val);
            });

            // When editing ends, a valid number is reformatted to two decimals; text that does not
            // parse is left as typed.
            input.onEndEdit.AddListener(text =>
            {
                if (float.TryParse(text, out float val))
                    input.text = val.ToString("F2");
            });
        }

        // ============================================================
        // SIMULATION START
        // ============================================================
        private void RunSimulation()
        {
            // Step 1: Parse all inputs
            if (float.TryParse(p1InputA.text, out float a)) _a = a;
            // A field that fails to parse keeps its previous value.
            if (float.TryParse(p1InputT.text, out float t1)) _t1 = t1;
            if (float.TryParse(p2InputT.text, out float t2)) _t2 = t2;
            if (float.TryParse(p3InputT.text, out float t3)) _t3 = t3;

            // Computed before the write-back, so the fields and sliders show exactly the values
            // the run will use.
            CalculatePhases();

            SetInputAndSlider(p1InputA, p1SliderA, _a);
            SetInputAndSlider(p1InputT, p1SliderT, _t1);
            SetInputAndSlider(p2InputT, p2SliderT, _t2);
            SetInputAndSlider(p3InputT, p3SliderT, _t3);

            UpdatePanelTexts();
            UpdateResultText();
            PlaceAtStart();

            // Restarting the clock at zero means pressing simulate during a run starts it over
            // from the beginning.
            _currentTime = 0f;
            _isSimulating = true;

            if (phaseLabel) phaseLabel.text = "";
            // Places the marker at the graph origin so it begins with the motion.
            if (graph) graph.SetMarker(0f, 0f);
        }

        // ============================================================
        // GRAPH BUILDER
        // ============================================================
        private void BuildGraph()
        {
            if (!graph) return;

            _graphSegments.Clear();
            // Three segments together form the velocity–time trapezoid: up from 0 to V over t1,
            // flat at V over t2, then down from V to 0 over t3.
            _graphSegments.Add(new()
            {
                Segment = Segment.OA,
                T = _t1,
                U = 0f,
                V = _V
            });

            _graphSegments.Add(new()
            {
                Segment = Segment.AB,
                T = _t2,
                U = _V,
                V = _V
            });

            _graphSegments.Add(new()
            {
                Segment = Segment.BC,
                T = _t3,
                U = _V,
                V = 0f
            });

            graph.SetSegments(_graphSegments, showGraphLabels);
        }
        // ============================================================
        // PHYSICS
        // ============================================================
        private void CalculatePhases()
        {
            // With a = 4, t1 = 10, t2 = 5 and t3 = 10: V = 40, s1 = 0.5·4·100 = 200, s2 = 40·5 =
            // 200, s3 = (40 + 0)/2·10 = 200, total 600 m in 25 s. The final speed is fixed at 0,
            // which is why phase 3 uses the average of V and 0.
            _V = _a * _t1;
            _s1 = 0.5f * _a * _t1 * _t1;
            _s2 = _V * _t2;
            _s3 = (_V + 0f) / 2f * _t3;
            _sTotal = _s1 + _s2 + _s3;
            _totalTime = _t1 + _t2 + _t3;
        }

        // ============================================================
        // UPDATE
        // ============================================================
        private void Update()
        {
            if (!_isSimulating) return;

            // The clock advances in real seconds, so the default run takes 25 s on screen.
            _currentTime += Time.deltaTime;
            float t = _currentTime;
            float s, v;
            string phase;

            // Boundaries are inclusive, so t exactly equal to t1 still counts as phase 1.
            if (t <= _t1)
            {
                s = 0.5f * _a * t * t;
                v = _a * t;
                phase = "Phase 1: সুষম ত্বরণে, অর্থাৎ গাড়িটি গতি বৃদ্ধি পাচ্ছে ";
            }
            else if (t <= _t1 + _t2)
            {
                float tp2 = t - _t1;
                s = _s1 + _V * tp2;
                v = _V;
                phase = "Phase 2: সমবেগে, অর্থাৎ গাড়িটি একই গতিতে যাচ্ছে ";
            }
            else if (t <= _totalTime)
            {
                float tp3 = t - _t1 - _t2;
                // Deceleration is V/t3, so speed reaches zero exactly at _totalTime. With t3 = 0
                // this branch cannot be reached, because _totalTime then equals t1 + t2.
                float dcl = _V / _t3;
                // With the defaults at tp3 = 5: dcl = 4, s = 200 + 200 + 200 − 0.5·4·25 = 550 and
                // v = 40 − 20 = 20.
                s = _s1 + _s2 + _V * tp3 - 0.5f * dcl * tp3 * tp3;
                v = _V - dcl * tp3;
                // Keeps float rounding near the end from showing a small negative speed.
                v = Mathf.Max(0f, v);
                phase = "Phase 3: মন্দনে, অর্থাৎ গাড়িটি গতি কমে যাচ্ছে ";
            }
            else
            {
                // On the first frame past the total time, the run stops, the vehicle snaps to
                // visualEndX and the labels show the exact totals. The graph marker stays where
                // the last frame left it.
                _isSimulating = false;
                s = _sTotal;
                v = 0f;
                phase = "Complete!";
                if (vehicleTransform) vehicleTransform.position = new Vector3(visualEndX, vehicleVisualY, _startZ);
                if (phaseLabel) phaseLabel.text = MultiLangText.Process("যাত্রা শেষ হয়েছে!\n" + $"মোট দূরত্ব S = {_sTotal:F0} m");
                if (velocityLabel) velocityLabel.text = "v = 0.0 ms<sup>-1</sup>";
                if (timeLabel) timeLabel.text = $"t = {_totalTime:F1} s";
                return;
            }

            // With the defaults at t = 5 s: s = 50, so normalized = 50/600 ≈ 0.083 and X ≈ −8 +
            // 16·0.083 ≈ −6.67. When the total distance is zero, for example with a = 0, the
            // vehicle stays at the start.
            float normalized = _sTotal > 0f ? Mathf.Clamp01(s / _sTotal) : 0f;
            float visualX = Mathf.Lerp(visualStartX, visualEndX, normalized);

            if (vehicleTransform)
                vehicleTransform.position = new Vector3(visualX, vehicleVisualY, _startZ);

            UpdateLiveLabels(t, v);

            if (velocityLabel) velocityLabel.text = $"v = {v:F1} ms<sup>-1</sup>";
            if (graphVelocityLabel) graphVelocityLabel.text = $"v = {v:F1} ms<sup>-1</sup>";

            if (timeLabel) timeLabel.text = $"t = {t:F1} s";
            if (phaseLabel) phaseLabel.text = MultiLangText.Process(phase);

            if (graph) graph.SetMarker(t, v);
        }

        // ============================================================
        // RESET
        // ============================================================
        private void ResetSimulation()
        {
            // Stops the clock before recalculating, so that UpdatePanelTexts below sees the idle
            // state, zeroes the labels and hides the marker.
            _isSimulating = false;
            _currentTime = 0f;
            CalculatePhases();
            PlaceAtStart();
            UpdatePanelTexts();

            // This start prompt replaces whatever phase or completion text was on show.
            if (phaseLabel) phaseLabel.text = MultiLangText.Process("প্লে বাটন ক্লিক করে যাত্রা শুরু করুন");
            UpdateResultText();

            if (graph) graph.HideMarker();
        }

        // ============================================================
        // UPDATE PANEL TEXTS
        // ============================================================
        private void UpdatePanelTexts()
        {
            // Recalculates first so the graph is built from the current fields. While a run is in
            // progress, only the graph is rebuilt and the moving marker is left alone.
            CalculatePhases();
            BuildGraph();
            if (!_isSimulating)
            {
                UpdateLiveLabels(0f, 0f);
                if (graph) graph.HideMarker();
            }
        }

        private void UpdateResultText()
        {
            // If this field is not assigned, the whole panel is left untouched, mathText included.
            if (!eq1ExplanationTxt) return;
            CalculatePhases();

            // The word problem repeats the current inputs to one decimal place.
            mathText.text = MultiLangText.Process($"একটি গাড়ি স্থির অবস্থান থেকে {_a:F1} ms<sup>-2</sup> সুষম ত্বরণে {_t1:F1} s" +
                $" চলার পর {_t2:F1} s সমবেগে চলে এবং পরবর্তী {_t3:F1} s এ সুষম মন্দনে" +
                $" থেমে গেলে গাড়িটি মোট কত দূরত্ব অতিক্রম করে।");

            // Phase 1
            eq1ExplanationTxt.text =
            $@"\quad \mathbf{{S_1 = \frac{{1}}{{2}}at_1^2}} \\" +
            $@"\quad S_1 = \frac{{1}}{{2}} \times {_a:F1} \times {_t1:F1}^2 \\" +
            $@"\quad \mathbf{{V = u + at_1}} \\" +
            $@"\quad V = 0 + {_a:F1} \times {_t1:F1}";

            // With the defaults this shows S1 = 200.0 m and V = 40.0 m/s.
            eq1ResultTxt.text =
                $@"\quad \Rightarrow \; \boxed{{S_1 = {_s1:F1}\ \text{{m}},\quad V = {_V:F1}\ \text{{m/s}}}}";

            // Phase 2
            eq2ExplanationTxt.text =
            $@"\quad \mathbf{{S_2 = V \cdot t_2}} \\" +
            $@"\quad S_2 = {_V:F1} \times {_t2:F1}";
            eq2ResultTxt.text =
                $@"\quad \boxed{{S_2 = {_s2:F1}\ \text{{m}}}}";

            // Phase 3
            eq3ExplanationTxt.text =
            $@"\quad \mathbf{{S_3 = \frac{{V + V'}}{{2}} \cdot t_3}} \\" +
            $@"\quad S_3 = \frac{{{_V:F1} + 0}}{{2}} \times {_t3:F1}";
            eq3ResultTxt.text =
                $@"\quad \boxed{{S_3 = {_s3:F1}\ \text{{m}}}}";

            // Total
            eqTotalTxt.text =
            $@"\quad \mathbf{{S = S_1 + S_2 + S_3}} \\" +
            $@"\quad S = {_s1:F1} + {_s2:F1} + {_s3:F1}";
            eqTotalResultTxt.text =
                $@"\quad \boxed{{S = {_sTotal:F1}\ \text{{m}}}}";
        }

        // ============================================================
        private void PlaceAtStart()
        {
            // Uses the start of the visual span; the distance travelled at this point is zero.
            if (vehicleTransform)
                vehicleTransform.position = new Vector3(visualStartX, vehicleVisualY, _startZ);
        }

        // ============================================================
        // UTILITIES
        // ============================================================
        private void UpdateLiveLabels(float t, float v)
        {
            // When idle these are called with zeros, so the labels read v = 0.0 and t = 0.0.
            if (velocityLabel) velocityLabel.text = $"v = {v:F1} ms<sup>-1</sup>";
            if (graphVelocityLabel) graphVelocityLabel.text = $"v = {v:F1} ms<sup>-1</sup>";
            if (timeLabel) timeLabel.text = $"t = {t:F1} s";
        }
    }
}
