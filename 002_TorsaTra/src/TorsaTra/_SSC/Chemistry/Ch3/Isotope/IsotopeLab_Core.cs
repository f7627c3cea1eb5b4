/*
 * Builds and runs a four-tab 3-D chemistry lab on one MonoBehaviour that holds its settings, its
 * shared per-tab state and a fixed colour palette. Update clamps the frame time, advances only the
 * active tab's simulation, turns short taps into molecule clicks, watches for screen resizes and
 * then calls ApplyStage. LateUpdate runs after that to keep captions, move the sky, face the
 * camera and place atom labels. Fitting works by countdown: RefitSoon arms a number of frames, and
 * on each of them ApplyStage calls FitToFreeArea to measure the free screen area between the
 * panels and work out the content scale `_fit`. UpdateBadge rebuilds the status line from the
 * current tab's state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
    /// <summary>
    /// Entire scene for the Isotope component (Class 8 Chemistry, Ch. 3).
    /// One self-building component: stage, cameras, the 3-D content of each tab, the tab cards,
    /// the pause buttons and the badge.
    ///
    /// Tabs
    /// ────
    /// Isotope of an element (default hydrogen), relative atomic mass on a balance, average atomic
    /// (relative) mass of an isotope mixture, and relative molecular mass (tap atoms to build a molecule).
    /// </summary>
    public partial class IsotopeLab : MonoBehaviour
    {
        // ════════════════════════════════════════════════════════════════════════════ CONFIG ══

        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        /// <summary>
        /// Added in the camera-facing frame (`_face * stageOffset`), so x and y move the content
        /// across the screen rather than along world axes.
        /// </summary>
        public Vector3 stageOffset = Vector3.zero;
        /// <summary>
        /// Applied as a negative X rotation at full strength only on tab 0 without a comparison;
        /// every other view uses half of it.
        /// </summary>
        [Range(0f, 80f)] public float viewTilt = 22f;
        public bool showStars = true;
        public bool showBackdrop = true;

        public bool addStageLights = true;
        /// <summary>How strongly the shared stage lights light this lab (0 = dark, 4 = very bright).</summary>
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Header("Background")]
        public Color backgroundTop = new Color(0.17f, 0.30f, 0.42f);
        public Color backgroundBottom = new Color(0.04f, 0.08f, 0.14f);
        [Range(0f, 1.5f)] public float starBrightness = 0.55f;

        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        public int canvasSortingOrder = 5;

        /// <summary>Scale that fits the current tab's content into the free area; multiplied by
        /// <see cref="stageScale"/> when the stage is applied.</summary>
        float _fit = 1f;

        /// <summary>World-space rotation that turns the stage to face the camera. Set at every refit.</summary>
        Quaternion _face = Quaternion.identity;

        // ════════════════════════════════════════════════════════════════════════════════ NAME ══

        public static readonly string[] PartObjects =
        {
            "Isotope",
            "Relative Atomic Mass",
            "Average Relative Mass",
            "Relative Molecular Mass",
        };

        List<Ball3> _dots = new List<Ball3>(), _isoE = new List<Ball3>();
        List<float> _dotPulse = new List<float>();
        List<bool> _dotIsA = new List<bool>();
        List<LineRenderer> _ticks = new List<LineRenderer>();
        List<TextMeshPro> _tickLabels = new List<TextMeshPro>();
        /// <summary>
        /// `_p` is shown as a superscript before the mix symbol and `_pct` as a percentage on the
        /// tab-2 badge; `_x` is the copper percentage shown when `_mixMode` is 1.
        /// </summary>
        int _pct = 75, _p = 35, _q = 37, _x = 50, _cp = 10, _cq = 11;
        List<Pill> _mixPills = new List<Pill>();
        List<Transform> _wBlocks = new List<Transform>();
        List<float> _wDrop = new List<float>();
        List<LineRenderer> _strings = new List<LineRenderer>();
        /// <summary>
        /// Index into `IsotopeContent.BalanceAtoms`, read by the tab-1 badge.
        /// </summary>
        int _bi = 5;
        List<Pill> _balPills = new List<Pill>(), _wPills = new List<Pill>();

        List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, Object>();
        Dictionary<string, int> _occ = new Dictionary<string, int>();

        List<Transform> _billboards = new List<Transform>();

        List<StageLight> _lights = new List<StageLight>();
        List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();

        List<MeshRenderer> _mAtoms = new List<MeshRenderer>(), _mBonds = new List<MeshRenderer>();
        List<int> _mAtomType = new List<int>();
        List<float> _mPop = new List<float>();
        List<Vector3> _mGoal = new List<Vector3>();
        List<TextMeshPro> _mLabels = new List<TextMeshPro>();
        float _molFit = 1f, _molFitGoal = 1f;
        struct MBond { public int a, b, order; }
        /// <summary>
        /// An empty list makes the tab-3 badge show the empty-molecule prompt instead of a total.
        /// </summary>
        List<KeyValuePair<string, int>> _mol = new List<KeyValuePair<string, int>>();
        List<MolRow> _molRows = new List<MolRow>();
        List<Seg> _segs = new List<Seg>();
        List<Pill> _prePills = new List<Pill>();
        List<MBond> _mGraph = new List<MBond>();

        struct Stick { public int a, b, j, k; }
        List<Stick> _sticks = new List<Stick>();
        bool _molValid = true;
        string _molWhy = "";
        List<float> _floatPhase = new List<float>();
        List<Nucleon> _protons = new List<Nucleon>(), _neutrons = new List<Nucleon>();
        int[] _isoEShell = new int[17], _isoEIdx = new int[17], _isoECnt = new int[4];
        GameObject[] _isoRings = new GameObject[4];

        class CmpNucleus { public Transform root; public TextMeshPro title, sub; public List<MeshRenderer> balls = new List<MeshRenderer>(); }
        List<CmpNucleus> _cmpN = new List<CmpNucleus>();
        /// <summary>
        /// `_z` is the proton count used for the element lookup. `_cmp` is -1 when no comparison is
        /// shown; any other value indexes `IsotopeContent.Compares` and also switches the content
        /// extents and halves the tilt.
        /// </summary>
        int _z = 1, _cmp = -1;
        List<Pill> _elPills = new List<Pill>(), _natPills = new List<Pill>(), _cmpPills = new List<Pill>(), _isoModes = new List<Pill>();

        List<Image> _t308 = new List<Image>(), _t308Stroke = new List<Image>();
        List<TabCard> _tabCards = new List<TabCard>();
        List<PauseButton> _pauseBtns = new List<PauseButton>();
        readonly GameObject[] _ctrlRoots = new GameObject[4];
        readonly GameObject[] _panes = new GameObject[4];
        /// <summary>
        /// Both the `_BaseColor` and the legacy `_Color` property IDs are cached, so a colour can
        /// be set whichever of the two names a material's shader uses.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        static readonly string[] HPref = { "O", "N", "S", "C" };
        static readonly string[] HPrefAlt = { "C", "N", "O", "S" };
        static readonly string[] XPref = { "C", "S", "N", "O" };
        /// <summary>
        /// Radius per shell index; index 0 has radius zero, and the four entries match the four
        /// slots of `_isoRings` and `_isoECnt`.
        /// </summary>
        static readonly float[] ShellR = { 0f, 2.6f, 3.9f, 5.2f };
        static readonly Color CCard = Hex("1c1a26"), CInk = Hex("ece8f4"), CMuted = Hex("a7b4d6"), CLine = Hex("2e2a3c");
        static readonly Color CAccent = Hex("f06aa8"), CAccentSoft = Hex("3a1f30");
        static readonly Color CStage = Hex("0d1b3e", 0.96f), CStageInk = Hex("dbe4ff");
        static readonly Color CGood = Hex("5fd394"), CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("15285a"), CPanelCard = Hex("132554");
        static readonly Color CTeal = Hex("20c997"), CYellow = Hex("ffd43b");
        static readonly Color CRim = Hex("7fa6ff", 0.24f);
        static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
        static readonly Color CardIdle = Hex("17295a"), CardActive = Hex("3a1a52"), CPause = Hex("1c3474");
        static readonly Color[] LCol = { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        static readonly Color[] LSoft = { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
        static readonly Color CProton = Hex("ff4d6d"), CNeutron = Hex("aab3c5"), CElectron = Hex("4dabf7");
        static readonly Color CIsoA = Hex("4dabf7"), CIsoB = Hex("ff922b"), COrange = Hex("ffa94d");

        /// <summary>
        /// Builds one line per tab. On tab 0 the mass number is `_z + _n`, so `_z` = 6 with `_n` =
        /// 8 shows the element name with 14, followed by the proton and neutron counts, all
        /// formatted by `IsotopeContent.Bn`.
        /// </summary>
        void UpdateBadge()
        {
            string t;
            switch (_tab)
            {
                case 0:
                {
                    var e = IsotopeContent.Find(_z);
                    // An active comparison replaces the single-isotope text entirely.
                    t = _cmp >= 0 ? "পাশাপাশি তুলনা · " + IsotopeContent.Compares[_cmp].label
                                  : e.name + "-" + IsotopeContent.Bn(_z + _n) + " · প্রোটন " + IsotopeContent.Bn(_z) + ", নিউট্রন " + IsotopeContent.Bn(_n);
                    break;
                }
                case 1: t = "১টি " + IsotopeContent.BalanceAtoms[_bi].sym + " পরমাণু · " + IsotopeContent.Bn(_wts) + "টি একক বাটখারা"; break;
                case 2: t = _mixMode == 1 ? "কপার · x = " + IsotopeContent.Bn(_x) + "%"
                                          : IsotopeContent.Mixes[_ai].name + " · " + IsotopeContent.Sup(_p) + MixSym + " " + IsotopeContent.Bn(_pct) + "%"; break;
                // Default covers tab 3 and any tab index above it.
                default: t = _mol.Count == 0 ? "অণু খালি · পরমাণুতে চাপুন" : "আণবিক ভর = " + IsotopeContent.Num(MolTotal(), 1); break;
            }
            SetText(_badge, t);
        }

        /// <summary>Re-measure the area the cameras can render into (next frames, after the panels settle).</summary>
        void RefitSoon() { _fitFrames = 6; }

        // ═══════════════════════════════════════════════════════════════════════════ RUNTIME ══
        void Update()
        {
            if (!_built) return;
            // In the editor the stage is applied with zero time, and because the game is not
            // playing, ApplyStage refits on every call whatever `_fitFrames` holds.
            if (!Application.isPlaying) { ApplyStage(0f); return; }   // refit in the editor too

            GuideTick();
            // A long frame (an editor stall) is clamped so the simulation does not jump ahead.
            float ddt = Mathf.Min(Time.deltaTime, 0.05f);
            // Pausing zeroes only `dt`; `ddt` keeps running, so the flash timer and the tabs that
            // also take `ddt` still advance while the simulation is frozen.
            float dt = _paused ? 0f : ddt;
            TwinkleStars(Time.time);

            // Counted with `ddt`, so a flash still expires while the simulation is paused.
            if (_flashT > 0f) { _flashT -= ddt; if (_flashT <= 0f) HideFlash(); }

            switch (_tab)
            {
                case 0: UpdateNucleus(dt); break;
                case 1: UpdateBalance(dt, ddt); break;
                case 2: UpdateAverage(dt, ddt); break;
                default: UpdateMolecule(dt, ddt); break;
            }

            HandlePointer();

            var size = new Vector2(Screen.width, Screen.height);
            // A resize does not refit at once; it arms the countdown so the panels can settle
            // first.
            if (size != _lastScreen) { _lastScreen = size; RefitSoon(); }

            ApplyStage(ddt);
        }

        void LateUpdate()
        {
            if (!_built) return;
            if (Application.isPlaying) Ch3Layout.KeepCaptions(_mid);   // only while Play is running
            // Only the position is copied, so the sky follows the stage without taking its
            // rotation.
            if (_sky && _stage) _sky.position = _stage.position;

            FaceCamera();
            // Runs after FaceCamera so the labels use the final camera-facing pose for this frame.
            if (_tab == 3) PlaceAtomLabels();
        }

        void HandlePointer()
        {
            var pointer = Pointer.current;
            if (pointer == null) return;
            // A press that starts over UI leaves `_down` false, so its release is ignored even if
            // it ends over the stage.
            if (pointer.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = pointer.position.ReadValue(); }
            if (!pointer.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            Vector2 screen = pointer.position.ReadValue();
            // The tap tolerance is 8 px at 1080 px of screen height and scales with it, giving 16
            // px at 2160; it is compared against the squared distance to avoid a square root.
            float tol = 8f * Screen.height / 1080f;
            if ((screen - _downPos).sqrMagnitude > tol * tol) return;       // a drag, not a tap
            // Only the molecule tab uses taps.
            if (_tab == 3) MoleculeClick(screen);
        }

        static bool OverUI()
        {
            var es = EventSystem.current;
            if (!es) return false;
            // If the plain check misses, the primary touch is also tested by its touch id while it
            // is held.
            if (es.IsPointerOverGameObject()) return true;
            var touch = Touchscreen.current;
            return touch != null && touch.primaryTouch.press.isPressed
                && es.IsPointerOverGameObject(touch.primaryTouch.touchId.ReadValue());
        }

        // ═══════════════════════════════════════════════════════════════════════════ STAGE ══

        void ContentExtents(out float hw, out float hh)
        {
            switch (_tab)
            {
                case 0:
                    // Half-width and half-height of each tab's content in stage units;
                    // FitToFreeArea divides the free screen half-size by these.
                    if (_cmp >= 0) { hw = 5.4f; hh = 3.2f; }       // side-by-side comparison
                    else { hw = 5.6f; hh = 4.4f; }                 // isotope
                    break;
                case 1: hw = 6.2f; hh = 4.6f; break;                   // balance
                case 2: hw = 5.2f; hh = 4.8f; break;                   // average mass
                default: hw = 4.6f; hh = 4.2f; break;                  // molecule
            }
        }

        void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;
            if (Application.isPlaying) Ch3Layout.CenterOnArea(this, _mid);
            var cam = Cam;
            // In Play, fitting happens only while the countdown is above zero; outside Play it
            // runs every call without using up the countdown.
            if (cam) { if (_fitFrames > 0 || !Application.isPlaying) { if (_fitFrames > 0) _fitFrames--; FitToFreeArea(cam); } }
            // Negative X pitch tilts the content toward the viewer; the single-isotope view gets
            // the full angle.
            var tilt = Quaternion.Euler(_tab == 0 && _cmp < 0 ? -viewTilt : -viewTilt * 0.5f, 0f, 0f);
            _view.rotation = _face * tilt;
            _view.position = _stage.position + _face * stageOffset;
            // Dividing by the stage's lossy x scale offsets any scale already on the stage; the
            // Max guard avoids dividing by zero when that scale is 0. For example, k = 1.5 on a
            // stage scaled 2 gives a local scale of 0.75.
            float baseScale = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float k = _fit * stageScale;
            _view.localScale = Vector3.one * (k / baseScale);

            // The lights and the stored widths both receive the same final scale k that was
            // applied to the view.
            UpdateLights(k);
            UpdateWidths(k);
        }

        /// <summary>Turns the stage to face the camera and scales the current tab's content so it fits
        /// the free screen area, measured at the stage's distance from the camera.</summary>
        void FitToFreeArea(Camera cam)
        {
            var ct = cam.transform;
            Vector3 stagePos = _stage.position;
            // Depth is measured along the camera's forward axis, not as straight-line distance;
            // the 0.05 floor keeps a stage at or behind the camera from giving zero or negative
            // depth.
            float dist = Mathf.Max(0.05f, Vector3.Dot(stagePos - ct.position, ct.forward));
            // The rotation copies the camera's orientation, so the stage plane stays parallel to
            // the screen.
            _face = Quaternion.LookRotation(ct.forward, ct.up);

            var pr = cam.pixelRect;
            float left = pr.xMin, right = pr.xMax, bottom = pr.yMin, top = pr.yMax;
            // Forces the canvases to update so the panel rects read by FreeRect reflect this
            // frame's layout.
            Canvas.ForceUpdateCanvases();
            Rect area;
            // If no free area is found, the whole camera pixel rect is used.
            if (Ch3Layout.FreeRect(_mid, out area))
            {
                // free part of the screen between the panels
                left = area.xMin; right = area.xMax; bottom = area.yMin; top = area.yMax;
            }
            float freeW = Mathf.Max(50f, right - left);
            // 60 px of height is held back from the free area, and both sizes are floored at 50 px
            // so a collapsed area still gives a positive scale.
            float freeH = Mathf.Max(50f, top - bottom - 60f);

            // For perspective this is the half-height visible per unit of distance; for
            // orthographic it is `orthographicSize / dist`, so that multiplying by `dist` below
            // gives back `orthographicSize`.
            float worldPerPixel = cam.orthographic
                ? cam.orthographicSize / dist
                : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // World units per screen pixel at the stage's depth. For example, a 60° field of view
            // at 10 units over a 1080 px rect gives 10 × 0.577 / 540 ≈ 0.0107.
            float k = dist * worldPerPixel / (pr.height * 0.5f);
            float hw, hh;
            ContentExtents(out hw, out hh);
            // Takes the tighter of the vertical and horizontal fits and leaves a 6% margin. With k
            // ≈ 0.0107, an 800×1000 px area and the isotope extents (5.6, 4.4): the vertical fit
            // is 4.28 / 4.4 ≈ 0.97 and the horizontal fit is 5.35 / 5.6 ≈ 0.955, so `_fit` ≈ 0.955
            // × 0.94 ≈ 0.90.
            _fit = Mathf.Min(freeH * 0.5f * k / hh, freeW * 0.5f * k / hw) * 0.94f;
        }

        // ════════════════════════════════════════════════════════════════════════════════ TYPES ══

        class Ball3 { public Transform root; public MeshRenderer body; public Transform glow; public MeshRenderer glowR; public float size; }
        class MolRow { public GameObject go; public TextMeshProUGUI sym, calc, pct; public Pill minus, plus; }
        class Seg { public Image img; public LayoutElement le; public TextMeshProUGUI text; }
        class Nucleon { public MeshRenderer r; public Vector3 target; public bool on, dying; public float flash; }
        class Pill
        {
            public Button button;
            public Image fill, stroke;
            public TextMeshProUGUI label;
            public CanvasGroup group;
            public int style;
        }
        class TabCard
        {
            public Image bg, stroke, glow, tagBg;
            public TextMeshProUGUI title, tag, sub, chevron;
        }
        class Stepper { public TextMeshProUGUI value; public Pill minus, plus; }
        class Notation { public TextMeshProUGUI a, z, sym; }
        class Fact { public TextMeshProUGUI value; }
        struct StageLight { public Light light; public float local, strength; }
    }
}
