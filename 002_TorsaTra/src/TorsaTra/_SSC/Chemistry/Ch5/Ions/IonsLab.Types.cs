/*
 * Holds the Inspector settings and runtime state of a MonoBehaviour that builds a 3D stage with
 * screen panels: stage scale and lighting options, background colours, how long a result stays up,
 * and panel margins. Private lists, dictionaries and sets track spawned objects, moving effects
 * (sparks, confetti, motes), buttons, steppers, tab cards and per-section picks, which the rest of
 * the partial class fills and reads. Nested classes each bundle the Unity components of one
 * on-screen item (a ball, a ringed atom, a pill button, a tab card), so other code can update them
 * together; the structs carry plain definition data. Three helpers live here: ClearChildren
 * empties a transform, Smooth eases a 0 to 1 value, and MarkPills recolours a row of choice pills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    public partial class IonsLab : MonoBehaviour
    {
        /// <summary>
        /// A struct, so a copy taken from a list or array is independent, and changing its fields
        /// does not change the stored entry.
        /// </summary>
        struct BondPair { public string k, a, b, f, q; public float re, De, al, rmin, ca, cb; }

        // ----------------------------------------------------------------
        //  INSPECTOR
        // ----------------------------------------------------------------
        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        /// <summary>
        /// The Range attributes in this block limit only the Inspector sliders; values assigned
        /// from code are not clamped.
        /// </summary>
        [Range(0f, 80f)] public float viewTilt = 12f;
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.25f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Header("Background")]
        public Color backgroundTop = new Color(0.16f, 0.22f, 0.40f, 1f);
        public Color backgroundBottom = new Color(0.02f, 0.04f, 0.09f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = 0.35f;

        [Header("Result")]
        [Range(1f, 15f)] public float resultSeconds = 5f;

        /// <summary>
        /// These layout numbers carry no Range attribute, so the Inspector accepts any value,
        /// negatives included.
        /// </summary>
        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        public float bottomReserve = 210f;
        public float topReserve = 120f;
        public int canvasSortingOrder = 5;
        /// <summary>
        /// Both start neutral, a factor of 1 and no rotation, until other code assigns them.
        /// </summary>
        float _fit = 1f;
        Quaternion _face = Quaternion.identity;

        readonly List<KeyValuePair<TMPro.TextMeshPro, Transform>> _letters = new List<KeyValuePair<TMPro.TextMeshPro,Transform>>();

        float _br = 3.4f;
        string _bZone = "";
        readonly Dictionary<string, int> _bPicked = new Dictionary<string, int>();

        /// <summary>
        /// The effect entries are classes, so code can change an element's fields through the list
        /// without writing it back.
        /// </summary>
        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        float _cfGravity = 5f, _cfTerminal = 1.1f, _cfFlutter = .6f;

        /// <summary>
        /// Clears every child of t in two passes: it first collects the children, then deactivates
        /// each one and passes it to Zap.
        /// </summary>
        static void ClearChildren(Transform t)
        {
            // Unity's bool conversion is false for both null and destroyed objects, so either case
            // returns without doing anything.
            if (!t) return;
            var zaps = new List<GameObject>();
            // The children are gathered before any is touched, so changes that Zap makes to the
            // hierarchy cannot disturb the foreach over t.
            foreach (Transform c in t) zaps.Add(c.gameObject);
            for (int i = 0; i < zaps.Count; i++)
            {
                // Deactivating first hides each child at once, whatever Zap then does with it.
                zaps[i].SetActive(false);
                Zap(zaps[i]);
            }
        }
        /// <summary>
        /// Quadratic ease-in-out: 2t² below the midpoint and 1 − (2 − 2t)²/2 from it. For example,
        /// 0.25 gives 0.125, 0.5 gives 0.5 from either formula so the curve has no jump, and 0.75
        /// gives 0.875. Inputs outside 0 to 1 are not clamped.
        /// </summary>
        static float Smooth(float t) { return t < .5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * .5f; }

        /// <summary>
        /// right is the index of the correct pill and picked is the index of the chosen one. An
        /// index outside the list, such as -1, matches no pill, so nothing is marked for it.
        /// </summary>
        void MarkPills(List<Pill> pills, bool revealed, int right, int picked)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                // Every pill loses its highlight first, so no stale selection survives the call.
                SetPillOn(pills[i], false);
                // Once the answer is revealed, only the correct pill and the picked pill stay
                // enabled. Before that, every pill is enabled again.
                SetPillDisabled(pills[i], revealed && i != right && i != picked);
                // When the answer is not revealed, fill colours are left exactly as they were.
                if (!revealed) continue;
                // Because of the else-if, a correct pick shows only the correct-pill colour. A
                // wrong pick gets the second colour, and the correct pill is still coloured
                // alongside it.
                if (i == right) pills[i].fill.color = Hex("2f9e44");
                else if (i == picked) pills[i].fill.color = Hex("6b2027");
            }
        }

        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        readonly HashSet<string> _gDone = new HashSet<string>();
        /// <summary>
        /// Four entries each, the number of corners RectTransform.GetWorldCorners writes.
        /// </summary>
        readonly Vector3[] _gCorners = new Vector3[4], _gCorners2 = new Vector3[4];
        bool _gMute = true;
        readonly Dictionary<RectTransform, Image> _gGlows = new Dictionary<RectTransform, Image>();
        readonly List<Shot> _iShots = new List<Shot>();
        readonly Dictionary<int, int> _iPicked = new Dictionary<int, int>();
        readonly List<string> _iMade = new List<string>();
        int _iz = 11, _ie = 11;

        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        /// <summary>
        /// A struct: an element read from _lights is a copy, so a changed StageLight has to be
        /// stored back at its index to take effect.
        /// </summary>
        struct StageLight { public Light light; public float local; public float strength; }

        readonly List<int> _nSh = new List<int>();
        readonly List<Shot> _nShots = new List<Shot>();
        readonly HashSet<string> _nChosen = new HashSet<string>();
        int _ni = 1;
        int _nPull = -1;
        float _nHitT = -9f;
        readonly List<UnityEngine.UI.Image> _nRows = new List<UnityEngine.UI.Image>();

        readonly List<OAtom> _oAtoms = new List<OAtom>();
        readonly List<OEl> _oEls = new List<OEl>();
        readonly List<OPart> _oParts = new List<OPart>();
        readonly Dictionary<string, int> _oPicked = new Dictionary<string, int>();
        readonly HashSet<string> _oFull = new HashSet<string>();
        int _oi = 1, _oSel = -1, _oLastN = -1;
        readonly List<List<TMPro.TextMeshProUGUI>> _oCells = new List<List<TMPro.TextMeshProUGUI>>();
        readonly List<UnityEngine.UI.Image> _oRows = new List<UnityEngine.UI.Image>();
        readonly List<SAtom> _sAtoms = new List<SAtom>();
        readonly List<SBond> _sBonds = new List<SBond>();
        readonly Dictionary<string, int> _ua = new Dictionary<string, int>();
        readonly HashSet<string> _sSolved = new HashSet<string>();
        int _mi = 2, _sSel = -1;
        float _hlT = -9f;
        readonly Dictionary<string, Stepper> _steppers = new Dictionary<string, Stepper>();
        readonly List<Pill> _actions = new List<Pill>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        class Notation { public TMPro.TextMeshProUGUI a, z, sym; }
        class Fact { public TMPro.TextMeshProUGUI value; }
        /// <summary>
        /// Copying a Heavy copies the h2 array reference, not the array itself, so all copies share
        /// the same Vector2 elements.
        /// </summary>
        struct Heavy { public string e, ord; public Vector3 p; public Vector2 p2; public int h; public Vector2[] h2; }
        /// <summary>
        /// One slot for each tab, from index 0 to TabCount − 1.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[TabCount];
        readonly GameObject[] _panes = new GameObject[TabCount];
        string _tipText = "";

        /// <summary>
        /// Unity creates MonoBehaviour instances itself, and the field initialisers above run as
        /// part of this empty constructor.
        /// </summary>
        public IonsLab() { }

        /// <summary>
        /// The readonly lists are created with each instance and are never null; their contents can
        /// change, but the lists themselves cannot be replaced.
        /// </summary>
        class RadModel
        {
            public Transform root;
            public MeshRenderer aura;
            public Transform glow;
            public float ext;
            public readonly List<Transform> atoms = new List<Transform>();
            public readonly List<Transform> bonds = new List<Transform>();
            public readonly List<Vector3> home = new List<Vector3>();
        }

        class BohrAtom
        {
            public Transform root, atom, nucGlow;
            public MeshRenderer nuc, core, shield, aura;
            public TMPro.TextMeshPro zLabel, coreLabel;
            public readonly Dictionary<int, MeshRenderer> rings = new Dictionary<int, MeshRenderer>();
            public readonly Dictionary<int, MeshRenderer> ringGlows = new Dictionary<int, MeshRenderer>();
            public readonly List<Ball3> pool = new List<Ball3>();
            public readonly List<Ball3> fly = new List<Ball3>();
        }

        class Shot { public Ball3 b; public Vector3 v; public bool inbound, accept; public float t; }

        class BSide
        {
            public Transform g;
            public MeshRenderer cloud;
            public float cr;
            public readonly List<Ball3> es = new List<Ball3>();
        }

        class Spark { public Transform t; public MeshRenderer r; public Vector3 v; public float life, max, size, drag; public Color c; }

        class Piece
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life;
            public Color c;
            public Vector3 axis;
            public float spin, phase, sway, max;
            public Vector3 size;
            public bool spark;
            public Quaternion rot;
        }

        class Meter { public RectTransform fill; public Image fillImg; public TMPro.TextMeshProUGUI value; }

        class Nucleon { public MeshRenderer r; public Vector3 home; public bool p, gone; public float ph, flash; }

        class Mote { public Transform t; public MeshRenderer r; public Vector3 home, amp; public float ph, sp, size, a; public Color c; }

        class Ball3 { public Transform root; public MeshRenderer body; public Transform glow; public MeshRenderer glowR; public float size; }

        class OAtom { public string e; public Transform g; public MeshRenderer ring, ringGlow; public float r; public Color col; }

        /// <summary>
        /// fn is a delegate, so any code that invokes it while it is still null throws.
        /// </summary>
        class OEl { public Ball3 b; public Color col; public Func<Vector3> fn; }

        class OPart { public OAtom P; public Vector3 home, far; public float j; public bool go; }

        class MolAtom { public string e; public Vector3 p3, p2; }

        /// <summary>
        /// As with the other nested classes, readonly marks only the collection references; their
        /// contents stay mutable.
        /// </summary>
        class MolDef
        {
            public string k, nm, note, sf, mf;
            public bool iso;
            public readonly List<MolAtom> A = new List<MolAtom>();
            public readonly List<Vector3Int> B = new List<Vector3Int>();
            public readonly Dictionary<string, int> cnt = new Dictionary<string, int>();
            public readonly List<string> els = new List<string>();
        }

        class SAtom { public MolAtom a; public MeshRenderer m; public Transform glow; public MeshRenderer glowR; public float r; }

        class SBond
        {
            public int i, j, o;
            public readonly List<MeshRenderer> cs = new List<MeshRenderer>();
        }

        class Pill
        {
            public Button button;
            public Image fill, stroke;
            public TMPro.TextMeshProUGUI label;
            public CanvasGroup group;
            public int style;
        }

        class TabCard
        {
            public Image bg, stroke, glow, tagBg;
            public TMPro.TextMeshProUGUI title, tag, sub, chevron;
        }

        class PauseButton { public Image icon; public TMPro.TextMeshProUGUI label; }

        class SwitchRow { public Image track; public RectTransform knob; public TMPro.TextMeshProUGUI state; }

        class Stepper { public TMPro.TextMeshProUGUI value; public Pill minus, plus; }

        /// <summary>
        /// The sh array is a reference type, so copies of a NobleDef share it, and a change made
        /// through one copy shows in all of them.
        /// </summary>
        struct NobleDef { public string s, n, cfg, hi; public int z; public int[] sh; public bool cmp; }

        /// <summary>
        /// The p, ang and lone arrays are shared between copies of an OMol in the same way.
        /// </summary>
        struct OMol { public string k, f, c; public string[] p; public float[] ang, lone; public int fin; }
    }
}
