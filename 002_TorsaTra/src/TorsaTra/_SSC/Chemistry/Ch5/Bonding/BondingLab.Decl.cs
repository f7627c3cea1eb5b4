/*
 * Holds the bonding lab's shared state, its colour palette, its data tables and the pooled scene
 * effects that the lab's parts draw on. BuildSparks and BuildConfetti fill pools of hidden quads.
 * Spawn, Burst and Celebrate wake pieces from those pools and give them motion, and StepSparks and
 * StepConfetti advance them by a time step until each piece's life runs out and it hides again.
 * Motes are drawn from a fixed seed and drift on closed sine paths around fixed homes. Atom, Bond
 * and Solid make the model's objects, and PlaceLetters keeps each atom's symbol label on the
 * camera side of its ball.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    // The BondingLab fields that its pieces read and write, its palette and tables, and the
    // scene effects (sparks, motes, confetti, atoms and bonds) that they call.
    public partial class BondingLab
    {
        // ─── Part selector ──────────────────────────────────────────────────
        // 0 আয়নিক · 1 সমযোজী · 2 বৈশিষ্ট্য · 3 ধাতব · 4 ভার্চুয়াল ল্যাব
        [Header("Part")]
        [Range(0, 4)] public int part = 0;
        [SerializeField] TMP_FontAsset banglaFont;
        [SerializeField, HideInInspector] int buildVersion;

        /// <summary>
        /// Holds one entry per value of part, in the same order as the selector comment above, so
        /// the 0–4 range of part matches these five entries.
        /// </summary>
        public static readonly string[] PartObjects = { "Ionic Bond", "Covalent Bond", "Ionic vs Covalent", "Metallic Bond", "Virtual Lab" };

        const string StageName = "Bonding Stage";
        const string UiName = "Bonding UI";
        const string SkyName = "Bonding Sky";

        // ─── Palette ────────────────────────────────────────────────────────
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        /// <summary>
        /// _BaseColor is the colour property of URP Lit-style shaders and _Color is the colour
        /// property of the built-in shaders; both IDs are kept for the two families.
        /// </summary>
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        static readonly Color CPink = Hex("ff8fab"), CPos = Hex("22b8cf"), CNeg = Hex("ff6b6b"), CLeaf = Hex("51cf66"), CLabel = Hex("e9ecef");
        static readonly Color CProton = Hex("e8365a"), CGold = Hex("ffd43b"), CHalo = Hex("ff9f1a"), CInner = Hex("74c0fc");
        static readonly Color CCard = Hex("1c1a26"), CInk = Hex("ece8f4"), CMuted = Hex("a7b4d6"), CLine = Hex("2e2a3c");
        static readonly Color CAccent = Hex("f06aa8"), CAccentSoft = Hex("3a1f30");
        static readonly Color CStage = Hex("0d1b3e", 0.96f), CStageInk = Hex("dbe4ff");
        static readonly Color CGood = Hex("5fd394"), CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("15285a"), CPanelCard = Hex("132554");
        static readonly Color CTeal = Hex("20c997"), CRim = Hex("7fa6ff", 0.24f);
        static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.60f);
        static readonly Color CardIdle = Hex("17295a"), CardActive = Hex("3a1a52"), CPause = Hex("1c3474");
        static readonly Color WaterBase = Hex("74c0fc", 0.16f);
        static readonly string[] ConfettiCols = { "ff8fab", "ffd43b", "51cf66", "4dabf7", "b197fc", "ff922b" };

        // Lattice spacing of the copper model, hammer-slab spacing,
        // and the half-box the free electrons drift in.
        const float SP = 0.75f, HS = 0.55f;
        /// <summary>
        /// With SP = 0.75, BX = 2.25 and BY = BZ = 1.05, so the electrons' box is three lattice
        /// spacings wide and a little over one spacing high and deep.
        /// </summary>
        const float BX = 3f * SP, BY = SP + 0.3f, BZ = SP + 0.3f;
        /// <summary>
        /// Sets the size of the spark ring; once every slot is live, Spawn reuses slots in index
        /// order, so the oldest-started spark is overwritten first.
        /// </summary>
        const int SparkCount = 220;

        // ─── Tables ─────────────────────────────────────────────────────────
        // Metal z, non-metal z(s), electrons given; rc/ra are the crystal's ion radii (0: no crystal shown).
        static readonly IonPair[] IP =
        {
            new IonPair { k = "NaCl", f = "NaCl", nm = "সোডিয়াম ক্লোরাইড", m = 11, n = new[] { 17 }, give = 1, rc = 0.20f, ra = 0.34f },
            new IonPair { k = "MgO", f = "MgO", nm = "ম্যাগনেসিয়াম অক্সাইড", m = 12, n = new[] { 8 }, give = 2, rc = 0.20f, ra = 0.30f },
            new IonPair { k = "MgCl2", f = "MgCl2", nm = "ম্যাগনেসিয়াম ক্লোরাইড", m = 12, n = new[] { 17, 17 }, give = 2, rc = 0f, ra = 0f },
        };
        // Two atoms sharing ans pairs; line is the structural formula.
        static readonly CovMol[] CM =
        {
            new CovMol { k = "H2", a = "H", b = "H", f = "H2", line = "H−H", ans = 1 },
            new CovMol { k = "Cl2", a = "Cl", b = "Cl", f = "Cl2", line = "Cl−Cl", ans = 1 },
            new CovMol { k = "HCl", a = "H", b = "Cl", f = "HCl", line = "H−Cl", ans = 1 },
            new CovMol { k = "O2", a = "O", b = "O", f = "O2", line = "O=O", ans = 2 },
            new CovMol { k = "N2", a = "N", b = "N", f = "N2", line = "N≡N", ans = 3 },
        };
        /// <summary>
        /// The first of the four entries is empty, so using a CM ans value (1, 2 or 3) directly as
        /// the index lands on a non-empty entry.
        /// </summary>
        static readonly string[] BondName = { "", "এক", "দ্বি", "ত্রি" };
        static readonly string[] CondNames = { "কঠিন লবণ", "পানি + লবণ", "চিনির দ্রবণ" };
        static Kind[] _ls;
        // The solubility substances: salt, sugar, naphthalene (a kind that does not dissolve).
        static Kind[] Sol => new[] { LS[0], LS[4], LS[2] };

        // ─── Scene and UI state ─────────────────────────────────────────────
        bool _built, _upgrade, _sceneChanged, _fresh, _paused, _down;
        int _layer, _tab, _fitFrames;
        float _flashT, _resultT;
        Vector2 _downPos, _lastScreen;
        Camera _cam;
        Transform _stage, _view, _sky;
        MaterialPropertyBlock _mpb;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;
        RectTransform _uiRoot, _mid, _resultBox, _actionBar, _titleBlock, _gTag;
        Image _resultBg, _resultStroke;
        CanvasGroup _resultGroup;
        TextMeshProUGUI _result, _resultLine, _titleLine, _badge, _flash, _tip, _hint, _gTagText, _gTitle;
        TextMeshPro _title3D, _result3D;
        ScrollRect _sideScroll, _inputScroll;
        GameObject _gCard;
        /// <summary>
        /// _gMute is the only flag in this block that starts true; the others start false.
        /// </summary>
        bool _gClosed, _gMute = true;
        int _gCur;
        Transform _sparkRoot, _confettiRoot;
        /// <summary>
        /// Index of the next slot Spawn will take in _sparks, wrapped back to 0 after the last
        /// slot.
        /// </summary>
        int _sparkNext;

        // ─── Ionic part ─────────────────────────────────────────────────────
        Transform _ioRoot, _ioGrp, _ioLat;
        IAtom _ioMetal;
        MeshRenderer _ioAttr;
        int _ioPi, _ioSent;
        float _ioShake;
        bool _ioLatOn, _ioCounted;
        List<Pill> _ioPills, _ioOpts;
        TextMeshProUGUI _ioQ, _ioMsg, _ioEqText;
        Pill _ioSend, _ioLatBtn, _ioInner, _ioAgain;

        // ─── Covalent part ──────────────────────────────────────────────────
        Transform _cvRoot, _cvGrp, _cvBall;
        CAtom _cvA, _cvB;
        int _cvI, _cvK;
        bool _cvOk, _cvSeen, _cvView;
        List<Pill> _cvPills;
        TextMeshProUGUI _cvQ, _cvMsg;
        Pill _cvP1, _cvP2, _cvP3, _cvSep, _cvViewBtn;

        // ─── Properties part ────────────────────────────────────────────────
        Beaker _prBK;
        MeshRenderer _prPlate;
        int _prMode, _prSol, _prCond, _prSpoons;
        bool _prLit;
        List<Pill> _prModes, _prSolPills, _prCondPills, _prOpts;
        GameObject _prMpCtl, _prSolCtl, _prCondCtl;
        Slider _prTemp;
        TextMeshProUGUI _prTv, _prQ, _prMsg;
        Pill _prCheck, _prDrop, _prSw, _prSpoon, _prAgain;

        // ─── Metal part ─────────────────────────────────────────────────────
        Transform _mtRoot, _mtLat, _mtPlates, _mtHam, _mtHamM, _mtHamI, _mtSlabM, _mtSlabI;
        MeshRenderer _mtFlame;
        bool _mtAsked, _mtBat, _mtHeat, _mtShattered;
        int _mtHits;
        List<Pill> _mtOpts;
        TextMeshProUGUI _mtQ, _mtMsg, _mtCBat, _mtCHeat, _mtCHam;
        Pill _mtBatBtn, _mtHeatBtn, _mtHamBtn, _mtReset;

        // ─── Work (virtual lab) part ────────────────────────────────────────
        Transform _lbRoot, _lbCrys;
        Beaker _lbBK;
        int _lbI;
        float _lbDay, _lbWatch;
        bool _lbDrop, _lbCrysMode, _lbCDone;
        List<Pill> _lbPills, _lbCOpts;
        GameObject _lbAskCard, _lbCAskCard, _lbDayCard;
        Slider _lbDaySlider;
        TextMeshProUGUI _lbQ, _lbMsg, _lbDv;
        Pill _lbCrysPill, _lbDropBtn, _lbSwBtn, _lbIon, _lbCov, _lbSaltBtn, _lbSugarBtn, _lbBack;

        /// <summary>
        /// Sizes everything from the model's extents so that the burst looks the same at any scale.
        /// Example: r = 2 and up = 3 give R = 3, gravity 3.3, terminal speed 1.26, flutter 0.12 and
        /// a launch point at y = 2.46. Spark pieces get an omnidirectional throw with a short life,
        /// while paper flakes get a sideways-and-up throw, a tumble and a long life.
        /// </summary>
        void Celebrate(Vector3 at)
        {
            // Outside play mode the pieces stay hidden, so nothing is left switched on in the
            // edited scene.
            if (!Application.isPlaying) return;
            ContentExtents(out float r, out float up);
            // The floor of 1 keeps throw speeds, sizes and gravity from shrinking to nothing when
            // the extents are tiny or zero.
            r = Mathf.Max(1f, r); up = Mathf.Max(1f, up);
            float R = Mathf.Max(r, up);   // one lengthscale for drift, size, throw
            _cfGravity = up * 1.1f;
            _cfTerminal = up * 0.42f;
            _cfFlutter = r * 0.06f;
            Vector3 loc = new Vector3(0f, up * 0.82f, 0f);   // high over the model
            foreach (var a in _confetti)
            {
                a.t.gameObject.SetActive(true);
                // A jitter of 4% of R keeps pieces from starting at exactly the same point and
                // overlapping.
                a.t.localPosition = loc + UnityEngine.Random.insideUnitSphere * R * 0.04f;
                if (a.spark)                       // short-lived spark: thrown in every direction, fixed lifetime
                {
                    // Launch speed is between 0.25 R and 0.60 R; StepConfetti then damps it
                    // quickly.
                    a.v = UnityEngine.Random.onUnitSphere * R * (0.25f + UnityEngine.Random.value * 0.35f);
                    // The life is 0.4–0.7 s. max keeps the starting life, so StepConfetti can use
                    // life/max as a 1→0 fade ratio.
                    a.max = a.life = 0.4f + UnityEngine.Random.value * 0.3f;
                    a.size = Vector3.one * R * (0.07f + UnityEngine.Random.value * 0.05f);
                    a.t.localScale = a.size;
                    continue;
                }
                // Thrown sideways and upward, with a random tumble.
                a.v = new Vector3(
                    UnityEngine.Random.Range(-1f, 1f) * r * 1.05f,
                    UnityEngine.Random.Range(0.15f, 0.9f) * up * 0.9f,
                    UnityEngine.Random.Range(-0.4f, 0.4f) * R * 0.2f);
                a.axis = UnityEngine.Random.onUnitSphere;  // tumble axis set at launch
                // The tumble rate is 240–620 degrees per second, and the sign is chosen at random.
                a.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                a.phase = UnityEngine.Random.value * 6.283f;   // flutter seed (an angle)
                // sway lies between 0.5 and 1.5 and sets both the flutter amplitude and the
                // flutter rate in StepConfetti.
                a.sway = 0.5f + UnityEngine.Random.value;
                // Flakes live 3.4 s plus up to 1.2 extra seconds, so they do not all vanish
                // together.
                a.max = a.life = 3.4f + UnityEngine.Random.value * 1.2f;
                // The flake width is 0.024–0.036 R and its height is 50–70% of that width; z stays
                // 1 because the quad is flat.
                float rr = R * (0.024f + UnityEngine.Random.value * 0.012f);
                a.size = new Vector3(rr, rr * (0.5f + UnityEngine.Random.value * 0.2f), 1f);
                a.rot = UnityEngine.Random.rotation;
                a.t.localRotation = a.rot;
                a.t.localScale = a.size;
                Tint(a.r, a.c, a.c * 0.08f);
            }
        }

        /// <summary>
        /// Advances every live confetti piece by dt. Sparks fly straight and fade, while flakes
        /// fall under gravity with horizontal drag, a capped fall speed, a side-to-side flutter and
        /// a tumble. A piece is hidden once its life reaches zero.
        /// </summary>
        void StepConfetti(float dt)
        {
            // A zero or negative step leaves every piece where it is, so a frozen clock freezes
            // the confetti.
            if (dt <= 0f) return;
            float terminalXZ = Mathf.Exp(-dt * 1.3f);   // frame-rate independent horizontal drag
            foreach (var a in _confetti)
            {
                // Pieces that have ended or were never launched are skipped, so their transforms
                // are not touched.
                if (a.life <= 0f) continue;
                a.life -= dt;
                if (a.spark)
                {
                    a.t.localPosition += a.v * dt;
                    // Spark speed decays by exp(-4·dt), which is about 6.5% per frame at 60 fps.
                    a.v *= Mathf.Exp(-dt * 4f);
                    float f = Mathf.Clamp01(a.life / a.max);   // 1→0 fade + shrink
                    a.t.localScale = a.size * (0.3f + 0.7f * f);
                    // Alpha goes as f², so a spark at half its life shows a quarter of
                    // glowStrength.
                    TintColor(a.r, new Color(a.c.r, a.c.g, a.c.b, f * f * glowStrength));
                    if (a.life <= 0f) a.t.gameObject.SetActive(false);
                    continue;
                }
                a.v.y -= _cfGravity * dt;
                a.v.x *= terminalXZ; a.v.z *= terminalXZ;
                // The lerp applies only while falling faster than the terminal speed. Its weight,
                // 1−exp(−5·dt), is about 0.08 at 60 fps, so the cap is eased in rather than
                // snapped.
                if (a.v.y < -_cfTerminal)   // ease the fall toward terminal speed
                    a.v.y = Mathf.Lerp(a.v.y, -_cfTerminal,
                                       1f - Mathf.Exp(-dt * 5f));
                // The flutter rate is 2.6 + 1.6·sway radians per second, which is 3.4 to 5.0 for
                // sway in 0.5–1.5.
                a.phase += dt * (2.6f + a.sway * 1.6f);
                var flutter = new Vector3(
                    Mathf.Cos(a.phase),
                    0f,
                    Mathf.Sin(a.phase * 0.8f)) * (a.sway * _cfFlutter);
                // Flutter is weighted by the fall speed over the terminal speed: 0 while the flake
                // still rises and full once it falls at terminal speed. Max(0.01) keeps the
                // division finite if the terminal speed is zero.
                a.t.localPosition += (a.v + flutter * Mathf.Clamp01(-a.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                a.rot = Quaternion.AngleAxis(a.spin * dt, a.axis) * a.rot;
                a.t.localRotation = a.rot;
                // Shrinks the flake over its last 0.7 s. Example: with 0.35 s left the ratio is
                // 0.5, and SmoothStep also gives 0.5, so the flake is at half size.
                float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(a.life / 0.7f));
                a.t.localScale = new Vector3(a.size.x * fade, a.size.y * fade, 1f);
                if (a.life <= 0f) a.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Setting life to 0 makes StepConfetti skip each piece. The transform check tolerates
        /// pieces whose objects were already destroyed.
        /// </summary>
        void ClearConfetti()
        {
            foreach (var a in _confetti)
            {
                a.life = 0f;
                if (a.t) a.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Centres t between a and b, turns its local up axis toward b − a and sets local Y scale
        /// to the distance. Example: a = (0,0,0), b = (0,2,0) gives position (0,1,0), no rotation
        /// and scale (thick, 2, thick). A near-zero span falls back to straight up, so normalising
        /// never divides by zero.
        /// </summary>
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            var d = b - a;
            t.localPosition = (a + b) * .5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }

        Material SparkMat
        {
            get
            {
                // The white base colour lets each spark's and mote's own colour come from the
                // TintColor call made on its renderer.
                return Unlit("spark_white", Color.white, true, GlowTex, true);
            }
        }

        // আগে থেকে তৈরি ছোটো স্ফুলিঙ্গের পুল
        void BuildSparks()
        {
            // Builds all SparkCount sparks up front and hides them, so Spawn only has to reuse
            // them. Each transform goes into _billboards as well as into the spark list.
            _sparkRoot = Node("Sparks", _view).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var go = Node("Spark", _sparkRoot);
                var mf = Get<MeshFilter>(go);
                var mr = Get<MeshRenderer>(go);
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
                go.SetActive(false);
                _billboards.Add(go.transform);
                _sparks.Add(new Spark { t = go.transform, r = mr });
            }
        }

        /// <summary>
        /// Starts one spark in the next ring slot, even if that slot is still live. It returns at
        /// once when the pool is empty or the game is not playing.
        /// </summary>
        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            // চক্রাকার একটি স্থান খুলে নেওয়া
            var sp = _sparks[_sparkNext];
            // Example: with 220 sparks, slot 219 is followed by slot 0.
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            sp.t.gameObject.SetActive(true);
            sp.t.localPosition = local;
            sp.t.localScale = Vector3.one * size;
            sp.v = vel; sp.c = c; sp.size = size;
            // The floor of 0.05 s keeps max positive, so StepSparks' life/max ratio is always
            // defined.
            sp.life = sp.max = Mathf.Max(0.05f, life);
            sp.drag = drag;
            TintColor(sp.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        /// <summary>
        /// Starts n sparks from one point. Each spark gets a random direction at 40–100% of speed
        /// and 60–100% of life, with the default drag.
        /// </summary>
        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            for (int i = 0; i < n; i++)
            {
                Vector3 d = Random.onUnitSphere * (speed * Random.Range(0.4f, 1f));
                Spawn(local, d, c, size, life * Random.Range(0.6f, 1f));
            }
        }

        /// <summary>
        /// Moves and fades each live spark; a spark is hidden on the step in which its life drops
        /// to zero or below.
        /// </summary>
        void StepSparks(float dt)
        {
            if (dt <= 0f) return;
            foreach (var sp in _sparks)
            {
                if (sp.life <= 0f) continue;
                sp.life -= dt;
                if (sp.life <= 0f)
                {
                    sp.t.gameObject.SetActive(false);
                    continue;
                }
                sp.t.localPosition += sp.v * dt;
                // Drag is given per 1/60 s, so raising it to dt·60 keeps the same slowdown at any
                // frame rate. At 30 fps a drag of 0.96 becomes 0.9216 per frame.
                sp.v *= Mathf.Pow(sp.drag, dt * 60f);
                float frac = sp.life / sp.max;
                // Scale falls from the full size to 40% of it as life runs out.
                sp.t.localScale = Vector3.one * (sp.size * (0.4f + 0.6f * frac));
                TintColor(sp.r, new Color(sp.c.r, sp.c.g, sp.c.b,
                    Mathf.Clamp01(frac * glowStrength)));
            }
        }

        /// <summary>
        /// Ends every spark at once by zeroing its life and hiding it; destroyed transforms are
        /// skipped.
        /// </summary>
        void ClearSparks()
        {
            foreach (var sp in _sparks)
            {
                sp.life = 0f;
                if (sp.t) sp.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Scatters count motes uniformly within ±box around center.
        /// </summary>
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var root = Node("Motes", _view).transform;
            // The fixed seed of 17 gives the same homes, sizes and colours on every build.
            var rng = new System.Random(17);
            // R returns a uniform value between a and b from the seeded generator.
            float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
            for (int i = 0; i < count; i++)
            {
                var go = Node("Mote", root);
                Get<MeshFilter>(go).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(go);
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                _billboards.Add(go.transform);
                var c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var m = new Mote
                {
                    t = go.transform, r = mr, c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f), sp = R(0.15f, 0.45f),
                    size = R(0.04f, 0.12f), a = R(0.15f, 0.45f),
                };
                go.transform.localPosition = m.home;
                go.transform.localScale = Vector3.one * m.size;
                // Motes start at half their base alpha; StepMotes sets the alpha again on each
                // call.
                TintColor(mr, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        /// <summary>
        /// Positions each mote from absolute time t and not from a step, so the same t always gives
        /// the same layout. Each axis runs at a different rate around home, which traces a closed
        /// looping path.
        /// </summary>
        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                // Motes whose objects were destroyed are skipped but kept in the list.
                if (!m.t) continue;
                float u = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(
                    Mathf.Sin(u) * m.amp.x,
                    Mathf.Sin(u * 0.7f + 1.3f) * m.amp.y,
                    Mathf.Cos(u * 0.9f) * m.amp.z);
                // The brightness factor swings from 0.10 to 1.00 and multiplies the mote's alpha
                // and glowStrength.
                float fade = 0.55f + 0.45f * Mathf.Sin(u * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * fade * glowStrength));
            }
        }

        // ---------- রঙিন কাগজের টুকরা (কনফেটি) ---------------------------------
        Material ConfettiPaper(bool foil)
        {
            // Passes Persist a key and a factory that builds the material. Foil is smoother and
            // metallic, and paper is matte. Each HasProperty check lets a shader without that
            // property still be used. Culling is turned off so that both faces of a tumbling flake
            // render.
            return Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
            {
                var m = LitBase();
                m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(m, Color.white);
                if (m.HasProperty("_Smoothness"))
                    m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                if (m.HasProperty("_Metallic"))
                    m.SetFloat("_Metallic", foil ? 0.75f : 0f);
                if (m.HasProperty("_Cull"))
                    m.SetFloat("_Cull", (float)CullMode.Off);
                m.doubleSidedGI = true;
                return m;
            });
        }

        /// <summary>
        /// Fills the pool with 56 paper flakes and 10 glints, 66 pieces in all. Colours cycle
        /// through cols by i mod 6. Every fifth flake (i = 0, 5, 10, …) is foil instead: even i
        /// takes the first foil colour and odd i the second.
        /// </summary>
        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view).transform;
            string[] cols = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            for (int i = 0; i < 56; i++)
            {
                var c = Hex(cols[i % cols.Length], 1f);
                bool foil = i % 5 == 0;
                if (foil) c = i % 2 == 0 ? Hex("f2c94c", 1f) : Hex("e3e8ef", 1f);
                var mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c });
            }
            // নরম আলোর ঝলক (ছোটো বিন্দু)
            for (int i = 0; i < 10; i++)
            {
                // Every third glint (i = 0, 3, 6, 9) takes the tinted colour; the rest are white.
                var c = i % 3 == 0 ? Hex("ffe9a8", 1f) : Color.white;
                var mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                // spark = true makes Celebrate and StepConfetti treat a glint as a short
                // omnidirectional burst instead of a falling flake.
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c,
                    spark = true });
            }
        }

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
        /// Gives H 0.30, B, C, N and O 0.42, F 0.40, and every other symbol 0.55.
        /// </summary>
        static float ElRad(string s) => s switch
        {
            "H" => 0.30f,
            "C" or "N" or "O" or "B" => 0.42f,
            "F" => 0.40f,
            _ => 0.55f,
        };

        /// <summary>
        /// The material name is "atom_" plus the symbol, so there is one name per element. The six
        /// listed metals get 0.74 and 0.5 as Lit's two numeric arguments, where other elements get
        /// 0.58 and 0.05.
        /// </summary>
        Material ElMat(string s)
        {
            Color c = ElColor(s);
            bool metal = s is "Ag" or "Al" or "Fe" or "Cu" or "Zn" or "Pb";
            return Lit("atom_" + s, c, metal ? 0.74f : 0.58f, metal ? 0.5f : 0.05f,
                       c * 0.06f);
        }

        /// <summary>
        /// Every bond uses this one material name; the getter calls Lit on each access.
        /// </summary>
        Material BondMat => Lit("bond_dark", Hex("3a4656"), 0.6f, 0.1f, Color.black);

        // Atom = element-coloured ball + its symbol label, tracked in _letters.
        MeshRenderer Atom(Transform parent, string objName, string sym, float r,
                          bool keep = false)
        {
            // Setting the scale to 2r after Ball makes the ball's scale equal its diameter, which
            // PlaceLetters relies on when it halves lossyScale.
            MeshRenderer m = Ball(parent, objName, r, () => ElMat(sym), keep);
            m.transform.localScale = Vector3.one * (r * 2f);
            Color lc = ElColor(sym);
            // Weighted luminance uses 0.30/0.59/0.11. When it is above 0.72 the label takes the
            // dark ink, otherwise white, so bright balls get dark text.
            bool darkIsh = lc.r * 0.30f + lc.g * 0.59f + lc.b * 0.11f > 0.72f;
            // Label size scales with the radius: Cl at 0.55 gets 4.29 (two letters, ×7.8), and H
            // at 0.30 gets 2.76 (one letter, ×9.2).
            TextMeshPro t = Label(parent, sym, darkIsh ? Hex("1b2430") : Color.white,
                                  r * (sym.Length > 1 ? 7.8f : 9.2f),
                                  objName + " Symbol", false);
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = m.transform.localPosition;
            // The label is paired with the ball's transform so that PlaceLetters can move it
            // later.
            _letters.Add(new(t, m.transform));
            return m;
        }

        // Keep each tracked letter on the camera side of its atom.
        void PlaceLetters()
        {
            // Walks backwards so that RemoveAt does not skip the next pair. Pairs whose label or
            // ball was destroyed are dropped, and inactive labels are left where they are.
            Camera c = Cam;
            if (!c) return;
            Vector3 camPos = c.transform.position;
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TextMeshPro t = _letters[i].Key;
                Transform a = _letters[i].Value;
                if (!t || !a) { _letters.RemoveAt(i); continue; }
                if (!t.gameObject.activeInHierarchy) continue;
                Vector3 ap = a.position;
                // Half of lossyScale.x is the world radius because Atom sets scale to the
                // diameter. Example: scale 1.1 gives a radius of 0.55, and the label sits 0.6325
                // from the centre, toward the camera.
                float rr = a.lossyScale.x * 0.5f;
                t.transform.position = ap + (camPos - ap).normalized * (rr * 1.15f);
            }
        }

        /// <summary>
        /// Makes one cylinder object and stretches it from a to b through Rod, with the shared bond
        /// material.
        /// </summary>
        Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick,
                       bool keep = false)
        {
            MeshRenderer m = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one,
                                     keep);
            Rod(m.transform, a, b, thick);
            return m.transform;
        }

        /// <summary>
        /// With keep false the given position, rotation and scale are always applied. With keep
        /// true they are applied only while _fresh is set; otherwise the transform MeshObj returns
        /// is left as it is.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat,
                           Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            var mr = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || !keep)
            {
                mr.transform.localPosition = pos;
                mr.transform.localRotation = rot;
                mr.transform.localScale = scale;
            }
            return mr;
        }
    }
}
