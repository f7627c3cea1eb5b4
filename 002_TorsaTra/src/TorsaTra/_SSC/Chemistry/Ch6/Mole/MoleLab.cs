/*
 * Holds the per-section state of the lab, with each group of fields sharing a prefix, and the
 * shared helpers that build atoms, bonds, charged groups and multiple-choice quizzes. Atom spawns
 * a sphere plus a symbol label and records the pair so PlaceLetters can later pull each label
 * toward the camera. RadGroup turns the atom and bond lists from RadAtoms into a model with home
 * positions, an extent and an optional charge aura. MakeAsk builds one quiz card and registers it
 * in _asks. AskShow, AskPick, AskNext and AskReset then drive the Ask object's index, picked,
 * revealed and solved fields; AskGuide points hints at whichever control is needed next.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    public partial class MoleLab : MonoBehaviour
    {
        const int     CpMaxUnits = 8;
        const float   TowerH = 2.6f;
        Transform     _cpRoot, _cpAtoms, _cpTower, _cpHalo;
        TextMeshPro   _cpTitle, _cpFormula;
        List<Pill>    _cpModes;
        List<Pill>    _cpSamples;
        TextMeshProUGUI _cpText, _cpMsg;
        Pill          _cpStep, _cpCheck;
        Stepper       _cpK;
        RectTransform _cpStepRow, _cpKRow;
        Ask           _cpAsk;
        int           _cpMode;
        int           _cpStage;
        float         _cpSplit, _cpSpin;
        bool          _cpWin;

        const int        EqMaxCoef = 6;
        const float      BeamHalf = 2.5f;
        Transform        _eqRoot, _eqBeam, _eqHoldL, _eqHoldR;
        TextMeshPro      _eqTitle, _eqSign, _eqMassL, _eqMassR;
        List<Pill>       _eqModes;
        List<Pill>       _eqRx, _eqGiven;
        List<List<TextMeshProUGUI>> _eqTable;
        RectTransform    _eqBalBox, _eqRatioBox;
        Stepper          _eqAmt;
        TextMeshProUGUI  _eqRead, _eqMsg;
        Ask              _eqAsk;
        int              _eqMode;
        int              _eqR, _eqGivenIdx;
        float            _eqTilt;
        bool             _eqWon;

        const int   SparkCount = 220;
        Transform   _sparkRoot, _confettiRoot;
        int         _sparkNext;
        Material    _pMat, _nMat;
        TextMeshPro _result3D;
        RectTransform _gTag;
        TextMeshProUGUI _gTagText;
        private const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch6/Mole and Chemical Calculation/Generated";
        bool _fresh;
        bool _sceneChanged;
        int  _layer;

        MaterialPropertyBlock _mpb;
        Mesh    _starMesh;
        Color32[] _starCols;
        float[]   _starPhase, _starSpeed, _starBase;

        // ================= Limiting reactant =================
        const int     LrMax = 10;
        const int     LrMaxProd = 20;
        const float   LrBatch = 0.9f;
        Transform     _lrRoot, _lrHold, _lrChamber;
        TextMeshPro   _lrTitle, _lrLabA, _lrLabB, _lrLabP;
        List<Pill>    _lrRx, _lrGuess;
        Stepper       _lrStepA, _lrStepB;
        Pill          _lrGo, _lrAgain;
        TextMeshProUGUI _lrRead, _lrMsg;
        RectTransform _lrAskWrap;
        Ask           _lrAsk;
        int           _lrR;
        bool          _lrDone;

        const float FlaskH = 2.7f, FlaskR = 0.95f;
        const float MarkY = 0.82f;
        Transform   _mlRoot, _mlBal, _mlHeap, _mlDil, _mlCylLiquid, _mlStream, _mlFlask;
        MeshRenderer _mlLiquid, _mlHeapR, _mlCylR;
        Mesh _mlLiquidMesh;
        TextMeshPro _mlTitle, _mlScale, _mlCylLabel;
        List<Pill> _mlModes, _mlSolutes, _mlTargets;
        Stepper _mlBig, _mlFine;
        Pill _mlPour, _mlFill, _mlAgain;
        RectTransform _mlMakeBox, _mlDilBox;
        TextMeshProUGUI _mlOrder, _mlAmount, _mlRead, _mlMsg;
        Ask _mlAsk;
        int _mlMode;
        int _mlSol;
        int _mlTgt;
        int _mlPhase;
        float _mlGrams;
        float _mlStockMl;
        float _mlFillK;
        float _mlPourT;

        const int   McPile = 30;
        const float McPerBall = 0.1f;
        Transform   _mcRoot, _mcPan, _mcPileRoot, _mcMol, _mcCube, _mcGasRoot;
        TextMeshPro _mcTitle, _mcScale, _mcCount, _mcVol;
        Slider      _mcSlider;
        List<Pill>  _mcSubs, _mcQuick;
        TextMeshProUGUI _mcAmt, _mcMass, _mcN, _mcV, _mcMsg;
        Ask         _mcAsk;
        float       _mcSpin;

        const float BoardW = 6.4f;
        const float BoardH = 3.7f;
        const int   BoardLines = 5;
        Transform   _mpRoot, _mpStamp;
        TextMeshPro _mpTitle, _mpGiven, _mpAnswer;
        List<Pill>  _mpCats, _mpOpts;
        Pill        _mpPrev, _mpNext, _mpStep, _mpAll;
        TextMeshProUGUI _mpQ, _mpCount, _mpSteps, _mpMsg;
        RectTransform _mpOptCol;
        Ask         _mpAsk;
        int         _mpCat;
        int         _mpIdx;
        int         _mpShown;

        RectTransform _uiRoot, _mid;
        ScrollRect    _sideScroll, _inputScroll;
        TextMeshProUGUI _badge, _flash, _tip, _hint;
        RectTransform _titleBlock;
        TextMeshProUGUI _titleLine, _resultLine, _tagLine;

        const float YdBarH = 2.4f;
        Transform   _ydRoot, _ydCruc, _ydLoad, _ydFlash;
        MeshRenderer _ydLoadR;
        BurnerKit   _ydBurner;
        TextMeshPro _ydTitle, _ydScale;
        List<Pill>  _ydRx;
        Slider      _ydMassS, _ydPureS, _ydLossS;
        TextMeshProUGUI _ydMassT, _ydPureT, _ydLossT, _ydRead, _ydMsg;
        Pill        _ydHeat, _ydAgain;
        Ask         _ydAsk;
        int         _ydR;
        int         _ydPhase;
        float       _ydT;

        const string StageName = "Mole Stage";
        const string UiName = "Mole UI";
        const string SkyName = "Mole Sky";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";

        /// <summary>
        /// Range only limits the inspector slider to 0–9; a value assigned from code is not clamped
        /// by it.
        /// </summary>
        [Header("Part")]
        [Tooltip("Index into MoleContent.PartObjects")]
        [Range(0, 9)]
        public int part;
        [SerializeField] TMP_FontAsset banglaFont;
        /// <summary>
        /// Serialized but hidden from the inspector, so it is saved with the component without
        /// being hand-editable.
        /// </summary>
        [SerializeField, HideInInspector] int buildVersion;
        const int BuildVersion = 1;
        bool _upgrade;
        /// <summary>
        /// NonSerialized, so it is not saved and starts false again whenever the component is
        /// deserialized.
        /// </summary>
        [NonSerialized] bool _built;
        Camera _cam;

        Transform _stage, _view;
        Transform _sky;
        int    _tab;
        bool   _paused;
        float  _flashT;
        float  _lift;

        int    _fitFrames = -1;
        Vector2 _lastScreen;
        Vector2 _downPos;
        bool    _down;

        Topic[] _table;

        /// <summary>
        /// Each listed element symbol maps to a fixed color; any other symbol, including an unknown
        /// or misspelled one, falls through to the same default color.
        /// </summary>
        static Color ElColor(string s)
        {
            switch (s)
            {
                case "H":  return Hex("f1f3f5", 1f);
                case "Li": return Hex("cc5de8", 1f);
                case "Be": return Hex("94d82d", 1f);
                case "B":  return Hex("ffc078", 1f);
                case "C":  return Hex("5c636a", 1f);
                case "N":  return Hex("4dabf7", 1f);
                case "O":  return Hex("ff4d6d", 1f);
                case "F":  return Hex("8ce99a", 1f);
                case "Ne": return Hex("ffc9c9", 1f);
                case "Na": return Hex("b197fc", 1f);
                case "Mg": return Hex("63e6be", 1f);
                case "Al": return Hex("c0c8d4", 1f);
                case "Si": return Hex("e0c097", 1f);
                case "P":  return Hex("ffa94d", 1f);
                case "S":  return Hex("ffd43b", 1f);
                case "Cl": return Hex("51cf66", 1f);
                case "Ar": return Hex("d0bfff", 1f);
                case "K":  return Hex("9775fa", 1f);
                case "Ca": return Hex("dee2e6", 1f);
                case "Fe": return Hex("e8590c", 1f);
                case "Cu": return Hex("d9773a", 1f);
                case "Zn": return Hex("9fb3c8", 1f);
                case "Ag": return Hex("e9ecef", 1f);
                case "Pb": return Hex("7d8590", 1f);
                default:   return Hex("adb5bd", 1f);
            }
        }

        /// <summary>
        /// Hydrogen gets the smallest radius, C/N/O/B and F get mid sizes, and every other symbol
        /// gets 0.55. RadGroup scales these by 0.85, so an oxygen there ends up with radius 0.357.
        /// </summary>
        static float ElRad(string s)
        {
            switch (s)
            {
                case "H":
                    return 0.3f;
                case "C":
                case "N":
                case "O":
                case "B":
                    return 0.42f;
                case "F":
                    return 0.4f;
                default:
                    return 0.55f;
            }
        }

        /// <summary>
        /// The six listed metal symbols pass 0.74 and 0.5 to Lit where other elements pass 0.58 and
        /// 0.05. The last argument is the element color dimmed to 6%.
        /// </summary>
        Material ElMat(string s)
        {
            Color col = ElColor(s);
            bool metal = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
            return Lit("atom_" + s, col, metal ? 0.74f : 0.58f, metal ? 0.5f : 0.05f, col * 0.06f);
        }

        /// <summary>
        /// Expression-bodied, so every read of BondMat calls Lit again rather than reading a stored
        /// field.
        /// </summary>
        Material BondMat => Lit("bond_dark", Hex("3a4656", 1f), 0.6f, 0.1f, Color.black);

        /// <summary>
        /// The ball is scaled to diameter r*2, and PlaceLetters relies on this when it reads
        /// lossyScale.x*0.5 as the radius. The label is a sibling of the ball under parent, not its
        /// child, and only starts at the ball's local position; it is registered in _letters for
        /// later placement.
        /// </summary>
        MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            MeshRenderer ball = Ball(parent, objName, r, () => ElMat(sym), keep);
            ball.transform.localScale = Vector3.one * (r * 2f);
            Color col = ElColor(sym);
            // Weighted brightness of the element color decides the label ink. Pure white (1,1,1)
            // gives 1.0 > 0.72 and gets the dark ink; anything at or below 0.72 gets white.
            bool light = col.r * 0.3f + col.g * 0.59f + col.b * 0.11f > 0.72f;
            // Two-letter symbols use a smaller size factor so they fit the same sphere. For r =
            // 0.255 (hydrogen in RadGroup), the size is 0.255*9.2 ≈ 2.35.
            TextMeshPro letter = Label(parent, sym, light ? Hex("1b2430", 1f) : Color.white,
                r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol", false);
            letter.fontStyle = FontStyles.Bold;
            letter.transform.localPosition = ball.transform.localPosition;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(letter, ball.transform));
            return ball;
        }

        /// <summary>
        /// Walks the list backwards so RemoveAt does not shift entries that have not been visited
        /// yet. Pairs whose label or ball has been destroyed are dropped. Inactive labels are
        /// skipped but kept, so they are repositioned once they become active again.
        /// </summary>
        void PlaceLetters()
        {
            Camera cam = Cam;
            if (!cam) return;
            Vector3 eye = cam.transform.position;
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TextMeshPro letter = _letters[i].Key;
                Transform ball = _letters[i].Value;
                if (!letter || !ball)
                {
                    _letters.RemoveAt(i);
                }
                else if (letter.gameObject.activeInHierarchy)
                {
                    Vector3 center = ball.position;
                    float radius = ball.lossyScale.x * 0.5f;
                    // Puts the label on the line from the ball's center toward the camera, at 1.15
                    // × the world radius, just outside the sphere surface. Its world position
                    // therefore follows the ball, the camera and any parent scaling on every call.
                    letter.transform.position = center + (eye - center).normalized * (radius * 1.15f);
                }
            }
        }

        /// <summary>
        /// The cylinder is created at unit scale; Rod receives the endpoints and thickness and is
        /// left to size and orient it.
        /// </summary>
        Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick, bool keep = false)
        {
            MeshRenderer rod = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one, keep);
            Rod(rod.transform, a, b, thick);
            return rod.transform;
        }

        /// <summary>
        /// Fills three parallel lists: el[i] and pos[i] describe atom i, and each bond is a pair of
        /// indices into them. Every case adds the central atom first, so index 0 is the hub that
        /// the radial bonds B(0, i) start from. Any unrecognised key falls to the default two-atom
        /// O–H model.
        /// </summary>
        static void RadAtoms(string key, List<string> el, List<Vector3> pos, List<Vector2Int> bonds)
        {
            void A(string sym, Vector3 p)
            {
                el.Add(sym);
                pos.Add(p);
            }
            void B(int i, int j)
            {
                bonds.Add(new Vector2Int(i, j));
            }

            switch (key)
            {
                case "NH4":
                    A("N", Vector3.zero);
                    foreach (Vector3 v in T4) A("H", v);
                    for (int i = 1; i <= 4; i++) B(0, i);
                    return;
                case "PH4":
                    A("P", Vector3.zero);
                    foreach (Vector3 v in T4) A("H", v * 1.3f);
                    for (int i = 1; i <= 4; i++) B(0, i);
                    return;
                case "CO3":
                    A("C", Vector3.zero);
                    foreach (Vector3 v in PL3) A("O", v * 1.25f);
                    for (int i = 1; i <= 3; i++) B(0, i);
                    return;
                // The hydrogen is index 4 and bonds to the first oxygen (index 1), not to the
                // carbon.
                case "HCO3":
                    A("C", Vector3.zero);
                    foreach (Vector3 v in PL3) A("O", v * 1.25f);
                    A("H", new Vector3(2.15f, 0f, 0f));
                    for (int i = 1; i <= 3; i++) B(0, i);
                    B(1, 4);
                    return;
                case "SO4":
                case "PO4":
                    A(key == "SO4" ? "S" : "P", Vector3.zero);
                    foreach (Vector3 v in T4) A("O", v * (key == "SO4" ? 1.45f : 1.5f));
                    for (int i = 1; i <= 4; i++) B(0, i);
                    return;
                // The hydrogen sits along the same direction as the first oxygen (T4[0]), but at
                // 2.35 instead of 1.45, so it extends outward from that oxygen. It is index 5 and
                // bonds to index 1.
                case "HSO4":
                    A("S", Vector3.zero);
                    foreach (Vector3 v in T4) A("O", v * 1.45f);
                    A("H", T4[0] * 2.35f);
                    for (int i = 1; i <= 4; i++) B(0, i);
                    B(1, 5);
                    return;
                case "SO3":
                    A("S", Vector3.zero);
                    foreach (Vector3 v in PYR) A("O", v * 1.45f);
                    for (int i = 1; i <= 3; i++) B(0, i);
                    return;
                case "NO3":
                    A("N", Vector3.zero);
                    foreach (Vector3 v in PL3) A("O", v * 1.2f);
                    for (int i = 1; i <= 3; i++) B(0, i);
                    return;
                case "NO2":
                    A("N", Vector3.zero);
                    A("O", new Vector3(1.05f, -0.6f, 0f));
                    A("O", new Vector3(-1.05f, -0.6f, 0f));
                    B(0, 1);
                    B(0, 2);
                    return;
                default:
                    A("O", Vector3.zero);
                    A("H", new Vector3(0.95f, 0f, 0f));
                    B(0, 1);
                    return;
            }
        }

        /// <summary>
        /// Atoms are shrunk to 85% of ElRad, and each atom's starting position is stored in home
        /// alongside its transform. Bonds are built afterwards from the same pos list, so their
        /// endpoints match the atom centers.
        /// </summary>
        RadModel RadGroup(Transform parent, string key, int q, bool aura)
        {
            RadModel model = new RadModel { root = Node(key, parent, false).transform };
            List<string> el = new List<string>();
            List<Vector3> pos = new List<Vector3>();
            List<Vector2Int> links = new List<Vector2Int>();
            RadAtoms(key, el, pos, links);
            for (int i = 0; i < el.Count; i++)
            {
                MeshRenderer atom = Atom(model.root, el[i] + " " + (i + 1).ToString(), el[i], ElRad(el[i]) * 0.85f, false);
                atom.transform.localPosition = pos[i];
                model.atoms.Add(atom.transform);
                model.home.Add(pos[i]);
            }
            foreach (Vector2Int link in links)
                model.bonds.Add(Bond(model.root, pos[link.x], pos[link.y], 0.12f, false));

            // The extent is measured from the origin to atom centers only, and the 0.55 margin
            // covers the atom radius. For NO2, each oxygen at (±1.05, -0.6) is about 1.209 away,
            // so ext ≈ 1.759.
            float reach = 0f;
            foreach (Vector3 p in pos)
                reach = Mathf.Max(reach, p.magnitude);
            model.ext = reach + 0.55f;
            if (!aura) return model;

            // The sign of q picks the color, and q = 0 also takes the CNeg branch because the test
            // is q > 0. A larger |q| raises both opacities. For q = -2, the aura alpha is 0.07 +
            // 0.08 = 0.15, the glow alpha is 0.25 + 0.16 = 0.41, and the glow size is ext*2.6.
            Color col = q > 0 ? CPos : CNeg;
            int aq = Mathf.Abs(q);
            // The material name includes both the sign and |q|, so different charges get
            // differently named materials.
            model.aura = Ball(model.root, "Aura", model.ext,
                () => Glass("aura_" + (q > 0 ? "pos" : "neg") + aq.ToString(),
                    new Color(col.r, col.g, col.b, 0.07f + 0.04f * aq), 0.9f, col * (0.15f + 0.05f * aq)),
                false);
            model.glow = Glow(model.root, new Color(col.r, col.g, col.b, 0.25f + 0.08f * aq), model.ext * 2.6f, "Aura Glow", false);
            return model;
        }

        /// <summary>
        /// Euclid's algorithm by recursion. Gcd(12, 8) → Gcd(8, 4) → Gcd(4, 0) = 4.
        /// </summary>
        static int Gcd(int a, int b)
        {
            return b != 0 ? Gcd(b, a % b) : a;
        }

        Ask MakeAsk(Transform parent, string objName, MoleContent.Quiz[] list, Action<int, bool> onAnswer = null)
        {
            Ask a = new Ask { list = list, onAnswer = onAnswer, key = objName };
            a.card = Card(parent, objName, CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            RectTransform header = HBox(a.card, 8f, TextAnchor.MiddleLeft, "Ask Header");
            TextMeshProUGUI eyebrow = Txt(header, "প্রশ্ন", 14f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) Flex(eyebrow.gameObject, 1f);
            a.count = Txt(header, "", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");
            a.q = InfoText(a.card, "", 16f, CInk, "Question");

            // One pill is made for the largest option count across all quizzes, so a single set of
            // pills serves every question. AskShow hides the ones a given question does not use.
            int most = 0;
            foreach (MoleContent.Quiz quiz in list)
                most = Mathf.Max(most, quiz.opts.Length);
            RectTransform answers = VBox(a.card, 6f, "Answers");
            for (int i = 0; i < most; i++)
            {
                // Copies the loop variable, because a lambda in a for loop captures the variable
                // itself; without the copy, every pill would report the final value of i.
                int k = i;
                Pill pill = MakePill(answers, "", 1, () => AskPick(a, k), 16f);
                WidePill(pill);
                a.pills.Add(pill);
            }
            a.next = MakePill(a.card, "পরের প্রশ্ন →", 0, () => AskNext(a), 16f);
            NoteCard(parent, out a.msg);
            // The Ask is registered and shows question 0 immediately. With an empty list, no pills
            // are made and AskShow returns without touching the card.
            _asks.Add(a);
            AskShow(a, 0);
            return a;
        }

        /// <summary>
        /// Makes a pill's label wrap, align left and stretch to fill the row, so long answer text
        /// reads as a full-width line. It is a no-op when the pill or its label is missing.
        /// </summary>
        static void WidePill(Pill p)
        {
            if (p == null || !p.label) return;
            p.label.textWrappingMode = TextWrappingModes.Normal;
            p.label.alignment = TextAlignmentOptions.MidlineLeft;
            Flex(p.label.gameObject, 1f);
            HorizontalLayoutGroup row = p.button.GetComponent<HorizontalLayoutGroup>();
            if (row) row.childAlignment = TextAnchor.MiddleLeft;
        }

        void AskShow(Ask a, int index)
        {
            if (a == null || a.list == null || a.list.Length == 0) return;
            // The index is clamped into the list, so out-of-range requests land on the first or
            // last question. Each showing resets picked and revealed, which re-enables answering.
            a.index = Mathf.Clamp(index, 0, a.list.Length - 1);
            a.picked = -1;
            a.revealed = false;
            MoleContent.Quiz quiz = a.list[a.index];
            SetText(a.q, quiz.q);
            SetText(a.count, MoleContent.Bn(a.index + 1) + "/" + MoleContent.Bn(a.list.Length));
            for (int i = 0; i < a.pills.Count; i++)
            {
                Pill pill = a.pills[i];
                bool used = i < quiz.opts.Length;
                pill.button.gameObject.SetActive(used);
                if (used)
                {
                    SetPillText(pill, quiz.opts[i]);
                    SetPillOn(pill, false);
                    SetPillDisabled(pill, false);
                }
            }
            // The next button stays hidden until an answer is revealed, and the feedback note is
            // cleared.
            if (a.next != null) a.next.button.gameObject.SetActive(false);
            Note(a.msg, "", 0);
        }

        void AskPick(Ask a, int i)
        {
            // Once revealed, further clicks are ignored, so only the first pick on a question can
            // add to solved.
            if (a == null || a.revealed) return;
            MoleContent.Quiz quiz = a.list[a.index];
            a.picked = i;
            a.revealed = true;
            bool right = i == quiz.ok;
            if (right) a.solved++;
            // Only the correct option and the picked one stay lit, and every other option is
            // disabled. The correct fill is assigned last, so it shows CRight; a wrong pick shows
            // CWrong.
            for (int j = 0; j < quiz.opts.Length && j < a.pills.Count; j++)
            {
                Pill pill = a.pills[j];
                SetPillOn(pill, j == quiz.ok || j == i);
                SetPillDisabled(pill, j != quiz.ok && j != i);
                if (j == i && !right) pill.fill.color = CWrong;
                if (j == quiz.ok) pill.fill.color = CRight;
            }
            Note(a.msg, (right ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> সঠিক উত্তর: <b>" + quiz.opts[quiz.ok] + "</b>। ") + quiz.why, right ? 1 : 2);
            if (a.next != null)
            {
                a.next.button.gameObject.SetActive(true);
                // On the last question, the button switches to its restart label, because AskNext
                // wraps to question 0 from there.
                SetPillText(a.next, a.index < a.list.Length - 1 ? "পরের প্রশ্ন →" : "আবার শুরু");
            }
            if (right)
            {
                Burst(Vector3.up * 1.2f, CPink, 26, 2.4f, 0.28f, 0.8f);
                // Celebrates only when the last question is answered right and every question in
                // this pass was solved. With 5 questions, solved must reach 5 at index 4.
                if (a.index == a.list.Length - 1 && a.solved == a.list.Length)
                    Celebrate(Vector3.zero);
            }
            // Completion is recorded under the quiz key plus the question index, so each question
            // counts once per key. The callback receives the index and whether the answer was
            // right.
            Done(a.key + a.index.ToString());
            a.onAnswer?.Invoke(a.index, right);
            UpdateBadge();
        }

        void AskNext(Ask a)
        {
            if (a == null) return;
            // Moving past the last question resets solved and starts over, so the full-score
            // celebration needs another complete correct pass.
            if (a.index >= a.list.Length - 1)
            {
                a.solved = 0;
                AskShow(a, 0);
            }
            else
            {
                AskShow(a, a.index + 1);
            }
            UpdateBadge();
        }

        /// <summary>
        /// Restarts from the first question from any point, discarding the running score.
        /// </summary>
        void AskReset(Ask a)
        {
            if (a == null) return;
            a.solved = 0;
            AskShow(a, 0);
        }

        /// <summary>
        /// Returns false when the card is missing or inactive, so the caller can look for a hint
        /// elsewhere. After a reveal, the hint targets the next button under a key with an added
        /// "n". Before a reveal, it targets the container that holds the answer pills.
        /// </summary>
        bool AskGuide(Ask a)
        {
            if (a == null || !a.card || !a.card.gameObject.activeInHierarchy) return false;
            if (a.revealed)
                Hint(a.key + "n" + a.index.ToString(), new Pill[] { a.next }, Array.Empty<RectTransform>());
            else
                Hint(a.key + a.index.ToString(), null, new RectTransform[] { (RectTransform)a.pills[0].button.transform.parent });
            return true;
        }
    }
}
