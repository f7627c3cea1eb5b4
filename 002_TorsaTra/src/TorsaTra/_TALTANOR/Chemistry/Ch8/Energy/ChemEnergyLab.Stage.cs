/*
 * Builds and runs the 3D stage for a four-section chemistry energy lab, where Part picks which
 * section's stage, controls, info, reset, badge and per-frame update are used. BuildStage makes
 * the stage under Target (or this object), a sky kept beside it and a View child that holds
 * lights, effects and the section model. OpenTab resets the section, refreshes its UI and places
 * the stage at once. Each frame, Update clamps time, runs timers, the section update, effects and
 * tap handling, then ApplyStage re-fits and scales View. LateUpdate keeps captions and the title
 * clear of the panels and mirrors the hidden 3D title into the UI title line.
 */
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry.Ch3;
using Script.NewInputSystem;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    public partial class ChemEnergyLab : MonoBehaviour
    {
        /// <summary>
        /// stageScale multiplies the screen-fit factor in ApplyStage, so 1 means the content just
        /// fills the free screen area.
        /// </summary>
        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        /// <summary>
        /// Offset in the view's facing frame: ApplyStage rotates it by _face before adding it to
        /// the stage position.
        /// </summary>
        public Vector3 stageOffset = Vector3.zero;
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.3f;

        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Header("Background")]
        public Color backgroundTop = new Color(0.16f, 0.13f, 0.38f, 1f);
        public Color backgroundBottom = new Color(0.01f, 0.012f, 0.05f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = 0.45f;

        [Header("Result")]
        [Range(1f, 15f)] public float resultSeconds = 5f;

        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        /// <summary>
        /// bottomReserve and topReserve are in canvas units; they are multiplied by the UI root's
        /// scale to get pixels, taken off the fitted height in FitToFreeArea and used to shift the
        /// framing centre in CenterOnModelArea.
        /// </summary>
        public float bottomReserve = 210f;
        public float topReserve = 120f;
        public int canvasSortingOrder = 5;

        /// <summary>
        /// Screen-fit factor written by FitToFreeArea; the view's world scale is _fit times
        /// stageScale.
        /// </summary>
        float _fit = 1f;
        /// <summary>
        /// Yaw-only rotation taken from the camera forward, so the view turns with the camera
        /// without tilting.
        /// </summary>
        Quaternion _face = Quaternion.identity;
        /// <summary>
        /// _hw and _hh are the content's half-width and half-height in stage units; FitToFreeArea
        /// divides the free screen size by them, and SetExtents changes them.
        /// </summary>
        float _hw = 4.4f;
        float _hh = 3f;

        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();
        readonly List<CAtom> _ccAtoms = new List<CAtom>();
        readonly List<CBond> _ccKept = new List<CBond>();
        readonly List<CBond> _ccBrk = new List<CBond>();
        readonly List<CBond> _ccFrm = new List<CBond>();
        readonly List<int> _ccSteps = new List<int>();
        readonly List<string> _ccStepKeys = new List<string>();
        readonly HashSet<string> _ccKnown = new HashSet<string>();
        readonly Dictionary<string, float> _ccRes = new Dictionary<string, float>();
        int _ccI = 1;
        int _ccStage = 1;
        readonly int[] _ccOpts = new int[3];
        readonly TextMeshProUGUI[] _ccStepText = new TextMeshProUGUI[3];
        readonly List<TextMeshProUGUI> _ccTable = new List<TextMeshProUGUI>();
        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        /// <summary>
        /// Confetti motion settings: gravity, a terminal fall speed and a flutter amount.
        /// </summary>
        float _cfGravity = 5f;
        float _cfTerminal = 1.1f;
        float _cfFlutter = 0.6f;
        readonly List<GuideRow> _gRows = new List<GuideRow>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        string[] _gSteps = new string[0];
        readonly HashSet<string> _gDone = new HashSet<string>();
        readonly List<RectTransform> _gTagTargets = new List<RectTransform>();
        readonly List<MeshRenderer> _htWaves = new List<MeshRenderer>();
        readonly List<Vector3> _htWaveSeed = new List<Vector3>();
        int _htMi = 1;
        float _htTarget = 25f;
        float _htH1 = 50f;
        float _htH2 = 20f;
        readonly Dictionary<string, int> _htPick = new Dictionary<string, int>();
        readonly HashSet<int> _htSeen = new HashSet<int>();
        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        readonly List<MeshRenderer> _srSticks = new List<MeshRenderer>();
        readonly List<Grain> _srGrains = new List<Grain>();
        readonly TextMeshPro[] _srColLabels = new TextMeshPro[4];
        float _srTemp = -273f;
        readonly Dictionary<int, int> _srLog = new Dictionary<int, int>();
        readonly HashSet<int> _srGas = new HashSet<int>();
        readonly Dictionary<int, int> _srPick = new Dictionary<int, int>();
        readonly List<Meter> _srMeters = new List<Meter>();
        readonly List<List<TextMeshProUGUI>> _srRows = new List<List<TextMeshProUGUI>>();
        readonly List<Pill> _actions = new List<Pill>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        readonly GameObject[] _ctrlRoots = new GameObject[4];
        readonly GameObject[] _panes = new GameObject[4];
        string _tipText = "";
        readonly List<Ball3> _unElectrons = new List<Ball3>();
        readonly TextMeshPro[] _unTags = new TextMeshPro[3];
        readonly bool[] _unOn = new bool[3];
        readonly bool[] _unDone = new bool[3];
        float _unCrT = -1f;
        readonly List<Mol> _unWater = new List<Mol>();
        readonly List<Vector3> _unWaterV = new List<Vector3>();
        bool _unOnlyJ = true;
        readonly Dictionary<int, int> _unPick = new Dictionary<int, int>();
        readonly TextMeshProUGUI[] _unChecks = new TextMeshProUGUI[3];

        // ───────────────── stage building ─────────────────
        void BuildStage()
        {
            // With a Target child the stage is parented to it and follows it; otherwise it sits on
            // this object.
            Transform target = transform.Find("Target");
            _stage = Node(StageName, target ? target : transform, true).transform;
            // The sky is parented to this object, not the stage, so it gets no stage scale;
            // LateUpdate copies the stage position onto it each frame.
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            // ApplyStage sets View's rotation, position and scale every frame, so anything built
            // under View follows the fit.
            _view = Node("View", _stage, true).transform;

            if (addStageLights)
            {
                // Lights are children of View, so their offsets scale and turn with it.
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("c4b5fd"), 0.55f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8c2"), 0.4f);
            }

            BuildConfetti();
            BuildSparks();
            // Any Part other than 0, 1 or 2 falls through to the calc section, here and in every
            // later switch.
            switch (Part)
            {
                case 0: BuildMotes(30, new Vector3(4.4f, 3.2f, 1.6f), Vector3.zero, Hex("f8a5c8")); BuildSrcStage(); break;
                case 1: BuildMotes(30, new Vector3(4.6f, 3f, 1.6f), Vector3.zero, Hex("ffe066")); BuildUnitStage(); break;
                case 2: BuildMotes(30, new Vector3(4.6f, 3f, 1.6f), Vector3.zero, Hex("ffc9a8")); BuildHeatStage(); break;
                default: BuildMotes(30, new Vector3(4.4f, 3f, 1.6f), Vector3.zero, Hex("b2f2bb")); BuildCalcStage(); break;
            }
            // The 3D title stays hidden; MirrorTitle copies its text and colour into the UI title
            // line each frame.
            _title3D = Label(_view, "", CLabel, 4.4f, "Title Label", false);
            _title3D.gameObject.SetActive(false);
        }

        void SetTitle(string s, Color c) { SetLabel(_title3D, s, c); }

        // ───────────────── contract ─────────────────
        void BuildControls(Transform content)
        {
            BuildGuideCard(content);
            switch (Part)
            {
                case 0: BuildSrcControls(content); break;
                case 1: BuildUnitControls(content); break;
                case 2: BuildHeatControls(content); break;
                default: BuildCalcControls(content); break;
            }
        }

        void BuildInfo(Transform content)
        {
            switch (Part)
            {
                case 0: BuildSrcInfo(content); break;
                case 1: BuildUnitInfo(content); break;
                case 2: BuildHeatInfo(content); break;
                default: BuildCalcInfo(content); break;
            }
        }

        /// <summary>
        /// _tab is set before the mode UI and hint are chosen, since both index by it;
        /// ApplyStage(0f) runs right away, and with six refit frames pending the view is fitted in
        /// this same call.
        /// </summary>
        void OpenTab()
        {
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, EnergyContent.Hints[_tab]);
            // 1 is the top of a ScrollRect, so the input list opens scrolled up.
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }

        /// <summary>
        /// Pause is cleared and its UI refreshed before the section reset, so a section always
        /// restarts running, with flash, result, tip and effects gone.
        /// </summary>
        void ResetModels()
        {
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            HideResult();
            ShowTip("");
            ClearConfetti();
            ClearSparks();
            switch (Part)
            {
                case 0: ResetSrc(); break;
                case 1: ResetUnit(); break;
                case 2: ResetHeat(); break;
                default: ResetCalc(); break;
            }
        }

        void UpdateBadge()
        {
            // Tab 3 or any higher value gets the calc badge.
            SetText(_badge, _tab == 0 ? SrcBadge() : _tab == 1 ? UnitBadge() : _tab == 2 ? HeatBadge() : CalcBadge());
        }

        // ───────────────── refit ─────────────────
        void RefitSoon() { _fitFrames = 6; }

        /// <summary>
        /// New extents change the fit, so a refit is queued.
        /// </summary>
        void SetExtents(float hw, float hh) { _hw = hw; _hh = hh; RefitSoon(); }
        // ───────────────── update ─────────────────
        void Update()
        {
            // Nothing runs until the stage has been built.
            if (!_built) return;
            // Outside play mode only placement runs, and ApplyStage then fits on every call.
            if (!Application.isPlaying) { ApplyStage(0f); return; }
            // A long frame is clamped to 0.05 s, so a 0.2 s hitch advances the lab by 0.05 s and
            // nothing jumps.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            // While paused, model time (mdt) is zero, but flash, result and confetti timers still
            // run on dt.
            float mdt = _paused ? 0f : dt;

            TwinkleStars(Time.time);

            if (_flashT > 0f)
            {
                _flashT -= dt;
                if (_flashT <= 0f) HideFlash();
            }

            if (_resultT > 0f)
            {
                _resultT -= dt;
                if (_resultT <= 0f) HideResult();
            }

            // _clock only advances on model time, so it stops while paused.
            _clock += mdt;

            switch (_tab)
            {
                case 0: UpdateSrc(mdt); break;
                case 1: UpdateUnit(mdt); break;
                case 2: UpdateHeat(mdt); break;
                default: UpdateCalc(mdt); break;
            }

            StepGuide();
            StepSparks(mdt);
            StepMotes(Time.time);
            StepConfetti(dt);

            HandlePointer();

            Vector2 screen = new Vector2(Screen.width, Screen.height);
            // A window size change queues a refit.
            if (screen != _lastScreen) { _lastScreen = screen; RefitSoon(); }

            ApplyStage(dt);
        }

        void LateUpdate()
        {
            if (!_built) return;
            if (Application.isPlaying)
            {
                // screen space-aware captions / result card / model label clear the panels
                Ch3Layout.KeepCaptions(_mid);
                Ch3Layout.KeepInFree(_resultBox, _mid, 20f);
                Ch3Layout.KeepInFree(_titleBlock, _mid, 20f); // dock clear of the control panels
            }
            MirrorTitle();
            // Keeps the sky centred on the stage, whose parent may move.
            if (_sky && _stage) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        /// <summary>
        /// A tap must start off the UI and end within a small distance of where it started; drags
        /// and presses that began on UI are dropped.
        /// </summary>
        void HandlePointer()
        {
            Pointer p = Pointer.current;
            if (p == null) return;

            if (p.press.wasPressedThisFrame)
            {
                // A press that starts over UI never turns into a stage click.
                _down = !OverUI();
                _downPos = p.position.ReadValue();
            }

            if (!p.press.wasReleasedThisFrame || !_down) { return; }
            _down = false;

            Vector2 pos = p.position.ReadValue();
            // Slop is 8 px at 1080 px tall and scales with height: 16 px on a 2160 px screen.
            float slop = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > slop * slop) return;

            // Only tabs 1 and 3 respond to stage clicks.
            switch (_tab)
            {
                case 1: UnitClick(pos); break;
                case 3: CalcClick(pos); break;
            }
        }

        /// <summary>
        /// Returns the index of the active transform whose screen point is nearest pos, within 46
        /// px at 1080 tall, or -1 if none is close enough.
        /// </summary>
        int Pick(Vector2 pos, IList<Transform> list)
        {
            int best = -1;
            float bestD = 46f * Screen.height / 1080f;
            for (int i = 0; i < list.Count; i++)
            {
                Transform t = list[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                // ToScreen gives -9999 for points behind the camera or with no camera, so they
                // never fall within range.
                float d = (ToScreen(t.position) - pos).magnitude;
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }

        /// <summary>
        /// Besides the usual pointer check, the primary touch is checked by its own id while it is
        /// pressed.
        /// </summary>
        static bool OverUI()
        {
            EventSystem es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            Touchscreen ts = Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed
                   && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        void ContentExtents(out float hw, out float hh) { hw = _hw; hh = _hh; }
        // ───────────────── stage placement ─────────────────
        /// <summary>Object → camera → one scale, refit forced after any change.</summary>
        void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;

            // re-centre on the model's safe area whenever a control panel changes
            if (Application.isPlaying) CenterOnModelArea();

            // fit runs before the stage is placed so the model lands on the fitted
            // scale in the SAME frame — no one-frame pop.
            Camera cam = Cam;
            if (cam)
            {
                // In play mode fitting only runs while refit frames remain, counting down one per
                // call; in edit mode it runs every call.
                if (_fitFrames > 0 || !Application.isPlaying)
                {
                    if (_fitFrames > 0) _fitFrames--;
                    FitToFreeArea(cam);
                }
            }

            _view.rotation = _face;
            // placed straight on its Target, turning around a still point
            _view.position = _stage.position + _face * stageOffset;
            // Dividing by the parent's lossy x scale makes the view's world scale equal k whatever
            // Target's scale is: with a parent of 2 and k of 1.5 the local scale is 0.75. The
            // 0.0001 floor avoids a divide by zero.
            float parent = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float k = _fit * stageScale;
            _view.localScale = Vector3.one * (k / parent);

            UpdateLights(k);
            UpdateWidths(k);
        }

        // fit the content to the screen area the player actually sees (between the
        // control panels) and make the scale do what the player feels: the same
        // object spans the same SCREEN fraction wherever it is placed
        void FitToFreeArea(Camera cam)
        {
            Transform tc = cam.transform;
            Vector3 center = _stage.position;
            // Distance to the stage along the camera's forward axis, kept at least 0.05 so the
            // maths stays finite when the stage is beside or behind the camera.
            float depth = Mathf.Max(0.05f, Vector3.Dot(center - tc.position, tc.forward));

            // Camera forward is flattened onto the ground plane for a yaw-only facing; when
            // looking straight up or down the flat part vanishes and the full camera orientation
            // is used.
            Vector3 flat = Vector3.ProjectOnPlane(tc.forward, Vector3.up);
            _face = flat.sqrMagnitude > 0.0001f
                ? Quaternion.LookRotation(flat.normalized, Vector3.up)
                : Quaternion.LookRotation(tc.forward, tc.up);

            // The whole camera rect is the fallback when the layout reports no free area between
            // the panels.
            Rect view = cam.pixelRect;
            float fL = view.xMin, fR = view.xMax, fB = view.yMin, fT = view.yMax;
            // Canvases are updated first so the free rect reflects this frame's panel sizes.
            Canvas.ForceUpdateCanvases();
            if (Ch3Layout.FreeRect(_mid, out Rect free)) { fL = free.xMin; fR = free.xMax; fB = free.yMin; fT = free.yMax; }

            float fw = Mathf.Max(50f, fR - fL);
            float scaleUi = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float reserveB = bottomReserve * scaleUi;
            float reserveT = topReserve * scaleUi;
            // Height loses both reserves and a further 20 px margin; both sizes are floored at 50
            // px.
            float fh = Mathf.Max(50f, fT - fB - reserveB - reserveT - 20f);

            // half is tan of half the vertical field of view; for orthographic cameras it is size
            // divided by depth, so depth times half is the ortho size in both cases.
            float half = cam.orthographic ? cam.orthographicSize / depth : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // World units per pixel at the stage depth. At 60 degrees, depth 10 and 1080 px tall:
            // 10 × 0.577 / 540 ≈ 0.0107.
            float perPx = depth * half / (view.height * 0.5f);
            ContentExtents(out float hw, out float hh);
            // The tighter axis wins, with a 6% margin. With perPx 0.0107, fh 600, hh 3, fw 1000
            // and hw 4.4: height gives 1.069, width 1.215, so _fit ≈ 1.069 × 0.94 ≈ 1.005.
            _fit = Mathf.Min(fh * 0.5f * perPx / hh, fw * 0.5f * perPx / hw) * 0.94f;
        }
        void MirrorTitle()
        {
            if (!_title3D || !_titleLine) return;
            // Text and colour are only written when they differ, so the UI is not dirtied every
            // frame.
            if (_title3D.gameObject.activeSelf) _title3D.gameObject.SetActive(false);
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        void CenterOnModelArea()
        {
            // Moves the Cinemachine framing point to the middle of the free area, between the
            // reserves, so the model sits between the panels.
            if (!Ch3Layout.FreeRect(_mid, out Rect freeR)) return;
            if (!_pan) _pan = GetComponent<CameraPanner>();
            CinemachineCamera cineCam = _pan ? _pan.cam : null;
            if (!cineCam) return;
            // The composer is cached and fetched again only when the camera object changes.
            if (!_composer || _composer.gameObject != cineCam.gameObject)
                _composer = cineCam.GetComponent<CinemachinePositionComposer>();
            CinemachinePositionComposer composer = _composer;
            if (!composer) return;
            float sxW = Screen.width, syW = Screen.height;
            if (sxW < 1f || syW < 1f) return;
            float ui = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float bottom = freeR.yMin + bottomReserve * ui;
            float top = freeR.yMax - topReserve * ui;
            // If the reserves leave less than 20 px, the full free rect is used instead.
            if (top - bottom < 20f) { bottom = freeR.yMin; top = freeR.yMax; }
            // Offsets from screen centre in screen fractions. At 1920×1080 with free x 400–1500, y
            // 0–1080 and reserves 210/120, bottom is 210 and top 960, giving about (-0.005,
            // -0.042).
            Vector2 target = new Vector2(freeR.center.x / sxW - 0.5f, 0.5f - ((bottom + top) * 0.5f) / syW);
            ScreenComposerSettings comp = composer.Composition;
            // The composition is only written when it moves, not every frame.
            if ((comp.ScreenPosition - target).sqrMagnitude < 1e-8f) return;
            comp.ScreenPosition = target;
            composer.Composition = comp;
        }

        // ───────────────── screen mapping ─────────────────
        Vector2 ToScreen(Vector3 world)
        {
            Camera cam = Cam;
            // -9999 marks "not on screen" for callers such as Pick.
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 sp = cam.WorldToScreenPoint(world);
            return sp.z < 0f ? new Vector2(-9999f, -9999f) : new Vector2(sp.x, sp.y);
        }

        // ─────────────────────────── shared UI ───────────────────────────
        void GridRow(Transform parent, string[] cells, bool header, out List<TextMeshProUGUI> list)
        {
            RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
            // Styling and layout are applied only when the row was just made, so an existing row
            // keeps its settings.
            bool made = _fresh;
            Image bg = Get<Image>(row.gameObject);
            if (made)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 9f;
                bg.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0.03f);
                bg.raycastTarget = false;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(6, 6, 6, 6); h.spacing = 4f; h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = true; h.childForceExpandHeight = false;
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // The first column is larger, white and bold, and takes a 1.4 flex share against 1
                // for the rest; header cells are smaller, muted and bold.
                TextMeshProUGUI t = Txt(row, cells[i], header ? 13f : i == 0 ? 15f : 14f,
                    header ? CMuted : i == 0 ? Color.white : CStageInk,
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal,
                    TextAlignmentOptions.Midline, "Cell");
                if (_fresh) { t.lineSpacing = 0f; Flex(t.gameObject, i == 0 ? 1.4f : 1f); }
                list.Add(t);
            }
        }

        /// <summary>
        /// Children are gathered first, so the transform is not enumerated while each is
        /// deactivated and passed to Zap.
        /// </summary>
        static void ClearChildren(Transform t)
        {
            if (!t) return;
            List<GameObject> kids = new List<GameObject>();
            foreach (Transform c in t) kids.Add(c.gameObject);
            foreach (GameObject k in kids) { k.SetActive(false); Zap(k); }
        }

        /// <summary>Eased 0→1.</summary>
        static float Smooth(float t) { return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f; }

        /// <summary>
        /// Float Random.Range; RndV draws each axis on its own.
        /// </summary>
        static float Rnd(float a, float b) { return Random.Range(a, b); }
        static Vector3 RndV(float a, float b) { return new Vector3(Rnd(a, b), Rnd(a, b), Rnd(a, b)); }
        /// <summary>
        /// Before reveal every pill is off, enabled and clickable. After reveal buttons lock, the
        /// right pill turns green, a wrong pick turns red, and all others are greyed; if picked
        /// equals right, green wins.
        /// </summary>
        void MarkPills(List<Pill> pills, bool revealed, int right, int picked)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                SetPillOn(pills[i], false);
                SetPillDisabled(pills[i], revealed && i != right && i != picked);
                if (pills[i].button) pills[i].button.interactable = !revealed;
                if (!revealed) continue;
                if (i == right) pills[i].fill.color = Hex("2f9e44");
                else if (i == picked) pills[i].fill.color = Hex("6b2027");
            }
        }

        /// <summary>
        /// Chosen pills show as on only before reveal; after it, right answers are green, wrong
        /// choices red, and unchosen wrong pills fade to 40% alpha instead of being disabled.
        /// </summary>
        void MarkMulti(List<Pill> pills, HashSet<int> chosen, bool revealed, ICollection<int> right)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                bool mine = chosen.Contains(i);
                SetPillOn(pills[i], mine && !revealed);
                SetPillDisabled(pills[i], false);
                if (pills[i].button) pills[i].button.interactable = !revealed;
                if (!revealed) continue;
                if (right.Contains(i)) pills[i].fill.color = Hex("2f9e44");
                else if (mine) pills[i].fill.color = Hex("6b2027");
                else pills[i].group.alpha = 0.4f;
            }
        }

        // ─────────────────────────── content ───────────────────────────
        static string Q(string s) { return "<color=#A9CFC9>" + s + "</color>"; }
    }
}
