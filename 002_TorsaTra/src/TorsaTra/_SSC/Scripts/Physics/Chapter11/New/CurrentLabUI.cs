/*
 * Drives a Unity lab view for electric-current problems. It owns the UI rows, popup, text panels,
 * camera orbit and click picking, and redraws either one shared 3D circuit scene or a conductor
 * scene from plain view structs. The dropdown switches between the objects in problems.
 * ShowProblem clears every callback, row and label and restores the home poses recorded in Awake,
 * then enables the chosen problem. A problem fills rows with SetRow, assigns the public Action
 * callbacks, and passes an OhmView, SeriesView or ConductorView to ShowOhm, ShowSeries or
 * ShowConductor, which position meters, resistors, labels and pooled electrons. Pointer input runs
 * from Update through HandlePointer into Orbit, Zoom or Click, and Click turns a raycast hit into
 * one of the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using StandaloneInputModule = UnityEngine.EventSystems.StandaloneInputModule;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11.New
{
    /// <summary>
    /// Electric-current lab view: one shared circuit scene and a conductor scene.
    ///
    /// Camera: drag the empty scene to orbit, scroll to zoom. Click any object
    /// (bulb, resistor, tap dot, fuse, switch) to fire its callback.
    /// </summary>
    public class CurrentLabUI : MonoBehaviour
    {
        /// <summary>Float -> string in the invariant (dot-decimal) culture.</summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Value as TMP markup; outside 0.01 … 99999 it switches to scientific form:
        /// speed of light prints as "3 × 10<sup>8</sup>".</summary>
        public static string Num(double v)
        {
            // Picks the exponent e as the floor of log10|v|. When e is between -2 and 4, the value
            // is rounded to 3 - e decimals and printed plainly: 123.456 has e = 2, so one decimal
            // gives "123.5". Otherwise the mantissa v / 10^e is printed with up to two decimals:
            // 0.005 has e = -3 and mantissa 5, giving "5 × 10<sup>-3</sup>". Zero returns early
            // because log10 of zero is negative infinity.
            if (v == 0) return "0";
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 4) return Math.Round(v, Math.Max(0, 3 - e)).ToString("0.#####", Inv);
            double m = v / Math.Pow(10, e);
            // A mantissa that rounds to 10 would print as "10 × 10^e", so the exponent is raised
            // instead: 9.996e5 has mantissa 9.996, which rounds to 10.00, so e becomes 6 and the
            // mantissa 0.9996 prints as "1".
            if (Math.Abs(Math.Round(m, 2)) >= 10) { e++; m = v / Math.Pow(10, e); }
            return m.ToString("0.##", Inv) + " × 10<sup>" + e + "</sup>";
        }

        /// <summary>Value Num prints as TeX for the TEXDraw texts (solution, answer):
        /// speed of light becomes "3\times 10^{8}". Mirrors Num — same thresholds —
        /// and Num stays for the TMP world labels.</summary>
        public static string Tex(double v)
        {
            // Follows the same branches and rounding as Num step for step, so both renderings of
            // one value agree. Only the exponent syntax differs: TeX \times with the exponent in
            // braces instead of TMP sup tags.
            if (v == 0) return "0";
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 4) return Math.Round(v, Math.Max(0, 3 - e)).ToString("0.#####", Inv);
            double m = v / Math.Pow(10, e);
            if (Math.Abs(Math.Round(m, 2)) >= 10) { e++; m = v / Math.Pow(10, e); }
            return m.ToString("0.##", Inv) + " \\times 10^{" + e + "}";
        }

        /// <summary>Text the float input field shows — plain decimal in the usual range,
        /// e-notation only for very small or very large values.</summary>
        private static string InputText(float v)
        {
            // In the plain range at most three decimals are kept, so 2.34567 shows as "2.346".
            // Outside it the 0.###e+0 pattern gives "5e-4" for 0.0005 or "2.5e+5" for 250000,
            // which OnInput reads back because it parses with NumberStyles.Float.
            float a = Mathf.Abs(v);
            if (a == 0) return "0";
            if (a >= 0.001f && a < 100000) return v.ToString("0.###", Inv);
            return v.ToString("0.###e+0", Inv);
        }

        [Serializable]
        public class ResistorParts
        {
            /// <summary>
            /// Activation, position and x scale of a resistor are all driven through this
            /// transform, and Awake records its home pose; body and bands are hidden and stretched
            /// with it.
            /// </summary>
            public Transform root;                 // one whole resistor
            public Renderer body;
            /// <summary>
            /// BandsFor returns four colours, matched to these renderers by index; null entries are
            /// skipped.
            /// </summary>
            public Renderer[] bands = new Renderer[4];  // four colour rings — re-tinted per value
            public TMP_Text valueLabel;                 // resistance
            public TMP_Text dropLabel;                  // voltage drop
        }

        /// <summary>
        /// The integer values index both wireColliders and ammeterPoints, so those inspector arrays
        /// must follow this order; Click casts a matching collider's index back to WirePos.
        /// </summary>
        public enum WirePos
        {
            Left = 0,
            Right = 1,
            TopLeft = 2,
            TopRight = 3,
            BottomLeft = 4,
            BottomRight = 5,
        }

        /// <summary>
        /// Exactly one problem object is active at a time: ShowProblem deactivates all, then
        /// activates the entry whose index matches the dropdown value.
        /// </summary>
        [Header("Problems (Dropdown index = list index)")]
        public GameObject[] problems;
        public TMP_Dropdown dropdown;

        [Header("Texts")]
        public TextMeshProUGUI questionText;
        public TextMeshProUGUI givenText;
        public TextMeshProUGUI resultText;
        public TextMeshProUGUI stateText;
        public TextMeshProUGUI hintText;
        /// <summary>
        /// These TEXDraw fields take TeX strings as given, without MultiLangText processing; Tex
        /// produces numbers in that syntax.
        /// </summary>
        public TEXDraw solutionText;
        public TEXDraw answerText;

        [Header("Graph")]
        public CurrentGraph graph;

        [Header("Buttons")]
        public Button playButton;
        public Button resetButton;
        public Button addResistorButton;
        public Button removeResistorButton;

        /// <summary>
        /// One popup serves every clicked object. It edits whichever row index OpenPopup received,
        /// reusing that row's slider range, step and callback.
        /// </summary>
        [Header("Popup (ক্লিক করা জিনিসের মান বদলানো)")]
        public RectTransform popupPanel;
        public TextMeshProUGUI popupTitle;
        public TextMeshProUGUI popupValue;
        public Button popupMinus;
        public Button popupPlus;
        public Button popupDelete;
        public Button popupClose;
        /// <summary>
        /// When true, OpenPopup moves the panel to the mouse position in screen pixels plus
        /// popupOffset; otherwise the panel keeps its authored position.
        /// </summary>
        public bool popupFollowMouse = true;
        public Vector2 popupOffset = new Vector2(0, -90);

        [Header("Rows (0 থেকে 4, উপর থেকে নিচে)")]
        public TextMeshProUGUI[] rowLabels = new TextMeshProUGUI[5];
        public TMP_InputField[] rowInputs = new TMP_InputField[5];
        public Slider[] rowSliders = new Slider[5];
        /// <summary>
        /// Per-row change callback. It is set to null whenever a row is hidden or rewritten, and a
        /// null entry makes slider, input and nudge edits update the display without notifying
        /// anyone.
        /// </summary>
        private readonly Action<float>[] _rowChanged = new Action<float>[5];
        /// <summary>
        /// Snap step per row; zero or less leaves slider values unsnapped and makes NudgeRow step
        /// by 1.
        /// </summary>
        private readonly float[] _rowStep = new float[5];

        [Header("Camera (টেনে ঘোরাও, স্ক্রলে জুম)")]
        public Camera sceneCamera;
        public Transform orbitTarget;
        public bool enableOrbit = true;
        public float orbitSpeed = 0.25f;
        public float zoomSpeed = 2f;
        /// <summary>
        /// Zoom clamps the camera-to-target distance to this range; Orbit clamps the intended angle
        /// from world up to minPolar..maxPolar degrees.
        /// </summary>
        public float minDistance = 5f, maxDistance = 20f;
        public float minPolar = 15f, maxPolar = 85f;
        /// <summary>
        /// Pixels the pointer must travel from the press point before a press becomes a drag;
        /// smaller movements end as a click on release.
        /// </summary>
        public float dragThreshold = 8f;
        public float clickDistance = 200f;

        [Header("Scene Roots")]
        public GameObject circuitRoot;
        public GameObject conductorRoot;

        [Header("Circuit — Battery & Switch")]
        public Transform battery;
        public Transform switchRoot;
        public Transform switchLever;
        public Renderer switchKnob;
        public float switchOpenAngle = 40f;

        [Header("Circuit — Fuse")]
        public Transform fuseRoot;
        public Renderer fuseWire;
        public GameObject fuseBroken;
        public GameObject fuseSparks;
        public GameObject fuseBypass;

        [Header("Circuit — Bulb")]
        public Transform bulbRoot;
        public Renderer bulbGlass;
        public Renderer bulbFilament;
        public Light bulbLight;
        public Transform bulbHalo;
        public float bulbMaxIntensity = 3f;
        /// <summary>
        /// Current at which the brightness fraction reaches 1; ShowOhm divides by this, never by
        /// less than 0.1.
        /// </summary>
        public float bulbFullCurrent = 10;     // A that makes it glow at full

        public ResistorParts[] resistors = new ResistorParts[4];
        /// <summary>
        /// Also the divisor that turns ResistorLength into an x scale factor of the resistor's home
        /// scale.
        /// </summary>
        public float resistorBaseLength = 1.4f; // one resistor at full size

        [Header("Circuit — Top Wire (রোধ ও বিন্দু এর উপর বসে)")]
        public Transform topLeft;
        public Transform topRight;
        /// <summary>
        /// ShowSeries shows count + 1 of these: one at each end of the chain and one between each
        /// pair of resistors, lettered A, B, C… by index.
        /// </summary>
        public Transform[] nodes = new Transform[5];
        public TMP_Text[] nodeLabels = new TMP_Text[5];

        [Header("Circuit — Meters")]
        public Transform ammeter;           // moved to the picked wire
        public Transform ammeterNeedle;
        public Transform voltmeter;
        public Transform voltNeedle;
        public LineRenderer voltLeadLeft;
        public LineRenderer voltLeadRight;
        /// <summary>
        /// Indexed by WirePos; a missing entry leaves the ammeter where it already is.
        /// </summary>
        public Transform[] ammeterPoints = new Transform[6]; // exact model spots
        public Transform ohmProbeLeft;
        public Transform ohmProbeRight;
        public Collider[] wireColliders = new Collider[6];
        public float leadOffset = 0.4f;
        public float leadHeight = 0.25f;
        public Vector3 needleAxis = Vector3.forward;
        /// <summary>
        /// The needle swings from +needleAngle at zero reading to -needleAngle at full scale, about
        /// needleAxis and relative to its home rotation.
        /// </summary>
        public float needleAngle = 55f;     // each direction

        [Header("Circuit — Flow")]
        public Transform[] circuitPath;
        public GameObject electronPrefab;
        public Transform flowArrow;

        [Header("Conductor (চার্জ ও ইলেকট্রন সমস্যা)")]
        public Transform conductorStart;
        public Transform conductorEnd;
        public Transform crossSection;
        public Renderer crossSectionRenderer;
        public Transform clockHand;
        public float conductorRadius = 0.75f;
        public Vector3 clockAxis = Vector3.up;

        [Header("World Labels")]
        public TMP_Text batteryLabel;
        public TMP_Text switchLabel;
        public TMP_Text fuseLabel;
        public TMP_Text componentLabel;
        public TMP_Text ammeterLabel;
        public TMP_Text voltLabel;
        public TMP_Text totalLabel;
        public TMP_Text chargeLabel;
        public TMP_Text timeLabel;
        public Vector3 meterLabelOffset = new Vector3(0, 1f, 0);
        public Vector3 resistorLabelOffset = new Vector3(0, 0.6f, 0);
        public Vector3 dropLabelOffset = new Vector3(0, 0f, 0.6f);
        public Vector3 nodeLabelOffset = new Vector3(0, 0.7f, 0);

        [Header("Colors")]
        public Color onColor = new Color(0.25f, 0.84f, 0.77f);
        public Color offColor = new Color(1f, 0.37f, 0.47f);
        public Color probeColor = new Color(0.71f, 0.61f, 1f);
        public Color nodeColor = new Color(0.86f, 0.91f, 0.97f);
        public Color selectColor = Color.white;
        public Color resistorBodyColor = new Color(0.85f, 0.76f, 0.6f);
        public Color fuseGlowColor = new Color(1f, 0.63f, 0.13f);
        public Color bulbGlowColor = new Color(1f, 0.84f, 0.43f);
        /// <summary>
        /// Shader property names written through the property block; Tint also writes _Color so
        /// shaders using that name pick up the same colour.
        /// </summary>
        public string colorProperty = "_BaseColor";
        public string emissionProperty = "_EmissionColor";

        public Color electronColor = new Color(0.18f, 0.7f, 1f);
        public Color electronFlashColor = Color.white;
        public Color sectionColor = new Color(1f, 0.78f, 0.34f);

        // -- callbacks --
        public Action onPlay, onReset, onSwitch, onFuse, onBattery, onBulb, onAdd, onRemove;
        /// <summary>
        /// ShowProblem sets every callback to null, so only callbacks assigned after the latest
        /// ShowProblem call are invoked; every invocation is null-checked.
        /// </summary>
        public Action<int> onResistor;              // clicked resistor index
        public Action<int> onNode;                  // clicked node index
        public Action<WirePos> onWire;              // clicked exact connection point

        private const int RowCount = 5;
        /// <summary>
        /// Pool sizes fixed at Awake; _condOffsets gets one lane per conductor electron, so its
        /// count matches ConductorElectrons.
        /// </summary>
        private const int CircuitElectrons = 24;
        private const int ConductorElectrons = 60;

        /// <summary>
        /// Home pose of each movable transform, filled once in Awake: world position, local scale
        /// and local rotation. ResetLayout restores from these, and the Show methods scale or
        /// rotate relative to them, so any transform looked up here must be in Awake's list.
        /// </summary>
        private readonly Dictionary<Transform, Vector3> _baseScale = new Dictionary<Transform, Vector3>();
        private readonly Dictionary<Transform, Vector3> _basePos = new Dictionary<Transform, Vector3>();
        private readonly Dictionary<Transform, Quaternion> _baseRot = new Dictionary<Transform, Quaternion>();
        private readonly List<Transform> _electrons = new List<Transform>();
        private readonly List<Transform> _condElectrons = new List<Transform>();
        private readonly List<Vector2> _condOffsets = new List<Vector2>();
        private readonly List<Vector3> _path = new List<Vector3>();
        /// <summary>
        /// Scratch list reused by Tint; GetComponentsInChildren replaces its contents on each call.
        /// </summary>
        private readonly List<Renderer> _renderers = new List<Renderer>();
        /// <summary>
        /// One property block shared by Tint and Emit. Each reads the renderer's current block
        /// before setting colours, so a colour from one survives the other.
        /// </summary>
        private MaterialPropertyBlock _mpb;
        private Vector3 _electronScale = Vector3.one;
        /// <summary>
        /// -1 means no popup is open; RefreshPopup and the plus and minus buttons read this.
        /// </summary>
        private int _popupRow = -1;
        private string _popupUnit = "";
        private Action _popupDelete;

        public int PopupRow => _popupRow;

        // --------------------------------------------------------------- lifecycle
        private void Awake()
        {
            _mpb = new MaterialPropertyBlock();

            // remember every transform we may move, hide or scale, with its home pose
            List<Transform> all = new List<Transform>
            {
                switchLever, ammeter, voltmeter, ammeterNeedle, voltNeedle, clockHand,
                flowArrow, bulbHalo,
            };
            // Resistor roots and nodes are recorded along with the fixed parts, so ResetLayout can
            // undo the moving and stretching done by ShowOhm and ShowSeries.
            foreach (ResistorParts r in resistors)
                if (r != null && r.root) all.Add(r.root);
            foreach (Transform n in nodes) if (n) all.Add(n);
            foreach (Transform t in all)
            {
                // Null entries are skipped, and a transform listed twice keeps its first recorded
                // pose.
                if (!t || _basePos.ContainsKey(t)) continue;
                _basePos[t] = t.position; _baseScale[t] = t.localScale; _baseRot[t] = t.localRotation;
            }
            if (electronPrefab)
            {
                // The prefab's own scale is kept so ShowConductor can enlarge a flashing electron
                // by 1.7 and return the others to it. Each pool is parented to this object when
                // its scene root is missing.
                _electronScale = electronPrefab.transform.localScale;
                Pool(electronPrefab, CircuitElectrons, circuitRoot ? circuitRoot.transform : transform, _electrons);
                Pool(electronPrefab, ConductorElectrons, conductorRoot ? conductorRoot.transform : transform, _condElectrons);
            }
            // conductor electrons spread over the cross-section — each keeps its own
            // lane, so the crowd is uniform instead of clumping on one track
            for (int i = 0; i < ConductorElectrons; i++)
            {
                // The angle advances 2.399 radians per lane and wraps, so consecutive lanes land
                // far apart. The radius is the square root of the fractional part of i × 0.618,
                // which spreads lanes evenly over the disc's area instead of crowding its centre.
                // Lane 0 sits on the axis; lane 1 is at angle 2.399 with radius about 0.786.
                // Offsets stay inside the unit disc and are scaled by conductorRadius later.
                float a = i * 2.399f % (Mathf.PI * 2);
                float r = Mathf.Sqrt(i * 0.618f % 1f);
                _condOffsets.Add(new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r));
            }

            for (int i = 0; i < RowCount; i++)
            {
                // k is a fresh variable per iteration, so each listener captures its own row index
                // rather than the shared loop counter.
                int k = i;
                if (rowSliders[k]) rowSliders[k].onValueChanged.AddListener(v => OnSlider(k, v));
                if (rowInputs[k]) rowInputs[k].onEndEdit.AddListener(s => OnInput(k, s));
            }
            // Each main button closes the popup before raising its callback, so no popup tied to
            // the previous state is left open.
            if (playButton) playButton.onClick.AddListener(() => { ClosePopup(); onPlay?.Invoke(); });
            if (resetButton) resetButton.onClick.AddListener(() => { ClosePopup(); onReset?.Invoke(); });
            if (addResistorButton) addResistorButton.onClick.AddListener(() => { ClosePopup(); onAdd?.Invoke(); });
            if (removeResistorButton) removeResistorButton.onClick.AddListener(() => { ClosePopup(); onRemove?.Invoke(); });
            if (popupMinus) popupMinus.onClick.AddListener(() => NudgeRow(_popupRow, -1));
            if (popupPlus) popupPlus.onClick.AddListener(() => NudgeRow(_popupRow, 1));
            // The delete action is copied before ClosePopup clears _popupDelete, so it still runs
            // after the panel hides.
            if (popupDelete) popupDelete.onClick.AddListener(() => { var d = _popupDelete; ClosePopup(); d?.Invoke(); });
            if (popupClose) popupClose.onClick.AddListener(ClosePopup);
            if (dropdown) dropdown.onValueChanged.AddListener(ShowProblem);
        }

        private void Start()
        {
            // The first problem follows the dropdown's current value, or index 0 when there is no
            // dropdown.
            ClosePopup();
            ShowProblem(dropdown ? dropdown.value : 0);
        }

        private void Update() => HandlePointer();

        private static void Pool(GameObject prefab, int count, Transform parent, List<Transform> list)
        {
            // Instances start inactive; Flow and ShowConductor activate them when drawing, and
            // HideAll deactivates them again.
            for (int i = 0; i < count; i++)
            {
                Transform t = Instantiate(prefab, parent).transform;
                t.gameObject.SetActive(false);
                list.Add(t);
            }
        }

        // ------------------------------------------------------------- problems
        /// <summary>Switch problem, legend rows, callbacks and popup.</summary>
        public void ShowProblem(int index)
        {
            // Deactivates every problem, drops callbacks and rows, hides the resistor buttons and
            // popup, and resets the shared scene before activating the chosen problem. An
            // out-of-range index leaves no problem active, but the scene is still reset.
            for (int i = 0; i < problems.Length; i++)
                if (problems[i]) problems[i].SetActive(false);
            onPlay = onReset = onSwitch = onFuse = onBattery = onBulb = onAdd = onRemove = null;
            onResistor = null; onNode = null; onWire = null;
            for (int i = 0; i < RowCount; i++) HideRow(i);
            ShowAddRemove(false, false, false);
            ClosePopup();

            ResetLayout();                          // one shared scene: back to its home pose first
            if (index >= 0 && index < problems.Length && problems[index])
                problems[index].SetActive(true);
        }

        public void ResetLayout()
        {
            // put every stacked component back where it belongs
            foreach (KeyValuePair<Transform, Vector3> kv in _basePos)
            {
                // Skips transforms destroyed since Awake, which Unity's bool test treats as null.
                if (!kv.Key) continue;
                kv.Key.position = kv.Value;
                kv.Key.localScale = _baseScale[kv.Key];
                kv.Key.localRotation = _baseRot[kv.Key];
            }
            // Electrons and all world labels are cleared too, so nothing drawn for the previous
            // problem remains until the next Show call.
            HideAll(_electrons);
            HideAll(_condElectrons);
            foreach (TMP_Text t in new[] { batteryLabel, switchLabel, fuseLabel, componentLabel,
                                          ammeterLabel, voltLabel, totalLabel, chargeLabel, timeLabel })
                SetText(t, "");
            foreach (TMP_Text t in nodeLabels) SetText(t, "");
            foreach (ResistorParts r in resistors)
                if (r != null) { SetText(r.valueLabel, ""); SetText(r.dropLabel, ""); }
            SetText(stateText, "");
            if (graph) graph.Clear();
        }

        /// <summary>The two problem families use different scenes.</summary>
        public void UseCircuitScene()
        {
            if (circuitRoot) circuitRoot.SetActive(true);
            if (conductorRoot) conductorRoot.SetActive(false);
        }

        public void UseConductorScene()
        {
            if (circuitRoot) circuitRoot.SetActive(false);
            if (conductorRoot) conductorRoot.SetActive(true);
        }

        // -------------------------------------------------------------- rows
        /// <summary>Shows row <paramref name="i"/> and keeps the callback for slider + input.
        /// onChange(value in the row's own unit: A, V, Ω, s or C).</summary>
        public void SetRow(int i, string label, float min, float max, float step, float value, Action<float> onChange)
        {
            // Out-of-range indices are ignored. The callback is detached while the range, value
            // and input text are written and reattached last, so configuring a row never reports a
            // change. The slider is forced to continuous values because OnSlider snaps to
            // _rowStep.
            if (i < 0 || i >= RowCount) return;
            SetRowVisible(i, true);
            _rowChanged[i] = null;                  // silent while the values are (re)written
            _rowStep[i] = step;
            if (rowLabels[i]) rowLabels[i].text = MultiLangText.Process(label);
            if (rowSliders[i])
            {
                rowSliders[i].wholeNumbers = false;
                rowSliders[i].minValue = min;
                rowSliders[i].maxValue = max;
                rowSliders[i].SetValueWithoutNotify(value);
            }
            if (rowInputs[i]) rowInputs[i].SetTextWithoutNotify(InputText(value));
            _rowChanged[i] = onChange;
        }

        public void HideRow(int i)
        {
            if (i < 0 || i >= RowCount) return;
            _rowChanged[i] = null;
            SetRowVisible(i, false);
        }

        /// <summary>Row value changed from the code; never fires the callback.</summary>
        public void SetRowValue(int i, float value)
        {
            // For values pushed by a problem rather than the player; RefreshPopup redraws
            // whichever row the popup shows.
            if (i < 0 || i >= RowCount) return;
            if (rowSliders[i]) rowSliders[i].SetValueWithoutNotify(value);
            if (rowInputs[i]) rowInputs[i].SetTextWithoutNotify(InputText(value));
            RefreshPopup();
        }

        /// <summary>+/- pressed — nudge the row by one step and notify.</summary>
        public void NudgeRow(int i, int dir)
        {
            // Does nothing without a slider or callback, which covers hidden rows. The value moves
            // one step and is rounded to a whole multiple of the step before clamping: 2.3 with
            // step 0.5 and dir +1 gives 2.8 / 0.5 = 5.6, rounded to 6, so 3.0. Unlike SetRowValue,
            // this invokes the callback.
            if (i < 0 || i >= RowCount || !rowSliders[i] || _rowChanged[i] == null) return;
            Slider s = rowSliders[i];
            float step = _rowStep[i] > 0 ? _rowStep[i] : 1f;
            float v = Mathf.Clamp(Mathf.Round((s.value + dir * step) / step) * step, s.minValue, s.maxValue);
            s.SetValueWithoutNotify(v);
            if (rowInputs[i]) rowInputs[i].SetTextWithoutNotify(InputText(v));
            _rowChanged[i]?.Invoke(v);
            RefreshPopup();
        }

        private void SetRowVisible(int i, bool on)
        {
            if (rowLabels[i]) rowLabels[i].gameObject.SetActive(on);
            // Input and slider are hidden through their parent when they have one, so each row's
            // wrapper disappears with them.
            if (rowInputs[i]) (rowInputs[i].transform.parent ? rowInputs[i].transform.parent : rowInputs[i].transform).gameObject.SetActive(on);
            if (rowSliders[i]) (rowSliders[i].transform.parent ? rowSliders[i].transform.parent : rowSliders[i].transform).gameObject.SetActive(on);
        }

        private void OnSlider(int i, float v)
        {
            // Snaps the dragged value to the row step and writes it back without notifying: 0.437
            // with step 0.1 gives round(4.37) = 4, so 0.4. The input mirrors the snapped value,
            // and the callback receives it.
            if (_rowStep[i] > 0) v = Mathf.Round(v / _rowStep[i]) * _rowStep[i];
            rowSliders[i].SetValueWithoutNotify(v);
            if (rowInputs[i]) rowInputs[i].SetTextWithoutNotify(InputText(v));
            _rowChanged[i]?.Invoke(v);
            RefreshPopup();
        }

        /// <summary>End-edit on the input; a plain number or scientific form both work.
        /// Anything unparsable or non-positive is ignored (these rows are all > 0).</summary>
        private void OnInput(int i, string text)
        {
            // Invariant culture with NumberStyles.Float accepts "1.5e-3" and "0.0015" alike. The
            // value is clamped to the slider range and the text rewritten, so typing 500 into a
            // row whose maximum is 100 shows and reports 100. Rejected text is left in the field
            // as typed.
            if (!float.TryParse(text, NumberStyles.Float, Inv, out float v) || v <= 0) return;
            if (rowSliders[i])
            {
                v = Mathf.Clamp(v, rowSliders[i].minValue, rowSliders[i].maxValue);
                rowSliders[i].SetValueWithoutNotify(v);
            }
            if (rowInputs[i]) rowInputs[i].SetTextWithoutNotify(InputText(v));
            _rowChanged[i]?.Invoke(v);
            RefreshPopup();
        }

        /// <summary>+ / - resistor buttons. Hide them with visible=false.</summary>
        public void ShowAddRemove(bool visible, bool canAdd, bool canRemove)
        {
            // visible shows or hides both buttons together, while canAdd and canRemove only set
            // whether each can be pressed.
            if (addResistorButton) { addResistorButton.gameObject.SetActive(visible); addResistorButton.interactable = canAdd; }
            if (removeResistorButton) { removeResistorButton.gameObject.SetActive(visible); removeResistorButton.interactable = canRemove; }
        }

        // --------------------------------------------------------------- text
        public void SetTexts(string question, string given, string solutionTex, string answerTex)
        {
            // Question and given texts go through MultiLangText.Process; solution and answer are
            // TeX for TEXDraw and are assigned unchanged.
            if (questionText) questionText.text = MultiLangText.Process(question);
            if (givenText) givenText.text = MultiLangText.Process(given);
            if (solutionText) solutionText.text = solutionTex;
            if (answerText) answerText.text = answerTex;
        }
        public void SetResult(string text) => SetText(resultText, text);
        public void SetHint(string text) => SetText(hintText, text);

        public void SetText(TMP_Text t, string text)
        {
            // Null targets are ignored. The processed string is compared with the current text, so
            // repeated per-frame calls with unchanged content skip the assignment.
            if (!t) return;
            // localise + style every string we put on screen
            string s = MultiLangText.Process(text);
            if (t.text != s) t.text = s;
        }

        private void PlaceLabel(TMP_Text t, Vector3 pos, string text)
        {
            if (!t) return;
            // Moves the label in world space before setting its text; callers pass an anchor
            // position plus one of the label offset fields.
            t.transform.position = pos;
            SetText(t, text);
        }

        // ------------------------------------------------------------- popup
        /// <summary>Opens the shared popup. onDelete, when given, shows the delete button.</summary>
        public void OpenPopup(string title, int row, string unit, Action onDelete = null)
        {
            // Without a panel nothing is recorded, so _popupRow stays -1 and the plus and minus
            // buttons do nothing. The delete button appears only when onDelete is given.
            if (!popupPanel) return;
            _popupRow = row;
            _popupUnit = unit;
            _popupDelete = onDelete;
            popupPanel.gameObject.SetActive(true);
            if (popupTitle) popupTitle.text = MultiLangText.Process(title);
            if (popupDelete) popupDelete.gameObject.SetActive(onDelete != null);
            if (popupFollowMouse) popupPanel.position = Input.mousePosition + (Vector3)popupOffset;
            RefreshPopup();
        }

        public void RefreshPopup()
        {
            // Shows the row's current slider value in input-field format, followed by the unit
            // stored by OpenPopup.
            if (_popupRow < 0 || !popupValue || !rowSliders[_popupRow]) return;
            popupValue.text = MultiLangText.Process(InputText(rowSliders[_popupRow].value) + " " + _popupUnit);
        }

        public void ClosePopup()
        {
            // Resetting _popupRow also stops the plus and minus buttons and RefreshPopup from
            // acting on a stale row.
            _popupRow = -1;
            _popupDelete = null;
            if (popupPanel) popupPanel.gameObject.SetActive(false);
        }

        // --------------------------------------------------------- pointer
        /// <summary>Drag anywhere over empty space to orbit, scroll to zoom,
        /// and a click on any scene object opens what that object is.</summary>
        private void HandlePointer()
        {
            if (!sceneCamera) return;
            // The over-UI test is taken once per frame. A press that starts on UI is never a scene
            // press, so dragging a slider does not orbit the camera, and scrolling over UI does
            // not zoom.
            bool overUi = EventSystem.current && EventSystem.current.IsPointerOverGameObject();

            if (Input.GetMouseButtonDown(0))
            {
                // _down stays at the press point for the drag threshold, while _last follows the
                // pointer so Orbit gets per-frame deltas.
                _pressed = !overUi;
                _dragging = false;
                _down = Input.mousePosition;
                _last = _down;
            }
            if (_pressed && Input.GetMouseButton(0))
            {
                Vector3 now = Input.mousePosition;
                // Once movement passes dragThreshold, the press stays a drag until release, even
                // if the pointer returns to its start.
                if (!_dragging && Vector3.Distance(now, _down) > dragThreshold) _dragging = true;
                if (_dragging && enableOrbit) Orbit(now - _last);
                _last = now;
            }
            if (_pressed && Input.GetMouseButtonUp(0))
            {
                _pressed = false;
                // Only a release that never became a drag counts as a click, and only when the
                // press began off UI.
                if (!_dragging) Click(Input.mousePosition);
            }

            float scroll = Input.mouseScrollDelta.y;
            if (enableOrbit && !overUi && Mathf.Abs(scroll) > 0.01f) Zoom(scroll);
        }

        private Vector3 _down, _last;
        private bool _pressed, _dragging;

        /// <summary>
        /// Falls back to the world origin when no orbit target is set.
        /// </summary>
        private Vector3 Target => orbitTarget ? orbitTarget.position : Vector3.zero;

        /// <summary>Horizontal drag = around, vertical drag = up/down (polar clamped).
        /// So the player can go over the top of the circuit for items on the far side.</summary>
        private void Orbit(Vector3 delta)
        {
            // First yaws around world up at the target by the horizontal delta. It then measures
            // the angle between world up and the camera offset and turns about the camera's right
            // axis by that angle minus the clamped new one. For example, 60 degrees with a
            // vertical delta of 40 and orbitSpeed 0.25 aims at 50, a 10-degree turn. LookAt
            // re-aims the camera at the target afterwards.
            Transform cam = sceneCamera.transform;
            Vector3 target = Target;
            cam.RotateAround(target, Vector3.up, delta.x * orbitSpeed);
            float polar = Vector3.Angle(Vector3.up, cam.position - target);
            float next = Mathf.Clamp(polar - delta.y * orbitSpeed, minPolar, maxPolar);
            cam.RotateAround(target, cam.right, polar - next);
            cam.LookAt(target);
        }

        private void Zoom(float scroll)
        {
            // Moves only along the current offset direction, so the viewing angle is kept:
            // distance 10 with scroll +1 and zoomSpeed 2 becomes 8, clamped to
            // minDistance..maxDistance.
            Transform cam = sceneCamera.transform;
            Vector3 target = Target;
            Vector3 offset = cam.position - target;
            float d = Mathf.Clamp(offset.magnitude - scroll * zoomSpeed, minDistance, maxDistance);
            cam.position = target + offset.normalized * d;
        }

        private void Click(Vector3 screen)
        {
            // A miss within clickDistance closes the popup.
            if (!UnityEngine.Physics.Raycast(sceneCamera.ScreenPointToRay(screen), out RaycastHit hit, clickDistance))
            { ClosePopup(); return; }

            // Picking uses the hit collider's transform, and Under also matches its ancestors, so
            // a collider on any child counts for the object it belongs to.
            Transform t = hit.collider.transform;

            // a wire under the cursor (props lay on top of wires, so test these first)
            Collider c = hit.collider;
            for (int i = 0; i < wireColliders.Length; i++)
                if (wireColliders[i] && wireColliders[i] == c) { ClosePopup(); onWire?.Invoke((WirePos)i); return; }

            // switch & fuse are clicked on their mesh anywhere (base, lever, wire…),
            // so the click always hits the intended object, never something beside it
            if (Under(t, switchRoot)) { ClosePopup(); onSwitch?.Invoke(); return; }
            if (Under(t, fuseRoot)) { ClosePopup(); onFuse?.Invoke(); return; }
            // Battery, bulb and resistor clicks leave an open popup in place, while switch, fuse,
            // wire and node clicks close it first. Checks run in this order and the first match
            // wins.
            if (Under(t, battery)) { onBattery?.Invoke(); return; }
            if (Under(t, bulbRoot)) { onBulb?.Invoke(); return; }

            for (int i = 0; i < resistors.Length; i++)
                if (resistors[i] != null && Under(t, resistors[i].root)) { onResistor?.Invoke(i); return; }

            for (int i = 0; i < nodes.Length; i++)
                if (Under(t, nodes[i])) { ClosePopup(); onNode?.Invoke(i); return; }

            ClosePopup();
        }

        /// <summary>
        /// True when t is the root itself or any descendant; a missing root never matches.
        /// </summary>
        private static bool Under(Transform t, Transform root) => root && t &&
            (t == root || t.IsChildOf(root));

        // ------------------------------------------------------------ show: ohm
        public struct OhmView
        {
            public bool bulb;                       // else a resistor
            public float switchOn;                  // 0..1 (drives the opening animation)
            public bool switchClosed;
            public bool fuseOk;
            public float fuseLimit;
            public double V, I, R;
            /// <summary>
            /// Phase added to every electron's place along circuitPath, wrapped into 0..1.
            /// </summary>
            public float flow;
            public WirePos ammeter;
            public bool selected;
        }

        public void ShowOhm(OhmView v)
        {
            // Redraws the whole single-component circuit each call: switch, fuse, battery label,
            // bulb or one resistor, then meters and flow. All resistors and nodes are hidden
            // first, so parts left from a series layout disappear.
            Lever(v.switchOn, v.switchClosed);
            SetText(switchLabel, v.switchClosed ? "সুইচ অন" : "সুইচ অফ");
            if (switchLabel) switchLabel.color = v.switchClosed ? onColor : offColor;

            SetActive(fuseRoot, true);       // here the fuse always sits in the circuit
            if (fuseBypass) fuseBypass.SetActive(false);
            if (fuseWire)
            {
                fuseWire.gameObject.SetActive(v.fuseOk);
                // Glow grows with the current as a fraction of the fuse rating: I = 2 with
                // fuseLimit 5 gives 0.2 + 1.5 × 0.4 = 0.8 times fuseGlowColor, capped at 1.7 times
                // at or above the rating. The divisor is at least 0.1.
                Emit(fuseWire, fuseGlowColor * (0.2f + 1.5f * Mathf.Clamp01((float)v.I / Mathf.Max(0.1f, v.fuseLimit))));
            }
            if (fuseBroken) fuseBroken.SetActive(!v.fuseOk);
            if (fuseSparks) fuseSparks.SetActive(!v.fuseOk);
            SetText(fuseLabel, v.fuseOk ? "ফিউজ " + Num(v.fuseLimit) + " A" : "ফিউজ গলে গেছে! ক্লিক করে বদলাও");
            if (fuseLabel) fuseLabel.color = v.fuseOk ? nodeColor : offColor;

            SetText(batteryLabel, "ব্যাটারি · " + Num(v.V) + " V");

            SetActive(bulbRoot, v.bulb);
            for (int i = 0; i < resistors.Length; i++) ShowResistor(i, false);
            for (int i = 0; i < nodes.Length; i++) { SetActive(nodes[i], false); SetText(Get(nodeLabels, i), ""); }
            SetText(totalLabel, "");

            if (v.bulb)
            {
                // t is the current over bulbFullCurrent, clamped to 0..1. For I = 5 with full
                // current 10, t = 0.5: glass emission 1.55, filament 2.5, light at half of
                // bulbMaxIntensity and halo at its home scale. Below t = 0.02 the filament
                // emission and halo size drop to zero, and the label reports the bulb off.
                float t = Mathf.Clamp01((float)v.I / Mathf.Max(0.1f, bulbFullCurrent));
                Emit(bulbGlass, bulbGlowColor * (0.05f + 3f * t));
                Emit(bulbFilament, bulbGlowColor * (t > 0.02f ? 0.5f + 4f * t : 0f));
                if (bulbLight) bulbLight.intensity = bulbMaxIntensity * t;
                if (bulbHalo) bulbHalo.localScale = _baseScale[bulbHalo] * (t > 0.02f ? 0.7f + 0.6f * t : 0f);
                SetText(componentLabel, "ফিলামেন্ট · R = " + Num(v.R) + " Ω\n" + (t > 0.02f ? "উজ্জ্বলতা " + Mathf.RoundToInt(t * 100) + "%" : "বাতি নেভা"));
            }
            else
            {
                // The single resistor sits at the middle of the top wire with the whole wire as
                // its share, so its length is limited by resistorBaseLength.
                PlaceResistor(0, 0.5f, 1f, v.R, v.selected);
                SetText(componentLabel, "R = " + Num(v.R) + " Ω");
            }
            Vector3 a, b;
            // Leads end at the probe transforms when present; otherwise at the bulb position, or
            // at the resistor's two ends, half its length either side of the wire's middle.
            if (v.bulb) { a = ohmProbeLeft ? ohmProbeLeft.position : (bulbRoot ? bulbRoot.position : Vector3.zero);
                          b = ohmProbeRight ? ohmProbeRight.position : a; }
            else
            {
                float len = ResistorLength(1f) * 0.5f;
                Vector3 center = TopPoint(0.5f);
                a = ohmProbeLeft ? ohmProbeLeft.position : center - TopAxis * len;
                b = ohmProbeRight ? ohmProbeRight.position : center + TopAxis * len;
            }

            // Ammeter full scale is the fuse rating, never below 1 A.
            PlaceAmmeter(v.ammeter, v.I, Mathf.Max(1f, v.fuseLimit));
            if (voltmeter)
            {
                voltmeter.position = _basePos[voltmeter];
                // The needle reaches full deflection at 24 V, so 12 V gives fraction 0.5 and a
                // centred needle. The home position is restored first because ShowSeries slides
                // the voltmeter along the wire.
                Needle(voltNeedle, (float)(v.I > 0 ? v.V : 0) / 24f);
                Leads(a, b);
                PlaceLabel(voltLabel, voltmeter.position + meterLabelOffset, "V · " + Num(v.I > 0 ? v.V : 0) + " V");
            }
            Flow(v.I > 0, v.flow);
        }

        // --------------------------------------------------- show: series chain
        public struct SeriesView
        {
            public int count;                       // resistors in series
            /// <summary>
            /// Resistance and voltage drop per resistor, read for every index below the clamped
            /// count, so both arrays need at least that many entries.
            /// </summary>
            public double[] r;
            public double[] drop;
            public float[] reveal;                  // 0..1 per resistor
            /// <summary>
            /// Vp is the reading between tapped nodes p1 and p2, and the voltmeter needle shows it
            /// as a fraction of V.
            /// </summary>
            public double V, I, Rs, Vp;
            public bool on;
            public bool switchClosed;
            public float switchOn;
            public float flow;
            public int p1, p2, pick;                // tapped pair + the point being clicked
            /// <summary>
            /// Index of the highlighted resistor; a value outside 0..count-1 highlights none.
            /// </summary>
            public int selected;
            public WirePos ammeter;
        }

        public void ShowSeries(SeriesView v)
        {
            // Lays a chain of resistors across the top wire with lettered nodes between and around
            // them. Fuse and bulb are hidden, and the bypass wire stands in for the fuse.
            Lever(v.switchOn, v.switchClosed);
            SetText(switchLabel, v.switchClosed ? "সুইচ অন" : "সুইচ অফ");
            if (switchLabel) switchLabel.color = v.switchClosed ? onColor : offColor;

            SetActive(fuseRoot, false);      // this series model has no fuse
            if (fuseBypass) fuseBypass.SetActive(true);   // the wire carries on straight
            SetActive(bulbRoot, false);
            SetText(fuseLabel, "");
            SetText(componentLabel, "");

            SetText(batteryLabel, Num(v.V) + " V");
            SetText(totalLabel, "Rₛ = " + Num(v.Rs) + " Ω");

            // count is clamped to 1..number of resistor slots. Resistor i is centred at (i + 0.5)
            // / n with share 1/n, so for n = 3 the centres are at 1/6, 1/2 and 5/6. Nodes sit at
            // i/n (0, 1/3, 2/3 and 1), one on each side of every resistor.
            int n = Mathf.Clamp(v.count, 1, resistors.Length);
            for (int i = 0; i < resistors.Length; i++)
            {
                if (i >= n) { ShowResistor(i, false); continue; }
                PlaceResistor(i, (i + 0.5f) / n, 1f / n, v.r[i], v.selected == i);
                ResistorParts p = resistors[i];
                if (p != null && p.root)
                {
                    PlaceLabel(p.valueLabel, p.root.position + resistorLabelOffset, Num(v.r[i]) + " Ω");
                    // reveal scales the shown drop, so it can grow from 0 to its full value. A
                    // missing reveal array shows drops in full, and no drop shows while the
                    // circuit is off or reveal is at most 0.01.
                    float reveal = v.reveal != null && i < v.reveal.Length ? v.reveal[i] : 1f;
                    PlaceLabel(p.dropLabel, p.root.position + dropLabelOffset,
                        v.on && reveal > 0.01f ? Num(v.drop[i] * reveal) + " V পতন" : "");
                }
            }
            for (int i = 0; i < nodes.Length; i++)
            {
                // Nodes beyond n are hidden and their letters cleared; shown ones are moved onto
                // the wire and lettered from A by index.
                bool show = i <= n;
                SetActive(nodes[i], show);
                if (!show) { SetText(Get(nodeLabels, i), ""); continue; }
                nodes[i].position = TopPoint((float)i / n);
                bool probed = i == v.p1 || i == v.p2 || i == v.pick;
                // The picked node pulses between 1.25 and 1.55 times its home scale at 8 rad/s,
                // tapped nodes sit at 1.2 and the rest at 1.
                float pulse = i == v.pick ? 1.4f + 0.15f * Mathf.Sin(Time.time * 8f) : (probed ? 1.2f : 1f);
                nodes[i].localScale = _baseScale[nodes[i]] * pulse;
                Tint(nodes[i], probed ? probeColor : nodeColor);
                TMP_Text letter = Get(nodeLabels, i);
                PlaceLabel(letter, nodes[i].position + nodeLabelOffset, ((char)('A' + i)).ToString());
                if (letter) letter.color = probed ? probeColor : nodeColor;
            }

            // Full scale is 1.5 times the current, at least 0.5 A. Any current of at least a third
            // of an ampere therefore puts the needle at two thirds of its swing: with needleAngle
            // 55 that is 55 − 110 × 0.667 ≈ −18 degrees.
            PlaceAmmeter(v.ammeter, v.on ? v.I : 0, Mathf.Max(0.5f, (float)v.I * 1.5f));

            // The voltmeter is placed only when both taps are valid nodes in 0..n; otherwise it
            // keeps whatever pose it last had.
            if (voltmeter && v.p1 >= 0 && v.p2 >= 0 && v.p1 <= n && v.p2 <= n)
            {
                Vector3 p1 = TopPoint((float)v.p1 / n), p2 = TopPoint((float)v.p2 / n);
                Vector3 basePos = _basePos[voltmeter];
                Vector3 mid = (p1 + p2) * 0.5f;
                Vector3 axis = TopAxis;
                // Only the component along the wire axis changes: the meter keeps its home offset
                // from the wire and slides until it is level with the midpoint of the two taps.
                voltmeter.position = basePos + axis * Vector3.Dot(mid - basePos, axis);
                // V is floored at 1e-6 before dividing, so a zero battery voltage gives a finite
                // needle fraction.
                Needle(voltNeedle, (float)(v.on ? v.Vp / System.Math.Max(1e-6, v.V) : 0));
                Leads(p1, p2);
                // Tap letters joined in order, so p1 = 0 and p2 = 2 give "AC".
                string pair = "" + (char)('A' + v.p1) + (char)('A' + v.p2);
                PlaceLabel(voltLabel, voltmeter.position + meterLabelOffset,
                    "V(" + pair + ") = " + Num(v.on ? v.Vp : 0) + " V");
            }
            Flow(v.on, v.flow);
        }

        /// <summary>Swings the main switch open/closed. open ⇒ lever tilts back.</summary>
        private void Lever(float switchOn, bool closed)
        {
            // switchOn 1 leaves the lever at its home rotation, and 0 tilts it by switchOpenAngle
            // about local Z; values in between scale the angle proportionally.
            if (switchLever) switchLever.localRotation = _baseRot[switchLever] *
                Quaternion.Euler(0, 0, (1f - switchOn) * switchOpenAngle);
            if (switchKnob) Tint(switchKnob.transform, closed ? onColor : offColor);
        }

        /// <summary>The handheld meter moves to the named wire when there is one.</summary>
        private void PlaceAmmeter(WirePos pos, double current, float max)
        {
            if (!ammeter) return;
            int i = (int)pos;
            if (i >= 0 && i < ammeterPoints.Length && ammeterPoints[i]) ammeter.position = ammeterPoints[i].position;
            // Readings above max pin the needle at full scale because Needle clamps the fraction.
            Needle(ammeterNeedle, (float)current / max);
            PlaceLabel(ammeterLabel, ammeter.position + meterLabelOffset, "A · " + Num(current) + " A");
        }

        private void Needle(Transform needle, float fraction)
        {
            if (!needle) return;
            // With fraction clamped to 0..1, 0 gives +needleAngle, 0.5 gives 0 and 1 gives
            // −needleAngle, applied on top of the home rotation.
            float angle = needleAngle - 2f * needleAngle * Mathf.Clamp01(fraction);
            needle.localRotation = _baseRot[needle] * Quaternion.AngleAxis(angle, needleAxis);
        }

        /// <summary>The two probing wires stay over the top wire: lifted up,
        /// straight across above it, then dropping onto the two terminals.</summary>
        private void Leads(Vector3 a, Vector3 b)
        {
            if (!voltmeter) return;
            Vector3 top = voltmeter.position;
            Vector3 axis = TopAxis;
            Vector3 lift = Vector3.up * leadHeight;
            // Each lead starts leadOffset to one side of the meter along the wire and leadHeight
            // above it; the left lead ends at a, the right lead at b.
            SetLead(voltLeadLeft, top - axis * leadOffset + lift, a);
            SetLead(voltLeadRight, top + axis * leadOffset + lift, b);
        }

        private void SetLead(LineRenderer lr, Vector3 from, Vector3 to)
        {
            if (!lr) return;
            Vector3 axis = TopAxis;
            // Three points: the start; a corner at the target's distance along the wire axis but
            // at the start's height and depth; then the target. From (0, 1.25, 0) to (2, 0, 0) on
            // an x-axis wire, the corner is (2, 1.25, 0).
            lr.positionCount = 3;
            lr.SetPosition(0, from);
            lr.SetPosition(1, from + axis * Vector3.Dot(to - from, axis));
            lr.SetPosition(2, to);
        }

        /// <summary>Direction along the top wire (left → right).</summary>
        private Vector3 TopAxis => topLeft && topRight
            ? (topRight.position - topLeft.position).normalized : Vector3.right;

        /// <summary>Point on the top wire, u: 0 = left node, 1 = right node.</summary>
        private Vector3 TopPoint(float u) => topLeft && topRight
            ? Vector3.Lerp(topLeft.position, topRight.position, u) : Vector3.zero;

        /// <summary>Resistor length for its share of the wire, never above the base length.</summary>
        private float ResistorLength(float share)
        {
            // Each resistor gets 62% of its share of the wire, capped at the base length. With an
            // 8-unit wire and four resistors that is 8 × 0.25 × 0.62 = 1.24, under the default cap
            // of 1.4; one resistor would get 4.96 and be capped. A wire length of 8 is used when
            // either end is missing.
            float wire = topLeft && topRight ? Vector3.Distance(topLeft.position, topRight.position) : 8f;
            return Mathf.Min(resistorBaseLength, wire * share * 0.62f);
        }

        private void PlaceResistor(int i, float u, float share, double ohm, bool selected)
        {
            // Indices past the slots and parts without a root are ignored. The home x scale is
            // multiplied by length over base length (1.24 / 1.4 ≈ 0.886 in the four-resistor
            // case), while y and z keep their home scale.
            ResistorParts p = i < resistors.Length ? resistors[i] : null;
            if (p == null || !p.root) return;
            ShowResistor(i, true);
            p.root.position = TopPoint(u);
            float len = ResistorLength(share) / Mathf.Max(0.01f, resistorBaseLength);
            Vector3 s = _baseScale[p.root];
            p.root.localScale = new Vector3(s.x * len, s.y, s.z);
            if (p.body)
            {
                Tint(p.body.transform, resistorBodyColor);
                // A selected body gets a dim selectColor emission; black clears it.
                Emit(p.body, selected ? selectColor * 0.35f : Color.black);
            }
            Color[] colors = BandsFor(ohm);
            for (int i2 = 0; i2 < p.bands.Length && i2 < colors.Length; i2++)
                if (p.bands[i2]) Tint(p.bands[i2].transform, colors[i2]);
        }

        private void ShowResistor(int i, bool on)
        {
            ResistorParts p = i < resistors.Length ? resistors[i] : null;
            if (p == null) return;
            SetActive(p.root, on);   // body + rings go with the root → no leftover rings
            if (!on) { SetText(p.valueLabel, ""); SetText(p.dropLabel, ""); }
        }

        // ----------------------------------------------------------- resistor value
        /// <summary>4 bands that spell the resistor: digits, decimal multiplier, then the
        /// 5% tolerance gold.</summary>
        private static readonly Color[] BandColors =
        {
            // black, brown, red, orange, yellow, green, blue, violet, grey, white
            new Color(0.07f, 0.07f, 0.07f), new Color(0.55f, 0.27f, 0.07f), new Color(0.88f, 0.13f, 0.13f),
            new Color(1f, 0.55f, 0f), new Color(1f, 0.88f, 0f), new Color(0.06f, 0.63f, 0.25f),
            new Color(0.13f, 0.38f, 1f), new Color(0.54f, 0.17f, 0.89f), new Color(0.53f, 0.53f, 0.53f), new Color(0.96f, 0.96f, 0.96f),
        };
        private static readonly Color Gold = new Color(0.83f, 0.69f, 0.22f);
        private static readonly Color Silver = new Color(0.75f, 0.75f, 0.75f);

        public static Color[] BandsFor(double ohm)
        {
            // Non-positive values are drawn as 1 Ω. Two digits d come from ohm / 10^(exp − 1),
            // rounded: 470 gives exp 2 and d 47, so yellow, violet, brown, gold. 4.7 gives d 47
            // with a gold multiplier, and 0.47 gives silver.
            if (ohm <= 0) ohm = 1;
            int exp = (int)Math.Floor(Math.Log10(ohm));  // 4-band convention: value = (d1 d2)×10^(exp-1)
            int d = 0; Color mul;
            {
                int e = exp - 1;
                d = (int)Math.Round(ohm / Math.Pow(10, e));
                // Rounding can reach three digits: 998 gives 99.8, rounded to 100, which becomes d
                // = 10 with the exponent raised to 2, so brown, black, red.
                if (d >= 100) { d = (int)Math.Round(d / 10.0); e++; }
                // Multiplier exponents above 9 show as white, and any exponent below −1 shows as
                // silver.
                mul = e >= 0 ? BandColors[Mathf.Min(9, e)] : e == -1 ? Gold : Silver;
            }
            return new[] { BandColors[Mathf.Clamp(d / 10, 0, 9)], BandColors[d % 10], mul, Gold };
        }

        // ------------------------------------------------------------- flow etc
        private void Flow(bool on, float phase)
        {
            // With flow off, no pooled electrons or fewer than two path points, all circuit
            // electrons are hidden and the arrow is hidden with them.
            SetActive(flowArrow, on);
            if (!on || _electrons.Count == 0 || circuitPath == null || circuitPath.Length < 2)
            { HideAll(_electrons); return; }

            _path.Clear();
            foreach (Transform p in circuitPath) if (p) _path.Add(p.position);
            for (int i = 0; i < _electrons.Count; i++)
            {
                _electrons[i].gameObject.SetActive(true);
                // Electrons are spread evenly by arc length at i / count plus the phase, wrapped
                // into 0..1. With 24 electrons they sit 1/24 of the loop apart and move together
                // as the phase grows.
                _electrons[i].position = PathPoint(_path, Mathf.Repeat((float)i / _electrons.Count + phase, 1f));
            }
        }

        // ---------------------------------------------------------- conductor
        public struct ConductorView
        {
            /// <summary>
            /// k scales the number of electrons shown and the clock hand's turn; while strictly
            /// between 0 and 1 the cross-section glows brighter.
            /// </summary>
            public float k;             // 0..1 progress
            public float flow;
            public double tNow, qNow;
            public double I;
            public double electrons;
            public bool electronMode;
            /// <summary>
            /// Full turns of the clock hand when k reaches 1.
            /// </summary>
            public float clockTurns;
        }

        public void ShowConductor(ConductorView v)
        {
            if (!conductorStart || !conductorEnd) return;
            // Without both conductor ends nothing is drawn.
            Vector3 pa = conductorStart.position, pb = conductorEnd.position;
            Vector3 axis = (pb - pa).normalized;
            // side and side2 are unit vectors perpendicular to the conductor and to each other,
            // used to place lanes across it. When the conductor runs along world up, the cross
            // product with up vanishes and world forward is used instead.
            Vector3 side = Vector3.Cross(axis, Vector3.up).normalized;
            if (side.sqrMagnitude < 1e-4f) side = Vector3.Cross(axis, Vector3.forward).normalized;
            Vector3 side2 = Vector3.Cross(axis, side).normalized;

            Vector3 sectionPos = crossSection ? crossSection.position : (pa + pb) * 0.5f;
            // Position of the counting cross-section as a fraction of the conductor length,
            // measured along the axis; a section halfway gives 0.5.
            float pass = Vector3.Dot(sectionPos - pa, axis) / Mathf.Max(0.01f, Vector3.Distance(pa, pb));

            // electrons drift along the conductor, spread over its cross-section, staggered in time
            for (int i = 0; i < _condElectrons.Count; i++)
            {
                Transform e = _condElectrons[i];
                // A small per-electron offset, at most about 0.018, breaks the regular spacing:
                // electron 1 gets 37 mod 11 = 4, so 4/11 × 0.02 ≈ 0.0073. Subtracting flow moves
                // electrons toward the start as flow grows, wrapping at the ends.
                float stagger = (i * 37 % 11) / 11f * 0.02f;
                float u = Mathf.Repeat((float)i / _condElectrons.Count + stagger - v.flow, 1f);
                Vector2 lane = _condOffsets[i] * conductorRadius;
                e.gameObject.SetActive(true);
                e.position = Vector3.Lerp(pa, pb, u) + side * lane.x + side2 * lane.y;
                // An electron within 0.02 of the section's fraction is enlarged 1.7 times and
                // recoloured; every other electron gets its normal scale and colour back each
                // call.
                bool flash = Mathf.Abs(u - pass) < 0.02f;       // one lights up when it counts
                e.localScale = _electronScale * (flash ? 1.7f : 1f);
                Tint(e, flash ? electronFlashColor : electronColor);
            }

            if (crossSectionRenderer)
                Emit(crossSectionRenderer, sectionColor * (0.4f + 0.3f * Mathf.Sin(Time.time * 6f) + (v.k > 0 && v.k < 1 ? 0.4f : 0)));

            if (clockHand)
                clockHand.localRotation = _baseRot[clockHand] * Quaternion.AngleAxis(-360f * v.clockTurns * v.k, clockAxis);

            Vector3 above = sectionPos + Vector3.up * (conductorRadius + 0.9f);
            // In electron mode the count shown is the total electrons times k, while the charge
            // comes straight from qNow.
            PlaceLabel(chargeLabel, above,
                v.electronMode ? "পার হওয়া ইলেকট্রন: " + Num(v.electrons * v.k) + "\nচার্জ = " + Num(v.qNow) + " C"
                               : "পার হওয়া চার্জ: " + Num(v.qNow) + " C");
            // Without a clock hand the time label keeps its position and only its text changes.
            if (clockHand)
                PlaceLabel(timeLabel, clockHand.position + Vector3.up * 0.7f, "সময়: " + Num(v.tNow) + " s");
            else
                SetText(timeLabel, "সময়: " + Num(v.tNow) + " s");
        }

        // --------------------------------------------------------------- paint
        /// <summary>Tint every child renderer.</summary>
        public void Tint(Transform t, Color c)
        {
            // Covers the transform and all descendants, inactive ones included; renderers carrying
            // TMP text are skipped.
            if (!t) return;
            t.GetComponentsInChildren(true, _renderers);
            foreach (Renderer r in _renderers)
            {
                if (r.GetComponent<TMP_Text>()) continue;   // labels keep their own colour
                r.GetPropertyBlock(_mpb);
                _mpb.SetColor(colorProperty, c);
                _mpb.SetColor("_Color", c);                 // unlit / legacy shaders
                r.SetPropertyBlock(_mpb);
            }
        }

        private void Emit(Renderer r, Color c)
        {
            if (!r) return;
            // Reading the existing block first keeps any colour Tint set on the same renderer.
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(emissionProperty, c);
            r.SetPropertyBlock(_mpb);
        }

        public static void SetActive(Transform t, bool on)
        {
            // SetActive is called only when the state changes; a missing transform is ignored.
            if (t && t.gameObject.activeSelf != on) t.gameObject.SetActive(on);
        }

        /// <summary>
        /// Returns null for a null array or an out-of-range index, so callers can pass any index.
        /// </summary>
        private static T Get<T>(T[] arr, int i) where T : class => arr != null && i >= 0 && i < arr.Length ? arr[i] : null;

        private static void HideAll(List<Transform> list)
        {
            foreach (Transform t in list) if (t) t.gameObject.SetActive(false);
        }

        /// <summary>Point at fraction u (0..1) along the total path length — motion is steady.</summary>
        private static Vector3 PathPoint(List<Vector3> pts, float u)
        {
            // Walks segments by arc length, so speed is even across long and short segments. For
            // points (0,0,0), (3,0,0), (3,4,0) the total is 7; u = 0.5 wants 3.5, passes the first
            // segment of 3 and lands 0.5 into the second, at (3, 0.5, 0). The last segment absorbs
            // any float remainder, and a zero-length segment returns its start.
            if (pts.Count == 0) return Vector3.zero;
            if (pts.Count == 1) return pts[0];
            float total = 0;
            for (int i = 1; i < pts.Count; i++) total += Vector3.Distance(pts[i - 1], pts[i]);
            float want = Mathf.Clamp01(u) * total;
            for (int i = 1; i < pts.Count; i++)
            {
                float len = Vector3.Distance(pts[i - 1], pts[i]);
                if (want <= len || i == pts.Count - 1) return Vector3.Lerp(pts[i - 1], pts[i], len > 0 ? want / len : 0f);
                want -= len;
            }
            return pts[pts.Count - 1];
        }

        public static float Smooth(float t)
        {
            // Clamped smoothstep 3t² − 2t³: 0 and 1 map to themselves with zero slope, 0.5 to 0.5,
            // and 0.25 to 0.15625.
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }
    }
}
