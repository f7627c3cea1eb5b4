/*
 * Runs an interactive lab for four kinds of electric-field problems. Each problem stores three
 * values (a, b, c), which are copied into input rows. Any edit recomputes the answer, the
 * given-data text, the TeX solution steps and the graph, and the scene is redrawn every frame by
 * ApplySceneWeb (web stage) or ApplyScene (classic layout). Play records a start time;
 * GetPlayState turns elapsed time into per-mode progress factors that the scene, graph and phase
 * caption all read, and FinishPlay pops the result panel when progress reaches 1. Awake must
 * finish before Start: it fills default problems, wires UI by child name, disables CoulombsLaw
 * components that share UI references, and builds the arrows, field lines and web stage. Start
 * then adds listeners and loads the first problem; materials, meshes and textures passed through
 * Own are destroyed in OnDestroy.
 */
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TEXDraw = TexDrawLib.TEXDraw;
using Math = System.Math;
using Utilities.TextRenderSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// অধ্যায় ১০ – তড়িৎ ক্ষেত্র। সমস্যা বা মান বদলালে সাথে সাথে সমাধান হালনাগাদ হয়।
    ///
    /// সাধারণ (নির্ধারিত) অবস্থা = অ্যানিমেশনের শেষ অবস্থা।
    /// Play চাপলে অ্যানিমেশন চলে, শেষ হলে উত্তর ভেসে ওঠে।
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public class ElectricFieldLab : MonoBehaviour
    {
        // ─── Web stage constants ─────────────────────────────────────────
        private const int LineCount = 26;
        /// <summary>
        /// Each field-line tube runs from 0.1 to 9.5 units out along its direction; LineEnd also
        /// sizes the fixed flow-mesh bounds as a cube of side 2 × 9.5 = 19.
        /// </summary>
        private const float LineStart = 0.1f;
        private const float LineEnd = 9.5f;
        /// <summary>
        /// Source sphere radius used on the web stage in every mode except PointChargeField, where
        /// the radius comes from R instead.
        /// </summary>
        private const float SourceRadius = 0.45f;
        /// <summary>
        /// Default distance of point P below the source centre; PointChargeField replaces it with
        /// the animated r times MetreScale.
        /// </summary>
        private const float PointDepth = 4.4f;
        /// <summary>
        /// Converts problem metres to stage units. Example: R = 0.03 m gives 0.0405, which is
        /// clamped up to 0.12; r = 1 m puts P 1.35 units below the source.
        /// </summary>
        private const float MetreScale = 1.35f;
        /// <summary>
        /// Height of the source centre above the top of the object named Floor, applied once in
        /// BuildWebStage.
        /// </summary>
        private const float SourceHeight = 7.4f;

        /// <summary>
        /// Hex colours passed to \color in Var; the solution steps tag the a value with ColA, the b
        /// value with ColB and the c value with ColC.
        /// </summary>
        private const string ColA = "4ECDC4";
        private const string ColB = "5EE09B";
        private const string ColC = "FFD93D";
        /// <summary>
        /// Floor for divisors and zero test for formatting: any |v| below 1e-300 prints as "0" in
        /// Tex and Plain.
        /// </summary>
        private const double Tiny = 1e-300;

        /// <summary>
        /// Set only at the end of BuildWebStage; Update uses it to choose ApplySceneWeb over
        /// ApplyScene and to skip billboarding.
        /// </summary>
        private bool _stageReady;
        /// <summary>
        /// One label per Tag value, indexed by (int)Tag; the array length is Tag.Count.
        /// </summary>
        private StageLabel[] _labels;
        private SectionLabelUI _labelUi;
        private Transform _fieldLines;
        /// <summary>
        /// LineCount unit directions that are shared by the tubes, the cone heads and the flow
        /// markers, so all three stay aligned.
        /// </summary>
        private Vector3[] _dirs;
        private Mesh _coneMesh;
        private Mesh _flowMesh;
        /// <summary>
        /// Six vertices per flow marker for 52 markers, which is two per field line; it is
        /// rewritten each frame and reassigned to _flowMesh.
        /// </summary>
        private Vector3[] _flowVerts;
        /// <summary>
        /// Together with _coneRadius this forms the cache key for rebuilding the cone heads; it
        /// starts at 0, so the first nonzero sign always triggers a build.
        /// </summary>
        private int _coneSign;
        private Transform _glow;
        private Material _glowMat;
        private LineRenderer _dimLine;

        // ─── Physics ─────────────────────────────────────────────────────
        [Header("Physics")]
        public double K = 9e9;
        /// <summary>
        /// Gravitational acceleration used to compute the weight m·g in Balance.
        /// </summary>
        public double G = 9.8;

        [Header("Problems (Dropdown index = list index)")]
        [SerializeField] private List<Problem> problems = new List<Problem>();

        // ─── Scene objects ───────────────────────────────────────────────
        [Header("Scene — Objects")]
        public Transform sourceCharge;
        public Transform pointP;
        public Transform testCharge;
        public Transform probeMarker;
        /// <summary>
        /// Normalized before use; a near-zero vector falls back to Vector3.right in both scene
        /// layouts.
        /// </summary>
        public Vector3 sideDirection = Vector3.right;
        /// <summary>
        /// Classic layout only: the side distance of the test charge from P when ps.off is 1, at
        /// the start of play.
        /// </summary>
        public float approachDistance = 3f;
        public float fieldArrowSideOffset = 1.2f;

        [Header("Scene — Arrows")]
        public LabArrow forceArrow;
        public LabArrow weightArrow;
        public LabArrow fieldArrow;
        /// <summary>
        /// VisualDistance clamps the scaled distance from source to P into [minVisualDistance,
        /// maxVisualDistance].
        /// </summary>
        public float minVisualDistance = 0.5f;
        public float maxVisualDistance = 7f;
        /// <summary>
        /// Classic force arrows map |F|/maxF onto this length range. AutoBuild raises both ends to
        /// at least 0.6 and 3 test-sphere diameters.
        /// </summary>
        public float arrowMinLength = 0.4f;
        public float arrowMaxLength = 2.6f;

        [Header("Scene — Field")]
        [SerializeField] private ForceFieldSpawnerArrow fieldSpawner;
        [Header("Scene — Field Lines")]
        public bool showFieldLines = true;

        [Header("Scene — Colors")]
        public Color positiveColor = new Color(1f, 0.369f, 0.471f);
        public Color negativeColor = new Color(0.341f, 0.651f, 1f);
        public Color neutralColor = new Color(0.56f, 0.64f, 0.76f);
        public Color fieldColor = new Color(0.247f, 0.839f, 0.769f);
        public Color forceColor = new Color(1f, 0.784f, 0.341f);
        public Color weightColor = new Color(0.714f, 0.612f, 1f);
        /// <summary>
        /// Resolved to a property ID once in Awake, so changing the value afterwards does not
        /// affect Tint; it is also copied to each built LabArrow.
        /// </summary>
        public string colorProperty = "_BaseColor";

        [Header("Scene — World Labels")]
        public TMP_Text sourceTitleText;
        public TMP_Text sourceValueText;
        public TMP_Text sourceSignText;
        public TMP_Text testTitleText;
        public TMP_Text testValueText;
        public TMP_Text testSignText;
        /// <summary>
        /// World offset added to the midpoint between source and P to place the classic distance
        /// text.
        /// </summary>
        public Vector3 distanceLabelOffset = new Vector3(-1.6f, 0f, 0f);
        public TMP_Text distanceText;

        [Header("Scene — Balance Motion")]
        public float balanceAcceleration = 6f;
        public float riseLimit = 1.5f;
        public float dropLimit = 1.8f;

        // ─── UI ──────────────────────────────────────────────────────────
        [Header("UI — Mode")]
        public TMP_Dropdown modeDropdown;

        [Header("UI — Inputs")]
        public TMP_InputField inputA;
        public Slider sliderA;
        public TextMeshProUGUI labelA;
        public TMP_InputField inputB;
        public Slider sliderB;
        public TextMeshProUGUI labelB;
        public TMP_InputField inputC;
        public Slider sliderC;
        public TextMeshProUGUI labelC;

        [Header("UI — Text Panels")]
        [SerializeField] private TextMeshProUGUI exampleLabel;
        [SerializeField] private TextMeshProUGUI panelInfoTxt;
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;
        [SerializeField] private TextMeshProUGUI phaseLabel;

        [Header("UI — Graph")]
        [SerializeField] private FieldLabGraph graph;
        [SerializeField] private TextMeshProUGUI graphTitle;

        [Header("UI — Result Popup")]
        [SerializeField] private Image resultPanel;
        [SerializeField] private TextMeshProUGUI resultLabel;
        [SerializeField] private float popDuration = 0.35f;
        [SerializeField] private float popStartScale = 0.6f;
        [SerializeField] private Ease popEase = Ease.OutBack;

        [Header("UI — Buttons")]
        public Button playButton;
        public Button resetButton;

        /// <summary>
        /// Falls back to the font of the question label when not assigned, both in
        /// PrepareWorldLabels and in AutoBuild.
        /// </summary>
        [SerializeField] private TMP_FontAsset worldLabelFont;
        [SerializeField] private float worldLabelSize = 3f;

        [Header("Auto Setup")]
        [SerializeField] private bool autoBuildMissing = true;
        /// <summary>
        /// When true, Awake disables any enabled CoulombsLaw component that references the same UI
        /// objects as this lab.
        /// </summary>
        [SerializeField] private bool disableOldCoulombsLaw = true;
        [SerializeField] private Material arrowMaterial;
        [SerializeField] private RectTransform labelUI;
        /// <summary>
        /// Passed to SectionLabelUI only once, when the first stage label is built; later changes
        /// have no effect.
        /// </summary>
        [Range(10f, 48f)] public float labelFontPx = 22f;

        [Header("Web 3D Layout (same as the web lab)")]
        public bool webLayout = true;
        [Tooltip("Label text height as a fraction of the screen height")]
        public float labelSize = 0.016f;

        // ─── Logic ───────────────────────────────────────────────────────
        private double _a, _b, _c;
        /// <summary>
        /// True while the animation runs; any value edit, reload or FinishPlay clears it.
        /// </summary>
        private bool _playing;
        /// <summary>
        /// Set by StartPlay and cleared on reload; RefreshUI rewrites the result label only after a
        /// play has finished.
        /// </summary>
        private bool _playedOnce;
        /// <summary>
        /// Time.time at the moment Play was pressed; GetPlayState divides the elapsed time by
        /// Duration().
        /// </summary>
        private float _playStart;
        /// <summary>
        /// Vertical offset of the test particle in BalanceWeight, integrated every frame by
        /// StepBalance together with _riseVelocity.
        /// </summary>
        private float _rise;
        private float _riseVelocity;
        /// <summary>
        /// -1 means no problem is loaded, so Update does nothing; ResetToFirst sets it to -1 to
        /// force OnModeChanged to reload index 0.
        /// </summary>
        private int _activeMode = -1;
        /// <summary>
        /// True while slider limits are being changed, so the listener ignores the clamping events
        /// those changes fire.
        /// </summary>
        private bool _applyingRow;

        [Header("Play Durations (seconds)")]
        public float forceDuration = 4.2f;
        public float pointDuration = 4.8f;
        public float balanceDuration = 6.5f;
        public float sameDuration = 7f;

        // ─── Performance caches ──────────────────────────────────────────
        private CanvasGroup _resCg;
        /// <summary>
        /// The result panel's transform and CanvasGroup, cached once so the pop tween only changes
        /// scale and alpha.
        /// </summary>
        private RectTransform _resRt;
        private Sequence _resSeq;
        private MaterialPropertyBlock _mpb;
        private int _colorId;
        private int _legacyColorId;
        private Camera _cam;
        /// <summary>
        /// Renderers of each tinted transform, gathered once, excluding TMP text renderers.
        /// </summary>
        private readonly Dictionary<Transform, Renderer[]> _renderCache = new Dictionary<Transform, Renderer[]>();
        /// <summary>
        /// Stores the unprocessed text last given to each world label, so MultiLangText.Process
        /// runs only when the text changes.
        /// </summary>
        private readonly Dictionary<TMP_Text, string> _rawText = new Dictionary<TMP_Text, string>();
        /// <summary>
        /// Last colour applied per transform; Tint returns early when the colour is unchanged.
        /// </summary>
        private readonly Dictionary<Transform, Color> _tintCache = new Dictionary<Transform, Color>();
        /// <summary>
        /// Measured Body per transform. Body is a struct, so SetBodyRadius must write the changed
        /// copy back into the dictionary.
        /// </summary>
        private readonly Dictionary<Transform, Body> _bodies = new Dictionary<Transform, Body>();
        private string _lastPhase;
        /// <summary>
        /// Inspector font sizes captured in Awake before auto-sizing is switched off; FitOnce uses
        /// them as the upper limit.
        /// </summary>
        private float _questionSize;
        private float _givenSize;
        /// <summary>
        /// Lets OnEnable skip its reset on the first enable, which Unity runs before Start has
        /// added the listeners.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Static cone head mesh shared by every arrow of every instance; ConeMesh builds it once.
        /// </summary>
        private static Mesh _cone;

        private static readonly Color Ink = new Color(0.863f, 0.91f, 0.969f);
        private static readonly Color Muted = new Color(0.561f, 0.639f, 0.761f);
        private static readonly Color LabelBack = new Color(0.031f, 0.071f, 0.122f, 0.72f);
        /// <summary>
        /// Static scratch lists reused whenever the cone heads are rebuilt, so no new lists are
        /// allocated.
        /// </summary>
        private static readonly List<Vector3> TmpVerts = new List<Vector3>();
        private static readonly List<int> TmpTris = new List<int>();
        /// <summary>
        /// Invariant culture, so parsing and formatting always use "." as the decimal separator
        /// regardless of system locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Field names looked up by reflection in both this class and CoulombsLaw; a name missing
        /// from either side is skipped.
        /// </summary>
        private static readonly string[] CopyFields =
        {
            "modeDropdown", "inputA", "sliderA", "labelA", "inputB", "sliderB", "labelB",
            "inputC", "sliderC", "labelC", "exampleLabel", "panelInfoTxt",
            "eq1ExplanationTxt", "eq1ResultTxt", "resultPanel", "resultLabel",
            "playButton", "resetButton", "fieldSpawner"
        };

        // ═════════════════════════════════════════════════════════════════
        //  Init
        // ═════════════════════════════════════════════════════════════════
        private void Awake()
        {
            // Falls back to the built-in book problems so the dropdown and Current always have at
            // least one entry at runtime.
            if (problems == null || problems.Count == 0)
                problems = DefaultProblems();

            _mpb = new MaterialPropertyBlock();
            // Both colour property IDs are cached, so Tint and SolidMaterial can set the custom
            // one and the legacy _Color.
            _colorId = Shader.PropertyToID(colorProperty);
            _legacyColorId = Shader.PropertyToID("_Color");
            // Camera.main can be null here; ApplySceneWeb and BillboardLabels look it up again.
            _cam = Camera.main;

            // Searches inactive children as well, so a spawner on a hidden object is still found.
            if (!fieldSpawner) fieldSpawner = GetComponentInChildren<ForceFieldSpawnerArrow>(true);
            // Wiring runs before DisableConflictingCoulombsLaw so that the references it compares
            // are filled. ApplyWebConstants runs before AutoBuild so AutoBuild's Mathf.Max treats
            // the web arrow lengths as a minimum.
            if (autoBuildMissing) AutoWireSection();
            // Runs after wiring so that CoulombsLaw components sharing the wired UI are found and
            // switched off before they can react to it.
            if (disableOldCoulombsLaw) DisableConflictingCoulombsLaw();
            if (autoBuildMissing)
            {
                if (webLayout) ApplyWebConstants();
                else PrepareWorldLabels();
                AutoBuild();
            }

            // Hides the panel at alpha 0 and scale popStartScale while keeping its GameObject
            // active, ready for PopResult.
            CacheResultPanel();

            if (exampleLabel)
            {
                // Captured before auto-sizing is turned off, so FitOnce later fits down from the
                // designed size.
                _questionSize = exampleLabel.fontSize;
                exampleLabel.enableAutoSizing = false;
            }
            if (panelInfoTxt)
            {
                _givenSize = panelInfoTxt.fontSize;
                panelInfoTxt.enableAutoSizing = false;
            }
        }

        /// <summary>web lab-এর constant (public)।</summary>
        private void ApplyWebConstants()
        {
            // Overwrites inspector values with fixed web-stage numbers whenever webLayout is on;
            // edits to these fields in the inspector are lost in that case.
            approachDistance = 5f;
            fieldArrowSideOffset = 1.7f;
            arrowMinLength = 0.5f;
            arrowMaxLength = 3.5f;
            balanceAcceleration = 60f;
            riseLimit = 2.4f;
            dropLimit = 2.4f;
        }

        /// <summary>cull off করা রঙিন material — টিউবের দুই পাশই দেখা যায়।</summary>
        private Material SolidMaterial(Color c)
        {
            // Copies the shared arrow material so each colour gets its own instance. Both colour
            // properties are set so either shader convention picks up the colour, and the copy is
            // registered for destruction.
            Material m = new Material(ArrowMaterial());
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
            if (m.HasProperty(_colorId)) m.SetColor(_colorId, c);
            if (m.HasProperty(_legacyColorId)) m.SetColor(_legacyColorId, c);
            return Own(m);
        }

        /// <summary>
        /// Adds non-null objects to _owned and returns the same object, so a creation can be
        /// wrapped inline.
        /// </summary>
        private T Own<T>(T obj) where T : Object
        {
            if (obj) _owned.Add(obj);
            return obj;
        }

        /// <summary>নিজের বানানো Material/Mesh/Texture ধ্বংস করা।</summary>
        private void OnDestroy()
        {
            // Destroys every registered material, mesh and texture. The static cone mesh and
            // arrowMaterial are not in the list and survive.
            foreach (Object o in _owned) if (o) Destroy(o);
            _owned.Clear();
        }

        /// <summary>
        /// Every Unity object created through Own; OnDestroy empties it.
        /// </summary>
        private readonly List<Object> _owned = new List<Object>();

        /// <summary>
        /// Uses the Sprites/Default shader for transparent overlays. It returns null when that
        /// shader is not found, and callers either fall back to SolidMaterial or skip the object.
        /// </summary>
        private Material OverlayMaterial(Color c, Texture tex = null)
        {
            Shader sh = LabShaders.Find("Sprites/Default");
            if (!sh) return null;
            Material m = new Material(sh) { color = c };
            if (tex) m.mainTexture = tex;
            return Own(m);
        }

        /// <summary>
        /// Creates a child mesh object with shadows disabled; the mesh and material are assigned as
        /// shared, not copied.
        /// </summary>
        private static MeshRenderer AddMeshObject(string name, Transform parent, Mesh mesh, Material mat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// Returns two unit vectors perpendicular to d and to each other. Up is swapped for right
        /// when d is nearly vertical (|y| ≥ 0.9) so the cross product never collapses; for d =
        /// (0,1,0), u = (0,0,-1).
        /// </summary>
        private static void Basis(Vector3 d, out Vector3 u, out Vector3 w)
        {
            u = Vector3.Cross(d, Mathf.Abs(d.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            w = Vector3.Cross(d, u);
        }

        /// <summary>
        /// কেন্দ্র থেকে চারদিকে সমানভাবে ছড়ানো টিউব = ক্ষেত্র রেখা।
        /// সাথে তীরের মেশ আর প্রবাহের মেশ।
        /// </summary>
        private void BuildFieldLines(Transform root)
        {
            // Returns early when field lines are disabled or have already been built, so calling
            // AutoBuild again adds no duplicates.
            if (!showFieldLines || _fieldLines) return;

            // Spreads LineCount directions evenly over a sphere. z steps from 1 − 1/26 ≈ 0.962
            // down to −0.962, and rr is the matching ring radius, so every direction has unit
            // length.
            _dirs = new Vector3[LineCount];
            for (int i = 0; i < LineCount; i++)
            {
                float z = 1f - (i + 0.5f) / LineCount * 2f;   // golden-angle fibonacci বিন্যাস
                float rr = Mathf.Sqrt(1f - z * z);
                float ang = i * 2.39996f;
                _dirs[i] = new Vector3(Mathf.Cos(ang) * rr, z, Mathf.Sin(ang) * rr);
            }

            Transform all = new GameObject("FieldLines").transform;
            all.SetParent(root, false);

            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            // All 26 thin four-sided tubes are merged into one mesh, so the lines draw as a single
            // object.
            foreach (Vector3 dir in _dirs)
            {
                Basis(dir, out Vector3 u, out Vector3 w);
                AddTube(verts, tris, dir * LineStart, dir * LineEnd, 0.012f, 0.012f, u, w, 4);
            }

            Mesh mesh = Own(new Mesh { name = "FieldLines" });
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            // The tubes are drawn at alpha 0.3 on the overlay shader. If that shader is missing,
            // an opaque darkened colour is used instead.
            Color tubeCol = fieldColor;
            tubeCol.a = 0.3f;
            Material tubeMat = OverlayMaterial(tubeCol);
            if (!tubeMat)
                tubeMat = SolidMaterial(Color.Lerp(Color.black, fieldColor, 0.45f));
            AddMeshObject("Lines", all, mesh, tubeMat);

            // তীর—সবগুলো এক মেশে, সাইন বা ব্যাসার্ধ বদলালে বানানো হয়
            _coneMesh = Own(new Mesh { name = "FieldLineHeads" });
            AddMeshObject("Heads", all, _coneMesh, SolidMaterial(fieldColor));

            // প্রবাহ—ছোট অষ্টতলকের গুচ্ছ; প্রতি ফ্রেমে শুধু ভার্টেক্স হালনাগাদ হয়
            const int FlowQuads = 52;
            _flowVerts = new Vector3[FlowQuads * 6];
            int[] flowTris = new int[FlowQuads * 24];
            // Eight triangles over the six marker vertices, which UpdateFieldLines places at ±x
            // (0,1), ±y (2,3) and ±z (4,5); each marker adds q × 6 to the indices.
            int[] box = { 0, 2, 4, 4, 2, 1, 1, 2, 5, 5, 2, 0, 0, 4, 3, 4, 1, 3, 1, 5, 3, 5, 0, 3 };
            for (int q = 0; q < FlowQuads; q++)
                for (int k = 0; k < 24; k++)
                    flowTris[q * 24 + k] = q * 6 + box[k];
            _flowMesh = Own(new Mesh { name = "FieldFlow" });
            _flowMesh.MarkDynamic();
            _flowMesh.vertices = _flowVerts;    // প্রথমবার—সব শূন্যে
            _flowMesh.triangles = flowTris;
            // The bounds are set once to cover the whole line length, because the vertices move
            // every frame and the bounds are never recalculated.
            _flowMesh.bounds = new Bounds(Vector3.zero, Vector3.one * (2f * LineEnd));
            AddMeshObject("Flow", all, _flowMesh,
                SolidMaterial(Color.Lerp(fieldColor, Color.white, 0.3f)));

            _fieldLines = all;
            // Kept hidden until UpdateFieldLines receives a nonzero sign.
            all.gameObject.SetActive(false);
        }

        /// <summary>
        /// web lab-এর মঞ্চ: মেঝের উপরে উৎস গোলক, লেবেল, গ্লো আর দূরত্ব রেখা।
        /// </summary>
        private void BuildWebStage(Transform root)
        {
            // গোলক মেঝের উপর—মেঝেটা নাম ধরে খোঁজা হয়
            Transform floor = FindDeep("Floor");
            // Places the source centre SourceHeight above the floor top. Example: floor top at y =
            // 0 and centre at y = 2 give a lift of 5.4, which moves the centre to y = 7.4.
            Renderer floorRenderer = floor ? floor.GetComponent<Renderer>() : null;
            if (floorRenderer)
            {
                float minY = floorRenderer.bounds.max.y;
                float lift = minY + SourceHeight - Center(sourceCharge).y;
                sourceCharge.position += Vector3.up * lift;
            }
            // গোলকের নিজের Canvas লেবেলগুলো বন্ধ
            foreach (Canvas c in sourceCharge.GetComponentsInChildren<Canvas>(true)) c.gameObject.SetActive(false);
            foreach (Canvas c in testCharge.GetComponentsInChildren<Canvas>(true)) c.gameObject.SetActive(false);

            Material backMat = OverlayMaterial(LabelBack);
            // One label per Tag. The two sign badges are scaled 1.4 and have no background; the
            // radius and ghost labels are scaled 0.92.
            _labels = new StageLabel[(int)Tag.Count];
            for (int i = 0; i < _labels.Length; i++)
            {
                Tag tag = (Tag)i;
                bool badge = tag == Tag.SrcSign || tag == Tag.TestSign;
                bool small = tag == Tag.Radius || tag == Tag.Ghost;
                _labels[i] = BuildStageLabel(tag.ToString(), root,
                                             badge ? 1.4f : small ? 0.92f : 1f,
                                             badge ? null : backMat);
            }

            // গ্লো—web lab-এর source-glow সমতুল্য
            Material glowMat = OverlayMaterial(Color.white, Own(GlowTexture()));
            if (glowMat)
            {
                GameObject g = GameObject.CreatePrimitive(PrimitiveType.Quad);
                g.name = "SourceGlow";
                // The collider is removed at once so the quad does not take part in physics or
                // raycasts.
                DestroyImmediate(g.GetComponent<Collider>());
                g.transform.SetParent(root, false);
                MeshRenderer mr = g.GetComponent<MeshRenderer>();
                mr.sharedMaterial = glowMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
                _glow = g.transform;
                _glowMat = glowMat;
            }

            // The dashed r marker is a two-point world-space line, disabled until ApplySceneWeb
            // shows the distance.
            Material dimMat = OverlayMaterial(Muted);
            if (dimMat)
            {
                GameObject d = new GameObject("DistanceLine");
                d.transform.SetParent(root, false);
                _dimLine = d.AddComponent<LineRenderer>();
                _dimLine.sharedMaterial = dimMat;
                _dimLine.positionCount = 2;
                _dimLine.useWorldSpace = true;
                _dimLine.widthMultiplier = 0.035f;
                _dimLine.shadowCastingMode = ShadowCastingMode.Off;
                _dimLine.enabled = false;
            }

            // From here on Update uses ApplySceneWeb.
            _stageReady = true;
        }

        private StageLabel BuildStageLabel(string name, Transform parent, float sizeMul, Material backMat)
        {
            // Created lazily on first use; font and pixel size are read only at that moment.
            _labelUi ??= new SectionLabelUI(transform, labelUI) { fontPx = labelFontPx, font = worldLabelFont };
            return new StageLabel { ui = _labelUi.Build(name, sizeMul, backMat, true) };
        }

        /// <summary>web lab-এর radial-gradient sprite-এর সমতুল্য গ্লো টেক্সচার।</summary>
        private static Texture2D GlowTexture()
        {
            // 64×64 white texture whose alpha is (1 − d)², where d is the distance from the centre
            // in [-1,1] coordinates. Example: d = 0.5 gives alpha 0.25, and the edges and corners
            // are 0. Apply(false, true) uploads it and drops the CPU copy.
            const int n = 64;
            Texture2D tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            Color32[] px = new Color32[n * n];
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float fx = (x + 0.5f) / n * 2f - 1f;
                    float fy = (y + 0.5f) / n * 2f - 1f;
                    float dist = Mathf.Sqrt(fx * fx + fy * fy);
                    float a = Mathf.Clamp01(1f - dist);
                    px[y * n + x] = new Color(1f, 1f, 1f, a * a);
                }
            tex.SetPixels32(px);
            tex.Apply(false, true);
            return tex;
        }

        /// <summary>a থেকে b পর্যন্ত একটা টিউব/শঙ্কু (দুই প্রান্তে আলাদা ব্যাসার্ধ)।</summary>
        private static void AddTube(List<Vector3> verts, List<int> tris, Vector3 a, Vector3 b,
                                    float radiusA, float radiusB, Vector3 u, Vector3 w, int sides)
        {
            // Adds a ring of vertex pairs, with even indices on the a end and odd indices on the b
            // end, then two triangles per side that wrap back to the first pair. A radiusB of 0
            // collapses the b end to a point and makes a cone.
            int start = verts.Count;
            for (int s = 0; s < sides; s++)
            {
                float ang = s * Mathf.PI * 2f / sides;
                Vector3 dir = u * Mathf.Cos(ang) + w * Mathf.Sin(ang);
                verts.Add(a + dir * radiusA);
                verts.Add(b + dir * radiusB);
            }
            for (int s = 0; s < sides; s++)
            {
                int i = start + s * 2, j = start + ((s + 1) % sides) * 2;
                tris.Add(i); tris.Add(i + 1); tris.Add(j);
                tris.Add(j); tris.Add(i + 1); tris.Add(j + 1);
            }
        }

        private float _coneRadius = -1f;   // -1 = এখনো তৈরি হয়নি

        /// <summary>
        /// ক্ষেত্র রেখা + তীর—কেবল সাইন/ব্যাসার্ধ বদলালে তীর নতুন করে তৈরি হয়;
        /// তীরের দিক: ধনাত্মক হলে বাইরে, ঋণাত্মক হলে ভিতরে।
        /// প্রবাহ = রেখা বরাবর চলমান ছোট বিন্দু।
        /// </summary>
        private void UpdateFieldLines(int sign, Vector3 center, float radius)
        {
            // Nothing happens until BuildFieldLines has run; sign 0 hides the whole group.
            if (!_fieldLines) return;
            bool showing = sign != 0;
            if (_fieldLines.gameObject.activeSelf != showing)
                _fieldLines.gameObject.SetActive(showing);
            if (!showing) return;

            _fieldLines.position = center;

            // Phase shared by all flow markers, advancing 0.18 per second, so each marker loops
            // about every 5.6 s.
            float dir = Time.time * 0.18f;

            // The cone heads are rebuilt only when the sign flips or the radius moves by more than
            // 0.005, not every frame.
            if (sign != _coneSign || Mathf.Abs(radius - _coneRadius) > 0.005f)
            {
                _coneSign = sign;
                _coneRadius = radius;
                List<Vector3> verts = TmpVerts; List<int> tris = TmpTris;
                verts.Clear(); tris.Clear();
                foreach (Vector3 d in _dirs)
                {
                    Basis(d, out Vector3 u, out Vector3 w);
                    for (int k = 0; k < 3; k++)      // একটা রেখায় তিনটা তীর
                    {
                        // Three heads per line at radius + 1.2, + 2.8 and + 4.4, each 0.24 long.
                        // With radius 0.45 they sit at 1.65, 3.25 and 4.85.
                        float end = radius + 1.2f + k * 1.6f;
                        Vector3 lo = d * (end - 0.12f), hi = d * (end + 0.12f);
                        // With positive sign the base is at lo and the tip at hi, pointing
                        // outward; negative reverses the ends so the tip points toward the centre.
                        if (sign > 0) AddTube(verts, tris, lo, hi, 0.08f, 0f, u, w, 10);
                        else AddTube(verts, tris, hi, lo, 0.08f, 0f, u, w, 10);   // মাথা ভিতরে
                    }
                }
                _coneMesh.Clear();
                _coneMesh.SetVertices(verts);
                _coneMesh.SetTriangles(tris, 0);
                _coneMesh.RecalculateBounds();
            }

            // প্রবাহ: ধনাত্মক হলে বাইরের দিকে, ঋণাত্মক হলে ভিতরের দিকে চলে
            for (int n = 0; n < LineCount; n++)
                for (int k = 0; k < 2; k++)
                {
                    // Each marker's position along its line in [0,1): lines are offset by 0.137
                    // and the second marker is half a loop behind. The marker sits at radius + r ×
                    // 8.5 outward, or uses 1 − r inward. Example: radius 0.45 and r = 0.2 give
                    // 2.15 outward and 7.25 inward.
                    float r = Mathf.Repeat(dir + n * 0.137f + k * 0.5f, 1f);
                    Vector3 head = _dirs[n] * (radius + (sign > 0 ? r : 1f - r) * 8.5f);
                    int b = (n * 2 + k) * 6;
                    _flowVerts[b]     = head + Vector3.right   * 0.05f;
                    _flowVerts[b + 1] = head - Vector3.right   * 0.05f;
                    _flowVerts[b + 2] = head + Vector3.up      * 0.05f;
                    _flowVerts[b + 3] = head - Vector3.up      * 0.05f;
                    _flowVerts[b + 4] = head + Vector3.forward * 0.05f;
                    _flowVerts[b + 5] = head - Vector3.forward * 0.05f;
                }
            // The vertex array must be reassigned for the mesh to take the new positions.
            _flowMesh.vertices = _flowVerts;
        }

        /// <summary>
        /// web lab screenScale-এর সমতুল্য: দৃশ্যমান উচ্চতা × labelSize ÷ (font × 0.1)।
        /// </summary>
        private float ScreenScale(Vector3 pos, float fontSize)
        {
            // Depth along the camera's view is clamped to at least 0.5. Perspective cameras use
            // depth × tan(fov/2) as the visible half-height; orthographic cameras use their size.
            Vector3 fwd = _cam.transform.forward;
            float depth = Mathf.Max(Vector3.Dot(pos - _cam.transform.position, fwd), 0.5f);
            float halfH = _cam.orthographic
                ? _cam.orthographicSize
                : depth * Mathf.Tan(_cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // The font factor is 0.1. Example: halfH 5, labelSize
            // 0.016 and font 22 give 10 × 0.016 / 2.2 ≈ 0.073.
            return halfH * 2f * labelSize / Mathf.Max(fontSize * 0.1f, 0.0001f);
        }

        /// <summary>
        /// Clearing the cached prefix makes the next ShowValue on this tag see a change and rewrite
        /// its text.
        /// </summary>
        private void ShowLabel(Tag tag, string text, Vector3 pos, Color color, int anchor = 0)
        {
            StageLabel sl = _labels[(int)tag];
            sl.prefix = null;
            _labelUi.SetText(sl.ui, text, true);
            _labelUi.Place(sl.ui, _cam, pos, color, anchor);
        }

        /// <summary>
        /// Rebuilds the label text only when the prefix, suffix or value changes; the label is
        /// still repositioned every call.
        /// </summary>
        private void ShowValue(Tag tag, string prefix, double value, string suffix,
                               Vector3 pos, Color color, int anchor = 0)
        {
            StageLabel sl = _labels[(int)tag];
            if (sl.prefix != prefix || sl.suffix != suffix || sl.value != value)
            {
                sl.prefix = prefix;
                sl.suffix = suffix;
                sl.value = value;
                // লেখা কেবল মান বদলালেই হালনাগাদ হয়
                _labelUi.SetText(sl.ui, prefix + Plain(value) + suffix, true);
            }
            _labelUi.Place(sl.ui, _cam, pos, color, anchor);
        }

        /// <summary>
        /// Puts +, − (U+2212) or 0 on the sphere surface facing the camera, 0.05 units outside the
        /// radius.
        /// </summary>
        private void ShowSign(Tag tag, double value, Vector3 center, float radius)
        {
            string sign = value > 0 ? "+" : (value < 0 ? "−" : "0");
            Vector3 side = (_cam.transform.position - center).normalized;
            ShowLabel(tag, sign, center + side * (radius + 0.05f), Color.white);
        }

        private void ResetLabelWidths()
        {
            // Does nothing until a stage label has been built.
            _labelUi?.Resize();
        }

        private void HideLabel(Tag tag)
        {
            SectionLabelUI.Hide(_labels[(int)tag].ui);
        }

        /// <summary>গোলকের মূল মেশের স্কেল বদলে ব্যাসার্ধ বসানো।</summary>
        private void SetBodyRadius(Transform t, float radius)
        {
            // Resizes by scaling the largest child mesh. Example: baseRadius 0.5, base scale 1 and
            // radius 0.45 give scale 0.9. Nothing changes when no mesh was found or the radius is
            // already equal.
            Body body = GetBody(t);
            if (!body.mesh || body.baseRadius <= 0f || Mathf.Approximately(body.radius, radius)) return;
            body.mesh.localScale = body.baseScale * (radius / body.baseRadius);
            body.radius = radius;
            // Writes the changed struct back so later calls see the new radius.
            _bodies[t] = body;
        }

        /// <summary>
        /// web lab-এর runProblem—সব লেবেল গোলকের/পয়েন্টের পাশে, মঞ্চ মেঝেতে।
        /// </summary>
        private void ApplySceneWeb(PlayState ps)
        {
            // Returns without drawing when there is no camera or either sphere is missing.
            if (!_cam) _cam = Camera.main;
            if (!_cam || !sourceCharge || !testCharge) return;

            Vector3 side = sideDirection.sqrMagnitude > 1e-6f ? sideDirection.normalized : Vector3.right;
            Vector3 up = Vector3.up;
            // Defaults: positive source, no test charge, no rise. weightForce −1 means no weight
            // arrow; ghostPrefix null means no ghost label.
            int sign = 1;
            bool pointMode = false;
            float sourceR = SourceRadius;
            float pointDepth = PointDepth;
            float rise = 0f;
            double eCenter = 0, pointR = 0;
            bool pointInside = false, showTest = false;
            double testQ = 0, netF = 0, maxF = 1, weightForce = -1;
            float testR = 0f;
            string testKind = "";
            string forceText = "F = ";
            string ghostPrefix = null;
            double ghostValue = 0;

            switch (Mode)
            {
                // Example with the defaults Q = 5, r = 1, R = 0.03: sourceR = max(0.0405, 0.12) =
                // 0.12, P is 1.35 below, and E = 9e9 × 5 / 1 = 4.5e10. pointR follows r × probe
                // during play.
                case LabType.PointChargeField:
                    pointMode = true;
                    sign = Math.Sign(_a);
                    sourceR = Mathf.Max((float)_c * MetreScale, 0.12f);
                    pointR = _b * ps.probe;
                    pointDepth = (float)Math.Max(pointR, 0) * MetreScale;
                    PointField(pointR, out pointInside, out eCenter);
                    break;
                case LabType.BalanceWeight:
                    Balance(out double weight, out _, out double eApplied, out _);
                    // The source sign is the opposite of the test charge sign, so q′E points
                    // against the weight. An electron (b < 0) gives sign 1 and a downward field,
                    // so the force on it points up.
                    sign = _b < 0 ? 1 : -1;
                    // The applied field ramps from 0 to c × E₀ while mk rises during play.
                    eCenter = eApplied * ps.mk;
                    rise = _rise;
                    showTest = true;
                    testQ = _b;
                    netF = _b * eCenter;           // কণাটায় বল
                    // Both arrows are scaled against 2.2 × weight, so at balance the force and
                    // weight arrows have the same length.
                    maxF = weight * 2.2;
                    forceText = "q′E = ";
                    testKind = _b < 0 ? "ইলেকট্রন" : "কণা";
                    testR = 0.3f;
                    weightForce = weight;
                    break;
                case LabType.SamePoint:
                    eCenter = SameField();
                    // The first charge is shown only during the first part of play (which = 1);
                    // otherwise the second charge with F₂ = E × q′₂ is shown.
                    bool stageA = _playing && ps.which == 1;
                    showTest = true;
                    testQ = stageA ? _a : _c;                 // চার্জ
                    netF = stageA ? _b : eCenter * _c;        // বল
                    // Scale for the larger of F₁ and F₂ with 10% headroom.
                    maxF = Math.Max(_b, eCenter * _c) * 1.1;
                    forceText = stageA ? "F₁ = " : "F₂ = ";
                    testKind = stageA ? "q′₁ = " : "q′₂ = ";
                    ghostPrefix = stageA ? "অন্যটি: q′₂ রাখলে F₂ = " : "অন্যটি: q′₁ রাখলে F₁ = ";
                    ghostValue = stageA ? eCenter * _c : _b;
                    break;
                default:
                    // ForceInField: E is read directly from b and the force arrow is scaled
                    // against a fixed 200 N.
                    eCenter = _b;
                    showTest = true;
                    testQ = _a;
                    netF = ForceValue();
                    maxF = 200;
                    testKind = "q′ = ";
                    break;
            }

            // The field and force arrows point down for a positive source and up otherwise.
            Vector3 down = sign > 0 ? Vector3.down : Vector3.up;
            Color srcColor = sign > 0 ? positiveColor : (sign < 0 ? negativeColor : neutralColor);

            // উৎস গোলক
            SetBodyRadius(sourceCharge, sourceR);
            Tint(sourceCharge, srcColor);
            Vector3 sourceC = Center(sourceCharge);
            // বিন্দু P উৎসের নিচে
            Vector3 pt = sourceC + Vector3.down * pointDepth + up * rise;

            if (_glow)
            {
                // Example: sourceR 0.45 gives (0.6075 + 0.15) × 3.6 ≈ 2.73 units across.
                float gs = (sourceR * MetreScale + 0.15f) * 3.6f;   // web lab: ×3.6
                _glow.position = sourceC;
                _glow.rotation = _cam.transform.rotation;
                _glow.localScale = new Vector3(gs, gs, 1f);
                Color gc = srcColor;
                gc.a = 0.4f;
                // The shared glow material is written only when the colour actually changes.
                if (_glowMat.color != gc) _glowMat.color = gc;
            }
            UpdateFieldLines(sign, sourceC, sourceR);

            // উৎস চার্জ + ব্যাসার্ধ
            if (pointMode) ShowValue(Tag.Src, "উৎস চার্জ Q = ", _a, " C", sourceC + up * (sourceR + 0.55f), Ink);
            else ShowLabel(Tag.Src, "উৎস চার্জ (ক্ষেত্র তৈরি করে)", sourceC + up * (sourceR + 0.55f), Ink);
            ShowSign(Tag.SrcSign, sign, sourceC, sourceR);
            if (pointMode)
                ShowValue(Tag.Radius, "R = ", _c, " m", sourceC + side * (sourceR + 0.9f) + up * 0.1f, Muted);
            else HideLabel(Tag.Radius);

            // দূরত্ব r
            bool showDim = pointMode && pointDepth > 0.05f;
            if (_dimLine)
            {
                _dimLine.enabled = showDim;
                if (showDim) { _dimLine.SetPosition(0, sourceC - side * 1.7f); _dimLine.SetPosition(1, pt - side * 1.7f); }
            }
            if (showDim) ShowValue(Tag.Dist, "r = ", pointR, " m", (sourceC + pt) * 0.5f - side * 1.9f, Ink, -1);
            else HideLabel(Tag.Dist);

            // P বিন্দুর চিহ্ন—পরীক্ষণ চার্জ না থাকলেই দেখায়
            if (probeMarker)
            {
                // activeSelf equal to showTest means the marker is in the wrong state, so it is
                // flipped only then.
                if (probeMarker.gameObject.activeSelf == showTest) probeMarker.gameObject.SetActive(!showTest);
                probeMarker.position = pt;
            }

            // E তীর P-এর পাশে, লেবেল তীরের পাশে
            Vector3 fieldTail = pt - side * 1.7f;
            // Inside the sphere (r < R) the E arrow is replaced by a zero-field note.
            if (pointInside)
            {
                fieldArrow?.Hide();
                HideLabel(Tag.Field);
                ShowLabel(Tag.Inside, "গোলকের ভিতরে: E = 0", pt + side * 1.4f, forceColor, 1);
            }
            else
            {
                HideLabel(Tag.Inside);
                if (eCenter > 0)
                {
                    // PointChargeField length is 0.6 + 0.3 × (log10 E − 9), clamped to [0.5, 2.2];
                    // 4.5e10 gives about 1.10. BalanceWeight is fixed at 1.1. Other modes use 0.5
                    // + 0.18 × E, so E = 2 gives 0.86 clamped up into [0.6, 2.2].
                    float len = Mode == LabType.PointChargeField
                        ? Mathf.Clamp(0.6f + 0.3f * ((float)Math.Log10(eCenter) - 9f), 0.5f, 2.2f)
                        : Mode == LabType.BalanceWeight ? 1.1f
                        : Mathf.Clamp(0.5f + 0.18f * (float)eCenter, 0.6f, 2.2f);
                    // Starting half a length back centres the arrow on fieldTail.
                    fieldArrow?.Set(fieldTail - down * (len * 0.5f), down, len, fieldColor, null);
                    ShowValue(Tag.Field, "E = ", eCenter, " N/C", fieldTail - side * 0.5f, fieldColor, -1);
                }
                else
                {
                    fieldArrow?.Hide();
                    HideLabel(Tag.Field);
                }
            }

            // পরীক্ষণ চার্জ
            if (testCharge.gameObject.activeSelf != showTest)
                testCharge.gameObject.SetActive(showTest);

            // Without a test charge only the P label remains, so the force, weight, sign and ghost
            // labels are hidden before returning.
            if (!showTest)
            {
                forceArrow?.Hide();
                weightArrow?.Hide();
                HideLabel(Tag.TestSign);
                HideLabel(Tag.Test);
                HideLabel(Tag.Force);
                HideLabel(Tag.Weight);
                HideLabel(Tag.Ghost);
                ShowLabel(Tag.Point, "P", pt + side * 0.35f - up * 0.2f, Ink, 1);
                return;
            }

            // Radius 0.3 in BalanceWeight, otherwise 0.22 + 0.07 × √|q|. Example: q = 10 gives
            // about 0.44.
            float bR = testR > 0f ? testR : (0.22f + 0.07f * Mathf.Sqrt((float)Math.Abs(testQ)));
            // off = 1 places the charge 5 units to the side, and 0 puts it on P.
            Vector3 testC = pt + side * (5f * ps.off);
            SetBodyRadius(testCharge, bR);
            // Moves the transform so the measured mesh centre, not the pivot, lands on testC.
            testCharge.position = testC - testCharge.TransformVector(GetBody(testCharge).localCenter);
            Tint(testCharge, testQ > 0 ? positiveColor : (testQ < 0 ? negativeColor : neutralColor));

            ShowSign(Tag.TestSign, testQ, testC, bR);
            Vector3 titlePt = testC + side * (bR + 0.35f) + up * (bR + 0.35f);
            if (Mode == LabType.BalanceWeight) ShowLabel(Tag.Test, testKind, titlePt, Ink, 1);
            else ShowValue(Tag.Test, testKind, testQ, " C", titlePt, Ink, 1);
            HideLabel(Tag.Point);

            // বল
            if (netF != 0 && ps.fk > 0.03f)
            {
                Vector3 d = down * Math.Sign(netF);
                float flen = (0.5f + Mathf.Min(1f, (float)(Math.Abs(netF) / Math.Max(maxF, Tiny))) * 3f) * ps.fk;
                forceArrow?.Set(testC + d * bR, d, flen, forceColor, null);
                // The label sits just past the arrow tip, offset sideways.
                ShowValue(Tag.Force, forceText, Math.Abs(netF), " N", testC + d * (bR + flen) + side * 0.35f, forceColor, 1);
            }
            else { forceArrow?.Hide(); HideLabel(Tag.Force); }

            // The weight arrow always points straight down and, unlike the force arrow, does not
            // shrink with fk.
            if (weightForce >= 0d)
            {
                float wlen = 0.5f + Mathf.Min(1f, (float)(weightForce / Math.Max(maxF, Tiny))) * 3f;
                weightArrow?.Set(testC + Vector3.down * bR, Vector3.down, wlen, weightColor, null);
                ShowValue(Tag.Weight, "mg = ", weightForce, " N", testC + Vector3.down * (bR + wlen) + side * 0.35f, weightColor, 1);
            }
            else { weightArrow?.Hide(); HideLabel(Tag.Weight); }

            // Shows the force the other charge would feel, 3.4 units below P.
            if (ghostPrefix != null) ShowValue(Tag.Ghost, ghostPrefix, ghostValue, " N", pt + Vector3.down * 3.4f, Muted);
            else HideLabel(Tag.Ghost);
        }

        // ═════════════════════════════════════════════════════════════════
        //  Mode + problems
        // ═════════════════════════════════════════════════════════════════
        private Problem Current => problems[Mathf.Clamp(_activeMode, 0, problems.Count - 1)];
        /// <summary>
        /// Mode comes from the clamped Current entry, so it follows the active dropdown index.
        /// </summary>
        private LabType Mode => Current.type;

        /// <summary>
        /// Lets TMP auto-size once between 45% and 100% of the base size, then fixes the font at
        /// 95% of the fitted size so later text changes do not resize it. Example: base 30 allows
        /// sizes 13.5 to 30.
        /// </summary>
        private static void FitOnce(TMP_Text t, float baseSize)
        {
            if (!t || baseSize <= 0f) return;
            t.fontSizeMax = baseSize;
            t.fontSizeMin = baseSize * 0.45f;
            t.enableAutoSizing = true;
            t.ForceMeshUpdate();
            float fitted = t.fontSize;
            t.enableAutoSizing = false;
            t.fontSize = fitted * 0.95f;
        }

        /// <summary>
        /// Stops the pop tween so it does not run while the object is disabled.
        /// </summary>
        private void OnDisable()
        {
            _resSeq?.Kill();
        }

        /// <summary>
        /// Listeners are added before _started is set and before the first problem loads, so
        /// loading values into rows fires no edits.
        /// </summary>
        private void Start()
        {
            SetButtonText(playButton, "Play");
            SetButtonText(resetButton, "Reset");

            if (playButton) playButton.onClick.AddListener(StartPlay);
            if (resetButton) resetButton.onClick.AddListener(ReloadProblem);
            if (modeDropdown) modeDropdown.onValueChanged.AddListener(OnModeChanged);

            SetupRow(inputA, sliderA, 0);
            SetupRow(inputB, sliderB, 1);
            SetupRow(inputC, sliderC, 2);

            _started = true;
            ResetToFirst();
        }

        private static void SetButtonText(Button button, string text)
        {
            TMP_Text t = button ? button.GetComponentInChildren<TMP_Text>(true) : null;
            if (t) t.text = text;
        }

        /// <summary>
        /// StepBalance runs before drawing so the particle uses this frame's rise. The graph and
        /// phase update every frame only during play, and FinishPlay fires on the frame progress
        /// reaches 1.
        /// </summary>
        private void Update()
        {
            if (_activeMode < 0) return;
            PlayState ps = GetPlayState();
            if (Mode == LabType.BalanceWeight) StepBalance(ps);
            if (_stageReady) ApplySceneWeb(ps);
            else ApplyScene(ps);
            if (_playing)
            {
                UpdateGraph(ps);
                UpdatePhase(ps);
                if (ps.p >= 1f) FinishPlay();
            }
            if (!_stageReady) BillboardLabels();
        }

        // default question seeds — edit list order to change dropdown contents
        private static List<Problem> DefaultProblems()
        {
            // Each entry holds type, a, b, c and a question; QuestionText replaces {a}, {b} and
            // {c}. The third question has no placeholders, so its wording does not change when
            // values are edited.
            return new List<Problem>
            {
                new Problem(LabType.ForceInField, 10d, 2d, 0d,
                    "কোনো তড়িৎ ক্ষেত্রে {a} C চার্জ স্থাপন করলে তড়িৎ ক্ষেত্রের তীব্রতা হয় {b} NC⁻¹। বস্তুর উপর অনুভূত বল নির্ণয় কর। [দি.বো. '১৭]"),
                new Problem(LabType.PointChargeField, 5d, 1d, 0.03d,
                    "{c} m ব্যাসার্ধের একটি গোলকে {a} C চার্জ দেওয়া আছে। গোলকের কেন্দ্র হতে {b} m দূরে কোনো বিন্দুতে বৈদ্যুতিক প্রাবল্যের মান নির্ণয় করো।"),
                new Problem(LabType.BalanceWeight, 9.109e-31d, -1.6e-19d, 1d,
                    "কত প্রাবল্যের একটি তড়িৎ ক্ষেত্রের মধ্যে একটি ইলেকট্রন স্থাপন করলে ইলেকট্রনটি তার ওজনের সমান বল অনুভব করবে?"),
                new Problem(LabType.SamePoint, 30d, 15d, 20d,
                    "কোনো তড়িৎক্ষেত্রে {a} কুলম্বের একটি চার্জ স্থাপন করলে তা {b} নিউটন বল লাভ করে। ঐ বিন্দুতে {c} কুলম্বের একটি আধান স্থাপন করলে বলের মান কত হবে?"),
                new Problem(LabType.SamePoint, 10d, 10d, 15d,
                    "কোনো তড়িৎক্ষেত্রে {a} কুলম্বের একটি আহিত বস্তু স্থাপন করলে সেটি {b} নিউটন বল লাভ করে। ঐ বিন্দুতে {c} কুলম্বের একটি আহিত বস্তু স্থাপন করলে বলের মান কত হবে?"),
            };
        }

        /// <summary>
        /// Replaces the inspector list with the built-in problems.
        /// </summary>
        [ContextMenu("Load Default Book Problems")]
        private void LoadDefaultsInEditor() { problems = DefaultProblems(); }

        private void OnEnable()
        {
            // Reloads the first problem whenever the lab is re-enabled after the first start.
            if (_started) ResetToFirst();
        }

        /// <summary>সবসময় প্রথম সমস্যা দিয়ে শুরু।</summary>
        private void ResetToFirst()
        {
            // _activeMode রিসেট করায় একই মান হলেও সমস্যাটা আবার লোড হয়
            if (modeDropdown) modeDropdown.SetValueWithoutNotify(0);
            // With -1 the mode check in OnModeChanged cannot match, so index 0 reloads even if it
            // was already active.
            _activeMode = -1;
            OnModeChanged(0);
        }

        private void OnModeChanged(int mode)
        {
            // Out-of-range indices are clamped; selecting the active index again does nothing, so
            // edited values are kept.
            if (problems.Count == 0) return;
            mode = Mathf.Clamp(mode, 0, problems.Count - 1);
            if (_activeMode == mode) return;          // একই মানের জন্য reset নয়
            _activeMode = mode;
            LoadProblemValues();
        }

        /// <summary>অ্যানিমেশন চললে Reset চাপলে সেটা থেমে যায়।</summary>
        private void ReloadProblem()
        {
            // Restores the problem's stored values, discarding edits, and stops any running
            // animation.
            LoadProblemValues();
        }

        private void LoadProblemValues()
        {
            // Copies the problem's numbers into the working values, so edits never change the
            // problem list.
            Problem p = Current;
            _a = p.a;
            _b = p.b;
            _c = p.c;

            // Clears play and balance state before redrawing, so the scene starts from the final,
            // resting pose.
            _playing = false;
            _playedOnce = false;
            _rise = _riseVelocity = 0f;

            RowDef[] rows = RowDefs(Mode);
            ApplyRow(labelA, inputA, sliderA, rows[0]);
            ApplyRow(labelB, inputB, sliderB, rows[1]);
            ApplyRow(labelC, inputC, sliderC, rows[2]);

            if (exampleLabel)
                exampleLabel.text = MultiLangText.Process(QuestionText());

            HideResultInstant();
            ResetLabelWidths();
            UpdatePhase(GetPlayState());
            RefreshUI();
            // Fitting runs after the texts are set so the size matches the new question and given
            // data.
            FitOnce(exampleLabel, _questionSize);
            FitOnce(panelInfoTxt, _givenSize);
        }

        // ═════════════════════════════════════════════════════════════════
        //  Input rows
        // ═════════════════════════════════════════════════════════════════
        private static RowDef[] RowDefs(LabType type)
        {
            // Every mode returns exactly three rows; default(RowDef) has on = false and hides that
            // row. The index field maps a row to a, b or c, so BalanceWeight's only visible row
            // edits c.
            switch (type)
            {
                case LabType.PointChargeField:
                    return new[]
                    {
                        new RowDef("উৎস চার্জ, q [C]", -10f, 10f, 0.5f, 0),
                        new RowDef("দূরত্ব, r [m]", 0f, 5f, 0.01f, 1),
                        new RowDef("গোলকের ব্যাসার্ধ, R [m]", 0.01f, 2f, 0.01f, 2)
                    };
                case LabType.BalanceWeight:
                    return new[]
                    {
                        new RowDef("প্রয়োগকৃত প্রাবল্য [× E₀]", 0f, 2f, 0.01f, 2),
                        default(RowDef),
                        default(RowDef)
                    };
                case LabType.SamePoint:
                    return new[]
                    {
                        new RowDef("প্রথম চার্জ, q′₁ [C]", 1f, 60f, 1f, 0),
                        new RowDef("প্রথম ক্ষেত্রে বল, F₁ [N]", 0.5f, 60f, 0.5f, 1),
                        new RowDef("দ্বিতীয় চার্জ, q′₂ [C]", 1f, 60f, 1f, 2)
                    };
                default:
                    return new[]
                    {
                        new RowDef("চার্জ, q′ [C]", -20f, 20f, 1f, 0),
                        new RowDef("প্রাবল্য, E [N C⁻¹]", 0f, 10f, 0.5f, 1),
                        default(RowDef)
                    };
            }
        }

        private double GetValue(int index)
        {
            switch (index)
            {
                case 0: return _a;
                case 1: return _b;
                default: return _c;
            }
        }

        private void SetValue(int index, double v)
        {
            if (index == 0) { _a = v; return; }
            if (index == 1) { _b = v; return; }
            _c = v;
        }

        private void SetupRow(TMP_InputField input, Slider slider, int rowIndex)
        {
            if (slider)
            {
                // Reads RowDefs(Mode) when the event fires, so the same listener serves every
                // mode. Example: step 0.5 and raw 3.37 become round(6.74) × 0.5 = 3.5.
                slider.onValueChanged.AddListener(raw =>
                {
                    // Range changes while a row is being loaded clamp the slider; those events are ignored.
                    if (_applyingRow) return;
                    RowDef def = RowDefs(Mode)[rowIndex];
                    if (!def.on) return;
                    double v = def.step > 0f ? Math.Round(raw / def.step) * def.step : raw;
                    // Rounding to 6 decimals removes float noise such as 3.5000000001 before the
                    // value is shown.
                    v = Math.Round(v, 6);
                    // The snapped value is written back without notifying, so this listener does
                    // not run again.
                    slider.SetValueWithoutNotify((float)v);
                    SetInput(input, v);
                    OnValueEdited(def.index, v);
                });
            }
            if (!input) return;

            // Text that cannot be parsed, such as "-" or "1e" while typing, is ignored. Parsed
            // values go straight to the physics without clamping to the slider range.
            input.onValueChanged.AddListener(text =>
            {
                RowDef def = RowDefs(Mode)[rowIndex];
                if (!def.on) return;
                if (!double.TryParse(text, NumberStyles.Float, Inv, out double v)) return;
                if (slider) slider.SetValueWithoutNotify((float)v);
                OnValueEdited(def.index, v);
            });
            // When editing ends, the text is rewritten in canonical form; unparseable text is
            // replaced by the current value.
            input.onEndEdit.AddListener(text =>
            {
                RowDef def = RowDefs(Mode)[rowIndex];
                if (!def.on) return;
                SetInput(input, double.TryParse(text, NumberStyles.Float, Inv, out double v) ? v : GetValue(def.index));
            });
        }

        private void ApplyRow(TextMeshProUGUI label, TMP_InputField input, Slider slider, RowDef def)
        {
            SetGroupActive(input, slider, def.on);
            if (label) label.gameObject.SetActive(def.on);
            if (!def.on) return;

            if (label) label.text = MultiLangText.Process(def.label);
            if (slider)
            {
                _applyingRow = true;
                slider.minValue = def.min;
                slider.maxValue = def.max;
                slider.wholeNumbers = false;
                _applyingRow = false;
                // Set after the new limits, so the slider clamps the value into the new range
                // without firing listeners.
                slider.SetValueWithoutNotify((float)GetValue(def.index));
            }
            SetInput(input, GetValue(def.index));
        }

        /// <summary>
        /// Toggles the parent when there is one, so the whole row container shows or hides with the
        /// field.
        /// </summary>
        private static void SetGroupActive(TMP_InputField input, Slider slider, bool state)
        {
            if (input)
            {
                Transform p = input.transform.parent;
                (p ? p.gameObject : input.gameObject).SetActive(state);
            }
            if (slider)
            {
                Transform p = slider.transform.parent;
                (p ? p.gameObject : slider.gameObject).SetActive(state);
            }
        }

        /// <summary>
        /// Skips the write when the text already matches, so the caret is not disturbed while the
        /// user types.
        /// </summary>
        private static void SetInput(TMP_InputField input, double v)
        {
            if (!input) return;
            string text = FieldText(v);
            if (input.text == text) return;
            input.SetTextWithoutNotify(text);
            input.ForceLabelUpdate();
        }

        /// <summary>
        /// Any edit during play stops the animation, so the scene and texts jump to the final state
        /// with the new value.
        /// </summary>
        private void OnValueEdited(int index, double v)
        {
            SetValue(index, v);
            if (_playing)
            {
                _playing = false;
                UpdatePhase(GetPlayState());
            }
            RefreshUI();
        }

        // ═════════════════════════════════════════════════════════════════
        //  Physics
        // ═════════════════════════════════════════════════════════════════
        private double ForceValue() => _a * _b;

        /// <summary>
        /// Inside the sphere (r &lt; R) E is 0; otherwise E = k|Q|/r², with r² floored at 1e-12.
        /// Example: Q = 5, r = 1 gives 4.5e10 N/C; r = 0.02 with R = 0.03 gives 0.
        /// </summary>
        private void PointField(double rNow, out bool inside, out double e)
        {
            inside = rNow < _c;
            e = inside ? 0d : K * Math.Abs(_a) / Math.Max(rNow * rNow, 1e-12);
        }

        /// <summary>
        /// weight = m·g and E₀ = weight/|q|. Example with the electron: 9.109e-31 × 9.8 ≈ 8.93e-30
        /// N, and ÷ 1.6e-19 ≈ 5.58e-11 N/C. fe = |q| × c × E₀, which equals the weight when c = 1.
        /// </summary>
        private void Balance(out double weight, out double e0, out double eApplied, out double fe)
        {
            weight = _a * G;
            e0 = weight / Math.Max(Math.Abs(_b), Tiny);
            eApplied = e0 * _c;
            fe = Math.Abs(_b) * eApplied;
        }

        /// <summary>
        /// E = F₁/q′₁ with q′₁ floored at Tiny. Example: 15/30 = 0.5 N/C, so F₂ = 0.5 × 20 = 10 N.
        /// </summary>
        private double SameField() => _b / Math.Max(_a, Tiny);

        /// <summary>
        /// Always uses the full, unanimated values, so the answer does not move during play.
        /// </summary>
        private double AnswerValue()
        {
            switch (Mode)
            {
                case LabType.PointChargeField:
                    PointField(_b, out _, out double e);
                    return e;
                case LabType.BalanceWeight:
                    Balance(out _, out double e0, out _, out _);
                    return e0;
                case LabType.SamePoint:
                    return SameField() * _c;
                default:
                    return ForceValue();
            }
        }

        // ═════════════════════════════════════════════════════════════════
        //  Play
        // ═════════════════════════════════════════════════════════════════
        private float Duration()
        {
            // ForceInField uses the default branch.
            switch (Mode)
            {
                case LabType.PointChargeField: return pointDuration;
                case LabType.BalanceWeight: return balanceDuration;
                case LabType.SamePoint: return sameDuration;
                default: return forceDuration;
            }
        }

        /// <summary>
        /// Clamped smoothstep 3x² − 2x³. Example: x = 0.5 gives 0.5 and x = 0.25 gives 0.15625.
        /// </summary>
        private static float Smooth(float x)
        {
            if (x <= 0f) return 0f;
            if (x >= 1f) return 1f;
            return x * x * (3f - 2f * x);
        }

        /// <summary>
        /// When idle every factor is at its final value: full progress, charge at P, full force,
        /// full r, full field, second stage.
        /// </summary>
        private PlayState GetPlayState()
        {
            PlayState ps = new PlayState { p = 1f, off = 0f, fk = 1f, probe = 1f, mk = 1f, which = 2 };
            if (!_playing) return ps;

            // Example: forceDuration 4.2 and 2.1 s elapsed give p = 0.5.
            float p = Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(Duration(), 0.1f));
            // Maps the window [a, d] of p onto a smoothed 0..1. Example: p = 0.5 in Seg(0.42, 0.8)
            // gives Smooth(0.21) ≈ 0.11.
            float Seg(float a, float d) => Smooth((p - a) / (d - a));

            ps.p = p;
            switch (Mode)
            {
                case LabType.ForceInField:
                    // The charge slides in over the first 35% and the force grows between 42% and
                    // 80%.
                    ps.off = 1f - Seg(0f, 0.35f);
                    ps.fk = Seg(0.42f, 0.8f);
                    break;
                case LabType.SamePoint:
                    // Stage one: off goes 1 → 0 by p = 0.2, then to −1 by 0.56, which moves the
                    // charge out past the other side of P. The force rises between 0.22 and 0.4
                    // and fades between 0.44 and 0.5.
                    if (p < 0.56f)
                    {
                        ps.which = 1;
                        ps.off = 1f - Seg(0f, 0.2f) - Seg(0.46f, 0.56f);
                        ps.fk = Seg(0.22f, 0.4f) * (1f - Seg(0.44f, 0.5f));
                    }
                    else
                    {
                        // Stage two brings q′₂ in between 0.58 and 0.74 and grows its force
                        // between 0.78 and 0.95.
                        ps.which = 2;
                        ps.off = 1f - Seg(0.58f, 0.74f);
                        ps.fk = Seg(0.78f, 0.95f);
                    }
                    break;
                case LabType.PointChargeField:
                    // The lower limit of 0.03 keeps P from reaching the centre at the start of
                    // play.
                    ps.probe = Mathf.Max(0.03f, Seg(0.06f, 0.85f));
                    break;
                case LabType.BalanceWeight:
                    // The applied field ramps from 0 at p = 0.25 to full at p = 0.8.
                    ps.mk = Seg(0.25f, 0.8f);
                    break;
            }
            return ps;
        }

        /// <summary>
        /// The balance particle restarts at rest and the previous result is hidden before the first
        /// animated frame.
        /// </summary>
        private void StartPlay()
        {
            _playing = true;
            _playedOnce = true;
            _playStart = Time.time;
            _rise = _riseVelocity = 0f;
            HideResultInstant();
            RefreshUI();
        }

        /// <summary>
        /// _playing is cleared first so RefreshUI and UpdatePhase draw the final state and hide the
        /// phase caption.
        /// </summary>
        private void FinishPlay()
        {
            _playing = false;
            RefreshUI();
            UpdatePhase(GetPlayState());
            if (resultLabel) resultLabel.text = MultiLangText.Process(AnswerPlain());
            PopResult();
        }

        /// <summary>
        /// When idle the caption is hidden and the cache cleared, so the next play always writes
        /// its first phase.
        /// </summary>
        private void UpdatePhase(PlayState ps)
        {
            if (!phaseLabel) return;
            if (!_playing)
            {
                if (phaseLabel.gameObject.activeSelf) phaseLabel.gameObject.SetActive(false);
                _lastPhase = null;
                return;
            }
            string text = PhaseText(ps.p);
            if (text == _lastPhase) return;
            _lastPhase = text;
            if (!phaseLabel.gameObject.activeSelf) phaseLabel.gameObject.SetActive(true);
            phaseLabel.text = MultiLangText.Process(text);
        }

        /// <summary>
        /// The thresholds match the windows used in GetPlayState, so the caption changes as each
        /// motion starts.
        /// </summary>
        private string PhaseText(float p)
        {
            switch (Mode)
            {
                case LabType.PointChargeField:
                    if (p < 0.06f) return "P বিন্দু উৎসের একদম পাশে";
                    if (p < 0.85f) return "P দূরে সরছে, E কমছে (E ∝ 1/r²)";
                    return "r দূরত্বে পৌঁছে E-এর মান";
                case LabType.BalanceWeight:
                    if (p < 0.25f) return "E নেই: শুধু ওজন mg, কণা পড়ছে";
                    if (p < 0.8f) return "E বাড়ছে, তড়িৎ বল q′E বড় হচ্ছে";
                    return "q′E = mg: কণা ভাসছে";
                case LabType.SamePoint:
                    if (p < 0.2f) return "q′₁ বিন্দু P-তে আসছে";
                    if (p < 0.44f) return "বল F₁ = q′₁E";
                    if (p < 0.56f) return "q′₁ সরানো হলো, E একই থাকে";
                    if (p < 0.76f) return "q′₂ একই বিন্দু P-তে আসছে";
                    return "বল F₂ = q′₂E";
                default:
                    if (p < 0.35f) return "q′ চার্জটি বিন্দু P-তে আসছে";
                    if (p < 0.42f) return "P-তে ক্ষেত্র E আগে থেকেই আছে";
                    if (p < 0.8f) return "বল তৈরি হচ্ছে: F = q′E";
                    return "উত্তর: F = q′E";
            }
        }

        /// <summary>
        /// imbalance = c × mk − 1 is positive when the electric force exceeds the weight. It also
        /// runs when idle, with mk = 1, so any c other than 1 drifts the particle to a limit.
        /// Example: mk = 0.5 and c = 1 give −0.5, and the particle falls.
        /// </summary>
        private void StepBalance(PlayState ps)
        {
            float imbalance = (float)(_c * ps.mk - 1d);
            float dt = Time.deltaTime;
            _riseVelocity += imbalance * balanceAcceleration * dt;
            // Damping of 0.94 per 1/60 s, raised to dt × 60 so the decay is the same at any frame
            // rate.
            _riseVelocity *= Mathf.Pow(0.94f, dt * 60f);
            _rise += _riseVelocity * dt;
            if (Mathf.Abs(imbalance) < 0.005f)
            {
                // Near balance the extra decay pulls the particle back to its rest height.
                _riseVelocity *= Mathf.Pow(0.8f, dt * 60f);
                _rise *= Mathf.Pow(0.96f, dt * 60f);
            }
            // Hitting a limit also zeroes the velocity, so the particle stops instead of pushing
            // into the limit.
            if (_rise > riseLimit)
            {
                _rise = riseLimit;
                _riseVelocity = 0f;
            }
            if (_rise < -dropLimit)
            {
                _rise = -dropLimit;
                _riseVelocity = 0f;
            }
        }

        // ═════════════════════════════════════════════════════════════════
        //  Scene (classic layout)
        // ═════════════════════════════════════════════════════════════════
        private Body GetBody(Transform t)
        {
            // Measures once and then caches. The largest child mesh by x extent × lossy scale
            // wins; TMP text meshes and inactive children are skipped. Without a mesh the radius
            // is half the lossy x scale.
            if (_bodies.TryGetValue(t, out Body body)) return body;

            body = new Body { localCenter = Vector3.zero, radius = t.lossyScale.x * 0.5f };
            float best = 0f;
            foreach (MeshFilter f in t.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!f.sharedMesh || f.GetComponent<TMP_Text>()) continue;
                if (f.transform != t && !f.gameObject.activeSelf) continue;
                float r = f.sharedMesh.bounds.extents.x * Mathf.Abs(f.transform.lossyScale.x);
                if (r <= best) continue;
                best = r;
                body.radius = r;
                body.baseRadius = r;
                body.mesh = f.transform;
                body.baseScale = f.transform.localScale;
                // Stored in t's local space so Center stays correct after t moves.
                body.localCenter = t.InverseTransformPoint(f.transform.TransformPoint(f.sharedMesh.bounds.center));
            }
            _bodies[t] = body;
            return body;
        }

        private Vector3 Center(Transform t) => t.TransformPoint(GetBody(t).localCenter);

        /// <summary>
        /// Direction from the source centre to P; down when either is missing or they coincide.
        /// </summary>
        private Vector3 Axis()
        {
            if (!sourceCharge || !pointP) return Vector3.down;
            Vector3 d = pointP.position - Center(sourceCharge);
            return d.sqrMagnitude < 1e-6f ? Vector3.down : d.normalized;
        }

        private float BaseDistance()
        {
            if (!sourceCharge || !pointP) return 3f;
            return Vector3.Distance(Center(sourceCharge), pointP.position);
        }

        /// <summary>
        /// Scales r against the problem's stored b, so the stored r maps to the scene distance from
        /// source to P. Example: base distance 3, b = 1, r = 0.5 give 1.5, which is then clamped.
        /// </summary>
        private float VisualDistance(double r)
        {
            if (r <= 0d) return 0f;
            double baseR = Math.Max(Current.b, 1e-6);
            return Mathf.Clamp((float)(BaseDistance() * r / baseR), minVisualDistance, maxVisualDistance);
        }

        /// <summary>
        /// Example: f = 20 and scale 200 give n = 0.1, so the length is (0.4 + 0.1 × 2.2) × k =
        /// 0.62 × k.
        /// </summary>
        private float ForceLength(double f, double scale, float k)
        {
            float n = Mathf.Clamp01((float)(Math.Abs(f) / Math.Max(scale, Tiny)));
            return (arrowMinLength + n * (arrowMaxLength - arrowMinLength)) * k;
        }

        private void ApplyScene(PlayState ps)
        {
            if (!sourceCharge || !pointP) return;

            Vector3 axis = Axis();
            Vector3 side = sideDirection.sqrMagnitude > 1e-6f ? sideDirection.normalized : Vector3.right;
            Vector3 basePoint = pointP.position;
            int sign = 1;
            bool showTest = true;
            double testQ = 0, force = 0, maxF = 1, eField = 0;
            string testTitle = "", testValue = "", forceName = "F";
            bool showWeight = false;
            double weight = 0;
            Vector3 point = basePoint;
            bool inside = false;
            double rNow = 0;
            float fieldLen;

            switch (Mode)
            {
                case LabType.PointChargeField:
                    sign = Math.Sign(_a);
                    showTest = false;
                    rNow = _b * ps.probe;
                    PointField(rNow, out inside, out eField);
                    point = Center(sourceCharge) + axis * VisualDistance(rNow);
                    // Taking max(E, 1) keeps the log finite when E is 0 inside the sphere.
                    fieldLen = Mathf.Clamp(0.6f + 0.3f * ((float)Math.Log10(Math.Max(eField, 1d)) - 9f), 0.5f, 2.2f);
                    break;
                case LabType.BalanceWeight:
                    Balance(out weight, out _, out double eApplied, out _);
                    sign = _b < 0 ? 1 : -1;
                    eField = eApplied * ps.mk;
                    testQ = _b;
                    force = _b * eField;
                    maxF = weight * 2.2;
                    showWeight = true;
                    forceName = "q′E";
                    testTitle = _b < 0 ? "ইলেকট্রন" : "কণা";
                    testValue = "q′ = " + Plain(_b) + " C";
                    // Moves the balance point against the axis by the current rise.
                    point = basePoint - axis * _rise;
                    fieldLen = 1.1f;
                    break;
                case LabType.SamePoint:
                    eField = SameField();
                    bool stageA = _playing && ps.which == 1;
                    testQ = stageA ? _a : _c;
                    force = stageA ? _b : eField * _c;
                    maxF = Math.Max(_b, eField * _c) * 1.1;
                    forceName = stageA ? "F₁" : "F₂";
                    testTitle = stageA ? "প্রথম আধান" : "দ্বিতীয় আধান";
                    testValue = (stageA ? "q′₁ = " : "q′₂ = ") + Plain(testQ) + " C";
                    fieldLen = Mathf.Clamp(0.5f + 0.18f * (float)eField, 0.6f, 2.2f);
                    break;
                default:
                    eField = _b;
                    testQ = _a;
                    force = ForceValue();
                    maxF = 200;
                    testTitle = "পরীক্ষণ চার্জ";
                    testValue = "q′ = " + Plain(_a) + " C";
                    fieldLen = Mathf.Clamp(0.5f + 0.18f * (float)eField, 0.6f, 2.2f);
                    break;
            }

            // The field direction follows the axis for a positive or zero source and reverses for
            // a negative one.
            Vector3 fieldDir = sign >= 0 ? axis : -axis;
            UpdateFieldLines(sign, Center(sourceCharge), GetBody(sourceCharge).radius);
            Tint(sourceCharge, sign > 0 ? positiveColor : (sign < 0 ? negativeColor : neutralColor));
            SetText(sourceSignText, sign > 0 ? "+" : (sign < 0 ? "−" : "0"));
            SetText(sourceTitleText, "উৎস চার্জ");
            SetText(sourceValueText, Mode == LabType.PointChargeField ? "Q = " + Plain(_a) + " C" : "ক্ষেত্র তৈরি করে");

            if (fieldSpawner)
            {
                // The spawner receives the source sign and 0 for the test charge.
                fieldSpawner.SetChargeValue(sourceCharge, sign);
                if (testCharge) fieldSpawner.SetChargeValue(testCharge, 0f);
            }

            if (distanceText)
            {
                bool show = Mode == LabType.PointChargeField;
                if (distanceText.gameObject.activeSelf != show) distanceText.gameObject.SetActive(show);
                if (show)
                {
                    SetText(distanceText, "r = " + Plain(rNow) + " m");
                    distanceText.transform.position = (Center(sourceCharge) + point) * 0.5f + distanceLabelOffset;
                }
            }

            if (probeMarker)
            {
                bool show = Mode == LabType.PointChargeField;
                if (probeMarker.gameObject.activeSelf != show) probeMarker.gameObject.SetActive(show);
                if (show) probeMarker.position = point;
            }

            Vector3 fieldTail = point - side * fieldArrowSideOffset;
            if (fieldArrow)
            {
                // The E arrow is hidden inside the sphere and when the field is zero.
                if (inside || eField <= 0d) fieldArrow.Hide();
                else fieldArrow.Set(fieldTail - fieldDir * (fieldLen * 0.5f), fieldDir, fieldLen, fieldColor,
                                    "E = " + Plain(eField) + " N/C");
            }
            // Replaces the distance text written above with the inside note.
            if (inside && distanceText)
                SetText(distanceText, "r = " + Plain(rNow) + " m  (ভিতরে: E = 0)");

            if (!testCharge) return;
            if (testCharge.gameObject.activeSelf != showTest) testCharge.gameObject.SetActive(showTest);
            if (!showTest)
            {
                forceArrow?.Hide();
                weightArrow?.Hide();
                return;
            }

            // off = 1 puts the charge approachDistance to the side and 0 puts it on P.
            Vector3 testPos = point + side * (approachDistance * ps.off);
            testCharge.position = testPos - testCharge.TransformVector(GetBody(testCharge).localCenter);
            Tint(testCharge, testQ > 0 ? positiveColor : (testQ < 0 ? negativeColor : neutralColor));
            SetText(testSignText, testQ > 0 ? "+" : (testQ < 0 ? "−" : "0"));
            SetText(testTitleText, testTitle);
            SetText(testValueText, testValue);
            float testR = GetBody(testCharge).radius;

            if (forceArrow)
            {
                if (force == 0d || ps.fk < 0.03f) forceArrow.Hide();
                else
                {
                    // The force arrow runs along the field direction times the sign of the force,
                    // so a negative charge gets a reversed arrow.
                    Vector3 d = fieldDir * Math.Sign(force);
                    float len = ForceLength(force, maxF, ps.fk);
                    forceArrow.Set(testPos + d * testR, d, len, forceColor,
                                   forceName + " = " + Plain(Math.Abs(force)) + " N");
                }
            }

            if (weightArrow)
            {
                // Returns here; this is the end of the method.
                if (!showWeight)
                {
                    weightArrow.Hide();
                    return;
                }
                float wlen = ForceLength(weight, maxF, 1f);
                weightArrow.Set(testPos + axis * testR, axis, wlen, weightColor, "mg = " + Plain(weight) + " N");
            }
        }

        /// <summary>
        /// Colours through property blocks, so shared materials are not copied. Each renderer's own
        /// material alpha is kept. The legacy _Color is set as well.
        /// </summary>
        private void Tint(Transform t, Color c)
        {
            if (!t) return;
            if (_tintCache.TryGetValue(t, out Color old) && old == c) return;
            _tintCache[t] = c;

            if (!_renderCache.TryGetValue(t, out Renderer[] renderers))
            {
                List<Renderer> list = new List<Renderer>();
                foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
                    if (!r.GetComponent<TMP_Text>()) list.Add(r);
                renderers = list.ToArray();
                _renderCache[t] = renderers;
            }

            foreach (Renderer r in renderers)
            {
                if (!r) continue;
                Material m = r.sharedMaterial;
                Color col = c;
                if (m && m.HasProperty(_colorId)) col.a = m.GetColor(_colorId).a;
                r.GetPropertyBlock(_mpb);
                _mpb.SetColor(_colorId, col);
                _mpb.SetColor(_legacyColorId, col);
                r.SetPropertyBlock(_mpb);
            }
        }

        /// <summary>
        /// Compares against the unprocessed text so MultiLangText.Process runs only when the
        /// content changes.
        /// </summary>
        private void SetText(TMP_Text t, string text)
        {
            if (!t) return;
            if (_rawText.TryGetValue(t, out string old) && old == text) return;
            _rawText[t] = text;
            t.text = MultiLangText.Process(text);
        }

        private void BillboardLabels()
        {
            if (!_cam) _cam = Camera.main;
            if (!_cam) return;
            Quaternion rot = _cam.transform.rotation;
            // Only world-space TMP labels are turned to face the camera; UGUI text is skipped.
            if (distanceText && !(distanceText is TextMeshProUGUI)) distanceText.transform.rotation = rot;
        }

        // ═════════════════════════════════════════════════════════════════
        //  Graph + text panels
        // ═════════════════════════════════════════════════════════════════
        private void UpdateGraph(PlayState ps)
        {
            if (!graph) return;
            switch (Mode)
            {
                case LabType.ForceInField:
                {
                    SetGraphTitle("F – q′ লেখচিত্র (একই বিন্দুতে ঢাল = E)");
                    // The point moves along F = E·q′ as fk grows; 20 on the x range matches the
                    // |q′| slider maximum.
                    double q = Math.Abs(_a) * (_playing ? ps.fk : 1f);
                    List<FieldLabGraph.GraphPoint> points = new List<FieldLabGraph.GraphPoint>
                    {
                        new FieldLabGraph.GraphPoint(q, _b * q, "|F| = " + Plain(_b * q) + " N", true)
                    };
                    // A cursor of -1 means no moving marker when idle.
                    graph.ShowLine(_b, 20d, "q′", "C", "F", "N", points, _playing ? q : -1d);
                    return;
                }
                case LabType.SamePoint:
                {
                    SetGraphTitle("F – q′ লেখচিত্র (একই বিন্দুতে ঢাল = E)");
                    double e = SameField();
                    float p = ps.p;
                    // These ramps match the force windows of GetPlayState; k2 stays 0 during the
                    // first stage.
                    float k1 = _playing ? Smooth((p - 0.22f) / 0.18f) : 1f;
                    float k2 = _playing ? (p < 0.56f ? 0f : Smooth((p - 0.78f) / 0.17f)) : 1f;
                    List<FieldLabGraph.GraphPoint> points = new List<FieldLabGraph.GraphPoint>();
                    double cursor = -1d;
                    // Point 1 appears after p = 0.2 and is highlighted only during stage one;
                    // point 2 appears from p = 0.56.
                    if (!_playing || p > 0.2f)
                    {
                        double q1 = _a * k1;
                        points.Add(new FieldLabGraph.GraphPoint(q1, e * q1, "১: F₁ = " + Plain(e * q1) + " N", _playing && p < 0.56f));
                        if (_playing && p < 0.56f) cursor = q1;
                    }
                    if (!_playing || p >= 0.56f)
                    {
                        double q2 = _c * k2;
                        points.Add(new FieldLabGraph.GraphPoint(q2, e * q2, "২: F₂ = " + Plain(e * q2) + " N", true));
                        if (_playing) cursor = q2;
                    }
                    // The x range covers the larger charge with 15% headroom; the slope is E.
                    graph.ShowLine(e, Math.Max(_a, _c) * 1.15, "q′", "C", "F", "N", points, cursor);
                    return;
                }
                case LabType.PointChargeField:
                    SetGraphTitle("E – r লেখচিত্র (E ∝ 1/r²)");
                    // Passes kQ, R, the r slider maximum of 5 and the current r; probe animates r
                    // during play.
                    graph.ShowCurve(K * Math.Abs(_a), _c, 5d, _b * ps.probe, _playing, "r", "m", "E", "N/C");
                    return;
                case LabType.BalanceWeight:
                {
                    SetGraphTitle("বলের তুলনা: ওজন বনাম তড়িৎ বল");
                    Balance(out double weight, out _, out _, out double fe);
                    // The electric-force bar grows with mk toward the fixed weight bar.
                    graph.ShowBars(weight, fe * ps.mk, "ওজন mg", "তড়িৎ বল q′E", "F", "N");
                    return;
                }
            }
        }

        private void SetGraphTitle(string text)
        {
            if (graphTitle) graphTitle.text = MultiLangText.Process(text);
        }

        /// <summary>
        /// Redraws every text panel and the graph from the current values.
        /// </summary>
        private void RefreshUI()
        {
            if (exampleLabel) exampleLabel.text = MultiLangText.Process(QuestionText());
            if (panelInfoTxt) panelInfoTxt.text = MultiLangText.Process(GivenText());
            if (eq1ExplanationTxt) eq1ExplanationTxt.text = StepsTex();
            if (eq1ResultTxt) eq1ResultTxt.text = ResultTex();
            // The result line is rewritten only after a play has finished, so live edits update a
            // visible result.
            if (resultLabel && _playedOnce && !_playing)
                resultLabel.text = MultiLangText.Process(AnswerPlain());
            UpdateGraph(GetPlayState());
            UpdatePhase(GetPlayState());
        }

        /// <summary>
        /// A null question becomes empty text; placeholders take the current, possibly edited
        /// values.
        /// </summary>
        private string QuestionText()
        {
            return (Current.question ?? string.Empty)
                .Replace("{a}", Plain(_a))
                .Replace("{b}", Plain(_b))
                .Replace("{c}", Plain(_c));
        }

        private string GivenText()
        {
            switch (Mode)
            {
                case LabType.PointChargeField:
                    return "এখানে,\nচার্জ, q = " + Plain(_a) + " C\nদূরত্ব, r = " + Plain(_b) + " m\nব্যাসার্ধ, R = " + Plain(_c) +
                           " m\nধ্রুবক, k = 9 × 10<sup>9</sup> Nm²/C²\nবৈদ্যুতিক প্রাবল্য, E = ?";
                case LabType.BalanceWeight:
                    // The charge is printed as |q| because the steps divide by magnitude.
                    return "এখানে,\nইলেকট্রনের ভর, m = " + Plain(_a) + " kg\nইলেকট্রনের চার্জ, q′ = " + Plain(Math.Abs(_b)) +
                           " C\ng = 9.8 ms⁻²\nপ্রাবল্য, E = ?";
                case LabType.SamePoint:
                    return "এখানে,\nপ্রথম ক্ষেত্রে আধান, q′₁ = " + Plain(_a) + " C\nদ্বিতীয় ক্ষেত্রে আধান, q′₂ = " + Plain(_c) +
                           " C\nবল, F₁ = " + Plain(_b) + " N\nবল, F₂ = ?";
                default:
                    return "এখানে,\nচার্জ, q′ = " + Signed(_a) + " C\nতড়িৎ তীব্রতা, E = " + Plain(_b) + " NC⁻¹\nঅনুভূত বল, F = ?";
            }
        }

        /// <summary>
        /// Returns TeX lines joined by "\\". The PointChargeField branch uses the same r &lt; R
        /// test as PointField, so the steps agree with the boxed answer.
        /// </summary>
        private string StepsTex()
        {
            switch (Mode)
            {
                case LabType.PointChargeField:
                    if (_b < _c)
                        return "\\quad r = " + Var(ColB, _b) + "\\ \\text{m} < R = " + Var(ColC, _c) + "\\ \\text{m} \\\\\\quad \\therefore E = 0";
                    return "\\quad E = k \\frac{q}{r^2} \\\\\\quad = 9 \\times 10^{9}\\ \\text{Nm}^2\\text{C}^{-2} \\times \\frac{" +
                           Var(ColA, Math.Abs(_a)) + "\\ \\text{C}}{(" + Var(ColB, _b) + "\\ \\text{m})^2} \\\\\\quad r = " +
                           Var(ColB, _b) + "\\ \\text{m} > R = " + Var(ColC, _c) + "\\ \\text{m}";
                case LabType.BalanceWeight:
                    return "\\quad F = q'E \\\\\\quad \\Rightarrow E = \\frac{F}{q'} = \\frac{mg}{q'} \\quad [\\because F = mg] \\\\\\quad = \\frac{" +
                           Var(ColA, _a) + "\\ \\text{kg} \\times 9.8\\ \\text{ms}^{-2}}{" + Var(ColB, Math.Abs(_b)) + "\\ \\text{C}}";
                case LabType.SamePoint:
                    double e = SameField();
                    return "\\quad E = \\frac{F_1}{q'_1} = \\frac{" + Var(ColB, _b) + "}{" + Var(ColA, _a) + "} = " + Tex(e) +
                           "\\ \\text{NC}^{-1} \\\\\\quad F_2 = Eq'_2 = " + Tex(e) + " \\times " + Var(ColC, _c) +
                           " \\\\\\quad F_2 = F_1 \\times \\frac{q'_2}{q'_1}";
                default:
                    // Paren wraps a negative charge in brackets so the product reads correctly.
                    return "\\quad E = \\frac{F}{q'} \\\\\\quad \\Rightarrow F = q'E \\\\\\quad \\Rightarrow F = " +
                           Paren(Var(ColA, _a), _a) + " \\times " + Var(ColB, _b) + "\\ \\text{N}";
            }
        }

        private string ResultTex()
        {
            double v = AnswerValue();
            switch (Mode)
            {
                case LabType.PointChargeField:
                    return "\\quad \\therefore \\boxed{E = " + Tex(v) + "\\ \\text{N/C}}";
                case LabType.BalanceWeight:
                    return "\\quad \\therefore \\boxed{E = " + Tex(v) + "\\ \\text{NC}^{-1}}";
                case LabType.SamePoint:
                    return "\\quad \\therefore \\boxed{F_2 = " + Tex(v) + "\\ \\text{N}}";
                default:
                    return "\\quad \\therefore \\boxed{F = " + Tex(v) + "\\ \\text{N}}";
            }
        }

        private string AnswerPlain()
        {
            double v = AnswerValue();
            switch (Mode)
            {
                case LabType.PointChargeField:
                    // The direction note checks the inside case first, then a zero charge, then
                    // the sign of Q.
                    return "E = " + Plain(v) + " N/C (" +
                           (_b < _c ? "গোলকের ভিতরে প্রাবল্য শূন্য"
                               : _a == 0d ? "চার্জ শূন্য, ক্ষেত্রও শূন্য"
                               : _a > 0d ? "দিক: কেন্দ্র থেকে বাইরের দিকে"
                               : "দিক: কেন্দ্রের দিকে") + ")";
                case LabType.BalanceWeight:
                    // For a negative charge the field points down, so the force on it points up
                    // against the weight.
                    return "E = " + Plain(v) + " NC⁻¹ (" + (_b < 0d ? "নিচের দিকে" : "উপরের দিকে") + ")";
                case LabType.SamePoint:
                    return "F₂ = " + Plain(v) + " N";
                default:
                    return "F = " + Plain(v) + " N" + (_a < 0d ? " (E-এর বিপরীতে)" : "");
            }
        }

        // ═════════════════════════════════════════════════════════════════
        //  Result popup
        // ═════════════════════════════════════════════════════════════════
        private void CacheResultPanel()
        {
            // Adds a CanvasGroup if missing and keeps the panel active but transparent, so later
            // showing needs only alpha and scale.
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();
            if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            HideResultInstant();
            if (!resultPanel.gameObject.activeSelf) resultPanel.gameObject.SetActive(true);
        }

        private void HideResultInstant()
        {
            // Kills any running pop so a late tween cannot fade the panel back in.
            _resSeq?.Kill();
            _resSeq = null;
            if (!_resCg) return;
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = false;
            _resRt.localScale = Vector3.one * popStartScale;
        }

        /// <summary>
        /// Scale and fade run together, the fade over 60% of the time. SetUpdate(true) uses
        /// unscaled time, and SetLink ties the tween to this GameObject's lifetime.
        /// </summary>
        private void PopResult()
        {
            if (!_resCg) return;
            _resSeq?.Kill();
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = true;
            _resRt.localScale = Vector3.one * popStartScale;
            _resSeq = DOTween.Sequence()
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(_resCg.DOFade(1f, popDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        // ═════════════════════════════════════════════════════════════════
        //  Old CoulombsLaw
        // ═════════════════════════════════════════════════════════════════
        private IEnumerable<MonoBehaviour> FindCoulombsLaws()
        {
            // Matches components by type-name string across the whole scene, inactive ones
            // included.
            foreach (MonoBehaviour m in FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (m && m != this && m.GetType().Name == "CoulombsLaw") yield return m;
        }

        /// <summary>
        /// Returns null when the field does not exist.
        /// </summary>
        private static object GetField(object o, string name)
        {
            return o.GetType().GetField(name, System.Reflection.BindingFlags.Instance |
                                               System.Reflection.BindingFlags.Public |
                                               System.Reflection.BindingFlags.NonPublic)?.GetValue(o);
        }

        /// <summary>
        /// Collects this lab's UI references, leaving out the field spawner, and disables every
        /// enabled CoulombsLaw holding at least one of them.
        /// </summary>
        private void DisableConflictingCoulombsLaw()
        {
            HashSet<Object> mine = new HashSet<Object>();
            foreach (string f in CopyFields)
            {
                if (GetField(this, f) is Object o && o && !(o is ForceFieldSpawnerArrow)) mine.Add(o);
            }
            foreach (MonoBehaviour m in FindCoulombsLaws())
            {
                if (!m.enabled) continue;
                foreach (string f in CopyFields)
                {
                    object v = GetField(m, f);
                    if (v is Object o && o && mine.Contains(o))
                    {
                        m.enabled = false;
                        Debug.Log($"[ElectricFieldLab] একই UI ব্যবহার করায় {m.name} এর CoulombsLaw বন্ধ করা হলো।", m);
                        break;
                    }
                }
            }
        }

        // ═════════════════════════════════════════════════════════════════
        //  Auto-connect this section's UI
        // ═════════════════════════════════════════════════════════════════
        private Transform FindDeep(string childName)
        {
            // Returns the first descendant, inactive ones included, whose trimmed name matches;
            // this object itself is excluded.
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t != transform && t.name.Trim() == childName) return t;
            return null;
        }

        private T FindIn<T>(string childName) where T : Component
        {
            Transform t = FindDeep(childName);
            return t ? t.GetComponent<T>() : null;
        }

        /// <summary>
        /// Looks only at direct children of the named object; last = true returns the final match.
        /// </summary>
        private T FindUnder<T>(string parentName, bool last = false) where T : Component
        {
            Transform parent = FindDeep(parentName);
            if (!parent) return null;
            // last=true ⇒ শেষ মিল, নইলে প্রথম মিল
            T found = null;
            foreach (Transform t in parent)
            {
                T c = t.GetComponent<T>();
                if (!c) continue;
                found = c;
                if (!last) break;
            }
            return found;
        }

        /// <summary>
        /// Considers only UGUI text under the charge.
        /// </summary>
        private static TMP_Text FindLabel(Transform charge, string childName)
        {
            if (!charge) return null;
            foreach (TextMeshProUGUI t in charge.GetComponentsInChildren<TextMeshProUGUI>(true))
                if (t.name.Trim() == childName) return t;
            return null;
        }

        /// <summary>
        /// গোলকের ওয়ার্ল্ড লেবেলে প্রশ্নের ফন্ট বসানো এবং লুকানো parent-গুলো চালু করা।
        /// </summary>
        private void PrepareWorldLabels()
        {
            // Activates every hidden parent up to this object so the labels can render.
            if (!worldLabelFont && exampleLabel) worldLabelFont = exampleLabel.font;
            TMP_Text[] worlds = { sourceTitleText, sourceValueText, testTitleText, testValueText };
            foreach (TMP_Text t in worlds)
            {
                if (!t) continue;
                if (worldLabelFont && t.font != worldLabelFont) t.font = worldLabelFont;
                for (Transform tr = t.transform; tr && tr != transform; tr = tr.parent)
                    if (!tr.gameObject.activeSelf) tr.gameObject.SetActive(true);
            }
        }

        [ContextMenu("Auto Wire UI (this section)")]
        private void AutoWireSection()
        {
            // Fills only empty references, using the hierarchy's child names.
            if (!modeDropdown) modeDropdown = GetComponentInChildren<TMP_Dropdown>(true);
            if (!graph) graph = GetComponentInChildren<FieldLabGraph>(true);
            if (!playButton) playButton = FindIn<Button>("PlayBtn");
            if (!resetButton) resetButton = FindIn<Button>("ResetBtn");
            if (!exampleLabel) exampleLabel = FindUnder<TextMeshProUGUI>("Math Show UI");
            if (!panelInfoTxt) panelInfoTxt = FindUnder<TextMeshProUGUI>("Data View");
            if (!eq1ExplanationTxt) eq1ExplanationTxt = FindIn<TEXDraw>("Panel Info Text");
            if (!eq1ResultTxt) eq1ResultTxt = FindUnder<TEXDraw>("Result Background");
            if (!resultPanel) resultPanel = FindIn<Image>("ResultPanel");
            // The result text is the last UGUI text child of the panel.
            if (!resultLabel) resultLabel = FindUnder<TextMeshProUGUI>("ResultPanel", true);
            // The title and value labels are found under Unity's default TMP object names.
            if (!sourceTitleText) sourceTitleText = FindLabel(sourceCharge, "Text (TMP) (1)");
            if (!sourceValueText) sourceValueText = FindLabel(sourceCharge, "Text (TMP)");
            if (!testTitleText) testTitleText = FindLabel(testCharge, "Text (TMP) (1)");
            if (!testValueText) testValueText = FindLabel(testCharge, "Text (TMP)");
        }

        /// <summary>এই section-এর ভিতরের CoulombsLaw থেকে UI reference কপি করা এবং CoulombsLaw বন্ধ করা।</summary>
        [ContextMenu("Copy UI from CoulombsLaw")]
        private void CopyFromCoulombsLaw()
        {
            // Searches only inside this section and copies only type-compatible, non-destroyed
            // values before disabling the component.
            MonoBehaviour law = null;
            foreach (MonoBehaviour m in GetComponentsInChildren<MonoBehaviour>(true))
                if (m && m != this && m.GetType().Name == "CoulombsLaw") { law = m; break; }
            if (!law)
            {
                Debug.LogWarning("[ElectricFieldLab] এই section-এ কোনো CoulombsLaw নেই; অন্য section-এর UI নেওয়া হয় না। ⋮ → Auto Wire UI (this section) ব্যবহার করুন।", this);
                return;
            }
            int count = 0;
            foreach (string f in CopyFields)
            {
                System.Reflection.FieldInfo src = law.GetType().GetField(f,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                System.Reflection.FieldInfo dst = GetType().GetField(f,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (src == null || dst == null) continue;
                object v = src.GetValue(law);
                if (v == null || !dst.FieldType.IsInstanceOfType(v)) continue;
                if (v is Object uo && !uo) continue;   // destroyed reference কপি হয় না
                dst.SetValue(this, v);
                count++;
            }
            law.enabled = false;
            Debug.Log($"[ElectricFieldLab] CoulombsLaw থেকে {count}টি reference কপি হলো, CoulombsLaw বন্ধ করা হলো।", this);
        }

        /// <summary>পুরনো ForceDistanceGraph থাকলে তার ভিতরে FieldLabGraph বসানো (বা গ্রাফ আগেই থাকলে পুরনোটা লুকানো)।</summary>
        private void AutoGraph()
        {
            // Looks for the first Graphic whose type name is ForceDistanceGraph.
            Graphic gg = null;
            foreach (Graphic gr in GetComponentsInChildren<Graphic>(true))
                if (gr && gr.GetType().Name == "ForceDistanceGraph") { gg = gr; break; }
            if (!gg) return;

            if (graph)
            {
                // An existing graph elsewhere hides the old one instead of replacing it.
                if (!graph.transform.IsChildOf(gg.transform) && gg.gameObject.activeSelf)
                {
                    gg.gameObject.SetActive(false);
                    Debug.Log("[ElectricFieldLab] পুরনো ForceDistanceGraph (" + gg.name + ") লুকানো হলো।", gg);
                }
                return;
            }

            // The new graph stretches to fill the old graph's rect and becomes the first child.
            GameObject go = new GameObject("FieldLabGraph", typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(gg.transform, false);
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.pivot = gg.rectTransform.pivot;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            rt.SetAsFirstSibling();
            FieldLabGraph g = go.AddComponent<FieldLabGraph>();
            // Copies each style field when both types have it and the value fits.
            foreach (string f in new[] { "marginLeft", "marginBottom", "marginTop", "marginRight"
                , "axisColor", "gridColor", "axisWidth", "gridWidth", "axisLabelPrefab", "axisLabelFontSize", "axisLabelColor", "axisLabelPadX", "axisLabelPadY"
                , "xAxisTitle", "yAxisTitle" })
            {
                System.Reflection.FieldInfo src = gg.GetType().GetField(f,
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                System.Reflection.FieldInfo dst = typeof(FieldLabGraph).GetField(f,
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (src == null || dst == null) continue;
                object v = src.GetValue(gg);
                if (v != null && dst.FieldType.IsInstanceOfType(v)) dst.SetValue(g, v);
            }
            // Calls Clear on the old graph if it has one, then disables it.
            gg.GetType().GetMethod("Clear", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.Invoke(gg, null);
            gg.enabled = false;
            graph = g;
        }

        // ═════════════════════════════════════════════════════════════════
        //  Auto build scene objects
        // ═════════════════════════════════════════════════════════════════
        private void AutoBuild()
        {
            AutoGraph();
            // Both spheres are required; without them no stage objects are built.
            if (!sourceCharge || !testCharge)
            {
                Debug.LogWarning("[ElectricFieldLab] sourceCharge (উপরের গোলক) ও testCharge (নিচের গোলক) Inspector-এ দিন।", this);
                return;
            }

            // The root sits at the world origin with no rotation, so world positions set on its
            // children are not offset.
            Transform root = new GameObject("ElectricFieldLab_Auto").transform;
            root.SetParent(transform, false);
            root.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

            if (!pointP)
            {
                pointP = new GameObject("PointP").transform;
                pointP.SetParent(root, false);
                // P defaults to the test sphere's centre.
                pointP.position = Center(testCharge);
            }

            // The test sphere's diameter sets the classic probe and arrow sizes.
            float size = GetBody(testCharge).radius * 2f;
            if (!probeMarker)
            {
                GameObject p = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                p.name = "ProbeP";
                DestroyImmediate(p.GetComponent<Collider>());
                p.transform.SetParent(root, false);
                p.transform.localScale = Vector3.one * (webLayout ? 0.18f : Mathf.Max(0.12f, size * 0.3f));
                Renderer r = p.GetComponent<Renderer>();
                r.sharedMaterial = ArrowMaterial();
                r.shadowCastingMode = ShadowCastingMode.Off;
                r.receiveShadows = false;
                probeMarker = p.transform;
                Tint(probeMarker, Color.white);
            }

            if (!worldLabelFont && exampleLabel) worldLabelFont = exampleLabel.font;

            // Example: diameter 0.6 gives max(0.06, 0.072) = 0.072.
            float thickness = Mathf.Max(0.06f, size * 0.12f);
            if (!forceArrow) forceArrow = BuildArrow("ForceArrow", root, thickness);
            if (!weightArrow) weightArrow = BuildArrow("WeightArrow", root, thickness);
            if (!fieldArrow) fieldArrow = BuildArrow("FieldArrow", root, thickness * 0.8f, true);
            if (!distanceText && !webLayout) distanceText = BuildLabel("DistanceLabel", root);

            arrowMinLength = Mathf.Max(arrowMinLength, size * 0.6f);
            arrowMaxLength = Mathf.Max(arrowMaxLength, size * 3f);

            BuildFieldLines(root);
            if (webLayout) BuildWebStage(root);
        }

        /// <summary>
        /// Tries URP Unlit, then Unlit/Color, then Sprites/Default. The result is cached and shared
        /// by all arrows and the probe; Tint colours each through property blocks.
        /// </summary>
        private Material ArrowMaterial()
        {
            if (arrowMaterial) return arrowMaterial;
            Shader sh = LabShaders.Find("Universal Render Pipeline/Unlit");
            if (!sh) sh = LabShaders.Find("Unlit/Color");
            if (!sh) sh = LabShaders.Find("Sprites/Default");
            arrowMaterial = new Material(sh);
            return arrowMaterial;
        }

        /// <summary>
        /// The model lengths 2 and 1 match the cylinder primitive's height and ConeMesh's height.
        /// </summary>
        private LabArrow BuildArrow(string name, Transform parent, float thickness, bool labelOnLeft = false)
        {
            GameObject root = new GameObject(name);
            root.transform.SetParent(parent, false);

            GameObject shaft = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            shaft.name = "Shaft";
            DestroyImmediate(shaft.GetComponent<Collider>());
            shaft.transform.SetParent(root.transform, false);
            Renderer sr = shaft.GetComponent<Renderer>();
            sr.sharedMaterial = ArrowMaterial();
            sr.shadowCastingMode = ShadowCastingMode.Off;
            sr.receiveShadows = false;

            GameObject head = new GameObject("Head");
            head.transform.SetParent(root.transform, false);
            head.AddComponent<MeshFilter>().sharedMesh = ConeMesh();
            MeshRenderer hr = head.AddComponent<MeshRenderer>();
            hr.sharedMaterial = ArrowMaterial();
            hr.shadowCastingMode = ShadowCastingMode.Off;
            hr.receiveShadows = false;

            LabArrow arrow = root.AddComponent<LabArrow>();
            arrow.shaft = shaft.transform;
            arrow.head = head.transform;
            arrow.shaftModelLength = 2f;
            arrow.headModelLength = 1f;
            arrow.thickness = thickness;
            arrow.headThickness = thickness * 2.6f;
            arrow.headLength = thickness * 3f;
            arrow.colorProperty = colorProperty;

            // The web stage uses fixed thicknesses, 0.8× for the field arrow, and no world label
            // because stage labels replace it.
            if (webLayout)
            {
                float k = labelOnLeft ? 0.8f : 1.2f;
                arrow.thickness = 0.12f * k;
                arrow.headThickness = 0.34f * k;
                arrow.headLength = 0.42f;
                root.SetActive(false);
                return arrow;
            }

            // Classic arrows get a world label offset sideways; labelOnLeft mirrors it and
            // right-aligns the text.
            arrow.label = BuildLabel(name + "_Label", parent);
            arrow.labelOffset = sideDirection.normalized * (thickness * 6f);
            if (labelOnLeft)
            {
                arrow.labelOffset = -arrow.labelOffset;
                arrow.label.alignment = TextAlignmentOptions.Right;
                arrow.label.rectTransform.pivot = new Vector2(1f, 0.5f);
            }
            root.SetActive(false);
            return arrow;
        }

        /// <summary>
        /// Starts inactive; the labels are bold, unwrapped and pivoted at the left middle.
        /// </summary>
        private TMP_Text BuildLabel(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            TextMeshPro t = go.AddComponent<TextMeshPro>();
            if (worldLabelFont) t.font = worldLabelFont;
            t.fontSize = worldLabelSize;
            t.alignment = TextAlignmentOptions.Left;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.rectTransform.pivot = new Vector2(0f, 0.5f);
            t.rectTransform.sizeDelta = new Vector2(8f, 1.2f);
            t.fontStyle = FontStyles.Bold;
            go.SetActive(false);
            return t;
        }

        /// <summary>
        /// Apex at y 0.5 and base at −0.5 with radius 0.5; 24 side triangles plus a base cap. It is
        /// built once.
        /// </summary>
        private static Mesh ConeMesh()
        {
            if (_cone) return _cone;
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            verts.Add(new Vector3(0f, 0.5f, 0f));
            verts.Add(new Vector3(0f, -0.5f, 0f));
            const int sides = 24;
            for (int i = 0; i < sides; i++)
            {
                float ang = i * Mathf.PI * 2f / sides;
                verts.Add(new Vector3(Mathf.Cos(ang) * 0.5f, -0.5f, Mathf.Sin(ang) * 0.5f));
            }
            for (int i = 0; i < sides; i++)
            {
                int a = 2 + i;
                int b = 2 + (i + 1) % sides;
                tris.Add(0); tris.Add(b); tris.Add(a);
                tris.Add(1); tris.Add(a); tris.Add(b);
            }
            _cone = new Mesh { name = "LabCone" };
            _cone.SetVertices(verts);
            _cone.SetTriangles(tris, 0);
            _cone.RecalculateNormals();
            _cone.RecalculateBounds();
            return _cone;
        }

        // ═════════════════════════════════════════════════════════════════
        //  Number formatting
        // ═════════════════════════════════════════════════════════════════
        public static string Tex(double v)
        {
            // NaN or infinity prints "-". Exponents from −2 to 4 print plainly; otherwise mantissa
            // × 10^exp. Example: 4.5e10 becomes 4.5 × 10^{10}.
            if (double.IsNaN(v) || double.IsInfinity(v)) return "-";
            if (Math.Abs(v) < Tiny) return "0";
            int exp = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (exp >= -2 && exp <= 4) return v.ToString("0.####", Inv);
            double mant = v / Math.Pow(10d, exp);
            // Rounding can push the mantissa to 10. Example: 9.9996e5 gives 10.000, so the
            // exponent becomes 6 and the mantissa prints as 1.
            if (Math.Abs(Math.Round(mant, 3)) >= 10d)
            {
                exp++;
                mant = v / Math.Pow(10d, exp);
            }
            return mant.ToString("0.###", Inv) + " \\times 10^{" + exp + "}";
        }

        public static string Plain(double v)
        {
            // Same rules as Tex, but the exponent is written as an HTML superscript for TMP.
            if (double.IsNaN(v) || double.IsInfinity(v)) return "-";
            if (Math.Abs(v) < Tiny) return "0";
            int exp = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (exp >= -2 && exp <= 4) return v.ToString("0.####", Inv);
            double mant = v / Math.Pow(10d, exp);
            if (Math.Abs(Math.Round(mant, 3)) >= 10d)
            {
                exp++;
                mant = v / Math.Pow(10d, exp);
            }
            return mant.ToString("0.###", Inv) + " × 10<sup>" + exp + "</sup>";
        }

        /// <summary>
        /// Adds an explicit + for positive values; Plain already writes the minus.
        /// </summary>
        private static string Signed(double v) => (v > 0d ? "+" : "") + Plain(v);

        /// <summary>
        /// Wraps the Tex form of v in a TeX colour group.
        /// </summary>
        private static string Var(string hex, double v) => "\\color{" + hex + "}{" + Tex(v) + "}";

        private static string Paren(string tex, double v) => v < 0d ? "(" + tex + ")" : tex;

        /// <summary>
        /// Input-field text uses e-notation outside [0.001, 100000). Example: 9.109e-31 stays
        /// 9.109e-31, and 100000 becomes 1e+5.
        /// </summary>
        private static string FieldText(double v)
        {
            double abs = Math.Abs(v);
            if (abs == 0d) return "0";
            if (abs >= 0.001 && abs < 100000d) return v.ToString("0.####", Inv);
            return v.ToString("0.###e+0", Inv);
        }

        // ═════════════════════════════════════════════════════════════════
        //  Types
        // ═════════════════════════════════════════════════════════════════
        private class StageLabel
        {
            /// <summary>
            /// A class, so changing the cached prefix, suffix and value in place persists in the
            /// array.
            /// </summary>
            public SectionLabelUI.Item ui;
            public string prefix;
            public string suffix;
            public double value;
        }

        /// <summary>
        /// Serialized so problems can be edited in the inspector; a, b and c mean different things
        /// per type.
        /// </summary>
        [System.Serializable]
        public class Problem
        {
            public LabType type;
            public double a;
            public double b;
            public double c;
            [TextArea(2, 4)] public string question;

            public Problem(LabType type, double a, double b, double c, string question)
            {
                this.type = type;
                this.a = a;
                this.b = b;
                this.c = c;
                this.question = question;
            }
        }

        /// <summary>
        /// default(RowDef) leaves on false, which hides the row; index selects a, b or c.
        /// </summary>
        private struct RowDef
        {
            public bool on;
            public string label;
            public float min;
            public float max;
            public float step;
            public int index;

            public RowDef(string label, float min, float max, float step, int index)
            {
                on = true;
                this.label = label;
                this.min = min;
                this.max = max;
                this.step = step;
                this.index = index;
            }
        }

        /// <summary>
        /// localCenter is in the owner's space; baseRadius and baseScale are the measured values
        /// before any resizing.
        /// </summary>
        private struct Body
        {
            public Vector3 localCenter;
            public float radius;
            public Transform mesh;
            public Vector3 baseScale;
            public float baseRadius;
        }

        /// <summary>
        /// Problem types, each chosen per problem entry rather than by dropdown position.
        /// </summary>
        public enum LabType
        {
            ForceInField,
            PointChargeField,
            BalanceWeight,
            SamePoint,
        }

        /// <summary>
        /// p is overall progress; off, fk, probe and mk scale the test offset, force, r and field;
        /// which is the SamePoint stage.
        /// </summary>
        private struct PlayState
        {
            public float p;
            public float off;
            public float fk;
            public float probe;
            public float mk;
            public int which;
        }

        /// <summary>
        /// Count is not a label; it sizes the label array.
        /// </summary>
        private enum Tag
        {
            Src,
            SrcSign,
            Radius,
            Point,
            Test,
            TestSign,
            Force,
            Weight,
            Field,
            Dist,
            Inside,
            Ghost,
            Count,
        }
    }
}
