/*
 * Builds a two-body gravity teaching lab in Unity. Sliders and input fields for two masses and a
 * distance feed one OnChanged pass, which computes F = G·m1·m2/d², writes it as TEXDraw formulas,
 * redraws the graph, refreshes the question line and fills a notes panel. GravityInfoUi supplies
 * that notes panel by cloning the Result Panel on first use, plus number formatting shared with
 * the lab. The listeners set _topic, _questionPreset and _presetQuestion, and the text rebuild
 * reads them. Place puts the bodies around their centre of mass at the object's position each
 * frame while playing, or when _layoutDirty is set or the object has moved.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace PhysicsSim
{
    /// <summary>
    /// Notes panel cloned at runtime from the Result Panel, placed at the bottom-right
    /// with a text label that fills it.
    /// </summary>
    public static class GravityInfoUi
    {
        /// <summary>
        /// Paths are relative to the lab root passed to CreateInfoPanel, and both must resolve or
        /// no panel is made.
        /// </summary>
        private const string TemplatePath = "Canvas/UI/Math Text";
        private const string ResultPanelPath = "Canvas/UI/Result Panel";
        /// <summary>
        /// The clone's name doubles as the marker that stops a second panel being created under the
        /// same parent.
        /// </summary>
        private const string InfoPanelName = "Info Panel (auto)";
        /// <summary>
        /// Height of the notes panel in the canvas units of the Result Panel's parent.
        /// </summary>
        private const float PanelHeight = 380f;

        /// <summary>
        /// Invariant culture keeps "." as the decimal mark in every number these helpers format.
        /// </summary>
        public static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>Create (once) and return the notes label, or null without the Canvas parts.</summary>
        public static TMP_Text CreateInfoPanel(Transform labRoot)
        {
            // A null root or a missing Result Panel or Math Text leaves the lab with no notes
            // label, and UpdateInfo then does nothing.
            if (labRoot == null) return null;
            var resultPanel = labRoot.Find(ResultPanelPath) as RectTransform;
            var templateLabel = labRoot.Find(TemplatePath)?.GetComponent<TMP_Text>();
            if (resultPanel == null || templateLabel == null) return null;

            Transform parent = resultPanel.parent;
            Transform existing = parent.Find(InfoPanelName);
            // Repeated calls return the label of the panel already there, searching inactive
            // children too.
            if (existing != null) return existing.GetComponentInChildren<TMP_Text>(true);

            // Cloning the Result Panel keeps its background and styling, and the copy stays under
            // the same parent so both share one coordinate space.
            var panel = (RectTransform)Object.Instantiate(resultPanel.gameObject, parent, false).transform;
            panel.name = InfoPanelName;
            panel.gameObject.SetActive(true);

            // Walks backwards so removing children does not shift the indices still to visit.
            for (int i = panel.childCount - 1; i >= 0; i--)
            {
                var child = panel.GetChild(i).gameObject;
                // Destroy only takes effect at the end of the frame, so each child is hidden at
                // once to keep the copied content off screen meanwhile.
                child.SetActive(false);
                Object.Destroy(child);
            }

            // Y of the Result Panel's lower edge relative to its anchor. For example, y 300,
            // height 200 and pivot 0.5 give 200.
            float top = resultPanel.anchoredPosition.y - resultPanel.sizeDelta.y * resultPanel.pivot.y;
            // Anchored at the bottom-right corner with a centred pivot, so the +PanelHeight/2
            // below puts the panel's bottom edge at that y. With the 200 above, the centre lands
            // at 390.
            panel.anchorMin = panel.anchorMax = new Vector2(1f, 0f);
            panel.pivot = new Vector2(0.5f, 0.5f);
            panel.sizeDelta = new Vector2(resultPanel.sizeDelta.x, PanelHeight);
            // The x offset is the Result Panel's own x with its sign flipped.
            panel.anchoredPosition = new Vector2(-resultPanel.anchoredPosition.x, top + PanelHeight * 0.5f);

            var bg = panel.GetComponent<Image>();
            // The background stops taking raycasts, so the panel does not block clicks on controls
            // beneath it.
            if (bg != null) bg.raycastTarget = false;

            // The Math Text label is cloned so the notes reuse its font and material, and its own
            // children are then removed.
            var textGo = Object.Instantiate(templateLabel.gameObject, panel, false);
            textGo.name = "Info Text";
            textGo.SetActive(true);
            for (int i = textGo.transform.childCount - 1; i >= 0; i--)
                Object.Destroy(textGo.transform.GetChild(i).gameObject);

            var textRt = (RectTransform)textGo.transform;
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.pivot = new Vector2(0.5f, 0.5f);
            textRt.anchoredPosition = Vector2.zero;
            // Insets the text 18 units from the sides and 14 from the top and bottom of the panel.
            textRt.offsetMin = new Vector2(18f, 14f);
            textRt.offsetMax = new Vector2(-18f, -14f);

            var label = textGo.GetComponent<TMP_Text>();
            label.richText = true;
            label.raycastTarget = false;
            label.textWrappingMode = TextWrappingModes.Normal;
            label.overflowMode = TextOverflowModes.Overflow;
            label.alignment = TextAlignmentOptions.TopLeft;
            label.color = Color.white;
            // Auto-sizing shrinks the font between 21 and 14 as the notes grow. Below 14 the
            // Overflow mode lets text spill past the panel.
            label.enableAutoSizing = true;
            label.fontSizeMin = 14f;
            label.fontSizeMax = 21f;
            label.lineSpacing = 4f;
            label.paragraphSpacing = 6f;
            label.text = string.Empty;
            return label;
        }

        /// <summary>
        /// Only the two outer parts go through MultiLangText.Process. The middle part is added
        /// unchanged, and null is treated as empty.
        /// </summary>
        public static void Show(TMP_Text label, string unicodeBefore, string rawBijoy, string unicodeAfter)
        {
            if (label == null) return;
            string text = MultiLangText.Process(unicodeBefore) + (rawBijoy ?? string.Empty) + MultiLangText.Process(unicodeAfter);
            Perf.SimUi.SetTextThrottled(label, text, false);
        }

        /// <summary>
        /// Formats with the invariant culture. The default "0.##" keeps at most two decimals, so
        /// 3.14159 gives "3.14".
        /// </summary>
        public static string N(double value, string format = "0.##") => value.ToString(format, Inv);

        /// <summary>"12.4 times" -style number for the teaching lines.</summary>
        public static string Times(double ratio)
        {
            // NaN or infinite ratios become "-", for instance when a zero distance makes the
            // inverse-square factor infinite.
            if (double.IsNaN(ratio) || double.IsInfinity(ratio)) return "-";
            // Precision falls as the ratio grows: 150.4 gives "150", 2.456 gives "2.46" and 0.1234
            // gives "0.123".
            if (ratio >= 100d) return N(ratio, "0");
            if (ratio >= 1d) return N(ratio, "0.##");
            return N(ratio, "0.###");
        }
    }

    public class TwoBodyForceLab : MonoBehaviour
    {
        /// <summary>
        /// Gravitational constant in N m² kg⁻², matching the 6.673×10⁻¹¹ written in the formula and
        /// notes text.
        /// </summary>
        private const double G = 6.673e-11;
        /// <summary>
        /// Placeholders {0}, {1} and {2} take m1, m2 and d, formatted with the invariant culture in
        /// UpdateQuestion.
        /// </summary>
        private const string LiveQuestionFormat = "{0} †KwR Ges {1} †KwR f‡ii `yBwU e¯‘ {2} wgUvi `~‡i Ae¯’vb Ki‡j ga¨eZ©x AvKl©Y ej KZ?";

        /// <summary>
        /// Picks which note UpdateInfo writes: slider edits set Mass or Distance, the dropdown sets
        /// Preset, and Intro is the starting state.
        /// </summary>
        private enum Topic { Intro, Mass, Distance, Preset }

        public GravityGraphRenderer graphView;
        public TMP_Text questionText;

        [Header("Sliders  (m1, m2 in kg | d in m)")]
        public Slider m1Slider; public TMP_InputField m1Input;
        public Slider m2Slider; public TMP_InputField m2Input;
        public Slider dSlider;  public TMP_InputField dInput;
        public TMP_Dropdown presetDropdown;

        public TexDrawLib.TEXDraw bigValue;
        public TexDrawLib.TEXDraw workText;

        public Transform body1;        // the two “balls”
        public Transform body2;
        public LineRenderer distanceLine;
        public TMP_Text distanceLabel;

        [Header("Playback")]
        public Button playBtn;
        public Button resetBtn;

        [Header("Help for students & teachers (auto-created when empty)")]
        [Tooltip("Notes panel. Empty = a copy of the Result Panel is created at the bottom-right.")]
        public TMP_Text infoPanelText;
        public float labelAbove = 0.35f;

        [Header("Scale tuning")]
        public float minBodyScale = 0.5f;
        public float maxBodyScale = 1.6f;
        /// <summary>
        /// Gaps in world units. The distance slider range 1 to 20 is mapped onto these in Place.
        /// </summary>
        public float minSeparation = 2.5f;   // min/max gap between the centres
        public float maxSeparation = 9f;
        /// <summary>
        /// Angular speed that Update divides by a distance-dependent factor.
        /// </summary>
        public float baseOmega = 1.6f; // rad per second basis
        public bool autoCreateInfo = true;

        // ── live question + formula ────────────────────────────────────────
        private readonly (string, string, float, float, float)[] _presets = {
            ("ga¨eZ©x AvKl©Y ej", "100 †KwR  Ges 200 †KwR  f‡ii `yBwU e¯‘ 6 wgUvi `~‡i Ae¯’vb Ki‡j ga¨eZ©x AvKl©Y ej KZ?", 100, 200, 6),
            ("A‡a©K fi, wØ¸Y `~iZ¡", "e¯‘ `yÕwUi fi A‡a©K Ges `~iZ¡ wØ¸Y Ki‡j AvKl©Y ej KZ ¸Y n‡e?", 50, 100, 12),
            ("wØ¸Y fi, A‡a©K `~iZ¡", "e¯‘ `yÕwUi fi wØ¸Y Ges `~iZ¡ A‡a©K Ki‡j AvKl©Y ej KZ ¸Y n‡e?", 200, 400, 3),
        };
        /// <summary>
        /// -1 means the question is built live from the sliders. A value above 0 is the _presets
        /// index whose fixed question is shown.
        /// </summary>
        private int _questionPreset = -1;
        [Header("Live question & formula")]
        [Tooltip("Masses and distance move in whole steps (100 kg, 6 m ...), like the textbook, so the question and formula stay short.")]
        public bool wholeNumberSliders = true;

        // reference mass & distance (the first textbook example)
        private const float RefM1 = 100, RefM2 = 200, RefD = 6;
        private Topic _topic = Topic.Intro;
        private string _presetQuestion;

        /// <summary>
        /// Read straight from the sliders, so its value always matches their current state.
        /// </summary>
        private double ForceF => G * m1Slider.value * m2Slider.value /
                                       (dSlider.value * dSlider.value);

        // ── lifecycle ─────────────────────────────────────────────────────
        void Start()
        {
            // Runs first so the notes label exists before the first OnChanged fills it.
            SetupInfoUi();
            if (wholeNumberSliders)
            {
                // Set before the SetPair calls so the seeded values are stored already rounded.
                if (m1Slider) m1Slider.wholeNumbers = true;
                if (m2Slider) m2Slider.wholeNumbers = true;
                if (dSlider) dSlider.wholeNumbers = true;
            }
            // TEXDraw panel: shrink a growing equation so it can't run over it.
            if (workText) workText.overflow = TexDrawLib.Core.Overflow.Downscale;
            // The listeners are added before seeding, but SetPair uses the WithoutNotify setters,
            // so seeding does not fire them.
            Link(m1Slider, m1Input, Topic.Mass);
            Link(m2Slider, m2Input, Topic.Mass);
            Link(dSlider, dInput, Topic.Distance);
            if (playBtn) playBtn.onClick.AddListener(TogglePlay);
            if (resetBtn) resetBtn.onClick.AddListener(ResetSim);
            SetupDropdown();
            SetPair(m1Slider, m1Input, RefM1);
            SetPair(m2Slider, m2Input, RefM2);
            SetPair(dSlider, dInput, RefD);
            // ResetSim places the bodies at angle 0. OnChanged then writes every text and marks
            // the layout dirty for the next Update.
            ResetSim();
            OnChanged();
        }

        private void SetupDropdown()
        {
            if (!presetDropdown) return;
            presetDropdown.ClearOptions();
            var opts = new System.Collections.Generic.List<string>();
            foreach (var p in _presets) opts.Add(p.Item1);
            // Live mode even though the dropdown shows entry 0, whose values equal the reference
            // masses and distance.
            _questionPreset = -1; // start live (slider-driven)
            presetDropdown.AddOptions(opts);
            // Selects entry 0 without firing the listener, so Start's own seeding stays in charge.
            presetDropdown.SetValueWithoutNotify(0);
            presetDropdown.onValueChanged.AddListener(i =>
            {
                if (i < 0 || i >= _presets.Length) return;
                var p = _presets[i];
                // Entry 0 stays live, so its question is rebuilt from the sliders and keeps
                // following them after later slider moves.
                _questionPreset = (i == 0) ? -1 : i;
                _topic = Topic.Preset;
                _presetQuestion = p.Item2;
                // The values are pushed without notify, so the slider listeners do not reset
                // _topic to Mass or Distance, and OnChanged is called explicitly once.
                SetPair(m1Slider, m1Input, p.Item3);
                SetPair(m2Slider, m2Input, p.Item4);
                SetPair(dSlider, dInput, p.Item5);
                ResetSim();
                OnChanged();
            });
        }

        void Link(Slider s, TMP_InputField f, Topic topic)
        {
            if (!s) return;
            if (f) f.text = s.value.ToString("0.##");
            s.onValueChanged.AddListener(v =>
            { if (f) f.SetTextWithoutNotify(v.ToString("0.##")); _topic = topic; _questionPreset = -1; OnChanged(); });
            if (f) f.onEndEdit.AddListener(txt => {
                // Typed values are clamped into the slider range. Unparsable text leaves the
                // slider unchanged, and the next line rewrites the field from it.
                if (float.TryParse(txt, out float p)) s.SetValueWithoutNotify(Mathf.Clamp(p, s.minValue, s.maxValue));
                f.SetTextWithoutNotify(s.value.ToString("0.##")); _topic = topic; _questionPreset = -1; OnChanged(); });
        }

        static void SetPair(Slider s, TMP_InputField f, float v)
        {
            if (s) s.SetValueWithoutNotify(v);
            // Shows the slider's value after the set, so clamping or whole-number rounding by the
            // slider is what the field displays.
            if (f) f.SetTextWithoutNotify((s ? s.value : v).ToString("0.##"));
        }

        // ── central update ────────────────────────────────────────────────
        void OnChanged()
        {
            // Computed once and passed on, so the formula, the big value and the notes show the
            // same number.
            double F = ForceF;
            float m1 = m1Slider.value, m2 = m2Slider.value, d = dSlider.value;
            // Marks the layout so Update re-places the bodies even when paused.
            _layoutDirty = true;

            if (bigValue)
                Perf.SimUi.SetTex(bigValue,
                    $"F = \\mathbf{{{Sci(F, 3)} \\text{{ N}}}}", false);
            if (workText)
                Perf.SimUi.SetTex(workText,
                    $"\\hbox{{F = G \\frac{{m_1 m_2}}{{d^2}}}} \\\\\n" +
                    $"\\hbox{{F = \\frac{{6.673 \\times 10^{{-11}} \\times {m1:0.##} \\times {m2:0.##}}}{{{d:0.##}^2}}}} \\\\" +
                    $"\n\\hbox{{F = \\mathbf{{{Sci(F, 3)} \\text{{ N}}}}}}", false);

            if (graphView != null) graphView.PlotForceCurve(m1, m2, d);

            UpdateQuestion(m1, m2, d);
            UpdateInfo(F, m1, m2, d);
        }

        // preset question, or a live one built from the sliders
        void UpdateQuestion(float m1, float m2, float d)
        {
            if (!questionText) return;
            // Index 0 is never stored, because the dropdown maps it to -1, so this branch only
            // covers the later presets.
            if (_questionPreset > 0 && _questionPreset < _presets.Length)
            {
                Perf.SimUi.SetText(questionText, _presets[_questionPreset].Item2);
            }
            else
            {
                Perf.SimUi.SetText(questionText,
                    string.Format(LiveQuestionFormat,
                        m1.ToString("0.##", GravityInfoUi.Inv),
                        m2.ToString("0.##", GravityInfoUi.Inv),
                        d.ToString("0.##", GravityInfoUi.Inv)));
            }
        }

        // -- create the notes panel once (only if absent) -------------------
        private void SetupInfoUi()
        {
            // With autoCreateInfo off, a label assigned in the Inspector is still used, since
            // UpdateInfo only checks for null.
            if (!autoCreateInfo) return;
            if (infoPanelText == null)
                infoPanelText = GravityInfoUi.CreateInfoPanel(transform);
        }

        // ── Note texts ────────────────────────────────────────────────────
        void UpdateInfo(double force, float m1, float m2, float d)
        {
            if (infoPanelText == null) return;
            // compared with the first example: 100 kg, 200 kg, 6 m
            double base_ = (double)m1 * m2 / 20000d;
            float dr = d / 6f;
            double di = 1d / (dr * dr);
            double total = base_ * di;

            string header;
            string hint = null;
            // A Preset topic whose guard fails (no question text, or a question label present)
            // falls to the default note.
            switch (_topic)
            {
                // without a question label the preset question is shown in the notes
                case Topic.Preset when !string.IsNullOrEmpty(_presetQuestion) && questionText == null:
                    // The question is passed as the middle part of Show, so it skips
                    // MultiLangText.Process.
                    header = "প্রশ্ন: ";
                    hint = _presetQuestion;
                    break;
                case Topic.Mass:
                    header = "ভর বাড়লে বল বাড়ে (F ∝ m<sub>1</sub>m<sub>2</sub>)। এখন দুই ভরের গুণফল প্রথম উদাহরণের " +
                             GravityInfoUi.Times(base_) + " গুণ।";
                    break;
                case Topic.Distance:
                    header = "দূরত্ব বাড়লে বল কমে (F ∝ 1/d<sup>2</sup>)। দূরত্ব " +
                             GravityInfoUi.Times(dr) + " গুণ হলে বল " + GravityInfoUi.Times(di) + " গুণ হয়।";
                    break;
                default:
                    header = "যেকোনো দুটি বস্তু একে অপরকে টানে। স্লাইডার নেড়ে দেখো বল কীভাবে বদলায়।";
                    break;
            }
            // The first colour tag opens in the header part and closes at the start of the tail,
            // so only the header and any question are tinted.
            GravityInfoUi.Show(infoPanelText, "<color=#7FE3FF>" + header,
                string.IsNullOrEmpty(hint) ? null : hint,
                "</color>\n" +
                "<b>মনে রাখো</b>\n" +
                "- F = G m<sub>1</sub>m<sub>2</sub> / d<sup>2</sup>\n" +
                "- G = 6.673×10<sup>-11</sup> N m<sup>2</sup> kg<sup>-2</sup> (খুব ছোট)\n" +
                "- একটি ভর দ্বিগুণ হলে বল দ্বিগুণ\n" +
                "- দূরত্ব দ্বিগুণ হলে বল ¼ গুণ\n" +
                "- দূরত্ব অর্ধেক হলে বল 4 গুণ\n" +
                "<color=#FFD166>100 kg, 200 kg, 6 m এর তুলনায় এখন বল " + GravityInfoUi.Times(total) + " গুণ</color>");
        }

        // ── Play / Reset ────────────────────────────────────────────────────
        private bool _playing;
        /// <summary>
        /// Radians. Body2 sits at this angle and body1 half a turn away.
        /// </summary>
        private float _orbitAngle;
        /// <summary>
        /// Position at the last Place, so moving the lab object re-lays out the bodies while
        /// paused.
        /// </summary>
        private Vector3 _lastCenter;
        private bool _layoutDirty = true;

        void TogglePlay() => _playing = !_playing;

        void ResetSim()
        {
            // Reset also stops playback and returns the bodies to their starting angle.
            _playing = false;
            _orbitAngle = 0f;
            _layoutDirty = true;
            Place();
        }

        void Update()
        {
            if (_playing)
            {
                // slower orbit at larger distance
                float n = baseOmega / Mathf.Pow(dSlider.value / 6f + 0.6f, 1.5f);
                _orbitAngle += n * Time.deltaTime;

                // orbit speed = loop pace: faster orbit => higher buzz (1.0 at base speed)
                Script.Audio.Sfx.Loop(global::SoundType.OrbitHum,
                    Mathf.Clamp(n / Mathf.Max(baseOmega, 0.0001f), 0.6f, 1.6f), 0.7f);
            }
            else
            {
                // nothing moved: skip the layout
                if (!_layoutDirty && transform.position == _lastCenter) return;
            }
            Place();
        }

        void Place()
        {
            // Without both bodies nothing is placed and _layoutDirty stays set.
            if (!body1 || !body2) return;
            _layoutDirty = false;
            _lastCenter = transform.position;

            float m1 = m1Slider.value, m2 = m2Slider.value, d = dSlider.value;

            // size follows mass
            float s1 = Mathf.Lerp(minBodyScale, maxBodyScale, Mathf.InverseLerp(10, 500, m1));
            float s2 = Mathf.Lerp(minBodyScale, maxBodyScale, Mathf.InverseLerp(10, 500, m2));
            body1.localScale = Vector3.one * s1;
            body2.localScale = Vector3.one * s2;

            // distance sets the gap between the bodies
            float sep = Mathf.Lerp(minSeparation, maxSeparation, Mathf.InverseLerp(1, 20, d));
            // Each radius is proportional to the other mass, so the heavier body orbits closer to
            // the centre. At d = 6, sep ≈ 4.21, giving r1 ≈ 2.81 and r2 ≈ 1.40 for 100 kg and 200
            // kg.
            float r1 = sep * m2 / (m1 + m2);   // centre of mass
            float r2 = sep * m1 / (m1 + m2);

            Vector3 c = transform.position;
            Vector3 p1 = c + new Vector3(Mathf.Cos(_orbitAngle + Mathf.PI), Mathf.Sin(_orbitAngle + Mathf.PI), 0) * r1;
            Vector3 p2 = c + new Vector3(Mathf.Cos(_orbitAngle), Mathf.Sin(_orbitAngle), 0) * r2;

            body1.position = p1;
            body2.position = p2;

            Vector3 dir = (p2 - p1).normalized;
            // The line is trimmed at each end by half of that body's scale.
            Vector3 lineStart = p1 + dir * (s1 * 0.5f);
            Vector3 lineEnd = p2 - dir * (s2 * 0.5f);
            if (distanceLine)
            {
                if (distanceLine.positionCount != 2) distanceLine.positionCount = 2;
                distanceLine.SetPosition(0, lineStart);
                distanceLine.SetPosition(1, lineEnd);
            }
            if (distanceLabel)
                Perf.SimUi.SetText(distanceLabel, $"d = {d.ToString("0.#")} m");
        }

        /// <summary>
        /// Splits x into a mantissa with dp decimals and a power of ten. Zero is handled first
        /// because Log10(0) is negative infinity.
        /// </summary>
        private static string Sci(double x, int dp = 3)
        {
            if (x == 0) return "0";
            // For 3.707e-8 the exponent is floor(-7.43) = -8, so the result is "3.707×10⁻⁸".
            int e = (int)System.Math.Floor(System.Math.Log10(System.Math.Abs(x)));
            string m = (x / System.Math.Pow(10, e)).ToString("0." + new string('0', dp));
            return m + "×10" + Sup(e);
        }
        private static string Sup(int n)
        {
            const string d = "⁰¹²³⁴⁵⁶⁷⁸⁹";
            string s = n < 0 ? "⁻" : "";
            // Maps each decimal digit of |n| to its superscript through d[c - '0'], after a
            // leading superscript minus for negative n.
            return System.Linq.Enumerable.Aggregate(Mathf.Abs(n).ToString(), s, (current, c) => current + d[c - '0']);
        }
    }
}
