/*
 * Builds the resistivity lab's fixed data once in the static constructor: colours, a material
 * table, unknown wires, presets and tabs. It also declares the inspector tuning fields and the
 * collections the 3D stage, labels, popup and controls share. UpdateGraph picks a chart from the
 * current tab's mode and draws it on _graph from values such as _area, _len, _r2, _rho1, _pl and
 * the fit, which are computed elsewhere. Add fills _ctrls with control descriptors. Instance
 * initialisers read Tabs[0], which works because C# runs the static constructor before any
 * instance is built.
 */
namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
  using NewGraph = New.CurrentGraph;
    using System; using System.Collections.Generic; using System.Globalization; using System.Linq; using System.Text; using TMPro; using UnityEngine; using UnityEngine.SceneManagement; using UnityEngine.UI;
    public partial class ResistivityLab : MonoBehaviour
    {
        // The static fields declare no values: the palette is the chapter 11 labs' one, the
        // materials are the book's resistivity table, and the tabs, presets and unknown wires are
        // the problems the lab's texts ask.
        static ResistivityLab()
        {
            // The invariant culture gives a decimal point that does not depend on the device's
            // locale.
            Inv = CultureInfo.InvariantCulture;
            Ink = new Color32(220, 232, 247, 255);
            Muted = new Color32(143, 163, 194, 255);
            Field = new Color32(63, 214, 196, 255);
            Pos = new Color32(255, 94, 120, 255);
            Gold = new Color32(212, 175, 55, 255);
            Bad = new Color32(255, 59, 59, 255);
            MeterInk = new Color32(242, 245, 250, 255);
            // Built with float channels, unlike the Color32 entries; the 0.72 alpha makes label
            // backgrounds translucent.
            LabelBack = new Color(0.031f, 0.071f, 0.122f, 0.72f);
            ElectronGlow = new Color32(0, 229, 255, 255);
            // rho in Ω·m at 20 °C, al the temperature coefficient per °C.
            Mats = new[]
            {
                new Mat { k = "silver", nm = "রুপা", g = "রুপার", rho = 1.6e-8, al = 0.0038, c = new Color32(222, 226, 232, 255) },
                new Mat { k = "copper", nm = "তামা", g = "তামার", rho = 1.7e-8, al = 0.0039, c = new Color32(214, 124, 72, 255) },
                new Mat { k = "aluminium", nm = "অ্যালুমিনিয়াম", g = "অ্যালুমিনিয়ামের", rho = 2.8e-8, al = 0.0039, c = new Color32(190, 198, 208, 255) },
                new Mat { k = "tungsten", nm = "টাংস্টেন", g = "টাংস্টেনের", rho = 5.5e-8, al = 0.0045, c = new Color32(140, 146, 158, 255) },
                new Mat { k = "iron", nm = "লোহা", g = "লোহার", rho = 1.0e-7, al = 0.005, c = new Color32(110, 112, 118, 255) },
                new Mat { k = "nichrome", nm = "নাইক্রোম", g = "নাইক্রোমের", rho = 1.0e-6, al = 0.0004, alloy = true, c = new Color32(168, 150, 120, 255) },
            };
            // An unknown wire: material, true diameter (mm), zero error of the gauge (mm).
            Secrets = new[]
            {
                new object[] { "nichrome", 0.5, 0.02 },
                new object[] { "iron", 0.8, -0.01 },
                new object[] { "aluminium", 0.6, 0.0 },
            };
            // A preset: title, L (m), d (mm), material, I (A), T (°C).
            Presets = new[]
            {
                new object[] { "বাড়ির তামার তার", 10.0, 1.5, "copper", 10.0, 20.0 },
                new object[] { "হিটারের নাইক্রোম কুণ্ডলী", 5.0, 0.5, "nichrome", 4.0, 800.0 },
                new object[] { "বাল্বের টাংস্টেন ফিলামেন্ট", 0.5, 0.05, "tungsten", 0.3, 1500.0 },
            };
            // Each mode string picks a branch in UpdateGraph, and "prac" has no case of its own,
            // so it takes the default branch. Each def dictionary holds starting values keyed by
            // control key, and defMat must match some Mat.k. Order matters, because the first tab
            // becomes the starting _cur.
            Tabs = new[]
            {
                new Tab { id = "prac", mode = "prac", title = "পরীক্ষা: অজানা তারের আপেক্ষিক রোধ", src = "পাঠ্যবই", dur = 3f, defMat = "nichrome",
                    def = new Dictionary<string, double> { { "L", 50 }, { "I", 0.2 }, { "d", 0.5 }, { "e0", 0.02 }, { "gap", 1.0 }, { "inw", 0 } } },
                new Tab { id = "findL", mode = "findL", title = "রোধ থেকে তারের দৈর্ঘ্য", src = "পাঠ্যবই", dur = 4f, defMat = "nichrome",
                    def = new Dictionary<string, double> { { "R", 100 }, { "rmm", 0.2 } } },
                new Tab { id = "stretch", mode = "stretch", title = "তার টেনে লম্বা করলে রোধ", src = "পাঠ্যবই", dur = 4f, defMat = "copper",
                    def = new Dictionary<string, double> { { "R1", 4 }, { "k", 2 }, { "af", 0.5 }, { "vol", 0 } } },
                new Tab { id = "compare", mode = "compare", title = "দুই তারের পরিবাহকত্ব তুলনা", src = "পাঠ্যবই", dur = 4f, defMat = "copper",
                    def = new Dictionary<string, double> { { "R1", 20 }, { "L1", 2 }, { "A1", 10 }, { "R2", 40 }, { "L2", 1 }, { "A2", 5 } } },
                new Tab { id = "explore", mode = "explore", title = "উপাদান, দৈর্ঘ্য, ব্যাস ও তাপমাত্রা", src = "পাঠ্যবই", dur = 4f, defMat = "copper",
                    def = new Dictionary<string, double> { { "L", 10 }, { "dmm", 1 }, { "I", 5 }, { "T", 20 } } },
            };
        }

        // ===== Inspector tweaks – visual =====
        [Header("Labels"), Range(10f, 48f)]
        public float labelFontPx = 22f;
        [Header("Stage"), Range(0.008f, 0.06f)]
        public float labelTextSize = 0.02f;
        [Range(0.3f, 2.0f)]
        public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        [Range(-90f, 0f)]
        public float stageTilt = -24f;
        [Range(0.02f, 0.3f)]
        public float electronSize = 0.07f;
        [Range(0f, 4f)]
        public float glowStrength = 1.6f;
        /// <summary>
        /// This is a shader property name, and _BaseColor is the colour property of Unity's URP Lit
        /// shader. A material on another shader may use a different name, such as _Color.
        /// </summary>
        public string colorProperty = "_BaseColor";

        // ===== Inspector tweaks – popup animation =====
        [Header("Result Popup")]
        [SerializeField] private float popDuration = 0.35f;
        [SerializeField] private float popStartScale = 0.6f;
        /// <summary>
        /// OutBack overshoots past the end value before it settles, so a popup scaling up from
        /// popStartScale briefly grows beyond its final size.
        /// </summary>
        [SerializeField] private DG.Tweening.Ease popEase = DG.Tweening.Ease.OutBack;

        // ===== state =====
        Tab _cur = Tabs[0];
        int _mode = -1;
        /// <summary>
        /// Holds the current values keyed like the Tab.def dictionaries, for example "L", "I" or
        /// "R1".
        /// </summary>
        readonly Dictionary<string, double> _v = new Dictionary<string, double>();
        string _mat = "copper";
        string _tool = "hand";
        readonly List<double> _z = new List<double>();
        readonly List<double> _dd = new List<double>();
        readonly List<PracRow> _prRows = new List<PracRow>();
        int _wireNo = 1;
        string _prMsg = "";
        /// <summary>
        /// Redraws the chart for the active tab. It only reads state, so it must be called after
        /// the derived fields it plots are updated, or it shows stale numbers.
        /// </summary>
        void UpdateGraph()
        {
            // Unity's bool conversion treats a destroyed object as false, so this also skips a
            // graph that was torn down.
            if (!_graph || !_graph.isActiveAndEnabled) return;
            switch (_cur.mode)
            {
                case "findL":
                    // Plots R = ρL/A as a straight line through the origin. Both axes reach 1.4
                    // times the current point, so the point sits at about 71% of each axis. For
                    // example, L = 5 m gives xMax = 7.
                    double rho = MatOf(_mat).rho, a = _area;
                    _graph.ShowCurve(new NewGraph.CurveView
                    {
                        title = "R ∝ L (সরলরেখা)",
                        xTitle = "L (m)",
                        yTitle = "R (Ω)",
                        xMax = _len * 1.4,
                        yMax = Val("R") * 1.4,
                        f = q => rho * q / a,
                        hasPoint = true,
                        px = _len,
                        py = Val("R"),
                        pointLabel = N(_len, 3) + " m"
                    });
                    break;
                case "stretch":
                    // The k axis always reaches at least 4, even for small k. yMax is the
                    // constant-volume value at that edge: R1 = 4 Ω and k = 2 give kk = 4 and yMax
                    // = 4·16 = 64 Ω.
                    double kk = Math.Max(4, Val("k"));
                    // When vol is on, the curve is R1·k². Otherwise the length grows k times while
                    // the area becomes the fraction af, giving R1·k/af. The plotted point uses _r2
                    // rather than this formula.
                    bool vol = Val("vol") > 0;
                    double r1 = Val("R1"), af = _af;
                    _graph.ShowCurve(new NewGraph.CurveView
                    {
                        title = "টানলে রোধ: R = R₁k² (আয়তন স্থির থাকলে)",
                        xTitle = "দৈর্ঘ্য কত গুণ, k",
                        yTitle = "R (Ω)",
                        xMax = kk,
                        yMax = r1 * kk * kk,
                        f = q => vol ? r1 * q * q : r1 * q / af,
                        hasPoint = true,
                        px = Val("k"),
                        py = _r2,
                        pointLabel = "k = " + N(Val("k"), 3) + " → " + N(_r2, 3) + " Ω"
                    });
                    break;
                case "compare":
                    var items = new List<NewGraph.BarItem>();
                    // Dividing by 1e-8 scales values to the axis unit, so copper's 1.7e-8 Ω·m
                    // draws as 1.7.
                    items.Add(Bar("AB", "", _rho1 / 1e-8, Gold, false));
                    items.Add(Bar("CD", "", _rho2 / 1e-8, new Color32(201, 129, 0, 255), false));
                    items.Add(Bar(_m1.nm, "বইয়ের মান", _m1.rho / 1e-8, _m1.c, false));
                    // The second reference bar is added only for a different material, so two
                    // wires of one material do not show a duplicate bar.
                    if (_m2.k != _m1.k) items.Add(Bar(_m2.nm, "বইয়ের মান", _m2.rho / 1e-8, _m2.c, false));
                    _graph.ShowBars(new NewGraph.BarView
                    {
                        title = "আপেক্ষিক রোধ ρ (× 10⁻⁸ Ω·m)",
                        yTitle = "",
                        unit = "",
                        items = items.ToArray()
                    });
                    break;
                case "explore":
                    double rq = MatOf(_mat).rho, iq = Val("I");
                    // Heat per metre is I²ρ/A, with the diameter converted from mm to m before A =
                    // πd²/4. For copper at 5 A and 1 mm, A ≈ 7.854e-7 m², so the heat is
                    // 25·1.7e-8/7.854e-7 ≈ 0.54 W/m.
                    Func<double, double> pFn = d => iq * iq * rq / (Math.PI * Math.Pow(d * 0.001, 2) / 4);
                    // yMax is normally three times the current heat, and at least 50. It is capped
                    // by the curve's value at d = 0.05 mm, so the steep thin-wire end cannot blow
                    // up the scale.
                    _graph.ShowCurve(new NewGraph.CurveView
                    {
                        title = "একই প্রবাহে ব্যাস বনাম তারে তাপ (প্রতি মিটারে)",
                        xTitle = "ব্যাস d (mm)",
                        yTitle = "W/m",
                        xMax = 3,
                        yMax = Math.Min(pFn(0.05), Math.Max(_pl * 3, 50)),
                        f = pFn,
                        hasPoint = true,
                        px = Val("dmm"),
                        py = _pl,
                        pointLabel = N(_pl, 3) + " W/m",
                        refY = 40,
                        refLabel = "≈ লাল হয়ে জ্বলে"
                    });
                    break;
                default:
                    // L is divided by 100 to reach the metre axis, which stops at 1.05.
                    var dots = _prRows.Select(q => new Vector2((float)(q.L / 100), (float)q.R)).ToArray();
                    // Adds 15% headroom over the largest R and never goes below 1. With no rows,
                    // the result is max(1, 1.15) = 1.15.
                    double ymax = Math.Max(1, (_prRows.Count > 0 ? _prRows.Max(q => q.R) : 1) * 1.15);
                    // Copies taken before the lambda captures them, so the drawn line uses the fit
                    // as it stood at this call.
                    double slope = _slope, c0 = _c0;
                    _graph.ShowCurve(new NewGraph.CurveView
                    {
                        title = "R বনাম L লেখচিত্র (তোমার পাঠ থেকে)",
                        xTitle = "L (m)",
                        yTitle = "R (Ω)",
                        xMax = 1.05,
                        yMax = ymax,
                        f = _hasFit ? (Func<double, double>)(q => c0 + slope * q) : null,
                        dots = dots,
                        slopeLabel = _hasFit ? "ঢাল = " + N(_slope, 3) + " Ω/m" : "এখনো পাঠ নেই: জকিতে ক্লিক করো"
                    });
                    break;
            }
        }
        // ===== 3D stage =====
        readonly Dictionary<Color, Material> _solids = new Dictionary<Color, Material>();
        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly List<Part> _parts = new List<Part>();
        /// <summary>
        /// A fixed pool of 48 label slots. _labelIndex maps a label key to its slot position.
        /// </summary>
        StageLabel[] _labels = new StageLabel[48];
        readonly Dictionary<string, int> _labelIndex = new Dictionary<string, int>();
        float _labelTop = -1f;
        readonly Dictionary<RectTransform, float> _rowY = new Dictionary<RectTransform, float>();
        readonly List<Button> _popButtons = new List<Button>();
        readonly List<TextMeshProUGUI> _popButtonTexts = new List<TextMeshProUGUI>();
        readonly List<Outline> _popButtonOutlines = new List<Outline>();
        readonly List<PopAction> _popActions = new List<PopAction>();
        readonly Part[] _leads = new Part[2];
        readonly Dictionary<string, Wire3> _wires3 = new Dictionary<string, Wire3>();
        /// <summary>
        /// Six slots, as many as the entries in Mats.
        /// </summary>
        readonly Spool3[] _rack = new Spool3[6];
        float _cutT = -10f, _touchT = -10f;
        readonly Part[] _ticks = new Part[11];
        readonly Part[] _pLeads = new Part[5];
        readonly List<WireSpec> _specs = new List<WireSpec>();
        readonly HashSet<string> _hintDone = new HashSet<string>();
        readonly List<MonoBehaviour> _heldCams = new List<MonoBehaviour>();

        struct LabelLook
        {
            public Color back, border, sub, light;
            public float size, subSize;
            public Vector2 pad;
        }

        class StageLabel
        {
            public RectTransform root;
            public Image box, edge;
            public TextMeshProUGUI text;
            public string raw;
            public bool used;
        }
        struct PracRow { public double L, V, I, R; }
        class Meter { public Part body, face, ring, needle, ticks, unitText, lowText, highText; public Material ringMat; }
        class Part { public GameObject go; public bool used; }
        class Dots
        {
            public Material mat, halo; public Vector4[] spots; public Matrix4x4[] matrices, haloMatrices;
            public int count; public float haloScale;
        }
        class WireSpec { public string id, label; public float len, r, z, glow; public Mat mat; public bool ghost, spool, prac; public int turns; public double R, L, rho, sig, lm; }
    class Wire3
    {
        public Part body, clampA, clampB, core, flangeA, flangeB, coil, leadA, leadB;
        public Material mat, clear;
        public Mesh coilMesh;
        /// <summary>
        /// Both start at -1, a value that no positive turn count or radius equals.
        /// </summary>
        public int turns = -1;
        public float coilR = -1f;
    }
    class Spool3 { public Part core, coil, flangeA, flangeB; public string k; public float x, z; }
        class PopAction { public string label; public Action act; public Color color; }

        /// <summary>
        /// Describes one lab problem. mode selects the chart branch and the kind of work, def seeds
        /// the values, and defMat names the starting material by Mat.k.
        /// </summary>
        class Tab
        {
            public string id, mode, title, src; public float dur;
            public Dictionary<string, double> def; public string defMat;
        }
        /// <summary>
        /// k is the lookup key used by Tabs, Presets, Secrets and _mat, while nm and g are display
        /// forms. rho is in Ω·m at 20 °C and al is per °C. use is not set by any entry in Mats.
        /// </summary>
        class Mat { public string k, nm, g, use; public double rho, al; public bool alloy; public Color c; }
        class Ctrl
        {
            public string key, label, unit;
            public float min, max, step;
        }
        class Row
        {
            public GameObject root;
            public Slider slider;
            public TMP_InputField input;
            public TextMeshProUGUI label, unit;
        }
        // ===== data =====
        readonly List<Ctrl> _ctrls = new List<Ctrl>();
        readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// Appends a control descriptor in call order. Keys are not checked for duplicates, so
        /// adding the same key twice gives two entries.
        /// </summary>
        void Add(string k, string label, float min, float max, float step, string unit)
        { _ctrls.Add(new Ctrl { key = k, label = label, min = min, max = max, step = step, unit = unit }); }
    }
}
