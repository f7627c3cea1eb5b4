/*
 * Drives an interactive friction screen in which sliders and input fields for mass, applied force,
 * friction coefficient and acceleration feed a FrictionCore model. Each edit or preset choice runs
 * RefreshUI, which pushes the model's values back into the controls, texts, force arrows, box
 * scale and velocity graph. Awake wires the controls, then Start and OnEnable load the first
 * preset. Play starts a timed run in which Update advances simT up to simDuration and drives the
 * graph marker, readouts, grid scroll and friction audio from the model's v(t), s(t) and a(t). The
 * shared suppress flag stops value changes made by code from being fed back into the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PhysicsSim;
using PhysicsSim.Perf;
using Script.Audio;          // ★ Sfx.* call-er jonno
using TexDrawLib;
using Utilities.UI;
using Utilities.TextRenderSystem;

namespace FrictionLab
{
    public class FrictionLab : MonoBehaviour
    {
        // ── Presets UI ──────────────────────────────────────────────────────
        [Header("Preset UI")]
        public TMP_Dropdown presetDropdown;

        // ── Editable rows ───────────────────────────────────────────────────
        [Serializable]
        public class Row
        {
            /// <summary>
            /// The same key selects the slider range in ConfigRange, the getter in ValueOf, the
            /// decimal count in DecOf and the quantity written through core.SetQty.
            /// </summary>
            public string           id;     // m | F | u | a
            public GameObject       root;
            public Slider           slider;
            public TMP_InputField   input;
        }
        /// <summary>
        /// Awake puts these four into rows in this order, and an unassigned one stays null and is
        /// skipped by WireRow and RefreshUI.
        /// </summary>
        public Row rowM, rowF, rowU, rowA;

        private FrictionCore core;
        private List<Row>    rows;

        // ── Live readouts ────────────────────────────────────────────────────
        [Header("Readouts")]
        public TMP_Text readT, readV, readS, readA, readF, readFr, readN, readW;

        // ── Formula + answer text ────────────────────────────────────────────
        public TEXDraw formulaText;
        public TMP_Text answerText;
        public TMP_Text problemText;

        // ── Buttons ──────────────────────────────────────────────────────────
        [Header("Play controls")] public Button playButton;
        public Button resetButton;

        // ── Simulation/graph ────────────────────────────────────────────────
        public float simDuration = 5f;
        /// <summary>
        /// True only while a run plays, and cleared by RefreshUI, by ResetSim and by Update once
        /// simT reaches simDuration.
        /// </summary>
        private bool  running;
        /// <summary>
        /// Held true while RefreshUI writes into sliders, inputs and the dropdown, so their
        /// listeners return early instead of writing the same values back into core and calling
        /// RefreshUI again.
        /// </summary>
        private bool  suppress;
        /// <summary>
        /// Elapsed run time in seconds, clamped to simDuration by Update and reset to zero by
        /// RefreshUI, by ResetSim and by a Play after a finished run.
        /// </summary>
        private float simT;
        [Header("Graph board")] public GraphRenderer graph;
        [Header("Result Popup")] public ResultPopup resultPopup;
        private bool _finished; // MotionLab-er FinishObj-r motoi akbar
        [SerializeField] private TMP_Text finalText;
        // ── v30 Car-Collision pattern: grid scroll + panel hoya box ─────────
        public Renderer gridRenderer;          // tar grid-er sharedMaterial juktay
        public string gridOffsetProperty = "_GridOffset";
        public GridAxis scrollAxis;
        /// <summary>
        /// Converts displacement into grid offset units, so 2.5 m with a scale of 0.5 and inverted
        /// scrolling shifts the offset by -1.25.
        /// </summary>
        public float unitsPerMeter = 1f;       // 1 m = eto world unit
        public bool  invertScroll  = true;

        [Header("Box + Arrows")]
        public Transform box;
        public Arrow appliedArrow, frictionArrow, normalArrow, weightArrow;

        // ── Graph timeline model ─────────────────────
        private readonly KinematicsModel _gmodel = new KinematicsModel();

        private void Awake()
        {
            core = new FrictionCore();
            rows = new List<Row> { rowM, rowF, rowU, rowA };
            // Preset dropdown options + change wiring
            if (presetDropdown != null)
            {
                presetDropdown.ClearOptions();

                List<string> names = core.presets
                    .Select(p => MultiLangText.Process(p.name))  // keys get translated here
                    .ToList();

                presetDropdown.AddOptions(names);
                // The dropdown index goes straight to core.LoadPreset, so the option order must
                // match the order of core.presets.
                presetDropdown.onValueChanged.AddListener(i =>
                {
                    if (suppress) return;
                    core.LoadPreset(i);
                    RefreshUI();
                });
            }


            // Row wiring - slider=(slide), input=(type) dui obostha honer sathe live
            // data link hoy, kintu suppress flag o interactable flag check korte hoy.
            foreach (var r in rows)
                WireRow(r);

            if (playButton != null) playButton.onClick.AddListener(Play);
            if (resetButton != null) resetButton.onClick.AddListener(ResetSim);

            // RefreshUI scales the box from the cached base scale, so these caches must be filled
            // before the first refresh in Start.
            CacheGrid();   // v30-pattern: grid scroll material cache
            CacheBox();    // v30-pattern: box-er base transform
        }

        void OnEnable()
        {
            // Returns early while core has not been created.
            if (core == null) return;
            running = false; simT = 0f;
            core.LoadPreset(0);
            RefreshUI();
        }

        void Start()
        {
            core.LoadPreset(0);
            RefreshUI();
        }

        // ── v30 Car-Collision pattern helpers ───────────────────────────────
        private Material _gridMat;
        private int      _offsetId = -1;
        private Vector4  _offsetBase;          // grid material-er initial _GridOffset
        private bool     _gridReady;
        private Vector3  _boxBaseScale;        // box-er base scale
        private Vector3  _boxBasePos;
        public float     boxScalePerCbrtKg;    // mass → box scale (cube root)

        /// <summary>
        /// Puts the material's original offset back so the scroll does not remain on it, but only
        /// when CacheGrid found the property.
        /// </summary>
        void OnDestroy() { if (_gridReady) _gridMat.SetVector(_offsetId, _offsetBase); }
        void CacheGrid()
        {
            if (gridRenderer == null) return;
            // In play mode renderer.material gives this renderer its own material instance, so
            // scrolling does not change the shared asset.
            _gridMat = Application.isPlaying ? gridRenderer.material : gridRenderer.sharedMaterial;
            _offsetId = Shader.PropertyToID(gridOffsetProperty);
            // When the shader lacks the property, _gridReady stays false, so PushGrid does nothing
            // and GridShift returns 0.
            if (!_gridMat.HasProperty(_offsetId)) return;
            _offsetBase = _gridMat.GetVector(_offsetId);
            _gridReady = true;
        }
        // ★ smooth per-frame plank scroll — v30 GridAxis{X,Z} + invertScroll padhti
        private void PushGrid(float meters)
        {
            if (!_gridReady) return;
            // The offset is computed from the cached base each time rather than added up, so for a
            // base y of 0.2, 3 m, a scale of 1 and inverted scrolling, y becomes -2.8.
            float amt = (invertScroll ? -meters : meters) * unitsPerMeter;
            Vector4 v = _offsetBase;
            // Any axis other than WorldX scrolls the y component.
            if (scrollAxis == GridAxis.WorldX) v.x = _offsetBase.x + amt;
            else                          v.y = _offsetBase.y + amt;
            _gridMat.SetVector(_offsetId, v);
        }
        /// <summary>
        /// Gives the current offset on the scroll axis, base included, or 0 when the grid is not
        /// set up.
        /// </summary>
        private float GridShift => _gridReady
            ? (scrollAxis == GridAxis.WorldX ? _gridMat.GetVector(_offsetId).x
                                        : _gridMat.GetVector(_offsetId).y) : 0f;
        void CacheBox()
        { if (box == null) return; _boxBaseScale = box.localScale; _boxBasePos = box.localPosition; }

        void WireRow(Row r)
        {
            if (r == null) return;
            ConfigRange(r);
            if (r.slider != null)
                r.slider.onValueChanged.AddListener(v =>
                {
                    if (suppress || !r.slider.interactable) return;   // ★ Wiring Legend: read-only guard
                    core.SetQty(r.id, v);
                    RefreshUI();
                });
            if (r.input != null)
            {
                // Limits typed characters to decimal-number input.
                r.input.contentType = TMP_InputField.ContentType.DecimalNumber;
                r.input.onValueChanged.AddListener(txt =>
                {
                    if (suppress || !r.input.interactable) return;    // ★ Wiring Legend: read-only guard
                    // Text that does not parse, such as an empty field or a lone minus sign typed
                    // midway, is ignored and leaves the model unchanged.
                    if (!float.TryParse(txt, out float val)) return;
                    core.SetQty(r.id, val);  // ★ r.id → core.SetQty
                    RefreshUI();
                });
            }
        }
        /// <summary>
        /// Sets the slider limits to 1–200 for mass, 0–2000 for force, 0–0.99 for the coefficient
        /// and 0–20 for acceleration, and an unknown id keeps the slider's own range.
        /// </summary>
        static void ConfigRange(Row r)
        {
            if (r.slider == null) return;
            switch (r.id)
            {
                case "m": r.slider.minValue = 1;    r.slider.maxValue = 200;  break;
                case "F": r.slider.minValue = 0;    r.slider.maxValue = 2000; break;
                case "u": r.slider.minValue = 0;    r.slider.maxValue = 0.99f; break;
                case "a": r.slider.minValue = 0;    r.slider.maxValue = 20;   break;
            }
        }

        float ValueOf(string id) => id switch
        {
            "m" => core.MassOut,
            "F" => core.ForceOut,
            "u" => core.MuOut,
            "a" => core.AccelOut,
            _   => 0f
        };
        /// <summary>
        /// The coefficient and acceleration show two decimals, while mass and force show none.
        /// </summary>
        static int DecOf(string id) => id switch { "u" or "a" => 2, _ => 0 };

        void RefreshUI()
        {
            suppress = true;
            foreach (var r in rows)
            {
                if (r == null) continue;
                // Rows that the model marks inactive are hidden and their values are not written.
                bool on = core.IsActive(r.id);
                if (r.root != null && r.root.activeSelf != on) r.root.SetActive(on);
                if (on)
                {
                    float v = ValueOf(r.id);
                    if (r.slider != null) { r.slider.interactable = true; r.slider.value = v; }
                    // A focused field is not overwritten, so the number being typed is not
                    // replaced partway through.
                    if (r.input != null && !r.input.isFocused)
                    { r.input.interactable = true; SimUi.SetInput(r.input, FrictionCore.Fmt(v, DecOf(r.id))); }
                }
            }

            string p = MultiLangText.Process(core.AnswerText());
            if (problemText) SimUi.SetTextThrottled(problemText,
                MultiLangText.Process(core.ProblemText()), false);
            if (formulaText) SimUi.SetTex(formulaText, core.FormulaText(), false);
            if (answerText) SimUi.SetTextThrottled(answerText, " " + p, false);
            if (finalText) SimUi.SetText(finalText, p);
            // ★ dropdown sync with current preset
            if (presetDropdown && presetDropdown.value != core.cur) presetDropdown.value = core.cur;

            // force arrows
            appliedArrow?.Apply(core.ForceOut);
            frictionArrow?.Apply(core.FrictionOut);
            normalArrow ?.Apply(core.Normal);
            weightArrow ?.Apply(core.Normal);

            // The box scale follows the cube root of mass with a floor of half the base scale, so
            // with a factor of 0.25, 64 kg gives 4 × 0.25 = 1 and 1 kg gives max(0.5, 0.25) = 0.5.
            // A mass below 0.1 is treated as 0.1, and a factor near zero turns scaling off.
            if (box != null && boxScalePerCbrtKg > 0.0001f)
                box.localScale = _boxBaseScale * Mathf.Max(0.5f, Mathf.Pow(Mathf.Max(core.MassOut, 0.1f), 1f/3f) * boxScalePerCbrtKg);

            BuildGraph();
            suppress = false;
            // Each refresh stops playback and returns time, grid and readouts to t = 0, so a run
            // never continues with changed parameters.
            running = false; simT = 0f;
            PushGrid(0f);
            UpdateLive(0f);
            if (resultPopup) resultPopup.HideInstant();   // ★ preset/param change = Fresh state
        }

        void BuildGraph()
        {
            if (graph == null) return;
            _gmodel.Reset();
            // The duration has a floor of 0.01 s, and ve is the core's velocity at the end of the
            // run, which is passed to the graph model with the time span.
            float dur = Mathf.Max(simDuration, 0.01f);
            float ve  = core.VAt(dur);

            var okA = _gmodel.Compute(Segment.OA, 0f, dur, ve);
            // A failed computation or an empty timeline clears the graph instead of leaving an
            // earlier curve on it.
            if (okA.Ok)
            {
                var nat = _gmodel.BuildTimeline(Segment.OA);
                if (nat.Count > 0) graph.SetSegments(nat, false);
                else               graph.Clear();
            }
            else graph.Clear();
            graph.HideMarker();
        }

        void Update()
        {
            if (!running) return;
            bool finishedNow = false;
            simT += Time.deltaTime;
            // The last frame clamps simT to simDuration so the readouts show the exact end state,
            // and finishedNow is true on that frame only when _finished is unset.
            if (simT >= simDuration) { simT = simDuration; running = false; finishedNow = !_finished; }

            // ★ graph marker = analytic v(t)
            if (graph) graph.SetMarker(simT, core.VAt(simT));
            UpdateLive(simT);

            // ★ Friction slide audio: speed-er sathe pitch + volume
            float vNow = Mathf.Abs(core.VAt(simT));
            // On the finishing frame running is already false, so the loop is not refreshed, and
            // it plays only above 0.05 m/s while the core reports motion.
            if (running && core.IsMoving && vNow > 0.05f)
            {
                // At 5 m/s the pitch is 0.8 + 0.5 × 0.5 = 1.05 and the volume is Lerp(0.4, 1,
                // 0.833) = 0.9, the volume stays at 1 from 6 m/s and the pitch stays at 1.3 from
                // 10 m/s.
                float pitch  = 0.8f + Mathf.Clamp01(vNow / 10f) * 0.5f;   // 0.8 → 1.3
                float volume = Mathf.Lerp(0.4f, 1.0f, Mathf.Clamp01(vNow / 6f));
                Sfx.Loop(SoundType.Friction, pitch, volume);
            }

            // motion sesh - finish sound + result popup
            if (finishedNow) Sfx.Play(SoundType.Complete, 1f);
            if (finishedNow && resultPopup) resultPopup.Show();
        }

        // ★ v30 Car-Collision pattern: readouts + plank + box update.
        void UpdateLive(float tau)
        {
            // Every value comes from the core's closed-form functions of tau, so any tau,
            // including 0 on reset, gives a consistent state without stepping.
            float v = core.VAt(tau), s = core.SAt(tau), a = core.AAt(tau);
            if (readT)  SimUi.SetText(readT,  "t = " + FrictionCore.FmtFix(tau, 1, 3) + " s");
            if (readV)  SimUi.SetText(readV,  "v = " + FrictionCore.FmtFix(v, 1, 3) + " ms<sup>-1</sup>");
            if (readS)  SimUi.SetText(readS,  "x = " + FrictionCore.FmtFix(s, 1, 3) + " m");
            if (readA)  SimUi.SetText(readA,  "a = " + FrictionCore.FmtFix(a, 2, 3) + " ms<sup>-2</sup>");
            if (readF)  SimUi.SetText(readF,  "F = " + FrictionCore.FmtFix(core.ForceOut, 0, 3) + " N");
            if (readFr) SimUi.SetText(readFr, "f = " + FrictionCore.FmtFix(core.FrictionOut, 0, 3) + " N");
            if (readN)  SimUi.SetText(readN,  "R = " + FrictionCore.FmtFix(core.Normal, 0, 3) + " N");
            // ★ W = mg readout from core.m
            float wgt = core.m * FrictionCore.G;  // weight = mass × g
            if (readW)  SimUi.SetText(readW,  "W = mg = " + wgt + " N");

            // plank scroll follows displacement
            PushGrid(s);
            // ★ slight jitter while the box is not moving
            if (box) box.localPosition = core.IsMoving ? _boxBasePos : _boxBasePos + new Vector3(Mathf.Sin(Time.time * 40f) * 0.01f, 0f, 0f);
        }

        void Play()
        {
            // A Play after a finished run rewinds to zero, otherwise the run carries on from the
            // current simT.
            if (simT >= simDuration) { simT = 0f; PushGrid(0f); }
            running = true;
            if (graph) graph.SetMarker(simT, core.VAt(simT));
            if (resultPopup) resultPopup.HideInstant();   // ★ Replay shorr sathe popup hide
        }

        /// <summary>
        /// Unlike RefreshUI, this leaves the graph curve and controls as they are and only rewinds
        /// time, grid, readouts, marker and popup.
        /// </summary>
        void ResetSim()
        {
            running = false; simT = 0f;
            if (graph) graph.HideMarker();
            PushGrid(0f);
            UpdateLive(0f);
            if (resultPopup) resultPopup.HideInstant();
        }

        /// <summary>
        /// Scales a force arrow's shaft along one axis in proportion to a force in newtons.
        /// </summary>
        [Serializable]
        public class Arrow
        {
            public Transform shaft;
            public Axis      axis;

            public float unitsPerNewton = 0.004f;
            public float minLen = 0.3f, maxLen = 3f;
            public string format = " ";
            /// <summary>
            /// The shaft scale is captured on the first Apply, and later calls replace only the
            /// chosen axis component of this base.
            /// </summary>
            Vector3 _base;
            bool _cached;

            public void Apply(float newtons)
            {
                if (shaft == null) return;
                if (!_cached) { _base = shaft.localScale; _cached = true; }
                // The length is |newtons| × unitsPerNewton clamped to [minLen, maxLen], and with
                // the defaults 500 N gives 2, 20 N gives 0.08 raised to 0.3, and 1000 N gives 4
                // capped at 3, with the sign ignored.
                float len = Mathf.Clamp(Mathf.Abs(newtons) * unitsPerNewton, minLen, maxLen);
                var s = _base;
                // Z is used for any value other than X or Y.
                switch (axis) { case Axis.X: s.x = len; break; case Axis.Y: s.y = len; break; default: s.z = len; break; }
                shaft.localScale = s;
            }
            public enum Axis { X, Y, Z }
        }
    }
}
