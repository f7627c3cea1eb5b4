/*
 * Runs the lab's stage for five sections, chosen by the tab index 0 to 4. Each frame, Update caps
 * the frame time and zeroes the simulation time while paused. It then sends work to the current
 * tab's update, steps the shared effects, turns short taps into clicks and asks for a refit when
 * the screen size changes. ApplyStage places, tilts and scales the view root so the active tab's
 * content fits the free screen area beside the UI. LateUpdate keeps captions in place, moves the
 * sky with the stage and turns billboards to the camera. Command is a string-verb entry point that
 * clamps its arguments to each section's valid range.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    public partial class RadioactiveLab : MonoBehaviour
    {
        /// <summary>
        /// stageScale multiplies the fitted scale in ApplyStage, so 1 keeps the computed fit and 2
        /// doubles it. stageOffset is added in the camera-facing frame, not in world axes.
        /// </summary>
        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        /// <summary>
        /// CurrentTilt uses this as a pitch in degrees. With the default 12, tab 3 with the reactor
        /// on gets -16.8 and tab 2 gets -9.6; every other case gets 0.
        /// </summary>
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
        public Color backgroundTop = new Color(0.16f, 0.22f, 0.40f);
        public Color backgroundBottom = new Color(0.02f, 0.04f, 0.09f);
        [Range(0f, 1.5f)] public float starBrightness = 0.35f;
        [Header("Screen")]
        public float panelTop = 128;
        public float panelBottom = 128;
        public float panelSide = 24;
        public float panelGap = 16;
        public float leftPanelWidth = 360;
        public float rightPanelWidth = 400;
        public int canvasSortingOrder = 5;

        /// <summary>
        /// _fit is the world scale that FitToFreeArea computes before stageScale is applied. _face
        /// is the camera's heading with pitch removed, and it orients the view in ApplyStage.
        /// </summary>
        float _fit = 1;
        Quaternion _face = Quaternion.identity;

        readonly List<Transform> _bugs = new List<Transform>();
        readonly List<Transform> _wings = new List<Transform>();
        readonly List<MeshRenderer> _roots = new List<MeshRenderer>();
        readonly List<Vector3[]> _rootPaths = new List<Vector3[]>();
        readonly List<MeshRenderer> _leaves = new List<MeshRenderer>();
        readonly List<float> _leafAngle = new List<float>();
        readonly List<MeshRenderer> _grains = new List<MeshRenderer>();
        readonly List<MeshRenderer> _grans = new List<MeshRenderer>();
        readonly List<int> _granRoot2 = new List<int>();
        readonly List<Traveler> _flows = new List<Traveler>();
        /// <summary>
        /// Fixed length of four, so indexing past 3 throws.
        /// </summary>
        readonly float[] _lvl = new float[4];

        static readonly Vector3 AgriOff = new Vector3(0f, -0.25f, 0f);

        static readonly Vector3[] StemPath = new Vector3[] {
            new Vector3(0, 0f, 0f),
            new Vector3(0.020f, 0.9f, 0f),
            new Vector3(0.050f, 1.7f, 0.02f),
            new Vector3(0.250f, 2.05f, 0.05f),
            new Vector3(0.500f, 1.95f, 0.08f),
        };
        /// <summary>
        /// Five probe positions, matching the 0 to 4 clamp that the "probe" verb in Command
        /// applies.
        /// </summary>
        static readonly Vector3[] ProbePos = new Vector3[] {
            new Vector3(0.80f, -0.70f, 0.30f), new Vector3(0.55f, 0.8f, 0.10f), new Vector3(0.90f, 1.5f, 0.50f),
            new Vector3(0.95f, 1.95f, 0.10f), new Vector3(-1.20f, -0.30f, 0.60f)
        };

        readonly List<Nucleon> _dParts = new List<Nucleon>();
        readonly List<Shot> _shots = new List<Shot>();
        readonly Transform[] _walls = new Transform[3];
        readonly TextMeshPro[] _wallLabels = new TextMeshPro[3];
        float _sparkleT = 1.5f;
        Color _wallHitC = Color.white;
        /// <summary>
        /// Sized 3 by 3 to match the three ray indices and three wall indices that Command clamps
        /// to 0 to 2.
        /// </summary>
        readonly int[,] _tested = new int[3, 3];

        readonly List<Pill> _rayCards = new List<Pill>();

        /// <summary>
        /// RaySpeed and WallThick are indexed 0 to 2, in the same order as RayCol, matching the
        /// "ray" and "wall" clamps in Command.
        /// </summary>
        static readonly float[] RaySpeed = new float[] { 3.2f, 6.5f, 9.0f };
        static readonly float[] WallThick = new float[] { 0.05f, 0.18f, 0.7f };

        /// <summary>
        /// A 3 by 3 grid of table text cells, with one row background per ray index in _tblRows.
        /// </summary>
        readonly TextMeshProUGUI[,] _tblCells = new TextMeshProUGUI[3, 3];
        readonly Image[] _tblRows = new Image[3];

        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        /// <summary>
        /// Confetti motion settings, kept as fields rather than constants. The confetti is stepped
        /// with unpaused real time, so it keeps falling while the simulation is paused.
        /// </summary>
        float _cfGravity = 5f, _cfTerminal = 1.1f, _cfFlutter = 0.6f;
        static readonly string[] ConfettiCols = new string[] { "f06aa8", "ffd43b", "51cf66", "4dabf7", "ff922b" };

        static readonly Color CProton = Hex("e8365a");
        static readonly Color CNeutron = Hex("aab3c5");
        static readonly Color CAlpha = Hex("ff9f43");
        static readonly Color CBeta = Hex("4dabf7");
        static readonly Color CGamma = Hex("8ce99a");
        static readonly Color[] RayCol = new Color[] { CAlpha, CBeta, CGamma };

        readonly List<BasePair> _pairs = new List<BasePair>();
        readonly List<HarmRay> _rays = new List<HarmRay>();
        float _hD = 1f, _hT = 10;

        static readonly Vector3 HarmOff = new Vector3(1.25f, 0f, 0f);
        static readonly Color[] BaseCol = { Hex("51cf66"), Hex("ff6b6b"), Hex("4dabf7"), Hex("fcc419") };
        /// <summary>
        /// Maps each base index to its partner (0 to 1, 1 to 0, 2 to 3, 3 to 2), so applying it
        /// twice returns the original index. BaseCol uses the same indices.
        /// </summary>
        static readonly int[] PairOf = { 1, 0, 3, 2 };

        readonly List<Object> _owned = new List<Object>();
        readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        /// <summary>
        /// Shader property IDs are looked up once here so colour changes avoid a string lookup on
        /// each set.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");

        static readonly Quaternion MedRot = Quaternion.Euler(0f, 180f, 0f);
        static readonly Vector3 BodyOff = new Vector3(0, -0.3f, 0);
        readonly List<Transform> _blood = new List<Transform>();
        readonly List<MeshRenderer> _spine = new List<MeshRenderer>();
        readonly List<Transform> _marks = new List<Transform>();
        readonly List<TextMeshPro> _markLabels = new List<TextMeshPro>();
        readonly List<Transform> _cells = new List<Transform>();
        readonly List<float> _cellSize = new List<float>();
        readonly List<float> _cellU = new List<float>();

        static readonly Vector3[] ArmPath = new Vector3[] {
            new Vector3(-1f, 0.38f, 0.05f), new Vector3(-0.92f, 0.80f, 0.05f), new Vector3(-0.72f, 1.35f, 0.04f),
            new Vector3(-0.55f, 1.72f, 0), new Vector3(-0.22f, 1.65f, 0.06f), new Vector3(0.05f, 1.45f, 0.05f)
        };
        static readonly Vector3[] LoopPath = new Vector3[] {
            new Vector3(0.05f, 1.45f, 0.05f), new Vector3(0.30f, 1.10f, 0.05f), new Vector3(0.22f, 0.30f, 0.05f),
            new Vector3(0.20f, -0.80f, 0.05f), new Vector3(0.12f, -1.60f, 0.05f), new Vector3(-0.20f, -1.60f, 0.05f),
            new Vector3(-0.22f, -0.60f, 0.05f), new Vector3(-0.25f, 0.40f, 0.05f), new Vector3(-0.30f, 1.20f, 0.05f),
            new Vector3(-0.05f, 1.60f, 0.05f)
        };
        /// <summary>
        /// ZonePos and TargetPos each hold five entries, matching the 0 to 4 clamp on the "zone"
        /// verb. They differ only in the first, fourth and fifth points.
        /// </summary>
        static readonly Vector3[] ZonePos = new Vector3[] {
            new Vector3(0f, 2.62f, 0.0f),
            new Vector3(0f, 2.08f, 0.09f),
            new Vector3(0.22f, 1.25f, 0.10f),
            new Vector3(0f, 0.70f, -0.14f),
            new Vector3(-0.86f, 0.75f, 0.05f)
        };
        static readonly Vector3[] TargetPos = new Vector3[] {
            new Vector3(0.08f, 2.62f, 0.05f),
            new Vector3(0f, 2.08f, 0.09f),
            new Vector3(0.22f, 1.25f, 0.10f),
            new Vector3(0f, 1.00f, -0.14f),
            new Vector3(0f, 0.6f, 0.05f)
        };
        readonly List<Traveler> _travel = new List<Traveler>();
        float _cure = 1f;
        readonly List<TabCard> _medCards = new List<TabCard>();

        static readonly Color CCard = Hex("1c1a26");
        static readonly Color CInk = Hex("ece8f4");
        static readonly Color CMuted = Hex("a7b4d6");
        static readonly Color CLine = Hex("2e2a3c");
        static readonly Color CAccent = Hex("f06aa8");
        static readonly Color CAccentSoft = Hex("3a1f30");
        static readonly Color CStage = Hex("0d1b3e", 0.96f);
        static readonly Color CStageInk = Hex("dbe4ff");
        static readonly Color CGood = Hex("5fd394");
        static readonly Color CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("15285a");
        static readonly Color CPanelCard = Hex("132554");
        static readonly Color CTeal = Hex("20c997");
        static readonly Color CYellow = Hex("ffd43b");
        static readonly Color CRim = Hex("7fa6ff", 0.24f);
        static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
        static readonly Color CardIdle = Hex("17295a");
        static readonly Color CardActive = Hex("3a1a52");
        static readonly Color CPause = Hex("1c3474");
        static readonly Color[] LCol = { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        static readonly Color[] LSoft = { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };

        readonly List<Nucleon> _uParts = new List<Nucleon>();
        readonly List<Vector3> _uBase = new List<Vector3>();
        readonly List<int> _uSide = new List<int>();
        readonly List<Neutron> _neut = new List<Neutron>();
        readonly List<MeshRenderer> _fuel = new List<MeshRenderer>();
        readonly List<Transform> _rods = new List<Transform>();
        readonly List<int> _orderMap = new List<int>();
        readonly List<Pill> _pModeCards = new List<Pill>();
        readonly List<Image> _stageImgs = new List<Image>();
        readonly List<RectTransform> _spinIcons = new List<RectTransform>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        /// <summary>
        /// One slot per section, the same count as PartObjects.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[5];
        readonly GameObject[] _panes = new GameObject[5];

        static readonly Color CElectron = Hex("4dabf7");
        static readonly Color CIsoA = Hex("4dabf7");
        static readonly Color CIsoB = Hex("ff922b");
        static readonly Color COrange = Hex("ffa94d");

        /// <summary>
        /// One name per tab index, 0 to 4. JumpToPart matches sections by this index through
        /// PartOf.
        /// </summary>
        public static readonly string[] PartObjects = {
            "Radioactivity", "Medical Uses", "Agricultural Uses",
            "Power Generation", "Harmful Effects"
        };

        /// <summary>
        /// Index 4 and any out-of-range tab value both fall to the default branch.
        /// </summary>
        void UpdateBadge()
        {
            string text;
            switch (_tab)
            {
                case 0: text = DecayBadge(); break;
                case 1: text = MedBadge(); break;
                case 2: text = AgriBadge(); break;
                case 3: text = PowerBadge(); break;
                default: text = HarmBadge(); break;
            }
            SetText(_badge, text);
        }

        /// <summary>
        /// Sets a counter rather than fitting at once: ApplyStage counts it down and refits on each
        /// of the next six frames, so a layout that is still changing is measured again.
        /// </summary>
        void RefitSoon()
        {
            _fitFrames = 6;
        }

        void Update()
        {
            // Nothing runs until the scene has been built.
            if (!_built) return;

            // In edit mode only the layout is refreshed, with zero elapsed time. No simulation,
            // input or effects run.
            if (!Application.isPlaying)
            {
                ApplyStage(0f);
                return;
            }

            GuideTick();
            // Caps the step at 0.05 s, so a 0.2 s hitch advances the simulation by only 0.05 s.
            float real = Mathf.Min(Time.deltaTime, 0.05f);
            // sim is zero while paused, but real keeps the flash timer, confetti and layout
            // moving.
            float sim = _paused ? 0f : real;
            TwinkleStars(Time.time);

            // The flash runs on real time, so it still hides while paused.
            if (_flashT > 0f) { _flashT -= real; if (_flashT <= 0f) HideFlash(); }

            switch (_tab)
            {
                case 0: UpdateDecay(sim, real); break;
                case 1: UpdateMed(sim, real); break;
                case 2: UpdateAgri(sim, real); break;
                case 3: UpdatePower(sim, real); break;
                default: UpdateHarm(sim, real); break;
            }

            // Sparks freeze on pause because they use sim. Motes use absolute time, and confetti
            // uses real time.
            StepSparks(sim);
            StepMotes(Time.time);
            StepConfetti(real);
            HandlePointer();

            // A change in resolution schedules the same multi-frame refit as RefitSoon.
            Vector2 res = new Vector2(Screen.width, Screen.height);
            if (res != _lastScreen) { _lastScreen = res; RefitSoon(); }

            ApplyStage(real);
        }

        /// <summary>
        /// Runs after every Update. It moves the sky to the stage position each frame, then turns
        /// billboards to the camera.
        /// </summary>
        void LateUpdate()
        {
            if (!_built) return;
            if (Application.isPlaying) Ch3Layout.KeepCaptions(_mid);
            if (_sky && _stage) _sky.position = _stage.position;
            FaceCamera();
        }

        /// <summary>
        /// Treats a press and release as a click only if the press did not start over UI and the
        /// pointer moved no more than a slop scaled by screen height. The slop is 8 px at 1080 high
        /// and 16 px at 2160. Only tab 1 acts on the click.
        /// </summary>
        void HandlePointer()
        {
            var pointer = Pointer.current;
            if (pointer == null) return;
            if (pointer.press.wasPressedThisFrame)
            {
                // Noting this at press time means a drag that ends over the stage, after starting
                // on UI, is still ignored.
                _down = !OverUI();
                _downPos = pointer.position.ReadValue();
            }
            if (!pointer.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            Vector2 up = pointer.position.ReadValue();
            float slop = 8f * Screen.height / 1080f;
            if ((up - _downPos).sqrMagnitude > slop * slop) return;
            if (_tab == 1) MedClick(up);
        }

        /// <summary>
        /// Checks the default pointer first. Touch needs its own check by touch id, because the
        /// no-argument overload tests the mouse pointer.
        /// </summary>
        static bool OverUI()
        {
            var system = EventSystem.current;
            if (!system) return false;
            if (system.IsPointerOverGameObject()) return true;
            var touch = Touchscreen.current;
            return touch != null && touch.primaryTouch.press.isPressed
                && system.IsPointerOverGameObject(touch.primaryTouch.touchId.ReadValue());
        }

        /// <summary>
        /// Returns half-width and half-height of each tab's content in stage units, which
        /// FitToFreeArea divides into the free area. Tab 3 needs a narrower but taller box when the
        /// reactor view is on.
        /// </summary>
        void ContentExtents(out float hw, out float hh)
        {
            switch (_tab)
            {
                case 0: hw = 6.4f; hh = 2.6f; break;
                case 1: hw = 2.2f; hh = 2.75f; break;
                case 2: hw = 2.3f; hh = 2.4f; break;
                case 3:
                    if (_rxOn) { hw = 3.1f; hh = 2.6f; } else { hw = 5.2f; hh = 2.4f; }
                    break;
                default: hw = 5.2f; hh = 5.2f; break;
            }
        }

        float CurrentTilt()
        {
            if (_tab == 3 && _rxOn) return -viewTilt * 1.4f;
            if (_tab == 2) return -viewTilt * 0.8f;
            return 0f;
        }

        void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;

            // In play mode the stage is first re-centred on the area that _mid reports.
            if (Application.isPlaying) Ch3Layout.CenterOnArea(this, _mid);

            Camera cam = Cam;
            if (cam)
            {
                // In edit mode the fit is recomputed every call. In play mode it is recomputed
                // only while the refit counter is above zero.
                if (_fitFrames > 0 || !Application.isPlaying)
                {
                    if (_fitFrames > 0) _fitFrames--;
                    FitToFreeArea(cam);
                }
            }

            // The tilt is applied after the facing, so it pitches about the view's own horizontal
            // axis.
            _view.rotation = _face * Quaternion.Euler(CurrentTilt(), 0f, 0f);
            // The offset and lift are rotated by _face, so "up" and "sideways" follow the camera's
            // heading.
            _view.position = _stage.position + _face * (stageOffset + Vector3.up * _lift);
            // Dividing by the parent's world scale makes the view's world scale equal wanted. For
            // example, a parent at 2 and wanted at 1.5 gives a local scale of 0.75. The 0.0001
            // floor prevents division by zero.
            float parent = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float wanted = _fit * stageScale;
            _view.localScale = Vector3.one * (wanted / parent);

            UpdateLights(wanted);
            UpdateWidths(wanted);
        }

        /// <summary>
        /// Computes _face, _fit and _lift from the camera and the free screen rect. It falls back
        /// to the whole camera rect when FreeRect reports none.
        /// </summary>
        void FitToFreeArea(Camera cam)
        {
            Transform t = cam.transform;
            Vector3 anchor = _stage.position;
            // Depth is the stage's distance along the camera's forward axis, floored at 0.05 so a
            // stage behind or at the camera cannot give zero or a negative scale.
            float depth = Mathf.Max(0.05f, Vector3.Dot(anchor - t.position, t.forward));

            Vector3 flat = Vector3.ProjectOnPlane(t.forward, Vector3.up);
            // When the camera looks straight up or down, the flattened forward is near zero. The
            // full forward and camera up are then used instead.
            _face = flat.sqrMagnitude > 0.0001f
                ? Quaternion.LookRotation(flat.normalized, Vector3.up)
                : Quaternion.LookRotation(t.forward, t.up);

            Rect px = cam.pixelRect;
            float areaLeft = px.xMin, areaRight = px.xMax, areaBottom = px.yMin, areaTop = px.yMax;
            // Forces a canvas layout pass so FreeRect measures the current panel sizes rather than
            // those of the last frame.
            Canvas.ForceUpdateCanvases();
            if (Ch3Layout.FreeRect(_mid, out Rect free))
            { areaLeft = free.xMin; areaRight = free.xMax; areaBottom = free.yMin; areaTop = free.yMax; }

            float areaW = Mathf.Max(50f, areaRight - areaLeft);
            // Reserves 150 reference pixels, scaled by the UI root, plus 40 more, from the height.
            // Half of that reservation becomes _lift, which raises the content above it.
            float clear = 150f * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float areaH = Mathf.Max(50f, areaTop - areaBottom - clear - 40f);

            // Despite its name, pxPerUnit ends up as world units per screen pixel at the stage
            // depth. For a perspective camera with a 60° field of view, depth 10 and a 1080 px
            // rect: tan 30° × 10 / 540 ≈ 0.0107. For an orthographic camera, depth cancels and the
            // result is orthographicSize / 540.
            float unitsPerPx = cam.orthographic
                ? cam.orthographicSize / depth
                : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float pxPerUnit = depth * unitsPerPx / (px.height * 0.5f);

            ContentExtents(out float hw, out float hh);
            // The smaller of the height fit and the width fit is taken, with 6% margin. For tab 1
            // (hw 2.2, hh 2.75) with an 1200×800 area at 0.0107: byH ≈ 1.556 and byW ≈ 2.918, so
            // _fit ≈ 1.463.
            float byH = areaH * 0.5f * pxPerUnit / hh;
            float byW = areaW * 0.5f * pxPerUnit / hw;
            _fit = Mathf.Min(byH, byW) * 0.94f;
            _lift = clear * 0.5f * pxPerUnit;
        }

        /// <summary>
        /// Reads the controller's private section list by reflection, then selects the first
        /// section whose first transform maps to part p through PartOf. It returns quietly if the
        /// controller, tab bar, field or list is missing, or if no section matches.
        /// </summary>
        void JumpToPart(int p)
        {
            var seq = FindFirstObjectByType<ChemistrySequenceController>(FindObjectsInactive.Include);
            var tabs = FindFirstObjectByType<BottomTabController>();
            var field = typeof(ChemistrySequenceController).GetField("m_SectionData",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (!seq || !tabs || field == null) return;
            var data = field.GetValue(seq) as List<ChemistrySectionData>;
            if (data == null) return;
            for (int i = 0; i < data.Count; i++)
            {
                var list = data[i].m_Transforms;
                // Sections without transforms cannot be mapped to a part and are skipped.
                if (list == null || list.Count == 0) continue;
                if (PartOf(list[0]) != p) continue;
                tabs.SelectSection(i);
                return;
            }
        }

        /// <summary>
        /// Does nothing outside play mode or before the build. Unknown verbs are ignored. Index
        /// arguments are clamped, so "ray" with 7 fires ray 2 and "zone" with -1 picks zone 0.
        /// "guess" and "rx" treat any nonzero value as true, and "grow" maps 0 to 100 onto 0 to 1,
        /// so 150 becomes 1.
        /// </summary>
        public void Command(string verb, int arg)
        {
            if (!Application.isPlaying || !_built) return;
            switch (verb)
            {
                case "reset": OpenTab(); break;
                case "ray": EmitRay(Mathf.Clamp(arg, 0, 2), false); break;
                case "wall": PickWall(Mathf.Clamp(arg, 0, 2)); break;
                case "guess": Guess(arg != 0); break;
                case "med": LoadMed(Mathf.Clamp(arg, 0, RadioactiveContent.Meds.Length - 1)); break;
                case "zone": GuessZone(Mathf.Clamp(arg, 0, 4)); break;
                case "act": MedAct(); break;
                case "hl": SetHalfLife(arg); break;
                case "fert": AddFert(); break;
                case "time": ToggleTime(); break;
                case "probe": PickProbe(Mathf.Clamp(arg, 0, 4)); break;
                case "grow": _aProg = Mathf.Clamp01(arg / 100f); break;
                case "fire": Fire(); break;
                case "rx": SetReactor(arg != 0); break;
                case "rxstart": ReactorStart(); break;
                // "rod" and "dist" set the slider's value rather than the state, so the slider's
                // own change handling applies it. Nothing happens if the slider is not present.
                case "rod": if (_rodSlider) _rodSlider.value = arg; break;
                case "rays": HarmGo(); break;
                case "shield": ToggleShield(); break;
                case "dist": if (_hdSlider) _hdSlider.value = arg; break;
            }
        }

        /// <summary>
        /// One projectile of the ray test. ray is the 0 to 2 index into RaySpeed and RayCol.
        /// </summary>
        class Shot
        {
            public int ray;
            public Transform root;
            public LineRenderer line;
            public float x;
            public float age;
            public bool alive;
            public bool passed;
            public bool dim;
            public bool test;
            public bool done;
        }

        class Spark
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life;
            public float max;
            public float size;
            public float drag;
            public Color c;
        }

        class Piece
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life;
            public Color c;
            public Vector3 axis;
            public float spin;
            public float phase;
            public float sway;
            public float max;
            public Vector3 size;
            public bool spark;
            public Quaternion rot;
        }

        class Meter
        {
            public RectTransform fill;
            public Image fillImg;
            public TextMeshProUGUI value;
        }

        /// <summary>
        /// One particle of a nucleus, with home as its rest position and p set for a proton.
        /// </summary>
        class Nucleon
        {
            public MeshRenderer r;
            public Vector3 home;
            public bool p;
            public bool gone;
            public float ph;
            public float flash;
        }

        /// <summary>
        /// One floating background mote. Motes are stepped from absolute time in Update, so each
        /// one's position follows from its phase and speed rather than from accumulated deltas.
        /// </summary>
        class Mote
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 home;
            public Vector3 amp;
            public float ph;
            public float sp;
            public float size;
            public float a;
            public Color c;
        }
    }
}
