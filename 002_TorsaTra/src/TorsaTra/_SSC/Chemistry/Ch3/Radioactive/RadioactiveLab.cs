/*
 * Builds and runs the agriculture stage of the radioactivity lab, where fertiliser tagged with
 * radioactive phosphorus goes into a paddy field and a Geiger probe tracks it through a rice
 * plant; the file also declares fields that the other stages of the partial class use.
 * BuildAgriStage creates the soil, water, plant, roots, granules, probe, insects, a pool of flow
 * dots and the click audio. ResetAgri returns the stage to its state before fertiliser; AddFert
 * must run before ToggleTime can start the clock. UpdateAgri advances one progress value, _aProg,
 * and derives the four part levels in _lvl from it. Those levels drive both the glow tints and the
 * counter rate, so what is seen and what is heard stay in step.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    [ExecuteAlways]
    [DefaultExecutionOrder(1000)]
    public partial class RadioactiveLab : MonoBehaviour
    {
        /// <summary>
        /// Selects one of the five sections; the 0–4 range matches TabCount.
        /// </summary>
        [Header("Part"), Tooltip("0 তেজস্ক্রিয়তা, 1 চিকিৎসা, 2 কৃষি, 3 বিদ্যুৎ, 4 ক্ষতিকর প্রভাব"), Range(0, 4)]
        public int part;
        [SerializeField] TMP_FontAsset banglaFont;
        [SerializeField, HideInInspector] int buildVersion;

        const string StageName = "Radioactive Stage", UiName = "Radioactive UI", SkyName = "Radioactive Sky";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch3/Radioactive Isotope/Generated";
        const int BuildVersion = 3;
        bool _upgrade;
        const int TabCount = 5;

        /// <summary>
        /// Marked NonSerialized, so it starts false again whenever Unity deserializes the
        /// component, unlike the serialized fields above.
        /// </summary>
        [NonSerialized] bool _built;
        Camera _cam;
        Transform _stage, _view, _sky;
        int _tab; bool _paused; float _flashT, _lift; int _fitFrames;
        Vector2 _lastScreen;
        Vector2 _downPos; bool _down;

        bool _fresh, _sceneChanged;
        int _layer;
        MaterialPropertyBlock _mpb;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;

        RectTransform _uiRoot, _mid;
        ScrollRect _sideScroll, _inputScroll;
        TextMeshProUGUI _badge, _flash, _tip, _hint;

        // decay
        const float DecayR = 0.3f, NucX = -4.2f, WallX = 0.9f, ScreenX = 6.1f;
        Transform _dRoot, _dNuc, _dCore, _dScreen;
        MeshRenderer _screenR;
        float _coreDim, _screenFlash, _wallHitT;
        Transform _wallHit;
        MeshRenderer _wallHitR;
        int _tRay, _tWall;
        bool _tGuess;
        List<Pill> _tRayPills, _tWallPills;
        Pill _gStop, _gPass;
        TextMeshProUGUI _dMsg;
        RectTransform _askCard;

        const int SparkCount = 220;
        Transform _sparkRoot, _confettiRoot;
        int _sparkNext;
        Material _pMat, _nMat;
        Ch3Guide _guide;

        // harmful effects
        const int DnaN = 26;
        const float DnaRad = 0.85f, DnaPitch = 0.32f, DnaX = 1.6f;
        Transform _hRoot, _dna, _src, _shield;
        TextMeshPro _shieldLabel;
        int _hits;
        float _hRun;
        bool _hSh;
        Pill _goPill;
        Slider _hdSlider, _htSlider;
        TextMeshProUGUI _hdVal, _htVal, _hMsg, _hitVal;
        SwitchRow _shSw;
        Meter _doseMeter;

        // medicine
        const int GcW = 112, GcH = 144;
        Transform _torsoT, _heartT, _heartGlow;
        MeshRenderer _heartGlowR;
        float _bloodU;
        Transform _body, _mCam, _gantry, _seed, _tumor, _tglow;
        MeshRenderer _beamR, _loopR, _tglowR;
        TextMeshPro _mCamLabel;
        int _mi;
        bool _mRun, _askOpen;
        float _accum, _hlH;
        Texture2D _gcTex;
        Color32[] _gcPx;
        bool _gcDirty;
        List<Pill> _zonePills;
        Pill _actPill;
        TextMeshProUGUI _mQ, _mMsg, _hlVal, _cTitle, _cText;
        Meter _hlMeter, _cureMeter;
        Slider _hlSlider;
        RectTransform _mAsk;
        GameObject _diagBlock, _cureBlock;
        Vector3[] _armTo, _mouth;

        // power
        const float FisR = 0.26f;
        Transform _fisRoot, _uNuc, _heat, _rx, _cher;
        TextMeshPro _uLabel;
        MeshRenderer _heatR, _cherR;
        int _fState;
        float _fT;
        bool _slow, _rxOn, _rxRun, _rxWon;
        float _rxN, _rxT, _rxG, _rxKick, _rxKickT, _rxLow;
        int _orderI;
        float _badT;
        Pill _badPill, _firePill, _rxStartPill;
        SwitchRow _slowSw;
        GameObject _fisCtrl, _rxCtrl;
        Slider _rodSlider;
        TextMeshProUGUI _rodVal, _rxMsg, _oMsg, _appMsg;
        RectTransform _needle;
        Meter _mwMeter, _gtMeter;
        List<Pill> _tiles, _apps;
        bool _plantRun;

        /// <summary>
        /// Empties every agriculture list so a rebuild can refill them without stale entries.
        /// Setting _probePills to null makes PickProbe skip its pill highlighting until new pills
        /// exist.
        /// </summary>
        void ClearAgriRefs()
        {
            _roots.Clear(); _rootPaths.Clear(); _leaves.Clear(); _leafAngle.Clear(); _grains.Clear(); _grans.Clear(); _granRoot2.Clear(); _flows.Clear(); _bugs.Clear(); _wings.Clear();
            _probePills = null;
        }

        // --------------------------------------------------------------- stage

        Transform _plant, _probe, _granRoot;
        MeshRenderer _waterR, _stemR;
        bool _hasF, _aRun, _sound;
        float _aProg, _cps, _tickAcc;
        int _gpart;
        AudioSource _audio;
        AudioClip _tick;
        Pill _fertPill, _timePill;
        List<Pill> _probePills;
        TextMeshProUGUI _gm, _aMsg, _fzVal, _pzVal, _fMsg, _pMsg;
        SwitchRow _soundSw;
        Slider _fzSlider, _pzSlider;
        Meter _fy, _fw, _fe, _pk, _pb;
        const int RootCount = 10, LeafCount = 9, GrainCount = 26, GranCount = 34;

        /// <summary>
        /// Every part shares one seeded System.Random, so the leaves, grains, roots and granules
        /// come out in the same layout on every build. Adding, removing or reordering any draw
        /// shifts every value drawn after it.
        /// </summary>
        void BuildAgriStage()
        {
            Transform stage = Node("Agriculture Model", _view).transform;
            // The offset is applied only on a fresh build; otherwise the node keeps whatever
            // position it already has.
            if (_fresh) stage.localPosition = AgriOff;

            Texture2D soilTex = Persist("tex_soil", SoilTexture);
            Solid(stage, "Soil", BoxMesh, TexGlass("soil", new Color(1f, 1f, 1f, 0.62f), soilTex, 0.15f),
                new Vector3(0, -0.8f, 0), new Vector3(3.4f, 1.6f, 2.2f), Quaternion.identity);
            _waterR = Solid(stage, "Water", BoxMesh,
                Glass("paddy_water", Hex("4dabf7", 0.35f), 0.95f, Hex("0b2340", 1f) * 0.4f),
                new Vector3(0, 0.03f, 0), new Vector3(3.4f, 0.06f, 2.2f), Quaternion.identity);

            _plant = Node("Rice Plant", stage).transform;
            var rnd = new System.Random(11);
            for (int i = 0; i < LeafCount; i++)
            {
                float len = rnd.Range(1.4f, 2.1f), bend = rnd.Range(0.12f, 0.3f);
                float ang = i / (float)LeafCount * 360f;
                int li = i;
                // The length and bend are drawn before Persist is called, so the random sequence
                // stays the same whether or not the mesh factory actually runs.
                Mesh lm = Persist("mesh_leaf_" + li, () => LeafMesh(len, 0.07f, bend));
                var leaf = Solid(_plant, "Leaf " + (i + 1).ToString("00"), lm,
                    TwoSided("leaf", Hex("2f9e44", 1f), 0.45f, Color.black),
                    new Vector3(Mathf.Cos(ang * Mathf.Deg2Rad) * 0.03f, 0, Mathf.Sin(ang * Mathf.Deg2Rad) * 0.03f), Vector3.one, Quaternion.Euler(0f, ang, 0f));
                _leaves.Add(leaf);
                _leafAngle.Add(ang);
            }
            _stemR = MeshObj(_plant, "Stem",
                Persist("mesh_stem", () => TubeAlong(StemPath, 0.03f, 0.018f, 40)),
                Lit("stem", Hex("5c940d", 1f), 0.4f), Vector3.one);

            var grainMat = Lit("grain", Hex("fab005", 1f), 0.5f, 0.05f);
            for (int i = 0; i < GrainCount; i++)
            {
                // Grains sit on the upper part of the stem spline, with t running from 0.62 up to
                // about 0.985 (at i = 25, 0.62 + 25/26 × 0.38).
                float t = 0.62f + i / (float)GrainCount * 0.38f;
                Vector3 p = Spline(StemPath, t) + new Vector3(rnd.Range(-0.05f, 0.05f), rnd.Range(-0.06f, 0.02f), rnd.Range(-0.05f, 0.05f));
                _grains.Add(Solid(_plant, "Grain " + (i + 1).ToString("00"), SphereMesh, grainMat,
                    p, new Vector3(0.07f, 0.044f, 0.044f), Quaternion.Euler(0, 0, rnd.Range(-57f, 57f))));
            }

            var rootMat = Lit("root", Hex("d8c3a5", 1f), 0.25f);
            var roots = Node("Roots", stage).transform;
            for (int i = 0; i < RootCount; i++)
            {
                // Spreads the roots evenly around the circle, with i/10 matching RootCount, then
                // jitters each angle by up to ±0.2 rad.
                float a = i / 10f * Mathf.PI * 2f + rnd.Range(-0.2f, 0.2f);
                float ca = Mathf.Cos(a), sa = Mathf.Sin(a);
                float reach = rnd.Range(0.3f, 0.5f), deep = rnd.Range(0.4f, 0.75f), depth = rnd.Range(0.9f, 1.3f);
                // Each root path has four points running from the stem base down to its tip. Index
                // 3 is the tip, and the fertiliser granules later scatter around it.
                Vector3[] path = { Vector3.zero, new Vector3(ca * 0.15f, -0.25f, sa * 0.15f), new Vector3(ca * reach, -0.6f, sa * reach), new Vector3(ca * deep, -depth, sa * deep) };
                _rootPaths.Add(path);
                int ri = i;
                _roots.Add(MeshObj(roots, "Root " + (i + 1).ToString("00"),
                    Persist("mesh_root_" + ri, () => TubeAlong(path, 0.016f, 0.008f)), rootMat, Vector3.one));
            }

            // ---- the fertiliser that goes into the soil, the plant's new supply ------
            _granRoot = Node("Fertilizer", stage).transform;
            var granMat = Lit("fert_granule", Hex("d3f9d8", 1f), 0.6f, 0, Hex("8ce99a", 1f) * 1.6f);
            for (int i = 0; i < GranCount; i++)
            {
                // Assigns granules to roots round-robin: 34 granules over 10 roots gives roots 0–3
                // four granules each and the rest three. _granRoot2 keeps that root index for each
                // granule, in the same order as _grans.
                int r = i % RootCount;
                Vector3 tip = _rootPaths[r][3] + new Vector3(rnd.Range(-0.18f, 0.18f), rnd.Range(-0.15f, 0.15f), rnd.Range(-0.18f, 0.18f));
                var g = Ball(_granRoot, "Granule " + (i + 1).ToString("00"), 0.03f, () => granMat);
                // As with the stage offset, a granule is placed near its root tip only on a fresh
                // build.
                if (_fresh) g.transform.localPosition = tip;
                Glow(g.transform, Hex("8ce99a", 0.75f), 5f, "Glow");
                _grans.Add(g);
                _granRoot2.Add(r);
            }

            _probe = Node("Geiger Probe", stage).transform;
            Solid(_probe, "Tube", CylMesh, Lit("probe_metal", Hex("868e96", 1f), 0.8f, 0.85f), Vector3.zero, new Vector3(0.1f, 0.6f, 0.1f), Quaternion.Euler(0, 0, 90));
            Solid(_probe, "Window", CylMesh, Lit("probe_window", Hex("212529", 1f), 0.9f, 0.2f), new Vector3(-0.31f, 0, 0), new Vector3(0.11f, 0.03f, 0.11f), Quaternion.Euler(0, 0, 90));
            Solid(_probe, "Handle", BoxMesh, Lit("probe_handle", Hex("fab005", 1f), 0.5f, 0.05f), new Vector3(0.4f, 0, 0), new Vector3(0.25f, 0.18f, 0.12f), Quaternion.identity);

            var bugs = Node("Insects", stage, false).transform;
            var bugMat = Lit("insect", Hex("2b2f36", 1f), 0.7f, 0.2f);
            var wingMat = Unlit("wing", Hex("e7f5ff", 0.45f), false, null, true);
            // Each insect adds exactly two wings, left then right, so wing 2k and 2k+1 belong to
            // insect k.
            for (int i = 0; i < 4; i++)
            {
                var b = Node("Insect", bugs, false).transform;
                Solid(b, "Body", SphereMesh, bugMat, Vector3.zero, new Vector3(0.09f, 0.05f, 0.05f), Quaternion.identity);
                Transform wl = Solid(b, "Wing L", QuadMesh, wingMat, new Vector3(0, 0.03f, 0.04f), new Vector3(0.07f, 0.1f, 1f), Quaternion.Euler(80, 0, 0)).transform;
                Transform wr = Solid(b, "Wing R", QuadMesh, wingMat, new Vector3(0, 0.03f, -0.04f), new Vector3(0.07f, 0.1f, 1f), Quaternion.Euler(100, 0, 0)).transform;
                _bugs.Add(b); _wings.Add(wl); _wings.Add(wr);
            }

            // ---- what flows through the plant once the phosphorus is in the soil -------------
            var flows = Node("Flows", stage, false).transform;
            // A fixed pool of 60 dots is built hidden. Flows are taken from this pool rather than
            // created at run time, and StopFlow returns a dot by hiding it.
            for (int i = 0; i < 60; i++)
            {
                GameObject fg = Node("Dot", flows, false);
                Get<MeshFilter>(fg).sharedMesh = QuadMesh;
                var fr = Get<MeshRenderer>(fg);
                fr.sharedMaterial = SparkMat; fr.shadowCastingMode = ShadowCastingMode.Off;
                fg.transform.localScale = Vector3.one * 0.09f;
                fg.SetActive(false);
                _billboards.Add(fg.transform);
                _flows.Add(new Traveler { t = fg.transform, r = fr });
            }

            GameObject au = Node("Geiger Audio", transform, false);
            _audio = Get<AudioSource>(au);
            // spatialBlend 0 makes the clicks fully 2D, so they sound the same wherever the camera
            // is.
            _audio.playOnAwake = false; _audio.spatialBlend = 0; _audio.volume = 0.5f;
            _tick = Own(MakeTick());
        }

        // The clicking is the whole argument of the stage: it is what turns "phosphorus moves in a
        // plant" from a claim into something the learner can hear for themselves.
        static AudioClip MakeTick()
        {
            // 1323 samples at 44100 Hz give a 30 ms click.
            int n = 1323;
            var s = new float[n];
            for (int i = 0; i < n; i++)
            {
                // A 1900 Hz square wave plus noise, both shaped by exp(−180t). By the last sample
                // the envelope is about exp(−5.4) ≈ 0.0045, so the click ends near silence. Peak
                // amplitude is at most 0.35 + 0.25 = 0.6.
                float t = i / 44100f, env = Mathf.Exp(-t * 180f);
                s[i] = (Mathf.Sin(t * Mathf.PI * 2f * 1900f) > 0 ? 1f : -1f) * env * 0.35f
                     + (UnityEngine.Random.value * 2f - 1f) * env * 0.25f;
            }
            var c = AudioClip.Create("GeigerTick", n, 1, 44100, false);
            c.SetData(s, 0);
            return c;
        }

        /// <summary>
        /// Paints a 128×128 repeating soil texture with mipmaps. A brown base is overlaid with 1400
        /// small blotches from a seed of 5, so the pattern is the same on every build.
        /// </summary>
        static Texture2D SoilTexture()
        {
            var t = new Texture2D(128, 128, TextureFormat.RGBA32, true) { name = "RadSoil" };
            t.wrapMode = TextureWrapMode.Repeat;
            var rnd = new System.Random(5);
            var px = new Color[128 * 128];
            Color baseC = new Color(0.35f, 0.24f, 0.16f, 1f);
            for (int i = 0; i < px.Length; i++) px[i] = baseC;
            // blotches, not pinpricks: the soil has to read as soil at the camera distance
            for (int i = 0; i < 1400; i++)
            {
                // Each blotch gets a random earthy colour and a blend strength of 0.3–0.8, and
                // covers 1–3 pixels in each direction.
                var c = new Color((60f + (float)rnd.NextDouble() * 80f) / 255f, (40f + (float)rnd.NextDouble() * 50f) / 255f, (20f + (float)rnd.NextDouble() * 30f) / 255f, 1f);
                float amt = 0.3f + (float)rnd.NextDouble() * 0.5f;
                int bx = rnd.Next(128), by = rnd.Next(128), w = 1 + rnd.Next(3), h = 1 + rnd.Next(3);
                for (int y = by; y < by + h; y++)
                    for (int x = bx; x < bx + w; x++)
                    {
                        // The modulo wraps blotches that cross an edge onto the opposite side, so
                        // the Repeat wrap mode tiles without visible seams.
                        int idx = ((y % 128) * 128 + (x % 128));
                        px[idx] = Color.Lerp(px[idx], c, amt);
                    }
            }
            // Apply(true, false) rebuilds the mipmaps and leaves the pixels readable.
            t.SetPixels(px); t.Apply(true, false);
            return t;
        }

        /// <summary>
        /// Puts the stage back to its state before fertiliser. Progress and all four levels return
        /// to zero, the counter returns to its 12 cps background, the granules are hidden, every
        /// flow in transit stops, and the probe returns to part 0.
        /// </summary>
        void ResetAgri()
        {
            _hasF = false; _aRun = false; _aProg = 0; _cps = 12;
            for (int i = 0; i < 4; i++) _lvl[i] = 0;
            foreach (var g in _grans) if (g) g.gameObject.SetActive(false);
            foreach (var f in _flows) StopFlow(f);
            ButtonState(_fertPill, true, false);
            SetPillText(_timePill, "সময় চালান"); ButtonState(_timePill, false, true);
            Note(_aMsg, "প্রথমে তেজস্ক্রিয় ফসফরাস মেশানো সার দিন।", 0);
            ShowTip("");
            PickProbe(0);
            // Snaps the probe into place so it does not glide back from its last position while
            // UpdateAgri eases it.
            if (_probe) _probe.localPosition = ProbePos[0];
            SetFert(4); SetPest(80);
            ApplyPlantGlow();
        }
        void StopFlow(Traveler f) { f.on = false; if (f.t) f.t.gameObject.SetActive(false); }

        /// <summary>
        /// The _hasF guard makes repeated presses do nothing. It also stops the granules from being
        /// shown again after the clock has started.
        /// </summary>
        void AddFert()
        {
            if (_hasF) return;
            _hasF = true;
            foreach (var g in _grans) if (g) g.gameObject.SetActive(true);
            ButtonState(_fertPill, false, true); ButtonState(_timePill, true, false);
            ShowTip("মাটিতে <b>তেজস্ক্রিয় ফসফরাস</b> মেশানো সার দেওয়া হলো (জ্বলজ্বলে দানা)। এবার \"সময় চালান\" চাপুন।");
            Note(_aMsg, "গাইগার কাউন্টার দিয়ে মাটি আর গাছের বিভিন্ন জায়গা মেপে দেখুন।", 0);
        }
        /// <summary>
        /// Does nothing before fertiliser is added or once progress has reached 1, so a finished
        /// run can only begin again through ResetAgri.
        /// </summary>
        void ToggleTime()
        {
            if (!_hasF || _aProg >= 1f) return;
            _aRun = !_aRun;
            SetPillText(_timePill, _aRun ? "থামান" : "সময় চালান");
            if (_aRun) ShowTip("গাছ <b>মূল</b> দিয়ে তেজস্ক্রিয় ফসফরাস শোষণ করছে, তারপর তা <b>কাণ্ড</b> বেয়ে <b>পাতা</b> আর <b>ধানে</b> যাচ্ছে।");
        }
        void PickProbe(int k)
        {
            // Clamps the choice to the five probe positions, 0–4, before it is used to index
            // ProbePos in UpdateAgri.
            _gpart = Mathf.Clamp(k, 0, 4);
            if (_probePills != null) for (int i = 0; i < _probePills.Count; i++) SetPillOn(_probePills[i], i == _gpart);
            UpdateBadge();
        }
        void ToggleSound()
        {
            _sound = !_sound;
            SetSwitch(_soundSw, _sound);
        }

        /// <summary>
        /// Scales each part's emission by its level, so the glow moves from root to grain as uptake
        /// proceeds. The granules keep 40% of their glow even at full progress.
        /// </summary>
        void ApplyPlantGlow()
        {
            Color glow = Hex("2b8a3e", 1f);
            foreach (var r in _roots) Tint(r, Hex("d8c3a5", 1f), glow * (_lvl[0] * 1.2f));
            Tint(_stemR, Hex("5c940d", 1f), glow * _lvl[1]);
            foreach (var r in _leaves) Tint(r, Hex("2f9e44", 1f), glow * (_lvl[2] * 0.8f));
            foreach (var r in _grains) Tint(r, Hex("fab005", 1f), Hex("5c940d", 1f) * (_lvl[3] * 1.2f));
            // The granules dim as the phosphorus leaves the soil.
            foreach (var r in _grans) Tint(r, Hex("d3f9d8", 1f), Hex("8ce99a", 1f) * (1.6f * (1f - _aProg * 0.6f)));
        }

        /// <summary>
        /// Progress, flow launches and flow motion use dt, so nothing advances while dt is zero.
        /// The probe easing, counter smoothing and click timing use raw, so they keep responding
        /// even then.
        /// </summary>
        void UpdateAgri(float dt, float raw)
        {
            float now = Time.time;
            if (_aRun)
            {
                // At 0.07 per second, a full run takes about 14.3 seconds of dt.
                _aProg = Mathf.Min(1f, _aProg + dt * 0.07f);
                // one quantum at a time, so the counter can be heard as well as read
                if (dt > 0 && UnityEngine.Random.value < dt * 10f && _grans.Count > 0) LaunchFlow();
                if (_aProg >= 1f)
                {
                    _aRun = false;
                    SetPillText(_timePill, "সময় চালান"); ButtonState(_timePill, false, true);
                    Note(_aMsg, "ধানের শীষ পর্যন্ত ফসফরাস পৌঁছেছে। কাউন্টারে প্রতিটি অংশ মেপে দেখুন, কোথায় কত গেল। এভাবেই জানা যায় গাছ কতটুকু সার নিল আর জমিতে <b>আর কতটুকু দিতে হবে</b>।", 1);
                    ShowFlash("ফসফরাস শীষে পৌঁছাল", "এবার কাউন্টারে মেপে দেখুন", 2.6f);
                }
            }
            // The levels switch on in turn. Roots rise over p 0–0.33, stem over 0.2–0.53, leaves
            // over 0.4–0.8 and grains over 0.5–1. At p = 0.5 this gives roots 1, stem 0.9, leaves
            // 0.25 and grains 0.
            _lvl[0] = Mathf.Min(1f, _aProg * 3f);
            _lvl[1] = Mathf.Clamp01(_aProg * 3f - 0.6f);
            _lvl[2] = Mathf.Clamp01(_aProg * 2.5f - 1f);
            _lvl[3] = Mathf.Clamp01(_aProg * 2f - 1f);

            // quanta already in transit keep going after the clock stops
            foreach (var f in _flows)
                if (f.on)
                {
                    // Each flow takes about 2.9 seconds (1 / 0.35) to travel its path, then
                    // returns to the pool.
                    f.u += dt * 0.35f;
                    if (f.u >= 1f) StopFlow(f); else f.t.localPosition = Spline(f.path, f.u);
                }

            ApplyPlantGlow();
            AgriAlive(now, dt);
            if (_plant) _plant.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(now * 0.8f) * 1.1f);
            for (int i = 0; i < _leaves.Count; i++)
                if (_leaves[i]) _leaves[i].transform.localRotation = Quaternion.Euler(0, _leafAngle[i], 0f) * Quaternion.Euler(Mathf.Sin(now * 1.3f + i) * 2.3f, 0, 0);

            if (_probe)
            {
                Vector3 tgt = ProbePos[_gpart];
                // Exponential easing with 1 − exp(−4·raw), so the probe settles at the same speed
                // at any frame rate.
                _probe.localPosition = Vector3.Lerp(_probe.localPosition, tgt, 1 - Mathf.Exp(-raw * 4f));
                Vector3 to = new Vector3(-_probe.localPosition.x, 0, -_probe.localPosition.z);
                // Turns the probe toward the plant axis in the horizontal plane. The extra 90° yaw
                // turns the tube's window end (local −x) to face it. The length check avoids a
                // zero look direction when the probe is right over the centre.
                if (to.sqrMagnitude > 1e-4f) _probe.localRotation = Quaternion.LookRotation(to.normalized, Vector3.up) * Quaternion.Euler(0, 90, 0);
            }
            // The count above background depends on which part is measured and how far the phosphorus has got.
            float extra = 0f;
            if (_hasF)
            {
                switch (_gpart)
                {
                    // Root counts fall as phosphorus moves up the stem. At p = 0.5, 20 + 700 × 1 ×
                    // (1 − 0.9 × 0.4) = 468 above background, so the target is 480 cps.
                    case 0: extra = 20f + 700f * _lvl[0] * (1f - _lvl[1] * 0.4f); break;
                    case 1: extra = 320f * _lvl[1]; break;
                    case 2: extra = 260f * _lvl[2]; break;
                    case 3: extra = 200f * _lvl[3]; break;
                    // Index 4 falls off by the same 1 − 0.6·progress factor as the granule glow.
                    default: extra = 60f * (1f - _aProg * 0.6f); break;
                }
            }
            float tgtC = 12 + extra;
            // Moves the displayed rate toward the target with ±8% jitter on each step, so the
            // number flickers like a real counter instead of sitting still.
            _cps += (tgtC * (1f + UnityEngine.Random.Range(-0.08f, 0.08f)) - _cps) * Mathf.Min(1f, raw * 3f);
            SetText(_gm, Mathf.RoundToInt(_cps).ToString());

            // Clicks are capped at 40 per second whatever the displayed rate. The loop drains the
            // accumulator even with sound off, so turning sound on does not release a backlog of
            // clicks.
            _tickAcc += raw * Mathf.Min(_cps, 40f);
            while (_tickAcc >= 1f) { _tickAcc -= 1f; if (_sound && _audio && _tick) _audio.PlayOneShot(_tick, 0.6f); }
        }
    }

    // A float in [min, max) from a seeded System.Random, as the crop model's layout draws its
    // values.
    static class RandomRange
    {
        /// <summary>
        /// Because NextDouble is below 1, the result never reaches max.
        /// </summary>
        public static float Range(this System.Random rnd, float min, float max) => min + (float)rnd.NextDouble() * (max - min);
    }
}
