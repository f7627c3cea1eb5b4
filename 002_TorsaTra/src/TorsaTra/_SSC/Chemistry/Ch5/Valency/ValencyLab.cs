/*
 * Builds the atoms, bonds, radical models and particle effects for the valency lab, and steps
 * those effects. Element symbols map to colors, radii and materials. Atom builds spheres with
 * symbol labels and records each label–sphere pair so PlaceLetters can push the label toward the
 * camera. RadAtoms lays out the atoms of a radical, and RadGroup turns that layout into spheres,
 * bonds and an optional charge aura. Sparks, motes and confetti are pooled objects. Their Build
 * methods must run before Spawn, Burst or Celebrate, which only reuse what is already in the
 * pools, and their Step methods then advance them over time.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    // Chapter 5 → Valency, Radicals & Chemical Formulas

    [ExecuteAlways, DefaultExecutionOrder(1000)]
    public partial class ValencyLab : MonoBehaviour
    {
        /// <summary>
        /// Size of the spark pool. Once all 220 are in use, Spawn reuses the slot at _sparkNext
        /// even if that spark is still alive.
        /// </summary>
        private const int SparkCount = 220;
        private Transform _sparkRoot, _confettiRoot;
        /// <summary>
        /// Ring index into _sparks. It wraps modulo the pool size, so after 219 the next spawn
        /// takes slot 0.
        /// </summary>
        private int _sparkNext;
        private Material _pMat, _nMat;
        private TextMeshPro _result3D;

        private Transform _fRoot, _clu;
        private TextMeshPro _balLabel;
        private int _fMode;
        private int _rvi;
        private bool _rvRev;
        private Pill _fm0, _fm1;
        private GameObject _fBuildRoot, _fRevRoot;
        private List<Pill> _posPills, _negPills, _rvPills, _rvOpts;
        private TextMeshProUGUI _fQ, _fPrev, _fMsg, _fStepsText, _rvQ, _rvMsg;
        private Stepper _stA, _stB;
        private RectTransform _fSteps, _gTag;
        private TextMeshProUGUI _gTagText;
        private Pill _rNh4, _fCheck, _fShow;

        private Transform _hRoot, _hGrp;
        private TextMeshPro _hFormula, _hResult;
        private int _yStage, _yAtt;
        private float _yFinishT;
        private const string GenFolder =
            "Assets/TorsaTra/_SSC/Chemistry/Ch5/Valency Radicals Chemical Formulas/Generated";
        private List<Pill> _yOpts;
        private TextMeshProUGUI _yQ, _yMsg;
        private Pill _yGo;
        private Meter _mMax, _mAct, _mLat;

        private bool _fresh;
        private bool _sceneChanged;
        private int _layer;
        private MaterialPropertyBlock _mpb;
        private Mesh _starMesh;
        private Color32[] _starCols;
        private float[] _starPhase, _starSpeed, _starBase;

        private Transform _rRoot, _rProton;
        private TextMeshPro _rLabel;
        private bool _rRev;
        private List<Pill> _rPills, _rOpts;
        private TextMeshProUGUI _rQ, _rMsg;

        private Transform _shRoot, _shAtom, _shNucGlow;
        private MeshRenderer _shNuc;
        private TextMeshPro _shName;
        private TextMeshPro _shTag;
        private int _shAns, _shAns2;
        private int _shMode, _ghostFrom, _ghostShell;
        private bool _shRev, _shRev2;
        private List<Pill> _zPills, _v1Pills, _v2Pills;
        private TextMeshProUGUI _v1Q, _v2Q, _v1Msg, _v2Msg;
        private RectTransform _v2Card;
        private RectTransform _uiRoot, _mid;
        private UnityEngine.UI.ScrollRect _sideScroll, _inputScroll;
        private TextMeshProUGUI _badge, _flash, _tip, _hint;
        private RectTransform _titleBlock;
        private TextMeshProUGUI _titleLine;
        private TextMeshProUGUI _resultLine;
        private TextMeshProUGUI _tagLine;
        private const string StageName = "Valency Stage";
        private const string UiName = "Valency UI";
        private const string SkyName = "Valency Sky";
        private const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        private const int TabCount = 4;

        [Header("Part"), Tooltip("0 যোজ্যতা ইলেকট্রন, 1 যোজনী, 2 যৌগমূলক, 3 রাসায়নিক সংকেত"), Range(0, 3)]
        public int part;
        [SerializeField] private TMP_FontAsset banglaFont;
        [SerializeField, HideInInspector] private int buildVersion;
        private const int BuildVersion = 4;
        private bool _upgrade;
        /// <summary>
        /// Kept out of serialization, so it is false again after a domain reload or scene load.
        /// </summary>
        [NonSerialized] private bool _built;

        private Camera _cam;
        private Transform _stage, _view, _sky;
        private int _tab;
        private bool _paused;
        private float _flashT, _lift;
        private int _fitFrames;
        private Vector2 _lastScreen;
        private Vector2 _downPos;
        private bool _down;

        /// <summary>
        /// Maps an element symbol to a fixed hex color. Any symbol not listed, including unexpected
        /// casing, falls to the default color.
        /// </summary>
        private static Color ElColor(string s)
        {
            switch (s)
            {
                case "H": return Hex("f1f3f5");
                case "Li": return Hex("cc5de8");
                case "Be": return Hex("94d82d");
                case "B": return Hex("ffc078");
                case "C": return Hex("5c636a");
                case "N": return Hex("4dabf7");
                case "O": return Hex("ff4d6d");
                case "F": return Hex("8ce99a");
                case "Ne": return Hex("ffc9c9");
                case "Na": return Hex("b197fc");
                case "Mg": return Hex("63e6be");
                case "Al": return Hex("c0c8d4");
                case "Si": return Hex("e0c097");
                case "P": return Hex("ffa94d");
                case "S": return Hex("ffd43b");
                case "Cl": return Hex("51cf66");
                case "Ar": return Hex("d0bfff");
                case "K": return Hex("9775fa");
                case "Ca": return Hex("dee2e6");
                case "Fe": return Hex("e8590c");
                case "Cu": return Hex("d9773a");
                case "Zn": return Hex("9fb3c8");
                case "Ag": return Hex("e9ecef");
                case "Pb": return Hex("7d8590");
                default: return Hex("adb5bd");
            }
        }
        /// <summary>
        /// Sphere radius by symbol: H 0.30, C/N/O/B 0.42, F 0.40, and every other symbol 0.55.
        /// </summary>
        private static float ElRad(string s)
        {
            switch (s)
            {
                case "H": return 0.30f;
                case "C": case "N": case "O": case "B": return 0.42f;
                case "F": return 0.40f;
                default: return 0.55f;
            }
        }
        /// <summary>
        /// The six listed metals get larger values for Lit's third and fourth arguments (0.74/0.50
        /// instead of 0.58/0.05). The last argument is the element color scaled to 6%.
        /// </summary>
        private Material ElMat(string s)
        {
            Color c = ElColor(s);
            bool metal = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
            return Lit("atom_" + s, c, metal ? 0.74f : 0.58f, metal ? 0.50f : 0.05f, c * 0.06f);
        }
        /// <summary>
        /// One dark material shared by every bond, requested from Lit under the name "bond_dark".
        /// </summary>
        private Material BondMat { get { return Lit("bond_dark", Hex("3a4656"), 0.6f, 0.1f, Color.black); } }

        // -- পরমাণু / বন্ধন --------------------------------------------------------
        private MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            // The sphere is scaled to diameter r*2, so r acts as the radius in parent units.
            // PlaceLetters relies on this when it reads lossyScale.x * 0.5.
            MeshRenderer r_ = Ball(parent, objName, r, () => ElMat(sym), keep);
            r_.transform.localScale = Vector3.one * (r * 2f);
            Color c = ElColor(sym);
            // Luminance check with 0.30/0.59/0.11 weights. Pure white scores 1.0, above 0.72, so
            // it gets the dark label; pure red scores 0.30 and gets a white label.
            bool lightAtom = c.r * 0.30f + c.g * 0.59f + c.b * 0.11f > 0.72f;
            // Font size scales with radius, and two-letter symbols are smaller so they fit. At r =
            // 0.30 a one-letter symbol gets 2.76 and a two-letter one 2.34.
            TextMeshPro t = Label(parent, sym, lightAtom ? Hex("1b2430") : Color.white,
                r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol", false);
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = r_.transform.localPosition;
            // Registered so PlaceLetters can keep this label on the camera-facing side of its
            // sphere.
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, r_.transform));
            return r_;
        }

        /// <summary>
        /// Puts each label at 1.15 sphere radii from the center, toward the camera, so it sits just
        /// outside the surface. The loop runs backward so RemoveAt on destroyed entries does not
        /// skip the next one. Inactive labels stay in the list but are not moved.
        /// </summary>
        private void PlaceLetters()
        {
            Camera cam = Cam;
            if (!cam) return;
            Vector3 camPos = cam.transform.position;
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TextMeshPro t = _letters[i].Key;
                Transform host = _letters[i].Value;
                if (!t || !host) { _letters.RemoveAt(i); continue; }
                if (!t.gameObject.activeInHierarchy) continue;
                Vector3 p = host.position;
                float r = host.lossyScale.x * 0.5f;
                t.transform.position = p + (camPos - p).normalized * (r * 1.15f);
            }
        }

        /// <summary>
        /// Adds a cylinder and lets Rod stretch it from a to b with the given thickness. The
        /// transform is returned so the caller can keep it.
        /// </summary>
        private Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick, bool keep = false)
        {
            MeshRenderer m = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one, keep);
            Rod(m.transform, a, b, thick);
            return m.transform;
        }

        /// <summary>
        /// Fills three parallel lists. Index 0 is always the central atom, and each bond is a pair
        /// of indices into el/pos. The direction sets T4, PL3 and PYR are scaled per radical to set
        /// bond lengths. Any key not matched, not only "OH", becomes an O–H pair.
        /// </summary>
        private static void RadAtoms(string key, List<string> el, List<Vector3> pos, List<Vector2Int> bonds)
        {
            void add(string s, Vector3 p) { el.Add(s); pos.Add(p); }
            void conn(int a, int b) { bonds.Add(new Vector2Int(a, b)); }
            switch (key)
            {
                case "NH4":
                    add("N", Vector3.zero);
                    for (int i = 0; i < T4.Length; i++) { add("H", T4[i]); }
                    for (int i = 1; i <= 4; i++) { conn(0, i); }
                    break;
                case "PH4":
                    add("P", Vector3.zero);
                    for (int i = 0; i < T4.Length; i++) { add("H", T4[i] * 1.30f); }
                    for (int i = 1; i <= 4; i++) { conn(0, i); }
                    break;
                case "CO3":
                    add("C", Vector3.zero);
                    for (int i = 0; i < PL3.Length; i++) { add("O", PL3[i] * 1.25f); }
                    for (int i = 1; i <= 3; i++) { conn(0, i); }
                    break;
                case "HCO3":
                    add("C", Vector3.zero);
                    for (int i = 0; i < PL3.Length; i++) { add("O", PL3[i] * 1.25f); }
                    for (int i = 1; i <= 3; i++) { conn(0, i); }
                    add("H", new Vector3(2.15f, 0f, 0f));
                    // The H was added at index 4 and is bonded to the first oxygen, index 1.
                    conn(1, 4);
                    break;
                case "SO4":
                case "PO4":
                    // SO4 and PO4 share the same tetrahedral layout. They differ only in the
                    // central atom and the O distance, 1.45 versus 1.5.
                    add(key == "SO4" ? "S" : "P", Vector3.zero);
                    for (int i = 0; i < T4.Length; i++) { add("O", T4[i] * (key == "SO4" ? 1.45f : 1.5f)); }
                    for (int i = 1; i <= 4; i++) { conn(0, i); }
                    break;
                case "HSO4":
                    add("S", Vector3.zero);
                    for (int i = 0; i < T4.Length; i++) { add("O", T4[i] * 1.45f); }
                    add("H", T4[0] * 2.35f);   // -OH শাখা
                    for (int i = 1; i <= 4; i++) { conn(0, i); }
                    // The H at index 5 bonds to the oxygen at index 1. That oxygen lies along
                    // T4[0] at 1.45, so the H at 2.35 continues the same direction past it.
                    conn(1, 5);
                    break;
                case "SO3":
                    add("S", Vector3.zero);
                    for (int i = 0; i < PYR.Length; i++) { add("O", PYR[i] * 1.45f); }
                    for (int i = 1; i <= 3; i++) { conn(0, i); }
                    break;
                case "NO3":
                    add("N", Vector3.zero);
                    for (int i = 0; i < PL3.Length; i++) { add("O", PL3[i] * 1.2f); }
                    for (int i = 1; i <= 3; i++) { conn(0, i); }
                    break;
                case "NO2":
                    add("N", Vector3.zero);
                    add("O", new Vector3(1.05f, -0.60f, 0f));
                    add("O", new Vector3(-1.05f, -0.60f, 0f));
                    conn(0, 1); conn(0, 2);
                    break;
                // Any key not matched above, including unknown ones, falls here and becomes O–H.
                default: // OH
                    add("O", Vector3.zero);
                    add("H", new Vector3(0.95f, 0f, 0f));
                    conn(0, 1);
                    break;
            }
        }

        /// <summary>
        /// Atoms are drawn at 85% of their ElRad size and their layout positions are stored in
        /// home. Bonds are 0.12 thick. ext is the farthest atom's distance from the center plus a
        /// 0.55 margin; for OH the H sits at 0.95, so ext is 1.5.
        /// </summary>
        private RadModel RadGroup(Transform parent, string key, int q, bool aura)
        {
            RadModel m = new RadModel { root = Node(key, parent).transform };
            List<string> el = new List<string>();
            List<Vector3> pos = new List<Vector3>();
            List<Vector2Int> conns = new List<Vector2Int>();
            RadAtoms(key, el, pos, conns);
            for (int i = 0; i < el.Count; i++)
            {
                MeshRenderer r = Atom(m.root, el[i] + " " + (i + 1), el[i], ElRad(el[i]) * 0.85f);
                r.transform.localPosition = pos[i];
                m.atoms.Add(r.transform);
                m.home.Add(pos[i]);
            }
            foreach (Vector2Int c in conns) { m.bonds.Add(Bond(m.root, pos[c.x], pos[c.y], 0.12f)); }
            float ext = 0f;
            foreach (Vector3 p in pos) { ext = Mathf.Max(ext, p.magnitude); }
            m.ext = ext + 0.55f;

            // Color comes from the sign of q, and q = 0 takes the negative branch. Strength grows
            // with |q|: for q = −2 the shell alpha is 0.15, the color factor 0.25 and the glow
            // alpha 0.41. The material name holds sign and magnitude, so each charge gets its own
            // name.
            if (aura)
            {
                Color col = q > 0 ? CPos : CNeg;
                int aq = Mathf.Abs(q);
                m.aura = Ball(m.root, "Aura", m.ext, () =>
                    Glass("aura_" + (q > 0 ? "pos" : "neg") + aq,
                        new Color(col.r, col.g, col.b, 0.07f + 0.04f * aq),
                        0.9f, col * (0.15f + 0.05f * aq)));
                // The glow quad spans 2.6 times the aura radius.
                m.glow = Glow(m.root, new Color(col.r, col.g, col.b, 0.25f + 0.08f * aq), m.ext * 2.6f, "Aura Glow", false);
            }
            return m;
        }

        /// <summary>
        /// Euclid's algorithm. Gcd(12, 8) → Gcd(8, 4) → Gcd(4, 0) = 4. Gcd(0, 0) returns 0.
        /// </summary>
        private static int Gcd(int a, int b) { return b == 0 ? a : Gcd(b, a % b); }

        // -- স্পার্কল ---------------------------------------------------------
        private Material SparkMat
        {
            get
            {
                // One white unlit material shared by sparks and motes; each instance's color and
                // alpha are set through TintColor.
                return Unlit("spark_white", Color.white, true, GlowTex, true);
            }
        }

        /// <summary>
        /// Creates all 220 spark quads up front, inactive and without shadows, and registers them
        /// as billboards. Spawn does nothing until this has filled _sparks.
        /// </summary>
        private void BuildSparks()
        {
            _sparkRoot = Node("Sparks", _view).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                GameObject g = Node("Spark", _sparkRoot);
                MeshFilter mf = Get<MeshFilter>(g);
                MeshRenderer mr = Get<MeshRenderer>(g);
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                g.SetActive(false);
                _billboards.Add(g.transform);
                _sparks.Add(new Spark { t = g.transform, r = mr });
            }
        }

        /// <summary>
        /// Does nothing in edit mode or when the pool is empty. Life is floored at 0.05 so that
        /// StepSparks never divides by a zero max.
        /// </summary>
        private void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            Spark s = _sparks[_sparkNext];
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local;
            s.t.localScale = Vector3.one * size;
            s.v = vel; s.c = c; s.size = size;
            s.life = s.max = Mathf.Max(0.05f, life);
            s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        /// <summary>
        /// Emits n sparks in random directions. Each gets 40–100% of speed and 60–100% of life.
        /// </summary>
        private void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            for (int i = 0; i < n; i++)
                Spawn(local, UnityEngine.Random.onUnitSphere * (speed * UnityEngine.Random.Range(0.4f, 1f)),
                    c, size, life * UnityEngine.Random.Range(0.6f, 1f));
        }

        /// <summary>
        /// Drag is applied as drag^(dt·60), so it acts like a per-frame factor at 60 fps whatever
        /// the frame rate. With drag 0.96 and dt = 1/30 the speed is multiplied by 0.9216. A spark
        /// shrinks to 40% of its size and fades to zero alpha as its life runs out.
        /// </summary>
        private void StepSparks(float dt)
        {
            if (dt <= 0f) return;
            foreach (Spark s in _sparks)
            {
                if (s.life <= 0f) continue;
                s.life -= dt;
                // An expired spark is hidden at once and not moved again; it stays in the pool for
                // reuse.
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                float k = s.life / s.max;
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * k));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(k * glowStrength)));
            }
        }

        /// <summary>
        /// Kills and hides every spark. _sparkNext is left as it is, so the next spawn continues
        /// from the same slot.
        /// </summary>
        private void ClearSparks()
        {
            foreach (Spark s in _sparks)
            {
                s.life = 0f;
                if (s.t) s.t.gameObject.SetActive(false);
            }
        }

        // -- উজ্জ্বল কণা -----------------------------------------------------------
        private void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            // The fixed seed 17 gives the same mote layout on every build. Home points fall inside
            // ±box around center, and each mote gets its own drift amplitude, phase in 0..6.28,
            // speed, size and alpha.
            Transform host = Node("Motes", _view).transform;
            System.Random rng = new System.Random(17);
            float Rnd(float lo, float hi) { return lo + (float)rng.NextDouble() * (hi - lo); }
            for (int i = 0; i < count; i++)
            {
                GameObject g = Node("Mote", host);
                Get<MeshFilter>(g).sharedMesh = QuadMesh;
                MeshRenderer r = Get<MeshRenderer>(g);
                r.sharedMaterial = SparkMat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _billboards.Add(g.transform);
                Color c = Color.Lerp(tint, Color.white, Rnd(0f, 0.5f));
                Mote mo = new Mote
                {
                    t = g.transform, r = r, c = c,
                    home = center + new Vector3(Rnd(-box.x, box.x), Rnd(-box.y, box.y), Rnd(-box.z, box.z)),
                    amp = new Vector3(Rnd(0.2f, 0.6f), Rnd(0.2f, 0.5f), Rnd(0.2f, 0.6f)),
                    ph = Rnd(0f, 6.28f), sp = Rnd(0.15f, 0.45f),
                    size = Rnd(0.04f, 0.12f), a = Rnd(0.15f, 0.45f),
                };
                g.transform.localPosition = mo.home;
                g.transform.localScale = Vector3.one * mo.size;
                TintColor(r, new Color(c.r, c.g, c.b, mo.a * 0.5f));
                _motes.Add(mo);
            }
        }

        /// <summary>
        /// Takes absolute time rather than a delta, so each position depends only on t and motes
        /// never drift from home. Twinkle runs between 0.10 and 1.00 of the mote's alpha.
        /// </summary>
        private void StepMotes(float t)
        {
            foreach (Mote mo in _motes)
            {
                if (!mo.t) continue;
                float ph = t * mo.sp + mo.ph;
                mo.t.localPosition = mo.home + new Vector3(
                    Mathf.Sin(ph) * mo.amp.x,
                    Mathf.Sin(ph * 0.7f + 1.3f) * mo.amp.y,
                    Mathf.Cos(ph * 0.9f) * mo.amp.z);
                float tw = 0.55f + 0.45f * Mathf.Sin(ph * 3.1f);
                TintColor(mo.r, new Color(mo.c.r, mo.c.g, mo.c.b, mo.a * tw * glowStrength));
            }
        }

        /// <summary>
        /// Two persisted materials, foil and paper. Shader properties are set only if the shader
        /// has them. _Cull 0 is Unity's CullMode.Off, so both faces of the quad render, and
        /// doubleSidedGI matches that for lighting.
        /// </summary>
        private Material ConfettiPaper(bool foil)
        {
            return Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
            {
                Material p = LitBase();
                p.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(p, Color.white);
                if (p.HasProperty("_Smoothness")) p.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                if (p.HasProperty("_Metallic")) p.SetFloat("_Metallic", foil ? 0.75f : 0f);
                if (p.HasProperty("_Cull")) p.SetFloat("_Cull", 0f);
                p.doubleSidedGI = true;
                return p;
            });
        }

        /// <summary>
        /// Builds 56 paper pieces cycling through the six palette colors. Every fifth piece is
        /// foil, using one color at i = 0, 10, 20… and the other at i = 5, 15, 25…. Then it adds 10
        /// glint quads with Halo materials, flagged as spark, for 66 pieces in all.
        /// </summary>
        private void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view).transform;
            string[] pal = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            for (int i = 0; i < 56; i++)
            {
                Color c = Hex(pal[i % pal.Length]);
                bool foil = i % 5 == 0;
                if (foil) c = i % 2 == 0 ? Hex("f2c94c") : Hex("e3e8ef");
                MeshRenderer r = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one);
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = r.transform, r = r, c = c });
            }
            for (int i = 0; i < 10; i++)
            {
                Color c = i % 3 == 0 ? Hex("ffe9a8") : Color.white;
                MeshRenderer r = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one);
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = r.transform, r = r, c = c, spark = true });
            }
        }

        /// <summary>
        /// Play mode only. Content size is clamped to at least 1, and W2 is the larger of width and
        /// height. Gravity, terminal speed and flutter are stored for StepConfetti, so they follow
        /// the latest Celebrate call. Every piece restarts near a perch at 82% height.
        /// </summary>
        private void Celebrate(Vector3 at)
        {
            if (!Application.isPlaying) return;
            float W, H;
            ContentExtents(out W, out H);
            W = Mathf.Max(1f, W); H = Mathf.Max(1f, H);
            // Example W = 16, H = 9: W2 = 16, gravity 9.9, terminal 3.78, flutter 0.96, perch y
            // 7.38.
            float W2 = Mathf.Max(W, H), H2 = H;
            _cfGravity = H2 * 1.10f;
            _cfTerminal = H2 * 0.42f;
            _cfFlutter = W * 0.06f;
            Vector3 perch = new Vector3(0f, H2 * 0.82f, 0f);
            foreach (Piece P in _confetti)
            {
                P.t.gameObject.SetActive(true);
                P.t.localPosition = perch + UnityEngine.Random.insideUnitSphere * W2 * 0.04f;
                // Glints burst outward briefly, 0.4–0.7 s, with no spin or gravity.
                if (P.spark)
                {
                    P.v = UnityEngine.Random.onUnitSphere * W2 * (0.25f + UnityEngine.Random.value * 0.35f);
                    P.max = P.life = 0.4f + UnityEngine.Random.value * 0.3f;
                    P.size = Vector3.one * W2 * (0.07f + UnityEngine.Random.value * 0.05f);
                    P.t.localScale = P.size;
                }
                else
                {
                    // Paper is thrown sideways up to ±1.05 W and upward between 0.135 and 0.81 of
                    // H, with only a small depth component.
                    P.v = new Vector3(UnityEngine.Random.Range(-1f, 1f) * W * 1.05f, UnityEngine.Random.Range(0.15f, 0.9f) * H2 * 0.9f, UnityEngine.Random.Range(-0.4f, 0.4f) * W2 * 0.2f);
                    P.axis = UnityEngine.Random.onUnitSphere;
                    P.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                    P.phase = UnityEngine.Random.value * 6.283f;
                    P.sway = 0.5f + UnityEngine.Random.value;
                    // Paper lasts 3.4–4.6 s. Its size is a thin rectangle 0.5–0.7 times as tall as
                    // it is wide, with z scale left at 1.
                    P.max = P.life = 3.4f + UnityEngine.Random.value * 1.2f;
                    float s = W2 * (0.024f + UnityEngine.Random.value * 0.012f);
                    P.size = new Vector3(s, s * (0.5f + UnityEngine.Random.value * 0.2f), 1f);
                    P.rot = UnityEngine.Random.rotation;
                    P.t.localRotation = P.rot;
                    P.t.localScale = P.size;
                    Tint(P.r, P.c, P.c * 0.08f);
                }
            }
        }

        /// <summary>
        /// Horizontal damping exp(−1.3·dt) does not depend on frame rate. Glints slow by exp(−4·dt)
        /// and fade with k², so they dim faster near the end.
        /// </summary>
        private void StepConfetti(float dt)
        {
            if (dt <= 0f) return;
            float a = Mathf.Exp(-dt * 1.3f);
            foreach (Piece P in _confetti)
            {
                if (P.life <= 0f) continue;
                P.life -= dt;
                if (P.spark)
                {
                    P.t.localPosition += P.v * dt;
                    P.v *= Mathf.Exp(-dt * 4f);
                    float k = Mathf.Clamp01(P.life / P.max);
                    P.t.localScale = P.size * (0.3f + 0.7f * k);
                    TintColor(P.r, new Color(P.c.r, P.c.g, P.c.b, k * k * glowStrength));
                    if (P.life <= 0f) P.t.gameObject.SetActive(false);
                    continue;
                }
                P.v.y -= _cfGravity * dt;
                P.v.x *= a; P.v.z *= a;
                // Speed beyond terminal is eased back toward −terminal, not clamped, to avoid a
                // sudden stop.
                if (P.v.y < -_cfTerminal) P.v.y = Mathf.Lerp(P.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                P.phase += dt * (2.6f + P.sway * 1.6f);
                Vector3 flut = new Vector3(Mathf.Cos(P.phase), 0f, Mathf.Sin(P.phase * 0.8f)) * (P.sway * _cfFlutter);
                // Flutter is weighted by fall speed: zero while rising and full at terminal speed.
                // At half of terminal it applies half its sway.
                P.t.localPosition += (P.v + flut * Mathf.Clamp01(-P.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                P.rot = Quaternion.AngleAxis(P.spin * dt, P.axis) * P.rot;
                P.t.localRotation = P.rot;
                // Scale stays full until the last 0.7 s, then shrinks smoothly to zero before the
                // piece is hidden.
                float k2 = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(P.life / 0.7f));
                P.t.localScale = new Vector3(P.size.x * k2, P.size.y * k2, 1f);
                if (P.life <= 0f) P.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Ends every piece at once and hides it. The stored gravity and terminal values are kept
        /// until the next Celebrate.
        /// </summary>
        private void ClearConfetti()
        {
            foreach (Piece P in _confetti)
            {
                P.life = 0f;
                if (P.t) P.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Builds the proton and neutron materials into _pMat and _nMat, each with a dark hex tint
        /// scaled to 60% as the last argument.
        /// </summary>
        private void NucleonMats()
        {
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.10f, Hex("101420") * 0.6f);
        }
    }
}
