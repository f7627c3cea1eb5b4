/*
 * Drives a momentum lab: a MomentumCore holds the numbers, and this behaviour binds a preset
 * dropdown, two solve-mode buttons and rows of slider-plus-input controls to it. Every user edit
 * goes through core.SetQty or core.LoadPreset and then RefreshUI, which is the only place that
 * writes model values back into the controls, rebuilds the graph and rewinds the run to t = 0.
 * While running is set, Update advances simT and UpdateLive turns that time into readouts, the
 * car's position on the track and wheel spin. Start must finish before OnEnable does anything,
 * which _initialized enforces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _SSC.Script.Physic.Chapter2Motion;
using Script.Audio;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using Utilities.UI;

namespace MomentumLab
{
    public class MomentumLab : MonoBehaviour
    {
        /// <summary>
        /// Fetched in Start and always called with ?. so the lab still works without a camera
        /// component; SetupCamera(1) is used on restore and SetupCamera(0) on Play.
        /// </summary>
        private ISetableCinemachineCamera _cam;
        // 0=whole 1=upClose 2=hero1 3=hero2
        int camMode = -1;

        [Header("Preset UI")]
        public TMP_Dropdown presetDropdown;

        [Header("Mode buttons")]
        public Button modeButtonP;
        public Button modeButtonM;
        public Color modeActive = new Color(0.18f, 0.30f, 0.52f);
        public Color modeInactive = new Color(0.10f, 0.14f, 0.22f);
        public Color modeTextActive = new Color(0.18f, 0.30f, 0.52f);
        public Color modeTextInactive = new Color(255,255,255);

        [System.Serializable]
        public class Row
        {
            public string id;
            public GameObject root;
            public Slider slider;
            public TMP_InputField input;
        }

        public Row rowM, rowP, rowU, rowA, rowS, rowDur;

        [Header("Readouts")]
        public TMP_Text readT, readV, readS, readP;

        public TMP_Text resultV;
        public TMP_Text resultP;
        public TMP_Text resultM;
        public Image gaugeFill;
        public TEXDraw formulaText;
        public TEXDraw formulaPText;
        public TMP_Text answerText;
        public TMP_Text problemText;

        [SerializeField] TMP_Text carVelocityText;

        [Header("Play controls")]
        public Button playButton;
        public TMP_Text playLabel;
        public Button resetButton;

        [Header("Result Popup")]
        public ResultPopup resultPopup;
        /// <summary>
        /// Lets the end-of-run sound and popup fire once per run; cleared on Play, restore and
        /// every RefreshUI.
        /// </summary>
        private bool _finished;

        /// <summary>
        /// Reused for every graph build; BuildGraph calls Reset before each Compute.
        /// </summary>
        private readonly PhysicsSim.KinematicsModel _gmodel = new PhysicsSim.KinematicsModel();

        MomentumCore core;
        List<Row> rows;
        bool running;
        /// <summary>
        /// True only while RefreshUI is writing controls, so the slider, input and dropdown
        /// listeners ignore the value changes it causes.
        /// </summary>
        bool suppress;


        [Header("3D Track")] public Transform car;
        public Transform startPoint;
        public Transform endPoint;
        public Transform[] carWheels;
        public float wheelRadius = 0.4f;
        public Vector3 wheelSpinAxis = Vector3.right;
        private Quaternion[] _wheelBaseRot;

        [Header("graph board")]
        public PhysicsSim.GraphRenderer graph;

        private float simT;
        /// <summary>
        /// Model distance that maps onto the whole start-to-end span; RefreshUI floors it at 0.0001
        /// so MapToWorld and SpinWheels never divide by zero.
        /// </summary>
        private float totalS = 1f;
        /// <summary>
        /// Kept at 20 unless both startPoint and endPoint are assigned when RefreshUI runs.
        /// </summary>
        float worldLen = 20f;
        private Vector3 dir = Vector3.right;

        // Board/preset reloads are owned by the bootstrap and must happen before
        // OnEnable. Toggling this component later must not replace the live board.
        [SerializeField] private bool reloadPresetOnEnable;
        private bool _initialized;

        /// <summary>
        /// On first activation Unity calls OnEnable before Start, so core and rows do not exist
        /// yet; the flag skips that call.
        /// </summary>
        private void OnEnable()
        {
            if (!_initialized) return; // Start has not run yet; avoid dereferencing a null core.
            RestoreInitialState();
        }

        /// <summary>
        /// Only stops the clock; simT and the readouts stay as they were until the next enable
        /// restores them.
        /// </summary>
        private void OnDisable()
        {
            running = false;
        }

        /// <summary>
        /// With reloadPresetOnEnable, preset 0 is reloaded and RefreshUI also resets the run;
        /// otherwise the current values are kept and only the readouts, car and wheels are redrawn
        /// at t = 0.
        /// </summary>
        private void RestoreInitialState()
        {
            running = false;
            simT = 0f;
            _finished = false;
            if (playLabel) playLabel.text = "play";
            _cam?.SetupCamera(1);
            if (graph) graph.HideMarker();
            if (resultPopup) resultPopup.HideInstant();
            if (reloadPresetOnEnable)
            {
                core.LoadPreset(0);
                RefreshUI();
            }
            else
            {
                UpdateLive(0f);
            }
        }

        void Start()
        {
            _cam = GetComponent<ISetableCinemachineCamera>();
            core = new MomentumCore();
            // Built before WireRow and RefreshUI, which both walk this list; unassigned rows stay
            // in it as null and are skipped there.
            rows = new List<Row> { rowM, rowP, rowU, rowA, rowS, rowDur };

            if (presetDropdown != null)
            {
                // Options are added in core.presets order, so a dropdown index is a preset index,
                // which both the listener and the sync in RefreshUI rely on.
                presetDropdown.ClearOptions();
                var names = core.presets
                    .Select(p => p.name)
                    .ToList();
                presetDropdown.AddOptions(names);
                presetDropdown.onValueChanged.AddListener(i =>
                {
                    if (suppress) return; // guard against the LoadPreset ↔ value-changed loop
                    core.LoadPreset(i);
                    RefreshUI();
                });
            }

            foreach (var r in rows) WireRow(r);
            if (modeButtonP != null)
                modeButtonP.onClick.AddListener(() =>
                {
                    // Changing the mode changes which rows core.IsActive accepts, so RefreshUI
                    // must run to show and hide rows.
                    core.SetMode(SolveMode.P);
                    RefreshUI();
                });
            if (modeButtonM != null)
                modeButtonM.onClick.AddListener(() =>
                {
                    core.SetMode(SolveMode.M);
                    RefreshUI();
                });

            if (playButton != null) playButton.onClick.AddListener(Play);
            if (resetButton != null) resetButton.onClick.AddListener(ResetSim);
            CacheWheels();
            if (resultPopup != null) resultPopup.HideInstant(); // start hidden
            core.LoadPreset(0); // board + marker start together (v = 0)
            RefreshUI();
            _initialized = true;
        }

        /// <summary>
        /// Slider and input both write to the model through SetQty, and each change triggers a full
        /// RefreshUI, which then rewrites the other control of the pair.
        /// </summary>
        void WireRow(Row r)
        {
            if (r == null) return;
            ConfigRange(r);

            if (r.slider != null) r.slider.onValueChanged.AddListener(v =>
            {
                if (suppress || !r.slider.interactable) return;
                core.SetQty(r.id, v);
                RefreshUI();
            });

            if (r.input != null)
            {
                // Restricts typing to a decimal number; float.TryParse below uses the current
                // culture.
                r.input.contentType = TMP_InputField.ContentType.DecimalNumber;
                r.input.onValueChanged.AddListener(txt =>
                {
                    if (suppress || !r.input.interactable) return;
                    // Text that does not parse, such as an empty field while the user retypes,
                    // leaves the model unchanged.
                    if (!float.TryParse(txt, out float v)) return;
                    core.SetQty(r.id, v);
                    RefreshUI();
                });
            }
        }

        /// <summary>
        /// Sets slider bounds only; typed values go straight to SetQty. Because RefreshUI writes
        /// slider values with suppress set, a model value outside these bounds shows the slider
        /// pinned at an end without changing the model.
        /// </summary>
        void ConfigRange(Row r)
        {
            if (r.slider == null) return;

            // Allowed ranges per Read_Me, not per preset.
            switch (r.id)
            {
                case "m":
                    r.slider.minValue = 0.5f;
                    r.slider.maxValue = 200.0f;
                    break;
                case "P":
                    r.slider.minValue = 0f;
                    r.slider.maxValue = 5000f;
                    break;
                case "u":
                    r.slider.minValue = 0f;
                    r.slider.maxValue = 30f;
                    break;
                case "a":
                    r.slider.minValue = 0f;
                    r.slider.maxValue = 10f;
                    break;
                case "s":
                    r.slider.minValue = 0f;
                    r.slider.maxValue = 3000f;
                    break;
                case "dur":
                    r.slider.minValue = 1f;
                    r.slider.maxValue = 20.0f;
                    break;
            }
        }

        /// <summary>
        /// Unknown ids read as 0.
        /// </summary>
        float ValueOf(string id)
        {
            switch (id)
            {
                case "m": return core.m;
                case "P": return core.Pgiven;
                case "u": return core.u;
                case "a": return core.a;
                case "s": return core.s;
                case "dur": return core.dur;
                default: return 0f;
            }
        }

        static int DecOf(string id)
        {
            switch (id)
            {
                case "s":
                case "P":
                    return 0; // meters/momentum = whole numbers
                default:
                    return 1;
            }
        }

        // Single writer of every displayed slider AND every displayed input field.
        // 'suppress' guards the listeners against this loop, and the focused-input guard
        // stops RefreshUI from replacing the text under the cursor (and losing the caret).
        void RefreshUI()
        {
            suppress = true;

            foreach (var r in rows)
            {
                if (r == null) continue;

                bool active = core.IsActive(r.id);

                // SetActive is called only when the state differs.
                if (r.root != null && r.root.activeSelf != active) r.root.SetActive(active);
                // Hidden rows keep their last written values.
                if (!active) continue;

                float v = ValueOf(r.id);

                if (r.slider != null)
                {
                    r.slider.interactable = true; // all mode inputs are user inputs now
                    r.slider.value = v;
                }

                if (r.input != null && !r.input.isFocused)
                {
                    r.input.interactable = true;
                    PhysicsSim.Perf.SimUi.SetInput(r.input, MomentumCore.Fmt(v, DecOf(r.id)));
                }
            }

            Tint(modeButtonP, core.mode == SolveMode.P);
            Tint(modeButtonM, core.mode == SolveMode.M);

            if (problemText != null)
                PhysicsSim.Perf.SimUi.SetTextThrottled(problemText, MultiLangText.Process(core.ProblemText()));
            if (formulaText != null)
                PhysicsSim.Perf.SimUi.SetTex(formulaText, core.FormulaText());
            if (formulaPText != null)
                PhysicsSim.Perf.SimUi.SetTex(formulaPText, core.FormulaPText());
            if (answerText != null)
                PhysicsSim.Perf.SimUi.SetTextThrottled(answerText, MultiLangText.Process(core.AnswerText()));

            // Setting value raises onValueChanged, but suppress is still true here, so the
            // listener does not reload the preset.
            if (presetDropdown != null && presetDropdown.value != core.cur) presetDropdown.value = core.cur;

            totalS = Mathf.Max(core.s, 0.0001f);

            if (startPoint != null && endPoint != null)
            {
                Vector3 d = endPoint.position - startPoint.position;
                worldLen = d.magnitude;
                // A zero-length track falls back to +X so dir is never a NaN vector.
                dir = d.sqrMagnitude > 1e-6f ? d.normalized : Vector3.right;
            }

            BuildGraph();

            // Any edit therefore stops a run in progress and rewinds it to t = 0 with the popup
            // hidden.
            suppress = false;
            running = false;
            simT = 0;
            _finished = false;
            if (resultPopup != null) resultPopup.HideInstant();
            UpdateLive(0);
        }

        /// <summary>
        /// Builds the graph from core.u, core.dur and core.Vfin(); a failed Compute or an empty
        /// timeline leaves the graph cleared instead of showing stale segments.
        /// </summary>
        void BuildGraph()
        {
            if (graph == null) return;

            _gmodel.Reset();
            if (!_gmodel.Compute(PhysicsSim.Segment.OA, core.u, core.dur, core.Vfin()).Ok)
            {
                graph.Clear();
                return;
            }

            var timeline = _gmodel.BuildTimeline(PhysicsSim.Segment.OA);
            if (timeline.Count == 0) graph.Clear();
            else graph.SetSegments(timeline);

            graph.HideMarker();
        }

        // ---------- shared ----------
        void Tint(Button b, bool active)
        {
            if (b == null) return;
            var img = b.GetComponent<Image>();
            var tex = b.GetComponentInChildren<TextMeshProUGUI>();
            if (img) img.color = active ? modeActive : modeInactive;
            if (tex) tex.color = active ? modeTextActive : modeTextInactive;
        }

        // ---------- sim ----------
        void Update()
        {
            // Example: dur = 5, simT = 4.98 and a 0.05 s frame give 5.03, so simT is clamped to 5,
            // running ends and justFinished is set; later frames return at this guard.
            if (!running) return;
            simT += Time.deltaTime;

            // Only the tick that crosses the end may complete the lab.
            bool justFinished = false;
            if (simT >= core.dur)
            {
                simT = core.dur;
                running = false;
                justFinished = !_finished;
                _finished = true;
            }

            _cam?.CameraRotateController(core.VAt(simT));
            if (graph) graph.SetMarker(simT, core.VAt(simT));
            UpdateLive(simT);

            // Engine loop only while the experiment is actually running.
            if (running) CarSound.Engine(core.VAt(simT));
            if (justFinished) Sfx.Play(SoundType.Complete);

            if (justFinished && resultPopup != null)
                resultPopup.Show();
        }

        // The readouts (the car speed is the same v, repeated next to the car)
        // are built from one v/p/s at time t.
        void UpdateLive(float t)
        {
            float v = core.VAt(t);
            float s = core.SAt(t);
            float p = core.m * v;

            // The velocity string is built once and reused by readV, carVelocityText and resultV.
            var tFix = MomentumCore.FmtFix(v, 1, 2);
            var pFix = MomentumCore.FmtFix(p, 1, 4);

            if (readT) PhysicsSim.Perf.SimUi.SetText(readT, "t = " + MomentumCore.FmtFix(t, 1, 2) + " s");
            if (readV)
                PhysicsSim.Perf.SimUi.SetText(readV, "v = " + tFix + " ms<sup>-1</sup>");
            if (readS) PhysicsSim.Perf.SimUi.SetText(readS, "s = " + MomentumCore.FmtFix(s, 0, 4) + " m");
            if (readP) PhysicsSim.Perf.SimUi.SetText(readP, pFix);

            if (carVelocityText)
                PhysicsSim.Perf.SimUi.SetText(carVelocityText, "v = " + tFix + " ms<sup>-1</sup>");

            // ResultScreen: the same numbers a scorer would read off the board.
            // They come from the same formatter, so result screen, readout and
            // live panel can never disagree.
            if (resultV) PhysicsSim.Perf.SimUi.SetText(resultV, MultiLangText.Process("শেষবেগ = " + tFix + " ms<sup>-1</sup>"));
            if (resultP) PhysicsSim.Perf.SimUi.SetText(resultP, MultiLangText.Process("ভরবেগ = " + pFix + " kgms<sup>-1</sup>"));
            if (resultM) PhysicsSim.Perf.SimUi.SetText(resultM, MultiLangText.Process("ভর = " + core.m + " kg"));

            float pFinal = core.FinalP();
            if (gaugeFill) gaugeFill.fillAmount = pFinal > 0 ? Mathf.Clamp01(p / pFinal) : 0f;

            // The car moves only when startPoint is set, but the wheels spin from s either way.
            if (car != null && startPoint != null)
                car.position = MapToWorld(s);
            SpinWheels(s);
        }

        /// <summary>
        /// Example: totalS = 100, meters = 25, worldLen = 20 places the car 5 units along dir. The
        /// fraction is not clamped, so s beyond totalS runs past endPoint.
        /// </summary>
        Vector3 MapToWorld(float meters)
        {
            float frac = meters / totalS; // 0..1 along the axis
            return startPoint.position + dir * (frac * worldLen);
        }

        /// <summary>
        /// Base rotations are stored once so SpinWheels can set an absolute rotation each frame
        /// instead of adding spin on top of the last frame.
        /// </summary>
        void CacheWheels()
        {
            if (carWheels == null) return;
            _wheelBaseRot = new Quaternion[carWheels.Length];
            for (int i = 0; i < carWheels.Length; i++)
                if (carWheels[i] != null)
                    _wheelBaseRot[i] = carWheels[i].localRotation;
        }

        void SpinWheels(float meters) 
        {
            if (carWheels == null || _wheelBaseRot == null) return;
            if (wheelRadius < 1e-4f) return;
            // Rolling angle is the world distance divided by the radius: meters/totalS = 0.5 with
            // worldLen = 20 gives 10 units, and with radius 0.4 that is 25 rad, about 1432
            // degrees.
            float angleDeg = (meters / totalS * worldLen / wheelRadius) * Mathf.Rad2Deg;
            Quaternion spin = Quaternion.AngleAxis(angleDeg, wheelSpinAxis);

            for (int i = 0; i < carWheels.Length; i++)
            {
                var w = carWheels[i];
                if (w == null) continue;
                w.localRotation = _wheelBaseRot[i] * spin;
            }
         }

        void Play()
        {
            // A run not yet finished continues from the current simT.
            if (simT >= core.dur) simT = 0f; // after finishing, play starts over
            running = true;
            _finished = false;
            if (resultPopup) resultPopup.HideInstant();
            if (playLabel) playLabel.text = "play";
            _cam?.SetupCamera(0);
            if (graph) graph.SetMarker(simT, core.VAt(simT));
        }

        /// <summary>
        /// Rewinds the same way as re-enabling the component.
        /// </summary>
        void ResetSim()
        {
            RestoreInitialState();
            if (resultPopup) resultPopup.Hide();
        }
    }
}
