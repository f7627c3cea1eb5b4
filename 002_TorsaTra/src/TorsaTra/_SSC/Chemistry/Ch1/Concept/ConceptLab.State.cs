/*
 * Holds the ConceptLab component's inspector settings, its shared color and direction tables, and
 * the per-topic runtime state that the class's other partial parts read and write. It also holds a
 * generic base component that fills a shared formula dropdown. Most topic records (chunks, ions,
 * sparks, confetti pieces, pills) are classes kept in lists, so changing an element fetched from a
 * list changes the stored object; StageLight is the one struct. In Formula<TEnum>, OnEnable builds
 * the dropdown from formulaGroups and applies entry 0. Each selection sends three formula lines to
 * the selector and raises static events, and OnDisable unhooks the listener and hides the
 * dropdown.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    public partial class ConceptLab : MonoBehaviour
    {
        #region Inspector

        /// <summary>
        /// These are public fields, so Unity serializes them and shows them in the inspector. Range
        /// attributes only clamp the inspector sliders, so code that assigns these fields can still
        /// put values outside the listed ranges.
        /// </summary>
        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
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
        public Color backgroundTop = new Color(.16f, .22f, .4f, 1f);
        public Color backgroundBottom = new Color(.02f, .04f, .09f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = .35f;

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

        /// <summary>
        /// These start as neutral values: scaling by 1 or rotating by the identity quaternion
        /// changes nothing, so they are harmless before they are given real values.
        /// </summary>
        float _fit = 1f;
        Quaternion _face = Quaternion.identity;

        #endregion

        #region Palette

        static readonly Color[] MetalCol =
        {
            Hex("c9773c"),
            Hex("d5dae0"),
            Hex("a9b8c6"),
            Hex("6f7d8c"),
        };
        /// <summary>
        /// Four names, in the same order as AlloyCol and AlloyNote; the last entry lines up with
        /// the 'unnamed mixture' color. All three arrays must keep the same length and order,
        /// because one index picks an entry from each.
        /// </summary>
        static readonly string[] AlloyName =
        {
            "ব্রোঞ্জ", "পিতল", "সোল্ডার (ঝালাই)", "নামহীন সংকর",
        };
        static readonly Color[] AlloyCol =
        {
            Hex("cd8a3a"), // bronze: copper + tin
            Hex("e3bb4b"), // brass: copper + zinc, gold tone
            Hex("c3cad3"), // solder: tin + lead
            Hex("8e8e8e"), // unnamed mixture
        };
        /// <summary>
        /// Each note is one string built from adjacent literals joined with +. The &lt;b&gt; tags
        /// are TextMeshPro rich text, so the text component that shows them needs rich text enabled
        /// or the tags appear literally.
        /// </summary>
        static readonly string[] AlloyNote =
        {
            "কপার + টিন = <b>ব্রোঞ্জ</b>। খাঁটি কপারের চেয়ে শক্ত আর ক্ষয় কম হয়; প্রাচীন মানুষ এ " +
                "দিয়ে অস্ত্র, মূর্তি বানাত, তাই সেই যুগকে বলে ব্রোঞ্জ যুগ।",
            "কপার + জিংক = <b>পিতল</b>। সোনালি রঙের, কলসি ও বাদ্যযন্ত্রে ব্যবহার হয়। দেখতে সোনার " +
                "মতো হলেও এটি সোনা নয়।",
            "টিন + লেড = <b>সোল্ডার</b>। কম তাপে গলে, তাই ইলেকট্রনিক তার ঝালাই করতে কাজে লাগে।",
            "এই দুটি ধাতু মিশে একটি সংকর তৈরি হলো, তবে এর তেমন পরিচিত নাম বা ব্যবহার নেই। " +
                "ব্রোঞ্জ বানাতে কপার আর টিন বাছুন।",
        };

        static readonly Color CPink = Hex("f06aa8");
        static readonly Color CPos = Hex("4dabf7");
        static readonly Color CNeg = Hex("ff6b6b");

        static readonly Color CLeaf = Hex("8ce99a");
        static readonly Color CLabel = Hex("ffd6e2");

        // Tetrahedral: one body diagonal each.
        static readonly Vector3[] T4 =
        {
            new Vector3(1, 1, 1).normalized, new Vector3(-1, -1, 1).normalized,
            new Vector3(-1, 1, -1).normalized, new Vector3(1, -1, -1).normalized,
        };
        // Trigonal planar: three in one XY plane at 120 degrees.
        static readonly Vector3[] PL3 =
        {
            new Vector3(1, 0, 0), new Vector3(-.5f, .866f, 0), new Vector3(-.5f, -.866f, 0),
        };
        // Trigonal pyramid.
        static readonly Vector3[] PYR =
        {
            new Vector3(.94f, -.33f, 0), new Vector3(-.47f, -.33f, .82f), new Vector3(-.47f, -.33f, -.82f),
        };
        static readonly Color CRight = Hex("2f9e44");
        static readonly Color CWrong = Hex("3a1c1c");

        static readonly Color CGlassTint = Hex("cfe6ff", .16f);
        static readonly Color CWater = Hex("4dabf7", .42f);
        static readonly string[] ConfettiCols = { "f06aa8", "ffd43b", "51cf66", "4dabf7", "ff922b" };

        static readonly Color CProton = Hex("e8365a");
        static readonly Color CNeutron = Hex("aab3c5");
        static readonly Color CAlpha = Hex("ff9f43");
        static readonly Color CBeta = Hex("4dabf7");
        static readonly Color CGamma = Hex("8ce99a");
        static readonly Color CGold = Hex("ffd43b");
        static readonly Color CHalo = Hex("ff9f1a");

        /// <summary>
        /// Property ids are computed once and kept in static fields, so later material calls can
        /// pass an int instead of a name. Two color ids exist because URP Lit materials use
        /// _BaseColor, while built-in pipeline shaders use _Color.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        /// <summary>
        /// On Lit or Standard materials, _EmissionColor only shows when the material's emission
        /// keyword is enabled.
        /// </summary>
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        static readonly Color CRaw = Hex("4f9d2a");
        static readonly Color CRipe = Hex("ffb020");
        static readonly Color CBlush = Hex("ff7b39");
        /// <summary>
        /// Five names that pair by index with the five MangoBitCol entries; the order follows the
        /// comments on MangoBitCol, so reordering one array requires reordering the other.
        /// </summary>
        static readonly string[] MangoBitNames =
        {
            "ক্লোরোফিল", "ক্যারোটিনয়েড", "শ্বেতসার", "চিনি", "এসিড",
        };
        static readonly Color[] MangoBitCol =
        {
            Hex("2f9e44"), // chlorophyll - dark green
            Hex("ff922b"), // carotenoid - orange
            Hex("f1f3f5"), // starch - near white
            Hex("f783ac"), // sugar - pink
            Hex("ff6b6b"), // acid - red
        };

        static readonly Color CCard = Hex("1c1a26");
        static readonly Color CInk = Hex("ece8f4");
        static readonly Color CMuted = Hex("a7b4d6");
        static readonly Color CLine = Hex("2e2a3c");
        static readonly Color CAccent = Hex("f06aa8");
        static readonly Color CAccentSoft = Hex("3a1f30");

        static readonly Color CStage = Hex("0d1b3e", .96f);
        static readonly Color CStageInk = Hex("dbe4ff");
        static readonly Color CGood = Hex("5fd394");
        static readonly Color CBad = Hex("ff8a80");

        static readonly Color CInfoCard = Hex("15285a");
        static readonly Color CPanelCard = Hex("132554");
        static readonly Color CTeal = Hex("20c997");
        static readonly Color CYellow = Hex("ffd43b");
        static readonly Color CRim = Hex("7fa6ff", .24f);
        static readonly Color CDrop = new Color(.01f, .02f, .07f, .6f);

        static readonly Color CardIdle = Hex("17295a");
        static readonly Color CardActive = Hex("3a1a52");
        static readonly Color CPause = Hex("1c3474");

        /// <summary>
        /// LCol and LSoft pair by index, four entries each, so adding a color to one needs a
        /// matching entry in the other.
        /// </summary>
        static readonly Color[] LCol =
        {
            Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc"),
        };
        static readonly Color[] LSoft =
        {
            Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350"),
        };

        static readonly Color CElectron = Hex("4dabf7");
        static readonly Color CIsoA = Hex("4dabf7");
        static readonly Color CIsoB = Hex("ff922b");
        static readonly Color COrange = Hex("ffa94d");

        #endregion

        #region Topic state

        // 1. ALLOYING
        readonly List<MeshRenderer> _alCoals = new List<MeshRenderer>();
        readonly List<MeshRenderer> _alFlames = new List<MeshRenderer>();
        readonly List<Chunk> _alChunks = new List<Chunk>();
        readonly List<int> _alSel = new List<int>();
        /// <summary>
        /// _alTemp starts at 25. The other alloy values start at -1; for _alResult that lies
        /// outside the 0..3 index range of the alloy arrays, so it can't index them until it is set
        /// to a real result.
        /// </summary>
        float _alTemp = 25f, _alCastT = -1f;
        int _alResult = -1;
        float _alLastUiTemp = -1f;

        /// <summary>
        /// One metal piece on the alloy stage, carrying its own transform, renderer, label, shelf
        /// position and melt value. It is a class, so list entries can be changed in place.
        /// </summary>
        sealed class Chunk
        {
            public Transform t;
            public MeshRenderer r;
            public TextMeshPro label;
            public Vector3 shelf;
            public float melt;
        }

        // 2. ACID AND BASE
        readonly List<Ion> _anH = new List<Ion>(), _anOH = new List<Ion>();
        readonly List<Ion> _anWater = new List<Ion>(), _anGas = new List<Ion>();
        float _anDrop = -1f, _anShownPh = 1f;

        /// <summary>
        /// target refers to another Ion object, so an ion can point at a partner in the same or
        /// another list. Clearing or destroying that partner leaves this reference in place until
        /// it is reset.
        /// </summary>
        sealed class Ion
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 home, v;
            public Ion target;
            public float life;
            public bool on;
        }

        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();

        /// <summary>
        /// Its three lists are readonly and created with the object, so they are never null; they
        /// can only be cleared and refilled, not replaced.
        /// </summary>
        class RadModel
        {
            public Transform root;
            public MeshRenderer aura;
            public Transform glow;
            public readonly List<Transform> atoms = new List<Transform>();
            public readonly List<Transform> bonds = new List<Transform>();
            public readonly List<Vector3> home = new List<Vector3>();
            public float ext;
        }

        /// <summary>
        /// index starts at 0 and picked at -1, an index no pills list holds. The pills list is
        /// created with each Ask, so it is never null.
        /// </summary>
        sealed class Ask
        {
            public RectTransform card;
            public TextMeshProUGUI q, msg, count;
            public readonly List<Pill> pills = new List<Pill>();
            public int index, picked = -1, solved;
            public bool revealed;
            public Pill next;
            public ConceptContent.Quiz[] list;
            public System.Action<int, bool> onAnswer;
            public string key;
        }
        /// <summary>
        /// One entry per quiz card; _asks itself is readonly, so it is only cleared and refilled,
        /// never swapped.
        /// </summary>
        readonly List<Ask> _asks = new List<Ask>();

        sealed class BeakerKit
        {
            public Transform root;
            public MeshRenderer glass, liquid;
            public float radius, height;

            /// <summary>
            /// Sets the liquid height to a 0..1 fraction of the beaker. Fractions are clamped
            /// first, and only 92% of the height is usable. Example: height 2 and f .5 give h =
            /// .92, so the y scale is .92 and the y position is .48. When f is 0, h floors at .001
            /// so the scale never becomes zero, and the liquid is hidden because f is not above
            /// .002.
            /// </summary>
            public void Level(float f)
            {
                if (!liquid) return;
                f = Mathf.Clamp01(f);
                float h = Mathf.Max(.001f, height * .92f * f);
                liquid.transform.localScale = new Vector3(radius * 1.9f, h, radius * 1.9f);
                liquid.transform.localPosition = new Vector3(0f, h * .5f + .02f, 0f);
                // Hiding below a fraction of .002 keeps a nearly empty beaker from showing a thin
                // liquid sliver.
                liquid.gameObject.SetActive(f > .002f);
            }
        }

        sealed class ThermoKit
        {
            public Transform root, column;
            public MeshRenderer columnR;
            public TextMeshPro label;
            public float length, min, max;

            /// <summary>
            /// Maps a Celsius reading to column height between 8% and 98% of length.
            /// Mathf.InverseLerp clamps to 0..1, so readings beyond min or max stop at those ends,
            /// and it returns 0 when min equals max. Example: min 0, max 100 and 50 degrees give k
            /// .5, so h = length × .53.
            /// </summary>
            public void Set(float celsius)
            {
                if (!column) return;
                float k = Mathf.InverseLerp(min, max, celsius);
                // The .08 base keeps a short column visible at the minimum reading, and the .01
                // floor keeps the scale above zero even when length is 0.
                float h = Mathf.Max(.01f, length * (.08f + .9f * k));
                column.localScale = new Vector3(.05f, h, .05f);
                // The column is moved up by half its height, so its base stays at the same local
                // origin as it grows.
                column.localPosition = new Vector3(0f, h * .5f, 0f);
            }
        }

        sealed class BurnerKit
        {
            public Transform root, flame, glow;
            public MeshRenderer flameR;
            public float power;
        }

        readonly List<Spark> _sparks = new List<Spark>();
        class Spark
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life, max, size, drag;
            public Color c;
        }

        readonly List<Piece> _confetti = new List<Piece>();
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

        /// <summary>
        /// These confetti tuning values are private instance fields without SerializeField. They
        /// never appear in the inspector and can only be changed by code inside this class.
        /// </summary>
        float _cfGravity = 5f;
        float _cfTerminal = 1.1f;
        float _cfFlutter = .6f;

        class Meter
        {
            public RectTransform fill;
            public Image fillImg;
            public TextMeshProUGUI value;
        }

        class Nucleon
        {
            public MeshRenderer r;
            public Vector3 home;
            public bool p, gone;
            public float ph, flash;
        }

        readonly List<Mote> _motes = new List<Mote>();

        class Mote
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 home, amp;
            public float ph, sp, size, a;
            public Color c;
        }

        #endregion

        #region Private state

        /// <summary>
        /// Both collections are keyed by reference (RectTransform, or string for _gDone). A
        /// destroyed UI object stays a key until it is removed from the dictionary.
        /// </summary>
        readonly Dictionary<RectTransform, Canvas> _gFront = new Dictionary<RectTransform, Canvas>();
        readonly HashSet<string> _gDone = new HashSet<string>();
        class Pill
        {
            public Button button;
            public Image fill, stroke;
            public TextMeshProUGUI label;
            public CanvasGroup group;
            public int style;
        }

        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        /// <summary>
        /// Four-element buffers, which is the size RectTransform.GetWorldCorners requires for the
        /// array it fills.
        /// </summary>
        readonly Vector3[] _gc1 = new Vector3[4];
        readonly Vector3[] _gc2 = new Vector3[4];

        sealed class SignButton
        {
            public Button button;
            public Image bg, icon;
            public TextMeshProUGUI label;
        }

        sealed class Shelved
        {
            public Transform t;
            public MeshRenderer sign;
            public bool done;
        }

        readonly List<Shelved> _hzShelf = new List<Shelved>();
        readonly List<SignButton> _hzButtons = new List<SignButton>();
        /// <summary>
        /// _hzFly starts at -1, below any non-negative time value.
        /// </summary>
        float _hzFly = -1f;

        class Ball3
        {
            public Transform root;
            public MeshRenderer body;
            public Transform glow;
            public MeshRenderer glowR;
            public float size;
        }

        /// <summary>
        /// Object resolves to UnityEngine.Object here, because UnityEngine is imported and System
        /// is not. _assets and _occ are keyed by string, so adding an existing key with Add throws,
        /// while assigning through the indexer overwrites it.
        /// </summary>
        readonly List<Object> _owned = new List<Object>();
        readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();

        /// <summary>
        /// StageLight is a struct, so reading an element from _lights returns a copy. Changing a
        /// field requires writing the whole value back to the list.
        /// </summary>
        struct StageLight
        {
            public Light light;
            public float local, strength;
        }

        readonly List<MangoBit> _mgBits = new List<MangoBit>();
        readonly List<Transform> _mgGas = new List<Transform>();

        sealed class MangoBit
        {
            public Transform t;
            public MeshRenderer r;
            public int kind;
            public float a, h, r0, sp, ph;
        }

        readonly List<Transform> _rsKit3D = new List<Transform>();
        readonly List<Transform> _rsCrystals = new List<Transform>();
        readonly List<Transform> _rsDrops = new List<Transform>();
        readonly List<Image> _rsStepBg = new List<Image>();
        readonly List<TextMeshProUGUI> _rsStepText = new List<TextMeshProUGUI>();
        /// <summary>
        /// A HashSet keeps each picked index once, so picking the same index twice leaves the count
        /// unchanged.
        /// </summary>
        readonly HashSet<int> _rsPicked = new HashSet<int>();
        /// <summary>
        /// _rsGuessed and _rsAddT start at -1, and _rsTemp starts at 25, the same value as _alTemp.
        /// </summary>
        int _rsGuessed = -1;
        float _rsTemp = 25f, _rsAddT = -1f;

        /// <summary>
        /// The three _sf arrays have five slots each and pair by index. _sfOn starts all false, and
        /// the other two start all null until they are filled.
        /// </summary>
        readonly Transform[] _sfGear = new Transform[5];
        readonly List<Transform> _sfFumes = new List<Transform>();
        readonly SwitchRow[] _sfSwitch = new SwitchRow[5];
        readonly bool[] _sfOn = new bool[5];

        #endregion

        #region UI

        class TabCard
        {
            public Image bg, stroke, glow, tagBg;
            public TextMeshProUGUI title, tag, sub, chevron;
        }

        class PauseButton
        {
            public Image icon;
            public TextMeshProUGUI label;
        }

        class SwitchRow
        {
            public Image track;
            public RectTransform knob;
            public TextMeshProUGUI state;
        }

        class Stepper
        {
            public TextMeshProUGUI value;
            public Pill minus, plus;
        }

        class Notation
        {
            public TextMeshProUGUI a, z, sym;
        }

        class Fact
        {
            public TextMeshProUGUI value;
        }

        /// <summary>
        /// A bundle of per-topic callbacks and view settings. The delegate fields start null, tilt
        /// starts at 0, and extent starts at 3.8 by 3.2.
        /// </summary>
        sealed class Topic
        {
            public System.Action stage;
            public System.Action<Transform> controls, info;
            public System.Action reset;
            public System.Action<float, float> update;
            public System.Func<string> badge;
            public System.Func<TextMeshPro> title, tag;
            public System.Action guide;
            public System.Action<Vector2> click;
            public System.Action clear;
            public float tilt;
            public Vector2 extent = new Vector2(3.8f, 3.2f);
            public Color mote = new Color(.65f, .85f, 1f);
        }

        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        /// <summary>
        /// One slot per tab, sized by TabCount when the component is constructed; the slots start
        /// null.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[TabCount];
        readonly GameObject[] _panes = new GameObject[TabCount];

        #endregion
    }
}

namespace TelriRix.UI
{
    /// <summary>
    /// Base class for handling formula groups in the formula section.
    /// </summary>
    /// <typeparam name="TEnum">
    /// Enum that identifies each formula preset for the module/section.
    /// Example: RightTriangleFormulaType
    /// </typeparam>
    public abstract class Formula<TEnum> : MonoBehaviour where TEnum : struct, System.Enum
    {
        /// <summary>
        /// Filled lazily from the FormulaSelectorInfoController singleton in Initialized; if the
        /// singleton is missing, the component logs a warning and sets up nothing.
        /// </summary>
        protected Utilities.UI.FormulaSelectorInfoController formulaSelector;

        [Header("Represents current section's/subsection's math formulas")]
        [SerializeField] private Utilities.UI.DropdownFormulaGroup<TEnum> formulaGroups;
        
        /// <summary>
        /// Entry i matches dropdown option i. Null options are still added, so the indexes stay
        /// aligned with the dropdown.
        /// </summary>
        private readonly List<Utilities.UI.FormulaDropdownOption<TEnum>> flatFormulaLookup = new List<Utilities.UI.FormulaDropdownOption<TEnum>>();

        private TMPro.TMP_Dropdown formulaSelectionDropdown;
        /// <summary>
        /// Static fields in a generic class exist once per closed type. Formula&lt;A&gt; and
        /// Formula&lt;B&gt; have separate events, while every instance with the same TEnum shares
        /// one.
        /// </summary>
        public static System.Action<TEnum> OnFormulaChanged;
        public static System.Action<int> OnFormulaIndexChanged;
        
        /// <summary>
        /// Set in OnEnable before setup runs, and cleared when there are no formulas or on disable.
        /// It tells OnDisable whether a reset is due.
        /// </summary>
        private bool _isInitialized;
        
        [Space]
        [Header("Child Variables")]
        [Tooltip("It is only used to separate the variables in the inspector for better readability. It has no purpose in the code.")]
        [SerializeField] private bool _;

        private void OnEnable()
        {
            _isInitialized = true;
            // Runs on every enable, so the dropdown is rebuilt each time the component becomes
            // active.
            Initialized();
        }

        private void OnDisable()
        {
            // The listener is removed before the _isInitialized check, so a component that found
            // no formulas still unhooks itself.
            if (formulaSelectionDropdown != null)
                formulaSelectionDropdown.onValueChanged.RemoveListener(OnFormulaSelected);
            if (!_isInitialized) return;
            ResetMathFormulas();
            
            _isInitialized = false;
        }

        /// <summary>
        /// Finds the selector and its dropdown, rebuilds the options, then sets the value to 0. The
        /// dropdown is only fetched while formulaSelector is still unset, and later enables reuse
        /// the cached one.
        /// </summary>
        private void Initialized()
        {
            if (formulaSelector == null)
            {
                formulaSelector = Utilities.UI.FormulaSelectorInfoController.Instance;
                if (formulaSelector == null)
                {
                    Debug.LogWarning("FormulaSelectorInfoController.Instance not found.");
                    return;
                }

                if (formulaSelectionDropdown == null)
                    formulaSelectionDropdown = formulaSelector.GetFormulaSelectionDropdown();
            }

            if (formulaSelectionDropdown == null)
            {
                Debug.LogWarning("Formula selection dropdown not found.");
                return;
            }
            
            SetFormulaSelectionDropdown();

            // The value setter only raises onValueChanged when the value actually changes.
            // SetFormulaSelectionDropdown therefore applies index 0 directly, so entry 0 is
            // applied even when the dropdown already shows 0.
            formulaSelectionDropdown.value = 0;
        }

        /// <summary>
        /// Clears the options, the listener and the lookup, then refills both lists in one pass.
        /// With no groups, it hides the dropdown, clears the steps and marks itself uninitialized.
        /// </summary>
        private void SetFormulaSelectionDropdown()
        {
            formulaSelectionDropdown.options.Clear();
            // The listener is removed before it is added again, so repeated enables never leave
            // two subscriptions firing per change.
            formulaSelectionDropdown.onValueChanged.RemoveListener(OnFormulaSelected);
            flatFormulaLookup.Clear();

            if (formulaGroups == null || formulaGroups.options == null || formulaGroups.options.Length == 0)
            {
                formulaSelectionDropdown.gameObject.SetActive(false);
                Debug.Log("No Formula Found");
                ResetMathFormulas();
                
                _isInitialized = false;
                return;
            }

            for (int index = 0; index < formulaGroups.options.Length; index++)
            {
                Utilities.UI.FormulaDropdownOption<TEnum> option = formulaGroups.options[index];
                // A null option still gets a placeholder label; for example, a null at index 2
                // shows as "Formula 2".
                string label = option != null ? option.selectionText : $"Formula {index}";
                
                formulaSelectionDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(label));
                flatFormulaLookup.Add(option);
            }

            formulaSelectionDropdown.gameObject.SetActive(true);
            formulaSelectionDropdown.RefreshShownValue();
            // The listener is attached only after the options and RefreshShownValue are in place,
            // so filling the list fires no selection.
            formulaSelectionDropdown.onValueChanged.AddListener(OnFormulaSelected);
            OnFormulaSelected(0);
        }

        /// <summary>
        /// Does nothing if either the dropdown or the selector is missing. Otherwise it clears the
        /// formula steps and hides the dropdown.
        /// </summary>
        private void ResetMathFormulas()
        {
            if (formulaSelectionDropdown == null || formulaSelector == null) return;
            
            formulaSelector.SetFormulaSteps(null);
            formulaSelectionDropdown.gameObject.SetActive(false);
        }

        protected void OnFormulaSelected(int selectedIndex)
        {
            // Out-of-range indexes, including -1, are ignored, and the current display stays as it
            // is.
            if (selectedIndex < 0 || selectedIndex >= flatFormulaLookup.Count)
                return;

            var selectedFormula = flatFormulaLookup[selectedIndex];

            if (selectedFormula == null || selectedFormula.FormulaSets == null || selectedFormula.FormulaSets == null)
            {
                formulaSelector.SetFormulaSteps(null);
                return;
            }
            
            var formulaPartsToShow = new List<string>();

            // Always sends exactly three entries, padding with null. For example, two sets give
            // [a, b, null], and five sets send only the first three.
            for (int i = 0; i < 3; i++)
                formulaPartsToShow.Add(i < selectedFormula.FormulaSets.Length ? selectedFormula.FormulaSets[i] : null);
            
            formulaSelector.SetFormulaSteps(formulaPartsToShow);

            TEnum formulaId = selectedFormula.formulaId;
            // The static events fire before the instance hook, so outside listeners see the new id
            // first, then the index.
            OnFormulaChanged?.Invoke(formulaId);
            OnFormulaIndexChanged?.Invoke(selectedIndex);
            
            HandleFormulaChanged(formulaId);
        }

        /// <summary>
        /// Empty by default; subclasses override it to react to a new formula after the events have
        /// been raised.
        /// </summary>
        protected virtual void HandleFormulaChanged(TEnum formulaId)
        {
            
        }
    }
}
