/*
 * Holds the lab's shared data: a palette and problem table set once per type, the per-instance
 * scene, label and solver state, and the nested record types that the solver and scene code fill.
 * HouseTex2, ResultTex, AnswerTitle and AnswerValue switch on the current problem and read solver
 * results such as _i, _req, _vp and _info, so those results must be filled before any of these
 * methods is called. SetupGraph runs once: it disables a ForceDistanceGraph found under this
 * object and builds a CurrentGraph over it. UpdateGraph then redraws that graph from solver state,
 * either as a parallel-branch share line or as a potential staircase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TorsaTra._SSC.Scripts.Physics.Chapter11.New;
using TorsaTra._SSC.Scripts.Physics.StaticElectricity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class ResistorLab : MonoBehaviour
    {
        // The static fields declare no values: the palette is the chapter 11 labs' one, and the
        // problem table is the one BuildProblems makes.
        static ResistorLab()
        {
            Inv = System.Globalization.CultureInfo.InvariantCulture;
            Ink = new Color32(220, 232, 247, 255);
            Muted = new Color32(143, 163, 194, 255);
            Field = new Color32(63, 214, 196, 255);
            Pos = new Color32(255, 94, 120, 255);
            Force = new Color32(255, 200, 87, 255);
            Cur = new Color32(255, 164, 92, 255);
            Purple = new Color32(182, 156, 255, 255);
            Gold = new Color32(212, 175, 55, 255);
            Bad = new Color32(255, 59, 59, 255);
            LabelBack = new Color(0.031f, 0.071f, 0.122f, 0.72f);
            ElectronGlow = new Color32(0, 229, 255, 255);
            // Problems is assigned last, after the palette, so any of these fields that
            // BuildProblems reads is already set; the instance initializer for _cur reads
            // Problems[0], so the table must hold at least one problem.
            Problems = BuildProblems();
        }

        #region State + circuit solver
        readonly Dictionary<Color, Material> _solids = new Dictionary<Color, Material>();
        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly List<Part> _parts = new List<Part>();
        /// <summary>
        /// Starts with 48 slots; the field is not readonly, so the array itself can be replaced,
        /// unlike the readonly collections around it.
        /// </summary>
        StageLabel[] _labels = new StageLabel[48];
        readonly Dictionary<string, int> _labelIndex = new Dictionary<string, int>();
        /// <summary>
        /// Range only limits the inspector slider; a value set from code is not clamped to 10–48.
        /// </summary>
        [Header("Labels"), Range(10, 48)]
        public float labelFontPx = 22f;
        float _labelTop = -1;
        readonly Dictionary<RectTransform, float> _rowY = new Dictionary<RectTransform, float>();
        readonly List<Button> _popButtons = new List<Button>();
        readonly List<TextMeshProUGUI> _popButtonTexts = new List<TextMeshProUGUI>();
        readonly List<Outline> _popButtonOutlines = new List<Outline>();
        readonly List<PopAction> _popActions = new List<PopAction>();
        readonly List<float> _elX0 = new List<float>(), _elX1 = new List<float>(), _nodesX = new List<float>();
        /// <summary>
        /// Fixed pools of 40 wires, 40 joints, 4 leads and 4 ground parts; readonly fixes only the
        /// array references, so the slots themselves can still be filled and cleared.
        /// </summary>
        readonly Part[] _wires = new Part[40], _joints = new Part[40], _leads = new Part[4], _gnd = new Part[4];
        readonly Box3[] _boxes = new Box3[4];
        readonly Dictionary<string, Res3> _res3 = new Dictionary<string, Res3>();
        readonly Dictionary<string, Node3> _node3 = new Dictionary<string, Node3>();
        readonly List<ResHit> _resHits = new List<ResHit>();
        readonly List<Vector2> _nodeHits = new List<Vector2>();
        readonly List<List<Vector2>> _paths = new List<List<Vector2>>();
        readonly List<float> _pathShare = new List<float>();

        /// <summary>
        /// These Range limits apply only to inspector editing, as with labelFontPx.
        /// </summary>
        [Header("Stage"), Range(.008f, .06f)]
        public float labelTextSize = .02f;
        [Range(.4f, 2f)]
        public float stageScale = 1.1f;
        public Vector3 stageOffset = Vector3.zero;
        [Range(-90f, 0f)]
        public float stageTilt = -40.6f;
        [Range(.02f, .3f)]
        public float electronSize = .06f;
        [Range(0f, 4f)]
        public float glowStrength = 1.6f;
        [SerializeField] float worldLabelSize = 3f;
        public string colorProperty = "_BaseColor";
        /// <summary>
        /// SerializeField and the Header apply to both popDuration and popStartScale, because both
        /// are declared in one statement.
        /// </summary>
        [Header("Result Popup"), SerializeField] float popDuration = .35f, popStartScale = .6f;
        [SerializeField] Ease popEase = Ease.OutBack;

        /// <summary>
        /// An instance initializer, so it runs after the static constructor has built Problems.
        /// </summary>
        Prob _cur = Problems[0];
        int _mode = -1;
        readonly Dictionary<string, double> _v = new Dictionary<string, double>();
        List<Elem> _net = new List<Elem>();
        Dictionary<string, string> _names = new Dictionary<string, string>();
        bool _sw = true;
        bool _fuseOk = true;
        int _pick = -1;
        string _meter = "V";
        readonly List<Ctrl> _ctrls = new List<Ctrl>();
        readonly List<Row> _rows = new List<Row>();
        readonly List<ElRes> _els = new List<ElRes>();
        readonly Dictionary<string, KeyInfo> _info = new Dictionary<string, KeyInfo>();
        readonly List<double> _pots = new List<double>();

        #endregion

        /// <summary>
        /// Builds the house-wiring working as LaTeX rows. In the parallel case (!_hser) there is
        /// one I = V/R row per live key, then a row for the total current as the sum of the live
        /// currents and a row for R = V/I. With no live keys, the only row is I = 0. In series, a
        /// single off key stops the current, so the result is just I = 0. Otherwise the rows give R
        /// as the sum of all keys, then I = V/R, then one V = IR row per key. For example, three
        /// series keys that are all on give 2 + 3 = 5 rows.
        /// </summary>
        string HouseTex2()
        {
            List<string> lines = new List<string>();
            List<string> all = KeysAll();
            // Keys for which OffK is true are dropped here, so in parallel they get no current row
            // and add nothing to the sum.
            List<string> live = all.Where(k => !OffK(k)).ToList();
            if (!_hser)
            {
                foreach (string k in live)
                    lines.Add("I_{\\text{" + HouseTex[k] + "}} = \\frac{V}{R} = \\frac{" + Var(ColC, Val("V")) + "}{" + T(Val(k)) + "} = " + T(_info[k].I) + "\\ \\text{A}");
                if (live.Count > 0)
                {
                    lines.Add("I = " + string.Join(" + ", live.Select(k => Var(ColA, _info[k].I))) + " = " + T(_i) + "\\ \\text{A}");
                    lines.Add("R = \\frac{V}{I} = \\frac{" + T(Val("V")) + "}{" + T(_i) + "} = " + T(_req) + "\\ \\Omega");
                }
                else
                {
                    lines.Add("I = 0");
                }
            }
            else if (live.Count < all.Count)
            {
                lines.Add("I = 0");
            }
            else
            {
                lines.Add("R = " + string.Join(" + ", all.Select(k => Var(ColA, Val(k)))) + " = " + T(_req) + "\\ \\Omega");
                lines.Add("I = \\frac{V}{R} = \\frac{" + T(Val("V")) + "}{" + T(_req) + "} = " + T(_i) + "\\ \\text{A}");
                foreach (string k in all)
                    lines.Add("V_{\\text{" + HouseTex[k] + "}} = IR = " + T(_info[k].V) + "\\ \\text{V}");
            }
            // In C# source "\\\\" is two backslashes, a LaTeX row break, and each row is indented
            // with \quad.
            return string.Join(" \\\\ ", lines.Select(l => "\\quad " + l));
        }

        /// <summary>
        /// "I" and "house" both box the current, "V" boxes the probe voltage between the nodes
        /// named for _p1 and _p2, and any other ask, including null, boxes the equivalent
        /// resistance.
        /// </summary>
        string ResultTex()
        {
            switch (_cur.ask)
            {
                case "I":
                case "house":
                    return "\\quad \\therefore \\boxed{I = " + T(_i) + "\\ \\text{A}}";
                case "V":
                    return "\\quad \\therefore \\boxed{V_{" + NodeName(_p1) + NodeName(_p2) + "} = " + T(_vp) + "\\ \\text{V}}";
                default:
                    return "\\quad \\therefore \\boxed{R = " + T(_req) + "\\ \\Omega}";
            }
        }

        /// <summary>
        /// Returns a Bengali heading for the answer. Its cases line up with ResultTex, and for
        /// "house" the heading depends on whether the wiring is in series.
        /// </summary>
        string AnswerTitle()
        {
            switch (_cur.ask)
            {
                case "I":
                    return "বর্তনীর তড়িৎ প্রবাহ";
                case "V":
                    return ProbeName + " এর বিভব পার্থক্য";
                case "house":
                    return _hser ? "শ্রেণীতে প্রবাহ" : "মোট প্রবাহ";
                default:
                    return "বর্তনীর তুল্য রোধ";
            }
        }

        /// <summary>
        /// Uses the same case split as ResultTex, so the plain-text answer and its unit match the
        /// boxed LaTeX result.
        /// </summary>
        string AnswerValue()
        {
            switch (_cur.ask)
            {
                case "I":
                case "house":
                    return N(_i) + " A";
                case "V":
                    return N(_vp) + " V";
                default:
                    return N(_req) + " Ω";
            }
        }

        /// <summary>
        /// Passing true lets GetComponentInChildren find an inactive graph. If none is found,
        /// _graph stays unset, and UpdateGraph returns early for that reason.
        /// </summary>
        void SetupGraph()
        {
            ForceDistanceGraph src = GetComponentInChildren<ForceDistanceGraph>(true);
            if (!src) return;
            src.enabled = false;
            if (src.markerDot) src.markerDot.gameObject.SetActive(false);
            // A prefab asset's scene is not valid, so only an instance placed in the scene is
            // deactivated, and the asset itself is left untouched.
            if (src.axisLabelPrefab && src.axisLabelPrefab.scene.IsValid())
                src.axisLabelPrefab.SetActive(false);
            // The new child copies the source's layer so that the same camera draws it, and its
            // zero offsets with 0–1 anchors stretch it over the whole source rect.
            GameObject obj = new GameObject("CurrentGraph", typeof(RectTransform));
            obj.layer = src.gameObject.layer;
            RectTransform rt = (RectTransform)obj.transform;
            rt.SetParent(src.transform, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            // childCount already includes the new child. With no other child it gets index 0;
            // otherwise it gets index 1, right after the first existing child. For example, 3
            // existing children make a count of 4, and the index is min(1, 3) = 1.
            rt.SetSiblingIndex(Mathf.Min(1, src.transform.childCount - 1));
            _graph = obj.AddComponent<CurrentGraph>();
            _graph.raycastTarget = false;
            _graph.marginLeft = 60f;
            _graph.marginBottom = 40f;
            _graph.marginTop = 30f;
            _graph.marginRight = 24f;
            _graph.xAxisTitle = src.xAxisTitle;
            _graph.yAxisTitle = src.yAxisTitle;
            // The source's x-axis title also serves as the template for the graph's own labels.
            _graph.labelPrefab = src.xAxisTitle;
            // Font size follows the source axis title scaled by 0.8, with a floor of 12 px so
            // labels stay readable.
            if (src.xAxisTitle) _graph.labelFontSize = Mathf.Max(12f, src.xAxisTitle.fontSize * 0.8f);
            // Without an x-axis title there is no template to clone, so the graph gets no title
            // text.
            if (!src.xAxisTitle) return;
            TMP_Text title = Instantiate<TMP_Text>(src.xAxisTitle, src.transform);
            title.name = "Graph Title";
            RectTransform tr = title.rectTransform;
            // The title is anchored across the top edge with a top-centre pivot and sits 2 px
            // below the top. With stretched anchors, a sizeDelta x of -20 makes it 20 px narrower
            // than the parent, and it is 26 px tall.
            tr.anchorMin = new Vector2(0f, 1f);
            tr.anchorMax = new Vector2(1f, 1f);
            tr.pivot = new Vector2(0.5f, 1f);
            tr.localRotation = Quaternion.identity;
            tr.anchoredPosition = new Vector2(0f, -2f);
            tr.sizeDelta = new Vector2(-20f, 26f);
            title.alignment = TextAlignmentOptions.Center;
            title.enableAutoSizing = false;
            title.textWrappingMode = TextWrappingModes.NoWrap;
            title.fontSize = _graph.labelFontSize;
            _graph.titleText = title;
        }

        void UpdateGraph()
        {
            // Returns when SetupGraph found no source or when the graph is hidden, so no work is
            // done for an invisible graph.
            if (!_graph || !_graph.isActiveAndEnabled) return;
            Sim m = SimState();
            // Ohm problems plot only the first parallel element. If there is no parallel element,
            // the graph is cleared.
            if (_cur.ohm)
            {
                // সমান্তরাল পথ: শাখা প্রবাহের ভাগবাটোয়ারা
                ElRes el = _els.FirstOrDefault(x => x.par);
                if (el == null) { _graph.Clear(); return; }
                Branch b = el.br[0];
                CurrentGraph.LineView v = default;
                v.title = "সমান্তরাল পথে প্রবাহের ভাগ";
                v.xTitle = "মোট প্রবাহ";
                v.yTitle = string.Join("+", b.keys.Select(NameOf)) + " পথে প্রবাহ";
                // Total current is normalised to 1 on x, so the line runs up to the first branch's
                // share on y. For example, a share of 0.25 gives a point labelled "25%".
                v.xEnd = 1.0; v.yEnd = b.share;
                v.xNow = 1.0; v.yNow = b.share;
                v.xNeed = 1.0; v.yNeed = 1.0;
                // Lists every branch's share as a percentage rounded to the nearest whole number.
                // For example, 1/3 gives 33.
                v.slopeLabel = string.Join(", ", el.br.Select(x => string.Join("+", x.keys.Select(NameOf)) + " পথে " + Mathf.RoundToInt((float)(x.share * 100)) + "%"));
                v.pointLabel = $"{Mathf.RoundToInt((float)(b.share * 100))}%";
                _graph.ShowLine(v);
                return;
            }
            CurrentGraph.StairView st = default;
            st.title = HasP() ? "বর্তনী বরাবর বিভব ও শাখা প্রবাহ" : "বর্তনী বরাবর বিভব";
            st.V = _vs;
            // ToArray copies the list, so the graph keeps a snapshot that later solver runs don't
            // change.
            st.potentials = _pots.ToArray();
            st.reveal = null;
            st.on = m.on;
            st.p1 = _p1; st.p2 = _p2; st.Vp = _vp;
            _graph.ShowStairs(st);
        }

        /// <summary>
        /// A pooled scene object; used marks whether the slot is taken.
        /// </summary>
        class Part
        {
            public GameObject go;
            public bool used;
        }

        class Dots
        {
            public Material mat;
            public Material halo;
            public Vector4[] spots;
            public Matrix4x4[] matrices;
            public Matrix4x4[] haloMatrices;
            public int count;
            public float haloScale;
        }

        class StageLabel
        {
            public RectTransform root;
            public Image box;
            public Image edge;
            public TextMeshProUGUI text;
            public LabelLook look;
            public string raw;
            public bool used;
        }

        class Meter
        {
            public Part body;
            public Part face;
            public Part ring;
            public Part needle;
            public Part ticks;
            public Part unitText;
            public Part lowText;
            public Part highText;
            public Material ringMat;
        }

        class PopAction
        {
            public string label;
            public Action act;
            public Color color;
        }

        class Res3
        {
            public Part body;
            public Part endA;
            public Part endB;
            public Part[] bands;
            public Material solid;
            public Material clear;
            public Material[] bandMats;
        }

        class Node3
        {
            public Part post;
            public Part top;
            public Material mat;
        }

        class Box3
        {
            public Part fill;
            public Part[] edges;
            public Material fillMat;
            public Material edgeMat;
        }

        class Elem
        {
            public string r;
            public List<List<string>> p;

            /// <summary>
            /// Deep copy: mid goes into a new dictionary and each inner list of p into a new list,
            /// so edits to the clone leave the source Elem unchanged. A null p stays null.
            /// </summary>
            public Elem Clone()
            {
                Elem copy = new Elem { r = r, mid = new Dictionary<int, string>(mid) };
                if (p != null) copy.p = p.Select(list => new List<string>(list)).ToList();
                return copy;
            }

            public Dictionary<int, string> mid = new Dictionary<int, string>();
        }

        class Prob
        {
            public string id;
            public string title;
            public string src;
            public string ask;
            public bool ohm;
            public bool ground;
            public bool house;
            public bool fuse;
            public string dangling;
            public Elem[] net;
            public Dictionary<string, double> def;
            public Dictionary<string, string> names;
            public string[] nodes;
            public int p1;
            public int p2;
        }

        class Ctrl
        {
            public string key;
            public string label;
            public string unit;
            public float min;
            public float max;
            public float step;
        }

        class Row
        {
            public GameObject root;
            public Slider slider;
            public TMP_InputField input;
            public TextMeshProUGUI label;
            public TextMeshProUGUI unit;
        }

        class Branch
        {
            public List<string> keys;
            public double R;
            public double I;
            public double share;
            public bool off;
        }

        class ElRes
        {
            public bool par;
            public string key;
            public double R;
            public double I;
            public double V;
            public bool off;
            public List<Branch> br;
            public Dictionary<int, string> mid;
        }

        /// <summary>
        /// A struct, so reading _info[k] returns a copy; changing a field of that copy does not
        /// update the dictionary.
        /// </summary>
        struct KeyInfo
        {
            public double I;
            public double V;
            public bool off;
        }

        struct LabelLook
        {
            public Color back;
            public Color border;
            public Color sub;
            public Color light;
            public float size;
            public float subSize;
            public Vector2 pad;
        }

        struct ResHit
        {
            public string key;
            public float x;
            public float z;
            public float len;
            public float alpha;
        }

        /// <summary>
        /// Returned by SimState. UpdateGraph reads only the on flag from it, and only for the
        /// staircase view.
        /// </summary>
        struct Sim
        {
            public float p;
            public float sw;
            public float s1;
            public float s2;
            public bool on;
            public double I;
        }
    }
}
