/*
 * Holds the shared data for one part of a partial MonoBehaviour: static colours built through Hex,
 * cached shader property IDs, and fixed sets of unit directions. It also holds the stage,
 * background and screen settings exposed in the Inspector, and the lists, dictionaries and arrays
 * that track what the lab builds for each tab. Nested classes group the transforms, renderers and
 * numbers of single props, particles and UI controls. Only BeakerKit and ThermoKit compute
 * anything here: they turn a fill fraction or a temperature into a mesh's scale and local
 * position. Topic gathers each tab's callbacks with its tilt, extent and mote colour, so every tab
 * is described by the same set of hooks.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    public partial class MatterLab : MonoBehaviour
    {
        /// <summary>
        /// These colours are static readonly, so Hex runs once when the class is first used, and
        /// every instance shares the same values.
        /// </summary>
        static readonly Color CPink = Hex("f06aa8"), CPos = Hex("4dabf7"), CNeg = Hex("ff6b6b");
        static readonly Color CLeaf = Hex("8ce99a"), CLabel = Hex("ffd6e2");
        /// <summary>
        /// Four unit vectors toward alternating corners of a cube, for example (1,1,1) and
        /// (-1,-1,1). Any two of them meet at about 109.5 degrees, like the vertices of a regular
        /// tetrahedron seen from its centre.
        /// </summary>
        static readonly Vector3[] T4 = { new Vector3(1, 1, 1).normalized, new Vector3(-1, -1, 1).normalized, new Vector3(-1, 1, -1).normalized, new Vector3(1, -1, -1).normalized };
        /// <summary>
        /// Three unit vectors 120 degrees apart in the xy plane. .866 is about sin 60°, so each
        /// entry has length 1.
        /// </summary>
        static readonly Vector3[] PL3 = { new(1, 0, 0), new(-.5f, .866f, 0), new(-.5f, -.866f, 0) };
        /// <summary>
        /// Three near-unit vectors that share y = -.33 and spread evenly around the y axis. For
        /// example, .94² + .33² ≈ 1 for the first one. They fan out below the horizontal plane
        /// instead of lying in it.
        /// </summary>
        static readonly Vector3[] PYR = { new(.94f, -.33f, 0), new(-.47f, -.33f, .82f), new(-.47f, -.33f, -.82f) };
        static readonly Color CRight = Hex("2f9e44"), CWrong = Hex("3a1c1c");
        static readonly Color CGlassTint = Hex("cfe6ff", .16f);
        static readonly Color CWater = Hex("4dabf7", .42f);
        static readonly string[] ConfettiCols = { "f06aa8", "ffd43b", "51cf66", "4dabf7", "ff922b" };
        static readonly Color CProton = Hex("e8365a"), CNeutron = Hex("aab3c5");
        static readonly Color CAlpha = Hex("ff9f43"), CBeta = Hex("4dabf7"), CGamma = Hex("8ce99a");
        static readonly Color CGold = Hex("ffd43b"), CHalo = Hex("ff9f1a");
        /// <summary>
        /// The property names are turned into integer IDs once. Material calls that take an int
        /// then skip a string lookup each time they run.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        static readonly Vector3 PtBox = new(2f, 1.45f, 1f);
        static readonly Vector3 DfBox = new(2.6f, 1.3f, .9f);
        static readonly Color CCard = Hex("1c1a26"), CInk = Hex("ece8f4"), CMuted = Hex("a7b4d6"), CLine = Hex("2e2a3c");
        static readonly Color CAccent = Hex("f06aa8"), CAccentSoft = Hex("3a1f30");
        static readonly Color CStage = Hex("0d1b3e", .96f), CStageInk = Hex("dbe4ff");
        static readonly Color CGood = Hex("5fd394"), CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("15285a"), CPanelCard = Hex("132554");
        static readonly Color CTeal = Hex("20c997"), CYellow = Hex("ffd43b");
        static readonly Color CRim = Hex("7fa6ff", .24f);
        static readonly Color CDrop = new(.01f, .02f, .07f, .6f);
        static readonly Color CardIdle = Hex("17295a"), CardActive = Hex("3a1a52"), CPause = Hex("1c3474");
        /// <summary>
        /// LCol and LSoft both hold four entries, so an index from 0 to 3 is valid in either array.
        /// </summary>
        static readonly Color[] LCol = { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        static readonly Color[] LSoft = { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
        static readonly Color CElectron = Hex("4dabf7");
        static readonly Color CIsoA = Hex("4dabf7"), CIsoB = Hex("ff922b");
        static readonly Color COrange = Hex("ffa94d");

        // =====================================================================
        // Layout
        // =====================================================================

        [Header("Stage")]
        [Range(.3f, 2f)] public float stageScale = 1f;       // uniform growth around the stage pivot
        public Vector3 stageOffset = Vector3.zero;
        [Range(0f, 80f)] public float viewTilt = 12f;        // how far the view is tipped toward the learner
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        /// <summary>
        /// Range only limits the Inspector slider. A value assigned from code outside .3–2, 0–4 and
        /// so on is not clamped.
        /// </summary>
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(.05f, 1.5f)] public float spinSpeed = .25f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Header("Background")]
        public Color backgroundTop = new(.16f, .22f, .40f, 1f);
        public Color backgroundBottom = new(.020f, .040f, .090f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = .35f;

        /// <summary>
        /// These screen values carry no Range, so the Inspector accepts any float for them,
        /// including negative ones.
        /// </summary>
        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        public float bottomReserve = 170f;
        public float topReserve = 130f;
        public int canvasSortingOrder = 5;
        float _fit = 1f;
        Quaternion _face = Quaternion.identity;

        // =====================================================================
        // Bookkeeping
        // =====================================================================

        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new();
        /// <summary>
        /// Each entry bundles one question card with its own quiz list and progress, so several
        /// cards can be live at once without sharing state.
        /// </summary>
        readonly List<Ask> _asks = new();
        readonly List<GasBit> _ctNh3 = new(), _ctHcl = new();
        readonly List<Transform> _ctSmoke = new();
        int _ctPick = -1;
        float _ctT = -1f;
        readonly List<Spark> _sparks = new();
        readonly List<Piece> _confetti = new();
        readonly List<Mote> _motes = new();
        float _cfGravity = 5f, _cfTerminal = 1.1f, _cfFlutter = .6f;

        // --- Board target helpers ------------------------------------------

        readonly Dictionary<RectTransform, Canvas> _gFront = new();
        /// <summary>
        /// This is a set, so adding a string that is already present keeps one entry, and Add
        /// returns false the second time.
        /// </summary>
        readonly HashSet<string> _gDone = new();
        readonly List<Pill> _gOn = new();
        readonly List<RectTransform> _gTargets = new();
        readonly Dictionary<RectTransform, Image> _gHalos = new();
        readonly Vector3[] _gc1 = new Vector3[4], _gc2 = new Vector3[4];

        class RadModel
        {
            public Transform root;
            public readonly List<Transform> atoms = new(), bonds = new();
            public MeshRenderer aura;
            public Transform glow;
            public readonly List<Vector3> home = new();
            public float ext;
        }

        /// <summary>
        /// The card, its texts, its answer pills and the Next pill belong to one question. index
        /// walks through list, solved counts correct answers, and picked starts at -1, which lies
        /// outside any pills index.
        /// </summary>
        sealed class Ask
        {
            public RectTransform card; public TextMeshProUGUI q, msg, count;
            public Pill next;
            public MatterContent.Quiz[] list;
            public int index, solved;
            public bool revealed;
            public Action<int, bool> onAnswer;
            public string key;
            public readonly List<Pill> pills = new();
            public int picked = -1;
        }

        readonly List<UnityEngine.Object> _owned = new();
        readonly Dictionary<string, UnityEngine.Object> _assets = new();
        readonly Dictionary<string, int> _occ = new();
        readonly List<Transform> _billboards = new();
        /// <summary>
        /// StageLight is a struct. _lights[i] therefore returns a copy, and changing one of its
        /// fields means writing the whole value back into the list.
        /// </summary>
        readonly List<StageLight> _lights = new();
        struct StageLight { public Light light; public float local; public float strength; }
        readonly List<KeyValuePair<Component, float>> _widths = new();

        readonly List<Transform> _lhIce = new(), _lhSteam = new(), _lhBubbles = new();
        readonly List<Vector3> _lhPts = new();
        float _lhPower = 1f;
        int _lhPhase = -1;

        readonly List<Particle> _ptList = new();
        float _ptTemp = 25f;
        int _ptState = 1;

        readonly List<GasMote> _dfMotes = new();
        readonly List<Transform> _dfPuffs = new();
        /// <summary>
        /// There are two fixed slots. Both are null until a Balloon is assigned to them.
        /// </summary>
        readonly Balloon[] _dfBal = new Balloon[2];
        int _dfGas = 1;
        float _dfTemp = 25f;
        float _dfRun = -1f;

        sealed class BeakerKit
        {
            public Transform root;
            public MeshRenderer glass, liquid;
            public float radius, height;
            /// <summary>
            /// The liquid keeps the beaker's width (radius times 1.9) and only its height follows
            /// f. For example, height 1 and f .5 give l = .46, a y scale of .46 and a local y of
            /// .25.
            /// </summary>
            public void Level(float f)
            {
                // Unity's overloaded bool test treats a destroyed renderer like null, so a beaker
                // whose liquid is missing or destroyed ignores the call.
                if (!liquid) return;
                // Fractions below 0 or above 1 are pinned to 0 or 1, so the liquid never grows
                // past 92% of the beaker height.
                f = Mathf.Clamp01(f);
                // The .001 floor keeps the scale above zero even when f is 0.
                float l = Mathf.Max(.001f, height * .92f * f);
                liquid.transform.localScale = new Vector3(radius * 1.9f, l, radius * 1.9f);
                // Half of l lifts the column so it grows upward from a fixed base, and the extra
                // .02 keeps that base just above the beaker's origin.
                liquid.transform.localPosition = new Vector3(0, l * .5f + .02f, 0);
                // Below a fraction of .002 the liquid is hidden, and the tiny floor scale from
                // above is never seen.
                liquid.gameObject.SetActive(f > .002f);
            }
        }

        /// <summary>Vertical thermometer bolted beside the burner (phase lab).</summary>
        sealed class ThermoKit
        {
            public Transform root, column;
            public MeshRenderer columnR;
            public TextMeshPro label;
            public float length, min, max;
            /// <summary>
            /// The column grows upward from the thermometer's root: its local y is set to half its
            /// length.
            /// </summary>
            public void Set(float celsius)
            {
                if (!column) return;
                // Unity's InverseLerp clamps to 0..1, so readings outside min..max stop at either
                // end, and it returns 0 if min equals max.
                float n = Mathf.InverseLerp(min, max, celsius);
                // At min the column is .08 of length, and at max it is .98 of length. For example,
                // length 2 with a 0–100 range at 50°C gives n .5 and l = 2 × .53 = 1.06.
                float l = Mathf.Max(.01f, length * (.08f + .9f * n));   // never collapses, so the mercury is always visible
                // Only the height changes with temperature. The column's cross-section stays .05
                // by .05.
                column.localScale = new Vector3(.05f, l, .05f);
                column.localPosition = new Vector3(0, l * .5f, 0);
            }
        }

        sealed class BurnerKit
        {
            public Transform root, flame, glow;
            public MeshRenderer flameR;
            public float power;
        }

        sealed class GasBit { public Transform t; public float u, y, z, ph; }

        // --- Particle systems ---------------------------------------------

        class Spark { public Transform t; public MeshRenderer r; public Vector3 v; public float life, max, size, drag; public Color c; }

        class Piece { public Transform t; public MeshRenderer r; public Vector3 v, axis; public float life, spin, phase, sway, max; public Vector3 size; public bool spark; public Quaternion rot; public Color c; }

        class Meter { public RectTransform fill; public Image fillImg; public TextMeshProUGUI value; }
        class Nucleon { public MeshRenderer r; public Vector3 home; public bool p, gone; public float ph, flash; }

        class Mote { public Transform t; public MeshRenderer r; public Vector3 home, amp; public float ph, sp, size, a; public Color c; }

        class Ball3 { public Transform root; public MeshRenderer body; public Transform glow; public MeshRenderer glowR; public float size; }

        sealed class Particle { public Transform t; public MeshRenderer r; public Vector3 p, v, slot; public float ph; }

        sealed class GasMote { public Transform t; public MeshRenderer r; public Vector3 p, v; public bool left; }

        sealed class Balloon
        {
            public Transform root, body, hole;
            public MeshRenderer bodyR;
            public TextMeshPro label;
            public float amount, mass;
            public float doneAt;
            public int gas;
        }

        sealed class Grain { public Transform t; public MeshRenderer r; public Vector3 home; public bool salt; }
        readonly List<Grain> _sbGrains = new();
        readonly List<Transform> _sbVapor = new();     // little droplets at the boiling flask's mouth
        readonly List<Transform> _sbDeposit = new();
        /// <summary>
        /// Seven flags, all false until set. An index outside 0..6 throws.
        /// </summary>
        readonly bool[] _sbTested = new bool[7];

        readonly List<TabCard> _tabCards = new();
        readonly List<PauseButton> _pauseBtns = new();
        /// <summary>
        /// Both arrays are sized by TabCount, so any index into them must lie between 0 and
        /// TabCount - 1, and the slots are null until filled.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[TabCount];
        readonly GameObject[] _panes = new GameObject[TabCount];

        class Pill
        {
            public Button button;
            public Image fill, stroke;
            public TextMeshProUGUI label;
            public CanvasGroup group;
            public int style;
        }

        class TabCard { public Image bg, stroke, glow, tagBg; public TextMeshProUGUI title, tag, sub, chevron; }
        class PauseButton { public Image icon; public TextMeshProUGUI label; }

        class SwitchRow { public Image track; public RectTransform knob; public TextMeshProUGUI state; }
        class Stepper { public TextMeshProUGUI value; public Pill minus, plus; }
        class Notation { public TextMeshProUGUI a, z, sym; }
        class Fact { public TextMeshProUGUI value; }

        // =====================================================================
        // Per-topic plumbing kept intentionally uniform so building a tab is a
        // matter of filling in the callbacks.
        // =====================================================================

        sealed class Topic
        {
            public Action stage;                         // stage props
            public Action<Transform> controls;           // right panel from parent
            public Action<Transform> info;               // fact sheet under the hands-on area, or null
            public Action reset;
            public Action<float, float> update;           // (time, dt)
            public Func<string> badge;                    // live number shown on the tab card
            public Func<TextMeshPro> title, tag;          // stage info card, or null
            public Action guide;
            public Action<Vector2> click;                 // left-button press, or null
            public Action clear;                          // right-button press, or null
            public float tilt;                            // how far this set is tipped toward the player
            /// <summary>
            /// Left unchanged, a Topic is fitted as if its set were 3.8 wide and 3.2 tall.
            /// </summary>
            public Vector2 extent = new(3.8f, 3.2f);      // widest x / tallest y of this set, for fitting
            public Color mote = new(.65f, 0.85f, 1f);     // twinkle colour for the drifting plane particles
        }
    }
}
