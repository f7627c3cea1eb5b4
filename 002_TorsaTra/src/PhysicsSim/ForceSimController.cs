/*
 * Runs the force and motion scene. Values typed or slid into the input rows are stored per id and
 * passed to ForceSolver. The solver's result is written back into the rows, the graph, the
 * statement line, the solution panel and the dashboard. Recalculate is the single path that every
 * edit, problem change and reset takes, and it stops playback first so a run never continues on an
 * outdated solution. Update advances a scaled clock up to the solution's duration and samples
 * velocity and distance from the solution to move the car or scroll the road, spin the wheels and
 * refresh the readouts, which skip writes that would show no visible change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using _SSC.Script.Physic.Chapter2Motion;

namespace PhysicsSim
{
    /// <summary>
    /// Drives the Force scene: solves the selected problem from the entered values,
    /// draws the velocity graph, and plays the car along the track with live readouts.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ForceSimController : MonoBehaviour
    {
        /// <summary>
        /// Shared number formatting used by every readout, by each row's Display and by the
        /// statement builder, so changing it in the Inspector affects all of them.
        /// </summary>
        [SerializeField] private NumberStyle numberStyle = new NumberStyle { monospaceEm = 0.55f, padWidth = 2 };

        [SerializeField] private bool lockStatementFontSize = true;

        /// <summary>
        /// Decimal places for every live readout; it also sets each readout's skip threshold in
        /// LiveReadout.
        /// </summary>
        [SerializeField, Range(0, 3)] private int liveDecimals = 1;
        [SerializeField] private string liveTimePrefix = "t = ";
        [SerializeField] private string liveTimeSuffix = " s";
        [SerializeField] private string liveVelocityPrefix = "v = ";
        [SerializeField] private string liveVelocitySuffix = " ms<sup>-1</sup>";
        [SerializeField] private string liveDistancePrefix = "d = ";
        [SerializeField] private string liveDistanceSuffix = " m";
        [SerializeField] private string liveMassPrefix = "m = ";
        [SerializeField] private string liveMassSuffix = " kg";
        [SerializeField] private string mVelocityPrefix = "p = ";
        [SerializeField] private string mVelocitySuffix = " kg ms<sup>-1</sup>";

        // =====================================================================
        //  Inspector
        // =====================================================================

        private ISetableCinemachineCamera _cam;

        [Header("Graph (unmodified GraphRenderer)")]
        [SerializeField] private GraphRenderer graph;

        [Header("Problem selector")]
        [SerializeField] private TMP_Dropdown problemDropdown;
        [SerializeField] private TMP_Text formulaText;
        /// <summary>
        /// When true, Update rewrites the statement from the running clock; otherwise the statement
        /// shows only the entered values after each recalculation.
        /// </summary>
        [SerializeField] private bool statementFollowsPlayback = false;

        [Header("Input rows")]
        [SerializeField] private InputRow rowMass;
        [SerializeField] private InputRow rowInitialVelocity;
        [SerializeField] private InputRow rowFinalVelocity;
        [SerializeField] private InputRow rowTime;
        [SerializeField] private InputRow rowDistance;

        /// <summary>
        /// One editable quantity: a slider and a text field that both report to the controller
        /// through the same callback under the row's id, and that the controller writes back into
        /// without that write counting as an edit.
        /// </summary>
        [Serializable]
        public sealed class InputRow
        {
            public string id;
            public GameObject root;
            public Slider slider;
            public TMP_InputField input;

            [NonSerialized] private UnityEngine.Events.UnityAction<float> _sliderHandler;
            [NonSerialized] private UnityEngine.Events.UnityAction<string> _inputHandler;

            /// <summary>True while we push a display value in, so the
            /// controller's own write-back does not re-enter OnValueChanged.</summary>
            [NonSerialized] private bool _muted;

            [NonSerialized] private string _labelCache;

            /// <summary>
            /// AddRow drops rows with an empty id, because the id is the key into both the value
            /// table and the range table.
            /// </summary>
            public bool IsValid => !string.IsNullOrEmpty(id);

            /// <summary>
            /// Sets the slider to the id's range with whole-number steps and wires both editors to
            /// onChanged; the handlers are kept in fields so Unbind can remove exactly these
            /// listeners.
            /// </summary>
            public void Bind(Action<string, float> onChanged, in SliderRange range)
            {
                if (slider != null)
                {
                    slider.minValue = range.min;
                    slider.maxValue = range.max;
                    slider.wholeNumbers = true;
                    _sliderHandler = value =>
                    {
                        // Edits are ignored while Display is writing and while the slider is not
                        // interactable; the value is rounded, so a drag reports 12, never 12.4.
                        if (_muted || !slider.interactable) return;
                        onChanged(id, Mathf.Round(value));
                    };
                    slider.onValueChanged.AddListener(_sliderHandler);
                }

                if (input == null) return;
                input.contentType = TMP_InputField.ContentType.DecimalNumber;
                // The range is copied into a local because a lambda cannot capture an in
                // parameter.
                SliderRange captured = range;
                _inputHandler = text =>
                {
                    if (_muted || !input.interactable) return;
                    // Text that does not parse with the invariant culture, such as an empty field
                    // or a lone minus sign while typing, is ignored rather than reported as zero;
                    // parsed values are clamped, so typing 80 for a velocity with range 0 to 50
                    // reports 50.
                    if (!float.TryParse(text, NumberStyles.Float,
                        CultureInfo.InvariantCulture, out float v)) return;
                    onChanged(id, Mathf.Clamp(v, captured.min, captured.max));
                };
                input.onValueChanged.AddListener(_inputHandler);
            }

            /// <summary>
            /// Each handler is null-checked first, so for an editor that was never bound this does
            /// nothing.
            /// </summary>
            public void Unbind()
            {
                if (slider != null && _sliderHandler != null)
                    slider.onValueChanged.RemoveListener(_sliderHandler);
                if (input != null && _inputHandler != null)
                    input.onValueChanged.RemoveListener(_inputHandler);
                _sliderHandler = null;
                _inputHandler = null;
                _labelCache = null;
            }

            /// <summary>
            /// Show or hide the whole row, so each problem sees exactly the rows it uses.
            /// </summary>
            public void SetVisible(bool visible)
            {
                // Comparing with activeSelf first avoids a SetActive call when the state already
                // matches.
                if (root != null && root.activeSelf != visible) root.SetActive(visible);
            }

            /// <summary>Push a value into the row's slider and input WITHOUT firing an
            /// edit. Keeps the two editors in step with the solver's output.</summary>
            public void Display(float value, in NumberStyle style)
            {
                // The row stays muted for both writes, so any change notification that arrives
                // during them is dropped by the handlers instead of becoming an edit.
                _muted = true;
                if (slider != null)
                {
                    // Writing a value also re-enables the slider. The value is clamped to the
                    // slider's own limits, so a solver result of 70 on a 0 to 50 slider puts the
                    // knob at 50 while the stored value stays 70.
                    slider.interactable = true;
                    slider.SetValueWithoutNotify(Mathf.Clamp(value, slider.minValue, slider.maxValue));
                }
                // A focused field is left alone, so the solver's write-back does not replace text
                // the user is still typing.
                if (input != null && !input.isFocused)
                {
                    input.interactable = true;
                    input.SetTextWithoutNotify(ForceStatement.Plain(value, style.bengaliDigits));
                }
                _muted = false;
            }
        }

        /// <summary>
        /// Holds only the rows that passed AddRow, in the order mass, initial velocity, final
        /// velocity, time, distance.
        /// </summary>
        private readonly List<InputRow> _rows = new List<InputRow>(5);

        // TMP updates are throttled to this many changes per second.
        private const float StatementUpdatesPerSecond = 10f;

        /// <summary>
        /// Compact live value readout. TMP's multi-arg SetText formats straight into
        /// the text's char array.
        /// </summary>
        [Serializable]
        private sealed class LiveReadout
        {
            private readonly TMP_Text _label;
            private readonly string _format;
            private readonly float _epsilon;
            /// <summary>
            /// NaN means the label needs a write: it is the start value, and Invalidate sets it
            /// again, so the next Set always writes.
            /// </summary>
            private float _shown = float.NaN;

            public LiveReadout(TMP_Text label, in NumberStyle style, int decimals,
                string prefix, string suffix)
            {
                _label = label;
                // The format string is built once here, so each later Set passes only the float.
                _format = ForceStatement.BuildTmpFormat(style, decimals, prefix, suffix);
                // A shift the TMP readout could not even display costs nothing to skip.
                _epsilon = 0.5f * Mathf.Pow(StatementUpdatesPerSecond,
                    -Mathf.Clamp(decimals, 0, 9));
                // A readout with no label still gets a format and a threshold, but Set then
                // returns at once.
                if (_label == null) return;
                // Rich text is needed for the <sup> markup in the default suffixes, and
                // auto-sizing is off so the font size does not jump as digits change.
                _label.richText = true;
                _label.enableAutoSizing = false;
            }

            public void Set(float value)
            {
                if (_label == null) return;
                // The threshold is 0.5 × 10^-decimals because StatementUpdatesPerSecond is 10:
                // with one decimal it is 0.05, so a change from 3.21 to 3.24 is skipped and a
                // change to 3.27 is written.
                if (!float.IsNaN(_shown) && Mathf.Abs(value - _shown) < _epsilon) return;
                _shown = value;
                _label.SetText(_format, value);
            }

            /// <summary>
            /// Makes the next Set write even if the value equals the one last shown; ResetRun calls
            /// it when a run restarts.
            /// </summary>
            public void Invalidate() => _shown = float.NaN;
        }

        [Header("Live dashboard (counts up during playback)")]
        [SerializeField] private TMP_Text liveTime;
        [SerializeField] private TMP_Text liveVelocity;
        [SerializeField] private TMP_Text liveDistance;

        [SerializeField] private TMP_Text liveMass;
        [SerializeField] private TMP_Text mVelocity;

        /// <summary>
        /// Created once in BuildReadouts from the Inspector strings, so changing prefixes, suffixes
        /// or decimals at runtime has no effect.
        /// </summary>
        private LiveReadout _timeReadout;
        private LiveReadout _velocityReadout;
        private LiveReadout _distanceReadout;
        private LiveReadout _massReadout;
        private LiveReadout _momentumReadout;

        [Header("Solution panel")]
        [SerializeField] private TEXDraw valueText;
        [SerializeField] private TEXDraw solutionText;
        [SerializeField] private TMP_Text resultText;

        [Header("Playback")]
        [SerializeField] private Button playButton;
        [SerializeField] private Button resetButton;

        [Header("3D car & track (world space)")]
        [SerializeField] private Transform car;
        [SerializeField] private Transform finishLine;

        /// <summary>
        /// Scales Time.deltaTime in Update, so a value of 2 finishes a 10 s run in 5 real seconds;
        /// wheel spin uses the same scaled step.
        /// </summary>
        [SerializeField, Tooltip("Simulation speed multiplier. 1 = real time."), Min(0.05f)]
        private float playbackSpeed = 1f;

        /// <summary>
        /// Converts solver metres to world units for the car, the finish line and the road; wheel
        /// spin does not use it.
        /// </summary>
        [SerializeField, Tooltip("World units per physics metre."), Min(0.001f)]
        private float metersToWorld = 1f;
        [SerializeField, Min(0.001f)] private float wheelRadius = 0.35f;
        [SerializeField]
        private Vector3 carStartPosition = Vector3.zero;
        /// <summary>
        /// Normalised before use; a near-zero vector falls back to world right.
        /// </summary>
        [SerializeField] private Vector3 driveAxis = Vector3.right;

        [SerializeField]
        private Vector3 wheelSpinAxis = Vector3.right;

        /// <summary>
        /// Number of identical positions in one turn of a wheel; it sets the per-frame rotation cap
        /// when preventWheelAliasing is on.
        /// </summary>
        [SerializeField, Min(1)]
        private int wheelSymmetry = 1;

        [SerializeField]
        private bool preventWheelAliasing = true;

        [Header("Scrolling road (optional)")]
        [SerializeField] private RoadScroller road;

        [Header("Wheels (optional — roll with speed)")]
        [SerializeField] private Transform[] wheels;

        [SerializeField]
        private bool invertWheelSpin;


        // =====================================================================
        //  Per-problem slider ranges
        // =====================================================================

        [Serializable]
        public struct SliderRange
        {
            public float min;
            public float max;
            public SliderRange(float min, float max) { this.min = min; this.max = max; }
        }

        /// <summary>
        /// Limits for each id, applied both to slider bounds and to typed values; RangeOf gives any
        /// id not listed here a range of 0 to 100.
        /// </summary>
        private static readonly Dictionary<string, SliderRange> Ranges =
            new Dictionary<string, SliderRange>(5)
            {
                { "m", new SliderRange(1f, 50f) },
                { "u", new SliderRange(0f, 50f) },
                { "v", new SliderRange(0f, 50f) },
                { "t", new SliderRange(1f, 20f) },
                { "s", new SliderRange(5f, 300f) },
            };

        // =====================================================================
        //  Entered inputs
        // =====================================================================

        /// <summary>Entered value keyed by id.</summary>
        private readonly Dictionary<string, float> _values =
            new Dictionary<string, float>(5);

        /// <summary>Reused snapshot for the statement while the run is playing.</summary>
        private readonly Dictionary<string, float> _liveValues =
            new Dictionary<string, float>(5);

        /// <summary>
        /// Used only by BuildGraph, which turns the solution's start speed, end speed and duration
        /// into graph segments.
        /// </summary>
        private readonly KinematicsModel _kinematics = new KinematicsModel();

        /// <summary>Solver result. Null until the first problem is selected.</summary>
        public ForceSolution Solution => _solution;

        /// <summary>Loaded problem. Null until the first problem is selected.</summary>
        public ForceProblem CurrentProblem => _problem;

        public bool IsPlaying => _isPlaying;
        public float RunTime => _runTime;
        public float RunVelocity => _runVelocity;
        public float RunDistance => _runDistance;

        private ForceProblem _problem;
        private ForceSolution _solution;
        private int _problemIndex;

        private bool _isPlaying;

        /// <summary>True once a run has been carried to the end, so Play replays from t=0.</summary>
        private bool _finished;
        /// <summary>
        /// Taken from the solution in Recalculate. Update clamps _runTime to it, so the last frame
        /// samples the solution exactly at its end.
        /// </summary>
        private float _duration;
        private float _runTime;
        private float _runVelocity;
        private float _runDistance;

        // Last statement written; an identical line is skipped.
        private string _statementCache;
        private Quaternion[] _wheelStartRotations;

        /// <summary>
        /// The last live-statement slot written, in tenths of simulated time; -1 means nothing has
        /// been written since the last ResetRun.
        /// </summary>
        private int _statementStamp = -1;

        // =====================================================================
        //  Lifecycle
        // =====================================================================

        private void Awake()
        {
            // _cam may be null. Play and ResetSimulation call it with ?., using camera setup 0 for
            // a run and 1 after a reset.
            _cam = GetComponent<ISetableCinemachineCamera>();

            // Rows and value entries must exist before Bind and before any recalculation. Wheel
            // rotations are captured here, before anything spins them, so that ResetWheels can
            // restore them.
            CollectRows();
            CacheWheelRotations();
            BuildDropdown();
            PrepareStatementLabel();
            BuildReadouts();

            // Each row is bound with its own range, so the slider bounds and the clamp on typed
            // values for an id always agree.
            foreach (InputRow row in _rows) row.Bind(OnValueChanged, RangeOf(row.id));

            // Listeners are added only after the dropdown is filled; BuildDropdown sets its value
            // without notifying, so no selection fires during setup.
            if (problemDropdown != null)
                problemDropdown.onValueChanged.AddListener(SelectProblem);
            if (playButton != null)
                playButton.onClick.AddListener(TogglePlay);
            if (resetButton != null)
                resetButton.onClick.AddListener(ResetSimulation);
        }

        private void Start()
        {
            // OnEnable runs between Awake and Start and already loads a problem through
            // ResetSimulation, so this selects one only if none was loaded.
            if (_problem == null) SelectProblem(_problemIndex);
        }

        /// <summary>
        /// Every enable returns to the current problem's defaults and discards any entered values.
        /// </summary>
        private void OnEnable() { ResetSimulation(); }
        private void OnDisable() { StopPlayback(); }

        /// <summary>
        /// Removes the same listeners that Awake added.
        /// </summary>
        private void OnDestroy()
        {
            foreach (InputRow row in _rows) row.Unbind();

            if (problemDropdown != null)
                problemDropdown.onValueChanged.RemoveListener(SelectProblem);
            if (playButton != null)
                playButton.onClick.RemoveListener(TogglePlay);
            if (resetButton != null)
                resetButton.onClick.RemoveListener(ResetSimulation);
        }

        private void Update()
        {
            if (!_isPlaying) return;

            // A 60 fps frame at speed 2 advances about 0.033 s of simulated time.
            float deltaTime = Time.deltaTime * playbackSpeed;
            _runTime += deltaTime;
            // Overshoot is clamped so the last frame samples exactly the duration, and _finished
            // makes the next Play start over.
            if (_runTime >= _duration)
            {
                _runTime = _duration;
                _isPlaying = false;
                _finished = true;
            }

            // Velocity and distance are read from the solution at the clamped time rather than
            // summed frame by frame, so the frame rate does not change where the run ends.
            _runVelocity = _solution.VelocityAt(_runTime);
            _runDistance = _solution.DistanceAt(_runTime);

            // The marker and the speed readouts use velocity floored at zero, while _runVelocity
            // itself keeps any negative value.
            if (graph)
                graph.SetMarker(_runTime, Mathf.Max(0f, _runVelocity));
            UpdateDashboard();
            PositionCar();
            SpinWheels(deltaTime);
            // The engine sound is given the raw velocity, not the floored one.
            Script.Audio.CarSound.Engine(_runVelocity);

            if (statementFollowsPlayback)
                UpdateLiveStatement();
        }

        // =====================================================================
        //  Input rows
        // =====================================================================

        private void CollectRows()
        {
            // The row list is rebuilt from the five serialized fields; null rows are skipped
            // silently and rows without an id are skipped with a warning.
            _rows.Clear();
            AddRow(rowMass);
            AddRow(rowInitialVelocity);
            AddRow(rowFinalVelocity);
            AddRow(rowTime);
            AddRow(rowDistance);

            // Each id gets a zero entry in both tables before any problem's defaults are loaded.
            foreach (string id in ForceIds.All)
            {
                _values[id] = 0f;
                _liveValues[id] = 0f;
            }
        }

        private void AddRow(InputRow row)
        {
            if (row == null) return;
            if (!row.IsValid)
            {
                Debug.LogWarning($"[{nameof(ForceSimController)}] " +
                                 "An input row has an empty id and will be ignored.", this);
                return;
            }
            _rows.Add(row);
        }

        private static SliderRange RangeOf(string id)
        {
            // Any id missing from Ranges falls back to 0 to 100 instead of failing.
            return Ranges.TryGetValue(id, out SliderRange range)
                ? range : new SliderRange(0f, 100f);
        }

        // =====================================================================
        //  Problem selection
        // =====================================================================

        private void BuildDropdown()
        {
            if (problemDropdown == null) return;

            // Options follow library order, so a dropdown index is the same as the library index
            // that SelectProblem uses.
            var labels = new List<string>(ForceProblemLibrary.Count);
            for (int i = 0; i < ForceProblemLibrary.Count; i++)
                labels.Add(ForceProblemLibrary.At(i).Label);

            problemDropdown.ClearOptions();
            problemDropdown.AddOptions(labels);
            // Set without notifying, so building the list does not trigger SelectProblem.
            problemDropdown.SetValueWithoutNotify(0);
        }

        private void PrepareStatementLabel()
        {
            if (formulaText == null) return;
            // Parse the <sup> markup the statements already carry.
            formulaText.richText = true;
            if (lockStatementFontSize)
                formulaText.enableAutoSizing = false;
        }

        private void BuildReadouts()
        {
            _timeReadout = new LiveReadout(liveTime, numberStyle, liveDecimals,
                liveTimePrefix, liveTimeSuffix);
            _velocityReadout = new LiveReadout(liveVelocity, numberStyle, liveDecimals,
                liveVelocityPrefix, liveVelocitySuffix);
            _distanceReadout = new LiveReadout(liveDistance, numberStyle, liveDecimals,
                liveDistancePrefix, liveDistanceSuffix);
            _massReadout = new LiveReadout(liveMass, numberStyle, liveDecimals,
                liveMassPrefix, liveMassSuffix);
            _momentumReadout = new LiveReadout(mVelocity, numberStyle, liveDecimals,
                mVelocityPrefix, mVelocitySuffix);
        }

        public void SelectProblem(int index)
        {
            // Out-of-range indexes are clamped, so an index of 99 in a four-entry library loads
            // entry 3.
            _problemIndex = Mathf.Clamp(index, 0, ForceProblemLibrary.Count - 1);
            _problem = ForceProblemLibrary.At(_problemIndex);

            // When the selection comes from code, the dropdown is moved silently so it does not
            // call back into this method.
            if (problemDropdown != null && problemDropdown.value != _problemIndex)
                problemDropdown.SetValueWithoutNotify(_problemIndex);

            // Selecting a problem always replaces the entered values with that problem's defaults
            // before solving.
            LoadDefaults();
            Recalculate();
        }

        private void LoadDefaults()
        {
            if (_problem == null) return;
            // Every id is overwritten, including ids the problem does not use, so hidden rows
            // never carry values over from an earlier problem.
            foreach (string id in ForceIds.All) _values[id] = _problem.DefaultOf(id);
        }

        // =====================================================================
        //  Slider / input edits
        // =====================================================================

        private void OnValueChanged(string id, float value)
        {
            // Only a genuine change is applied.
            if (_values.TryGetValue(id, out float current)
                && Mathf.Approximately(current, value)) return;

            _values[id] = value;
            // Any real change re-solves and resets the run, so an edit made during playback stops
            // it.
            Recalculate();
        }

        // =====================================================================
        //  Solve + regraph
        // =====================================================================

        private void Recalculate()
        {
            // Nothing is solved until a problem is loaded.
            if (_problem == null) return;

            // Playback stops before the solution is replaced, so Update never samples a solution
            // whose duration it did not set.
            StopPlayback();

            // The dictionary indexer throws on a missing key, so all five ids must already be in
            // _values.
            _solution = ForceSolver.Solve(_problem.Mode,
                _values["m"], _values["u"], _values["v"], _values["t"], _values["s"]);

            _duration = _solution.Duration;
            // Written back before RefreshRows, so the rows show the values the solver used and not
            // only the values that were typed.
            SyncValuesFromSolution();

            RefreshRows();
            // ResetRun reads the new solution's initial velocity, so it has to run after the
            // solve.
            ResetRun();

            BuildGraph();
            RenderStatement(_values);
            RenderSolutionText();
            UpdateDashboard();
            LayoutTrack();
        }

        /// <summary>
        /// Mirrors anything the solver rewrote back into the entered values.
        /// </summary>
        private void SyncValuesFromSolution()
        {
            _values["m"] = _solution.Mass;
            _values["u"] = _solution.InitialVelocity;
            _values["v"] = _solution.FinalVelocity;
            _values["t"] = _solution.Time;
            _values["s"] = _solution.Distance;
        }

        private void RefreshRows()
        {
            for (int i = 0; i < _rows.Count; i++)
            {
                InputRow row = _rows[i];
                // With no problem every row is shown; otherwise only the rows whose ids the
                // problem uses.
                bool relevant = _problem == null || _problem.Uses(row.id);

                row.SetVisible(relevant);

                // Hidden rows are not written, so their editors keep whatever they last showed.
                if (relevant && _values.TryGetValue(row.id, out float v))
                    row.Display(v, numberStyle);
            }
        }

        private void BuildGraph()
        {
            if (graph == null) return;

            // The model is reset on each build so that no segment from the previous solution
            // remains.
            _kinematics.Reset();
            // The end speed is floored at zero, the same floor Update applies to the marker.
            float vEnd = Mathf.Max(0f, _solution.VelocityAt(_duration));

            // A failed computation or an empty timeline clears the graph instead of leaving the
            // previous problem's curve.
            if (_kinematics.Compute(Segment.OA, _solution.InitialVelocity, _duration, vEnd).Ok)
            {
                List<SegmentResult> timeline = _kinematics.BuildTimeline(Segment.OA);
                if (timeline != null && timeline.Count > 0)
                    graph.SetSegments(timeline, false);
                else
                    graph.Clear();
            }
            else
            {
                graph.Clear();
            }

            // The marker stays hidden until Update places it during playback.
            graph.HideMarker();
        }

        // =====================================================================
        //  Playback
        // =====================================================================

        public void TogglePlay()
        {
            if (_isPlaying)
            {
                StopPlayback();
                return;
            }

            Play();
        }

        public void Play()
        {
            if (_problem == null) return;
            // A run that reached the end replays from t=0.
            if (_finished || _runTime >= _duration) ResetRun();
            // A run that was paused part-way continues from its current time, because ResetRun is
            // called only once the end is reached.
            _isPlaying = true;
            _cam?.SetupCamera(0);
        }

        public void StopPlayback()
        {
            // Only clears the flag; time, distance, wheels and car position stay as they are, so
            // the next Play resumes from there.
            _isPlaying = false;
        }

        public void ResetSimulation()
        {
            StopPlayback();
            if (graph != null) graph.HideMarker();

            // Before any problem is loaded this selects the remembered index, which loads that
            // problem's defaults and recalculates.
            if (_problem == null) SelectProblem(_problemIndex);
            else
            {
                LoadDefaults();
                Recalculate();
            }
            _cam?.SetupCamera(1);
        }

        private void ResetRun()
        {
            _runTime = 0f;
            // A run starts at the solution's initial velocity and zero distance; _finished is
            // cleared so the next Play does not reset again.
            _runVelocity = _solution.InitialVelocity;
            _runDistance = 0f;
            _finished = false;

            // The stamp and readouts are invalidated so the first frame of the new run always
            // writes, even when its values match the old run's.
            _statementStamp = -1;
            _timeReadout?.Invalidate();
            _velocityReadout?.Invalidate();
            _distanceReadout?.Invalidate();
            _massReadout?.Invalidate();
            _momentumReadout?.Invalidate();

            ResetWheels();
        }

        /// <summary>Direction of travel.</summary>
        private Vector3 DriveDirection
        {
            get
            {
                return driveAxis.sqrMagnitude < 1e-6f ? Vector3.right : driveAxis.normalized;
            }
        }

        /// <summary>True when the road scrolls instead of the car moving.</summary>
        private bool WorldMoves => road != null && road.MovesWorld;

        private void LayoutTrack()
        {
            // The road is told where the track starts and which way it runs before the car is
            // placed.
            if (road != null)
                road.Configure(carStartPosition, DriveDirection);

            PositionCar();
        }

        private void PositionCar()
        {
            // Both distances are converted to world units: with metersToWorld at 2, a 30 m
            // solution puts the finish 60 units past the start.
            float baseDist = _runDistance * metersToWorld;
            float solvedDist = _solution.Distance * metersToWorld;
            var dir = DriveDirection;

            // When the road scrolls, the car stays at its start position and the road is shifted
            // by the run distance instead.
            if (car) car.position = carStartPosition
                + dir * (WorldMoves ? 0f : baseDist);

            // With a road, the road gives the finish position from both the solved distance and
            // the current distance; without one, the finish sits at the solved distance along the
            // drive direction.
            if (finishLine)
                finishLine.position = road
                    ? road.PointOnTrack(solvedDist, baseDist)
                    : carStartPosition + dir * solvedDist;

            if (road)
                road.SetDistance(baseDist);
        }

        private void SpinWheels(float deltaTime)
        {
            // No wheels, a zero or negative time step, or a speed at or below zero leaves the
            // wheels unchanged.
            if (wheels == null || wheels.Length == 0 || deltaTime <= 0f) return;

            float v = Mathf.Max(0f, _runVelocity);
            if (v <= 0f) return;

            float circumference = 2f * Mathf.PI * wheelRadius;
            // At 10 m/s, a 0.02 s step and a 0.35 radius, the circumference is about 2.2, giving
            // 0.091 of a turn, or about 32.7 degrees.
            float degrees = (v * deltaTime / circumference) * 360f;

            if (preventWheelAliasing)
            {
                // The cap is 45% of one symmetric sector: with wheelSymmetry 5 it is 32.4 degrees,
                // so the 32.7 above is cut to 32.4; with symmetry 1 it is 162 degrees.
                float maxPerFrame = (360f / wheelSymmetry) * 0.45f;
                degrees = Mathf.Min(degrees, maxPerFrame);
            }

            if (invertWheelSpin) degrees = -degrees;

            // A near-zero spin axis falls back to local right instead of normalising to zero.
            Vector3 axis = wheelSpinAxis.sqrMagnitude < 1e-6f
                ? Vector3.right : wheelSpinAxis.normalized;

            for (int i = 0; i < wheels.Length; i++)
            {
                Transform wheel = wheels[i];
                if (!wheel) continue;
                // Rotation is added in each wheel's local space, so it builds up until ResetWheels
                // restores the cached start rotations.
                wheel.Rotate(axis, degrees, Space.Self);
            }
        }

        private void CacheWheelRotations()
        {
            if (wheels == null || wheels.Length == 0)
            {
                // With no wheels assigned at Awake, nothing is cached and ResetWheels does
                // nothing.
                _wheelStartRotations = null;
                return;
            }
            _wheelStartRotations = new Quaternion[wheels.Length];
            for (int index = 0; index < wheels.Length; index++)
            {
                // Null slots keep the default quaternion; ResetWheels skips null wheels, so that
                // value is not applied.
                if (wheels[index] != null)
                    _wheelStartRotations[index] = wheels[index].localRotation;
            }
        }

        private void ResetWheels()
        {
            if (_wheelStartRotations == null || wheels == null) return;

            // Only indexes present in both arrays are restored, so a wheels array that changed
            // length after caching is never read out of range.
            int count = Mathf.Min(wheels.Length, _wheelStartRotations.Length);
            for (int index = 0; index < count; index++)
                if (wheels[index] != null)
                    wheels[index].localRotation = _wheelStartRotations[index];
        }

        // =====================================================================
        //  Dashboard
        // =====================================================================

        private void UpdateDashboard()
        {
            // Time, speed and distance follow the run; mass comes from the solution.
            _timeReadout?.Set(_runTime);
            _velocityReadout?.Set(Mathf.Max(0f, _runVelocity));
            _distanceReadout?.Set(_runDistance);

            _massReadout?.Set(_solution.Mass);
            // Momentum is mass times the floored speed: 5 kg at 12 m/s shows 60.
            _momentumReadout?.Set(_solution.Mass * Mathf.Max(0f, _runVelocity));
        }

        /// <summary>
        /// Statement over the playback clock, throttled to a few writes a second.
        /// </summary>
        private void UpdateLiveStatement()
        {
            // The stamp counts tenths of simulated time: 1.23 s gives 12, so the statement is
            // rebuilt at most once per 0.1 s of run time.
            int stamp = Mathf.RoundToInt(_runTime * StatementUpdatesPerSecond);
            if (stamp == _statementStamp) return;
            _statementStamp = stamp;

            // Mass and initial velocity stay fixed for the run; the other three values follow the
            // clock.
            _liveValues["m"] = _solution.Mass;
            _liveValues["u"] = _solution.InitialVelocity;
            _liveValues["v"] = Mathf.Max(0f, _runVelocity);
            _liveValues["t"] = _runTime;
            _liveValues["s"] = _runDistance;

            RenderStatement(_liveValues);
        }

        private void RenderStatement(IReadOnlyDictionary<string, float> values)
        {
            if (formulaText == null || _problem == null) return;

            // The formula is filled from whichever table is passed in, so the same method serves
            // both the entered values and the live ones.
            string line = ForceStatement.Build(_problem.Formula, values, numberStyle);

            // _statementCache is never cleared, so an identical line is skipped even after a
            // problem switch or a reset.
            if (string.Equals(line, _statementCache, StringComparison.Ordinal)) return;

            _statementCache = line;
            // The cache holds the unprocessed line; only the processed text is sent to the label.
            PhysicsSim.Perf.SimUi.SetTextThrottled(formulaText,
                MultiLangText.Process(line), false);
        }

        private void RenderSolutionText()
        {
            LatexSolution latex = ForceSolutionLatex.Build(_solution);

            SetText(valueText, latex.Values);
            SetText(solutionText, latex.Solution);

            if (resultText == null) return;

            // The magnitude is shown, trimmed to at most two decimals: a force of -12.5 displays
            // as F = 12.5 N.
            string force = Mathf.Abs(_solution.Force)
                .ToString("0.##", CultureInfo.InvariantCulture);
            PhysicsSim.Perf.SimUi.SetText(resultText, "F = " + force + " N");
        }

        private static void SetText(TEXDraw label, string value)
        {
            PhysicsSim.Perf.SimUi.SetTex(label, value, false);
        }
    }
}
