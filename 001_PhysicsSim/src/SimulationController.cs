using System.Collections.Generic;
using TMPro;
using TexDrawLib;
using UnityEngine;
using UnityEngine.UI;

namespace PhysicsSim
{
    /// <summary>
    /// The UI brain of the simulator.
    ///
    /// Structure (OA → AB → BC):
    ///   • Dropdown #1 Segment  : OA / AB / BC
    ///   • Dropdown #2 Mode     : Continuously / Single
    ///   • [Inputs]   u (InputField) + Slider
    ///                t (InputField) + Slider
    ///                v (InputField) + Slider   ← both mirrored to each other
    ///   • Buttons    : Apply, Play, Reset
    ///   • Results    : OA / AB / BC bars → a and s, each inside its own panel
    ///                  which is locked (grayed out, not interactable) until
    ///                  it becomes available.
    ///
    /// Continuously : easy mode. After you Apply OA, the selection auto-advances
    ///                to AB (the panels light up one by one, left→right). Once
    ///                all three are done, it plays OA→AB→BC in one flow.
    /// Single       : the segment chosen in the dropdown plays alone.
    ///
    /// The highlighting is automatic: every panel stays bright as long as it has
    /// a result, so in Continuously mode they light up in sequence on their own.
    ///
    /// Setup (Inspector):
    ///   1. Put this on one object, e.g. a GameObject named "Controller".
    ///   2. The dropdown options are filled from code, in this order:
    ///        Dropdown 1 (Segment) : OA           then AB           then BC
    ///        Dropdown 2 (Mode)    : Continuously  then Single
    ///   3. For each variable, wire an Input Field + Slider pair here.
    ///   4. For each segment, make a Panel (a background with a CanvasGroup
    ///      component) containing that segment's result TMP_Text, and assign
    ///      it in order OA → AB → BC.
    /// </summary>
    public class SimulationController : MonoBehaviour
    {
        [Header("── Dropdowns ──")]
        public TMP_Dropdown segmentDropdown;   // OA / AB / BC
        public TMP_Dropdown modeDropdown;      // Continuously / Single

        [Header("── Input fields (typed values) ──")]
        public TMP_InputField inputU;          // u  (m/s)
        public TMP_InputField inputT;          // t  (s)
        public TMP_InputField inputV;          // v  (m/s)

        [Header("── Sliders (mirror the input fields) ──")]
        public Slider sliderU;
        public Slider sliderT;
        public Slider sliderV;

        [Header("── Buttons ──")]
        public Button buttonApply;
        public Button buttonPlay;
        public Button buttonReset;

        [Header("── Result bars (one per segment) ──")]
        public TMP_Text resultOA;              // shows OA: a = ...  |  s = ...
        public TMP_Text resultAB;              // shows AB: a = ...  |  s = ...
        public TMP_Text resultBC;              // shows BC: a = ...  |  s = ...

        [Header("── Panels for highlight/lock (one per segment) ──")]
        public CanvasGroup panelOA;
        public CanvasGroup panelAB;
        public CanvasGroup panelBC;

        [Header("── Info text ──")]
        public TMP_Text hintText;
        public TMP_Text messageText;
        public TMP_Text totalDistText;         // shows the journey's total distance

        [Header("── Telemetry (over the 3D stage) ──")]
        public TMP_Text telePhase;             // e.g. "Region AB — accelerating"
        public TMP_Text teleTime;              // e.g. "Time = 5.2 s"
        public TMP_Text teleVel;               // e.g. "Velocity = 24.0 m/s"
        public TMP_Text teleDist;              // e.g. "Distance = 110.4 m"

        public TEXDraw OAaFormulaDisplay;      // OA's a = frac{v-u}{t}
        public TEXDraw ABaFormulaDisplay;      // AB's a = frac{v-u}{t}
        public TEXDraw BCaFormulaDisplay;      // BC's a = frac{v-u}{t}

        [Header("── Displacement Formula Panel (TEXDraw) ──")]
        [Tooltip("TEXDraw component — renders  s = ((u+V)/2)  with live colored numbers")]
        public TEXDraw OAsFormulaDisplay;
        public TEXDraw ABsFormulaDisplay;
        public TEXDraw BCsFormulaDisplay;
        public TMP_Text velocityText;        // live velocity readout (bottom-left HUD)

        [Header("── Scene references ──")]
        public GraphRenderer graph;
        public CarController car;
        public PlaybackController playback;
        public QuestionTableView questionTable;  // the (t, v) table of the journey

        [Header("── Colors")]
        public Color msgErrorColor   = new Color(1f, 0.36f, 0.36f);
        public Color msgSuccessColor = new Color(0.2f, 0.88f, 0.54f);

        [Range(0f, 1f)]
        [Tooltip("Transparency of a segment panel while it is locked.")]
        public float lockedAlpha = 0.42f;

        // ---------------------------------------------------------------

        readonly KinematicsModel _model = new KinematicsModel();
        Segment _currentSegment = Segment.OA;

        // Called every time the user reopens the Simulator tab: wipe any results
        // from a previous session and reset the selection/fields to OA.
        void OnEnable()
        {
            ResetAll();
            _currentSegment = Segment.OA;
            if (segmentDropdown != null)
                segmentDropdown.SetValueWithoutNotify((int)_currentSegment);
            LoadSegmentDefaults();
            RefreshUI();
        }


        // -------------------- Startup --------------------

        void Awake()
        {
            // Options are built in Awake, before OnEnable and Start read the dropdowns, and
            // listeners are added only once here. Adding them in OnEnable would stack duplicates
            // every time the tab reopens.
            BuildDropdowns();
            WireEvents();
        }

        void Start()
        {
            // Start forces Continuous mode and OA, matching option index 0 in both dropdowns as
            // built in BuildDropdowns.
            _model.Mode = SimMode.Continuous;
            _currentSegment = Segment.OA;

            ResetAll();                  // make sure nothing was carried over
            LoadSegmentDefaults();
            RefreshUI();
        }

        /// <summary>Fill the dropdown options from code so you don't have to type them.</summary>
        void BuildDropdowns()
        {
            // Dropdown #1 : Segment — follows the FULL journey OA → AB → BC.
            if (segmentDropdown != null)
            {
                segmentDropdown.ClearOptions();
                segmentDropdown.AddOptions(new List<string> { "OA", "AB", "BC" });
            }

            // Dropdown #2 : Mode
            if (modeDropdown != null)
            {
                modeDropdown.ClearOptions();
                modeDropdown.AddOptions(new List<string> { "Continuously", "Single" });
            }
        }

        void WireEvents()
        {
            if (segmentDropdown != null)
                segmentDropdown.onValueChanged.AddListener(OnSegmentChanged);

            if (modeDropdown != null)
                modeDropdown.onValueChanged.AddListener(OnModeChanged);

            // Keep input field <-> slider in sync.
            BindField(inputU, sliderU);
            BindField(inputT, sliderT);
            BindField(inputV, sliderV);

            // ── Realtime formula update when any slider moves ──
            if (sliderV != null)
                sliderV.onValueChanged.AddListener(_ => RefreshAllFormulasFromSliders());
            if (sliderU != null)
                sliderU.onValueChanged.AddListener(_ => RefreshAllFormulasFromSliders());
            if (sliderT != null)
                sliderT.onValueChanged.AddListener(_ => RefreshAllFormulasFromSliders());

            if (buttonApply != null) buttonApply.onClick.AddListener(OnApply);
            if (buttonPlay  != null) buttonPlay.onClick.AddListener(OnPlay);
            if (buttonReset != null) buttonReset.onClick.AddListener(OnReset);

            if (playback != null)
            {
                // These subscriptions are never removed. They rely on playback living no longer
                // than this object.
                playback.OnPlaybackStarted  += HandlePlaybackStarted;
                playback.OnTick             += HandleTick;
                playback.OnPlaybackFinished += HandlePlaybackFinished;
            }
        }

        /// <summary>Typing in the input field ↔ moving the slider automatically stay in sync.</summary>
        void BindField(TMP_InputField field, Slider slider)
        {
            if (field == null || slider == null) return;

            field.onValueChanged.AddListener(text =>
            {
                // Text that does not parse, such as an empty box, "-" or "3.", leaves the slider
                // where it was. The formulas are still repainted from the slider values, so they
                // keep the last valid number, not the half-typed text.
                if (float.TryParse(text, out float v))
                    slider.SetValueWithoutNotify(v);
                RefreshAllFormulasFromSliders();   // realtime formula update
            });
            slider.onValueChanged.AddListener(val =>
            {
                // SetTextWithoutNotify stops the field listener from firing, which would parse the
                // trimmed text and push it back into the slider in a loop.
                field.SetTextWithoutNotify(KinematicsModel.Trim(val));
            });
        }


        // -------------------- Dropdown / Mode --------------------

        void OnSegmentChanged(int index)
        {
            // The dropdown truly is the segment selector now: dataset, input
            // fields and Graph all follow the selected segment.
            _currentSegment = (Segment)index;
            // Same order as in OnApply: computed values win, otherwise the cleared fields are
            // refilled with the segment's reference defaults.
            LoadSegmentIntoInputs();
            LoadSegmentDefaults();
            RefreshUI();
        }

        void OnModeChanged(int index)
        {
            // This relies on the option order set in BuildDropdowns: index 0 is "Continuously",
            // and any other index means Single.
            _model.Mode = (index == 0) ? SimMode.Continuous : SimMode.Single;

            if (playback != null) playback.Stop();

            // Switching mode discards every result, so the Continuous chain and the Single results
            // are never mixed.
            ResetAll();

            if (_model.Mode == SimMode.Continuous)
            {
                // Easy/continuous mode always starts at OA and walks the full
                // chain (OA → AB → BC) on its own as each segment is applied.
                _currentSegment = Segment.OA;
                if (segmentDropdown != null)
                    segmentDropdown.SetValueWithoutNotify((int)_currentSegment);
            }

            LoadSegmentIntoInputs();
            LoadSegmentDefaults();
            RefreshUI();
        }


        // -------------------- Loading values into the UI --------------------

        /// <summary>Put the current segment's computed values into the inputs (overwrites placeholders at that moment).</summary>
        void LoadSegmentIntoInputs()
        {
            if (_model.TryGetResult(_currentSegment, out SegmentResult r))
            {
                SetField(inputU, sliderU, r.U);
                SetField(inputT, sliderT, r.T);
                SetField(inputV, sliderV, r.V);
            }
            else
            {
                ClearField(inputU, sliderU);
                ClearField(inputT, sliderT);
                ClearField(inputV, sliderV);
            }
        }

        void SetField(TMP_InputField f, Slider s, float value)
        {
            if (f != null) f.SetTextWithoutNotify(KinematicsModel.Trim(value));
            if (s != null) s.SetValueWithoutNotify(value);
        }

        void ClearField(TMP_InputField f, Slider s)
        {
            if (f != null) f.SetTextWithoutNotify(string.Empty);
            if (s != null) s.SetValueWithoutNotify(0f);
        }

        float ReadField(TMP_InputField f)
        {
            // An empty or unparseable field becomes NaN rather than 0, so Compute gets a value it
            // can reject instead of treating a blank as a real zero speed.
            return (f != null && float.TryParse(f.text, out float v)) ? v : float.NaN;
        }

        /// <summary>
        /// Put per-segment u/t/v defaults into the fields and sliders only if that
        /// segment hasn't been computed yet. Makes each selection in the dropdown
        /// show its own distinct reference values instead of inheriting the last
        /// one.
        /// </summary>
        void LoadSegmentDefaults()
        {
            if (_model.HasResult(_currentSegment)) { RefreshAllFormulaDisplays(); return; }

            SegmentInfo info = SegmentCatalog.Get(_currentSegment);

            float refV = info.RefV;
            float refU = info.RefU;
            // RefT is clamped to at least 0.001 s so the slider, the text field and the a formula
            // never receive a zero or negative time; the clamp on the slider value below repeats
            // this and changes nothing.
            float refT = Mathf.Max(info.RefT, 0.001f);

            if (sliderV != null) sliderV.SetValueWithoutNotify(refV);
            if (sliderU != null) sliderU.SetValueWithoutNotify(refU);
            if (sliderT != null) sliderT.SetValueWithoutNotify(Mathf.Max(refT, 0.001f));

            if (inputV != null) inputV.SetTextWithoutNotify(KinematicsModel.Trim(refV));
            if (inputU != null) inputU.SetTextWithoutNotify(KinematicsModel.Trim(refU));
            if (inputT != null) inputT.SetTextWithoutNotify(KinematicsModel.Trim(refT));

            RefreshAllFormulaDisplays();
        }

        // ╔══════════════════════════════════════════════════════════════╗
        // ║  FORMULA DISPLAY — TEXDraw order: a first, then s            ║
        // ║                                                              ║
        // ║  a = rise/run = (v-u)/t   → \frac{v - u}{t}                  ║
        // ║  s = trapezoid area        → \frac{u + v}{2} \times t        ║
        // ║                                                              ║
        // ║  The formula is a LaTeX string assembled with the live       ║
        // ║  numbers and assigned to .text. UnityEngine.UI's Slider      ║
        // ║  fires Value-Changed when dragged — wired in WireEvents().   ║
        // ╚══════════════════════════════════════════════════════════════╝

        /// <summary>
        /// Realtime: called whenever any slider moves. Reads the LIVE inputs so
        /// the OPEN segment's formula shows the numbers right now. Other
        /// segments keep their computed numbers or placeholders from earlier.
        /// </summary>
        private void RefreshAllFormulasFromSliders()
        {
            float v = sliderV != null ? sliderV.value : 0f;
            float u = sliderU != null ? sliderU.value : 0f;
            // Time is clamped to 0.001 s so the a formula never divides by zero. A missing slider
            // falls back to 1 s, so the formula still renders with a harmless divisor.
            float t = sliderT != null ? Mathf.Max(sliderT.value, 0.001f) : 1f;

            // Only the open segment is repainted here. Computed and locked segments keep whatever
            // RefreshAllFormulaDisplays last wrote, so slider drags never overwrite applied
            // numbers.
            SetFormulaA(GetADisplay(_currentSegment), v, u, t);
            SetFormulaS(GetSDisplay(_currentSegment), v, u, t);
            RefreshQuestionTable();
        }

        /// <summary>
        /// Repaint every segment's formulas. Computed segments show plain numbers;
        /// the currently open segment reads its live slider values.
        /// </summary>
        private void RefreshAllFormulaDisplays()
        {
            foreach (Segment seg in SegmentCatalog.Order)
            {
                var aDisplay = GetADisplay(seg);
                var sDisplay = GetSDisplay(seg);

                if (_model.TryGetResult(seg, out SegmentResult r))
                {
                    // Computed: plain numbers, no color needed
                    SetFormulaA(aDisplay, r.V, r.U, r.T);
                    SetFormulaS(sDisplay, r.V, r.U, r.T);
                }
                else if (seg == _currentSegment)
                {
                    // Open but not yet applied: live slider values → realtime update
                    float v = sliderV ? sliderV.value : 0f;
                    float u = sliderU ? sliderU.value : 0f;
                    float t = sliderT ? Mathf.Max(sliderT.value, 0.001f) : 1f;
                    SetFormulaA(aDisplay, v, u, t);
                    SetFormulaS(sDisplay, v, u, t);
                }
                else
                {
                    // Locked: use its reference numbers
                    SegmentInfo info = SegmentCatalog.Get(seg);
                    SetFormulaA(aDisplay, info.RefV, info.RefU, Mathf.Max(info.RefT, 0.001f));
                    SetFormulaS(sDisplay, info.RefV, info.RefU, Mathf.Max(info.RefT, 0.001f));
                }
            }
        }

        /// <summary>
        /// Paints a = frac{v - u}{t}, built as a LaTeX string with the live numbers.
        /// </summary>
        private static void SetFormulaA(TEXDraw display, float v, float u, float t)
        {
            if (!display) return;
            t = Mathf.Max(t, 0.001f);
            // a is worked out here only as a value; the displayed text is the unevaluated fraction
            // built from the clamped t.
            float a = (v - u) / t;
            display.text =
                @"a = \frac{" + KinematicsModel.Trim(v) + " - " + KinematicsModel.Trim(u) +
                @"}{" + KinematicsModel.Trim(t) + "}";
        }

        /// <summary>
        /// Paints s = frac{u + V}{2} × t.
        /// up is the AVERAGE velocity; (up)×t is the trapezoid area.
        /// </summary>
        private static void SetFormulaS(TEXDraw display, float v, float u, float t)
        {
            if (!display) return;
            t = Mathf.Max(t, 0.001f);
            // up is the average speed, for example u=0 and v=10 gives 5; only the fraction is
            // shown, not the result.
            float up = (u + v) / 2f;
            display.text =
                @"s = \frac{" + KinematicsModel.Trim(u) + " + " + KinematicsModel.Trim(v) + @"}{2} \times " + KinematicsModel.Trim(t);
        }

        private TEXDraw GetADisplay(Segment seg)
        {
            switch (seg)
            {
                case Segment.OA: return OAaFormulaDisplay;
                case Segment.AB: return ABaFormulaDisplay;
                case Segment.BC: return BCaFormulaDisplay;
                default: return null;
            }
        }

        private TEXDraw GetSDisplay(Segment seg)
        {
            switch (seg)
            {
                case Segment.OA: return OAsFormulaDisplay;
                case Segment.AB: return ABsFormulaDisplay;
                case Segment.BC: return BCsFormulaDisplay;
                default: return null;
            }
        }


        // -------------------- Buttons --------------------

        void OnApply()
        {
            float u = ReadField(inputU);
            float t = ReadField(inputT);
            float v = ReadField(inputV);

            ComputeOutcome outcome = _model.Compute(_currentSegment, u, t, v);

            if (!outcome.Ok)
            {
                ShowMessage("Warning: " + outcome.ErrorMessage, msgErrorColor);
                return;
            }

            SegmentResult r = outcome.Result;
            ShowMessage(
                r.Segment + " values applied.  a = " + KinematicsModel.Trim(r.Acceleration) +
                " m/s²   s = " + KinematicsModel.Trim(r.Distance) + " m",
                msgSuccessColor);

            // Easy mode: after OA, AB, or BC is applied, the selection advances
            // automatically. Once BC is also applied, stop (the whole journey
            // now exists and Play will run all three segments as one flow).
            if (_model.Mode == SimMode.Continuous && _currentSegment != Segment.BC)
            {
                // This relies on Segment being ordered OA=0, AB=1, BC=2. The guard above means it
                // never steps past BC.
                _currentSegment = _currentSegment + 1;   // OA → AB → BC
                // The dropdown index is set without notify so OnSegmentChanged does not run a
                // second load and refresh for the same step.
                if (segmentDropdown != null)
                    segmentDropdown.SetValueWithoutNotify((int)_currentSegment);
                // Inputs are loaded first and defaults second. A segment that already has a result
                // keeps its computed values, and one without a result is cleared and then filled
                // with its reference values.
                LoadSegmentIntoInputs();
                LoadSegmentDefaults();
            }

            RefreshUI();
        }

        void OnPlay()
        {
            if (playback == null || playback.IsPlaying) return;
            // The button can be disabled yet still clicked by code or in the same frame, so
            // playability is checked again here.
            if (!_model.CanPlay(_currentSegment)) return;

            List<SegmentResult> timeline = _model.BuildTimeline(_currentSegment);
            if (timeline.Count == 0) return;

            // Graph uses analytical segments; car follows the actual play timeline.
            graph.SetSegments(timeline, _model.Mode == SimMode.Continuous);
            // The car is rewound before Play so HandleTick's first progress value starts from the
            // start position, not from where the previous run stopped.
            if (car != null) car.ResetToStart();       // launch again from the start

            playback.Play(timeline);
        }

        void OnReset()
        {
            if (playback != null) playback.Stop();
            ResetAll();
            LoadSegmentDefaults();
            RefreshUI();
        }

        void ResetAll()
        {
            _model.Reset();

            if (car   != null) car.ResetToStart();
            if (graph != null) graph.Clear();

            SetText(telePhase, "Ready");
            SetText(teleTime,  "0.0 s");
            SetText(teleVel,   "0.0 m/s");
            SetText(teleDist,  "0.0 m");

            SetText(totalDistText, "— m");
            SetText(messageText, string.Empty);
            SetText(velocityText, string.Empty);
        }

        // -------------------- Playback events --------------------

        void HandlePlaybackStarted()
        {
            // All three buttons stay disabled while playback runs. Only HandlePlaybackFinished
            // turns them back on.
            SetInteractable(buttonPlay,  false);
            SetInteractable(buttonApply, false);
            SetInteractable(buttonReset, false);
        }

        /// <summary>Sync the 3D car, the graph marker, and the live readout every Tick.</summary>
        void HandleTick(PlaybackState s)
        {
            if (car)   car.SetProgress(s.DistanceTotal, s.JourneyTotalS);
            if (graph) graph.SetMarker(s.SimTime, s.Velocity);

            SegmentInfo info = SegmentCatalog.Get(s.ActiveSegment);
            SetText(telePhase, s.IsFinished ? "Journey completed" : info.PhaseBn);
            SetText(teleTime,  "Time = "     + s.SimTime.ToString("0.0") + " s");
            SetText(teleVel,   "Velocity = " + s.Velocity.ToString("0.0") + " ms<sup>-1</sup>");
            SetText(teleDist,  "Distance = " + s.DistanceTotal.ToString("0.0") + " m");

            // Live velocity shown at bottom-left HUD
            SetText(velocityText, "v = " + s.Velocity.ToString("0.0") + " ms<sup>-1</sup>");
        }

        void HandlePlaybackFinished(PlaybackState s)
        {
            // Ensure the formula always shows the latest velocity when playback stops
            SetText(velocityText, "v = " + s.Velocity.ToString("0.0") + " ms<sup>-1</sup>");

            // RefreshUI would re-enable Play for a finished journey, so Play is forced off again
            // afterwards. A new run then needs Apply or a segment change.
            RefreshUI();
            SetInteractable(buttonApply, true);
            // Play stays off until a later RefreshUI, for example one triggered by a segment
            // change.
            SetInteractable(buttonPlay, false);
            SetInteractable(buttonReset, true);
        }

        // -------------------- Refreshing the UI --------------------

        void RefreshUI()
        {
            RefreshResultBar(Segment.OA, resultOA, panelOA);
            RefreshResultBar(Segment.AB, resultAB, panelAB);
            RefreshResultBar(Segment.BC, resultBC, panelBC);

            if (hintText)
            {
                SegmentInfo info = SegmentCatalog.Get(_currentSegment);
                string hint = info.HintBn;
                if (_model.Mode == SimMode.Single)
                    hint += "\nSingle mode: only segment " + info.Code + " will show the Graph.";
                hintText.text = hint;
            }

            if (totalDistText)
            {
                // Continuous shows a total only once all three segments exist. Single shows only
                // the selected segment's distance. Every other case shows the placeholder.
                totalDistText.text = _model.Mode switch
                {
                    SimMode.Continuous when _model.HasResult(Segment.OA)
                                         && _model.HasResult(Segment.AB)
                                         && _model.HasResult(Segment.BC)
                        => KinematicsModel.Trim(_model.TotalDistance()) + " m",
                    SimMode.Single when _model.HasResult(_currentSegment)
                        => KinematicsModel.Trim(_model.GetResult(_currentSegment).Distance) + " m",
                    _ => "— m"
                };
            }

            if (_model.Mode == SimMode.Continuous)
            {
                bool allDone = _model.HasResult(Segment.OA)
                            && _model.HasResult(Segment.AB)
                            && _model.HasResult(Segment.BC);
                // In Continuous mode, Reset becomes available only after BC is applied. Before
                // that, the only way to restart is to change mode.
                SetInteractable(buttonApply, !allDone);
                SetInteractable(buttonPlay,  allDone && _model.CanPlay(_currentSegment));
                SetInteractable(buttonReset, allDone);
            }
            else
            {
                bool done = _model.HasResult(_currentSegment);
                SetInteractable(buttonApply, true);
                SetInteractable(buttonPlay,  done && _model.CanPlay(_currentSegment));
                SetInteractable(buttonReset, done);
            }

            // Graph: available right after a calculation is made, or when the selected segment has a result (persistent across segment switches)
            if (graph)
            {
                // This rebuilds the graph's static curve on every refresh, so the graph always
                // matches the current results and selection.
                List<SegmentResult> timeline = _model.BuildTimeline(_currentSegment);
                if (timeline.Count > 0)
                    graph.SetSegments(timeline, _model.Mode == SimMode.Continuous);
                else
                    graph.Clear();
                // The marker is hidden on every refresh; during playback only HandleTick shows it.
                graph.HideMarker();   // no live marker until Play
            }

            // ── Refresh displacement formula inside segment panels ──
            RefreshAllFormulaDisplays();
            RefreshQuestionTable();
        }

        /// <summary>
        /// Hands the journey to the question table: samplesPerSegment columns a segment (Single:
        /// the selected segment only), times running on from 0, segment borders highlighted.
        /// </summary>
        void RefreshQuestionTable()
        {
            if (questionTable == null) return;
            var times = new List<float>();
            var vels = new List<float>();
            var mark = new List<bool>();
            float t0 = 0f;
            foreach (Segment seg in SegmentCatalog.Order)
            {
                if (_model.Mode == SimMode.Single && seg != _currentSegment) continue;
                GetSegmentValues(seg, out float u, out float v, out float t);
                AddSamples(times, vels, mark, t0, u, t, v, questionTable.samplesPerSegment, times.Count == 0);
                t0 += t;
            }
            questionTable.SetData(times, vels, mark);
        }

        void RefreshResultBar(Segment seg, TMP_Text bar, CanvasGroup panel)
        {
            bool has = _model.TryGetResult(seg, out SegmentResult r);

            if (bar != null)
            {
                bar.text = has
                    ? "a = " + KinematicsModel.Trim(r.Acceleration) +
                      " ms<sup>-2</sup>   |   s = " + KinematicsModel.Trim(r.Distance) + " m"
                    : "Awaiting input...";
            }

            if (panel == null) return;

            // alpha only dims the panel. interactable = false is what actually blocks clicks on
            // its children.
            bool locked = IsPanelLocked(seg, has);
            panel.alpha = locked ? lockedAlpha : 1f;
            panel.interactable = !locked;
        }

        /// <summary>
        /// Decides whether a segment's panel is locked (grayed out and not
        /// pressable). A computed segment is never locked. Continuously: the
        /// first segment and any segment whose previous one has a result are
        /// open. Single: only the selected segment is open.
        /// </summary>
        bool IsPanelLocked(Segment seg, bool hasResult)
        {
            // A computed panel stays open in both modes, even when another segment is selected in
            // Single mode.
            if (hasResult) return false;                        // already computed → available

            if (_model.Mode == SimMode.Continuous)
            {
                int index = (int)seg;
                // In Continuous mode, a segment opens once the one before it has a result.
                // Example: with OA done and AB not, AB is open and BC is locked.
                return !(index == 0 || _model.HasResult((Segment)(index - 1)));
            }

            // In Single mode, only the selected segment is open when it has no result.
            return seg != _currentSegment;
        }


        // -------------------- Helpers --------------------

        void ShowMessage(string text, Color color)
        {
            if (messageText == null) return;
            messageText.text = text;
            messageText.color = color;
        }

        static void SetText(TMP_Text t, string value)
        {
            if (t) t.text = value;
        }

        static void SetInteractable(Button b, bool value)
        {
            if (b) b.interactable = value;
        }

        /// <summary>
        /// u, v, t to use for a segment's timeline.
        /// Computed → the computed values. Open but not computed → the live
        /// slider values. Not open and not computed → reference placeholder.
        /// </summary>
        void GetSegmentValues(Segment seg, out float u, out float v, out float t)
        {
            // A stored T is clamped as well, so any consumer of t can divide by it.
            if (_model.TryGetResult(seg, out SegmentResult r))
            {
                u = r.U; v = r.V;
                t = Mathf.Max(r.T, 0.001f);
                return;
            }

            if (seg == _currentSegment)
            {
                u = sliderU ? sliderU.value : 0f;
                v = sliderV ? sliderV.value : 0f;
                // As in the formula painter, a missing time slider falls back to 1 s, while a
                // present one is clamped to 0.001 s.
                t = sliderT ? Mathf.Max(sliderT.value, 0.001f) : 1f;
                return;
            }

            SegmentInfo info = SegmentCatalog.Get(seg);
            u = info.RefU; v = info.RefV;
            t = Mathf.Max(info.RefT, 0.001f);
        }

        /// <summary>Append steps+1 samples from fraction 0..1, without accumulating small float step errors.</summary>
        static void AddSamples(List<float> times, List<float> vels, List<bool> mark,
                               float t0, float u, float dur, float v, int steps, bool includeStart)
        {
            // A steps value of 0 or less is raised to 1, so the loop never divides by zero and
            // always emits at least the end point.
            steps = Mathf.Max(steps, 1);
            // When includeStart is false, j starts at 1, so the first point is skipped and the
            // shared border time is not repeated when segments are chained.
            for (int j = includeStart ? 0 : 1; j <= steps; j++)
            {
                // Each sample comes straight from j/steps, not from adding dt again and again, so
                // the last sample lands exactly on t0+dur. Example: steps=4 gives times t0, +¼dur,
                // +½dur, +¾dur, +dur.
                float frac = j / (float)steps;
                times.Add(t0 + dur * frac);
                vels.Add(Mathf.Lerp(u, v, frac));
                // Only the end points of a segment are marked, so corners can be drawn at segment
                // borders.
                mark.Add(j == 0 || j == steps);      // corner points = journey segment-borders
            }
        }
    }
}
