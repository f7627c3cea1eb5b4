/*
 * Finds every scene object whose trimmed name is a part name and that has a direct "Target" child,
 * gives it a MoleLab, then builds a 3D stage and a UI for that part and runs them each frame. The
 * part's behaviour comes from the Topic returned by T: its stage, controls, info, reset, update,
 * click, title and guide delegates. OnEnable runs SyncPart, EnsureBuilt (ClearBuilt, BuildStage,
 * BuildUI) and OpenTab, in that order. Update advances the topic and effects, handles clicks, then
 * calls ApplyStage, which refits the stage to the screen area the panels leave free for a few
 * frames after a tab opens or the window resizes.
 */
using System;
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry.Ch3;
using Script.NewInputSystem;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
namespace TorsaTra._SSC.Chemistry.Ch6.Mole {
    public partial class MoleLab : MonoBehaviour {
        /// <summary>
        /// Phase 0 shows the heat hint, using the "y_heat2*" variant once "y_heat" is in _gDone;
        /// phase 3 also asks _ydAsk; every other phase passes "none".
        /// </summary>
        void YieldGuide() {
            if (_ydPhase == 0) Hint(_gDone.Contains("y_heat") ? "y_heat2*" : "y_heat", new[] { _ydHeat });
            else {
                if (_ydPhase == 3) AskGuide(_ydAsk);
                Hint("none");
            }
        }
        /// <summary>
        /// Read when the field initializers below run, so _ctrlRoots and _panes get the length
        /// PartObjects has at construction.
        /// </summary>
        static int TabCount => MoleContent.PartObjects.Length;
        public static string[] PartObjects => MoleContent.PartObjects;
        public static string[] PartLabels => MoleContent.PartLabels;

        /// <summary>
        /// Builds the topic table on first use and indexes it by the clamped Part, so an
        /// out-of-range part still yields the first or last topic.
        /// </summary>
        Topic T { get { if (_table == null) _table = Topics(); return _table[Part]; } }

        [Header("Stage")]
        [Range(.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        [Range(0, 80)] public float viewTilt = 12f;
        public bool showStars = true, showBackdrop = true, addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(.05f, 1.5f)] public float spinSpeed = .25f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Header("Background")]
        public Color backgroundTop = new Color(.16f, .22f, .40f);
        public Color backgroundBottom = new Color(.02f, .04f, .09f);
        [Range(0f, 1.5f)] public float starBrightness = .35f;

        [Header("Screen")]
        public float panelTop = 128f, panelBottom = 128f, panelSide = 24f;
        public float panelGap = 16f, leftPanelWidth = 360f, rightPanelWidth = 400f;
        public float bottomReserve = 170f, topReserve = 130f;
        public int canvasSortingOrder = 5;

        readonly List<KeyValuePair<TMPro.TextMeshPro, Transform>> _letters = new List<KeyValuePair<TMPro.TextMeshPro, Transform>>();
        readonly List<Ask> _asks = new List<Ask>();
        // --- Counting Particles ---
        readonly List<Transform> _cpUnits = new List<Transform>();
        readonly List<Transform> _cpSeg = new List<Transform>();
        readonly List<TMPro.TextMeshPro> _cpSegL = new List<TMPro.TextMeshPro>();
        int _cpSample = 3, _cpUserK = 1;
        // --- Equation balance ---
        readonly Transform[] _eqPan = new Transform[2], _eqRod = new Transform[2];
        readonly List<List<Transform>> _eqMols = new List<List<Transform>>();
        readonly List<Stepper> _eqCoef = new List<Stepper>();
        readonly List<TMPro.TextMeshProUGUI> _eqCoefName = new List<TMPro.TextMeshProUGUI>();
        readonly int[] _eqC = { 1, 1, 1, 1 };
        float _eqMoles = 2f;

        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        float _cfGravity = 5f, _cfTerminal = 1.1f, _cfFlutter = .6f;
        readonly Dictionary<RectTransform, Canvas> _gFront = new Dictionary<RectTransform, Canvas>();
        readonly HashSet<string> _gDone = new HashSet<string>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, UnityEngine.UI.Image> _gHalos = new Dictionary<RectTransform, UnityEngine.UI.Image>();
        readonly Vector3[] _gc1 = new Vector3[4], _gc2 = new Vector3[4];
        /// <summary>
        /// Objects made during building; OnDestroy and ClearBuilt destroy all of them.
        /// </summary>
        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        readonly List<Transform> _lrA = new List<Transform>();
        readonly List<Transform> _lrB = new List<Transform>();
        readonly List<Transform> _lrP = new List<Transform>();
        int _lrNa = 4, _lrNb = 3, _lrPick = -1;
        float _lrT = -1f;
        float _mlLevelShown = -1f;
        readonly List<Transform> _mcBalls = new List<Transform>();
        readonly List<GasDot> _mcGas = new List<GasDot>();
        int _mcSub = 3;
        float _mcMoles = 1f, _mcShown = 1f;
        readonly List<TMPro.TextMeshPro> _mpLines = new List<TMPro.TextMeshPro>();
        readonly List<Transform> _mpChalk = new List<Transform>();
        int _mpPick = -1;
        float _mpStampT = -1f;
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        /// <summary>
        /// One entry per tab, filled the first time BuildControls or BuildInfo runs for that part
        /// and nulled again by ClearBuilt.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[TabCount];
        readonly GameObject[] _panes = new GameObject[TabCount];
        readonly List<Transform> _ydPuffs = new List<Transform>();
        readonly Transform[] _ydBar = new Transform[3];
        readonly TMPro.TextMeshPro[] _ydBarL = new TMPro.TextMeshPro[3];
        float _ydMass = 10f, _ydPure = 100f, _ydLoss = 10f;
        readonly float[] _ydShown = new float[3];

        float _fit = 1f;
        Quaternion _face = Quaternion.identity;
        /// <summary>
        /// Looks Camera.main up again whenever the cached camera is destroyed, inactive or
        /// disabled; it can still be null when there is no main camera.
        /// </summary>
        Camera Cam {
            get { if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main; return _cam; }
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps a single handler if this runs again; the loop
        /// covers scenes that were already loaded before the subscription.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook() {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }
        /// <summary>
        /// Transform.Find without a slash looks only at direct children. Example: " Moles " with a
        /// Target child returns the index of "Moles" in PartObjects, or -1 when that name is
        /// absent.
        /// </summary>
        public static int PartOf(Transform t) {
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(MoleContent.PartObjects, t.name.Trim());
        }
        static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => Attach(scene);

        /// <summary>
        /// Walks every transform, inactive ones included, and skips any that already have a
        /// MoleLab, so loading the same scene again adds nothing twice.
        /// </summary>
        static void Attach(Scene scene) {
            if (!scene.isLoaded) return;
            foreach (GameObject r in scene.GetRootGameObjects())
                foreach (Transform t in r.GetComponentsInChildren<Transform>(true)) {
                    int i = PartOf(t);
                    // On an active object AddComponent runs Awake and OnEnable before this
                    // assignment, which is why OnEnable works out part for itself through
                    // SyncPart.
                    if (i >= 0 && !t.GetComponent<MoleLab>()) t.gameObject.AddComponent<MoleLab>().part = i;
                }
        }

        /// <summary>
        /// Only in play mode, and only when orbitAroundTarget is set, does it switch the panner to
        /// pivot on the screen centre.
        /// </summary>
        void Awake() {
            if (!Application.isPlaying) return;
            var panner = GetComponent<CameraPanner>();
            if (panner && orbitAroundTarget) panner.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }

        /// <summary>
        /// SyncPart must come first so T resolves the right topic, and EnsureBuilt must finish
        /// before OpenTab touches the built UI.
        /// </summary>
        void OnEnable() { SyncPart(); EnsureBuilt(); OpenTab(); }
        void SyncPart() { int i = PartOf(transform); if (i >= 0) part = i; }
        /// <summary>
        /// Runs only in edit mode; the !this test returns when the component has been destroyed in
        /// the meantime.
        /// </summary>
        void DeferredEnable() {
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart(); EnsureBuilt(); OpenTab();
        }
        void OnDisable() { if (_uiRoot && Application.isPlaying) HideFlash(); }

        /// <summary>
        /// Clearing _built makes the next EnsureBuilt rebuild from scratch.
        /// </summary>
        void OnDestroy() {
            foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }
        /// <summary>
        /// Destroy is deferred to the end of the frame in play mode; edit mode needs
        /// DestroyImmediate.
        /// </summary>
        static void Zap(UnityEngine.Object o) {
            if (!o) return;
            if (Application.isPlaying) Destroy(o); else DestroyImmediate(o);
        }

        /// <summary>
        /// Searches every loaded font asset, not only those used in the scene, takes the first
        /// whose name contains "SUTOM", and leaves banglaFont null when none matches.
        /// </summary>
        void ResolveFont() {
            if (banglaFont) return;
            foreach (TMPro.TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMPro.TMP_FontAsset>())
                if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }

        }
        /// <summary>
        /// Removes generated children (those flagged DontSave) and owned objects, empties every
        /// cache, builds the table if needed so each topic's clear delegate runs, then forgets the
        /// per-tab roots.
        /// </summary>
        void ClearBuilt() {
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t && t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                    Zap(t.gameObject);
            foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
            _owned.Clear();
            _assets.Clear();
            _occ.Clear();
            _billboards.Clear();
            _lights.Clear();
            _widths.Clear();
            _tabCards.Clear(); _pauseBtns.Clear(); _sparks.Clear(); _motes.Clear();
            _confetti.Clear(); _letters.Clear(); _asks.Clear(); _result3D = null;
            ClearGuideRefs();
            if (_table == null) _table = Topics();
            foreach (Topic t in _table) t.clear?.Invoke();
            for (int i = 0; i < TabCount; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
        }

        /// <summary>
        /// A full rebuild happens when any of the stage, view or UI root is missing, even if _built
        /// is still true.
        /// </summary>
        void EnsureBuilt() {
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            _upgrade = buildVersion < 1;
            if (buildVersion < 1) DropPersisted();
            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            _built = true;
            // Only an edit-mode build records buildVersion 1 and flags the scene as changed; in
            // play mode buildVersion stays below 1, so DropPersisted runs again on every build.
            if (_upgrade && !Application.isPlaying) { buildVersion = 1; _sceneChanged = true; }
            _upgrade = false;
        }

        /// <summary>
        /// Deletes the UI, sky and stage objects by path; the stage is looked up under Target.
        /// </summary>
        void DropPersisted() {
            foreach (string p in new[] { UiName, SkyName, "Target/" + StageName }) {
                Transform t = transform.Find(p);
                if (t) DestroyImmediate(t.gameObject);
            }
        }
 
        /// <summary>
        /// Example with 5 tabs: part 7 becomes 4 and part -2 becomes 0.
        /// </summary>
        int Part => Mathf.Clamp(part, 0, TabCount - 1);

        /// <summary>
        /// The stage hangs under Target when there is one, otherwise under this object. The sky
        /// stays under this object, and LateUpdate moves it onto the stage position. View is the
        /// child that ApplyStage rotates and scales.
        /// </summary>
        void BuildStage() {
            Transform target = transform.Find("Target");
            _stage = Node(StageName, target ? target : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights) {
                AddLight(_view, "Key Light", new Vector3(8, 12, -10), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10, -6, 8), Hex("f8a5c8"), .5f);
                AddLight(_view, "Fill Light", new Vector3(0, 3, -14), Hex("bfd4ff"), .45f);
            }
            BuildConfetti();
            BuildSparks();
            Vector2 ex = T.extent;
            // 36 motes fill a box 1.1 times the topic's extent, 1.6 deep. Example: extent (4, 3)
            // gives (4.4, 3.3, 1.6).
            BuildMotes(36, new Vector3(ex.x * 1.1f, ex.y * 1.1f, 1.6f), Vector3.zero, T.mote);
            T.stage?.Invoke();
        }

        void BuildControls(Transform content) {
            T.controls?.Invoke(content);
            // Takes the last child the topic added as this part's control root, and only if none
            // is recorded yet.
            if (!_ctrlRoots[Part] && content.childCount > 0) _ctrlRoots[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        void BuildInfo(Transform content) {
            T.info?.Invoke(content);
            if (!_panes[Part] && content.childCount > 0) _panes[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        /// <summary>
        /// ApplyStage(0f) places the stage at once; RefitSoon then keeps refitting for the next
        /// frames.
        /// </summary>
        void OpenTab() {
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, MoleContent.Hints[_tab]);
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }
        void ResetModels() {
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            ShowTip("");
            ClearConfetti(); ClearSparks();
            T.reset?.Invoke();
        }

        void UpdateBadge() {
            // The object cast tests the delegate reference itself for null before calling it.
            SetText(_badge, (object)T.badge != null ? T.badge() : MoleContent.PartLabels[Part]);
            RefreshGuide();
        }

        void TopicGuide() { if ((object)T.guide != null) T.guide(); else Hint("none"); }

        /// <summary>
        /// ApplyStage refits on each of its next six calls, so layout changes during those frames
        /// are still picked up.
        /// </summary>
        void RefitSoon() => _fitFrames = 6;

        void Update() {
            if (!_built) return;
            // Edit mode only keeps the stage placed and skips all simulation.
            if (!Application.isPlaying) { ApplyStage(0f); return; }
            // A long frame is capped: a 0.2 s hitch counts as 0.05 s. While paused, dt is 0, so
            // the topic and sparks stop, but the flash timer and confetti keep running on rdt.
            float rdt = Mathf.Min(Time.deltaTime, .05f);
            float dt = _paused ? 0f : rdt;

            TwinkleStars(Time.time);
            if (_flashT > 0f) { _flashT -= rdt; if (_flashT <= 0f) HideFlash(); }
            T.update?.Invoke(dt, rdt);
            StepSparks(dt);
            StepMotes(Time.time);
            StepConfetti(rdt);
            StepGuide();
            HandlePointer();

            var s = new Vector2(Screen.width, Screen.height);
            // A change in window size schedules a fresh fit.
            if (s != _lastScreen) { _lastScreen = s; RefitSoon(); }
            ApplyStage(rdt);
        }

        void LateUpdate() {
            if (!_built) return;

            if (Application.isPlaying) {
                // Keeps the captions and the title block inside the free area; this happens in
                // play mode only.
                Ch3Layout.KeepCaptions(_mid);
                Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitles();
            if (_sky && _stage) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        void HandlePointer() {
            var p = Pointer.current;
            if (p == null || T.click == null) return;
            // A click counts only if the press began off the UI and the release lands within a
            // tolerance scaled from 8 px at 1080 high. At 2160 high that is 16 px, compared as
            // squared distances.
            if (p.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = p.position.ReadValue(); }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            Vector2 now = p.position.ReadValue();
            float tol = 8f * Screen.height / 1080f;
            if ((now - _downPos).sqrMagnitude > tol * tol) return;
            T.click(now);
        }

        /// <summary>
        /// Mouse and pen are checked first, then the primary touch by its id, and only while it is
        /// pressed.
        /// </summary>
        static bool OverUI() {
            EventSystem es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;   // mouse and pen
            Touchscreen ts = Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed
                && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        // section says how big; the lab just asks
        void ContentExtents(out float hw, out float hh) { Vector2 e = T.extent; hw = e.x; hh = e.y; }

        /// <summary>
        /// The topic's tilt factor scales viewTilt. Example: 12 with a factor of 0.5 gives -6
        /// degrees about X.
        /// </summary>
        float CurrentTilt() => -viewTilt * T.tilt;

        // stage stands up to face the camera and scales to the window
        void ApplyStage(float dt) {
            if (!_stage || !_view) return;
            if (Application.isPlaying) CenterOnModelArea();
            Camera cam = Cam;
            if (cam) {
                // Edit mode fits every frame; play mode fits only while _fitFrames counts down.
                if (_fitFrames > 0 || !Application.isPlaying) {
                    if (_fitFrames > 0) _fitFrames--;
                    FitToFreeArea(cam);
                }
            }

            _view.rotation = _face * Quaternion.Euler(CurrentTilt(), 0f, 0f);
            _view.position = _stage.position + _face * (stageOffset + Vector3.up * _lift);

            // Dividing by the stage's world scale makes the view's world size _fit*stageScale.
            // Example: 0.8*1.5 with a parent scale of 2 gives a local scale of 0.6 and a world
            // scale of 1.2.
            float parent = Mathf.Max(1e-4f, _stage.lossyScale.x);
            float fit = _fit * stageScale;
            _view.localScale = Vector3.one * (fit / parent);
            UpdateLights(fit);
            UpdateWidths(fit);
        }

        void FitToFreeArea(Camera cam) {
            Transform camTf = cam.transform;
            Vector3 toStage = _stage.position;
            // Depth of the stage along the camera's forward axis, at least 0.05 so the division
            // cannot blow up.
            float dist = Mathf.Max(.05f, Vector3.Dot(toStage - camTf.position, camTf.forward));

            // upright both ways: toward-camera for the text, across-screen for width
            Vector3 flatFwd = Vector3.ProjectOnPlane(camTf.forward, Vector3.up);
            // Projecting forward onto the ground plane keeps the stage upright; when the camera
            // looks straight up or down it falls back to the camera's own axes.
            _face = flatFwd.sqrMagnitude > 1e-4f
                ? Quaternion.LookRotation(flatFwd.normalized, Vector3.up)
                : Quaternion.LookRotation(camTf.forward, camTf.up);

            Rect cpx = cam.pixelRect;
            float xmin = cpx.xMin, xmax = cpx.xMax, ymin = cpx.yMin, yMax = cpx.yMax;
            // Forces the layout to update so the free rect read next reflects this frame's panels.
            Canvas.ForceUpdateCanvases();
            if (Ch3Layout.FreeRect(_mid, out Rect free)) { xmin = free.xMin; xmax = free.xMax; ymin = free.yMin; yMax = free.yMax; }
            float freeW = Mathf.Max(50f, xmax - xmin);
            float uiScale = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            // Example: 1080 px free with reserves of 170+130 at UI scale 1 gives 1080-300-20 = 760
            // px, never less than 50.
            float freeH = Mathf.Max(50f, yMax - ymin - (bottomReserve + topReserve) * uiScale - 20f);

            // World half-height per unit of depth; for an orthographic camera it is
            // orthographicSize/dist, so multiplying by dist below gives back orthographicSize.
            float halfH = cam.orthographic ? cam.orthographicSize / dist
                : Mathf.Tan(cam.fieldOfView * .5f * Mathf.Deg2Rad);
            // World units per pixel at the stage's depth. Example: FOV 60, dist 10, 1080 px:
            // 10*0.577/540 ≈ 0.0107.
            float wPerX = dist * halfH / (cpx.height * .5f);

            ContentExtents(out float hw, out float hh);
            // The smaller of the height and width ratios, so the content fits both ways, with a 6%
            // margin. Example: 380 px * 0.0107 / hh 2 ≈ 2.03, times 0.94 ≈ 1.91.
            _fit = Mathf.Min(freeH * .5f * wPerX / hh, freeW * .5f * wPerX / hw) * .94f;
            _lift = 0f;
        }

        // aim the composer's screen point at the free area's center, not the canvas center
        void CenterOnModelArea() {
            if (!Ch3Layout.FreeRect(_mid, out Rect free)) return;
            var panner = GetComponent<CameraPanner>();
            Unity.Cinemachine.CinemachineCamera cam = panner ? panner.cam : null;
            if (!cam) return;
            var pcomp = cam.GetComponent<CinemachinePositionComposer>();
            if (!pcomp) return;

            float w = Screen.width, h = Screen.height;
            if (w < 1f || h < 1f) return;
            float uiScale = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float bot = free.yMin + bottomReserve * uiScale;   // same inset the sizing math uses
            float top = free.yMax - topReserve * uiScale;
            // When the insets leave less than 20 px, the whole free rect is used instead.
            if (top - bot < 20f) { bot = free.yMin; top = free.yMax; }

            // Composer coordinates put the screen centre at 0 and run y downward. Example: a free
            // centre at x 1200 on a 1920 px width gives 0.125.
            Vector2 target = new Vector2(free.center.x / w - .5f, .5f - (bot + top) * .5f / h);

            // guard tiny drifts: skip the write when nothing moved
            ScreenComposerSettings comp = pcomp.Composition;
            // Skipping near-identical values avoids rewriting the composition every frame.
            if (((Vector2)comp.ScreenPosition - target).sqrMagnitude < 1e-8f) return;
            comp.ScreenPosition = target;
            pcomp.Composition = comp;
        }

        /// <summary>
        /// Copies the topic's 3D title and tag texts and the current result text into their UI
        /// lines every frame.
        /// </summary>
        void MirrorTitles() {
            Mirror(T.title != null ? T.title() : null, _titleLine);
            Mirror(_result3D, _resultLine);
            Mirror(T.tag != null ? T.tag() : null, _tagLine);
        }

        /// <summary>
        /// A null source hides the UI line. Otherwise the 3D source is hidden, the line is shown
        /// only for non-empty text, and text and colour are written only when they differ.
        /// </summary>
        static void Mirror(TMPro.TextMeshPro src, TMPro.TextMeshProUGUI dst) {
            if (!dst) return;
            if (!src) { if (dst.gameObject.activeSelf) dst.gameObject.SetActive(false); return; }
            if (src.gameObject.activeSelf) src.gameObject.SetActive(false);
            bool on = !string.IsNullOrEmpty(src.text);
            if (dst.gameObject.activeSelf != on) dst.gameObject.SetActive(on);
            if (dst.text != src.text) dst.text = src.text;
            if (dst.color != src.color) dst.color = src.color;
        }

        /// <summary>
        /// Returns (-9999, -9999) when there is no camera or the point lies behind it, a position
        /// off any screen.
        /// </summary>
        Vector2 ToScreen(Vector3 world) {
            Camera cam = Cam;
            if (!cam) return new Vector2(-9999, -9999);
            Vector3 p = cam.WorldToScreenPoint(world);
            return p.z < 0 ? new Vector2(-9999, -9999) : new Vector2(p.x, p.y);
        }
    }
}
