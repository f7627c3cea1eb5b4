/*
 * Drives an interactive gravity lab. Sliders with paired text fields set a planet's mass and
 * radius and an apple's height, and every change recomputes surface gravity g = GM/R² and the
 * reduced value at that height. It then refreshes the readout, the TEXDraw working, the graph and
 * a notes panel. Start wires the controls first and only then seeds them without firing listeners,
 * so a single explicit OnChanged paints the first state. Update animates the apple's fall using
 * the value at height, and Place turns the shared fall state (_fallV, _fallY, _squash, Landed)
 * into positions, skipping the work when _layoutDirty shows nothing changed. Dragging the apple
 * writes the height slider, which feeds back through the same OnChanged path.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TexDrawLib;

namespace PhysicsSim
{
    public class GravityAccelLab : MonoBehaviour
    {
        /// <summary>
        /// Gravitational constant in SI units; with M in kg and R in m, SurfaceG comes out in m/s².
        /// </summary>
        private const double G = 6.673e-11;

        private enum Topic { Intro, Mass, Radius, Height, Preset }

        [Header("Sliders  (M ×10^24 kg | R ×10^6 m | h km)")]
        public Slider MSlider;
        public TMP_InputField MInput;
        public Slider RSlider;
        public TMP_InputField RInput;
        public Slider hSlider;
        public TMP_InputField hInput;

        [Header("Dropdown")]
        public TMP_Dropdown presetDropdown;

        [Header("Readout")]
        public TMP_Text bigValue;
        public TEXDraw workText;

        [Header("Scene")]
        public Transform planet;
        public Transform apple;

        [Header("LineRenderer")]
        public LineRenderer heightLine;
        public TMP_Text gLabel;
        public TMP_Text hLabel;

        [Header("Playback")]
        public Button playBtn;
        public Button resetBtn;
        private bool _playing;
        private float _fallV, _fallY, _squash;
        private bool Landed { get; set; }

        [Header("Layout tuning")]
        public float surfaceY = -1.2f;
        public float maxDropHeight = 4.5f;
        public float planetSpinSpeed = 8f;
        public float appleBaseScale = 0.35f;
        public float accelScale = 0.11f;
        public float labelOffset = 0.35f;
        private bool _layoutDirty = true;              // Place() pending for any reason
        private float _lastPlanetX = float.NaN;        // detects a pan that moved the planet

        [Header("Help for students & teachers (auto-created when empty)")]
        [Tooltip("Notes panel. Empty = a copy of the Result Panel is created at the bottom-right.")]
        public TMP_Text infoPanelText;
        public bool autoCreateInfo = true;

        [Header("Graph g' vs h (auto-found under this lab when empty)")]
        public GravityGraphRenderer graphView;

        [Header("Height slider range (km)")]
        [Tooltip("The scene slider was 1-200 km while the lab starts at 3000 km, so the box showed 3000 but the maths used 200. 0 to R (6400 km) also shows the 'h = R gives g/4' rule.")]
        public bool fixHeightRange = true;
        public float maxHeightKm = 6400f;

        [Header("Drag the apple to change the height")]
        public bool dragAppleToSetHeight = true;
        [Tooltip("Camera that shows the planet. Empty = Camera.main.")]
        public Camera sceneCamera;
        [Tooltip("How close (in screen pixels at 1080p) a touch must be to the apple to grab it.")]
        public float grabRadius = 90f;
        private bool _dragging;

        /// <summary>
        /// Each preset holds a label, mass in units of 10^24 kg, radius in units of 10^6 m and
        /// height in km, the same units the three sliders use.
        /// </summary>
        private readonly (string label, float M24, float Rm6, float hKm)[] _presets =
        {
            ("c„w_exi c„‡ôi AwfKl©R Z¡iY)", 6f,   6.4f, 0f),
            ("AwfKl©R Z¡iY",                 6f,   6.4f, 1600f),
            ("wbw`©ó D”PZvq AwfKl©R Z¡iY",   6f,   6.4f, 400f),
        };
        private string _presetLabel;   // set for dropdown choices, null otherwise
        private Topic _topic = Topic.Intro;

        void Start()
        {
            SetupInfoUi();
            if (graphView == null) graphView = GetComponentInChildren<GravityGraphRenderer>(true);
            if (workText) workText.overflow = TexDrawLib.Core.Overflow.Scale;

            // The range is set before Link and SetPair so the seeded 3000 km is not clamped to a
            // smaller range.
            if (fixHeightRange && hSlider) { hSlider.minValue = 0f; hSlider.maxValue = maxHeightKm; }
            Link(MSlider, MInput, Topic.Mass);
            Link(RSlider, RInput, Topic.Radius);
            Link(hSlider, hInput, Topic.Height);
            if (playBtn) playBtn.onClick.AddListener(TogglePlay);
            if (resetBtn) resetBtn.onClick.AddListener(ResetSim);
            SetupDropdown();

            // SetValueWithoutNotify keeps the listeners added above from firing during seeding, so
            // OnChanged runs once, at the end of Start.
            SetPair(MSlider, MInput, 6f);
            SetPair(RSlider, RInput, 6.4f);
            SetPair(hSlider, hInput, 3000f);

            ResetSim();          // resets only the motion, not the controls
            OnChanged();
        }

        void SetupDropdown()
        {
            if (!presetDropdown) return;
            presetDropdown.ClearOptions();
            var names = new System.Collections.Generic.List<string>();
            foreach (var p in _presets) names.Add(p.label);
            presetDropdown.AddOptions(names);
            // Index 0 is selected without notification, so no preset is applied at start and the
            // seeded values stand.
            presetDropdown.SetValueWithoutNotify(0);
            presetDropdown.onValueChanged.AddListener(i =>
            {
                // Out-of-range indices are ignored. A chosen preset sets the topic to Preset and
                // stores its label for the notes panel, then restarts the fall.
                if (i < 0 || i >= _presets.Length) return;
                var p = _presets[i];
                _topic = Topic.Preset; _presetLabel = p.label;
                SetPair(MSlider, MInput, p.M24);
                SetPair(RSlider, RInput, p.Rm6);
                SetPair(hSlider, hInput, p.hKm);
                ResetSim(); OnChanged();
            });
        }

        void Link(Slider s, TMP_InputField f, Topic topic)
        {
            if (!s) return;
            if (f) f.text = s.value.ToString("0.##");
            s.onValueChanged.AddListener(v => {
                if (f) f.SetTextWithoutNotify(v.ToString("0.##"));
                _topic = topic; OnChanged();
            });
            if (f) f.onEndEdit.AddListener(txt => {
                // Unparsable text leaves the slider unchanged. Either way the field is rewritten
                // from the slider, so it shows the clamped value: 9000 typed on a 0–6400 range
                // reads back as 6400.
                if (float.TryParse(txt, out float v)) s.SetValueWithoutNotify(Mathf.Clamp(v, s.minValue, s.maxValue));
                f.SetTextWithoutNotify(s.value.ToString("0.##"));
                _topic = topic; OnChanged();
            });
        }
        private static void SetPair(Slider s, TMP_InputField f, float v)
        {
            if (s) s.SetValueWithoutNotify(v);
            // The field shows the slider's value after the slider's own clamping, falling back to
            // v only when there is no slider.
            if (f) f.SetTextWithoutNotify((s ? s.value : v).ToString("0.##"));
        }

        /// <summary>
        /// Example: M = 6 and R = 6.4 give 6.673e-11 × 6e24 / (6.4e6)² ≈ 9.77 m/s².
        /// </summary>
        double SurfaceG => G * (MSlider.value * 1e24) / Mathf.Pow(RSlider.value * 1e6f, 2);
        double GAtHeight { get {
            double R = RSlider.value * 1e6, h = hSlider.value * 1000.0;
            // r is R/(R+h) and its square scales surface g, so h = R gives r = 0.5 and a quarter
            // of g, about 2.44 m/s² for the default planet.
            double r = R / (R + h);
            return SurfaceG * r * r;
        } }

        void OnChanged()
        {
            double g0 = SurfaceG, gh = GAtHeight;
            float m24 = MSlider.value, R6 = RSlider.value, h = hSlider.value;
            _layoutDirty = true;

            if (bigValue) Perf.SimUi.SetText(bigValue, gh.ToString("0.00") + " m/s²");
            if (workText)
            {
                // Below 0.5 km the working shows the surface formula with M and R in scientific
                // notation; otherwise it shows the height-ratio formula with surface g as a given
                // line.
                string math = h < 0.5f
                    ? @"\hbox{g = \frac{G \cdot M}{R^2}} \\" + "\n" +
                      @"\hbox{g = \frac{6.673 \times 10^{-11} \times " + Sci(m24 * 1e24, 3) + @"}{(" + Sci(R6 * 1e6, 3) + @")^2}} \\" + "\n" +
                      $@"\hbox{{g = \mathbf{{{g0:0.00} \text{{ m/s}}^2}}}}"
                    : @"\hbox{g' = \left(\frac{R}{R+h}\right)^2 \cdot g} \\" + "\n" +
                      $@"\hbox{{\text{{ভূপৃষ্ঠে }} g = {g0:0.00} \text{{ m/s}}^2}} \\" + "\n" +
                      $@"\hbox{{g' = \mathbf{{{gh:0.00} \text{{ m/s}}^2}}}}";
                Perf.SimUi.SetTex(workText, math);
            }
            // The graph's x range is the height slider's maximum, or 20000 km when there is no
            // height slider.
            if (graphView) graphView.PlotGravityCurve(m24 * 1e24, R6 * 1e6, h, hSlider ? hSlider.maxValue : 20000f);
            UpdateInfo(g0, gh, m24, R6, h);
        }

        void SetupInfoUi()
        {
            if (!autoCreateInfo) return;
            if (infoPanelText == null)
                infoPanelText = GravityInfoUi.CreateInfoPanel(transform);
        }

        void UpdateInfo(double g0, double gh, float massE24, float radiusE6, float heightKm)
        {
            if (infoPanelText == null) return;
            // loss is the value at height as a percent of surface g, not the drop: h = R gives 25.
            // The check keeps a zero surface g from being used as a divisor.
            double loss = g0 > 0 ? (gh / g0) * 100.0 : 0.0;
            string g0s = GravityInfoUi.N(g0, "0.00"), ghs = GravityInfoUi.N(gh, "0.00");
            string hs = GravityInfoUi.N(heightKm, "0");

            string what;
            string formula = null;
            switch (_topic)
            {
                // A Preset topic without a stored label falls through to the default intro text.
                case Topic.Preset when !string.IsNullOrEmpty(_presetLabel):
                    what = "উদাহরণ: "; formula = _presetLabel;
                    break;
                case Topic.Mass:
                    what = "গ্রহের ভর বাড়লে g বাড়ে (g ∝ M)। M = " + GravityInfoUi.N(massE24, "0.##")
                         + "×10<sup>24</sup> kg হলে ভূপৃষ্ঠে g = " + g0s + " m/s<sup>2</sup>";
                    break;
                case Topic.Radius:
                    what = "ব্যাসার্ধ বাড়লে g কমে (g ∝ 1/R<sup>2</sup>)। R = "
                         + GravityInfoUi.N(radiusE6, "0.##") + "×10<sup>6</sup> m হলে ভূপৃষ্ঠে g = " + g0s + " m/s<sup>2</sup>";
                    break;
                case Topic.Height:
                    what = "যত উপরে যাবে g তত কমবে। " + hs + " km উচ্চতায় g ভূপৃষ্ঠের " + GravityInfoUi.N(loss, "0") +
                           "%, তাই সেখান থেকে আপেল ধীরে ধীরে বেগ পায়।";
                    break;
                default:
                    what = "অভিকর্ষজ ত্বরণ g: পৃথিবীর টানে পড়ন্ত বস্তুর বেগ প্রতি সেকেন্ডে যতটুকু বাড়ে। " +
                           "আপেলটা টেনে উপরে-নিচে সরাও, Play চাপলে আপেল পড়বে।";
                    break;
            }

            GravityInfoUi.Show(infoPanelText,
                "<color=#7FE3FF>" + what,
                formula,
                "</color>\n<b>মনে রাখো</b>\n" +
                "- ভূপৃষ্ঠে g = GM / R<sup>2</sup>\n" +
                "- h উচ্চতায় g' = g × (R / (R + h))<sup>2</sup>\n" +
                "- পৃথিবীতে g ≈ 9.8 m/s<sup>2</sup>\n" +
                "- g বস্তুর নিজের ভরের উপর নির্ভর করে না\n" +
                "- h = R হলে g' = g / 4\n" +
                "<color=#FFD166>এখন h = " + hs + " km: g = " + g0s + ", g' = " + ghs + " m/s<sup>2</sup></color>");
        }

        /// <summary>
        /// Pressing Play after a landing first resets the fall, so the drop replays from the top
        /// instead of toggling a finished state.
        /// </summary>
        void TogglePlay() { if (Landed) ResetSim(); _playing = !_playing; }
        void ResetSim()
        {
            // Setting _layoutDirty makes the next Update call Place again even when the scene is
            // otherwise idle.
            _playing = false; _fallV = 0; _fallY = 0; _squash = 0; Landed = false;
            _layoutDirty = true;
            Place();
        }

        void Update()
        {
            if (planet) planet.Rotate(Vector3.up, planetSpinSpeed * Time.deltaTime);
            if (dragAppleToSetHeight) HandleAppleDrag();
            if (_playing && !Landed)
            {
                float g = (float)GAtHeight;
                // Velocity is updated before position, so each step moves at the new speed.
                // accelScale and the factor 10 only tune how fast this looks on screen.
                _fallV += g * accelScale * Time.deltaTime * 10f;
                _fallY += _fallV * Time.deltaTime;
                // 6400 km maps to maxDropHeight world units, the same mapping Place and the drag
                // use; h = 3200 km with the default 4.5 gives 2.25 units.
                float maxDrop = maxDropHeight * (hSlider.value / 6400f);
                // On reaching the ground the position is clamped, a 0.5 squash starts, play stops
                // and the landing sound plays. Landed then blocks this branch, so the sound is not
                // repeated.
                if (_fallY >= maxDrop) { _fallY = maxDrop; Landed = true; _squash = 0.5f; _playing = false; Script.Audio.Sfx.Play(SoundType.AppleLand); }
                else
                {
                    // The whoosh grows louder and higher as the apple gets further through its drop.
                    float progress = maxDrop > 0.0001f ? Mathf.Clamp01(_fallY / maxDrop) : 1f;
                    // As progress goes from 0 to 1, the two arguments rise from 0.8 to 1.4 and
                    // from 0.3 to 1.0. At zero height progress is set to 1, which avoids dividing
                    // by a zero maxDrop.
                    Script.Audio.Sfx.Loop(SoundType.FallWhoosh, 0.8f + 0.6f * progress, 0.3f + 0.7f * progress);
                }
            }

            // A settled scene skips Place() unless something changed.
            bool animating = _playing || _squash > 0f;
            // Squash decays at 3 per second, so the landing value of 0.5 clears in about 0.17 s.
            // animating is read first, so the frame that reaches zero is still placed.
            if (_squash > 0f) _squash = Mathf.Max(0f, _squash - Time.deltaTime * 3f);

            float px = planet ? planet.position.x : 0f;
            // Comparing with the x stored by the last Place catches a planet moved by anything
            // else.
            if (!animating && !_layoutDirty && px == _lastPlanetX) return;
            Place();
        }

        void Place()
        {
            _layoutDirty = false;
            _lastPlanetX = planet ? planet.position.x : 0f;

            float maxDrop = maxDropHeight * (hSlider.value / 6400f);
            float appleRest = surfaceY + maxDrop;
            // The apple stays at least 0.4 × appleBaseScale above surfaceY, so at low heights it
            // rests on the surface rather than sinking into it.
            float appleY = Mathf.Max(surfaceY + appleBaseScale * 0.4f, appleRest - _fallY);
            float x = planet ? planet.position.x : 0f;

            if (apple)
            {
                apple.position = new Vector3(x, appleY, 0);
                // Squash widens x and z and flattens y by the same amount: 0.5 gives 1.2 and 0.8
                // times appleBaseScale.
                apple.localScale = new Vector3(1f + _squash * 0.4f, 1f - _squash * 0.4f, 1f + _squash * 0.4f) * appleBaseScale;
            }
            if (heightLine)
            {
                if (heightLine.positionCount != 2) heightLine.positionCount = 2;
                heightLine.SetPosition(0, new Vector3(x, surfaceY, 0));
                heightLine.SetPosition(1, new Vector3(x, appleRest, 0));
            }
            if (gLabel)
            {
                Perf.SimUi.SetText(gLabel, (hSlider.value < 0.5f ? "g = " : "g' = ") + GAtHeight.ToString("0.00") + " m/s²");
                if (apple) gLabel.transform.position = apple.position + Vector3.up * (appleBaseScale + labelOffset);
            }
            if (hLabel)
            {
                Perf.SimUi.SetText(hLabel, "h = " + hSlider.value.ToString("0") + " km");
                hLabel.transform.position = new Vector3(x + 0.8f, (surfaceY + appleRest) * 0.5f, 0);
            }
        }

        void HandleAppleDrag()
        {
            if (!apple || !hSlider) return;
            var cam = sceneCamera ? sceneCamera : Camera.main;
            if (!cam) return;

            // A press that starts close to the apple on screen grabs it; dragging then sets the height.
            if (Input.GetMouseButtonDown(0) && !_dragging)
            {
                // Touches on the panel/buttons must still reach TMPro and the sliders.
                if (UnityEngine.EventSystems.EventSystem.current &&
                    UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) return;
                if (Input.touchCount > 0 && UnityEngine.EventSystems.EventSystem.current &&
                    UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(
                        Input.GetTouch(0).fingerId)) return;

                Vector3 sp = cam.WorldToScreenPoint(apple.position);
                if (sp.z <= 0f) return;
                // The grab radius grows with screen height above 1080 pixels and never shrinks
                // below it: a 2160-pixel screen doubles 90 to 180.
                float r = grabRadius * Mathf.Max(1f, Screen.height / 1080f);
                if (((Vector2)sp - (Vector2)Input.mousePosition).sqrMagnitude > r * r) return;

                _dragging = true;
                // Grabbing stops and clears the fall, so the apple follows the pointer from its
                // resting height.
                _playing = false; _fallV = 0f; _fallY = 0f; Landed = false;
            }
            if (!_dragging) return;
            if (!Input.GetMouseButton(0)) { _dragging = false; return; }

            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            var plane = new Plane(Vector3.forward, apple.position);
            if (!plane.Raycast(ray, out float hit)) return;

            float worldY = ray.GetPoint(hit).y;
            // Inverts the drop mapping: with maxDropHeight 4.5 one world unit is about 1422 km, so
            // a pointer 1 unit above surfaceY asks for about 1422 km. The 0.01 floor keeps a zero
            // setting from dividing by zero.
            float kmPerUnit = 6400f / Mathf.Max(0.01f, maxDropHeight);
            float h = (worldY - surfaceY) * kmPerUnit;
            h = Mathf.Clamp(h, hSlider.minValue, hSlider.maxValue);
            // Assigning value fires the slider listener, so the drag sets the Height topic and
            // runs OnChanged. Changes of 0.5 km or less are skipped to avoid redrawing on jitter.
            if (Mathf.Abs(h - hSlider.value) > 0.5f) hSlider.value = h;
        }

        static string Sci(double x, int dp = 3)
        {
            if (x == 0) return "0";
            // Example: 6e24 gives e = 24 and mantissa 6, formatted as 6.000×10²⁴ with the default
            // three decimals.
            int e = (int)Math.Floor(Math.Log10(Math.Abs(x)));
            return (x / Math.Pow(10, e)).ToString("0." + new string('0', dp)) + "×10" + Sup(e);
        }
        /// <summary>
        /// Each decimal digit indexes the superscript digit string by its offset from '0', and a
        /// superscript minus is prefixed for negative exponents.
        /// </summary>
        static string Sup(int n) { string s = n < 0 ? "⁻" : ""; foreach (char c in Mathf.Abs(n).ToString()) s += "⁰¹²³⁴⁵⁶⁷⁸⁹"[c - '0']; return s; }
    }
}
