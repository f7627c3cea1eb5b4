/*
 * Drives a Unity pressure demonstration. Three shapes share one force but have different contact
 * areas, and each sinks into a mud block by an amount proportional to P = F / A while a text card
 * shows the worked calculation. Awake measures the shapes and the mud from their renderer bounds,
 * then wires the mode buttons, slider and integer input field. A mode button hides every shape and
 * drops the chosen one, or all three, from above the mud. Force edits go through ApplyForce, which
 * re-targets the visible shapes and rebuilds the card, and Update eases each active shape toward
 * its target height every frame.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._TALTANOR.Scripts.Physics.Chapter5.New_Code
{
    /// <summary>
    /// Shape Transforms are used by HideAll, Drop and Update only after Awake has filled _shapes. A
    /// failed validation disables the component, so Update never runs on unset slots.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PressureSimulator : MonoBehaviour
    {
        // ============================================================
        //  INSPECTOR
        // ============================================================

        [Header("Scene Objects (drag from Hierarchy)")]
        [SerializeField] private Transform squareObject;
        [SerializeField] private Transform rectObject;
        [SerializeField] private Transform cylinderObject;
        /// <summary>
        /// The mud block's combined renderer bounds give the surface height, the floor, the
        /// horizontal span and the depth plane that shapes are placed on.
        /// </summary>
        [SerializeField] private Transform mudObject;

        [Header("Buttons (drag your 5 buttons — OnClick auto-wired)")]
        [SerializeField] private Button squareButton;   // ১ — বর্গাকার
        [SerializeField] private Button rectButton;     // ২ — আয়তাকার
        [SerializeField] private Button cylinderButton; // ৩ — বৃত্তাকার
        [SerializeField] private Button allButton;      // ৪ — একসাথে
        [SerializeField] private Button resetButton;    // ৫ — Reset

        [Header("UI (drag from your Canvas)")]
        [SerializeField] private Slider forceSlider;
        [SerializeField] private TMP_InputField forceInput;
        [SerializeField] private TMP_Text infoText;

        /// <summary>
        /// Tint for the selected mode button's target graphic; the other buttons revert to the
        /// colour captured at wiring time.
        /// </summary>
        [SerializeField] private Color activeButtonTint = new Color(1f, 0.62f, 0.11f);

        [Header("Physics Dimensions (formulas use these)")]
        [Min(0.01f)] [SerializeField] private float squareSide = 5f;   // a  (square)
        [Min(0.01f)] [SerializeField] private float rectLength = 20f;  // L  (rectangle)
        [Min(0.01f)] [SerializeField] private float rectWidth = 5f;    // B  (rectangle)
        [Min(0.01f)] [SerializeField] private float cylinderRadius = 2f; // r (cylinder)

        [Header("Force (N)")]
        [SerializeField] private float minForce = 100f;
        [SerializeField] private float maxForce = 2000f;
        /// <summary>
        /// SnapForce divides by this step, so it must be non-zero.
        /// </summary>
        [SerializeField] private float forceStep = 50f;
        [SerializeField] private float startForce = 500f;

        [Header("Sinking & Animation")]
        [Tooltip("Pressure (Pa) world-units of sinking")]
        [SerializeField] private float sinkFactor = 0.045f;
        /// <summary>
        /// Gap kept between a shape's sunk level and the mud floor; RestingY caps the sink at the
        /// mud height minus this value.
        /// </summary>
        [SerializeField] private float bottomMargin = 0.6f;
        /// <summary>
        /// A full drop starts this far above the mud surface, and HideAll parks the stored height
        /// here too.
        /// </summary>
        [SerializeField] private float dropHeight = 15f;
        [SerializeField] private float dropDuration = 1.2f;
        /// <summary>
        /// Shorter ease used when the force changes while shapes are already showing; it starts
        /// from their current height instead of re-dropping them.
        /// </summary>
        [SerializeField] private float liveAdjustDuration = 0.3f;

        // Mode 4 spread (0 = left edge ... 1 = right edge)
        [Range(0f, 1f)] [SerializeField] private float squareXFraction = 0.2f;
        [Range(0f, 1f)] [SerializeField] private float rectXFraction = 0.5f;
        [Range(0f, 1f)] [SerializeField] private float cylinderXFraction = 0.85f;

        [SerializeField] private Color squareColor = new Color(1f, 0.1f, 0.25f);
        [SerializeField] private Color rectColor = new Color(0.62f, 0.16f, 1f);
        [SerializeField] private Color cylinderColor = new Color(0.3f, 0.95f, 0.6f);

        // ============================================================
        //  RUNTIME DATA
        // ============================================================

        // 0 = square, 1 = rectangle, 2 = cylinder (button order)
        private Shape[] _shapes = new Shape[3];
        private Button[] _modeButtons;
        /// <summary>
        /// Original target-graphic colours of the four mode buttons, restored by HighlightButton; a
        /// slot keeps its default value when its button is missing.
        /// </summary>
        private Color[] _buttonBaseColors;

        /// <summary>
        /// Cached from the mud bounds in Awake and never refreshed, so moving or resizing the mud
        /// afterwards does not move the landing surface.
        /// </summary>
        private float _mudTopY;
        private float _mudBottomY;
        private float _mudMinX;
        private float _mudWidth;
        private float _mudZ;

        /// <summary>
        /// Current force in newtons; only Awake and ApplyForce write it, and every pressure is
        /// derived from it on demand.
        /// </summary>
        private float _force;

        /// <summary>
        /// Reused for every info card and cleared at the start of each build, so no new builder is
        /// allocated per rebuild.
        /// </summary>
        private readonly StringBuilder _sb = new StringBuilder(1536);

        /// <summary>
        /// None means no shape is shown; the other values line up with button indices 0..3 shifted
        /// by one.
        /// </summary>
        private enum Mode { None, Square, Rect, Cylinder, All }
        private Mode _mode = Mode.None;

        /// <summary>
        /// Raised only inside SyncUI, so listener callbacks that arrive while the UI is being
        /// written are ignored.
        /// </summary>
        private bool _suppressUiCallbacks;

        /// <summary>
        /// Pi is 3.14 rather than Mathf.PI so the stored area matches the "3.14 * r²" working shown
        /// on the card; a radius of 2 gives 12.56.
        /// </summary>
        private const float Pi = 3.14f;
        private const string WelcomeMsg = "<color=#27ae60><b>উপরের যেকোনো একটি বাটন চাপুন!</b></color>";

        /// <summary>
        /// Per-shape state. HalfHeight lifts the transform above the sunk level, Y is the current
        /// animated height, and FromY, ToY, T0 and Dur describe the ease in progress.
        /// </summary>
        private struct Shape
        {
            public Transform T;
            public float HalfHeight;
            public float Area;
            public string HexColor;
            public bool Active;
            public float Y, FromY, ToY, T0, Dur;
        }

        private void Awake()
        {
            // Returns before any Transform is used; a missing shape or mud reference leaves the
            // component disabled.
            if (!Validate()) { enabled = false; return; }

            _shapes[0] = MakeShape(squareObject, squareSide * squareSide, squareColor);
            _shapes[1] = MakeShape(rectObject, rectLength * rectWidth, rectColor);
            _shapes[2] = MakeShape(cylinderObject, Pi * cylinderRadius * cylinderRadius, cylinderColor);

            Bounds mudB = MeasureBounds(mudObject);
            _mudTopY = mudB.max.y;
            _mudBottomY = mudB.min.y;
            _mudMinX = mudB.min.x;
            _mudWidth = mudB.size.x;
            _mudZ = mudB.center.z;

            // Snapped so the slider and text start on the grid; for example, a startForce of 540
            // with step 50 becomes 550.
            _force = SnapForce(startForce);

            WireUI();
            WireButtons();
            // Every shape starts hidden and parked above the mud until a mode is chosen.
            HideAll();
            SetInfo(Utilities.TextRenderSystem.MultiLangText.Process(WelcomeMsg));
        }

        private void WireUI()
        {
            if (forceSlider != null)
            {
                // The range is set before the value, so the snapped start force is not clamped by
                // the slider's previous limits.
                forceSlider.minValue = minForce;
                forceSlider.maxValue = maxForce;
                forceSlider.SetValueWithoutNotify(_force);
                forceSlider.onValueChanged.AddListener(OnSliderChanged);
            }

            if (forceInput != null)
            {
                // The integer content type keeps the field to whole numbers, matching the F0 text
                // that is written back.
                forceInput.contentType = TMP_InputField.ContentType.IntegerNumber;
                forceInput.SetTextWithoutNotify(_force.ToString("F0"));
                forceInput.onValueChanged.AddListener(OnInputLiveChanged);
                forceInput.onEndEdit.AddListener(OnInputEndEdit);
            }
        }

        private void WireButtons()
        {
            _modeButtons = new Button[] { squareButton, rectButton, cylinderButton, allButton };
            _buttonBaseColors = new Color[4];
            for (int i = 0; i < 4; i++)
            {
                if (_modeButtons[i] == null) continue;

                // Captured before any highlight is applied, so it serves as the "off" colour; a
                // button without a target graphic records white.
                _buttonBaseColors[i] = _modeButtons[i].targetGraphic != null
                    ? _modeButtons[i].targetGraphic.color : Color.white;

                // A per-iteration copy is needed because the lambda would otherwise capture the
                // single loop variable, and every button would see its final value, 4.
                int index = i;
                _modeButtons[i].onClick.AddListener(() => OnModeButton(index));
            }

            if (resetButton != null) resetButton.onClick.AddListener(ResetSimulation);
        }

        private static Shape MakeShape(Transform t, float area, Color c)
        {
            // HalfHeight comes from world-space renderer bounds at Awake time, so it reflects the
            // object's scale and rotation at that moment.
            Bounds b = MeasureBounds(t);
            return new Shape
            {
                T = t,
                HalfHeight = b.size.y * 0.5f,
                Area = area,
                HexColor = "#" + ColorUtility.ToHtmlStringRGB(c),
            };
        }

        private static Bounds MeasureBounds(Transform t)
        {
            // Includes inactive children, so hidden parts still count; the combined box
            // encapsulates every renderer found.
            Renderer[] rends = t.GetComponentsInChildren<Renderer>(true);
            // With no renderer, a unit cube at the transform position is used, which gives a half
            // height of 0.5.
            if (rends.Length == 0) return new Bounds(t.position, Vector3.one);
            Bounds b = rends[0].bounds;
            for (int i = 1; i < rends.Length; i++) b.Encapsulate(rends[i].bounds);
            return b;
        }

        private bool Validate()
        {
            bool ok = true;
            // Each missing reference is logged separately before returning, so all problems show
            // up in one run.
            if (squareObject == null)
            {
                Debug.LogError("[PressureSimulator] Square Object (লাল কিউব) not assigned.", this);
                ok = false;
            }
            if (rectObject == null)
            {
                Debug.LogError("[PressureSimulator] Rect Object (বেগুনি তক্তা) not assigned.", this);
                ok = false;
            }
            if (cylinderObject == null)
            {
                Debug.LogError("[PressureSimulator] Cylinder Object (সবুজ পিলার) not assigned.", this);
                ok = false;
            }
            if (mudObject == null)
            {
                Debug.LogError("[PressureSimulator] Mud Object not assigned.", this);
                ok = false;
            }
            // Info text is optional because every display method checks it for null, so only a
            // warning is logged.
            if (infoText == null)
                Debug.LogWarning("[PressureSimulator] Info Text not assigned — ফর্মুলা দেখাবে না।", this);
            return ok;
        }

        private void OnModeButton(int index)
        {
            // Index 3 yields Mode.All; indices 0..2 select a single shape.
            Trigger((Mode)(index + 1));
            HighlightButton(index);
        }

        private void HighlightButton(int selected)
        {
            // Passing -1 matches no index, so every button returns to its base colour; missing
            // buttons or graphics are skipped.
            for (int i = 0; i < 4; i++)
            {
                if (_modeButtons[i] == null || _modeButtons[i].targetGraphic == null) continue;
                _modeButtons[i].targetGraphic.color = i == selected ? activeButtonTint : _buttonBaseColors[i];
            }
        }

        // Inspector-bindable wrappers (call with no args)
        public void ShowSquare() { Trigger(Mode.Square); HighlightButton(0); }
        public void ShowRect() { Trigger(Mode.Rect); HighlightButton(1); }
        public void ShowCylinder() { Trigger(Mode.Cylinder); HighlightButton(2); }
        public void ShowAll() { Trigger(Mode.All); HighlightButton(3); }

        public void ResetSimulation()
        {
            // Only the visuals and the card are reset; the current force and the slider and input
            // values are kept.
            _mode = Mode.None;
            HideAll();
            HighlightButton(-1);
            SetInfo(Utilities.TextRenderSystem.MultiLangText.Process(WelcomeMsg));
        }

        private void Trigger(Mode mode)
        {
            _mode = mode;
            // Hiding first clears shapes from the previous mode, then the non-smooth update
            // re-drops only the shapes this mode needs.
            HideAll();
            UpdateLiveSimulation(false);
        }

        // One shape -> its own formula card.
        // All -> the three-way comparison, side-by-side values in that card.
        private void UpdateLiveSimulation(bool smooth)
        {
            if (_mode == Mode.All)
            {
                Drop(0, XAt(squareXFraction), smooth);
                Drop(1, XAt(rectXFraction), smooth);
                Drop(2, XAt(cylinderXFraction), smooth);
                BuildCompareInfo();
                return;
            }

            if (_mode != Mode.None)
            {
                // Maps Square, Rect and Cylinder (1..3) to shape slots 0..2.
                int i = (int)_mode - 1;
                Drop(i, XAt(0.5f), smooth);
                BuildSingleInfo(i);
            }
        }

        /// <summary>
        /// Example: a mud min x of -10 and a width of 20 with fraction 0.2 gives x = -6.
        /// </summary>
        private float XAt(float fraction) { return _mudMinX + _mudWidth * fraction; }

        /// <summary>
        /// Area is fixed after Awake, so pressure scales linearly with force; for example, 1000 N
        /// on the rectangle's area of 100 gives 10 Pa.
        /// </summary>
        private float PressureOf(int i) { return _force / _shapes[i].Area; }

        private float RestingY(int i)
        {
            // With the defaults and 2000 N on the cylinder, P = 2000 / 12.56 ≈ 159.2 Pa and the
            // sink is about 7.2, capped if the mud is shallower than 7.2 plus bottomMargin.
            float sink = PressureOf(i) * sinkFactor;
            float maxSink = (_mudTopY - _mudBottomY) - bottomMargin;
            if (sink > maxSink) sink = maxSink;
            return _mudTopY - sink + _shapes[i].HalfHeight;
        }

        private void Drop(int i, float x, bool smooth)
        {
            // A ref is required because Shape is a struct; writing to a copy would lose the
            // animation fields set here.
            ref Shape s = ref _shapes[i];
            float aboveY = _mudTopY + dropHeight;

            s.Active = true;
            s.T.gameObject.SetActive(true);

            // A smooth update restarts the ease from wherever the shape currently is, so a force
            // change mid-animation continues without a jump.
            if (smooth)
            {
                s.FromY = s.Y;
                s.Dur = liveAdjustDuration;
            }
            else
            {
                // A full drop moves the stored height up to dropHeight above the mud before easing
                // down.
                s.Y = aboveY;
                s.FromY = aboveY;
                s.Dur = dropDuration;
            }

            s.ToY = RestingY(i);
            s.T0 = Time.time;
            // X and Z are set only here; Update changes only Y.
            s.T.position = new Vector3(x, s.Y, _mudZ);
        }

        private void HideAll()
        {
            for (int i = 0; i < 3; i++)
            {
                ref Shape s = ref _shapes[i];
                s.Active = false;
                s.T.gameObject.SetActive(false);
                // Keeps the stored height at the same start point a fresh drop would use.
                s.Y = _mudTopY + dropHeight;
            }
        }

        private void Update()
        {
            float now = Time.time;

            for (int i = 0; i < 3; i++)
            {
                ref Shape s = ref _shapes[i];
                if (!s.Active) continue;

                // T0 and Dur come from Drop; once the elapsed time passes Dur, the progress is
                // held at 1.
                float rawT = (now - s.T0) / s.Dur;
                if (rawT >= 1f)
                {
                    // Once settled, the shape is left alone so its transform is not rewritten
                    // every frame.
                    if (Mathf.Approximately(s.Y, s.ToY)) continue; // settled, stop touching it
                    rawT = 1f;
                }

                float u = 1f - rawT;
                // Cubic ease-out: at rawT 0.5, u = 0.5 and easedT = 1 - 0.125 = 0.875, so most of
                // the distance is covered early and the shape slows into the mud.
                float easedT = 1f - u * u * u;
                s.Y = s.FromY + (s.ToY - s.FromY) * easedT;

                // Only y is replaced, which preserves the x and z set in Drop.
                Vector3 p = s.T.position;
                p.y = s.Y;
                s.T.position = p;
            }
        }

        // ------------------------------------------------------------
        //  Force input controller — clamps to [minForce, maxForce]
        //  and snaps to the forceStep grid
        // ------------------------------------------------------------

        private float SnapForce(float v)
        {
            // With the defaults, 1234 / 50 = 24.68 rounds to 25, giving 1250; 60 snaps to 50 and
            // is then clamped up to 100.
            return Mathf.Clamp(Mathf.Round(v / forceStep) * forceStep, minForce, maxForce);
        }

        // drag — UI-only mirror
        private void OnSliderChanged(float v)
        {
            if (_suppressUiCallbacks) return;
            // The snapped value becomes the force and is mirrored to the text field; the slider is
            // not rewritten while it is being dragged.
            ApplyForce(SnapForce(v), syncSlider: false, syncInput: true);
        }

        // every keystroke — typed value wins only if already in bounds
        // (mid-typing partial values like "12" while minForce is 100
        // stay pending until the player finishes editing)
        private void OnInputLiveChanged(string text)
        {
            if (_suppressUiCallbacks) return;
            // In-range values apply at once without snapping; typing 730 applies 730 N until
            // end-edit snaps it to 750.
            if (float.TryParse(text, out float v) && v >= minForce && v <= maxForce)
                ApplyForce(v, syncSlider: true, syncInput: false);
        }

        // Enter / deselect — final clamp + step-snap (no-op if unchanged)
        private void OnInputEndEdit(string text)
        {
            if (_suppressUiCallbacks) return;
            // Empty or unparseable text falls back to the current force, which is then snapped
            // like any typed value.
            float v = float.TryParse(text, out float parsed) ? parsed : _force;
            ApplyForce(SnapForce(v), syncSlider: true, syncInput: true);
        }

        // Single source of truth: exact-equal early-out (kills the
        // Text<->Value feedback loop) + live simulation refresh.
        private void ApplyForce(float newForce, bool syncSlider, bool syncInput)
        {
            // A slider drag that snaps back to the same grid value, or ending an edit on an
            // already applied value, ends up here.
            if (Mathf.Approximately(newForce, _force))
            {
                // value unchanged -> still rewrite a clean input text
                if (syncInput) SyncUI(false, true);
                return;
            }

            _force = newForce;
            SyncUI(syncSlider, syncInput);

            // The smooth refresh moves the shown shapes from their current height to the new
            // resting height and rebuilds the card.
            if (_mode != Mode.None) UpdateLiveSimulation(true);
        }

        // Programmatic UI writes never re-fire our own listeners.
        private void SyncUI(bool slider, bool input)
        {
            _suppressUiCallbacks = true;
            if (slider && forceSlider != null) forceSlider.SetValueWithoutNotify(_force);
            // F0 writes whole newtons, so the field shows 730 for a force of 730.4.
            if (input && forceInput != null) forceInput.SetTextWithoutNotify(_force.ToString("F0"));
            _suppressUiCallbacks = false;
        }

        // ============================================================
        //  FORMULA / CALCULATION DISPLAY
        // ============================================================

        private void SetInfo(string s)
        {
            if (infoText != null) infoText.text = s;
        }

        // Comparison card — every value is the real one driving the scene,
        // all three side by side under the same (current) force.
        private void BuildCompareInfo()
        {
            if (infoText == null) return;
            _sb.Clear();

            // The force is formatted once and shared by all three lines.
            string f = _force.ToString("F0");
            _sb.Append("<b>একসাথে ৩টির তুলনা:</b> বল (F) = ").Append(f).Append(" N সবার জন্যই সমান।\n\n");

            // Lines are listed rectangle, square, cylinder; the verdict texts are fixed strings
            // that match this order for the default areas 100, 25 and 12.56.
            AppendCompareLine(1, "১. আয়তাকার", "A = L * B = ", rectLength + "*" + rectWidth, f, "(সবচেয়ে কম ডুবেছে)");
            AppendCompareLine(0, "২. বর্গাকার", "A = a<sup>2</sup> = ", squareSide + "*" + squareSide, f, "(মাঝারি ডুবেছে)");
            AppendCompareLine(2, "৩. বৃত্তাকার", "A = πr<sup>2</sup> = ", "3.14*" + cylinderRadius + "<sup>2</sup>", f, "(সবচেয়ে বেশি ডুবেছে)");

            infoText.text = Utilities.TextRenderSystem.MultiLangText.Process(_sb.ToString());
        }

        private void AppendCompareLine(int i, string label, string formula, string working, string f, string verdict)
        {
            ref Shape s = ref _shapes[i];
            // Area uses float's default formatting while pressure uses one decimal; at 500 N the
            // cylinder line shows 12.56 and 39.8 Pa.
            _sb.Append("<color=").Append(s.HexColor).Append('>')
               .Append(label).Append(" [ ")
               .Append(formula).Append(working).Append(" = <b>")
               .Append(s.Area).Append("</b> ] P = ")
               .Append(f).Append(" / ").Append(s.Area).Append(" = <b>")
               .Append(PressureOf(i).ToString("F1")).Append(" Pa</b></color> ")
               .Append(verdict).Append('\n');
        }

        private void BuildSingleInfo(int i)
        {
            if (infoText == null) return;
            _sb.Clear();

            ref Shape s = ref _shapes[i];
            // The name is chosen by slot index, so this choice and the switch below must follow
            // the 0/1/2 order in _shapes.
            string name = i == 0 ? "বর্গাকার বাক্স" : i == 1 ? "আয়তাকার তক্তা" : "বৃত্তাকার পিলার";

            _sb.Append("বস্তু: <color=").Append(s.HexColor).Append("><b>").Append(name).Append("</b></color>\n\n");

            _sb.Append("<color=#1abc9c><b>ধাপ ১: ক্ষেত্রফল নির্ণয়</b>\n");
            // The working lines print the current dimension fields next to the area stored in
            // Awake.
            switch (i)
            {
                case 0:
                    _sb.Append("ক্ষেত্রফল (A) = a * a = a<sup>2</sup>\n")
                       .Append("A = ").Append(squareSide).Append(" * ").Append(squareSide)
                       .Append(" = <b>").Append(s.Area).Append("</b>");
                    break;
                case 1:
                    _sb.Append("ক্ষেত্রফল (A) = দৈর্ঘ্য (L) * প্রস্থ (B)\n")
                       .Append("A = ").Append(rectLength).Append(" * ").Append(rectWidth)
                       .Append(" = <b>").Append(s.Area).Append("</b>");
                    break;
                default:
                    _sb.Append("ক্ষেত্রফল (A) = πr<sup>2</sup>  <size=80%>(π≈3.14)</size>\n")
                       .Append("A = 3.14 * ").Append(cylinderRadius).Append("<sup>2</sup>")
                       .Append("= <b>").Append(s.Area).Append("</b>");
                    break;
            }
            _sb.Append("</color>\n\n");

            // Step two reuses PressureOf, so the displayed pressure is the same value that drives
            // RestingY.
            _sb.Append("<color=#f1c40f><b>ধাপ ২: চাপ নির্ণয়</b>\n")
               .Append("চাপ (P) = বল (F) / ক্ষেত্রফল (A)\n")
               .Append(" P = ").Append(_force.ToString("F0")).Append(" / ").Append(s.Area).Append("\n")
               .Append("<b>P = ").Append(PressureOf(i).ToString("F1")).Append(" Pa</b></color>");

            infoText.text = Utilities.TextRenderSystem.MultiLangText.Process(_sb.ToString());
        }
    }
}
