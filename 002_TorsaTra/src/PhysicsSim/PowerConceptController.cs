/*
 * Simulates two motors lifting the same mass to the same height in different times, to show that
 * equal work done faster means more power. Slider and input-field values are clamped and snapped
 * to a step, and every change recomputes force, work, both powers and the total duration, then
 * rewinds playback. Update advances a shared clock, and ApplyState turns it into a per-motor
 * completion fraction. That fraction drives block positions, pulley spin, work fill bars, both
 * graphs and the status text. Start must cache the rigs and run Recompute before the first
 * ApplyState, because the per-frame code reads the derived fields.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utilities.TextRenderSystem;

namespace PhysicsSim
{
    public class PowerConceptController : MonoBehaviour
    {
        /// <summary>
        /// Gravitational acceleration used in F = m·G; with the default 50 kg this gives 490 N.
        /// </summary>
        private const float G = 9.8f;

        /// <summary>
        /// Holds one input's bounds, snap step and current snapped value. SetControlValue keeps the
        /// slider and text field in sync with it.
        /// </summary>
        [Serializable]
        public class ParamControl
        {
            public Slider slider;
            public TMP_InputField input;
            public float min = 1f, max = 100f, step = 1f;
            public float value = 1f;
        }

        [Serializable]
        public class LiftRig
        {
            public string displayName = "মোটর 1";
            public Transform block;
            public Transform bottomPoint;
            public Transform topPoint;
            public float fallbackTravel = 3f;

            public Transform circle;
            public float circleRadius = 0.5f;
            public Transform cylinder;
            public float cylinderRadius = 0.35f;
            public bool reverseSpin = false;

            public TMP_Text massLabel;

            /// <summary>
            /// Set once the start pose has been read. Without it, a later CacheRig would read the
            /// block's already-moved position as the bottom.
            /// </summary>
            [NonSerialized] public bool cached;
            /// <summary>
            /// posA is the bottom of travel and posB the top. If no top point is set, posB is
            /// fallbackTravel units straight above posA.
            /// </summary>
            [NonSerialized] public Vector3 posA, posB;
            /// <summary>
            /// Starting rotations; each frame's spin is added to these rather than accumulated, so
            /// a rewind restores the exact pose.
            /// </summary>
            [NonSerialized] public Vector3 circleEuler0, cylinderEuler0;

            [Header("Work Fill Bar")]
            public MeshRenderer workBarRenderer;
            /// <summary>
            /// Created lazily by UpdateWorkFill and reused on every later frame.
            /// </summary>
            [NonSerialized] public MaterialPropertyBlock workBarProperties;
        }

        /// <summary>
        /// Defaults give W = 50 × 9.8 × 8 = 3920 J, P1 = 3920 / 4 = 980 W, P2 = 3920 / 10 = 392 W,
        /// and a playback length of 10 s.
        /// </summary>
        public ParamControl mass = new ParamControl { min = 1f, max = 100f, step = 1f, value = 50f };
        public ParamControl height = new ParamControl { min = 1f, max = 20f, step = 0.5f, value = 8f };
        public ParamControl time1 = new ParamControl { min = 1f, max = 60f, step = 0.5f, value = 4f };
        public ParamControl time2 = new ParamControl { min = 1f, max = 60f, step = 0.5f, value = 10f };

        [Header("Rigs")]
        public LiftRig motor1 = new LiftRig { displayName = "মোটর 1" };
        public LiftRig motor2 = new LiftRig { displayName = "মোটর 2" };

        [Header("Graphs")]
        public PowerGraph workGraph;
        public PowerGraph powerGraph;

        [Header("Buttons")]
        public Button playButton;
        public Button resetButton;
        public string playText = "Play";
        public string pauseText = "Pause";
        public string replayText = "Replay";

        [Header("Texts")]
        public TMP_Text infoText;
        public TMP_Text derivationText;
        public TMP_Text motor1TimeText;
        public TMP_Text motor1WorkText;
        public TMP_Text motor2PowerText;
        public TMP_Text motor2TimeText;

        [Header("Playback")]
        public float playbackSpeed = 1f;

        /// <summary>
        /// Derived values written only by Recompute; _T is the longer of the two lift times and
        /// marks the end of playback.
        /// </summary>
        private float _W, _F, _P1, _P2, _T;
        private float _time;
        private bool _playing;
        private bool _finished;
        /// <summary>
        /// Last strings produced, so unchanged text is not rebuilt or reassigned every frame.
        /// </summary>
        private string _lastInfo;
        private string _lastLive;

        /// <summary>
        /// Shader property ID looked up once and shared by all instances.
        /// </summary>
        private static readonly int FillId = Shader.PropertyToID("_Fill");

        // ---- lifecycle ----

        private void Start()
        {
            SetupControl(mass);
            SetupControl(height);
            SetupControl(time1);
            SetupControl(time2);

            if (playButton != null) playButton.onClick.AddListener(TogglePlay);
            if (resetButton != null) resetButton.onClick.AddListener(ResetSim);

            if (workGraph != null) { workGraph.kind = PowerGraph.GraphKind.WorkTime;  workGraph.bengaliDigits = false; }
            if (powerGraph != null) { powerGraph.kind = PowerGraph.GraphKind.PowerTime; powerGraph.bengaliDigits = false; }

            // Records each rig's untouched start pose before ResetSim's ApplyState moves any
            // block.
            CacheRig(motor1);
            CacheRig(motor2);

            // Recompute must come first, because ApplyState reads time1, time2, _W, _P1 and _P2.
            Recompute();
            ResetSim();
        }

        private void Update()
        {
            if (!_playing) return;

            // playbackSpeed scales simulated time; at 2, the default 10 s run finishes in 5 real
            // seconds.
            _time += Time.deltaTime * playbackSpeed;
            
            // Clamps to _T so the last frame shows both motors exactly complete. The finished flag
            // lets TogglePlay restart from zero.
            if (_time >= _T)
            {
                _time = _T;
                _playing = false;
                _finished = true;
            }
            ApplyState();
        }
        
        // ---- playback ----

        public void TogglePlay()
        {
            // After a completed run, Play restarts from zero; otherwise it pauses or resumes at
            // the current time.
            if (_finished) { _time = 0f; _finished = false; }
            _playing = !_playing;
            ApplyState();
        }

        public void ResetSim()
        {
            _time = 0f;
            _playing = false;
            _finished = false;
            ApplyState();
        }

        /// <summary>
        /// Sets all four inputs from outside. Each value is clamped and snapped, then a single
        /// recompute and rewind runs.
        /// </summary>
        public void SetValues(float m, float h, float t1, float t2)
        {
            SetControlValue(mass, m);
            SetControlValue(height, h);
            SetControlValue(time1, t1);
            SetControlValue(time2, t2);
            OnParamsChanged();
        }

        // ---- controls ----

        private void SetupControl(ParamControl c)
        {
            if (c.slider != null)
            {
                // Fractional steps such as 0.5 must reach the slider; snapping happens in
                // SetControlValue instead.
                c.slider.wholeNumbers = false;
                c.slider.minValue = c.min;
                c.slider.maxValue = c.max;
                c.slider.SetValueWithoutNotify(c.value);
                // Any slider move snaps the value, recomputes, and rewinds playback to time zero.
                c.slider.onValueChanged.AddListener((float v) => { SetControlValue(c, v); OnParamsChanged(); });
            }
            if (c.input != null)
            {
                c.input.contentType = TMP_InputField.ContentType.DecimalNumber;
                c.input.SetTextWithoutNotify(N(c.value));
                c.input.onEndEdit.AddListener((string s) =>
                {
                    // Unparsable text writes the previous value back, so the field returns to its
                    // last valid number.
                    if (PowerFormat.TryParse(s, out float v)) SetControlValue(c, v);
                    else SetControlValue(c, c.value);
                    OnParamsChanged();
                });
            }
        }

        private void SetControlValue(ParamControl c, float v)
        {
            v = Mathf.Clamp(v, c.min, c.max);
            // Snaps to a grid anchored at min. For height (min 1, step 0.5), 7.3 gives (7.3 − 1) /
            // 0.5 = 12.6, which rounds to 13, giving 1 + 6.5 = 7.5.
            if (c.step > 0f) v = c.min + Mathf.Round((v - c.min) / c.step) * c.step;
            // Clamped again because rounding can step past max when the range is not a whole
            // number of steps.
            v = Mathf.Clamp(v, c.min, c.max);
            c.value = v;
            // The WithoutNotify setters keep this update from firing the slider or input listeners
            // again.
            if (c.slider != null) c.slider.SetValueWithoutNotify(v);
            if (c.input != null) c.input.SetTextWithoutNotify(N(v));
        }

        private void OnParamsChanged() { Recompute(); ResetSim(); }

        // ---- physics ----

        private void Recompute()
        {
            float m = mass.value;
            float h = height.value;
            float t1 = time1.value;
            float t2 = time2.value;

            // Work is the same for both motors and only time differs. The minimum time of 1 keeps
            // the divisions finite.
            _F = m * G;
            _W = _F * h;
            _P1 = _W / t1;
            _P2 = _W / t2;
            _T = Mathf.Max(t1, t2);

            // Each graph is given work and both times, and draws its own curve kind, set in Start.
            if (workGraph != null)  workGraph.SetData(_W, t1, t2);
            if (powerGraph != null) powerGraph.SetData(_W, t1, t2);

            string massStr = N(m) + " kg";
            if (motor1.massLabel != null) motor1.massLabel.text = massStr;
            if (motor2.massLabel != null) motor2.massLabel.text = massStr;

            if (motor1TimeText != null) motor1TimeText.text = "t = " + N(t1) + " s";
            if (motor1WorkText != null) motor1WorkText.text = "W = " + N(_W) + " J";
            if (motor2PowerText != null) motor2PowerText.text = "P = " + N(_P2) + " W";
            if (motor2TimeText != null) motor2TimeText.text = "t = " + N(t2) + " s";

            BuildDerivation();
        }

        // ---- per-frame state ----

        private void ApplyState()
        {
            float t1 = time1.value;
            float t2 = time2.value;
            // Each motor's progress is measured against its own time. With t1 = 4, _time = 2 gives
            // 0.5, and _time = 6 stays at 1 while motor 2 keeps lifting.
            float f1 = t1 > 0f ? Mathf.Clamp01(_time / t1) : 0f;
            float f2 = t2 > 0f ? Mathf.Clamp01(_time / t2) : 0f;

            ApplyRig(motor1, f1);
            ApplyRig(motor2, f2);
            
            UpdateWorkFill(motor1, f1);
            UpdateWorkFill(motor2, f2);

            if (workGraph != null)  workGraph.SetTime(_time);
            if (powerGraph != null) powerGraph.SetTime(_time);

            UpdateLiveText(f1, f2);
            UpdateInfoText();

        }

        // ---- rig kinematics ----

        private void CacheRig(LiftRig r)
        {
            if (r.cached) return;
            r.cached = true;
            Vector3 cur = r.block != null ? r.block.position : Vector3.zero;
            r.posA = r.bottomPoint != null ? r.bottomPoint.position : cur;
            r.posB = r.topPoint != null ? r.topPoint.position : r.posA + Vector3.up * r.fallbackTravel;
            if (r.circle != null) r.circleEuler0 = r.circle.localEulerAngles;
            if (r.cylinder != null) r.cylinderEuler0 = r.cylinder.localEulerAngles;
        }

        private void ApplyRig(LiftRig r, float frac)
        {
            CacheRig(r);

            // Linear interpolation moves the block at constant speed, matching constant power over
            // the lift.
            if (r.block != null) r.block.position = Vector3.Lerp(r.posA, r.posB, frac);

            // Arc length over radius gives the spin in radians. For example, 1.5 of travel on a
            // 0.5 radius is 3 rad, about 171.9°.
            float dy = Vector3.Distance(r.posA, r.posB) * frac;
            // reverseSpin flips the rotation direction for rigs whose wheel turns the other way.
            float dir = r.reverseSpin ? -1f : 1f;

            // The radius check keeps the division defined; a zero radius leaves the wheel
            // unrotated.
            if (r.circle != null && r.circleRadius > 0f)
            {
                Vector3 e = r.circleEuler0;
                 e.x += dir * dy / r.circleRadius * Mathf.Rad2Deg;
                r.circle.localEulerAngles = e;
            }
            if (r.cylinder != null && r.cylinderRadius > 0f)
            {
                Vector3 e = r.cylinderEuler0;
               e.x += dir * dy / r.cylinderRadius * Mathf.Rad2Deg;
                r.cylinder.localEulerAngles = e;
            }
        }

        // ---- text ----

        private static string N(float v) { return PowerFormat.Num(v, false); }

        private void UpdateLiveText(float f1, float f2)
        {
            float t1 = time1.value;
            float t2 = time2.value;
            // Instantaneous power is the constant P while a motor lifts and 0 before start or
            // after it finishes, a step shape over time.
            float cur1 = (_time > 0f && _time <= t1) ? _P1 : 0f;
            float cur2 = (_time > 0f && _time <= t2) ? _P2 : 0f;

            // Work done so far is the full work times the motor's completion fraction.
            string s = "t = " + N(_time) + " s\n"
                + "W<sub>1</sub> = " + N(_W * f1) + " J    "
                + "W<sub>2</sub> = " + N(_W * f2) + " J\n"
                + "P<sub>1</sub> = " + N(cur1) + " W    P<sub>2</sub> = " + N(cur2) + " W";

            if (s == _lastLive) return;
            _lastLive = s;
        }

        private void UpdateInfoText()
        {
            // Unity's object bool check also treats a destroyed text component as absent.
            if (!infoText) return;
            float t1 = time1.value, t2 = time2.value;

            string s;
            // The idle prompt appears only at time zero while not playing; a paused mid-run state
            // falls through to the comparisons.
            if (_time <= 0f && !_playing)
            {
                s = "Play বাটন ক্লিক করুন, দুটি মোটর একই বস্তু একই উচ্চতায় তুলবে। কে কম সময়ে কাজ শেষ করে দেখুন";
            }
            else if (Mathf.Abs(t1 - t2) < 0.0001f)
            {
                // Times equal within 0.0001 are treated as equal, so the message only separates
                // still-lifting from finished.
                if (_time >= t1) s = "দুজনই একসাথে কাজ শেষ করেছে কাজ সমান, সময় সমান, তাই ক্ষমতাও সমান";
                else s = "সময় সমান, তাই দুটি মোটর একই হারে কাজ করছে।";
            }
            else
            {
                bool m1Faster = t1 < t2;
                string fastName = m1Faster ? motor1.displayName : motor2.displayName;
                string slowName = m1Faster ? motor2.displayName : motor1.displayName;
                // firstEnd is when the faster motor finishes; _T is when the slower one does.
                float firstEnd = Mathf.Min(t1, t2);

                // Three phases: both lifting, only the slow one lifting, then both done. With the
                // defaults these are before 4 s, from 4 to 10 s, and from 10 s on.
                if (_time < firstEnd)
                    s = fastName + " দ্রুত তুলছে একই সময়ে বেশি কাজ করছে, তাই এর ক্ষমতা বেশি।";
                else if (_time < _T)
                    s = fastName + " কাজ শেষ করেছে (P = 0), " + slowName + " এখনো তুলছে।";
                else
                    s = "দুজনের কৃত কাজ সমান = " + N(_W) + " J, কিন্তু সময় ভিন্ন, তাই ক্ষমতা ভিন্ন।";
            }

            // Skips reprocessing and reassigning when the message hasn't changed since the last
            // frame.
            if (s == _lastInfo) return;
            _lastInfo = s;
            infoText.text = MultiLangText.Process(s);
        }

        private void BuildDerivation()
        {
            if (derivationText == null) return;
            float m = mass.value, h = height.value, t1 = time1.value, t2 = time2.value;

            var sb = new StringBuilder();
            sb.Append("F = mg = ").Append(N(m)).Append(" × ").Append(N(G)).Append(" = <b>")
              .Append(N(_F)).Append(" N</b>\n");
            sb.Append("W = mgh = ").Append(N(_F)).Append(" × ").Append(N(h)).Append(" = <b>")
              .Append(N(_W)).Append(" J</b>\n");
            sb.Append("<size=85%>(দুটি মোটরের কৃত কাজ সমান)</size>\n\n");

            sb.Append("P").Append("<sub>1</sub>").Append(" = W / t").Append("<sub>1</sub>")
              .Append(" = ").Append(N(_W)).Append(" / ").Append(N(t1)).Append(" = <b>")
              .Append(N(_P1)).Append(" W</b>\n");
            sb.Append("P").Append("<sub>2</sub>").Append(" = W / t").Append("<sub>2</sub>")
              .Append(" = ").Append(N(_W)).Append(" / ").Append(N(t2)).Append(" = <b>")
              .Append(N(_P2)).Append(" W</b>\n\n");

            // Because W is shared, P1 / P2 equals t2 / t1; with the defaults, 980 / 392 = 2.5 = 10
            // / 4.
            float ratio = _P1 / _P2;
            sb.Append("P").Append("<sub>1</sub>").Append(" : P").Append("<sub>2</sub>")
              .Append(" = t").Append("<sub>2</sub>").Append(" : t").Append("<sub>1</sub>")
              .Append(" = <b>").Append(N(ratio)).Append("</b>\n");

            // Equal within tolerance reads as equal power. Above 1, motor 1 is the stronger by
            // ratio; below 1, motor 2 is the stronger by 1 / ratio, for example 0.4 becomes 2.5.
            if (Mathf.Abs(ratio - 1f) < 0.0001f)
                sb.Append("সময় সমান, তাই ক্ষমতাও সমান।");
            else if (ratio > 1f)
                sb.Append(motor1.displayName).Append(" কম সময়ে একই কাজ করে, তাই এর ক্ষমতা ")
                  .Append(N(ratio)).Append(" গুণ।");
            else
                sb.Append(motor2.displayName).Append(" কম সময়ে একই কাজ করে, তাই এর ক্ষমতা ")
                  .Append(N(1f / ratio)).Append(" গুণ।");

            sb.Append("\n\n<size=85%>P–t লেখচিত্রে আয়তক্ষেত্রের ক্ষেত্রফল = P × t = কৃত কাজ W</size>");

            derivationText.text = MultiLangText.Process(sb.ToString());
        }
        
        private void UpdateWorkFill(LiftRig rig, float progress)
        {
            if (rig.workBarRenderer == null) return;
            // Created once per rig and reused, so no new block is allocated each frame.
            if (rig.workBarProperties == null) rig.workBarProperties = new MaterialPropertyBlock();
            // Reading the renderer's current block first keeps any other overrides already set on
            // it.
            rig.workBarRenderer.GetPropertyBlock(rig.workBarProperties);
            // Fill is kept in 0–1, so the bar stays full once that motor has finished.
            rig.workBarProperties.SetFloat(FillId, Mathf.Clamp01(progress));
            rig.workBarRenderer.SetPropertyBlock(rig.workBarProperties);
        }
    }
}
