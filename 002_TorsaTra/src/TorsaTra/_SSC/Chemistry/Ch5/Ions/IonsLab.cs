/*
 * Builds and runs an interactive ions and bonding lab scene in both edit mode and play mode,
 * updating after default-order scripts because of its execution order of 1000. The `part` index
 * picks one of five sections, and each section keeps its own scene root, 3D labels, pill buttons
 * and UI text in the field groups declared here. Shared helpers make an atom as a tinted ball plus
 * a symbol label, and register that label so `PlaceLetters` can keep it facing the camera.
 * Polyatomic ions are laid out from fixed direction templates. Bohr-model atoms reuse pooled shell
 * rings and electrons, which are hidden and shown rather than destroyed, and flying electron shots
 * are stepped inward or outward each frame. The bond section draws its energy curve from a Morse
 * potential and takes the slope numerically.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    [ExecuteAlways]
    [DefaultExecutionOrder(1000)]
    public partial class IonsLab : MonoBehaviour
    {
        // ─── Palette ────────────────────────────────────────────────────────
        static readonly Color CPink = Hex("ff8fab", 1f);
        /// <summary>
        /// `RadGroup` uses `CPos` for auras of positive ions and `CNeg` for all others, including
        /// zero charge. `BohrE` also uses `CPos` as the colour for new pooled electrons.
        /// </summary>
        static readonly Color CPos = Hex("22b8cf", 1f);
        static readonly Color CNeg = Hex("ff6b6b", 1f);
        static readonly Color CLeaf = Hex("51cf66", 1f);
        static readonly Color CLabel = Hex("e9ecef", 1f);

        // ─── Part selector ──────────────────────────────────────────────────
        // 0 আণবিক / গাঠনিক · 1 অষ্টক ও দুই · 2 নিষ্ক্রিয় গ্যাস · 3 বন্ধন · 4 ক্যাটায়ন ও অ্যানায়ন
        [Header("Part")]
        [Tooltip("0 আণবিক ও গাঠনিক, 1 অষ্টক ও দুই, 2 নিষ্ক্রিয় গ্যাস, 3 বন্ধন, 4 ক্যাটায়ন ও অ্যানায়ন")]
        [Range(0, 4)] public int part = 0;
        [SerializeField] TMP_FontAsset banglaFont;

        /// <summary>
        /// This field is serialized but hidden in the Inspector, so it is saved with the scene.
        /// `BuildVersion` is a compile-time constant held alongside it.
        /// </summary>
        [SerializeField, HideInInspector] int buildVersion;
        const int BuildVersion = 4;
        bool _upgrade;

        /// <summary>
        /// Marked `NonSerialized`, so Unity never saves it and it returns to false whenever the
        /// component is loaded or scripts reload.
        /// </summary>
        [System.NonSerialized] bool _built;

        // ─── Coordinate spaces ──────────────────────────────────────────────
        Camera _cam;
        Transform _stage;
        Transform _view;
        Transform _sky;
        int _tab;
        bool _paused;
        float _flashT;
        float _lift;
        int _fitFrames;

        /// <summary>
        /// Names of scene objects that belong to the parts. "Bond Model" matches the node name that
        /// `BuildBondStage` creates.
        /// </summary>
        public static readonly string[] PartObjects = {
            "Bond Model", "Ionic Model", "Large Sim", "Noble Atom",
            "Noble Gallery", "Molecule Lab", "Shape Lab"
        };
        Vector2 _lastScreen;
        Vector2 _downPos;
        bool _down;

        // ─── Scene roots ────────────────────────────────────────────────────
        const string StageName = "Ions Stage";
        const string UiName = "Ions UI";
        const string SkyName = "Ions Sky";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        /// <summary>
        /// Five tabs, which matches the 0–4 range allowed for `part`.
        /// </summary>
        const int TabCount = 5;
        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch5/Symbols, Octet Rule, Bonding, and Ions/Generated";
        bool _fresh;
        bool _sceneChanged;
        int _layer;
        MaterialPropertyBlock _mpb;
        static readonly int ColorId;
        static readonly int LegacyColorId;
        static readonly int EmissionId;
        static readonly Color CGold;
        static readonly Color CInner;

        // ─── Bond part ──────────────────────────────────────────────────────
        static readonly BondPair[] PR;
        /// <summary>
        /// Scale from a bond side's `cr` to its drawn cloud. `MakeSide` gives the cloud a radius of
        /// `cr * BSC`, so a `cr` of 1 gives a 2.1 radius, and the chlorine extra label sits at y =
        /// -2.5.
        /// </summary>
        const float BSC = 2.1f;
        const float RMax = 3.4f;
        Transform _bRoot;
        TextMeshPro _bName;
        BSide _ba;
        BSide _bb;
        MeshRenderer _bondGlow;
        MeshRenderer _repGlow;
        int _pi;
        float _bv;
        bool _bRun;
        List<Pill> _bPills;
        List<Pill> _bOpts;
        List<Pill> _bState;
        TextMeshProUGUI _bQ;
        TextMeshProUGUI _bMsg;
        TextMeshProUGUI _bDistV;
        TextMeshProUGUI _bBottom;
        TextMeshProUGUI _bNoWell;
        Slider _bSlider;
        IonsCurve _bCurve;
        RectTransform _bDot;
        bool _bReleased;
        Pill _bFree;

        // ─── Effects ────────────────────────────────────────────────────────
        const int SparkCount = 220;
        Transform _sparkRoot;
        Transform _confettiRoot;
        int _sparkNext;
        static readonly string[] ConfettiCols;
        static readonly Color CProton;
        static readonly Color CNeutron;
        static readonly Color CAlpha;
        static readonly Color CBeta;
        static readonly Color CGamma;
        Material _pMat;
        Material _nMat;
        TextMeshPro _result3D;
        RectTransform _gTag;
        TextMeshProUGUI _gTagText;
        static readonly Color CGuide;

        // ─── Cation / anion part ────────────────────────────────────────────
        static readonly int[] IonEls;
        static readonly float[] IonR;
        static readonly int[] IonQs;
        Transform _iRoot;
        BohrAtom _ib;
        TextMeshPro _iTop;
        float _shake;
        List<Pill> _iPills;
        List<Pill> _iOpts;
        TextMeshProUGUI _iQ;
        TextMeshProUGUI _iMsg;
        TextMeshProUGUI _iSum;
        TextMeshProUGUI _iMadeText;
        Meter _iPm;
        Meter _iEm;
        Pill _iRem;
        Pill _iAdd;

        // ─── Sky ────────────────────────────────────────────────────────────
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase;
        float[] _starSpeed;
        float[] _starBase;

        // ─── Noble gas part ─────────────────────────────────────────────────
        static readonly NobleDef[] NB;
        static readonly string[] NobleQuiz;
        Transform _nRoot;
        BohrAtom _nb;
        TextMeshPro _nName;
        bool _nQDone;
        float _nPullT;
        List<Pill> _nPills;
        List<Pill> _nQPills;
        Pill _nCheck;
        TextMeshProUGUI _nMsg;
        bool _nTried;
        Pill _nGive;
        Pill _nTake;

        // ─── Octet part ─────────────────────────────────────────────────────
        static readonly OMol[] OMols;
        Transform _oRoot;
        Transform _oGrp;
        TextMeshPro _oName;
        float _oSelT;
        bool _oFinished;
        List<Pill> _oMolPills;
        List<Pill> _oOpts;
        Pill _oJoin;
        TextMeshProUGUI _oQ;
        TextMeshProUGUI _oMsg;

        // ─── Molecular / structural formula part ────────────────────────────
        static readonly string[] CountEls;
        /// <summary>
        /// Declared static, so every `IonsLab` instance shares this one list.
        /// </summary>
        static List<MolDef> _mols;
        Transform _sRoot;
        Transform _sGrp;
        TextMeshPro _sName;
        float _mt;
        float _mT;
        float _rotY;
        string _hlE;
        List<Pill> _mPills;
        Pill _morphBtn;
        TextMeshProUGUI _mQ;
        TextMeshProUGUI _mMsg;
        TextMeshProUGUI _mMf;
        TextMeshProUGUI _mSf;
        bool _sTouched;
        bool _sMorphSeen;
        Pill _sCheck;
        RectTransform _sAsk;

        // ─── UI ─────────────────────────────────────────────────────────────
        static readonly Color CCard;
        static readonly Color CInk;
        static readonly Color CMuted;
        static readonly Color CLine;
        static readonly Color CAccent;
        static readonly Color CAccentSoft;
        static readonly Color CStage;
        static readonly Color CStageInk;
        static readonly Color CGood;
        static readonly Color CBad;
        static readonly Color CInfoCard;
        static readonly Color CPanelCard;
        static readonly Color CTeal;
        static readonly Color CYellow;
        static readonly Color CRim;
        static readonly Color CDrop;
        static readonly Color CardIdle;
        static readonly Color CardActive;
        static readonly Color CPause;
        static readonly Color[] LCol;
        static readonly Color[] LSoft;
        RectTransform _uiRoot;
        RectTransform _mid;
        RectTransform _resultBox;
        RectTransform _actionBar;
        Image _resultBg;
        Image _resultStroke;
        CanvasGroup _resultGroup;
        TextMeshProUGUI _result;
        TextMeshProUGUI _titleLine;
        TextMeshProUGUI _resultLine;
        RectTransform _titleBlock;
        TextMeshPro _title3D;
        float _resultT;
        ScrollRect _sideScroll;
        ScrollRect _inputScroll;
        TextMeshProUGUI _badge;
        TextMeshProUGUI _flash;
        TextMeshProUGUI _tip;
        TextMeshProUGUI _hint;
        static readonly Color CElectron;
        static readonly Color CIsoA;
        static readonly Color CIsoB;
        static readonly Color COrange;

        // Element tints.
        static Color ElColor(string s) => s switch
        {
            "H" => Hex("f1f3f5"),
            "Li" => Hex("cc5de8"),
            "Be" => Hex("94d82d"),
            "B" => Hex("ffc078"),
            "C" => Hex("5c636a"),
            "N" => Hex("4dabf7"),
            "O" => Hex("ff4d6d"),
            "F" => Hex("8ce99a"),
            "Ne" => Hex("ffc9c9"),
            "Na" => Hex("b197fc"),
            "Mg" => Hex("63e6be"),
            "Al" => Hex("c0c8d4"),
            "Si" => Hex("e0c097"),
            "P" => Hex("ffa94d"),
            "S" => Hex("ffd43b"),
            "Cl" => Hex("51cf66"),
            "Ar" => Hex("d0bfff"),
            "K" => Hex("9775fa"),
            "Ca" => Hex("dee2e6"),
            "He" => Hex("c3fae8"),
            "Kr" => Hex("a5d8ff"),
            "Xe" => Hex("91a7ff"),
            "Rn" => Hex("e599f7"),
            "Fe" => Hex("e8590c"),
            "Cu" => Hex("d9773a"),
            "Zn" => Hex("9fb3c8"),
            "Ag" => Hex("e9ecef"),
            "Pb" => Hex("7d8590"),
            _ => Hex("adb5bd"),
        };
        /// <summary>
        /// Ball radius by element symbol: H 0.30, C/N/O/B 0.42, F 0.40, and 0.55 for every other
        /// symbol, including metals and noble gases. `RadGroup` scales this by 0.85, so hydrogen
        /// there gets radius 0.255.
        /// </summary>
        static float ElRad(string s) => s switch
        {
            "H" => 0.30f,
            "C" or "N" or "O" or "B" => 0.42f,
            "F" => 0.40f,
            _ => 0.55f,
        };
        Material ElMat(string s)
        {
            Color c = ElColor(s);
            // The six listed metals pass 0.74 and 0.5 to `Lit`'s two numeric parameters, and all
            // other elements pass 0.58 and 0.05. The last argument is the tint scaled to 6%.
            bool metal = s is "Ag" or "Al" or "Fe" or "Cu" or "Zn" or "Pb";
            return Lit("atom_" + s, c, metal ? 0.74f : 0.58f, metal ? 0.5f : 0.05f,
                       c * 0.06f);
        }
        /// <summary>
        /// An expression-bodied property, so each read calls `Lit` again with the same "bond_dark"
        /// name and values.
        /// </summary>
        Material BondMat => Lit("bond_dark", Hex("3a4656"), 0.6f, 0.1f, Color.black);

        // Atom = element-coloured ball + its symbol label, tracked in _letters.
        MeshRenderer Atom(Transform parent, string objName, string sym, float r,
                          bool keep = false)
        {
            MeshRenderer m = Ball(parent, objName, r, () => ElMat(sym), keep);
            // Scale is set to the diameter. `PlaceLetters` and `SetBall` use the same convention,
            // reading the radius back as half the x scale.
            m.transform.localScale = Vector3.one * (r * 2f);
            Color lc = ElColor(sym);
            // Perceived brightness using 0.30/0.59/0.11 weights; `darkIsh` is true for bright
            // tints, which then get dark text. Hydrogen's f1f3f5 scores about 0.95, so it gets the
            // dark label; carbon's 5c636a scores about 0.38, so it gets white. Two-letter symbols
            // use a smaller size factor (7.8 against 9.2) so they fit on the ball.
            bool darkIsh = lc.r * 0.30f + lc.g * 0.59f + lc.b * 0.11f > 0.72f;
            TextMeshPro t = Label(parent, sym, darkIsh ? Hex("1b2430") : Color.white,
                                  r * (sym.Length > 1 ? 7.8f : 9.2f),
                                  objName + " Symbol", false);
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = m.transform.localPosition;
            // Registering the label and atom pair here is what lets `PlaceLetters` reposition the
            // label every time it runs.
            _letters.Add(new(t, m.transform));
            return m;
        }

        // Keep each tracked letter on the camera side of its atom.
        void PlaceLetters()
        {
            // Without a camera there is no viewing direction to place labels toward, so nothing
            // moves.
            Camera c = Cam;
            if (!c) return;
            Vector3 camPos = c.transform.position;
            // Walks backwards so that `RemoveAt` during the loop does not skip the entry after a
            // removed one.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TextMeshPro t = _letters[i].Key;
                Transform a = _letters[i].Value;
                // Destroyed Unity objects compare as false, so pairs whose label or atom has been
                // destroyed are pruned from the list for good.
                if (!t || !a) { _letters.RemoveAt(i); continue; }
                // Inactive labels are skipped but kept, so they are placed again once their object
                // is re-enabled.
                if (!t.gameObject.activeInHierarchy) continue;
                Vector3 ap = a.position;
                float rr = a.lossyScale.x * 0.5f;
                // Moves the label along the line from the atom centre toward the camera, to 1.15
                // times the radius. An atom scaled to 1 has radius 0.5, so its label sits 0.575
                // out, just in front of the surface.
                t.transform.position = ap + (camPos - ap).normalized * (rr * 1.15f);
            }
        }

        Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick,
                       bool keep = false)
        {
            MeshRenderer m = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one,
                                     keep);
            // `Rod` stretches and orients the cylinder so it spans from point a to point b with
            // the given thickness.
            Rod(m.transform, a, b, thick);
            return m.transform;
        }

        // ════════════════════════════════════════════════════════════════════
        //  Polyatomic ions — one template per reference shape
        // ════════════════════════════════════════════════════════════════════
        static readonly Vector3[] T4 = {
            new Vector3(0, 1, 0),
            new Vector3(0, -0.3333f, 0.9428f),
            new Vector3(0.8165f, -0.3333f, -0.4714f),
            new Vector3(-0.8165f, -0.3333f, -0.4714f),
        };
        /// <summary>
        /// Three unit directions 120° apart in the XZ plane, used for flat triangular ions such as
        /// carbonate and nitrate.
        /// </summary>
        static readonly Vector3[] PL3 = {
            new Vector3(1, 0, 0),
            new Vector3(-0.5f, 0, 0.866f),
            new Vector3(-0.5f, 0, -0.866f),
        };
        /// <summary>
        /// `PYR[0]` points straight up as the apex, and the other three points sit below it. Only
        /// the lower three receive atoms.
        /// </summary>
        static readonly Vector3[] PYR = {
            new Vector3(0, 0.55f, 0),
            new Vector3(0, -0.35f, 0.93f),
            new Vector3(0.8075f, -0.35f, -0.465f),
            new Vector3(-0.8075f, -0.35f, -0.465f),
        };

        /// <summary>
        /// Fills three lists: `el` and `pos` stay index-aligned, and each bond holds two indices
        /// into them. Every case adds the central atom first, so index 0 is always the centre and
        /// bonds start from it.
        /// </summary>
        static void RadAtoms(string key, List<string> el,
                             List<Vector3> pos, List<Vector2Int> bonds)
        {
            // Adding symbol and position together in one helper is what keeps `el[i]` and `pos[i]`
            // describing the same atom.
            void A(string e, Vector3 p) { el.Add(e); pos.Add(p); }
            void B(int a, int b) => bonds.Add(new Vector2Int(a, b));

            // Any key not listed falls to the default case, which builds a two-atom O–H group.
            switch (key)
            {
                case "NH4":            // regular tetrahedron
                    A("N", Vector3.zero);
                    foreach (Vector3 s in T4) { A("H", s); }
                    for (int i = 1; i <= 4; i++) { B(0, i); }
                    break;
                case "PH4":            // tetrahedron at 1.3x
                    A("P", Vector3.zero);
                    foreach (Vector3 s in T4) { A("H", s * 1.3f); }
                    for (int i = 1; i <= 4; i++) { B(0, i); }
                    break;
                case "CO3":            // flat triangle
                    A("C", Vector3.zero);
                    foreach (Vector3 s in PL3) { A("O", s * 1.25f); }
                    for (int i = 1; i <= 3; i++) { B(0, i); }
                    break;
                case "HCO3":           // planar triangle + H on one oxygen
                    A("C", Vector3.zero);
                    foreach (Vector3 s in PL3) { A("O", s * 1.25f); }
                    for (int i = 1; i <= 3; i++) { B(0, i); }
                    // Oxygen 1 sits at `PL3[0] * 1.25`, which is (1.25, 0, 0). Placing H at x =
                    // 2.15 puts it 0.9 further out along the same axis.
                    A("H", new Vector3(2.15f, 0, 0));   // sits on oxygen 1
                    B(1, 4);
                    break;
                case "SO4": case "PO4":        // tetrahedron
                    A(key == "SO4" ? "S" : "P", Vector3.zero);
                    // Both ions share the tetrahedron, but oxygens sit at 1.45 for SO4 and 1.5 for
                    // PO4.
                    foreach (Vector3 s in T4) { A("O", s * (key == "SO4" ? 1.45f : 1.5f)); }
                    for (int i = 1; i <= 4; i++) { B(0, i); }
                    break;
                case "HSO4":
                    A("S", Vector3.zero);
                    foreach (Vector3 s in T4) { A("O", s * 1.45f); }
                    // The first oxygen is at (0, 1.45, 0), so this H lands at (0, 2.35, 0), 0.9
                    // beyond it. The H is index 5 because the four oxygens take indices 1 to 4,
                    // which is why the extra bond is (1, 5).
                    A("H", T4[0] * 2.35f);      // on a vertex oxygen
                    for (int i = 1; i <= 4; i++) { B(0, i); }
                    B(1, 5);
                    break;
                case "SO3":            // pyramid
                    A("S", Vector3.zero);
                    for (int k = 1; k < PYR.Length; k++) { A("O", PYR[k] * 1.45f); }
                    // Only the three lower PYR points get an oxygen; PYR[0] marks the apex and
                    // places no atom, so indices 1 to 3 are the bonded oxygens.
                    for (int i = 1; i <= 3; i++) { B(0, i); }
                    break;
                case "NO3":            // flat triangle
                    A("N", Vector3.zero);
                    foreach (Vector3 s in PL3) { A("O", s * 1.2f); }
                    for (int i = 1; i <= 3; i++) { B(0, i); }
                    break;
                case "NO2":            // bent
                    A("N", Vector3.zero);
                    // Both oxygens are 0.6 below the nitrogen and mirrored in x, giving a bent
                    // shape opening downward with bonds about 1.21 long.
                    A("O", new Vector3(1.05f, -0.6f, 0));
                    A("O", new Vector3(-1.05f, -0.6f, 0));
                    B(0, 1); B(0, 2);
                    break;
                default:               // O–H
                    A("O", Vector3.zero);
                    A("H", new Vector3(0.95f, 0, 0));
                    B(0, 1);
                    break;
            }
        }

        /// <summary>
        /// Builds a model from a template: one ball per atom, recording both its transform and its
        /// template home position, then one rod per bond pair. Then `ext` is set to the furthest
        /// atom distance plus 0.55; for NH4 the hydrogens are at distance 1, so `ext` is 1.55.
        /// </summary>
        RadModel RadGroup(Transform parent, string key, int q, bool aura)
        {
            var m = new RadModel { root = Node(key, parent).transform };
            var el = new List<string>();
            var pos = new List<Vector3>();
            var bonds = new List<Vector2Int>();
            RadAtoms(key, el, pos, bonds);

            for (int i = 0; i < el.Count; i++)
            {
                // Objects are named with a 1-based index, for example "H 2".
                MeshRenderer ball = Atom(m.root, el[i] + " " + (i + 1),
                                         el[i], ElRad(el[i]) * 0.85f);
                ball.transform.localPosition = pos[i];
                m.atoms.Add(ball.transform);
                m.home.Add(pos[i]);
            }

            foreach (Vector2Int bd in bonds)
                m.bonds.Add(Bond(m.root, pos[bd.x], pos[bd.y], 0.12f));
            float ext = 0f;
            foreach (Vector3 p in pos) { ext = Mathf.Max(ext, p.magnitude); }
            m.ext = ext + 0.55f;

            if (aura)
            {
                // With the aura on, opacity grows with the charge size. For q = -2, the glass
                // alpha is 0.07 + 0.08 = 0.15 and the glow alpha is 0.25 + 0.16 = 0.41. The
                // material name carries the sign and magnitude, so each charge gets its own name.
                Color col = q > 0 ? CPos : CNeg;
                int aq = Mathf.Abs(q);
                m.aura = Ball(m.root, "Aura", m.ext, () => Glass(
                              "aura_" + (q > 0 ? "pos" : "neg") + aq,
                              new Color(col.r, col.g, col.b, 0.07f + 0.04f * aq),
                              0.9f, col * (0.15f + 0.05f * aq)));
                // The glow's size is `ext * 2.6`, so it reaches beyond the glass aura ball of
                // radius `ext`.
                m.glow = Glow(m.root, new Color(col.r, col.g, col.b, 0.25f + 0.08f * aq),
                              m.ext * 2.6f, "Aura Glow");
            }
            return m;
        }

        // ════════════════════════════════════════════════════════════════════
        //  Atom-from-scratch view — nucleus + Bohr shells
        // ════════════════════════════════════════════════════════════════════
        BohrAtom MakeBohr(Transform parent, float tilt, Color coreCol)
        {
            // `root` is the caller's parent and `atom` is a new child of it, tilted about X.
            // Shells and pooled electrons go under `atom`, while flying electrons go under `root`.
            var b = new BohrAtom { root = parent };
            b.atom = Node("Atom", parent).transform;
            b.atom.localRotation = Quaternion.Euler(tilt, 0f, 0f);

            b.nuc = Ball(b.atom, "Nucleus", 0.45f, () => Lit("nucleus",
                         Hex("e8365a"), 0.72f, 0.10f, Hex("a0102a") * 0.9f));
            b.nucGlow = Glow(b.atom, Hex("ff6b6b", 0.55f), 1.9f, "Nucleus Glow");
            b.zLabel = Label(b.atom, "", Color.white, 3.4f, "Charge Label");
            b.zLabel.fontStyle = FontStyles.Bold;
            // Registered like an atom symbol, so `PlaceLetters` keeps the charge text on the
            // camera side of the nucleus.
            _letters.Add(new(b.zLabel, b.nuc.transform));

            // Optional inner core
            b.core = Ball(b.atom, "Inner Core", 1f,
                          () => Glass("inner_core",
                                      new Color(coreCol.r, coreCol.g, coreCol.b, .10f),
                                      0.9f, coreCol * 0.25f));
            // The inner core, its label and the full-shell shield are created hidden. They only
            // appear once other code activates them.
            b.core.gameObject.SetActive(false);
            b.coreLabel = Label(b.atom, "", Hex("a5d8ff", 1f), 2.6f, "Core Label");
            b.coreLabel.gameObject.SetActive(false);

            // Full-shell shield backdrop
            b.shield = Ball(b.atom, "Full Shell Shield", 1f,
                            () => Glass("full_shield", Hex("ffd43b", 0.07f), 0.95f,
                                        Hex("ffd43b", 1f) * 0.25f));
            b.shield.gameObject.SetActive(false);
            return b;
        }

        /// <summary>
        /// Euclid's algorithm: Gcd(12, 8) goes to Gcd(8, 4), then Gcd(4, 0), which returns 4.
        /// Gcd(0, 0) returns 0.
        /// </summary>
        static int Gcd(int a, int b) => b == 0 ? a : Gcd(b, a % b);

        // Shell rings — one per radius, built when first used,
        // toggled with SetActive() after that.
        void BohrRing(BohrAtom b, float r, Color c)
        {
            // Radii are keyed in thousandths, so r = 1.2 gives key 1200. Any two radii that round
            // to the same key share one ring.
            int key = Mathf.RoundToInt(r * 1000f);
            // Builds the ring again if it was never made or if its object was destroyed. Rings
            // wider than 2.5 get a thicker line.
            if (!b.rings.TryGetValue(key, out MeshRenderer ring) || !ring)
            {
                var go = Ring(b.atom, "Shell " + key, r,
                              r > 2.5f ? 0.026f : 0.018f, Color.white);
                ring = go.GetComponent<MeshRenderer>();
                b.rings[key] = ring;
                var gl = go.transform.Find("Ring Glow");
                // The glow child is looked up by name and stored as null when absent, so the tint
                // step below checks it first.
                b.ringGlows[key] = gl ? gl.GetComponent<MeshRenderer>() : null;
            }
            ring.gameObject.SetActive(true);
            TintColor(ring, c);
            // Glow opacity is the ring colour's alpha times 0.3 times `glowStrength`, clamped to
            // the range 0 to 1.
            if (b.ringGlows[key])
                TintColor(b.ringGlows[key], new Color(c.r, c.g, c.b,
                          Mathf.Clamp01(c.a * 0.3f * glowStrength)));
        }

        static void HideRings(BohrAtom b)
        {
            foreach (MeshRenderer ring in b.rings.Values)
                if (ring) ring.gameObject.SetActive(false);
        }

        // Electron pool for a Bohr atom — grown on demand, toggled active.
        Ball3 BohrE(BohrAtom b, int i)
        {
            // Grows the pool until index i exists. With 2 pooled electrons and i = 4, this adds
            // "Electron 3" to "Electron 5". Callers can show electrons 0 to n−1 and then call
            // `HideFrom(b, n)`.
            while (b.pool.Count <= i)
                b.pool.Add(Electron(b.atom, "Electron " + (b.pool.Count + 1),
                                    0.13f, CPos));
            var e = b.pool[i];
            e.root.gameObject.SetActive(true);
            return e;
        }

        static void HideFrom(BohrAtom b, int i)
        {
            for (int k = i; k < b.pool.Count; k++)
                b.pool[k].root.gameObject.SetActive(false);
        }

        // Flying-electron pool, parented to the atom's root.
        Ball3 FlyBall(BohrAtom b, Color c)
        {
            // Reuses the first inactive flying ball and recolours it; only when every one is
            // active is a new one created and added to `b.fly`.
            foreach (Ball3 e in b.fly)
                if (!e.root.gameObject.activeSelf)
                {
                    e.root.gameObject.SetActive(true);
                    ColorBall(e, c, 1.5f);
                    return e;
                }
            // Parented to `b.root` rather than the tilted `b.atom`, so shot positions are in root
            // space, which is the space `StepShots` moves them in.
            Ball3 n = Electron(b.root, "Flying Electron", 0.14f, c);
            ColorBall(n, c, 1.5f);
            b.fly.Add(n);
            return n;
        }

        /// <summary>
        /// Shows the charge as "+" followed by the number in Bengali digits from `IonsContent.Bn`.
        /// </summary>
        static void SetCharge(BohrAtom b, int z)
            => SetLabel(b.zLabel, "+" + C5(z), Color.white);

        // Bengali digits
        static string C5(int z) => IonsContent.Bn(z);

        // ════════════════════════════════════════════════════════════════════
        //  Part-2 helpers (free ions · octet ion dance · big sim)
        // ════════════════════════════════════════════════════════════════════
        void SetBall(Transform t, float radius)
        {
            // Uses the same scale-as-diameter rule as `Atom`, and does nothing for a null
            // transform.
            if (t) t.localScale = Vector3.one * (radius * 2f);
        }

        // Advance a list of flying electron shots inside an atom. Pooled
        // balls are hidden, never destroyed. Returns true when one arrived.
        bool StepShots(BohrAtom b, List<Shot> shots, float dt, float catchR,
                       System.Func<Shot, bool> arrive)
        {
            // Loops backwards so that removing finished shots does not skip any. `changed` is set
            // only when a shot is accepted, never when an outbound shot leaves.
            bool changed = false;
            for (int i = shots.Count - 1; i >= 0; i--)
            {
                Shot h = shots[i];
                h.t += dt;
                Vector3 lp = h.b.root.localPosition;
                if (h.inbound)
                {
                    // Inbound shots move toward the atom centre at 6 units per second until they
                    // are within `catchR + 0.05`. From distance 5 with `catchR` 2, that takes
                    // about 0.49 s.
                    if (lp.magnitude > catchR + .05f)
                        h.b.root.localPosition = lp - lp.normalized * (dt * 6f);
                    else
                    {
                        // The callback decides acceptance. An accepted shot is hidden and dropped,
                        // and a refused one turns outward at speed 7.
                        if (arrive(h))
                        {
                            h.b.root.gameObject.SetActive(false);
                            shots.RemoveAt(i);
                            changed = true;
                        }
                        else
                        {
                            h.inbound = false;            // not accepted — bounce
                            h.v = lp.normalized * 7f;
                            // rebound puff where the shot was turned away
                            Burst(b.root.localPosition + lp, CGold,
                                  14, 2.0f, 0.22f, 0.5f);
                        }
                    }
                }
                else
                {
                    h.b.root.localPosition = lp + h.v * dt;
                    // Outbound shots are hidden and dropped once they are more than 13 units from
                    // the atom root.
                    if (h.b.root.localPosition.magnitude > 13f)
                    {
                        h.b.root.gameObject.SetActive(false);
                        shots.RemoveAt(i);
                    }
                }
            }
            return changed;
        }

        static void ClearShots(List<Shot> shots)
        {
            // Hides each shot's ball, skipping missing ones, then empties the list. The balls stay
            // in their pools.
            foreach (Shot s in shots)
                if (s.b != null && s.b.root) s.b.root.gameObject.SetActive(false);
            shots.Clear();
        }

        // ─── Part 3 — bonds & bond energy ───────────────────────────────────
        void ClearBondRefs()
        {
            // Drops the side, pill-list, slider, curve and dot references. Other bond fields, such
            // as `_bRoot` and the text fields, keep their values.
            _ba = _bb = null;
            _bPills = _bOpts = _bState = null;
            _bSlider = null; _bCurve = null; _bDot = null;
        }

        /// <summary>
        /// The current pair is chosen by `_pi`, which must be a valid index into `PR`.
        /// </summary>
        BondPair BP => PR[_pi];
        // Morse potential
        float BE(float r)
        {
            BondPair p = BP;
            // Pairs with `re <= 0` get a purely repulsive curve instead: 260 at r = 1, and about
            // 12.9 at r = 2.
            if (p.re <= 0f) return 260f * Mathf.Exp(-3f * (r - 1f));
            // Morse form shifted down by `De`: at `r = re`, k is 0 and the energy is `-De`, the
            // well bottom. For large r, k tends to 1 and the energy rises toward 0.
            float k = 1f - Mathf.Exp(-p.al * (r - p.re));
            return p.De * k * k - p.De;
        }
        /// <summary>
        /// Central-difference slope using steps of ±0.001 around r.
        /// </summary>
        float BdE(float r) => (BE(r + 1e-3f) - BE(r - 1e-3f)) / 2e-3f;

        // ─── Part 3 stage ───────────────────────────────────────────────────
        void BuildBondStage()
        {
            _bRoot = Node("Bond Model", _view, true).transform;
            _bondGlow = Glow(_bRoot, Hex("f06aa8", 0.8f), 2.5f, "Bond Glow").GetComponent<MeshRenderer>();
            _repGlow = Glow(_bRoot, Hex("ff6b6b", 0.8f), 3f, "Push Glow").GetComponent<MeshRenderer>();
            _bName = Label(_bRoot, "", CLabel, 4.4f, "Name Label");
            // The name label sits 3.35 above the bond root.
            _bName.transform.localPosition = new Vector3(0f, 3.35f, 0f);
            _result3D = ResultLabel(_bRoot, 2.65f, 9f);
        }

        BSide MakeSide(string name, string e, float cr, Color col)
        {
            var s = new BSide { g = Node(name, _bRoot).transform, cr = cr };
            // Nucleus radius is 0.42 for Cl, 0.30 for He and 0.26 for any other element.
            Atom(s.g, "Nucleus", e, e == "Cl" ? 0.42f : e == "He" ? 0.30f : 0.26f);
            // The cloud material name is built from the colour key, so sides with the same colour
            // share one name.
            s.cloud = Ball(s.g, "Electron Cloud", cr * BSC,
                           () => Glass("cloud_" + Key(col), new Color(col.r, col.g, col.b, 0.10f), 0.9f, col * 0.3f));
            // He gets two electrons and every other element one. They are parented to `_bRoot`
            // rather than the side group, so they move in bond-root space.
            int ne = e == "He" ? 2 : 1;
            for (int i = 0; i < ne; i++) s.es.Add(Electron(_bRoot, "Electron", 0.12f, col));
            // Chlorine also gets a Bengali note reading "+ 6 more", placed 0.4 below the bottom of
            // its cloud.
            if (e == "Cl")
                Label(s.g, "+ আরও ৬টি", Hex("adb5bd", 1f), 2.2f, "Extra Label").transform.localPosition = new Vector3(0f, -cr * BSC - 0.4f, 0f);
            return s;
        }

        /// <summary>
        /// Clears the picked set before loading pair 0.
        /// </summary>
        void ResetBond() { _bPicked.Clear(); LoadBond(0); }
    }
}
