/*
 * Places and scales the 3D model stage so it fits the screen area the UI panels leave free, moves
 * the Cinemachine framing to the middle of that area, and copies world-space titles into screen
 * labels. It also holds the lab's shared fields, colour palette and direction tables. In play
 * mode, each ApplyStage call first recentres the camera composition. It then refits while
 * _fitFrames is positive, or on every call in edit mode. Finally it writes _face, _lift and _fit
 * into the view transform. FitToFreeArea must run before that write, because it sets the three
 * values the last steps read.
 */
using static TorsaTra._SSC.Chemistry.Ch3.Ch3Layout;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Script.NewInputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    public partial class ValencyLab : MonoBehaviour
    {
        /// <summary>
        /// Once the _fitFrames countdown ends in play mode, the view keeps its last _fit and _face.
        /// The composer recentring still runs on every call.
        /// </summary>
        private void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;
            if (Application.isPlaying) CenterOnModelArea();

            Camera cam = Cam;
            if (cam)
            {
                // Outside play mode the fit runs on every call. In play mode it runs only while
                // the counter is positive, and each fitting call uses up one frame.
                if (_fitFrames > 0 || !Application.isPlaying)
                {
                    if (_fitFrames > 0) _fitFrames--;
                    FitToFreeArea(cam);
                }
            }
            // The tilt is multiplied on the right, so it pitches about the faced X axis rather
            // than the world X axis.
            _view.rotation = _face * Quaternion.Euler(CurrentTilt(), 0f, 0f);
            // The offset and lift are rotated by _face, so stageOffset is measured in the
            // camera-facing frame, not in world axes.
            _view.position = _stage.position + _face * (stageOffset + Vector3.up * _lift);
            // Dividing by the parent's lossy x scale makes the view's world scale equal s whatever
            // the stage is scaled to. The clamp avoids dividing by zero. Example: _fit 1.2,
            // stageScale 1 and parent scale 2 give a local scale of 0.6, which is a world scale of
            // 1.2. Only x is read, so every axis gets the same factor.
            float parent = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float s = _fit * stageScale;
            _view.localScale = Vector3.one * (s / parent);
            // Lights and widths receive the world scale s, not the local scale.
            UpdateLights(s);
            UpdateWidths(s);
        }

        /// <summary>
        /// Converts the free screen area from pixels to world units at the stage's depth. It then
        /// picks the largest scale at which the content's extents fit both width and height, and
        /// sets _face to face the camera.
        /// </summary>
        private void FitToFreeArea(Camera cam)
        {
            Transform cam_t = cam.transform;
            Vector3 anchor = _stage.position;
            // This is depth along the camera's forward axis, not straight-line distance. The clamp
            // keeps it positive when the stage sits at or behind the camera plane.
            float dist = Mathf.Max(0.05f, Vector3.Dot(anchor - cam_t.position, cam_t.forward));

            // Keeps only the camera's yaw so the model stays upright. When the camera looks almost
            // straight up or down, the flattened vector is near zero, so the camera's full
            // rotation is used instead.
            Vector3 flat = Vector3.ProjectOnPlane(cam_t.forward, Vector3.up);
            _face = flat.sqrMagnitude > 1e-4f
                ? Quaternion.LookRotation(flat.normalized, Vector3.up)
                : Quaternion.LookRotation(cam_t.forward, cam_t.up);

            Rect pa = cam.pixelRect;
            // Starts from the whole camera viewport. Despite their names, fmaxx holds the left
            // edge and fminx the right edge.
            float fmaxx = pa.xMin, fminx = pa.xMax, minY = pa.yMin, maxY = pa.yMax;
            // Forces the canvas layout to update this frame, so the rectangles FreeRect reads are
            // current.
            Canvas.ForceUpdateCanvases();
            if (TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.FreeRect(_mid, out Rect fr))
            {
                fmaxx = fr.xMin; fminx = fr.xMax; minY = fr.yMin; maxY = fr.yMax;
            }

            // The 50-pixel floors keep the fit positive and finite when panels cover almost the
            // whole screen.
            float availW = Mathf.Max(50f, fminx - fmaxx);
            // The reserves are in canvas units and are multiplied by the UI root's scale to become
            // pixels. A further 20 pixels are taken off as margin.
            float uiS = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float availH = Mathf.Max(50f, maxY - minY - (bottomReserve + topReserve) * uiS - 20f);

            // halfH is the half-height of the view per unit of depth. For an orthographic camera
            // it is divided by dist, so that dist * halfH gives back orthographicSize at any
            // depth.
            float halfH = cam.orthographic ? cam.orthographicSize / dist : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // Example: a 60° field of view gives halfH ≈ 0.577. With dist 10 and a pixel height of
            // 1080, that is 5.77 / 540 ≈ 0.0107 world units per pixel.
            float worldPerPx = dist * halfH / (pa.height * 0.5f);

            ContentExtents(out float maxR, out float visH);
            // maxR and visH are set against half the available width and height, so they act as
            // half-extents of the content at scale 1. Example: availH 600 gives 3.2 world units;
            // with visH 2 that is a ratio of 1.6. availW 800 gives 4.28; with maxR 3 that is about
            // 1.43. The result is min × 0.94 ≈ 1.34, which leaves a 6% margin.
            _fit = Mathf.Min(availH * 0.5f * worldPerPx / visH,
                             availW * 0.5f * worldPerPx / maxR) * 0.94f;
            // Resetting _lift keeps ApplyStage from stacking an old vertical shift on top of a
            // fresh fit.
            _lift = 0f;
        }

        /// <summary>
        /// Moves the position composer's target screen point to the middle of the free area, so the
        /// camera frames the model there rather than at screen centre. It needs a free rectangle, a
        /// CameraPanner on this object with a camera, and a position composer on that camera. If
        /// any of these is missing, the composition is left as it is.
        /// </summary>
        private void CenterOnModelArea()
        {
            if (!TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.FreeRect(_mid, out Rect fr)) return;

            var panner = GetComponent<CameraPanner>();
            Unity.Cinemachine.CinemachineCamera shot = panner ? panner.cam : null;
            if (!shot) return;
            var comp = shot.GetComponent<Unity.Cinemachine.CinemachinePositionComposer>();
            if (!comp) return;

            float pw = Screen.width, ph = Screen.height;
            // Guards the divisions below against a zero-sized screen.
            if (pw < 1f || ph < 1f) return;

            float uiS = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float lo = fr.yMin + bottomReserve * uiS;
            float hi = fr.yMax - topReserve * uiS;
            // If the reserves leave a band under 20 pixels tall, the whole free rectangle's height
            // is used instead.
            if (hi - lo < 20f) { lo = fr.yMin; hi = fr.yMax; }

            // Both values are offsets from screen centre as fractions of the screen. Example: pw
            // 1920 with a centre x of 1100 gives 0.073. With ph 1080 and a band from 200 to 800,
            // the midpoint 500 gives 0.5 − 0.463 = 0.037. The vertical sign is flipped, so a band
            // above centre gives a negative value.
            float ndcX = fr.center.x / pw - 0.5f;
            var sp = new Vector2(ndcX, 0.5f - (lo + hi) * 0.5f / ph);

            var c = comp.Composition;
            // Skips the write when the target has not moved, so the composer is not re-assigned on
            // every frame.
            if ((c.ScreenPosition - sp).sqrMagnitude < 1e-8f) return;
            c.ScreenPosition = sp;
            comp.Composition = c;
        }

        private readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();

        /// <summary>
        /// Copies the current tab's world-space title, result and tag texts into the screen-space
        /// lines. Each source is hidden so the text appears only once.
        /// </summary>
        private void MirrorTitles()
        {
            Mirror(TitleSource(), _titleLine);
            Mirror(ResultSource(), _resultLine);
            // The tag line is only filled on tab 0. On other tabs, passing null hides it.
            Mirror(_tab == 0 ? _shTag : null, _tagLine);
        }

        /// <summary>
        /// Tabs 0, 1 and 2 map to their own label. Any other index falls through to _balLabel.
        /// </summary>
        private TextMeshPro TitleSource()
        {
            switch (_tab)
            {
                case 0:  return _shName;
                case 1:  return _hFormula;
                case 2:  return _rLabel;
                default: return _balLabel;
            }
        }

        private TextMeshPro ResultSource()
        {
            switch (_tab)
            {
                // Only tab 1 has its own result label. Every other tab shares _result3D.
                case 1: return _hResult;
                default: return _result3D;
            }
        }

        /// <summary>
        /// If dst is null, nothing happens. If src is null, dst is hidden. Otherwise src is hidden,
        /// and dst is shown only when the text is non-empty.
        /// </summary>
        private static void Mirror(TextMeshPro src, TextMeshProUGUI dst)
        {
            if (!dst) return;
            if (!src) { if (dst.gameObject.activeSelf) dst.gameObject.SetActive(false); return; }
            if (src.gameObject.activeSelf) src.gameObject.SetActive(false);
            bool show = !string.IsNullOrEmpty(src.text);
            if (dst.gameObject.activeSelf != show) dst.gameObject.SetActive(show);
            // Text and colour are assigned only when they differ, so an unchanged label is not
            // re-set on every call.
            if (dst.text != src.text) dst.text = src.text;
            if (dst.color != src.color) dst.color = src.color;
        }

        /// <summary>
        /// Returns (-9999, -9999) when there is no camera or the point is behind it (negative
        /// depth), which places it far off screen.
        /// </summary>
        private Vector2 ToScreen(Vector3 world)
        {
            Camera cam = Cam;
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 sp = cam.WorldToScreenPoint(world);
            return sp.z < 0f ? new Vector2(-9999f, -9999f) : new Vector2(sp.x, sp.y);
        }

        private readonly List<Spark> _sparks = new List<Spark>();
        private readonly List<Piece> _confetti = new List<Piece>();
        private readonly List<Mote> _motes = new List<Mote>();
        private float _cfGravity = 5f, _cfTerminal = 1.1f, _cfFlutter = 0.6f;

        private static readonly Color CPink = Hex("f06aa8");
        private static readonly Color CPos = Hex("4dabf7");
        private static readonly Color CNeg = Hex("ff6b6b");
        private static readonly Color CLeaf = Hex("8ce99a");
        private static readonly Color CLabel = Hex("ffd6e2");
        /// <summary>
        /// The four alternating corners of a cube point to the vertices of a regular tetrahedron.
        /// Any two of these unit vectors are about 109.5° apart.
        /// </summary>
        private static readonly Vector3[] T4 = {
            new Vector3( 1f,  1f,  1f).normalized,
            new Vector3(-1f, -1f,  1f).normalized,
            new Vector3(-1f,  1f, -1f).normalized,
            new Vector3( 1f, -1f, -1f).normalized };
        /// <summary>
        /// Three unit directions 120° apart in the XY plane; 0.866 is sin 60°.
        /// </summary>
        private static readonly Vector3[] PL3 = {
            new Vector3( 1f,      0f,   0f),
            new Vector3(-0.5f,    0.866f, 0f),
            new Vector3(-0.5f,   -0.866f, 0f) };
        /// <summary>
        /// Three directions spread 120° apart around the vertical, each pointing down by about
        /// −1/3. These match the tetrahedral set with the upward direction left out.
        /// </summary>
        private static readonly Vector3[] PYR = {
            new Vector3( 0.94f, -0.33f,  0f),
            new Vector3(-0.47f, -0.33f,  0.82f),
            new Vector3(-0.47f, -0.33f, -0.82f) };
        private static readonly string[] ConfettiCols = {"f06aa8","ffd43b","51cf66","4dabf7","ff922b"};

        private class Spark
        {
            public Transform t; public MeshRenderer r;
            public Vector3 v;
            public float life, max, size, drag;
            public Color c;
        }

        private class Piece
        {
            public Transform t; public MeshRenderer r;
            public Vector3 v, axis;
            public float life, spin, phase, sway, max;
            public Color c;
            public Vector3 size;
            public bool spark;
            public Quaternion rot;
        }

        private class Mote
        {
            public Transform t; public MeshRenderer r;
            public Vector3 home, amp;
            public float ph, sp, size, a;
            public Color c;
        }

        private readonly List<Transform> _cluUnits = new List<Transform>();
        private readonly List<Vector3> _cluHome = new List<Vector3>();
        private int _pi = 10, _ni = 5, _ua = 1, _ub = 1, _rvAns = -1;
        private class Meter { public RectTransform fill; public Image fillImg; public TextMeshProUGUI value; }

        private static readonly Color CProton = Hex("e8365a");
        private static readonly Color CNeutron = Hex("aab3c5");
        private static readonly Color CAlpha = Hex("ff9f43");
        private static readonly Color CBeta = Hex("4dabf7");
        private static readonly Color CGamma = Hex("8ce99a");
        private static readonly Color CGold = Hex("ffd43b");
        private static readonly Color CHalo = Hex("ff9f1a");

        private class Nucleon { public MeshRenderer r; public Vector3 home; public bool p, gone; public float ph, flash; }

        private readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        private readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        private readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        private readonly List<Pill> _yPills = new List<Pill>();
        private readonly List<int> _yPillIdx = new List<int>();
        private int _yi = 13;

        private class Stub { public Vector3 d; public Transform stick, tip; public MeshRenderer stickR, tipR; public bool res, used; }

        private readonly List<Stub> _stubs = new List<Stub>();
        private readonly List<Partner> _partners = new List<Partner>();
        private class Partner { public Transform root; public List<int> use = new List<int>(); public readonly List<Transform> bonds = new List<Transform>(); public Vector3 tgt, dir; public float len; public bool att; }

        private struct StageLight { public Light light; public float local; public float strength; }
        private readonly List<UnityEngine.Transform> _billboards = new List<UnityEngine.Transform>();
        private readonly List<StageLight> _lights = new List<StageLight>();
        private readonly List<KeyValuePair<UnityEngine.Component, float>> _widths = new List<KeyValuePair<UnityEngine.Component, float>>();

        private class Fact { public TextMeshProUGUI value; }
        private class RadModel
        {
            public Transform root;
            public readonly List<Transform> atoms = new List<Transform>();
            public readonly List<Transform> bonds = new List<Transform>();
            public readonly List<Vector3> home = new List<Vector3>();
            public MeshRenderer aura;
            public Transform glow;
            public float ext;
        }
        private readonly List<RadModel> _rModels = new List<RadModel>();
        private int _ri = 3, _rAns = -1;
        private float _rAnimT = -1f;
        private readonly HashSet<int> _rSolved = new HashSet<int>();
        private readonly List<TextMeshProUGUI> _rCells = new List<TextMeshProUGUI>();
        private readonly List<Image> _rRows = new List<Image>();

        private readonly List<ShellE> _shEls = new List<ShellE>();
        private readonly List<MeshRenderer> _shGhosts = new List<MeshRenderer>();
        /// <summary>
        /// These four-slot arrays line up with the four radii in ShellR.
        /// </summary>
        private readonly MeshRenderer[] _shRings = new MeshRenderer[4];
        private readonly MeshRenderer[] _shRingGlows = new MeshRenderer[4];
        private int _z = 19;
        private readonly HashSet<int> _shSolved = new HashSet<int>();
        private readonly List<TextMeshProUGUI> _shCells = new List<TextMeshProUGUI>();
        private readonly List<Image> _shRows = new List<Image>();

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
        public Color backgroundTop = new Color(0.16f, 0.22f, 0.40f, 1f);
        public Color backgroundBottom = new Color(0.02f, 0.04f, 0.09f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = 0.35f;

        private static readonly Color CCard = Hex("1c1a26");
        private static readonly Color CInk = Hex("ece8f4");
        private static readonly Color CMuted = Hex("a7b4d6");
        private static readonly Color CLine = Hex("2e2a3c");
        private static readonly Color CAccent = Hex("f06aa8");
        private static readonly Color CAccentSoft = Hex("3a1f30");
        private static readonly Color CStage = Hex("0d1b3e", 0.96f);
        private static readonly Color CStageInk = Hex("dbe4ff");
        private static readonly Color CGood = Hex("5fd394");
        private static readonly Color CBad = Hex("ff8a80");

        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        /// <summary>
        /// Both reserves are in canvas units. FitToFreeArea and CenterOnModelArea both scale them
        /// by the UI root's scale to keep them clear of the model's free area.
        /// </summary>
        public float bottomReserve = 170f;
        public float topReserve = 130f;
        public int canvasSortingOrder = 5;

        /// <summary>
        /// Stays 1 and identity until FitToFreeArea first runs.
        /// </summary>
        private float _fit = 1f;
        private Quaternion _face = Quaternion.identity;

        private static readonly Color CInfoCard = Hex("15285a");
        private static readonly Color CPanelCard = Hex("132554");
        private static readonly Color CTeal = Hex("20c997");
        private static readonly Color CYellow = Hex("ffd43b");
        private static readonly Color CRim = Hex("7fa6ff", 0.24f);
        private static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.60f);
        private static readonly Color CardIdle = Hex("17295a");
        private static readonly Color CardActive = Hex("3a1a52");
        private static readonly Color CPause = Hex("1c3474");
        private static readonly Color[] LCol = { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        private static readonly Color[] LSoft = { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };

        private static readonly Color CElectron = Hex("4dabf7");
        private static readonly Color CIsoA = Hex("4dabf7");
        private static readonly Color CIsoB = Hex("ff922b");
        private static readonly Color COrange = Hex("ffa94d");
        /// <summary>
        /// _BaseColor is the colour property of the render-pipeline Lit shaders, and _Color is the
        /// built-in pipeline's.
        /// </summary>
        private static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        private static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        /// <summary>
        /// Four shell radii, each 0.75 units further out than the last.
        /// </summary>
        private static readonly float[] ShellR = { 1.25f, 2f, 2.75f, 3.5f };

        public static readonly string[] PartObjects = { "Valence Electrons", "Valency", "Radicals", "Chemical Formula" };
        private class ShellE { public Ball3 b; public int k, i, n; public bool outer; }
        private class TabCard
        {
            public Image bg, stroke, glow, tagBg;
            public TextMeshProUGUI title, tag, sub, chevron;
        }
        private class SwitchRow { public Image track; public RectTransform knob; public TextMeshProUGUI state; }
        private class Stepper { public TextMeshProUGUI value; public Pill minus, plus; }
        private class Notation { public TextMeshProUGUI a, z, sym; }

        private readonly List<TabCard> _tabCards = new List<TabCard>();
        private readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        private readonly GameObject[] _ctrlRoots = new GameObject[TabCount];
        private readonly GameObject[] _panes = new GameObject[TabCount];
        private readonly Dictionary<RectTransform, Canvas> _gFront = new Dictionary<RectTransform, Canvas>();
        private readonly HashSet<string> _gDone = new HashSet<string>();
        private readonly List<Pill> _gOn = new List<Pill>();
        private readonly List<RectTransform> _gTargets = new List<RectTransform>();
        private readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        private readonly Vector3[] _gc1 = new Vector3[4], _gc2 = new Vector3[4];
    }
}
