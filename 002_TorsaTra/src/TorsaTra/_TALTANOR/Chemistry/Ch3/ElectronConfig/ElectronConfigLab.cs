/*
 * Holds the serialized settings, constant tables, colour palettes, runtime state and nested data
 * types of a partial MonoBehaviour that builds an electron-configuration lab with a 3D stage and a
 * canvas UI. Inspector fields set the stage framing, the lighting, the glow and the screen panel
 * layout. Static tables give per-shell radii and speeds, cached shader property IDs and the list
 * of (n, l) orbital pairs. Instance lists and arrays keep references to created objects and
 * selections between frames. The only behaviour defined here picks an atomic number for practice
 * mode and passes it to PracticeSet.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    public partial class ElectronConfigLab : MonoBehaviour
    {
        // =====================================================================
        #region  Section 1 · SERIALIZED FIELDS
        // =====================================================================
        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        /// <summary>
        /// The Range attributes on these fields only bound the Inspector sliders; values assigned
        /// from code are not clamped to them.
        /// </summary>
        [Range(0f, 80f)] public float atomTilt = 38f;
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;
        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        /// <summary>
        /// A Canvas with a higher sorting order draws above canvases with lower values in the same
        /// sorting layer, so 5 places this UI over any at 0 to 4.
        /// </summary>
        public int canvasSortingOrder = 5;
        #endregion

        #region  Section 2 · CONSTANTS + STATE
        // =====================================================================
        //   2.  CONSTANTS  +  STATE
        // =====================================================================
        private static readonly float[] Rad = { 0f, 1.7f, 2.95f, 4.25f, 5.55f };
        /// <summary>
        /// Rad and Spd are indexed alike: index 0 is zero in both, and indexes 1 to 4 rise in
        /// radius from 1.7 to 5.55 while falling in speed from .9 to .36, so outer rings are wider
        /// and slower. Both have five entries, the same count as _shells, _bars and the first
        /// dimension of _shown.
        /// </summary>
        private static readonly float[] Spd = { 0f, .9f, .65f, .48f, .36f };
        private static readonly Vector3 S4Pos = new Vector3(-4.3f, -1.3f, 0f);
        /// <summary>
        /// Property IDs are hashed once here so material writes skip string lookups; both
        /// _BaseColor and the legacy _Color names are cached, covering shaders that use either one.
        /// </summary>
        private static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        private static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");

        /// <summary>
        /// LNeg, LCol and LSoft each hold four colours, as many as the distinct l values 0 to 3 in
        /// Chart; an index of 4 or more would throw.
        /// </summary>
        private static readonly Color[] LNeg = { Hex("1c7ed6", 1f), Hex("2b8a3e", 1f), Hex("d9480f", 1f), Hex("7048e8", 1f) };
        private static readonly Color CCard = Hex("1c1a26", 1f);
        private static readonly Color CInk = Hex("ece8f4", 1f);
        private static readonly Color CMuted = Hex("a7b4d6", 1f);
        private static readonly Color CLine = Hex("2e2a3c", 1f);
        private static readonly Color CAccent = Hex("f06aa8", 1f);
        private static readonly Color CAccentSoft = Hex("3a1f30", 1f);
        private static readonly Color CStage = Hex("0d1b3e", 0.96f);
        private static readonly Color CStageInk = Hex("dbe4ff", 1f);
        private static readonly Color CGood = Hex("5fd394", 1f);
        private static readonly Color CBad = Hex("ff8a80", 1f);
        private static readonly Color CInfoCard = Hex("15285a", 1f);
        private static readonly Color CPanelCard = Hex("132554", 1f);
        private static readonly Color CTeal = Hex("20c997", 1f);
        private static readonly Color CYellow = Hex("ffd43b", 1f);
        private static readonly Color CRim = Hex("7fa6ff", 0.24f);
        private static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
        private static readonly Color CardIdle = Hex("17295a", 1f);
        private static readonly Color CardActive = Hex("3a1a52", 1f);
        private static readonly Color CPause = Hex("1c3474", 1f);
        private static readonly Color[] LCol = { Hex("4dabf7", 1f), Hex("51cf66", 1f), Hex("ff922b", 1f), Hex("b197fc", 1f) };
        private static readonly Color[] LSoft = { Hex("16304f", 1f), Hex("17361f", 1f), Hex("40280f", 1f), Hex("2c2350", 1f) };
        /// <summary>
        /// Public and static, so other classes can read these four part names; the count matches
        /// the four slots of _ctrlRoots, _panes and _orbGroups.
        /// </summary>
        public static readonly string[] PartObjects = { "Electron Configuration Table", "Shells and Subshells", "Orbital Energy Order", "Exceptions of the Rule" };

        private readonly List<Ball3> _eBalls = new List<Ball3>();
        private readonly List<float> _eFlash = new List<float>();
        private readonly List<MeshRenderer> _nucleons = new List<MeshRenderer>();
        private readonly ShellInfo[] _shells = new ShellInfo[5];
        /// <summary>
        /// _hlL and _sel start at -1, below every valid index, while _z starts at 1.
        /// </summary>
        private int _z = 1, _hlL = -1, _sel = -1;
        private float _fit = 1f;
        /// <summary>
        /// Five rows by four columns, the same shape as the shell tables and the four-entry
        /// palettes; a new int array starts all zero.
        /// </summary>
        private int[,] _shown = new int[5, 4];
        private readonly List<TileUI> _tiles = new List<TileUI>();
        private readonly ShellBar[] _bars = new ShellBar[5];
        private readonly List<OrbRow> _orbRows = new List<OrbRow>();
        private readonly List<Pill> _atomModes = new List<Pill>();
        private int _prZ = 8;
        /// <summary>
        /// Only the outer array of seven is allocated; each inner int[] stays null until assigned,
        /// so reading a row before that throws.
        /// </summary>
        private readonly int[][] _pr = new int[7][];
		private readonly List<List<Image>> _prBoxImgs = new List<List<Image>>();
		private readonly List<List<TextMeshProUGUI>> _prBoxTxt = new List<List<TextMeshProUGUI>>();
		private int _prMarkIdx = -1;
		private readonly List<MeshRenderer> _exBoxes = new List<MeshRenderer>();
        private readonly List<Ball3> _exD = new List<Ball3>();
        private readonly List<Ball3> _exS = new List<Ball3>();
        private int _exZ = 24;
        private readonly List<Pill> _exBtns = new List<Pill>();
        private Quaternion _face = Quaternion.identity;
        #endregion

        #region  Section 3 · RUNTIME SCAFFOLD
        // =====================================================================
        //   3.  RUNTIME SCAFFOLD
        // =====================================================================
        private readonly List<Object> _owned = new List<Object>();
        /// <summary>
        /// Object is the UnityEngine.Object alias from the using block, so _owned and _assets hold
        /// engine objects, not any .NET object; _assets keys them by string, and each key maps to
        /// at most one object.
        /// </summary>
        private readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        private readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        private readonly List<Transform> _billboards = new List<Transform>();
        private readonly List<StageLight> _lights = new List<StageLight>();
        /// <summary>
        /// Each entry pairs a component with a float; being a list of pairs rather than a
        /// dictionary, the same component may appear more than once.
        /// </summary>
        private readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        private readonly List<ChartCell> _cells = new List<ChartCell>();
        private readonly List<ChartCell> _seq = new List<ChartCell>();
        private readonly List<Diag> _diags = new List<Diag>();
        private int _cmp1 = 8, _cmp2 = 6;
        private readonly OrbRowGroup[] _orbGroups = new OrbRowGroup[4];
        private int _shellN = 3;
        private readonly List<Pill> _nBtns = new List<Pill>();
        private readonly List<TabCard> _tabCards = new List<TabCard>();
        private readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        private readonly GameObject[] _ctrlRoots = new GameObject[4];
        private readonly GameObject[] _panes = new GameObject[4];

        /// <summary>
        /// Values are fixed at 0, 1 and 2, so an int can be cast to AtomMode and back directly.
        /// </summary>
        private enum AtomMode { Model = 0, Mystery = 1, Practice = 2 }
        /// <summary>
        /// A struct, so reading an element of _lights gives a copy; changing a field takes writing
        /// the whole element back through the list indexer.
        /// </summary>
        private struct StageLight { public Light light; public float local; public float strength; }
        #endregion

        #region  Section 4 · PRACTICE MODE (Z 2..30)
        // =====================================================================
        //   4.  PRACTICE MODE (Z 2..30)
        // =====================================================================
        private void PracticeRestart() { PracticeSet(_prZ); }
        /// <summary>
        /// Random.Range with int arguments excludes its upper bound, so it returns 0 to 28 and z
        /// falls in 2 to 30. The loop redraws whenever z equals _prZ: with _prZ at 8, a draw of 6
        /// gives 8 and is rejected, while a draw of 7 gives 9 and is kept. PracticeRestart instead
        /// re-applies the current _prZ unchanged.
        /// </summary>
        private void PracticeRandom() { int z; do { z = 2 + Random.Range(0, 29); } while (z == _prZ); PracticeSet(z); }
        #endregion

        #region  Section 5 · UPDATE + BUILD TRANSITIONS
        // =====================================================================
        //   5.  UPDATE + BUILD TRANSITIONS
        // =====================================================================
        private class ShellInfo { public TextMeshPro label; public MeshRenderer ring; public readonly List<int> electrons = new List<int>(), types = new List<int>(); public float rot; }
        private class TileUI { public Image bg, stroke, bar; public TextMeshProUGUI sym; }
        private class ShellBar
        {
            public TextMeshProUGUI count; public readonly RectTransform[] seg = new RectTransform[3];
            /// <summary>
            /// goal and now both have six entries, so an index valid in one is valid in the other;
            /// readonly fixes which arrays these are, not their contents.
            /// </summary>
            public readonly float[] goal = new float[6], now = new float[6];
        }
        private class OrbRow
        {
            public GameObject go; public Image bg, stroke; public TextMeshProUGUI label; public int n, l;
            /// <summary>
            /// boxes and boxImgs are separate lists, and nothing here keeps their lengths equal.
            /// </summary>
            public readonly List<TextMeshProUGUI> boxes = new List<TextMeshProUGUI>();
            public readonly List<Image> boxImgs = new List<Image>();
        }
        /// <summary>
        /// A class, so one Ball3 can sit in several lists such as _eBalls, _exD and _exS, and a
        /// change made through one is seen through the others.
        /// </summary>
        private class Ball3 { public Transform root; public MeshRenderer body; public Transform glow; public MeshRenderer glowR; public float size; }
        #endregion

        #region  Section 6 · ORBITAL ENERGY ORDER
        // =====================================================================
        //   6.  ORBITAL ENERGY ORDER
        // =====================================================================
        private class ChartCell { public int n, l, state; public Transform root; public MeshRenderer ball; public Transform halo; public MeshRenderer haloR; public TextMeshPro label; public float wrong; }
        /// <summary>
        /// Diag keeps an int sum; over Chart's rows, n + l runs from 1 at {1,0} up to 8 at {5,3},
        /// {6,2}, {7,1} and {8,0}.
        /// </summary>
        private class Diag { public int sum; public LineRenderer line; public MeshRenderer head; }
        /// <summary>
        /// Twenty (n, l) rows, read as Chart[i, 0] and Chart[i, 1], listed by n and then by l
        /// rather than by energy; l never exceeds 3 or n - 1, so it can index the four-entry
        /// palettes.
        /// </summary>
        private static readonly int[,] Chart =
        {
            {1,0},{2,0},{2,1},{3,0},{3,1},{3,2},{4,0},{4,1},{4,2},{4,3},
            {5,0},{5,1},{5,2},{5,3},{6,0},{6,1},{6,2},{7,0},{7,1},{8,0}
        };

        #endregion

        #region  Section 7 · n VALUE BUTTONS
        // =====================================================================
        //   7.  n VALUE BUTTONS
        // =====================================================================
        private class OrbCell { public Transform root, shape; public Ball3 up, down; public float phase; public float pop; }
        /// <summary>
        /// The cells list is created empty with each group and, being readonly, can be filled or
        /// cleared but not replaced.
        /// </summary>
        private class OrbRowGroup { public Transform root; public TextMeshPro label; public readonly List<OrbCell> cells = new List<OrbCell>(); }
        #endregion

        #region  Section 8 · MINI UI KIT
        // =====================================================================
        //   8.  MINI UI KIT
        // =====================================================================
        private class Pill { public Button button; public Image fill, stroke; public TextMeshProUGUI label; public CanvasGroup group; public int style; }

        #endregion

        #region  Section 9 · PANELS + TABS + DROPDOWN
        // =====================================================================
        //   9.  PANELS + TABS + DROPDOWN
        // =====================================================================
        private class TabCard
        {
            public Image bg, stroke, glow, tagBg;
            public TextMeshProUGUI title, tag, sub, chevron;
        }
        #endregion

        #region  Section 10 · EXHIBIT RENDERERS
        // =====================================================================
        //   10. EXHIBIT RENDERERS
        // =====================================================================
        private class PauseButton { public Image icon; public TextMeshProUGUI label; }
        private class SwitchRow { public Image track; public RectTransform knob; public TextMeshProUGUI state; }
        #endregion
    }
}
