/*
 * Animates a textbook overtaking problem in which a car moving at constant speed starts a distance
 * behind a truck that accelerates from rest, and shows the quadratic working for the two meeting
 * times. Sliders and input fields feed the speed, acceleration and gap into shared fields, and
 * each change redraws the worked equations, the graph and the labels. RunSimulation solves for
 * both meeting times and sets the physical-to-screen scale. Update then advances time each frame
 * until the second meeting, while ResetSimulation returns everything to the idle layout.
 */
using PhysicsSim;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter2 {
    public class CarTruckOvertake : MonoBehaviour
    {
        [Header("--- Displacement-Time Graph ---")]
        [SerializeField] private CarTruckGraph graph;


        [Header("--- Object Transforms ---")]
        public Transform carTransform;
        public Transform truckTransform;

        /// <summary>
        /// The physical range from the car's start (0 m) to the second meeting point is mapped
        /// linearly onto visualStartX..visualEndX.
        /// </summary>
        [Header("--- Visual Scale ---")]
        public float visualStartX = -8f;
        public float visualEndX   =  8f;
        public float carVisualY   = -1f;
        public float truckVisualY =  1f;

        [Header("=== CAR PANEL (Constant Velocity) ===")]
        public TMP_InputField carInputV;
        public Slider         carSliderV;

        [Header("=== TRUCK PANEL (Starts from Rest, Head Start) ===")]
        public TMP_InputField truckInputA;
        public Slider         truckSliderA;
        public TMP_InputField truckInputD;
        public Slider         truckSliderD;

        [Tooltip("Quadratic equation setup")]
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;
        [Tooltip("t1 — Car first overtakes Truck")]
        [SerializeField] private TEXDraw eq2ExplanationTxt;
        [SerializeField] private TEXDraw eq2ResultTxt;
        [Tooltip("t2 — Truck overtakes Car back")]
        [SerializeField] private TEXDraw eq3ExplanationTxt;
        [SerializeField] private TEXDraw eq3ResultTxt;

        [Header("--- Live Labels ---")]
        [SerializeField] private TextMeshProUGUI carVelocityLabel;
        [SerializeField] private TextMeshProUGUI truckVelocityLabel;
        [SerializeField] private TextMeshProUGUI timeLabel;
        [SerializeField] private TextMeshProUGUI displacementText;
        [SerializeField] private TextMeshProUGUI eventLabel;
        [SerializeField] private TextMeshProUGUI mathText;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;

        [SerializeField] private float graphTailPadding = 1.12f;
        [SerializeField] private bool autoLabelGraph = true;
        

        /// <summary>
        /// Car speed, truck acceleration and the truck's head start. Every widget callback writes
        /// these, and every calculation reads them.
        /// </summary>
        private float _v, _a, _d;
        /// <summary>
        /// Meeting times from a t² − 2v t + 2d = 0. With the defaults v = 21, a = 2, d = 80 they
        /// are 5 s and 16 s.
        /// </summary>
        private float _t1, _t2;
        /// <summary>
        /// Meeting positions v·t, measured from the car's start: 105 m and 336 m for the defaults.
        /// </summary>
        private float _s1, _s2;
        private float _currentTime;
        private bool  _isSimulating;
        /// <summary>
        /// Ensures the first-overtake message is shown once per run.
        /// </summary>
        private bool  _firstEventDone;
        /// <summary>
        /// Physical distance drawn at visualEndX. It is set to _s2 by RunSimulation and to 0 by
        /// ResetSimulation, which makes SimPhysToVisX return the start position.
        /// </summary>
        private float _simPhysicalMax;

        private void OnEnable()
        {
            ResetSimulation();
        }

        private void Start()
        {
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);

            SetupSliderRange(carSliderV,    0f,  100f);
            SetupSliderRange(truckSliderA,  0f,   20f);
            SetupSliderRange(truckSliderD,  0f,  200f);

            // Changing a value during a run resets it, since Update would mix the new value with the
            // run's old meeting times; while idle the UI is refreshed at once.
            SetupBidirectional(carInputV,   carSliderV,   val => { _v = val; if (_isSimulating) ResetSimulation(); else { RefreshUI(); PlaceBothAtStart(); } });
            SetupBidirectional(truckInputA, truckSliderA, val => { _a = val; if (_isSimulating) ResetSimulation(); else { RefreshUI(); PlaceBothAtStart(); } });
            SetupBidirectional(truckInputD, truckSliderD, val => { _d = val; if (_isSimulating) ResetSimulation(); else { RefreshUI(); PlaceBothAtStart(); } });

            // Ranges were set first; a default outside them would widen the slider rather than be
            // clamped.
            SetInputAndSlider(carInputV,   carSliderV,   21f);
            SetInputAndSlider(truckInputA, truckSliderA,  2.0f);
            SetInputAndSlider(truckInputD, truckSliderD, 80f);

            RefreshUI();
            ResetSimulation();
        }

        private void RunSimulation()
        {
            // A field that fails to parse leaves the last good value in place.
            if (float.TryParse(carInputV.text,   out float v)) _v = v;
            if (float.TryParse(truckInputA.text, out float a)) _a = a;
            if (float.TryParse(truckInputD.text, out float d)) _d = d;

            RefreshUI();

            // Zero or negative acceleration would divide by zero or give meaningless roots, so the
            // run is refused with a warning.
            if (_a <= 0f)
            {
                if (eventLabel) eventLabel.text = MultiLangText.Process("ট্রাকের ত্বরণ অবশ্যই > 0 থেকে বড় হতে হবে!");
                return;
            }

            // The car catches the truck only if v² ≥ 2ad. Defaults: 441 − 320 = 121, so sqrtDisc =
            // 11.
            float disc = _v * _v - 2f * _a * _d;
            if (disc < 0f)
            {
                if (eventLabel) eventLabel.text = MultiLangText.Process("গাড়িটি কখনোই ট্রাকটিকে ধরতে পারবে না! (disc < 0)");
                return;
            }

            float sqrtDisc = Mathf.Sqrt(disc);
            // The smaller root is when the car passes the truck, and the larger is when the truck
            // passes back. With d = 0, t1 = 0 and t2 = 2v/a.
            _t1 = (_v - sqrtDisc) / _a;
            _t2 = (_v + sqrtDisc) / _a;
            _s1 = _v * _t1;
            _s2 = _v * _t2;
            // Scaling by _s2 puts both vehicles exactly at visualEndX at t2. The fallback of 1
            // covers the v = 0, d = 0 case, where _s2 is 0.
            _simPhysicalMax = _s2 > 0f ? _s2 : 1f;

            // Writing back formatted values may fire the widget listeners. If a run is already
            // active, these reset it first, and the lines below start the new run anyway.
            SetInputAndSlider(carInputV,   carSliderV,   _v);
            SetInputAndSlider(truckInputA, truckSliderA, _a);
            SetInputAndSlider(truckInputD, truckSliderD, _d);
            RefreshUI();

            // _isSimulating is still false here, so the truck gets the idle quarter-track
            // position. The first Update frame moves it to its scaled head-start position.
            PlaceBothAtStart();
            _currentTime    = 0f;
            _firstEventDone = false;
            _isSimulating   = true;

            if (eventLabel) eventLabel.text = MultiLangText.Process(" গাড়ি ও ট্রাক এর যাত্রা শুরু !");

            if (graph) graph.SetMarker(0f);
        }
        /// <summary>
        /// Hands the current values to the graph, which draws both displacement curves.
        /// </summary>
        private void BuildGraph()
        {
            if (graph) graph.SetData(_v, _a, _d);
        }

        private void RefreshUI()
        {
            UpdateResultText();
            BuildGraph();
            // While a run is active, Update owns the labels, so they are only reset to t = 0 when
            // idle.
            if (!_isSimulating) UpdateLiveLabels(0f, 0f);
        }

        private void Update()
        {
            if (!_isSimulating) return;

            _currentTime += Time.deltaTime;
            float t = _currentTime;

            // The car starts at 0 m; the truck starts at d m and follows s = ½at². Both are in the
            // same frame measured from the car's start.
            float carS   = _v * t;
            float truckS = _d + 0.5f * _a * t * t;

            if (carTransform)   carTransform.position   = new Vector3(SimPhysToVisX(carS),   carVisualY,   carTransform.position.z);
            if (truckTransform) truckTransform.position = new Vector3(SimPhysToVisX(truckS), truckVisualY, truckTransform.position.z);

            float carV   = _v;
            float truckV = _a * t;

            if (carVelocityLabel)   carVelocityLabel.text   = $"v = {carV:F1} ms<sup>-1</sup>";
            if (truckVelocityLabel) truckVelocityLabel.text = $"v = {truckV:F1} ms<sup>-1</sup>";
            if (timeLabel)          timeLabel.text          = $"t = {t:F1} s";
            // Shows the truck's position from the car's start, which equals the car's position at
            // either meeting time.
            if (displacementText)   displacementText.text   = $"s = {truckS:F1} m";

            if (graph) graph.SetMarker(t);

            // If one long frame crosses both t1 and t2, this message is set and then overwritten
            // by the final message below in the same frame.
            if (!_firstEventDone && t >= _t1)
            {
                _firstEventDone = true;
                if (eventLabel) eventLabel.text = MultiLangText.Process($"গাড়ি ট্রাককে ছাড়িয়ে গেল! \n\n t<sub>1</sub> = {_t1:F2} s   |   S = {_s1:F1} m");
            }

            if (t >= _t2)
            {
                // Stopping here keeps later frames from moving the vehicles past the second
                // meeting.
                _isSimulating = false;

                // At t2 both positions equal _s2, which maps to visualEndX. Snapping removes the
                // overshoot from the last frame's deltaTime.
                if (carTransform)   carTransform.position   = new Vector3(visualEndX, carVisualY,   carTransform.position.z);
                if (truckTransform) truckTransform.position = new Vector3(visualEndX, truckVisualY, truckTransform.position.z);

                UpdateLiveLabels(t, _a * t);
                // The frame time can overshoot t2, so time and distance are overwritten with the
                // exact solution values.
                if (timeLabel)        timeLabel.text        = $"t = {_t2:F2} s";
                if (displacementText) displacementText.text = $"s = {_s2:F2} m";

                if (eventLabel) eventLabel.text = MultiLangText.Process(
                    $" প্রাইভেট কারটি ট্রাকটিকে অতিক্রম করে \n t<sub>1</sub> = {_t1:F2} s,  S = {_s1:F1} m\n\n" +
                    $" ট্রাকটি প্রাইভেট কারটিকে অতিক্রম করে \n t<sub>2</sub> = {_t2:F2} s,  S = {_s2:F1} m");

                if (graph) graph.SetMarker(_t2);
            }
        }

        private void ResetSimulation()
        {
            _isSimulating     = false;
            _firstEventDone   = false;
            _currentTime      = 0f;
            _simPhysicalMax   = 0f;

            // _isSimulating is already false, so the truck goes to its idle position.
            PlaceBothAtStart();

            if (eventLabel) eventLabel.text = MultiLangText.Process("প্লে বাটন ক্লিক করে গাড়ি ট্রাক এর যাত্রা শুরু করুন");

            RefreshUI();
            if (graph) graph.SetMarker(0f);
        }

        private void PlaceBothAtStart()
        {
            if (carTransform) carTransform.position = new Vector3(visualStartX, carVisualY, carTransform.position.z);

            if (!truckTransform) return;

            float truckStartX;
            // During a run, the truck is placed at its true scaled head start. When idle, no scale
            // exists yet, so a fixed quarter of the track stands for any positive gap.
            if (_isSimulating && _simPhysicalMax > 0f)
                truckStartX = SimPhysToVisX(_d);
            else
                truckStartX = _d > 0f
                    ? Mathf.Lerp(visualStartX, visualEndX, 0.25f)
                    : visualStartX;

            truckTransform.position = new Vector3(truckStartX, truckVisualY, truckTransform.position.z);
        }

        private void UpdateResultText()
        {
            if (!eq1ExplanationTxt) return;

            // Repeats the root calculation locally so the equations can be shown without starting
            // a run. With no real roots or a ≤ 0, every result is shown as 0.
            float disc     = _v * _v - 2f * _a * _d;
            bool  hasReal  = disc >= 0f && _a > 0f;
            float sqrtDisc = hasReal ? Mathf.Sqrt(disc) : 0f;
            float localT1  = hasReal ? (_v - sqrtDisc) / _a : 0f;
            float localT2  = hasReal ? (_v + sqrtDisc) / _a : 0f;
            float localS1  = _v * localT1;
            float localS2  = _v * localT2;

            // Builds the problem statement from the current acceleration, gap and car speed.
            mathText.text = MultiLangText.Process(
                " স্থির অবস্থা থেকে একটি ট্রাক " + _a.ToString("F1") +
                " ms<sup>-2</sup> ত্বরণে চলতে শুরু করেছে। ট্রাকের ঠিক " + _d.ToString("F1") +
                " m পিছন থেকে একটি প্রাইভেট কার " + _v.ToString("F1") +
                " ms<sup>-1</sup> সমবেগে চলছে। চলার পর কত সময়ে প্রাইভেট কার ও ট্রাক পরস্পরকে কত বার অতিক্রম করবে।");

            // ── PART 1: Step-by-step quadratic expansion ───────────────────
            eq1ExplanationTxt.text =
                "\\quad \\mathbf{at^2 - 2Vt + 2d = 0} \\\\" +
                "\\quad " + _a.ToString("F1") + "t^2 - 2 \\times " + _v.ToString("F1")
                          + "t + 2 \\times " + _d.ToString("F1") + " = 0 \\\\" +
                "\\quad t = \\frac{V \\pm \\sqrt{V^2 - 2ad}}{a} \\\\" +
                "\\quad t = \\frac{" + _v.ToString("F1") + " \\pm \\sqrt{" + _v.ToString("F1")
                          + "^2 - 2 \\times " + _a.ToString("F1") + " \\times " + _d.ToString("F1") + "}}{"
                          + _a.ToString("F1") + "}";

            // When hasReal is false, the ± line is replaced by a no-solution note, while the t1
            // and t2 boxes below show zeros.
            eq1ResultTxt.text = hasReal
                ? "\\quad \\Rightarrow \\; t = \\frac{" + _v.ToString("F1") + " \\pm " + sqrtDisc.ToString("F2") + "}{" + _a.ToString("F1") + "}"
                : "\\quad \\Rightarrow \\; \\text{No real solution}";

            // ── PART 2: t1 ─────────────────────────────────────────────────
            eq2ExplanationTxt.text =
                "\\quad \\Rightarrow \\; \\mathbf{t_1 = \\frac{V - \\sqrt{V^2-2ad}}{a}} \\\\" +
                "\\quad \\Rightarrow \\; t_1 = \\frac{" + _v.ToString("F1") + " - " + sqrtDisc.ToString("F2") + "}{" + _a.ToString("F1") + "}";

            eq2ResultTxt.text = "\\quad  \\boxed{t_1 = " + localT1.ToString("F2") + "\\ \\text{s} ,\\quad S_1 = " + localS1.ToString("F1") + "\\ \\text{m}}";

            // ── PART 3: t2 ─────────────────────────────────────────────────
            eq3ExplanationTxt.text =
                "\\quad \\Rightarrow \\; \\mathbf{t_2 = \\frac{V + \\sqrt{V^2-2ad}}{a}} \\\\" +
                "\\quad \\Rightarrow \\; t_2 = \\frac{" + _v.ToString("F1") + " + " + sqrtDisc.ToString("F2") + "}{" + _a.ToString("F1") + "}";

            eq3ResultTxt.text = "\\quad \\boxed{t_2 = " + localT2.ToString("F2") + "\\ \\text{s} ,\\quad S_2 = " + localS2.ToString("F1") + "\\ \\text{m}}";
        }

        /// <summary>
        /// Converts metres from the car's start to a screen X. Values beyond 0.._simPhysicalMax are
        /// clamped to the track ends. For example, the default truck start of 80/336 ≈ 0.238 gives
        /// X ≈ −4.19.
        /// </summary>
        private float SimPhysToVisX(float physS)
        {
            if (_simPhysicalMax <= 0f) return visualStartX;
            float norm = Mathf.Clamp01(physS / _simPhysicalMax);
            return Mathf.Lerp(visualStartX, visualEndX, norm);
        }

        /// <summary>
        /// Widens the slider range instead of letting it clamp an out-of-range value. For example,
        /// a gap of 250 raises the 0–200 slider's maximum to 250. A null input updates only the
        /// slider.
        /// </summary>
        static void SetInputAndSlider(TMP_InputField input, Slider slider, float value)
        {
            if (input)  input.text = value.ToString("F2");
            if (!slider) return;
            if (value > slider.maxValue)  slider.maxValue = value;
            if (value < slider.minValue)  slider.minValue = value;
            slider.value = value;
        }

        static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Keeps an input field and a slider in sync, and runs the callback on changes from either
        /// side.
        /// </summary>
        static void SetupBidirectional(TMP_InputField input, Slider slider, System.Action<float> onValueChange)
        {
            if (!slider || !input) return;
            slider.onValueChanged.AddListener(val =>
            {
                onValueChange(val);
                // The field is left alone while the user is typing in it, so their text and caret
                // are not replaced mid-edit.
                if (!input.isFocused) input.text = val.ToString("F2");
            });
            input.onValueChanged.AddListener(text =>
            {
                // Partial text such as "-" or "" fails to parse and is ignored until it forms a
                // number.
                if (!float.TryParse(text, out float val)) return;
                onValueChange(val);
                // Moving the slider fires its listener too, which runs the callback a second time
                // with the same value. Because the field is focused, the text is not rewritten.
                SetInputAndSlider(null, slider, val);
            });
            input.onEndEdit.AddListener(text =>
            {
                // Once editing ends, the text is reformatted to two decimals.
                if (float.TryParse(text, out float val)) input.text = val.ToString("F2");
            });
        }

        /// <summary>
        /// The caller supplies the truck's speed, while its position is recomputed from t. This
        /// lets the same method show the idle t = 0 state and the final frame.
        /// </summary>
        private void UpdateLiveLabels(float t, float truckV)
        {
            float truckS = _d + 0.5f * _a * t * t;
            if (carVelocityLabel)   carVelocityLabel.text   = $"v = {_v:F1} ms<sup>-1</sup>";
            if (truckVelocityLabel) truckVelocityLabel.text = $"v = {truckV:F1} ms<sup>-1</sup>";
            if (timeLabel)          timeLabel.text          = $"t = {t:F1} s";
            if (displacementText)   displacementText.text   = $"s = {truckS:F1} m";
        }
    }
}
