/*
 * Builds and animates a Unity chemistry lesson scene with five tabs, keeping it in sync in the
 * editor (ExecuteAlways) and in play mode. Each 3D molecule comes from a Pool. MakePool creates a
 * fixed number of hidden atoms and bond cylinders and registers the pool in _pools. PoolSet and
 * PoolCount choose which atoms show, PoolLinks lists the bonds, and PoolStep eases atoms toward
 * their goals each frame, redrawing bonds only once the atoms have nearly settled. PlaceAllLabels
 * and AtomClick scan every registered pool to keep symbol labels facing the camera and to name a
 * clicked atom. A separate pool of confetti quads and glints is launched by Celebrate and advanced
 * by StepConfetti.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Quaternion = UnityEngine.Quaternion;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
    {
        [ExecuteAlways]
        [DefaultExecutionOrder(1000)]
        public partial class ElementsLab : MonoBehaviour
        {
            /// <summary>
            /// Lesson index chosen in the Inspector, clamped by Range to 0–4 to match the five
            /// lessons the tooltip lists.
            /// </summary>
            [Header("Part")]
            [Tooltip("0 মৌলিক ও যৌগিক, 1 পরমাণু ও অণু, 2 মৌলের প্রতীক, 3 সংকেত, 4 পরমাণুর কণা")]
            [Range(0, 4)]
            public int part;

            [SerializeField] TMP_FontAsset banglaFont;
            /// <summary>
            /// Kept with the scene but hidden in the Inspector; the const BuildVersion beside it
            /// holds the number written by the current code.
            /// </summary>
            [SerializeField, HideInInspector] int buildVersion;
            const int BuildVersion = 5;
            bool _upgrade;
            /// <summary>
            /// NonSerialized, so this flag is never saved with the scene and starts false on every
            /// load or script reload.
            /// </summary>
            [System.NonSerialized] bool _built;

            const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch3/Elements, symbols, subatomic particles/Generated";
            bool _fresh, _sceneChanged;
            int _layer;
            /// <summary>
            /// One property block created with the component and reused, so per-renderer overrides
            /// do not allocate each time.
            /// </summary>
            MaterialPropertyBlock _mpb = new MaterialPropertyBlock();

            Mesh _starMesh;
            Color32[] _starCols;
            float[]  _starPhase, _starSpeed, _starBase;

            // ─── scene, view, input ──────────────────────────────────
            const string StageName = "Elements Stage";
            const string UiName = "Elements UI";
            const string SkyName = "Elements Sky";
            const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
            /// <summary>
            /// Five tabs, matching the 0–4 range of part.
            /// </summary>
            const int TabCount = 5;
            Camera _cam;
            Transform _stage, _view, _sky;
            int _tab;
            bool _paused;
            float _flashT;
            int _fitFrames;
            Vector2 _lastScreen, _downPos;
            bool _down;

            // ─── ui ──────────────────────────────────────────────────
            RectTransform _uiRoot, _mid;
            ScrollRect _sideScroll, _inputScroll;
            TextMeshProUGUI _badge, _flash, _tip, _hint, _result;
            RectTransform _resultBox;
            CanvasGroup _resultGroup;
            Image _resultBg, _resultStroke;

            // ─── formula stage ───────────────────────────────────────
            Transform _confettiRoot;
            Transform _fRoot, _molG, _cmpG, _cmpSpin, _bldG, _hG;
            Pool _fPool, _cPool, _bPool, _hPool;
            TextMeshPro _fLabel, _hLabel;
            int _fMode, _ci;
            string _mHL;
            GameObject _readCard, _collCard;
            TextMeshProUGUI _mForm, _mRead, _mReal, _fmsg, _pzQ, _pzNum, _handsTxt, _collCount;
            Ch3Guide _guide;

            // ─── atoms and molecules stage ───────────────────────────
            Transform _joinRoot, _jGroup, _sGroup;
            Pool _jPool, _sPool;
            TextMeshPro _jFormula, _sLabel;
            int _ji, _aMode;
            bool _jAsked, _jJoined, _fill;
            int _sIdx, _sRight;
            Pill _jgEl, _jgCmp, _jgSkip, _jGo, _jBack, _sNext;
            GameObject _joinBox, _sortBox;
            TextMeshProUGUI _jq, _jmsg, _sProg;

            // ─── elements and compounds stage ────────────────────────
            Transform _matRoot, _matGroup;
            Pool _matPool;
            TextMeshPro _matTitle;
            Pill _gEl, _gCmp, _gSkip, _bGo, _bBack;
            GameObject _askCard;
            TextMeshProUGUI _bq, _bmsg, _wres;
            bool _bAsked, _broken;

            // ─── particles stage ─────────────────────────────────────
            const float NR = 0.34f;
            const int MaxP = 11;
            const int MaxN = 14;
            const int MaxE = 11;
            Transform _pRoot, _atomG, _nucG, _massG, _eBlock, _bigP;
            TextMeshPro _atomSym;
            Material _pMat, _nMat;
            Mesh _blockMesh;
            float _eRot;
            int _pn, _pMode;
            Stepper _spP, _spN, _spE;
            Notation _aNota;
            TextMeshProUGUI _aName, _aSub, _amsg, _rp, _rn, _re, _ra, _tmsg;
            Fact _faZ, _faA, _faN, _faC;
            RectTransform _meterMark;
            GameObject _builderCtrl, _massCtrl;

            // ─── symbols stage ───────────────────────────────────────
            const int LetterPool = 12;
            Transform _symRoot, _tile, _symAtom;
            MeshRenderer _tileR, _symAtomR;
            TextMeshPro _tSym, _tZ, _tName, _tEn;
            Pill _sLatin;
            TextMeshProUGUI _smsg, _tnm, _ten, _symBoxText;
            Image _symBoxStroke;
            int _symState;
            bool _showLa;

            /// <summary>
            /// Takes the colour from ElementsContent.Col first, then SymColor, and falls back to
            /// grey "adb5bd". Metallic is 0.85 for Au, 0.55 for Fe, 0.25 for Na and Ca, and 0.05
            /// otherwise. Smoothness is 0.74 for Au and Fe, 0.58 otherwise. Emission is the colour
            /// times 0.04 for Au, 0.06 for the rest. The material name is built from the symbol, so
            /// each symbol maps to its own name.
            /// </summary>
            Material AtomMat(string sym)
            {
                var c = Hex(ElementsContent.Col.TryGetValue(sym, out var h) ? h
                  : ElementsContent.SymColor.TryGetValue(sym, out var h2) ? h2 : "adb5bd", 1f);
                var metal = sym == "Au" ? 0.85f : sym == "Fe" ? 0.55f
                  : sym == "Na" || sym == "Ca" ? 0.25f : 0.05f;
                var smooth = sym == "Au" || sym == "Fe" ? 0.74f : 0.58f;
                return Lit("atom_" + sym, c, smooth, metal, c * (sym == "Au" ? 0.04f : 0.06f));
            }
            /// <summary>
            /// Expression-bodied, so Lit is called with the same fixed name on every read.
            /// </summary>
            Material BondMat => Lit("bond_dark", Hex("3a4656", 1f), 0.6f, 0.1f, Color.black);

            // ─── pools ────────────────────────────────────────────────
            Pool MakePool(Transform parent, string objName, int atoms, int bonds)
            {
                // Pool capacity is fixed here and never grows. Bonds are created first under
                // "Bonds", each a cylinder 0.16 thick. Atoms follow under "Atoms", each a body
                // ball plus a symbol label, and all start hidden. The per-atom arrays below are
                // sized to the atom count and indexed like p.atoms. Adding the pool to _pools is
                // what lets PlaceAllLabels and AtomClick see it.
                var p = new Pool { root = Node(objName, parent, true).transform };
                var bg = Node("Bonds", p.root, true).transform;
                for (var k = 0; k < bonds; k++)
                {
                    // Names run "Bond 01", "Bond 02", … from the two-digit format.
                    var c = MeshObj(bg, "Bond " + (k + 1).ToString("00"), CylMesh,
                      BondMat, new Vector3(0.16f, 1f, 0.16f), true);
                    c.gameObject.SetActive(false);
                    p.bonds.Add(c.transform);
                }
                var ag = Node("Atoms", p.root, true).transform;
                for (var i = 0; i < atoms; i++)
                {
                    var a = Node("Atom " + (i + 1).ToString("00"), ag, true).transform;
                    // Bodies start with the H material; PoolSet swaps in the real one when a slot
                    // is used.
                    var body = Ball(a, "Body", 0.5f, () => AtomMat("H"), true);
                    var tag = Label(a, "", Color.white, 4.6f, "Symbol", true);
                    a.gameObject.SetActive(false);
                    p.atoms.Add(a);
                    p.bodies.Add(body);
                    p.labels.Add(tag);
                }
                // Parallel arrays, one entry per atom slot, in the same order as p.atoms.
                p.sym = new string[atoms];
                p.goal = new Vector3[atoms];
                p.size = new float[atoms];
                p.pop = new float[atoms];
                p.hl = new float[atoms];
                p.delay = new float[atoms];
                _pools.Add(p);
                return p;
            }

            /// <summary>
            /// Fills slot i. Indexes at or past capacity are ignored without error. The slot is
            /// activated here, while PoolCount decides whether PoolStep and bonding include it.
            /// Highlight and delay are reset on every call.
            /// </summary>
            void PoolSet(Pool p, int i, string sym, Vector3 pos, float radius, bool snap = false)
            {
                if (i >= p.atoms.Count) return;
                var t = p.atoms[i];
                // Computed before activation, so a hidden slot is never treated as unchanged.
                var same = t.gameObject.activeSelf && p.sym[i] == sym;
                if (!t.gameObject.activeSelf) t.gameObject.SetActive(true);
                // The material is only reassigned when the symbol changes or none is set, which
                // avoids needless material lookups on repeated calls.
                if (!same || p.bodies[i].sharedMaterial == null)
                    p.bodies[i].sharedMaterial = AtomMat(sym);
                p.sym[i] = sym;
                p.goal[i] = pos;
                p.size[i] = radius * 2f;
                p.hl[i] = 0f;
                p.delay[i] = 0f;
                var lab = p.labels[i];
                if (lab)
                {
                    if (banglaFont != null && lab.font != banglaFont) lab.font = banglaFont;
                    lab.fontStyle = FontStyles.Bold;
                    // Two-letter symbols get a smaller font (3.9 vs 4.6) so they fit on the ball.
                    lab.fontSize = sym.Length > 1 ? 3.9f : 4.6f;
                    lab.text = P(sym);
                    lab.color = ElementsContent.DarkText(sym) ? Hex("1b2430", 1f) : Color.white;
                    // Label visibility follows the pool-wide labelsOn flag, not the slot.
                    lab.gameObject.SetActive(p.labelsOn);
                }
                var bc = BaseColor(sym);
                // 5% emission is the same neutral look PoolHighlight restores when nothing is
                // selected.
                Tint(p.bodies[i], bc, bc * 0.05f);
                // In the editor, or with snap, position and scale jump straight to the goal. In
                // play mode a changed symbol only jumps the scale, and the atom glides to its new
                // goal via PoolStep. An unchanged slot is left for PoolStep to animate.
                if (snap || !Application.isPlaying || !same)
                {
                    if (snap || !Application.isPlaying) t.localPosition = pos;
                    t.localScale = Vector3.one * p.size[i];
                }
            }

            /// <summary>
            /// Same colour lookup and grey fallback as AtomMat, but returns only the colour, for
            /// tinting.
            /// </summary>
            static Color BaseColor(string sym)
            {
                return Hex(ElementsContent.Col.TryGetValue(sym, out var h) ? h
                   : ElementsContent.SymColor.TryGetValue(sym, out var h2) ? h2 : "adb5bd", 1f);
            }

            /// <summary>
            /// Clamps n to capacity and hides every slot at or beyond it. With n = 0 all atoms
            /// hide. Slots below n are not activated here; PoolSet does that.
            /// </summary>
            void PoolCount(Pool p, int n)
            {
                p.count = Mathf.Min(n, p.atoms.Count);
                for (var i = p.count; i < p.atoms.Count; i++)
                    if (p.atoms[i].gameObject.activeSelf) p.atoms[i].gameObject.SetActive(false);
            }

            /// <summary>
            /// Each entry is copied as {first atom, second atom, bond order}. The order defaults to
            /// 1 when only two values are given, so {0,1,2} draws a double bond. A null list just
            /// removes all bonds.
            /// </summary>
            void PoolLinks(Pool p, int[][] list)
            {
                p.links.Clear();
                if (list != null) foreach (var l in list) p.links.Add(new[]
                  { l[0], l[1], l.Length > 2 ? l[2] : 1 });
                PlacePoolBonds(p);
            }

            /// <summary>
            /// Hides all atoms and bonds and drops the link list; the pool's objects stay for
            /// reuse.
            /// </summary>
            void PoolClear(Pool p)
            {
                PoolCount(p, 0);
                p.links.Clear();
                foreach (var b in p.bonds) if (b.gameObject.activeSelf) b.gameObject.SetActive(false);
            }

            /// <summary>
            /// Only active slots (below count) can pop. The atom jumps to `from`, and pop = 1 makes
            /// PoolStep draw it 45% larger. The pop decays at 1.6 per second, ending after about
            /// 0.625 s.
            /// </summary>
            void PoolPop(Pool p, int i, Vector3 from)
            {
                if (i >= p.count) return;
                p.atoms[i].localPosition = from;
                p.pop[i] = 1f;
            }

            /// <summary>
            /// Mean distance of the active atoms from their goals, e.g. two atoms 0.3 and 0.1 away
            /// give 0.2. Returns 0 for an empty pool, so bonds are allowed at once.
            /// </summary>
            float PoolError(Pool p)
            {
                if (p.count == 0) return 0f;
                var s = 0f;
                for (var i = 0; i < p.count; i++) s += (p.atoms[i].localPosition - p.goal[i]).magnitude;
                return s / p.count;
            }

            /// <summary>
            /// Exponential smoothing independent of frame rate. With speed 4 and raw = 1/60, a = 1
            /// − e^(−0.0667) ≈ 0.064 of the remaining gap per frame. An atom with a delay left
            /// stays fully frozen, scale and pop included, until the delay runs out. Scale eases at
            /// 1.5 × a; Vector3.Lerp clamps that to 1 on long frames. Highlighted atoms pulse
            /// between 1.06 and 1.18 of their size.
            /// </summary>
            void PoolStep(Pool p, float raw, float time)
            {
                var a = 1f - Mathf.Exp(-raw * p.speed);
                for (var i = 0; i < p.count; i++)
                {
                    var t = p.atoms[i];
                    if (p.delay[i] > 0f) { p.delay[i] -= raw; continue; }
                    t.localPosition = Vector3.Lerp(t.localPosition, p.goal[i], a);
                    if (p.pop[i] > 0f) p.pop[i] = Mathf.Max(0f, p.pop[i] - raw * 1.6f);
                    var s = p.hl[i] > 0f ? 1.12f + 0.06f * Mathf.Sin(time * 5f) : 1f;
                    var want = p.size[i] * s * (1f + 0.45f * p.pop[i]);
                    t.localScale = Vector3.Lerp(t.localScale, Vector3.one * want, a * 1.5f);
                }
                // Bonds are re-placed every step so the cylinders follow the moving atoms.
                PlacePoolBonds(p);
            }

            /// <summary>atoms of one symbol light up; the rest fade back</summary>
            void PoolHighlight(Pool p, string sym)
            {
                // A null sym resets every atom to neutral. Otherwise hl becomes 1 for matches and
                // −1 for the rest; PoolStep pulses only hl > 0. Non-matching atoms are darkened
                // 70% toward navy with no emission, and their labels drop to 25% alpha.
                for (var i = 0; i < p.count; i++)
                {
                    var on = sym != null && p.sym[i] == sym;
                    var off = sym != null && !on;
                    p.hl[i] = on ? 1f : off ? -1f : 0f;
                    var bc = BaseColor(p.sym[i]);
                    if (on)
                        Tint(p.bodies[i], bc, bc * 0.75f);
                    else if (off)
                        Tint(p.bodies[i], Color.Lerp(bc, Hex("0d1b3e", 1f), 0.7f), Color.black);
                    else
                        Tint(p.bodies[i], bc, bc * 0.05f);
                    if (p.labels[i]) p.labels[i].alpha = off ? 0.25f : 1f;
                }
            }

            void PlacePoolBonds(Pool p)
            {
                // Bonds show only when enabled and the mean goal error is below p.gate, so
                // cylinders appear once the atoms have nearly arrived and vanish while they fly.
                var ok = p.bondsOn && PoolError(p) < p.gate;
                var k = 0;
                foreach (var l in p.links)
                    for (var rep = 0; rep < l[2]; rep++)
                    {
                        // Once cylinders run out, each later repetition also breaks, so the extra
                        // links are simply not drawn.
                        if (k >= p.bonds.Count) break;
                        var b = p.bonds[k++];
                        // A link to a slot at or past count is hidden but still uses up its
                        // cylinder, so the links that follow keep the same cylinders.
                        if (l[0] >= p.count || l[1] >= p.count || !ok)
                        { if (b.gameObject.activeSelf) b.gameObject.SetActive(false); continue; }
                        var a = p.atoms[l[0]].localPosition;
                        var c = p.atoms[l[1]].localPosition;
                        var d = c - a;
                        var len = d.magnitude;
                        if (len < 0.0001f) { b.gameObject.SetActive(false); continue; }
                        if (!b.gameObject.activeSelf) b.gameObject.SetActive(true);
                        var dir = d / len;
                        var side = Vector3.Cross(dir, Vector3.forward);
                        // When the bond runs almost along z, the cross product with forward is
                        // near zero, so up is used to get a usable sideways axis.
                        if (side.sqrMagnitude < 0.01f) side = Vector3.Cross(dir, Vector3.up);
                        side.Normalize();
                        // Multiple bonds are drawn at 62% of the normal thickness.
                        var thick = l[2] == 1 ? p.bondThick : p.bondThick * 0.62f;
                        b.localPosition = (a + c) * 0.5f + side * (0.17f * (rep - (l[2] - 1) * 0.5f));
                        // The cylinder's local up axis is turned onto the bond direction and its y
                        // scale set to the full atom-to-atom length.
                        b.localRotation = Quaternion.FromToRotation(Vector3.up, dir);
                        b.localScale = new Vector3(thick, len, thick);
                    }
                for (var i = k; i < p.bonds.Count; i++)
                    if (p.bonds[i].gameObject.activeSelf) p.bonds[i].gameObject.SetActive(false);
            }

            // ─── click (or tap) an atom to see it named ───────────────
            void PlaceAllLabels()
            {
                var cam = Cam;
                if (!cam) return;
                var camPos = cam.transform.position;
                foreach (var p in _pools)
                {
                    if (!p.root || !p.root.gameObject.activeInHierarchy) continue;
                    for (var i = 0; i < p.count; i++)
                    {
                        var lab = p.labels[i];
                        if (!lab || !lab.gameObject.activeSelf) continue;
                        var tr = p.atoms[i]; var w = tr.position;
                        var r = tr.lossyScale.x * 0.5f;
                        // Each label is pushed from the atom centre toward the camera by 1.4 × the
                        // radius (half the lossy x scale), so it sits just in front of the sphere
                        // from any view angle.
                        lab.transform.position = w + (camPos - w).normalized * (r * 1.4f);
                    }
                }
            }

            /// <summary>
            /// Screen-space pick across every active pool. Each atom's screen radius comes from
            /// projecting a point half its scale along the camera's right. It is at least 12
            /// pixels, so small atoms stay tappable. Atoms behind the camera (z ≤ 0) are skipped.
            /// When circles overlap, the atom whose centre is nearest the tap wins.
            /// </summary>
            void AtomClick(Vector2 screen)
            {
                var cam = Cam;
                if (!cam) return;
                Transform best = null;
                string bestSym = null;
                var bestD = float.MaxValue;
                foreach (var p in _pools)
                {
                    if (!p.root || !p.root.gameObject.activeInHierarchy) continue;
                    for (var i = 0; i < p.count; i++)
                    {
                        var t = p.atoms[i];
                        if (!t.gameObject.activeInHierarchy) continue;
                        var sp = cam.WorldToScreenPoint(t.position);
                        if (sp.z <= 0f) continue;
                        var edge = cam.WorldToScreenPoint(t.position + cam.transform.right * t.lossyScale.x * 0.5f);
                        var radius = Mathf.Max(12f, ((Vector2)edge - (Vector2)sp).magnitude);
                        var d = ((Vector2)sp - screen).magnitude;
                        if (d > radius || d >= bestD) continue;
                        bestD = d; best = t; bestSym = p.sym[i];
                    }
                }
                if (!best || bestSym == null) return;
                // Falls back to the bare symbol when ElementsContent.Eln has no name for it.
                var eln = ElementsContent.Eln.TryGetValue(bestSym, out var e) ? e : bestSym;
                ShowFlash(bestSym + " · " + eln, "একটি পরমাণু · মৌলের ক্ষুদ্রতম কণা", 2.2f);
            }

            // ─── celebration ──────────────────────────────────────────
            Material ConfettiPaper(bool foil) => Persist<Material>(
              foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
              {
                  // Two shared variants keyed by name. Foil is smoother (0.85) and metallic
                  // (0.75); paper is 0.35 and non-metallic. Culling is turned off so both faces
                  // show as pieces spin. Each property is set only if the shader has it.
                  var m = LitBase();
                  m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                  SetColor(m, Color.white);
                  if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                  if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
                  if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)CullMode.Off);
                  m.doubleSidedGI = true;
                  return m;
              });

            void BuildConfetti()
            {
                // The confetti root is created inactive under the view; every piece below is also
                // created hidden.
                _confettiRoot = Node("Confetti FX", _view, false).transform;
                var cols = new[]
                {
                    "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc"
                };
                // 56 paper quads cycle through the six colours. Every fifth one (i = 0, 5, 10, …)
                // is foil: gold when i is even, silver when odd, so 0 is gold, 5 silver and 10
                // gold. Ten glints follow, every third one warm.
                const int Count = 56;
                for (var i = 0; i < Count; i++)
                {
                    var c = Hex(cols[i % cols.Length], 1f);
                    var foil = i % 5 == 0;
                    if (foil) c = i % 2 == 0 ? Hex("f2c94c", 1f) : Hex("e3e8ef", 1f);
                    var r = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil),
                      Vector3.one, false);
                    r.shadowCastingMode = ShadowCastingMode.Off;
                    r.gameObject.SetActive(false);
                    _confetti.Add(new Piece { t = r.transform, r = r, c = c });
                }
                for (var i = 0; i < 10; i++)
                {
                    var c = i % 3 == 0 ? Hex("ffe9a8", 1f) : Color.white;
                    var r = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                    r.shadowCastingMode = ShadowCastingMode.Off;
                    r.gameObject.SetActive(false);
                    _confetti.Add(new Piece { t = r.transform, r = r, c = c, spark = true });
                }
            }

            void Celebrate(Vector3 at)
            {
                // Play mode only, so editor refreshes never spawn confetti.
                if (!Application.isPlaying) return;
                ContentExtents(out var hw, out var hh);
                // Extents are floored at 1 so tiny content still gives visible motion.
                hw = Mathf.Max(1f, hw);
                hh = Mathf.Max(1f, hh);
                var span = Mathf.Max(hw, hh);
                // Physics scales with the content's half-height. For hh = 3, gravity is 3.3,
                // terminal speed 1.26 and the burst origin sits at y = 2.46.
                _cfGravity = hh * 1.10f;
                _cfTerminal = hh * 0.42f;
                _cfFlutter = hw * 0.06f;
                var origin = new Vector3(0f, hh * 0.82f, 0f);
                foreach (var p in _confetti)
                {
                    p.t.gameObject.SetActive(true);
                    p.t.localPosition = origin + Random.insideUnitSphere * span * 0.04f;
                    if (p.spark)
                    {
                        // Glints burst in all directions and live 0.4–0.7 s.
                        p.v = Random.onUnitSphere * span * (0.25f + Random.value * 0.35f);
                        p.max = p.life = 0.4f + Random.value * 0.3f;
                        p.size = Vector3.one * span * (0.07f + Random.value * 0.05f);
                        p.t.localScale = p.size;
                    }
                    else
                    {
                        // Paper is thrown sideways up to ±1.05 × hw and upward at 0.135–0.81 × hh,
                        // with a little depth spread. It lives 3.4–4.6 s and gets a random spin
                        // axis, spin direction and flutter phase.
                        p.v = new Vector3(
                          Random.Range(-1f, 1f) * hw * 1.05f,
                          Random.Range(0.15f, 0.9f) * hh * 0.9f,
                          Random.Range(-0.4f, 0.4f) * span * 0.2f);
                        p.axis = Random.onUnitSphere;
                        p.spin = Random.Range(240f, 620f) * (Random.value < 0.5f ? -1f : 1f);
                        p.phase = Random.value * 6.283f;
                        p.sway = 0.5f + Random.value;
                        p.max = p.life = 3.4f + Random.value * 1.2f;
                        var w = span * (0.024f + Random.value * 0.012f);
                        p.size = new Vector3(w, w * (0.5f + Random.value * 0.2f), 1f);
                        p.rot = Random.rotation;
                        p.t.localRotation = p.rot;
                        p.t.localScale = p.size;
                        Tint(p.r, p.c, p.c * 0.08f);
                    }
                }
            }

            void StepConfetti(float dt)
            {
                // A zero or negative dt changes nothing, so a paused frame freezes the confetti.
                if (dt <= 0f) return;
                var drag = Mathf.Exp(-dt * 1.3f);
                foreach (var p in _confetti)
                {
                    // Pieces with no life left are skipped entirely, including any that have
                    // already been hidden.
                    if (p.life <= 0f) continue;
                    p.life -= dt;
                    if (p.spark)
                    {
                        p.t.localPosition += p.v * dt;
                        p.v *= Mathf.Exp(-dt * 4f);
                        var k = Mathf.Clamp01(p.life / p.max);
                        // Glints shrink to 30% and their alpha falls off as the square of the
                        // remaining life fraction, scaled by glowStrength.
                        p.t.localScale = p.size * (0.3f + 0.7f * k);
                        TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, k * k * glowStrength));
                        if (p.life <= 0f) p.t.gameObject.SetActive(false);
                        continue;
                    }
                    p.v.y -= _cfGravity * dt;
                    p.v.x *= drag;
                    p.v.z *= drag;
                    // Terminal speed is approached smoothly rather than clamped, so a fast piece
                    // eases down to it.
                    if (p.v.y < -_cfTerminal)
                        p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                    p.phase += dt * (2.6f + p.sway * 1.6f);
                    var wob = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f))
                      * (p.sway * _cfFlutter);
                    // The flutter is weighted by how close the fall speed is to terminal, so
                    // rising pieces fly straight and full sway appears only in free fall.
                    p.t.localPosition += (p.v + wob
                      * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                    p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
                    p.t.localRotation = p.rot;
                    // Over the last 0.7 s of life the quad shrinks to nothing on a smoothstep
                    // curve before it is hidden.
                    var k2 = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));
                    p.t.localScale = new Vector3(p.size.x * k2, p.size.y * k2, 1f);
                    if (p.life <= 0f) p.t.gameObject.SetActive(false);
                }
            }

            void ClearConfetti()
            {
                foreach (var p in _confetti)
                {
                    // Zero life makes StepConfetti skip the piece. The null check covers pieces
                    // whose objects were destroyed.
                    p.life = 0f;
                    if (p.t) p.t.gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// A label with empty text, named objName.
            /// </summary>
            TMPro.TextMeshPro Tag3D(Transform parent, string objName, Color c, float size)
                => Label(parent, "", c, size, objName, true);

            /// <summary>
            /// Empties the cached formula-stage lists. _fBoxes keeps its length; only its slots are
            /// nulled.
            /// </summary>
            void ClearFormulaRefs()
            {
                _cLabels.Clear(); _caps.Clear(); _fModes.Clear(); _molChips.Clear();
                _tokens.Clear(); _pzOpts.Clear();
                _centerPills.Clear(); _hPills.Clear(); _wRows.Clear(); _t304.Clear(); _coll.Clear(); _hands.Clear();
                for (var i = 0; i < _fBoxes.Length; i++) _fBoxes[i] = null;
            }

            void BuildFormulaStage()
            {
                // Builds four pools under the view: molecule (7 atoms, 6 bonds), shape puzzle (6,
                // 4), factory (5, 4) and hydrogen (4, 2).
                _fRoot = Node("Formula Model", _view, true).transform;
                _molG = Node("Molecule", _fRoot, true).transform;
                _fPool = MakePool(_molG, "Atoms Pool", 7, 6);
                _fLabel = Label(_fRoot, "", Hex("ffd6e2", 1f), 6.5f, "Formula", true);
                // Label positions are set only when _fresh is true; otherwise the existing
                // positions are left as they are.
                if (_fresh) _fLabel.transform.localPosition = new Vector3(0, 2.75f, 0);

                _cmpG = Node("Shape Puzzle", _fRoot, true).transform;
                // The puzzle pool sits under an extra "Turn" node, so the molecule can be rotated
                // as a whole while its two name labels stay on the unrotated parent.
                _cmpSpin = Node("Turn", _cmpG, true).transform;
                _cPool = MakePool(_cmpSpin, "Atoms Pool", 6, 4);
                for (var i = 0; i < 2; i++)
                    _cLabels.Add(Label(_cmpG, "", Hex("ffd6e2", 1f), 5.5f, "Name " + (i + 1), true));

                _bldG = Node("Factory", _fRoot, true).transform;
                _bPool = MakePool(_bldG, "Atoms Pool", 5, 4);
                // Only the factory pool gets speed 4; the other pools keep the Pool default.
                _bPool.speed = 4f;
                _hG = Node("Hydrogen", _fRoot, true).transform;
                _hPool = MakePool(_hG, "Atoms Pool", 4, 2);
                var glass = Glass("glass_capsule", Hex("f06aa8", 0.10f), 0.95f,
                  Hex("f06aa8", 1f) * 0.18f);
                for (var i = 0; i < 2; i++)
                {
                    // Two translucent pink glass capsules, spheres stretched to 2.4 × 1.3 × 1.3.
                    var cap = MeshObj(_hG, "Capsule " + (i + 1), SphereMesh,
                      glass, new Vector3(2.4f, 1.3f, 1.3f), true);
                    _caps.Add(cap.transform);
                }
                _hLabel = Label(_hG, "", Hex("ffd6e2", 1f), 9f, "Formula", true);
                if (_fresh) _hLabel.transform.localPosition = new Vector3(0, 2f, 0);
            }

            void FormulaExtents(out float hw, out float hh)
            {
                // Content size per formula mode: mode 2 is 4.8 × 2.9, mode 4 is 4.4 × 2.6, and any
                // other mode is 3.5 × 3.1.
                switch (_fMode)
                {
                    case 2: hw = 4.8f; hh = 2.9f; return;
                    case 4: hw = 4.4f; hh = 2.6f; return;
                    default: hw = 3.5f; hh = 3.1f; return;
                }
            }
        }
    }
