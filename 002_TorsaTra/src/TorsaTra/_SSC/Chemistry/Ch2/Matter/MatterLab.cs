/*
 * Holds this part of MatterLab: the state fields for each bench, the atom and polyatomic-ion model
 * builders, a multiple-choice quiz card, table rows and simple tinted 3D bench parts. Atom builds
 * a ball and a symbol label and registers the pair in _letters, and PlaceLetters later walks that
 * list to move each label toward the camera. RadGroup asks RadAtoms for element, position and bond
 * lists, then turns them into Atom and Bond objects. A quiz runs MakeAsk, then AskShow, AskPick
 * and AskNext, all sharing one Ask object's index, pick, revealed flag and solved count.
 * ExecuteAlways makes the component run in edit mode too, and DefaultExecutionOrder(1000) runs it
 * after scripts with the default order.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    // ============================================================================
    //  Chemistry Chapter 2 · “Fundamentals of Matter” · Criterion 2
    //
    //  Each part gets its own “bench”, built at runtime from shared primitives.
    // ============================================================================
    [ExecuteAlways]
    [DefaultExecutionOrder(1000)]
    public partial class MatterLab : MonoBehaviour
    {
        // Inspector: which part to build.
        [Header("Part")]
        [Tooltip("Index into MatterContent.PartObjects")]
        [Range(0, 9)]
        public int part = 0;

        [SerializeField]
        TMP_FontAsset banglaFont;

        // ---- Build version of the saved scene objects, compared with BuildVersion.
        [SerializeField, HideInInspector] int buildVersion = 0;
        const int BuildVersion = 1;

        bool _upgrade;
        /// <summary>
        /// NonSerialized keeps this flag out of the saved scene, so it starts false again whenever
        /// the component is deserialized, unlike buildVersion above.
        /// </summary>
        [NonSerialized] bool _built;

        Camera _cam;
        Transform _stage, _view, _sky;
        int _tab;
        bool _paused;
        float _flashT, _lift;
        int _fitFrames;
        Vector2 _lastScreen;
        Vector2 _downPos;
        bool _down;

        Topic[] _table;

        // ------------------------------------------------------------ build state
        const string StageName = "Matter Stage";
        const string UiName = "Matter UI";
        const string SkyName = "Matter Sky";

        // Bangla font asset path.
        const string SutomFontPath =
            "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        RectTransform _uiRoot, _mid;
        ScrollRect _sideScroll, _inputScroll;
        TextMeshProUGUI _badge, _flash, _tip, _hint;
        RectTransform _titleBlock;
        TextMeshProUGUI _titleLine, _resultLine, _tagLine;

        bool _fresh, _sceneChanged;
        int _layer;

        // shared rendering helpers
        MaterialPropertyBlock _mpb;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;

        // ------------------------------------------------------------- tube bench
        const float TubeHalf = 3.2f;
        const float TubeR = 0.34f;
        Transform _ctRoot, _ctRing;
        MeshRenderer _ctRingR, _ctRingGlow;
        TextMeshPro _ctTitle;
        List<Pill> _ctGuess;
        Pill _ctGo, _ctAgain;
        SwitchRow _ctHeat;
        TextMeshProUGUI _ctMsg, _ctRead;
        RectTransform _ctAskWrap;
        Ask _ctAsk;
        float _ctMeetT;
        bool _ctHot, _ctMet;

        // ------------------------------------------------------------ effects
        const int SparkCount = 220;
        Transform _sparkRoot, _confettiRoot;
        int _sparkNext;
        UnityEngine.Material _pMat, _nMat;
        TextMeshPro _result3D;
        RectTransform _gTag;
        TextMeshProUGUI _gTagText;

        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch2/States of Matter/Generated";

        // ------------------------------------------------------------ heating curve
        const float GraphX0 = 0.4f, GraphX1 = 4.1f, GraphY0 = -1.7f, GraphY1 = 1.9f;
        Transform _lhRoot;
        BeakerKit _lhBeaker;
        ThermoKit _lhThermo;
        BurnerKit _lhBurner;
        LineRenderer _lhCurve;
        Transform _lhDot;
        TextMeshPro _lhTitle;
        SwitchRow _lhFire;
        Slider _lhSlider;
        TextMeshProUGUI _lhPowText, _lhMsg, _lhHeat;
        Meter _lhIceM, _lhWaterM, _lhSteamM;
        Ask _lhAsk;
        float _lhQ;
        bool _lhOn;

        // ------------------------------------------------------------ particles
        const int PtCount = 48;
        Transform _ptRoot;
        ThermoKit _ptThermo;
        BurnerKit _ptBurner;
        TextMeshPro _ptTitle;
        Slider _ptSlider;
        TextMeshProUGUI _ptTempText;
        List<Pill> _ptJump;
        Meter _ptKe, _ptPull, _ptGap;
        Ask _ptAsk;

        // ------------------------------------------------------------ diffusion
        const float AirMass = 29f;
        Transform _dfRoot, _dfBoxRoot, _dfWall, _dfBalloonRoot;
        TextMeshPro _dfTitle;
        List<Pill> _dfModes, _dfGases;
        Slider _dfSlider;
        TextMeshProUGUI _dfTempText, _dfMsg;
        Pill _dfGo, _dfAgain;
        Meter _dfMix, _dfMeterA, _dfMeterB;
        RectTransform _dfDiffBox, _dfEffBox;
        Ask _dfAsk;
        int _dfMode;
        float _dfWallY;
        bool _dfMixShown, _dfRaceShown;

        // ------------------------------------------------------------ sublimation
        const float SubTime = 7f;
        Transform _sbRoot, _sbPuddle;
        MeshRenderer _sbPuddleR;
        BurnerKit _sbBurner;
        TextMeshPro _sbTitle;
        List<Pill> _sbPills;
        SwitchRow _sbFire;
        TextMeshProUGUI _sbMsg;
        Meter _sbProgress;
        List<List<TextMeshProUGUI>> _sbTable;
        Ask _sbAsk;
        int _sbKind;
        float _sbHeat;
        bool _sbOn, _sbNoted;

        // ================================================================ atoms ==
        static Color ElColor(string s)
        {
            // Matches the symbol exactly and is case-sensitive, so "h" or "HE" is not matched and
            // gets the default colour. Each case passes full alpha to Hex.
            switch (s)
            {
                case "H": return Hex("f1f3f5", 1f);
                case "Li": return Hex("cc5de8", 1f);
                case "Be": return Hex("94d82d", 1f);
                case "B": return Hex("ffc078", 1f);
                case "C": return Hex("5c636a", 1f);
                case "N": return Hex("4dabf7", 1f);
                case "O": return Hex("ff4d6d", 1f);
                case "F": return Hex("8ce99a", 1f);
                case "Ne": return Hex("ffc9c9", 1f);
                case "Na": return Hex("b197fc", 1f);
                case "Mg": return Hex("63e6be", 1f);
                case "Al": return Hex("c0c8d4", 1f);
                case "Si": return Hex("e0c097", 1f);
                case "P": return Hex("ffa94d", 1f);
                case "S": return Hex("ffd43b", 1f);
                case "Cl": return Hex("51cf66", 1f);
                case "Ar": return Hex("d0bfff", 1f);
                case "K": return Hex("9775fa", 1f);
                case "Ca": return Hex("dee2e6", 1f);
                case "Fe": return Hex("e8590c", 1f);
                case "Cu": return Hex("d9773a", 1f);
                case "Zn": return Hex("9fb3c8", 1f);
                case "Ag": return Hex("e9ecef", 1f);
                case "Pb": return Hex("7d8590", 1f);
                default: return Hex("adb5bd", 1f);
            }
        }

        /// <summary>
        /// Hydrogen is smallest, then F, then C, N, O and B. Every other symbol, known or not, gets
        /// 0.55. RadGroup scales these by 0.85, so H becomes 0.255.
        /// </summary>
        static float ElRad(string s)
        {
            switch (s)
            {
                case "H": return 0.3f;
                case "C":
                case "N":
                case "O":
                case "B": return 0.42f;
                case "F": return 0.4f;
                default: return 0.55f;
            }
        }

        UnityEngine.Material ElMat(string s)
        {
            var c = ElColor(s);
            // The six metals get larger first and second Lit values than other elements. The
            // emission is the element colour at 6 percent.
            bool metal = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
            // The material name is built from the symbol, so each element asks Lit for its own
            // named material.
            return Lit("atom_" + s, c, metal ? 0.74f : 0.58f, metal ? 0.5f : 0.05f, c * 0.06f);
        }

        UnityEngine.Material BondMat => Lit("bond_dark", Hex("3a4656", 1f), 0.6f, 0.1f, Color.black);

        // A coloured ball with its element symbol; the symbol is kept facing
        // the camera by PlaceLetters.
        MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            var ball = Ball(parent, objName, r, () => ElMat(sym), keep);
            // Scale is set to the diameter 2r. PlaceLetters reads it back as lossyScale.x * 0.5 to
            // recover the radius.
            ball.transform.localScale = Vector3.one * (r * 2f);
            var c = ElColor(sym);
            // Weighted brightness of the element colour picks the label ink: pure white scores
            // 1.0, above 0.72, so it gets the dark ink, while pure blue scores 0.11 and keeps
            // white text.
            bool light = c.r * 0.3f + c.g * 0.59f + c.b * 0.11f > 0.72f;
            // Two-letter symbols use a smaller size factor so they still fit the ball. For H at r
            // = 0.255 the size is 0.255 * 9.2 ≈ 2.35.
            var label = Label(parent, sym, light ? Hex("1b2430", 1f) : Color.white,
                r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol", false);
            label.fontStyle = FontStyles.Bold;
            // This is only a start position. PlaceLetters moves the label once it runs.
            label.transform.localPosition = ball.transform.localPosition;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(label, ball.transform));
            return ball;
        }

        // Moves each symbol to the camera-facing surface of its atom and drops
        // entries whose objects are gone.
        void PlaceLetters()
        {
            var cam = Cam;
            if (!cam) return;
            var eye = cam.transform.position;
            // The loop runs backwards because entries are removed inside it. A forward loop would
            // skip the entry that slides into each removed slot.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                var label = _letters[i].Key;
                var atom = _letters[i].Value;
                // Unity's bool test is false for destroyed objects, so pairs whose label or atom
                // was destroyed are pruned here.
                if (!label || !atom) { _letters.RemoveAt(i); continue; }
                // Hidden labels keep their entry but are not moved until they are active again.
                if (!label.gameObject.activeInHierarchy) continue;
                var p = atom.position;
                float r = atom.lossyScale.x * 0.5f;
                // The label sits 1.15 radii from the atom centre along the line to the camera,
                // just outside the ball's surface. With a world radius of 0.5 that is 0.575. If
                // the camera is at the centre, the normalized vector is zero and the label stays
                // at the centre.
                label.transform.position = p + (eye - p).normalized * (r * 1.15f);
            }
        }

        Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick, bool keep = false)
        {
            // The bond starts at unit scale, and Rod is then given the two endpoints and the
            // thickness.
            var m = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one, keep);
            Rod(m.transform, a, b, thick);
            return m.transform;
        }

        // -------------------------------- reusable structure library (model kit)
        static void RadAtoms(string key, List<string> el, List<Vector3> pos, List<Vector2Int> bonds)
        {
            // Atom indices are the order of A calls, and B refers to those indices, so the A calls
            // in each case must stay in their order.
            void A(string s, Vector3 p) { el.Add(s); pos.Add(p); }
            void B(int a, int b) { bonds.Add(new Vector2Int(a, b)); }

            // A single loop variable shared by the switch cases below.
            int i;

            // one centred atom with its ligands, each bonded to the centre.
            void CentralStar(string central, Vector3[] dirs, float scale, string ligand)
            {
                A(central, Vector3.zero);
                for (int k = 0; k < dirs.Length; k++) A(ligand, dirs[k] * scale);
                for (int k = 1; k <= dirs.Length; k++) B(0, k);
            }

            switch (key)
            {
                case "NH4": CentralStar("N", T4, 1f, "H"); break;
                case "PH4": CentralStar("P", T4, 1.30f, "H"); break;
                case "CO3": CentralStar("C", PL3, 1.25f, "O"); break;
                // three O, the first carrying the H.
                case "HCO3":
                    A("C", Vector3.zero);
                    for (i = 0; i < PL3.Length; i++) A("O", PL3[i] * 1.25f);
                    A("H", new Vector3(2.15f, 0f, 0f));
                    for (i = 1; i <= 3; i++) B(0, i);
                    B(1, 4);
                    break;
                case "SO4":
                case "PO4":
                    // S uses a bond scale of 1.45 and P uses 1.50.
                    CentralStar(key == "SO4" ? "S" : "P", T4, key == "SO4" ? 1.45f : 1.50f, "O");
                    break;
                // four O, the first carrying the H.
                case "HSO4":
                    A("S", Vector3.zero);
                    for (i = 0; i < T4.Length; i++) A("O", T4[i] * 1.45f);
                    A("H", T4[0] * 2.35f);
                    for (i = 1; i <= 4; i++) B(0, i);
                    B(1, 5);
                    break;
                case "SO3":
                    A("S", Vector3.zero);
                    for (i = 0; i < PYR.Length; i++) A("O", PYR[i] * 1.45f);
                    for (i = 1; i <= 3; i++) B(0, i);
                    break;
                case "NO3":
                    A("N", Vector3.zero);
                    for (i = 0; i < PL3.Length; i++) A("O", PL3[i] * 1.20f);
                    for (int k = 1; k <= 3; k++) B(0, k);
                    break;
                // bent: two equal N–O bonds
                case "NO2":
                    A("N", Vector3.zero);
                    A("O", new Vector3(1.05f, -0.60f, 0f));
                    A("O", new Vector3(-1.05f, -0.60f, 0f));
                    B(0, 1);
                    B(0, 2);
                    break;
                // Any key not listed above, including a misspelt one, builds this two-atom model.
                default:  // OH^-: O central, H off at +x
                    A("O", Vector3.zero);
                    A("H", new Vector3(0.95f, 0f, 0f));
                    B(0, 1);
                    break;
            }
        }

        // A compact polyatomic group built from RadAtoms: every atom and bond is
        // its own object, and a charged group can carry a coloured aura and glow
        // (positive and negative tints, stronger for a larger charge).
        RadModel RadGroup(Transform parent, string key, int q, bool aura)
        {
            var m = new RadModel { root = Node(key, parent, false).transform };

            var el = new List<string>();
            var pos = new List<Vector3>();
            var bonds = new List<Vector2Int>();
            RadAtoms(key, el, pos, bonds);

            for (int i = 0; i < el.Count; i++)
            {
                // Objects are named by symbol and a 1-based index, for example "O 2". Atom radius
                // is ElRad * 0.85.
                var at = Atom(m.root, el[i] + " " + (i + 1), el[i], ElRad(el[i]) * 0.85f);
                at.transform.localPosition = pos[i];
                m.atoms.Add(at.transform);
                // home keeps each atom's build position at the same index as atoms.
                m.home.Add(pos[i]);
            }
            // Each Vector2Int indexes pos by x and y, and every bond uses thickness 0.12.
            foreach (var b in bonds) m.bonds.Add(Bond(m.root, pos[b.x], pos[b.y], 0.12f));

            float ext = 0f;
            foreach (var p in pos) ext = Mathf.Max(ext, p.magnitude);
            // ext is the farthest atom centre plus 0.55. That margin exceeds the largest scaled
            // atom radius of 0.55 * 0.85 ≈ 0.47. For NO2 it is about 1.21 + 0.55 ≈ 1.76.
            m.ext = ext + 0.55f;

            // Without an aura, m.aura and m.glow are never assigned here.
            if (!aura) return m;

            // Only q > 0 takes the positive tint, so q = 0 takes CNeg with strength a = 0.
            var col = q > 0 ? CPos : CNeg;
            int a = Mathf.Abs(q);
            m.aura = Ball(m.root, "Aura", m.ext,
                () => Glass("aura_" + (q > 0 ? "pos" : "neg") + a, new Color(col.r, col.g, col.b, 0.07f + 0.04f * a), 0.9f, col * (0.15f + 0.05f * a)), false);
            // The glow spans 2.6 ext. Its alpha for |q| = 2 is 0.25 + 0.16 = 0.41.
            m.glow = Glow(m.root, new Color(col.r, col.g, col.b, 0.25f + 0.08f * a), m.ext * 2.6f, "Aura Glow", false);
            return m;
        }

        // ---------------------------------------------------------------- helpers
        static int Gcd(int a, int b) => b == 0 ? a : Gcd(b, a % b);

        // =============================================================== quiz ==
        // Standalone multiple-choice quiz. Each question shows as many answer
        // pills as it has options and gives a ✓ / ✗ + explanation as soon as
        // the student picks one.
        Ask MakeAsk(Transform parent, string objName, MatterContent.Quiz[] list,
                    System.Action<int, bool> onAnswer = null)
        {
            // key, the object name, prefixes the progress keys passed to Done and Hint.
            var a = new Ask { list = list, onAnswer = onAnswer, key = objName };
            a.card = Card(parent, objName, CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            var head = HBox(a.card, 8f, TextAnchor.MiddleLeft, "Ask Header");
            var eyebrow = Txt(head, "প্রশ্ন", 14f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) Flex(eyebrow.gameObject, 1f);
            a.count = Txt(head, "", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");
            a.q = InfoText(a.card, "", 16f, CInk, "Question");

            int maxOpts = 0;
            // Pills are sized for the question with the most options, so one set serves the whole
            // list and AskShow hides the extras. An empty list creates no pills.
            foreach (var q in list) maxOpts = Mathf.Max(maxOpts, q.opts.Length);

            // Vertical stack of pills (one per answer), so long labels wrap
            // inside the card instead of clipping at its right edge.
            var ansCol = VBox(a.card, 6f, "Answers");
            for (int i = 0; i < maxOpts; i++)
            {
                // The copy gives each pill's lambda its own index. Capturing i would hand every
                // pill the loop's final value.
                int k = i;
                var p = MakePill(ansCol, "", 1, () => AskPick(a, k), 16f);
                WidePill(p);
                a.pills.Add(p);
            }
            a.next = MakePill(a.card, "পরের প্রশ্ন →", 0, () => AskNext(a), 16f);
            NoteCard(parent, out a.msg);
            _asks.Add(a);
            // The first question shows at once, with the next pill hidden until an answer is
            // picked.
            AskShow(a, 0);
            return a;
        }

        // Force a pill to be a "wide" answer-bar pill: left-aligned content,
        // label flexes to fill the card width and wraps so longer copy
        // doesn't push past the right edge.
        static void WidePill(Pill p)
        {
            if (p == null || !p.label) return;
            p.label.textWrappingMode = TextWrappingModes.Normal;
            p.label.alignment = TextAlignmentOptions.MidlineLeft;
            Flex(p.label.gameObject, 1f);
            // Alignment is changed only if the pill's button carries a HorizontalLayoutGroup.
            var hlg = p.button.GetComponent<HorizontalLayoutGroup>();
            if (hlg) hlg.childAlignment = TextAnchor.MiddleLeft;
        }

        void AskShow(Ask a, int index)
        {
            // A null or empty list leaves the card as it is.
            if (a == null || a.list == null || a.list.Length == 0) return;
            // Out-of-range indexes are clamped, so index 7 in a 5-question list shows the last
            // question.
            a.index = Mathf.Clamp(index, 0, a.list.Length - 1);
            a.picked = -1;
            // Clearing revealed lets AskPick accept exactly one pick for this question.
            a.revealed = false;
            var q = a.list[a.index];
            SetText(a.q, q.q);
            // The counter is the 1-based position over the total, with both numbers passed through
            // MatterContent.Bn.
            SetText(a.count, MatterContent.Bn(a.index + 1) + "/" + MatterContent.Bn(a.list.Length));
            for (int i = 0; i < a.pills.Count; i++)
            {
                var p = a.pills[i];
                // Pills past this question's option count are hidden. The rest get fresh text and
                // are enabled and switched off.
                bool show = i < q.opts.Length;
                p.button.gameObject.SetActive(show);
                if (show)
                {
                    SetPillText(p, q.opts[i]);
                    SetPillOn(p, false);
                    SetPillDisabled(p, false);
                }
            }
            if (a.next != null) a.next.button.gameObject.SetActive(false);
            Note(a.msg, "", 0);
        }

        void AskPick(Ask a, int i)
        {
            // Once revealed, further taps are ignored until AskShow resets the question.
            if (a == null || a.revealed) return;
            var q = a.list[a.index];
            a.picked = i;
            a.revealed = true;
            bool good = i == q.ok;
            // Only one pick per question counts, so solved can reach at most the list length in
            // one run.
            if (good) a.solved++;
            for (int k = 0; k < q.opts.Length && k < a.pills.Count; k++)
            {
                var p = a.pills[k];
                // Only the correct pill and the picked pill stay on. Every other pill is disabled.
                SetPillOn(p, k == q.ok || k == i);
                SetPillDisabled(p, k != q.ok && k != i);
                if (k == i && !good) p.fill.color = CWrong;
                // The correct colour is set after the wrong colour, so a right pick ends up
                // CRight.
                if (k == q.ok) p.fill.color = CRight;
            }
            // A wrong answer names the correct option before the explanation. The last argument is
            // 1 for correct and 2 for wrong.
            Note(a.msg, (good ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> সঠিক উত্তর: <b>" + q.opts[q.ok] + "</b>। ") + q.why,
                good ? 1 : 2);
            if (a.next != null)
            {
                a.next.button.gameObject.SetActive(true);
                // On the last question the next pill turns into a restart, which AskNext handles.
                SetPillText(a.next, a.index < a.list.Length - 1 ? "পরের প্রশ্ন →" : "আবার শুরু");
            }
            if (good)
            {
                Burst(Vector3.up * 1.2f, CPink, 26, 2.4f, 0.28f, 0.8f);
                // The celebration fires only on the last question, and only when every question in
                // this run was answered correctly.
                if (a.index == a.list.Length - 1 && a.solved == a.list.Length) Celebrate(Vector3.zero);
            }
            // The progress key joins the card key and the question index, so key "X" at index 2
            // gives "X2".
            Done(a.key + a.index.ToString());
            a.onAnswer?.Invoke(a.index, good);
            UpdateBadge();
        }

        void AskNext(Ask a)
        {
            if (a == null) return;
            // Moving on from the last question zeroes solved, so a new run can celebrate again.
            if (a.index >= a.list.Length - 1) { a.solved = 0; AskShow(a, 0); }
            else AskShow(a, a.index + 1);
            UpdateBadge();
        }

        void AskReset(Ask a)
        {
            if (a == null) return;
            // This clears solved as well as the index, unlike AskShow alone.
            a.solved = 0;
            AskShow(a, 0);
        }

        // Lets a question run its own tutorial: it points at the answer pills
        // until one is picked, then at the "next" pill.
        // Returns false when this question's card isn't visible.
        bool AskGuide(Ask a)
        {
            if (a == null || !a.card || !a.card.gameObject.activeInHierarchy) return false;
            // Before a pick, the hint points at the answer column (the first pill's parent) under
            // key + index. After a pick it points at the next pill under key + "n" + index.
            if (a.revealed) Hint(a.key + "n" + a.index, new[] { a.next });
            else Hint(a.key + a.index, null, (RectTransform)a.pills[0].button.transform.parent);
            return true;
        }

        // ============================================================== UI rows ==
        // A generic data row for the tables. `cells` populates cell labels
        // left→right and the optional `click` delegate wires the row to a button.
        void GridRow(Transform parent, string[] cells, bool header, UnityEngine.Events.UnityAction click,
                     out List<TextMeshProUGUI> list, out Image bg, float firstFlex = 1.6f)
        {
            var row = UiRect(header ? "Header" : "Row", parent, true);
            bool fresh = _fresh;
            bg = Get<Image>(row.gameObject);
            // Styling happens only when _fresh is set. Otherwise the row's image, layout and
            // button colours are not reassigned here, though the listener and cells are still
            // added.
            if (fresh)
            {
                // The Round sprite has real transparent corners, so the row
                // draws with rounded ends.
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.5555556f;
                bg.color = header ? new Color(0, 0, 0, 0) : new Color(1, 1, 1, 0.03f);
                // Only clickable rows catch raycasts, so plain rows do not block clicks to what
                // lies behind them.
                bg.raycastTarget = click != null;
                var h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(6, 6, 6, 6);
                h.spacing = 4;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = false;
            }
            if (click != null)
            {
                var b = Get<Button>(row.gameObject);
                if (fresh)
                {
                    b.targetGraphic = bg;
                    b.navigation = new Navigation { mode = Navigation.Mode.None };
                    var col = b.colors;
                    col.highlightedColor = new Color(1.3f, 1.3f, 1.4f);
                    // A highlight tint above 1, scaled by a multiplier of 1.5, brightens the row
                    // under the pointer.
                    col.colorMultiplier = 1.5f;
                    b.colors = col;
                }
                // The listener is added even when _fresh is false.
                b.onClick.AddListener(click);
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // Headers use size 13 in muted bold, first cells 15 in white bold, and the other
                // cells 14 in stage ink.
                var t = Txt(row, cells[i], header ? 13 : (i == 0 ? 15 : 14),
                    header ? CMuted : (i == 0 ? Color.white : CStageInk),
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal,
                    TextAlignmentOptions.Midline, "Cell");
                if (fresh)
                {
                    t.lineSpacing = 0f;
                    // The first cell gets weight firstFlex (1.6 by default) against 1 for each
                    // other cell.
                    Flex(t.gameObject, i == 0 ? firstFlex : 1f);
                }
                list.Add(t);
            }
        }

        // Builds a titled table from a header array + row arrays; the first
        // column gets a wider flex. Returns the cell labels per row so a
        // caller can recolour rows later.
        List<List<TextMeshProUGUI>> Table(Transform parent, string objName, string title,
                                          string[] head, string[][] rows, float firstFlex = 1.6f)
        {
            var block = Block(parent, objName, title);
            List<List<TextMeshProUGUI>> list;
            // The header labels are discarded, so the returned list holds only body rows and
            // list[r][c] matches rows[r][c].
            GridRow(block, head, true, null, out var heads, out _, firstFlex);
            list = new List<List<TextMeshProUGUI>>();
            foreach (var r in rows) { GridRow(block, r, false, null, out var cs, out _, firstFlex); list.Add(cs); }
            return list;
        }

        // ============================================================= lab bench ==
        // Shared bench materials for the parts assembled in code from the
        // shared primitives.
        UnityEngine.Material SolidMat => Lit("bench_solid", Color.white, 0.55f, 0.05f, Color.black);
        UnityEngine.Material MetalMat => Lit("bench_metal", Color.white, 0.80f, 0.85f, Color.black);
        UnityEngine.Material GlassMat => Glass("bench_glass", CGlassTint, 0.95f, Color.black);
        UnityEngine.Material LiquidMat => Glass("bench_liquid", CWater, 0.90f, Color.black);
        UnityEngine.Material GlowMat => Unlit("bench_glow", Color.white, true, GlowTex, true);

        // A bench part on the stage: a mesh with the given material, placed,
        // scaled and tinted (optionally emissive).
        MeshRenderer Part3D(Transform parent, string objName, Mesh mesh, UnityEngine.Material mat,
                            Vector3 pos, Vector3 scale, Color c, Color emission = default)
        {
            var m = MeshObj(parent, objName, mesh, mat, scale, false);
            m.transform.localPosition = pos;
            // Scale is set again here after MeshObj, so the part's size is always the given scale.
            m.transform.localScale = scale;
            // Emission defaults to a zero colour when none is passed.
            Tint(m, c, emission);
            return m;
        }

        // common composite parts
        MeshRenderer Box(Transform parent, string objName, Vector3 pos, Vector3 size,
                         Color c, Color emission = default)
            => Part3D(parent, objName, BoxMesh, SolidMat, pos, size, c, emission);

        // Cylinder of the given radius and height at `pos`.
        MeshRenderer Cyl(Transform parent, string objName, Vector3 pos, float radius,
                         float height, Color c, Color emission = default)
            => Part3D(parent, objName, CylMesh, SolidMat, pos,
                new Vector3(radius * 2f, height, radius * 2f), c, emission);

        /// <summary>
        /// A uniform scale of twice the radius, matching the scale Atom gives its balls.
        /// </summary>
        MeshRenderer Orb(Transform parent, string objName, Vector3 pos, float radius,
                         Color c, Color emission = default)
            => Part3D(parent, objName, SphereMesh, SolidMat, pos,
                Vector3.one * radius * 2f, c, emission);
    }
}
