/*
 * Drives a car along a 3D track from a ForceCore model and keeps the lab's UI in step with that
 * model. Each Row binds a slider and an input field to one core quantity by its id. Edits go
 * through core.SetQty or core.LoadPreset, and then RefreshUI rewrites every control, formula and
 * readout, rebuilds the v-t graph and rewinds playback to zero. While running, Update advances
 * simT, samples the core's velocity, distance, force and acceleration, and maps the distance onto
 * the segment from startPoint to endPoint.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ForceLab;
using PhysicsSim;
using PhysicsSim.Perf;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utilities.UI;
using _SSC.Script.Physic.Chapter2Motion;

namespace ForceLab
{
    // Force lab: a car on a 3D track driven by ForceCore, with live readouts, formula steps and a v-t graph board.
    public class ForceLab : MonoBehaviour
    {
        /// <summary>
        /// One editable quantity; id selects the core value that SetQty, ValueOf, ConfigRange,
        /// DecOf and IsActive work with, and root is shown or hidden according to core.IsActive.
        /// </summary>
        [System.Serializable] public class Row { public string id; public GameObject root; public Slider slider; public TMP_InputField input; }

        [Header("Preset UI")] public TMP_Dropdown presetDropdown;
        public Row rowM, rowU, rowV, rowT, rowT2, rowS, rowF;
        [Header("Readouts")] public TMP_Text readT, readV, readS, readF, readA;
        [SerializeField] private TMP_Text carVelocity;
        public Image gaugeFill;
        public TEXDraw formulaText, formulaSecondText, formulaThirdText;
        public TMP_Text answerText, problemText;

        [Header("Play controls")] public Button playButton; public TMP_Text playLabel; public Button resetButton;

        [Header("3D Track")] public Transform car, startPoint, endPoint;
        public float wheelRadius = 0.4f; public Vector3 wheelSpinAxis = Vector3.right; public Transform[] carWheels;

        [Header("Optional graph board")] public GraphRenderer graph;

        [Header("Result Popup")] public ResultPopup resultPopup;
        // Optional camera controller on the same object.
        private ISetableCinemachineCamera _cam;
        bool _finished;
        [SerializeField] private TMP_Text finalText;

        ForceCore core;
        List<Row> rows;
        readonly KinematicsModel _gmodel = new KinematicsModel();  // kinematic model behind the graph board
        /// <summary>
        /// suppress is true while RefreshUI writes values, so the slider, input and dropdown
        /// listeners ignore their own programmatic changes instead of calling back into the core;
        /// totalS and worldLen convert model metres to world units, and dir is the unit direction
        /// of the track.
        /// </summary>
        bool running, suppress; float simT; float totalS = 1f, worldLen = 20f; Vector3 dir = Vector3.right;

        void Awake()
        {
            _cam = GetComponent<ISetableCinemachineCamera>();
            core = new ForceCore();
            // RefreshUI walks the rows in this order, and null entries are skipped both here in
            // wiring and there.
            rows = new List<Row> { rowM, rowU, rowV, rowT, rowT2, rowS, rowF };

            if (presetDropdown != null)
            {
                presetDropdown.ClearOptions();
                presetDropdown.AddOptions(core.presets.Select(p => p.name).ToList());
                // The option index equals the preset index because the options were added from
                // core.presets in the same order.
                presetDropdown.onValueChanged.AddListener(i =>
                {
                    if (suppress) return;
                    core.LoadPreset(i);
                    RefreshUI();
                });
            }
            foreach (var r in rows) WireRow(r);
            if (playButton)  playButton.onClick.AddListener(Play);
            if (resetButton) resetButton.onClick.AddListener(ResetSim);
            CacheWheels();
        }

        // Return to the first preset whenever the lab is re-enabled after Awake.
        void OnEnable()
        {
            if (core == null) return;
            running = false; simT = 0f; core.LoadPreset(0); RefreshUI();
        }

        void Start() { core.LoadPreset(0); RefreshUI(); }

        void WireRow(Row r)
        {
            if (r == null) return;
            ConfigRange(r);
            // A live slider edit writes into the core and then runs a full RefreshUI, which also
            // stops any playback in progress.
            if (r.slider != null) r.slider.onValueChanged.AddListener(v =>
            {
                if (suppress || !r.slider.interactable) return;
                core.SetQty(r.id, v); RefreshUI();
            });
            if (r.input == null) return;
            r.input.contentType = TMP_InputField.ContentType.DecimalNumber;
            r.input.onValueChanged.AddListener(txt =>
            {
                if (suppress || !r.input.interactable) return;
                // Text that does not parse as a number, such as an empty field, is ignored and the
                // core keeps its last value.
                if (!float.TryParse(txt, out float v)) return;
                core.SetQty(r.id, v); RefreshUI();
            });
        }

        // Do not rely solely on the inspector-set range; enforce each quantity's valid slider domain here
        static void ConfigRange(Row r)
        {
            // An id not listed in the switch keeps whatever range the inspector set.
            if (r.slider == null) return;
            switch (r.id)
            {
                case "m":  r.slider.minValue = 1f;  r.slider.maxValue = 200f;  break;
                case "u":  r.slider.minValue = 0f;  r.slider.maxValue = 50f;   break;
                case "v":  r.slider.minValue = 0f;  r.slider.maxValue = 100f;  break;
                case "t":  r.slider.minValue = 1f;  r.slider.maxValue = 20f;   break;
                case "t2": r.slider.minValue = 0f;  r.slider.maxValue = 20f;   break;
                case "s":  r.slider.minValue = 1f;  r.slider.maxValue = 500f;  break;
                case "F":  r.slider.minValue = 0f;  r.slider.maxValue = 2000f; break;
            }
        }

        float ValueOf(string id)
        {
            switch (id)
            {
                case "m": return core.m; case "u": return core.u; case "v": return core.v;
                case "t": return core.t; case "t2": return core.t2; case "s": return core.s; case "F": return core.F;
            }
            return 0f;
        }

        /// <summary>
        /// s and F are shown with no decimals and the rest with one, so s = 150 reads "150" and v =
        /// 12.5 reads "12.5".
        /// </summary>
        static int DecOf(string id) => (id == "s" || id == "F") ? 0 : 1;

        void RefreshUI()
        {
            suppress = true;
            foreach (var r in rows)
            {
                if (r == null) continue;
                bool act = core.IsActive(r.id);
                if (r.root != null && r.root.activeSelf != act) r.root.SetActive(act);
                if (!act) continue;
                float v = ValueOf(r.id);
                // The assignment may be clamped to the ConfigRange domain, and because suppress is
                // set its listener returns at once.
                if (r.slider != null) { r.slider.interactable = true; r.slider.value = v; }
                // A focused field is skipped so the text the user is typing is not overwritten
                // while they type.
                if (r.input != null && !r.input.isFocused)
                {
                    r.input.interactable = true;
                    r.input.SetInput(ForceCore.Fmt(v, DecOf(r.id)));
                }
            }
            if (problemText) problemText.SetTextThrottled(Utilities.TextRenderSystem.MultiLangText.Process(core.ProblemText())); 
            if (formulaText) formulaText.SetTex(core.FormulaTextA());
            if (formulaSecondText) formulaSecondText.SetTex(core.FormulaTextB());
            if (formulaThirdText) formulaThirdText.SetTex(core.FormulaTextC());
            if (answerText) SimUi.SetText(answerText, " " + core.AnswerText());
            // Keeps the dropdown in step when the preset was changed elsewhere, such as from Start
            // or OnEnable; suppress stops this assignment from loading the preset again.
            if (presetDropdown && presetDropdown.value != core.cur) presetDropdown.value = core.cur;

            // The floor keeps MapToWorld and SpinWheels from dividing by zero when the model
            // covers no distance.
            totalS = Mathf.Max(core.TotalS(), 0.0001f);
            if (startPoint && endPoint)
            {
                var d = endPoint.position - startPoint.position;
                worldLen = d.magnitude;
                // Falls back to world right when the two endpoints coincide.
                dir = d.sqrMagnitude > 1e-6f ? d.normalized : Vector3.right;
            }
            BuildGraph();
            // Any change to the UI stops playback and shows the state at t = 0.
            suppress = false; running = false; simT = 0f;
            UpdateLive(0f); if(resultPopup) resultPopup.HideInstant(); 
        }

        void BuildGraph()
        {
            if (graph == null) return;
            _gmodel.Reset();
            // For TwoPhase the graph covers only up to core.t, otherwise the whole duration; the
            // curve is one OA segment from u to the velocity sampled at that time.
            float tTotal = (core.Method == ForceMethod.TwoPhase) ? core.t : core.Duration();
            float vEnd   = core.VAt(tTotal);
            var r = _gmodel.Compute(Segment.OA, core.u, tTotal, vEnd);
            if (r.Ok)
            {
                var tl = _gmodel.BuildTimeline(Segment.OA);
                if (tl.Count > 0) graph.SetSegments(tl);
                else graph.Clear();
            }
            else graph.Clear();
            graph.HideMarker();
        }

        void Update()
        {
            if (!running) return;
            bool trigger = false;
            simT += Time.deltaTime;
            float dur = core.Duration();
            // The time is clamped to the duration so the last frame shows the exact end state;
            // trigger is raised only on that frame, and only while _finished is false.
            if (simT >= dur) { simT = dur; running = false; trigger = !_finished;}
            _cam?.CameraRotateController(core.VAt(simT));
            if (graph) graph.SetMarker(simT, core.VAt(simT));
            UpdateLive(simT);  
            // The engine sound is updated only while the run is still going, so the frame that
            // reaches the end skips it.
            if(running) Script.Audio.CarSound.Engine(core.VAt(simT));
            if(trigger) Script.Audio.Sfx.Play(SoundType.Complete);
            if (trigger && resultPopup) resultPopup.Show(); 
        }

        void UpdateLive(float tau)
        {
            float v = core.VAt(tau), s = core.SAt(tau), F = core.ForceAt(tau), a = core.AAt(tau);
            string velTag = "v = " + ForceCore.FmtFix(v, 1, 3) + " ms<sup>-1</sup>";
            if (readT) SimUi.SetText(readT, "t = " + ForceCore.FmtFix(tau, 1, 3) + " s");
            if (readV) SimUi.SetText(readV, velTag);
            if (carVelocity) SimUi.SetText(carVelocity, velTag);
            if (readS) SimUi.SetText(readS, ForceCore.FmtFix(s, 0, 3) + " m");
            if (readF) SimUi.SetText(readF, ForceCore.FmtFix(F, 0, 3) + " N");
            if (readA) SimUi.SetText(readA, ForceCore.FmtFix(a, 1, 3) + " ms<sup>-2</sup>");
            if (finalText) SimUi.SetText(finalText, Utilities.TextRenderSystem.MultiLangText.Process("F = " + ForceCore.FmtFix(F, 0, 3) + " N"));

            float vPeak = (core.Method == ForceMethod.TwoPhase) ? core.VAt(core.t) : 0f;
            // The gauge scales to the largest of |u|, |VEnd|, the two-phase peak and 1, and the 1
            // rules out division by zero; with u = 0 and VEnd = 20, a speed of 5 fills a quarter
            // of the gauge.
            float maxV = Mathf.Max(new float[] { Mathf.Abs(core.u), Mathf.Abs(core.VEnd()), Mathf.Abs(vPeak), 1f });
            if (gaugeFill) gaugeFill.fillAmount = Mathf.Clamp01(Mathf.Abs(v) / maxV);

            // the car position follows the model's distance directly
            if (car && startPoint) car.position = MapToWorld(s);
            SpinWheels(s);
        }

        /// <summary>
        /// Linear map from metres to world units: with totalS = 100 and worldLen = 20, s = 50 lands
        /// 10 units along dir, and distances above totalS place the car past endPoint.
        /// </summary>
        Vector3 MapToWorld(float meters) => startPoint.position + dir * (meters / totalS * worldLen);

        Quaternion[] _wheelBaseRot;
        void CacheWheels()
        {
            if (carWheels == null) return;
            _wheelBaseRot = new Quaternion[carWheels.Length];
            // The authored rotations are cached so each spin is applied to the original pose
            // rather than piling up on the previous frame's rotation.
            for (int i = 0; i < carWheels.Length; i++) if (carWheels[i] != null) _wheelBaseRot[i] = carWheels[i].localRotation;
        }

        void SpinWheels(float meters)
        {
            if (carWheels == null || _wheelBaseRot == null || wheelRadius < 0.0001f) return;
            // The rolled angle is the world distance over the wheel radius, in radians, then
            // converted to degrees: 10 units on a 0.4 radius gives 25 rad, about 1432°.
            float angleDeg = meters / totalS * worldLen / wheelRadius * Mathf.Rad2Deg;
            Quaternion spin = Quaternion.AngleAxis(angleDeg, wheelSpinAxis);
            for (int i = 0; i < carWheels.Length; i++)
                if (carWheels[i]) carWheels[i].localRotation = _wheelBaseRot[i] * spin;
        }
        
        void Play()
        {
            // Play resumes from the current time, or starts again from zero if the previous run
            // already reached the end.
            if (simT >= core.Duration()) simT = 0f;
            running = true;
            if (playLabel) playLabel.text = "play";
            _cam?.SetupCamera(0);
            if (graph) graph.SetMarker(simT, core.VAt(simT));
            if (resultPopup) resultPopup.HideInstant();
        }

        void ResetSim()
        {
            // Rewinds without reloading core values or rebuilding the graph, unlike RefreshUI.
            running = false; simT = 0f;
            _cam?.SetupCamera(1);
            if (graph) graph.HideMarker();
            UpdateLive(0f);
            if (resultPopup) resultPopup.HideInstant();
        }
    }
}
