/*
 * Runs the lab's life cycle: it puts a PowerLab on every scene object whose trimmed name is in
 * PartObjects and that has a "Target" child, then builds a 3D stage and a UI for that part when
 * enabled. OnEnable syncs the part index, builds once, and opens the one tab matching that part.
 * Update advances the chosen part's model with a capped, pausable time step, drives shared effects
 * and turns short taps into clicks. ApplyStage then scales and turns the view so the model fits
 * the screen area the UI leaves free. Small widget, picking and math helpers shared by all five
 * parts close out the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Script.NewInputSystem;
using TorsaTra._SSC.Chemistry.Ch3;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Small widgets + notation.
        // ------------------------------------------------------------------

        private Notation MakeNotation(Transform parent, float size)
        {
            // The mass and atomic numbers stack in a column left of the symbol, and the negative
            // spacing pulls them together in proportion to size: at size 40 the spacing is -4.8
            // and each number is 16.8 points tall.
            RectTransform row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            RectTransform nums = VBox(row, -size * 0.12f, "Numbers");
            // Alignment, spacing and wrapping tweaks here run only when _fresh is set.
            if (_fresh) nums.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            TextMeshProUGUI a = Txt(nums, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            TextMeshProUGUI z = Txt(nums, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            TextMeshProUGUI sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh) { a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f; a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// Each of the three fields is checked on its own, so a partly built notation still
        /// updates. The argument order is z then a, while the display puts the mass number a on
        /// top.
        /// </summary>
        private static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }


        /// <summary>
        /// Only the value text is returned, and callers fill it later. The outline from StrokeChild
        /// is added whether or not _fresh is set.
        /// </summary>
        private Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform f = UiRect("Fact", parent, true);
            Image im = Get<Image>(f.gameObject);
            if (_fresh)
            {
                im.sprite = Round; im.type = Image.Type.Sliced; im.pixelsPerUnitMultiplier = 3.2f;
                im.color = new Color(1f, 1f, 1f, .05f); im.raycastTarget = false;
                VLayout(f, 2f, new RectOffset(10, 8, 8, 8)).childAlignment = TextAnchor.UpperLeft;
                Flex(f.gameObject, 1f);
            }
            StrokeChild(f, CRim, 10f);
            TextMeshProUGUI lab = Txt(f, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // The label gets its line spacing on a fresh build or during a version upgrade, and
            // its text is then set again through P.
            if (_fresh || _upgrade) lab.lineSpacing = 6f;
            lab.text = P(label);
            TextMeshProUGUI v = Txt(f, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = v };
        }

        /// <summary>
        /// Each pill starts with empty text. With count 3 the pills call click with 0, 1 and 2.
        /// </summary>
        private List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            RectTransform row = Flow(parent, 7f, 7f, objName);
            List<Pill> list = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // The loop index is copied because a lambda capturing i itself would see its final
                // value, so every pill would report count.
                int idx = i;
                list.Add(MakePill(row, "", style, () => click(idx), size));
            }
            return list;
        }

        private TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        private RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            RectTransform card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        /// <summary>
        /// Prints up to four decimals with the invariant culture and drops trailing zeros: 12.5
        /// gives "12.5", 0.123456 gives "0.1235", 3.0 gives "3".
        /// </summary>
        private static string Pct(double v)
        {
            return v.ToString("0.####", CultureInfo.InvariantCulture);
        }

        // ------------------------------------------------------------------
        // Part labels.
        // ------------------------------------------------------------------
        public static string[] PartLabels { get { return PowerContent.PartLabels; } }


        // ==================================================================
        // Automatic installation.
        // ==================================================================
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            // The handler is removed before it is added, so repeated hooks never register twice.
            // The loop then covers scenes that were already loaded before the hook ran.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        /// <summary>Which of the five parts this Target hosts, or -1 for a normal Target.</summary>
        public static int PartOf(Transform t)
        {
            // A transform is a part host only if it has a direct child named "Target" and its
            // trimmed name appears in PartObjects. The index in that array is the part number.
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Attach(scene);
        }

        /// <summary>Put the lab on every part Target in a newly-loaded scene.</summary>
        private static void Attach(Scene scene)
        {
            // Every transform is walked, inactive ones included. A component is added only where
            // none exists, so calling Attach again adds no duplicates. AddComponent runs Awake and
            // OnEnable before part is assigned, and that is fine because SyncPart works the part
            // out from the object itself.
            if (!scene.isLoaded) return;
            foreach (GameObject root in scene.GetRootGameObjects())
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    int part = PartOf(t);
                    if (part >= 0 && !t.GetComponent<PowerLab>())
                        t.gameObject.AddComponent<PowerLab>().part = part;
                }
        }

        /// <summary>The model camera: the main camera, looked up again when the cached one is inactive.</summary>
        private Camera Cam
        {
            get
            {
                // Camera.main is looked up again when the cached camera is destroyed or inactive,
                // and the result can still be null.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        // ------------------------------------------------------------------
        // Lifecycle.
        // ------------------------------------------------------------------
        private void Awake()
        {
            // Only in play mode: when orbitAroundTarget is set, the panner on this object pivots
            // around the screen centre.
            if (!Application.isPlaying) return;

            CameraPanner panner = GetComponent<CameraPanner>();
            if (panner && orbitAroundTarget)
                panner.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }

        private void OnEnable()
        {
            // The order matters. The part must be known before EnsureBuilt chooses which stage to
            // build, and OpenTab uses the built UI.
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        private void SyncPart()
        {
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }

        /// <summary>Re-syncs the part and the build outside play mode.</summary>
        private void DeferredEnable()
        {
            // Runs only in edit mode, and only while this component still exists and is enabled.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        private void OnDisable()
        {
            // Editor churn (Disable → Reset → Enable) runs OnDisable; never tear the stage down then,
            // or the rebuild leaves an empty camera and an empty UI.
            if (!_uiRoot || !Application.isPlaying) return;
            // Only in play mode are the flash and result overlays hidden. The built stage stays in
            // place.
            HideFlash();
            HideResult();
        }

        private void OnDestroy()
        {
            // Every tracked object still alive is destroyed, and clearing _built makes the next
            // EnsureBuilt start over.
            foreach (UnityEngine.Object o in _owned) { if (o) Zap(o); }
            _owned.Clear();
            _built = false;
        }

        private static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            // Destroy waits until the end of the frame and is meant for play mode. In edit mode
            // DestroyImmediate is used.
            if (Application.isPlaying) Destroy(o); else DestroyImmediate(o);
        }

        // ------------------------------------------------------------------
        // Fonts.
        // ------------------------------------------------------------------
        private void ResolveFont()
        {
            // A font already assigned is kept. Otherwise the first loaded TMP font whose name
            // contains the given text is used, assets not placed in a scene included. If none
            // matches, the field stays empty.
            if (banglaFont) return;
            foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }
        }

        // ------------------------------------------------------------------
        // Rebuild.
        // ------------------------------------------------------------------
        private void ClearBuilt()
        {
            // First every descendant flagged DontSave and every owned object is destroyed, then
            // all caches and per-part references are emptied so none of them keeps pointing at a
            // destroyed object.
            foreach (Transform c in GetComponentsInChildren<Transform>(true))
                if (c && c != transform && (c.gameObject.hideFlags & (HideFlags.DontSave)) != 0) Zap(c.gameObject);
            foreach (UnityEngine.Object o in _owned) { if (o) Zap(o); }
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
            _actions.Clear();
            _result3D = _title3D = null;
            _puffs.Clear();
            ClearCellRefs();
            ClearGvRefs();
            ClearDrRefs();
            ClearApRefs();
            ClearNkRefs();
            ClearLbRefs();
            ClearRealRefs();
            ClearGuideRefs();
            // One control root and one pane for each of the five tabs.
            for (int t = 0; t < 5; t++) { _ctrlRoots[t] = null; _panes[t] = null; }
        }

        private void EnsureBuilt()
        {
            // A rebuild is skipped only when _built is set and the stage, view and UI root all
            // still exist. If any of them was destroyed, everything is rebuilt.
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();

            _layer = gameObject.layer;
            _sceneChanged = false;

            // A lab built by an older version is wiped of its persisted parts and rebuilt.
            _upgrade = buildVersion < 2;
            if (buildVersion < 2) DropPersisted();

            BuildStage();
            BuildUI();

            Ch3Layout.Polish(_uiRoot);

            _built = true;

            // Only in edit mode is the version raised to 2 and the scene marked changed. In play
            // mode buildVersion stays below 2, so the upgrade runs again next time. Clearing
            // _upgrade keeps upgrade-only settings, such as the label spacing in MakeFact, out of
            // later builds.
            if (_upgrade && !Application.isPlaying)
            {
                buildVersion = 2;
                _sceneChanged = true;
            }
            _upgrade = false;
        }

        private void DropPersisted()
        {
            // These are the objects removed from an older build, looked up as paths under this
            // transform and destroyed at once.
            string[] names = { UiName, SkyName, "Target/Power Stage" };
            foreach (string n in names)
            {
                Transform t = transform.Find(n);
                if (t) DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// Clamps any stored value into 0..4: 7 becomes 4 and -1 becomes 0. The default branch of
        /// each switch handles part 4.
        /// </summary>
        private int Part { get { return Mathf.Clamp(part, 0, 4); } }

        private void BuildStage()
        {
            Transform host = transform.Find("Target");
            // The stage goes under the "Target" child when there is one, while the sky hangs off
            // this transform. LateUpdate moves the sky to the stage position every frame.
            _stage = Node(StageName, host ? host : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;

            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("c4b5fd"), 0.55f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8c2"), 0.4f);
            }
            BuildConfetti();
            BuildSparks();
            // 140 puff particles are made for every part.
            BuildPuffs(_view, 140);

            // Each part gets 30 floating motes with its own spread box and tint, then its own
            // model stage.
            switch (Part)
            {
                case 0: BuildMotes(30, new Vector3(4.6f, 3.2f, 1.6f), Vector3.zero, Hex("f8a5c8")); BuildGvStage(); break;
                case 1: BuildMotes(30, new Vector3(4.4f, 3.0f, 1.6f), Vector3.zero, Hex("ffe066")); BuildDrStage(); break;
                case 2: BuildMotes(30, new Vector3(4.6f, 3.0f, 1.6f), Vector3.zero, Hex("a5d8ff")); BuildApStage(); break;
                case 3: BuildMotes(30, new Vector3(4.8f, 3.0f, 1.6f), Vector3.zero, Hex("ffc9a8")); BuildNkStage(); break;
                default: BuildMotes(30, new Vector3(4.4f, 3.0f, 1.6f), Vector3.zero, Hex("b2f2bb")); BuildLbStage(); break;
            }

            AddKeySpot();
            // Realize runs after all stage content exists, so it sees every child of the view.
            Realize(_view);

            // The 3D title is made but kept hidden. MirrorTitle copies its text and colour into
            // the UI title line.
            _title3D = Label(_view, "", CLabel, 4.4f, "Title Label", false);
            _title3D.gameObject.SetActive(false);
        }

        private void SetTitle(string s, Color c) { SetLabel(_title3D, s, c); }

        private void BuildControls(Transform content)
        {
            // The guide card is built before the part's own controls, so it comes first under
            // content.
            BuildGuideCard(content);
            switch (Part)
            {
                case 0: BuildGvControls(content); break;
                case 1: BuildDrControls(content); break;
                case 2: BuildApControls(content); break;
                case 3: BuildNkControls(content); break;
                default: BuildLbControls(content); break;
            }
        }

        private void BuildInfo(Transform content)
        {
            switch (Part)
            {
                case 0: BuildGvInfo(content); break;
                case 1: BuildDrInfo(content); break;
                case 2: BuildApInfo(content); break;
                case 3: BuildNkInfo(content); break;
                default: BuildLbInfo(content); break;
            }
        }

        // ------------------------------------------------------------------
        // Model switching.
        // ------------------------------------------------------------------
        private void OpenTab()
        {
            // The tab always equals the clamped part. The final ApplyStage(0f) places the view at
            // once instead of waiting for the next Update.
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            // Hints is indexed by _tab, which is always 0 to 4 here.
            SetText(_hint, PowerContent.Hints[_tab]);
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }

        private void ResetModels()
        {
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            HideResult();
            ShowTip("");
            ClearConfetti();
            ClearSparks();
            ClearPuffs();
            switch (Part)
            {
                case 0: ResetGv(); break;
                case 1: ResetDr(); break;
                case 2: ResetAp(); break;
                case 3: ResetNk(); break;
                default: ResetLb(); break;
            }
        }

        private void UpdateBadge()
        {
            string a;
            switch (_tab) { case 0: a = GvBadge(); break; case 1: a = DrBadge(); break; case 2: a = ApBadge(); break; case 3: a = NkBadge(); break; default: a = LbBadge(); break; }
            SetText(_badge, a);
        }

        /// <summary>
        /// Refitting runs for the next six ApplyStage calls, giving the UI layout several frames to
        /// settle before the fit is final.
        /// </summary>
        private void RefitSoon() { _fitFrames = 6; }

        /// <summary>
        /// Sets the model's half-width and half-height, which FitToFreeArea divides by.
        /// </summary>
        private void SetExtents(float hw, float hh)
        {
            _hw = hw;
            _hh = hh;
            RefitSoon();
        }

        // ------------------------------------------------------------------
        // Update.
        // ------------------------------------------------------------------
        private void Update()
        {
            if (!_built) return;
            // In edit mode only the view placement runs, with no simulation.
            if (!Application.isPlaying) { ApplyStage(0f); return; }

            // A long frame is capped: a 0.2 s hitch advances 0.05 s. When paused, simDt is zero,
            // so models, sparks and puffs stop, while the overlay timers and confetti keep running
            // on dt.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            float simDt = _paused ? 0f : dt;

            TwinkleStars(Time.time);

            if (_flashT > 0f) { _flashT -= dt; if (_flashT <= 0f) HideFlash(); }
            if (_resultT > 0f) { _resultT -= dt; if (_resultT <= 0f) HideResult(); }

            _clock += simDt;
            switch (_tab)
            {
                case 0: UpdateGv(simDt); break;
                case 1: UpdateDr(simDt); break;
                case 2: UpdateAp(simDt); break;
                case 3: UpdateNk(simDt); break;
                default: UpdateLb(simDt); break;
            }

            StepGuide();

            StepSparks(simDt);
            StepMotes(Time.time);
            StepConfetti(dt);
            StepPuffs(simDt);

            HandlePointer();

            // Any change in screen size starts a refit.
            Vector2 ext = new Vector2(Screen.width, Screen.height);
            if (ext != _lastScreen)
            {
                _lastScreen = ext;
                RefitSoon();
            }

            ApplyStage(dt);
        }

        private void LateUpdate()
        {
            if (!_built) return;

            // The caption and free-area layout fixes run only in play mode.
            if (Application.isPlaying)
            {
                Ch3Layout.KeepCaptions(_mid);
                Ch3Layout.KeepInFree(_resultBox, _mid, 20f);
                Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }

            MirrorTitle();

            if (_sky && _stage) _sky.position = _stage.position;

            FaceCamera();
            PlaceLetters();
        }

        private void HandlePointer()
        {
            Pointer ptr = Pointer.current;
            if (ptr == null) return;

            // A press records where it began and whether it started off the UI. A release counts
            // as a click only if the press began off the UI and the pointer moved no more than the
            // tolerance: 8 px at 1080 px height, 16 px at 2160.
            if (ptr.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = ptr.position.ReadValue(); }
            if (!ptr.press.wasReleasedThisFrame || !_down) return;

            _down = false;
            Vector2 pos = ptr.position.ReadValue();
            float tol = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > tol * tol) return;
            // Only tab 1 reacts to clicks.
            if (_tab == 1) DrClick(pos);
        }

        // ------------------------------------------------------------------
        // Picking / geometry.
        // ------------------------------------------------------------------
        private int Pick(Vector2 pos, IList<Transform> list)
        {
            // Returns the index of the nearest active transform within a radius of 46 px, scaled
            // to screen height, or -1. Because the test uses a strict less-than, the earlier of
            // two equal distances wins. Points behind the camera map to -9999 and are never
            // picked.
            int found = -1;
            float best = 46f * Screen.height / 1080f;

            for (int i = 0; i < list.Count; i++)
            {
                Transform t = list[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                float d = (ToScreen(t.position) - pos).magnitude;
                if (d < best) { best = d; found = i; }
            }

            return found;
        }

        private static bool OverUI()
        {
            EventSystem es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            Touchscreen ts = Touchscreen.current;
            // The call without an argument checks the mouse pointer, so the primary touch is
            // checked by its own id while it is pressed.
            return ts != null && ts.primaryTouch.press.isPressed && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        private void ContentExtents(out float hw, out float hh)
        {
            hw = _hw;
            hh = _hh;
        }

        private void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;

            // The Cinemachine framing is moved only in play mode.
            if (Application.isPlaying) CenterOnModelArea();

            Camera cam = Cam;
            // The fit is recomputed every frame in edit mode, and in play mode only while refit
            // frames remain.
            if (cam && (_fitFrames > 0 || !Application.isPlaying))
            {
                if (_fitFrames > 0) _fitFrames--;
                FitToFreeArea(cam);
            }

            _view.rotation = _face;
            _view.position = _stage.position + _face * stageOffset;

            // The local scale is divided by the stage's world scale so the view's world size comes
            // out as _fit times stageScale. With stage scale 2, fit 0.5 and stageScale 1, the
            // local scale is 0.25 and the world size 0.5. The Max guards against dividing by zero.
            float baseScale = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float size = _fit * stageScale;
            _view.localScale = Vector3.one * (size / baseScale);

            UpdateLights(size);
            UpdateWidths(size);
            StepFxLights(size);
        }

        private void FitToFreeArea(Camera cam)
        {
            Transform ct = cam.transform;
            Vector3 stagePos = _stage.position;
            // Depth is the stage's distance along the camera's forward axis, kept at 0.05 or more.
            float depth = Mathf.Max(0.05f, Vector3.Dot(stagePos - ct.position, ct.forward));

            // Yaw-only billboard.
            Vector3 flat = Vector3.ProjectOnPlane(ct.forward, Vector3.up);
            // The view turns only about the vertical axis. When the camera looks straight up or
            // down, the flattened forward vector is near zero, so the camera's full rotation is
            // used instead.
            _face = flat.sqrMagnitude > 0.0001f
                ? Quaternion.LookRotation(flat.normalized, Vector3.up)
                : Quaternion.LookRotation(ct.forward, ct.up);

            // Camera rect, narrowed to the free UI area when there is one.
            Rect cr = cam.pixelRect;
            float left = cr.xMin, right = cr.xMax, bottom = cr.yMin, top = cr.yMax;
            // Canvases are updated first so the free rectangle reflects the current layout.
            Canvas.ForceUpdateCanvases();
            if (Ch3Layout.FreeRect(_mid, out Rect free)) { left = free.xMin; right = free.xMax; bottom = free.yMin; top = free.yMax; }

            float areaW = Mathf.Max(50f, right - left);
            // The reserved strips are in UI units and are scaled by the UI root's scale to turn
            // them into pixels.
            float reserve = bottomReserve * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float reserveTop = topReserve * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float areaH = Mathf.Max(50f, top - bottom - reserve - reserveTop - 20f);

            // depth times perPx gives half the view height in world units at the stage. For a
            // perspective camera with 60° FOV at depth 10 that is about 5.77, so on a 1080 px
            // screen wpp is about 0.0107 world units per pixel.
            float perPx = cam.orthographic
                ? cam.orthographicSize / depth
                : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float wpp = depth * perPx / (cr.height * 0.5f);

            ContentExtents(out float hw, out float hh);
            // The smaller of the height and width ratios wins, less a 6% margin. With areaH 600,
            // areaW 800, wpp 0.0107, hh 2 and hw 3, the ratios are 1.6 and about 1.43, so the fit
            // is about 1.34.
            _fit = Mathf.Min(areaH * 0.5f * wpp / hh, areaW * 0.5f * wpp / hw) * 0.94f;
        }

        /// <summary>Copies the hidden 3D title's text and colour onto the UI title line.</summary>
        private void MirrorTitle()
        {
            if (!_title3D || !_titleLine) return;
            // The 3D title is hidden every frame, and text and colour are written only when they
            // differ.
            if (_title3D.gameObject.activeSelf) _title3D.gameObject.SetActive(false);
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        private void CenterOnModelArea()
        {
            // Points the Cinemachine composer at the middle of the free area with the top and
            // bottom reserves removed. The composer is looked up again when the camera changes.
            if (!Ch3Layout.FreeRect(_mid, out Rect free)) return;
            if (!_pan) _pan = GetComponent<CameraPanner>();
            Unity.Cinemachine.CinemachineCamera brain = _pan ? _pan.cam : null;
            if (!brain) return;

            if (!_composer || _composer.gameObject != brain.gameObject) _composer = brain.GetComponent<Unity.Cinemachine.CinemachinePositionComposer>();
            Unity.Cinemachine.CinemachinePositionComposer composer = _composer;
            if (!composer) return;

            float w = Screen.width, h = Screen.height;
            if (w < 1f || h < 1f) return;

            float reserve = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float bottom = free.yMin + bottomReserve * reserve;
            float top = free.yMax - topReserve * reserve;
            // If the reserves leave less than 20 px, they are ignored and the whole free area is
            // used.
            if (top - bottom < 20f) { bottom = free.yMin; top = free.yMax; }

            // Gives an offset from screen centre: with a 1920×1080 screen, free centre x 1200,
            // bottom 100 and top 900, the target is (0.125, about 0.037).
            Vector2 target = new Vector2(free.center.x / w - 0.5f, 0.5f - (bottom + top) * 0.5f / h);
            Unity.Cinemachine.ScreenComposerSettings comp = composer.Composition;
            // A change smaller than 1e-4 in length is skipped and the composer is left as it is.
            if ((comp.ScreenPosition - target).sqrMagnitude < 1e-8f) return;
            comp.ScreenPosition = target;
            composer.Composition = comp;
        }

        private Vector2 ToScreen(Vector3 world)
        {
            Camera cam = Cam;
            // Without a camera, or for points behind it, a far off-screen point is returned so
            // distance tests fail.
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 p = cam.WorldToScreenPoint(world);
            return p.z < 0f ? new Vector2(-9999f, -9999f) : new Vector2(p.x, p.y);
        }

        // ------------------------------------------------------------------
        // Table rows + UI helpers shared by all five tabs.
        // ------------------------------------------------------------------
        private void GridRow(Transform parent, string[] cells, bool header, out List<TextMeshProUGUI> list)
        {
            // Header cells are 13 pt, muted and bold. The first cell of a data row is 15 pt, bold
            // and white, and takes 1.4 times the flexible width. The other cells are 14 pt and
            // normal.
            RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
            Image im = Get<Image>(row.gameObject);
            if (_fresh)
            {
                im.sprite = Round; im.type = Image.Type.Sliced; im.pixelsPerUnitMultiplier = 3.55555556f;
                im.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, .03f);
                im.raycastTarget = false;
                HorizontalLayoutGroup hl = Get<HorizontalLayoutGroup>(row.gameObject);
                hl.padding = new RectOffset(6, 6, 6, 6); hl.spacing = 4f; hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = true; hl.childForceExpandHeight = false;
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                TextMeshProUGUI t = Txt(row, cells[i], header ? 13f : (i == 0 ? 15f : 14f), header ? CMuted : (i == 0 ? Color.white : CStageInk),
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal, TextAlignmentOptions.Midline, "Cell");
                if (_fresh) { t.lineSpacing = 0f; Flex(t.gameObject, i == 0 ? 1.4f : 1f); }
                list.Add(t);
            }
        }

        private static void ClearChildren(Transform t)
        {
            if (!t) return;
            List<GameObject> kids = new List<GameObject>();
            foreach (Transform c in t) kids.Add(c.gameObject);
            // The children are collected first, since destroying while walking the transform would
            // change it. Each child is also deactivated so layout ignores it before the deferred
            // destroy happens.
            foreach (GameObject k in kids) { k.SetActive(false); Zap(k); }
        }

        // ------------------------------------------------------------------
        // Math helpers.
        // ------------------------------------------------------------------
        private static float Smooth(float t)
        {
            // Quadratic ease-in-out: 0.25 gives 0.125, 0.5 gives 0.5, and 0.75 gives 0.875.
            return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;
        }

        private static float Rnd(float a, float b) { return Random.Range(a, b); }

        /// <summary>
        /// Each axis gets its own independent random value in the same range.
        /// </summary>
        private static Vector3 RndV(float a, float b) { return new Vector3(Rnd(a, b), Rnd(a, b), Rnd(a, b)); }
    }
}
