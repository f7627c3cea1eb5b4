/*
 * Builds and animates a 3D atom for atomic numbers 1 to 30, with a side panel that shows the same
 * electron configuration as shell bars, orbital boxes and text. BuildAtom creates a fixed pool of
 * nucleon and electron objects once, and later calls only move, show, hide or recolour them. SetZ
 * is the single entry for changing element: it looks up ElectronConfigContent.Config,
 * redistributes pooled electrons across the four shells through ShowAtom, rebuilds the nucleus,
 * then calls RenderAtomSide. UpdateAtom runs each frame to rotate the shells, ease electrons into
 * their slots, fade flashes and highlights, step auto-fill, and animate the bars. Mode changes and
 * resets set _z to 0 before calling SetZ, so the target Z always counts as a change and every view
 * is refreshed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    [ExecuteAlways]
    [DefaultExecutionOrder(1000)]
    public partial class ElectronConfigLab : MonoBehaviour
    {
        // =================== স্টেট ===================
        private const int NucleonMax = 64;
        private Transform _atom;
        private Transform _nuc;
        private TextMeshPro _symLabel;
        private Material _protonMat, _neutronMat;
        /// <summary>
        /// Shell number of the highlighted subshell; it is read only while _hlL is 0 or more.
        /// </summary>
        private int _hlN;
        private AtomMode _atomMode;
        private bool _autoFill;
        /// <summary>
        /// Seconds since the last auto-fill step; SetAuto and each step reset it to 0.
        /// </summary>
        private float _autoT;
        private SwitchRow _tAuto;
        private TextMeshProUGUI _elZ, _elSym, _elName, _elUse;
        private TextMeshProUGUI _cfg, _order, _note, _cP, _cE, _cLast;
        private TextMeshProUGUI _mysMsg, _mysScore;
        private GameObject _elCard, _mysCard, _prCard, _shellCard, _orbCard, _noteCard;
        /// <summary>
        /// Mystery-mode score and attempt counters; ResetAtom zeroes both.
        /// </summary>
        private int _mysScoreN, _mysTryN;
        private bool _mysDone;
        private int _prScoreN;
        private TextMeshProUGUI _prTitle, _prCount, _prMsg, _prScore;
        private bool _prMarkBad;
        /// <summary>
        /// Lets the first SetZ build the nucleus even when Z has not changed.
        /// </summary>
        private bool _nucBuilt;

        private const float DGap = 1.45f;
        private Transform _exRoot;
        private TextMeshPro _exCore, _exTitle;
        private bool _exMoved, _exMoving;
        private float _exT, _exGlow;
        private Vector3 _exFrom, _exTo;
        private Pill _exMoveBtn;
        private TextMeshProUGUI _exRule, _exReal, _exMsg, _exAns;
        private TextMeshProUGUI _cD, _cS, _cState;
        private GameObject _exAnsGo;
        private static int _jumpZ;
        private Ch3Guide _guide;

        private const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch3/Orbital Electronic Configuration of Atoms/Generated";

        private bool _fresh;
        private bool _sceneChanged;
        private int _layer;
        private MaterialPropertyBlock _mpb;
        private Mesh _starMesh;
        private Color32[] _starCols;
        private float[] _starPhase, _starSpeed, _starBase;
        private Transform _orderRoot;

        private Ball3 _runner;
        private int _chI;
        private float _chT;
        private bool _chPlay, _chGame;
        private int _gMiss;
        private Pill _chPlayBtn, _chGameBtn;
        private TextMeshProUGUI _seqText, _cellInfo, _cmpA, _cmpB, _cmpRes;

        private const float CellGap = 1.55f, RowGap = 1.75f;
        private Transform _shellRoot;
        private TextMeshPro _shellTitle;
        private float _shellT;
        private TextMeshProUGUI _nRows, _nSum, _nNote, _cSub, _cBox, _cMax;

        // ================= UI =================
        private RectTransform _uiRoot, _mid;
        private ScrollRect _sideScroll, _inputScroll;
        private TextMeshProUGUI _badge, _flash, _tip, _hint;

        private const string StageName = "Electron Config Stage";
        private const string UiName = "Electron Config UI";
        private const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";

        [Header("Part"), Tooltip("0 টেবিল 3.06, 1 2n² ও উপশক্তিস্তর, 2 (n + l) নিয়ম, 3 নিয়মের ব্যতিক্রম")]
        [Range(0, 3)] public int part;

        [SerializeField] private TMP_FontAsset banglaFont;
        [SerializeField, HideInInspector] private int buildVersion;

        private const int BuildVersion = 4;

        private bool _upgrade;
        [System.NonSerialized] private bool _built;

        private Camera _cam;
        private Transform _stage, _view, _sky;
        /// <summary>
        /// Index of the open topic; RenderAtomSide refreshes the badge only when it is 0 (Table).
        /// </summary>
        private int _tab;
        // The topics in PartObjects order, as _tab and _panes number them.
        static class Tab { public const int Table = 0, Shells = 1, Order = 2, Except = 3; }
        private bool _paused;
        private float _flashT, _pendingT;
        private int _fitFrames, _pendingZ;
        private Vector2 _lastScreen;
        private Vector2 _downPos;
        private bool _down;

        // ================= 3D model =================
        private void BuildAtom()
        {
            // Every object made here is reused for all elements: the nucleus keeps NucleonMax
            // spheres and shows a subset, and the 30 electrons cover Z up to 30.
            _atom = Node("Atom", _view, true).transform;

            _protonMat = Lit("proton", Hex("e53950"), 0.82f, 0.04f, Hex("3a0010") * glowStrength);
            _neutronMat = Lit("neutron", Hex("9aa3b5"), 0.78f, 0.12f, Color.black);

            _nuc = Node("Nucleus", _atom, true).transform;
            _nucleons.Clear();
            for (int i = 0; i < NucleonMax; i++)
                _nucleons.Add(Ball(_nuc, "Nucleon", 0.2f, () => _protonMat, true));
            Glow(_nuc, Hex("ff7a8a", 0.35f), 2.6f, "Nucleus Glow", true);
            _symLabel = Label(_atom, "H", Hex("ffd6e2"), 6f, "Symbol", true);

            // Shells are stored at _shells[1..4] so the index equals n; the starting rotation s ×
            // 0.7 matches the one ResetAtom restores.
            for (int s = 1; s <= 4; s++)
            {
                var info = new ShellInfo { rot = s * 0.7f };
                var ring = Ring(_atom, "Shell " + ElectronConfigContent.Shell[s], Rad[s], 0.03f, Hex("9fb3ff", 0.85f), true);
                info.ring = ring.GetComponent<MeshRenderer>();
                info.label = Label(_atom, ElectronConfigContent.Shell[s], Hex("c9d6ff"), 4.2f, "Shell Label " + ElectronConfigContent.Shell[s], true);
                _shells[s] = info;
            }

            _eBalls.Clear();
            _eFlash.Clear();
            var eHost = Node("Electrons", _atom, true).transform;
            for (int i = 0; i < 30; i++)
            {
                var b = Electron(eHost, "Electron " + (i + 1).ToString("00"), 0.20f, LCol[0], true);
                Trail(b.root.gameObject, Hex("74c0fc"), 0.22f);
                // Electrons start hidden; ShowAtom activates them as the configuration needs them.
                b.root.gameObject.SetActive(false);
                _eBalls.Add(b);
                _eFlash.Add(0);
            }
        }

        // প্রোটন Z টা, নিউট্রন প্রায় ১.০৮ × Z টা (হাইড্রোজেনে নিউট্রন নেই)।
        private void BuildNucleus(int z)
        {
            int protons = z;
            // Example: Z = 6 gives round(6.48) = 6 neutrons, 12 nucleons in all; Z = 30 gives 32
            // neutrons, 62 in all, under the 64 cap.
            int neutrons = z == 1 ? 0 : Mathf.RoundToInt(z * 1.08f);
            int total = Mathf.Min(NucleonMax, protons + neutrons);
            // Nuclear radius grows with the cube root of the nucleon count, so volume grows
            // linearly; 12 nucleons give about 0.2 × 2.29 × 1.05 ≈ 0.48.
            float r = 0.2f * Mathf.Pow(total, 1f / 3f) * 1.05f;
            // The loop walks the whole pool so nucleons left over from a larger earlier nucleus
            // are hidden.
            for (int i = 0; i < _nucleons.Count; i++)
            {
                var n = _nucleons[i];
                if (!n) continue;
                bool show = i < total;
                n.gameObject.SetActive(show);
                if (!show) continue;
                // Fibonacci-sphere spacing: phi spreads points evenly in height and th turns by
                // the golden angle each step, so no two points line up.
                float phi = Mathf.Acos(1f - 2f * (i + 0.5f) / total);
                float th = Mathf.PI * (1 + Mathf.Sqrt(5f)) * i;
                // Radius follows the cube root of the index fraction, which fills the ball's
                // volume evenly; a single nucleon sits at the centre.
                float rr = total == 1 ? 0f : r * Mathf.Pow((i + 0.5f) / total, 1f / 3f);
                n.transform.localPosition = rr * new Vector3(Mathf.Sin(phi) * Mathf.Cos(th), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(th));
                // Stepping by 7 (by 11 when total is a multiple of 7) modulo total scatters protons
                // through the sphere instead of packing them in the first slots. Example: total 13,
                // protons 6 puts protons at i = 0, 1, 2, 4, 5, 6.
                n.sharedMaterial = i * (total % 7 == 0 ? 11 : 7) % total < protons ? _protonMat : _neutronMat;
            }
            // Keeps the element symbol just above the nucleus surface as its size changes.
            if (_symLabel) _symLabel.transform.localPosition = new Vector3(0f, r + 0.85f, 0f);
        }

        private void ShowAtom(int[,] cfg, bool fly)
        {
            // For each shell n, types lists one subshell index per electron, s first, then p, then
            // d; target is the electron count per shell.
            var target = new int[5];
            var types = new System.Collections.Generic.List<int>[5];
            for (int n = 1; n <= 4; n++)
            {
                types[n] = new System.Collections.Generic.List<int>();
                for (int l = 0; l < 3; l++) for (int c = 0; c < cfg[n, l]; c++) types[n].Add(l);
                target[n] = types[n].Count;
            }
            // Shells with too many electrons give up their last ones to spare, so they can be
            // moved to another shell instead of being recreated.
            var spare = new System.Collections.Generic.List<int>();
            for (int n = 1; n <= 4; n++)
            {
                var sh = _shells[n];
                while (sh.electrons.Count > target[n]) { spare.Add(sh.electrons[sh.electrons.Count - 1]); sh.electrons.RemoveAt(sh.electrons.Count - 1); }
            }
            // used holds every pool id still assigned to a shell; spare ids are removed so they
            // count as free.
            var used = new System.Collections.Generic.HashSet<int>();
            for (int n = 1; n <= 4; n++) foreach (var id in _shells[n].electrons) used.Add(id);
            foreach (var id in spare) used.Remove(id);
            for (int n = 1; n <= 4; n++)
            {
                var sh = _shells[n];
                while (sh.electrons.Count < target[n])
                {
                    int id;
                    // Reused spare electrons keep their current position, so they visibly glide
                    // from the old shell to the new one.
                    if (spare.Count > 0) { id = spare[spare.Count - 1]; spare.RemoveAt(spare.Count - 1); }
                    else
                    {
                        // Falls back to the lowest pool id not in use and brings it in fresh.
                        id = 0;
                        while (used.Contains(id)) id++;
                        var b = _eBalls[id];
                        b.root.gameObject.SetActive(true);
                        // New electrons fly in from a random point 14 units away, biased upward,
                        // but only when flying is asked for in Play mode; otherwise they start at
                        // the centre.
                        var off = new Vector3(Random.value - .5f, Random.value * .6f, Random.value - .5f).normalized * 14f;
                        b.root.localPosition = fly && Application.isPlaying ? off : Vector3.zero;
                        // Clearing the trail stops a streak being drawn from the electron's old
                        // spot to its new start.
                        var tr = b.root.GetComponent<TrailRenderer>(); if (tr) tr.Clear();
                    }
                    used.Add(id);
                    _eFlash[id] = fly ? 1f : 0f;
                    sh.electrons.Add(id);
                }
                sh.types.Clear(); sh.types.AddRange(types[n]);
                TintColor(sh.ring, Hex("9fb3ff", target[n] > 0 ? 0.85f : 0.2f));
                // Shell capacity is 2n², so labels read like 2/2, 8/8, 18/18, 32/32; empty shells
                // get a dim ring and label.
                int max = 2 * n * n;
                SetLabel(sh.label, ElectronConfigContent.Shell[n] + "  " + ElectronConfigContent.Bn(target[n]) + "/" + ElectronConfigContent.Bn(max),
                    target[n] > 0 ? Hex("c9d6ff") : Hex("5b6785"));
            }
            // Electrons still spare after every shell is filled belong to no shell and are hidden.
            foreach (var id in spare) if (id >= 0 && id < _eBalls.Count) _eBalls[id].root.gameObject.SetActive(false);
            // With no fly-in, or outside Play mode, electrons snap straight onto their ring slots;
            // otherwise UpdateAtom eases them there.
            for (int n = 1; n <= 4; n++) if (!Application.isPlaying || !fly) PlaceShell(n, 1f);
            _shown = cfg;
        }

        private void PlaceShell(int n, float k)
        {
            var sh = _shells[n];
            int cnt = sh.electrons.Count;
            for (int i = 0; i < cnt; i++)
            {
                var b = _eBalls[sh.electrons[i]];
                // Electrons are spread evenly from the shell's current rotation; with 4 electrons
                // they sit at rot, rot + π/2, rot + π and rot + 3π/2. A k of 1 snaps them.
                float a = sh.rot + 2 * Mathf.PI * i / cnt;
                var p = new Vector3(Rad[n] * Mathf.Cos(a), 0f, Rad[n] * Mathf.Sin(a));
                b.root.localPosition = Vector3.Lerp(b.root.localPosition, p, k);
            }
        }

        // কক্ষপথের লেবেল সবসময় ক্যামেরার ডান দিকে, ক্যামেরার দিকে একটু হেলানো
        private void PlaceShellLabels()
        {
            var cam = Cam; if (!cam || !_atom || !_atom.gameObject.activeInHierarchy) return;
            // The camera's right and forward axes are brought into the atom's space and flattened
            // onto its ring plane.
            var r = _atom.InverseTransformDirection(cam.transform.right);
            var f = _atom.InverseTransformDirection(cam.transform.forward);
            r.y = 0; f.y = 0;
            // When the camera looks straight down the ring axis, right has no flat component and
            // the labels stay where they are.
            if (r.sqrMagnitude < 1e-5f) return;
            r.Normalize(); f = f.sqrMagnitude < 1e-5f ? Vector3.Cross(r, Vector3.up) : f.normalized;
            // Turns the right direction 40° toward the camera (minus forward), so labels sit
            // beside the rings and lean toward the viewer.
            var dir = (r * Mathf.Cos(40f * Mathf.Deg2Rad) - f * Mathf.Sin(40f * Mathf.Deg2Rad)).normalized;
            for (int n = 1; n <= 4; n++)
                if (_shells[n] != null && _shells[n].label)
                    _shells[n].label.transform.localPosition = dir * (Rad[n] + 0.45f) + Vector3.up * 0.55f;
        }

        private void UpdateAtom(float dt)
        {
            // Frame-rate independent easing factor; at 60 fps k ≈ 0.072, so each frame closes
            // about 7% of the remaining gap.
            float k = 1f - Mathf.Exp(-dt * 4.5f);
            float now = Time.time;
            for (int n = 1; n <= 4; n++)
            {
                var sh = _shells[n];
                sh.rot += dt * Spd[n];
                int cnt = sh.electrons.Count;
                for (int i = 0; i < cnt; i++)
                {
                    int id = sh.electrons[i];
                    var b = _eBalls[id];
                    float a = sh.rot + 2 * Mathf.PI * i / cnt;
                    var p = new Vector3(Rad[n] * Mathf.Cos(a), 0f, Rad[n] * Mathf.Sin(a));
                    b.root.localPosition += (p - b.root.localPosition) * k;
                    // Colour comes from the electron's index within the shell, matching the s, p,
                    // d order ShowAtom stored in types.
                    int type = i < sh.types.Count ? sh.types[i] : 0;
                    Color c = LCol[type];
                    float pulse = 1f, glow = 1f;
                    // A flash starts at 1 and fades at 0.7 per second, about 1.4 s in all,
                    // enlarging the electron up to 1.6× and tripling its glow at the start.
                    if (_eFlash[id] > 0)
                    {
                        _eFlash[id] = Mathf.Max(0f, _eFlash[id] - dt * 0.7f);
                        pulse = 1f + 0.6f * _eFlash[id];
                        glow = 1f + 2f * _eFlash[id];
                    }
                    // A subshell highlight overrides both the flash and the selection: matching
                    // electrons pulse and all others shrink and dim.
                    if (_hlL >= 0)
                    {
                        if (n == _hlN && type == _hlL) { pulse = 1.35f + 0.15f * Mathf.Sin(now * 5.5f); glow = 1.8f; }
                        else { pulse = 0.75f; glow = 0.15f; }
                    }
                    else if (id == _sel) { pulse = 1.5f + 0.15f * Mathf.Sin(now * 6.6f); glow = 2.2f; }
                    b.root.localScale = Vector3.one * pulse;
                    ColorBall(b, c, glow);
                }
            }
            // Spins the nucleus at 0.25 rad/s; Rotate takes degrees.
            if (_nuc) _nuc.Rotate(0, dt * 0.25f * Mathf.Rad2Deg, 0, Space.Self);

            if (_autoFill && _atomMode == AtomMode.Model)
            {
                _autoT += dt;
                // Auto-fill lingers 4 s at Z = 19, 21, 24 and 29 before moving on, and 1.2 s at
                // every other Z; it stops itself at 30.
                float need = (_z == 19 || _z == 21 || _z == 24 || _z == 29) ? 4f : 1.2f;
                if (_autoT > need)
                {
                    _autoT = 0;
                    if (_z >= 30) SetAuto(false);
                    else SetZ(_z + 1);
                }
            }

            for (int n = 1; n <= 4; n++)
            {
                var bar = _bars[n]; if (bar == null) continue;
                // Bars ease toward their goals at a faster rate than the electrons.
                for (int i = 0; i < 6; i++) bar.now[i] = Mathf.Lerp(bar.now[i], bar.goal[i], 1f - Mathf.Exp(-dt * 9f));
                ApplyBar(bar);
            }
        }

        // ================= data →state =================
        private void SetZ(int z)
        {
            // Any input is clamped to 1–30, the range the electron pool and content cover.
            z = Mathf.Clamp(z, 1, 30);
            int prevZ = _z;
            _z = z;
            var cfg = ElectronConfigContent.Config(z);
            // Practice mode keeps its own electron layout, so the real configuration is not shown
            // on the atom there.
            if (_atomMode != AtomMode.Practice) ShowAtom(cfg, z != prevZ);
            // The nucleus is rebuilt only when Z changes, or the first time.
            if (prevZ != z || !_nucBuilt) BuildNucleus(z);
            _nucBuilt = true;

            _sel = -1;                      // ইলেকট্রন সরে গেল so তার আগের জায়গার tap মিলবে না
            // Drops the subshell highlight when the new element has no electrons in that subshell.
            if (_hlL >= 0 && cfg[_hlN, _hlL] == 0) _hlL = -1;
            ShowTip(null);
            // A teaching flash appears only when Model mode steps up by exactly one; it stays 3.8
            // s when it has a second line and 1.8 s otherwise. Any other jump hides it, while a +1
            // step with no entry leaves the current flash running.
            if (_atomMode == AtomMode.Model && z == prevZ + 1 && ElectronConfigContent.Flash.TryGetValue(z, out var fl))
                ShowFlash(fl[0], fl[1], string.IsNullOrEmpty(fl[1]) ? 1.8f : 3.8f);
            else if (z != prevZ + 1)
                HideFlash();

            RenderAtomSide();
        }

        // 3D model-এর পাশের প্যানেল (একই ডেটা থেকে)
        private void RenderAtomSide()
        {
            int z = _z;
            bool mys = _atomMode == AtomMode.Mystery;
            // Practice mode draws bars and boxes from the learner's configuration; every other
            // mode uses the element's true one.
            var cfg = _atomMode == AtomMode.Practice ? PracticeConfig() : ElectronConfigContent.Config(z);
            if (_symLabel)
            {
                _symLabel.gameObject.SetActive(!mys || _mysDone);
                SetLabel(_symLabel, ElectronConfigContent.Sym[_atomMode == AtomMode.Practice ? _prZ : z], Hex("ffd6e2"));
            }

            if (_tab == 0) UpdateBadge();
            SetText(_elZ, ElectronConfigContent.Bn(z));
            SetText(_elSym, ElectronConfigContent.Sym[z]);
            SetText(_elName, ElectronConfigContent.Name[z]);
            SetText(_elUse, "কোথায় দেখি: " + ElectronConfigContent.Use[z]);
            // Proton and electron counts are hidden as "?" until a mystery is solved.
            SetText(_cP, mys && !_mysDone ? "?" : ElectronConfigContent.Bn(z) + "টি · +" + ElectronConfigContent.Bn(z));
            SetText(_cE, mys && !_mysDone ? "?" : ElectronConfigContent.Bn(z) + "টি · −" + ElectronConfigContent.Bn(z));
            int lt = ElectronConfigContent.LastType(z);
            // The last electron's shell is the last subshell in filling order that has type lt and
            // is occupied; for example, if 2p and 3p are both filled and lt is p, ln ends as 3.
            int ln = 1;
            for (int g = 0; g < ElectronConfigContent.Order.GetLength(0); g++)
                if (ElectronConfigContent.Config(z)[ElectronConfigContent.Order[g, 0], ElectronConfigContent.Order[g, 1]] > 0 && ElectronConfigContent.Order[g, 1] == lt) ln = ElectronConfigContent.Order[g, 0];
            if (z == 24 || z == 29) ln = 3; // Cr/Cu-তে শেষ ইলেকট্রন 3d-তে (3d⁵/3d¹⁰)
            SetText(_cLast, mys && !_mysDone ? "?" : ln + "spdf"[lt].ToString());

            for (int i = 0; i < _tiles.Count; i++)
            {
                // The periodic tile frame marks the practice element in Practice mode and is
                // removed while a mystery is unsolved.
                bool cur = (!mys || _mysDone) && i + 1 == (_atomMode == AtomMode.Practice ? _prZ : z);
                _tiles[i].stroke.color = cur ? CAccent : CRim;
                _tiles[i].stroke.rectTransform.offsetMin = cur ? new Vector2(-2, -2) : Vector2.zero;
                _tiles[i].stroke.rectTransform.offsetMax = cur ? new Vector2(2, 2) : Vector2.zero;
                _tiles[i].sym.color = cur ? Color.white : CInk;
            }
            for (int n = 1; n <= 4; n++)
            {
                var bar = _bars[n]; if (bar == null) continue;
                // Goals are cumulative fractions of 2n²; for n = 2 with 2s² 2p³ (max 8), s spans
                // 0–0.25, p 0.25–0.625, d stays at 0.625.
                float max = 2 * n * n, acc = 0;
                for (int l = 0; l < 3; l++)
                {
                    bar.goal[l * 2] = acc;
                    acc += cfg[n, l] / max;
                    bar.goal[l * 2 + 1] = acc;
                }
                SetText(bar.count, ElectronConfigContent.Bn(ElectronConfigContent.ShellCount(cfg, n)) + " / " + ElectronConfigContent.Bn((int)max));
                // Outside Play mode the bars jump straight to their goals instead of animating.
                if (!Application.isPlaying) System.Array.Copy(bar.goal, bar.now, 6);
                ApplyBar(bar);
            }
            var next = NextKey(z);
            foreach (var row in _orbRows)
            {
                int cnt = cfg[row.n, row.l];
                // Only Model mode marks the subshell that the next element fills.
                bool filling = _atomMode == AtomMode.Model && next.x == row.n && next.y == row.l;
                // খালি বক্স আগে থেকেই দেখা: Z ≥ 4-এ 2p, Z ≥ 10-এ 3s, Z ≥ 18-এ d
                bool show = cnt > 0 || filling || (z >= 18 && (row.l == 2)) || (z >= 4 && row.n == 2 && row.l == 1) || (z >= 10 && row.n == 3 && row.l <= 0);
                // Practice shows every row so the learner can fill any subshell.
                if (_atomMode == AtomMode.Practice) show = true;
                row.go.SetActive(show);
                if (!show) continue;
                bool hl = _hlL == row.l && _hlN == row.n;
                row.bg.color = hl ? CAccentSoft : new Color(1, 1, 1, 0.03f);
                row.stroke.color = hl ? CAccent : filling ? Fade(CAccent, 0.7f) : new Color(1, 1, 1, 0.06f);
                SetText(row.label, row.n + "spdf"[row.l].ToString() + (filling ? " ←" : ""));
                // Each row has 2l + 1 orbital boxes; Hund decides how many arrows each box shows.
                var arr = Hund(cnt, 2 * row.l + 1);
                for (int j = 0; j < row.boxes.Count; j++)
                {
                    SetText(row.boxes[j], Arrows(arr[j]));
                    row.boxImgs[j].color = filling ? Fade(CAccent, 0.9f) : Fade(LCol[row.l], 0.75f);
                }
            }
            // The configuration text, the filling order and the note always use the element's real
            // configuration, even in Practice.
            SetText(_cfg, "<b>" + ElectronConfigContent.Sym[z] + "(" + z + ")</b> → " + ElectronConfigContent.ConfigText(ElectronConfigContent.Config(z)));
            var ord = new System.Text.StringBuilder();
            var cfgC = ElectronConfigContent.Config(z);
            for (int k = 0; k < ElectronConfigContent.Order.GetLength(0); k++)
                if (cfgC[ElectronConfigContent.Order[k, 0], ElectronConfigContent.Order[k, 1]] > 0)
                {
                    if (ord.Length > 0) ord.Append(" → ");
                    ord.Append(ElectronConfigContent.Order[k, 0]).Append("spdf"[ElectronConfigContent.Order[k, 1]]);
                }
            string s2 = "ইলেকট্রন ঢোকার ক্রম: " + ord;
            if (next.x > 0) s2 += " · পরের ইলেকট্রন যাবে " + next.x + "spdf"[next.y] + "-এ";
            SetText(_order, s2);
            // Without a prepared note, shell counts are listed, adding M above Z = 10 and N above
            // Z = 18.
            if (!ElectronConfigContent.Note.TryGetValue(z, out var nt))
            {
                nt = "K = " + ElectronConfigContent.Bn(ElectronConfigContent.ShellCount(cfgC, 1)) + ", L = " + ElectronConfigContent.Bn(ElectronConfigContent.ShellCount(cfgC, 2));
                if (z > 10) nt += ", M = " + ElectronConfigContent.Bn(ElectronConfigContent.ShellCount(cfgC, 3));
                if (z > 18) nt += ", N = " + ElectronConfigContent.Bn(ElectronConfigContent.ShellCount(cfgC, 4));
                nt += " · মোট " + ElectronConfigContent.Bn(z) + "টি ইলেকট্রন।";
            }
            SetText(_note, nt);
            if (_elCard) _elCard.SetActive(_atomMode == AtomMode.Model);
            if (_mysCard) _mysCard.SetActive(mys);
            if (_prCard) _prCard.SetActive(_atomMode == AtomMode.Practice);
            if (_orbCard) _orbCard.SetActive(!mys);
            if (_shellCard) _shellCard.SetActive(!mys);
            if (_noteCard) _noteCard.SetActive(_atomMode == AtomMode.Model);
            for (int i = 0; i < _atomModes.Count; i++) SetPillOn(_atomModes[i], i == (int)_atomMode);
        }

        private Vector2Int NextKey(int z)
        {
            // Zero means there is no next subshell; RenderAtomSide checks x > 0 before naming it.
            if (z >= 30) return Vector2Int.zero;
            var a = ElectronConfigContent.Config(z); var b = ElectronConfigContent.Config(z + 1);
            var key = Vector2Int.zero;
            for (int i = 0; i < ElectronConfigContent.Order.GetLength(0); i++)
            {
                int n = ElectronConfigContent.Order[i, 0], l = ElectronConfigContent.Order[i, 1];
                // Keeps the last subshell in filling order that gains electrons from Z to Z + 1;
                // from H to He this is (1, 0), 1s.
                if (b[n, l] > a[n, l]) key = new Vector2Int(n, l);
            }
            return key;
        }

        // হুন্ডের নিয়ম—আগে প্রতিটি অরবিটালে একটা করে, তারপর জোড়া
        private static int[] Hund(int e, int k)
        {
            var b = new int[k];
            // The first k electrons take one box each, and the rest pair up from the first box; 4
            // electrons in 3 boxes give [2, 1, 1].
            for (int i = 0; i < e; i++) b[i < k ? i : i - k]++;
            return b;
        }
        private static string Arrows(int c) => c >= 2 ? "↑↓" : c == 1 ? "↑" : " ";

        private static void ApplyBar(ShellBar bar)
        {
            for (int l = 0; l < 3; l++)
            {
                var seg = bar.seg[l]; if (!seg) continue;
                seg.anchorMin = new Vector2(bar.now[l * 2], 0);
                // The Max keeps the segment from inverting while its start and end ease at
                // different moments.
                seg.anchorMax = new Vector2(Mathf.Max(bar.now[l * 2], bar.now[l * 2 + 1]), 1);
                seg.offsetMin = seg.offsetMax = Vector2.zero;
            }
        }

        // ================= interaction =================
        private void ResetAtom()
        {
            _autoFill = false;
            SetSwitch(_tAuto, false);
            _atomMode = AtomMode.Model; _hlL = -1; _sel = -1;
            _mysDone = false; _mysScoreN = _mysTryN = 0;
            SetText(_mysScore, ""); SetText(_mysMsg, "");
            for (int s = 1; s <= 4; s++) if (_shells[s] != null) _shells[s].rot = s * 0.7f;
            HideFlash(); ShowTip(null);
            // Resets the practice state and its score along with the atom.
            PracticeSet(8); _prScoreN = 0;
            SetText(_prScore, "");
            // Setting _z to 0 makes SetZ treat 1 as a change, so the atom flies in again and the H
            // flash can show, since 1 = 0 + 1.
            _z = 0;
            SetZ(1);
        }

        private void SetAuto(bool on)
        {
            _autoFill = on;
            _autoT = 0;
            SetSwitch(_tAuto, on);
            // Turning auto-fill on at Z = 30 restarts it from hydrogen.
            if (on && _z >= 30) SetZ(1);
        }

        private void SetAtomMode(AtomMode m)
        {
            // Choosing the current mode again does nothing, except Mystery, which toggles back to
            // Model.
            if (m == _atomMode && m != AtomMode.Mystery) return;
            SetAuto(false);
            _hlL = -1; _sel = -1; ShowTip(null); HideFlash();
            // The recursive call sees _atomMode still set to Mystery and m set to Model, so it
            // passes the early return and does a full Model refresh.
            if (m == AtomMode.Mystery && _atomMode == AtomMode.Mystery) { SetAtomMode(AtomMode.Model); return; }
            _atomMode = m;
            if (m == AtomMode.Mystery) { NewMystery(); return; }
            // Practice shows the learner's layout with a fly-in and a nucleus for _prZ, instead of
            // calling SetZ.
            if (m == AtomMode.Practice) { ShowAtom(PracticeConfig(), true); BuildNucleus(_prZ); RenderPractice(); RenderAtomSide(); return; }
            // Zeroing _z first forces SetZ to redraw the atom and rebuild the nucleus, replacing
            // any practice layout left behind.
            int keep = _z; _z = 0; SetZ(keep);
        }

        private void NewMystery()
        {
            int z;
            // Draws Z from 1 to 30, never the element already shown.
            do { z = 1 + Random.Range(0, 30); } while (z == _z);
            _mysDone = false;
            SetText(_mysMsg, "");
            // Zeroing _z makes SetZ treat the mystery element as a change, so it always flies in
            // and the nucleus is rebuilt.
            _z = 0;
            SetZ(z);
        }
    }
}
