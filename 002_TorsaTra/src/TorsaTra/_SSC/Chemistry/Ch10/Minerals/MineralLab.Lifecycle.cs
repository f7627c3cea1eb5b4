using System;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XInput;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Unity.Cinemachine;
using Script.NewInputSystem;
using TorsaTra._SSC.Chemistry.Ch3;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    /// <summary>
    /// Chapter 10, Mineral Resources.
    ///
    /// The script builds the stage (props, lights, star field, backdrop)
    /// and the whole screen UI in code, then fits the topic's model into
    /// the area the panels leave free.
    ///
    /// Short clicks that do not land on the UI call the topic's click hook
    /// with the pointer position; drags stay free for the camera.
    /// </summary>
    public partial class MineralLab : MonoBehaviour
    {
        /// <summary>
        /// The topic index of a stage transform (one with a "Target" child
        /// whose name is a topic), or -1.
        /// </summary>
        public static int PartOf(Transform t)
        {
            if (!t || !t.Find("Target")) return -1;
            // Names are trimmed, so trailing spaces on a stage object still match a topic.
            return Array.IndexOf(MineralContent.PartObjects, t.name.Trim());
        }

        /// <summary>
        /// Adds a MineralLab to every topic stage in a loaded scene that
        /// does not have one yet.
        /// </summary>
        static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Attach(scene); }
        static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject g in scene.GetRootGameObjects())
                foreach (Transform t in g.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    // An existing MineralLab is left alone, so loading the scene again never adds
                    // a second one.
                    if (p < 0 || t.GetComponent<MineralLab>()) continue;
                    t.gameObject.AddComponent<MineralLab>().part = p;
                }
        }

        /// <summary>The cached camera, refreshed from Camera.main when it is gone or disabled.</summary>
        Camera Cam
        {
            get
            {
                // The cache is re-read whenever the old camera is destroyed or disabled, which can
                // return null while no camera is tagged main.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        void Awake()
        {
            if (!Application.isPlaying) return;
            CameraPanner pan = GetComponent<CameraPanner>();
            if (pan && orbitAroundTarget)
                pan.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }

        void OnEnable()
        {
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        // Takes the topic from the transform's name when it is one.
        void SyncPart()
        {
            int own = MineralLab.PartOf(transform);
            if (own >= 0) part = own;
        }

        void DeferredEnable()
        {
            // This runs only in edit mode and drops out if the component was destroyed or disabled
            // before the deferred call.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        void OnDisable()
        {
            if (_uiRoot && Application.isPlaying) HideFlash();
        }

        void OnDestroy()
        {
            foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            // Destroy is deferred and only works in play mode. Edit mode needs DestroyImmediate.
            if (Application.isPlaying) Destroy(o); else DestroyImmediate(o);
        }

        // ====================================================================
        // BUILD
        // ====================================================================

        /// <summary>
        /// The first loaded TMP font asset whose name contains "SUTOM",
        /// kept in the serialized field once found.
        /// </summary>
        void ResolveFont()
        {
            if (banglaFont) return;
            foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f && f.name.Contains("SUTOM"))
                {
                    banglaFont = f;
                    return;
                }
        }

        /// <summary>Remove whatever an earlier build left in the scene.</summary>
        void ClearBuilt()
        {
            // Only children flagged DontSave are removed. Authored children under this transform
            // stay.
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
            _tabCards.Clear();
            _pauseBtns.Clear();
            _sparks.Clear();
            _motes.Clear();
            _confetti.Clear();
            _letters.Clear();
            _asks.Clear();
            _result3D = null;
            ClearGuideRefs();
            // The topic table is created lazily so each topic's clear hook can run even on the
            // first build.
            if (_table == null) _table = Topics();
            foreach (Topic tp in _table) tp.clear?.Invoke();
            for (int i = 0; i < TabCount; i++)
            {
                _ctrlRoots[i] = null;
                _panes[i] = null;
            }
        }

        void EnsureBuilt()
        {
            // One side-effect check per OnEnable, never a scene walk per Update.
            if (_built && _stage && _view && _uiRoot) return;

            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // _upgrade is read during BuildStage and BuildUI, so it is set before them and cleared
            // only after.
            _upgrade = buildVersion < 1;
            // Builds before version 1 left saved copies of the UI, sky and
            // stage under this transform; drop them once.
            if (buildVersion < 1) DropPersisted();
            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            _built = true;
            // Stamp the upgrade so the clean-up above never reruns.
            if (_upgrade && !Application.isPlaying)
            {
                buildVersion = 1;
                _sceneChanged = true;
            }
            _upgrade = false;
        }

        /// <summary>
        /// Removes the children that builds before version 1 saved under
        /// this transform.
        /// </summary>
        void DropPersisted()
        {
            foreach (string n in new[] { UiName, SkyName, "Target/Mineral Stage" })
            {
                Transform t = transform.Find(n);
                if (t) DestroyImmediate(t.gameObject);
            }
        }
        /// <summary>
        /// An out-of-range part is clamped, so every array indexed by Part stays in bounds.
        /// </summary>
        int Part { get { return Mathf.Clamp(part, 0, TabCount - 1); } }

        void BuildStage()
        {
            // The stage lives under the Target marker when there is one.
            Transform target = transform.Find("Target");
            _stage = Node(StageName, target ? target : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);

            _view = Node("View", _stage, true).transform;

            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("f8a5c8"), 0.5f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("bfd4ff"), 0.45f);
            }

            BuildConfetti();
            BuildSparks();
            // Motes fill a box a little larger than the topic's extent.
            Vector2 ext = T.extent;
            BuildMotes(36, new Vector3(ext.x * 1.1f, ext.y * 1.1f, 1.6f), Vector3.zero, T.mote);

            T.stage?.Invoke();
        }

        void BuildControls(Transform content)
        {
            T.controls?.Invoke(content);
            // The last child added by the topic hook is taken as its root, and only the first time
            // for each topic.
            if (!_ctrlRoots[Part] && content.childCount > 0)
                _ctrlRoots[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        void BuildInfo(Transform content)
        {
            T.info?.Invoke(content);
            if (!_panes[Part] && content.childCount > 0)
                _panes[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        void OpenTab()
        {
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, MineralContent.Hints[_tab]);
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            // Run one stage frame now so the model sits centred behind the
            // panels from the first frame, not after the first Update.
            ApplyStage(0f);
        }

        void ResetModels()
        {
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            ShowTip("");
            ClearConfetti();
            ClearSparks();
            T.reset?.Invoke();
        }

        void UpdateBadge()
        {
            SetText(_badge, T.badge != null ? T.badge() : MineralContent.PartLabels[Part]);
            RefreshGuide();
        }

        void TopicGuide() { if (T.guide != null) T.guide(); else Hint("none", null); }
        void RefitSoon() { _fitFrames = 6; }

        // ====================================================================
        // FRAME
        // ====================================================================

        void Update()
        {
            if (!_built) return;
            if (!Application.isPlaying) { ApplyStage(0f); return; }

            // Delta is capped at 50 ms so a stall or breakpoint cannot throw the simulation,
            // confetti or flash timer forward in one step.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            // Pausing freezes only the topic's step and sparks. Confetti, flash and guide keep
            // running on dt.
            float step = _paused ? 0f : dt;

            TwinkleStars(Time.time);
            if (_flashT > 0f)
            {
                _flashT -= dt;
                if (_flashT <= 0f) HideFlash();
            }

            T.update?.Invoke(step, dt);
            StepSparks(step);
            StepMotes(Time.time);
            StepConfetti(dt);
            StepGuide();
            HandlePointer();

            Vector2 screen = new Vector2(Screen.width, Screen.height);
            if (screen != _lastScreen)
            {
                _lastScreen = screen;
                RefitSoon();
            }
            ApplyStage(dt);
        }

        void LateUpdate()
        {
            if (!_built) return;
            if (Application.isPlaying)
            {
                // Keep the captions and the title block inside the free area.
                Ch3Layout.KeepCaptions(_mid);
                Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitles();
            // The sky sits beside the stage, not under it.
            if (_sky && _stage) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        void HandlePointer()
        {
            Pointer pointer = Pointer.current;
            if (pointer == null || T.click == null) return;

            if (pointer.press.wasPressedThisFrame)
            {
                // The press is rejected when it starts over the UI, so a release that ends on the
                // model after a UI press never clicks.
                _down = !OverUI();
                _downPos = pointer.position.ReadValue();
            }
            if (pointer.press.wasReleasedThisFrame && _down)
            {
                _down = false;
                Vector2 up = pointer.position.ReadValue();
                // Click slop is 8 px at 1080 lines and scales with screen height, 16 px at 2160. A
                // larger move counts as a drag and is left to the camera.
                float slop = 8f * Screen.height / 1080f;
                if ((up - _downPos).sqrMagnitude > slop * slop) return;
                T.click(up);
            }
        }

        static bool OverUI()
        {
            EventSystem es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            Touchscreen ts = Touchscreen.current;
            // A touch is not always reported by the pointer-only check, so the primary touch is
            // tested by its own id while it is held down.
            return ts != null && ts.primaryTouch.press.isPressed && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        // ====================================================================
        // STAGE
        // ====================================================================

        /// <summary>
        /// The topic's authored extent, replaced by the measured one once
        /// auto-fit has measured the model.
        /// </summary>
        void ContentExtents(out float hw, out float hh)
        {
            Vector2 e = T.extent;
            hw = e.x;
            hh = e.y;
            AutoExtents(ref hw, ref hh);
        }

        /// <summary>
        /// Measures the model and uses its extent. Chapters 10 to 12 share
        /// this; <see cref="autoFit"/> turns it off.
        /// </summary>
        void AutoExtents(ref float hw, ref float hh)
        {
            if (!autoFit || !_view) return;
            float now = Time.realtimeSinceStartup;
            // Edit mode measures again every half second; in play mode
            // AutoCentre polls the model instead.
            if (!_autoOk || (!Application.isPlaying && now - _autoAt > 0.5f))
            {
                _autoAt = now;
                Vector3 c;
                Vector2 e;
                if (MeasureModel(out c, out e))
                {
                    _autoC = _autoCT = c;
                    _autoE = _autoET = e;
                    _autoOk = true;
                }
            }
            // Not measurable yet (a hook only builds its models when the page
            // opens): keep the authored figure until something exists.
            if (!_autoOk) return;
            hw = _autoE.x;
            hh = _autoE.y;
        }

        /// <summary>
        /// The measured centre, eased across polls so pieces that drift in and
        /// out of their pools glide instead of lurching the figure.
        /// </summary>
        void AutoCentre(ref Vector3 centre)
        {
            if (!autoFit || !_autoOk) return;
            if (Application.isPlaying)
            {
                float now = Time.realtimeSinceStartup;
                if (now - _autoPoll > 0.4f)
                {
                    _autoPoll = now;
                    Vector3 c;
                    Vector2 e;
                    if (MeasureModel(out c, out e))
                    {
                        float size = Mathf.Max(_autoET.x, _autoET.y);
                        // Targets change only when the centre moves or the extent changes by more
                        // than 10% of the figure's size. Small jitter from pooled pieces leaves
                        // the target alone.
                        bool moved = (c - _autoCT).magnitude > size * 0.1f;
                        bool grew = Mathf.Abs(e.x - _autoET.x) > _autoET.x * 0.1f
                            || Mathf.Abs(e.y - _autoET.y) > _autoET.y * 0.1f;
                        if (moved || grew)
                        {
                            _autoCT = c;
                            _autoET = e;
                        }
                    }
                }
                // 6/s reads as following a piece rather than jumping to it.
                float k = 1f - Mathf.Exp(-6f * Time.unscaledDeltaTime);
                // The easing and refit stop once within 1e-6 squared, so a settled figure does not
                // refit every frame.
                if ((_autoC - _autoCT).sqrMagnitude > 1e-6f || (_autoE - _autoET).sqrMagnitude > 1e-6f)
                {
                    _autoC = Vector3.Lerp(_autoC, _autoCT, k);
                    _autoE = Vector2.Lerp(_autoE, _autoET, k);
                    // Refit while the figure is still easing.
                    if (_fitFrames < 1) _fitFrames = 1;
                }
            }
            centre = _autoC;
        }

        /// <summary>Back-tilt, signed for the look: topics say forward, positive says back.</summary>
        float CurrentTilt() { return -viewTilt * T.tilt; }

        /// <summary>
        /// Centres the camera on the free area, refits the scale when due and
        /// places the view. Edit mode refits every frame to frame the model
        /// in the Scene view.
        /// </summary>
        void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;

            if (Application.isPlaying) CenterOnModelArea();
            Camera cam = Cam;
            if (cam && (_fitFrames > 0 || !Application.isPlaying))
            {
                if (_fitFrames > 0) _fitFrames--;
                FitToFreeArea(cam);
            }

            // The tilt is applied after _face, so it pitches about the facing direction's own X
            // axis.
            _view.rotation = _face * Quaternion.Euler(CurrentTilt(), 0f, 0f);

            // Divide out the parent's scale so the view ends at the fitted scale.
            float parent = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float scale = _fit * stageScale;
            Vector3 centre = Vector3.zero;
            AutoCentre(ref centre);
            // The measured centre is scaled and rotated like the view and then subtracted, so the
            // model's centre, not the view's origin, lands on the stage point.
            _view.position = _stage.position
                             + _face * (stageOffset + Vector3.up * _lift)
                             - _view.rotation * (centre * scale);
            _view.localScale = Vector3.one * (scale / parent);

            UpdateLights(scale);
            UpdateWidths(scale);
        }

        /// <summary>
        /// Turns the stage to face the camera and picks a scale that fits the
        /// 3D model into the rectangle left between the panels.
        ///
        /// The fit is solved from the camera's actual FOV (or orthographic
        /// size) at the stage's depth.
        /// </summary>
        void FitToFreeArea(Camera cam)
        {
            Transform ct = cam.transform;

            // Depth along the view the stage will sit at.
            Vector3 c = _stage.position;
            // The floor of 0.05 keeps the scale above zero and positive when the stage sits at or
            // behind the camera plane.
            float depth = Mathf.Max(0.05f, Vector3.Dot(c - ct.position, ct.forward));

            // Face the camera's heading, flattened so tilt never turns the model.
            Vector3 flat = Vector3.ProjectOnPlane(ct.forward, Vector3.up);
            // When the camera looks straight up or down the flattened heading vanishes, so the
            // camera's own forward and up are used instead.
            _face = flat.sqrMagnitude > 0.0001f
                ? Quaternion.LookRotation(flat.normalized, Vector3.up)
                : Quaternion.LookRotation(ct.forward, ct.up);

            // The rectangle left between the panels, or the whole camera
            // view when it cannot be measured.
            Rect p = cam.pixelRect;
            float left = p.xMin, right = p.xMax;
            float bottom = p.yMin, top = p.yMax;
            // Canvas layout is forced so the free rectangle is read from this frame's panel
            // positions, not last frame's.
            Canvas.ForceUpdateCanvases();
            Rect free;
            if (Ch3Layout.FreeRect(_mid, out free))
            {
                left = free.xMin;
                right = free.xMax;
                bottom = free.yMin;
                top = free.yMax;
            }

            float width = Mathf.Max(50f, right - left);
            // Leave out the top and bottom reserves, at the canvas's scale.
            float canvas = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            // The reserves are in canvas units, so they are scaled to pixels first. Height and
            // width never drop below 50 px, so a crowded layout still yields a finite, positive
            // fit.
            float height = Mathf.Max(50f, top - bottom
                                        - (bottomReserve + topReserve) * canvas - 20f);

            // World units per screen pixel at the model's depth.
            float fovDown;
            // Orthographic size is already in world units, so dividing by depth here cancels the
            // depth factor in ppm below, leaving size / half-height whatever the distance.
            if (cam.orthographic) fovDown = cam.orthographicSize / depth;
            else fovDown = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // Pixels to world units at the stage depth: half the pixel height spans depth *
            // tan(fov/2). With a 60° FOV, depth 10 and a 1080 px view, that is 10 * 0.577 / 540,
            // about 0.0107 units per pixel.
            float ppm = depth * fovDown / (p.height * 0.5f);

            // Fit the model's extent into the free width and height.
            float halfW, halfH;
            ContentExtents(out halfW, out halfH);
            // The smaller of the two fits wins, so the model fits both ways, and 0.94 leaves a 6%
            // margin. A zero authored or measured extent divides by zero here.
            float fit = Mathf.Min(
                (height * 0.5f * ppm) / halfH,
                (width * 0.5f * ppm) / halfW) * 0.94f;

            _fit = fit;
            _lift = 0f; // band is already centred vertically
        }

        /// <summary>
        /// Aims the Cinemachine position composer at the centre of the free
        /// area between the top and bottom reserves, as a fraction of the
        /// screen.
        /// </summary>
        void CenterOnModelArea()
        {
            Rect bounds;
            if (!Ch3Layout.FreeRect(_mid, out bounds)) return;

            CameraPanner pan = GetComponent<CameraPanner>();
            CinemachineCamera ccam = pan ? pan.cam : null;
            if (!ccam) return;
            CinemachinePositionComposer comp = ccam.GetComponent<CinemachinePositionComposer>();
            if (!comp) return;

            float sw = Screen.width, sh = Screen.height;
            if (sw < 1f || sh < 1f) return;
            // Drop the reserves unless that leaves less than 20 px.
            var sc = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            // The reserves are taken off the free rectangle only when at least 20 px remain.
            // Otherwise the full rectangle is aimed at.
            float by = bounds.yMin + bottomReserve * sc, ty = bounds.yMax - topReserve * sc;
            if (ty - by < 20f) { by = bounds.yMin; ty = bounds.yMax; }
            Vector2 aim = new Vector2(
                bounds.center.x / sw - 0.5f,
                0.5f - (by + ty) * 0.5f / sh);

            ScreenComposerSettings cs = comp.Composition;
            // The write is skipped when the aim has not changed, so the composer is not touched
            // every frame.
            if ((cs.ScreenPosition - aim).sqrMagnitude < 1e-8f) return;
            cs.ScreenPosition = aim;
            comp.Composition = cs;
        }

        /// <summary>
        /// Copies the 3D title, result and tag texts onto their UI mirrors
        /// every frame.
        /// </summary>
        void MirrorTitles()
        {
            Mirror(T.title != null ? T.title() : null, _titleLine);
            Mirror(_result3D, _resultLine);
            Mirror(T.tag != null ? T.tag() : null, _tagLine);
        }

        static void Mirror(TextMeshPro src, TextMeshProUGUI dst)
        {
            if (!dst) return;
            if (!src)
            {
                if (dst.gameObject.activeSelf) dst.gameObject.SetActive(false);
                return;
            }
            // The 3D source is hidden and only its text and colour are shown through the UI copy.
            // An empty text hides the copy too.
            if (src.gameObject.activeSelf) src.gameObject.SetActive(false);
            bool show = !string.IsNullOrEmpty(src.text);
            if (dst.gameObject.activeSelf != show) dst.gameObject.SetActive(show);
            if (dst.text != src.text) dst.text = src.text;
            if (dst.color != src.color) dst.color = src.color;
        }

        /// <summary>Screen position of a world point, or (-9999, -9999) behind the camera.</summary>
        Vector2 ToScreen(Vector3 world)
        {
            Camera cam = Cam;
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 s = cam.WorldToScreenPoint(world);
            // A negative Z means the point is behind the camera, where the projected X and Y are
            // mirrored and meaningless.
            return s.z >= 0f ? new Vector2(s.x, s.y) : new Vector2(-9999f, -9999f);
        }

        // ====================================================================
        // STATE
        // ====================================================================

        readonly List<Transform> _alPelletA = new List<Transform>();
        readonly List<Transform> _alPelletB = new List<Transform>();
        float _alPct = 35f;
        int _alMatch = -1;

        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();

        [Tooltip("Measure the model and frame it automatically (Chapters 10-12).")]
        public bool autoFit = true;
        [Tooltip("Extra room around the measured model, as a fraction of its size.")]
        public float autoMargin = 0.08f;
        float _autoAt = -1f;
        float _autoPoll = -1f;

        readonly List<Ask> _asks = new List<Ask>();

        readonly List<Grain> _cnTubeG = new List<Grain>();
        readonly List<Grain> _cnBeltG = new List<Grain>();
        readonly List<Grain> _cnTableG = new List<Grain>();
        float _cnShakeT = -1f;

        readonly List<MeshRenderer> _crNails = new List<MeshRenderer>();
        readonly List<List<Transform>> _crSpecks = new List<List<Transform>>();
        readonly List<MeshRenderer> _crPlates = new List<MeshRenderer>();
        readonly List<List<Transform>> _crPlateSpecks = new List<List<Transform>>();
        int _crPick = -1;

        readonly List<Ion> _elIons = new List<Ion>();
        readonly List<Transform> _elSludge = new List<Transform>();
        readonly List<MeshRenderer> _elKeyParts = new List<MeshRenderer>();
        float _elTemp = 1000f;

        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        float _cfGravity = 5f;
        float _cfTerminal = 1.1f;
        float _cfFlutter = 0.6f;

        readonly Dictionary<RectTransform, Canvas> _gFront = new Dictionary<RectTransform, Canvas>();
        readonly HashSet<string> _gDone = new HashSet<string>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        readonly Vector3[] _gc1 = new Vector3[4];
        readonly Vector3[] _gc2 = new Vector3[4];

        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();

        readonly List<Transform> _orRocks = new List<Transform>();
        readonly List<Vector3> _orHome = new List<Vector3>();
        readonly List<Transform> _orCrust = new List<Transform>();
        readonly int[] _orState = new int[6];

        readonly List<Transform> _rxBars = new List<Transform>();
        readonly List<float> _rxH = new List<float>();
        readonly Transform[] _rxDemo = new Transform[4];
        readonly List<Transform> _rxDrops = new List<Transform>();
        int _rxSel = 4;
        readonly bool[] _rxDone = new bool[13];
        int _rxShow = -1;

        readonly List<Puff> _sfGas = new List<Puff>();
        readonly List<MeshRenderer> _sfTrays = new List<MeshRenderer>();
        bool _sfCatOn = true;
        float _sfTemp = 450f;

        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        readonly GameObject[] _ctrlRoots = new GameObject[TabCount];
        readonly GameObject[] _panes = new GameObject[TabCount];

        [Header("Stage")]
        [Range(0.3f, 2f)]
        public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        [Range(0f, 80f)]
        public float viewTilt = 12f;
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)]
        public float lightIntensity = 1f;
        [Range(0f, 3f)]
        public float glowStrength = 1f;
        [Range(0.05f, 1.5f)]
        public float spinSpeed = 0.25f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Header("Background")]
        public Color backgroundTop = new Color(0.16f, 0.22f, 0.4f, 1f);
        public Color backgroundBottom = new Color(0.02f, 0.04f, 0.09f, 1f);
        [Range(0f, 1.5f)]
        public float starBrightness = 0.35f;

        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        public float bottomReserve = 170f;
        public float topReserve = 130f;
        public int canvasSortingOrder = 5;

        float _fit = 1f;
        Quaternion _face = Quaternion.identity;
    }
}
