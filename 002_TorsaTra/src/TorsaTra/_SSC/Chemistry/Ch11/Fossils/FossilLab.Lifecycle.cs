/*
 * Attaches a FossilLab to every scene transform whose trimmed name is listed in
 * FossilContent.PartObjects and that has a child named "Target". Each lab then builds its stage
 * and UI when enabled, and drives the per-frame effects, pointer clicks and camera fitting.
 * Section-specific behaviour comes from a Topic table indexed by the clamped part; each of its
 * delegates runs only when it is non-null. ClearBuilt empties every cache before EnsureBuilt
 * rebuilds. Each frame, Update steps the animation and ApplyStage recomputes scale and placement
 * from the camera and the UI's free rectangle. LateUpdate then mirrors world titles into UI text
 * and keeps elements facing the camera.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TorsaTra._SSC.Chemistry.Ch3;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    /// <summary>Fossils &amp; decay lab.</summary>
    public partial class FossilLab
    {
        /* ====================  PARTS · TOPICS  ==================== */

        static int TabCount { get { return FossilContent.PartObjects.Length; } }

        public static string[] PartObjects { get { return FossilContent.PartObjects; } }

        public static string[] PartLabels { get { return FossilContent.PartLabels; } }

        /// <summary>
        /// Topic for the current part; the table is made by Topics() on first access and reused
        /// afterwards, so only a null table is ever rebuilt.
        /// </summary>
        Topic T
        {
            get
            {
                if (_table == null) _table = Topics();
                return _table[Part];
            }
        }

        int Part { get { return Mathf.Clamp(part, 0, TabCount - 1); } }

        /* ====================  AUTO-ATTACH  ==================== */

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            // Removing before adding keeps a single subscription even if the hook runs more than
            // once.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Scenes already loaded when the hook fires are scanned here, because sceneLoaded only
            // reports later loads.
            for (int i = 0; i < SceneManager.sceneCount; i++)
                Attach(SceneManager.GetSceneAt(i));
        }

        /// <summary>Index of the section this transform stands for, or -1 when it is none.</summary>
        public static int PartOf(Transform t)
        {
            // A transform counts only with a direct child named "Target"; its name is trimmed
            // before lookup, so trailing spaces still match, and an unlisted name yields -1.
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(FossilContent.PartObjects, t.name.Trim());
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Attach(scene);
        }

        static void Attach(Scene scene)
        {
            // Root objects of an unloaded scene cannot be read, so such scenes are skipped.
            if (!scene.isLoaded) return;
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                // Passing true includes inactive objects, so disabled sections still get a lab.
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    // Skipping transforms that already hold a FossilLab keeps repeated scans on
                    // each scene load from adding duplicates.
                    if (p >= 0 && !t.GetComponent<FossilLab>())
                        t.gameObject.AddComponent<FossilLab>().part = p;
                }
            }
        }

        /* ====================  LIFECYCLE  ==================== */

        Camera Cam
        {
            get
            {
                // Re-reads Camera.main whenever the cached camera is destroyed or disabled, so a
                // swapped camera is picked up.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        void Awake()
        {
            if (!Application.isPlaying) return;
            Script.NewInputSystem.CameraPanner panner = GetComponent<Script.NewInputSystem.CameraPanner>();
            // With orbitAroundTarget set, the panner on the same object pivots around the screen
            // centre.
            if (panner && orbitAroundTarget)
                panner.rotateAround = Script.NewInputSystem.CameraPanner.RotationPivot.ScreenCenter;
        }

        void OnEnable()
        {
            // The part is synced from the object's name first, so EnsureBuilt and OpenTab use the
            // matching topic.
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        void SyncPart()
        {
            int p = PartOf(base.transform);
            if (p >= 0) part = p;
        }

        void DeferredEnable()
        {
            // Acts only in edit mode, and only on a live, enabled component; !this catches a
            // component destroyed before the deferred call arrives.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        void OnDisable()
        {
            // Hides the flash only when the UI exists and the game is playing.
            if (_uiRoot && Application.isPlaying) HideFlash();
        }

        void OnDestroy()
        {
            // Every owned object still alive is destroyed; the list is then cleared and the lab
            // marked unbuilt.
            foreach (UnityEngine.Object o in _owned)
                if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            // Play mode uses deferred Destroy; edit mode needs DestroyImmediate, since Destroy is
            // for play mode.
            if (Application.isPlaying) { UnityEngine.Object.Destroy(o); return; }
            UnityEngine.Object.DestroyImmediate(o);
        }

        void ResolveFont()
        {
            // Keeps an assigned font; otherwise takes the first loaded TMP font asset whose name
            // contains the marker string, leaving it unassigned if none matches.
            if (banglaFont) return;
            foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (f && f.name.Contains("SUTOM"))
                {
                    banglaFont = f;
                    return;
                }
            }
        }

        void ClearBuilt()
        {
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                // Deletes generated children, marked by the DontSave flag; the lab's own transform
                // and unflagged children stay.
                if (t && t != base.transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                    Zap(t.gameObject);
            }
            foreach (UnityEngine.Object o in _owned)
                if (o) Zap(o);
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
            // The table is needed here so that each topic's clear delegate can drop its own cached
            // references.
            if (_table == null) _table = Topics();
            foreach (Topic topic in _table)
                if (topic.clear != null) topic.clear();
            // Control and pane slots are nulled so BuildControls and BuildInfo capture the freshly
            // built objects.
            for (int i = 0; i < TabCount; i++)
            {
                _ctrlRoots[i] = null;
                _panes[i] = null;
            }
        }

        void EnsureBuilt()
        {
            // The fast path needs all three objects alive; if any was deleted, everything is
            // cleared and rebuilt.
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = base.gameObject.layer;
            _sceneChanged = false;
            // A buildVersion below 1 marks an upgrade: persisted objects are removed first, and
            // settings gated on _upgrade (label spacing in MakeFact) are reapplied.
            _upgrade = buildVersion < 1;
            if (buildVersion < 1) DropPersisted();
            BuildStage();
            BuildUI();
            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.Polish(_uiRoot);
            _built = true;
            // Only in edit mode is the version raised to 1 and the scene flagged as changed; in
            // play mode it stays below 1.
            if (_upgrade && !Application.isPlaying)
            {
                buildVersion = 1;
                _sceneChanged = true;
            }
            _upgrade = false;
        }

        void DropPersisted()
        {
            // Removes the persisted UI root, sky and stage by path, at once, so the new nodes do
            // not sit beside old ones of the same name.
            foreach (string path in new string[] { UiName, SkyName, "Target/Fossil Stage" })
            {
                Transform t = base.transform.Find(path);
                if (t) UnityEngine.Object.DestroyImmediate(t.gameObject);
            }
        }

        /* ====================  STAGE  ==================== */

        void BuildStage()
        {
            Transform world = base.transform.Find("Target");
            // The stage hangs under Target when present, otherwise under the lab; the sky always
            // hangs under the lab, which is why LateUpdate copies the stage position onto it.
            _stage = Node(StageName, world != null ? world : base.transform, true).transform;
            _sky = Node(SkyName, base.transform, true).transform;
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
            Vector2 ext = T.extent;
            // 36 motes fill a box 10% wider and taller than the topic extent and 1.6 deep; an
            // extent of (2, 1.5) gives (2.2, 1.65, 1.6).
            BuildMotes(36, new Vector3(ext.x * 1.1f, ext.y * 1.1f, 1.6f), Vector3.zero, T.mote);
            // The topic's own stage is built last, on top of the shared effects.
            if (T.stage != null) T.stage();
        }

        /* ====================  CONTROLS + INFO SHEETS  ==================== */

        void BuildControls(Transform content)
        {
            if (T.controls != null) T.controls(content);
            // The first time, the last child of content is recorded as this part's control root;
            // if the delegate added nothing, an existing last child is taken instead.
            if (_ctrlRoots[Part] == null && content.childCount > 0)
                _ctrlRoots[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        void BuildInfo(Transform content)
        {
            if (T.info != null) T.info(content);
            // Same rule as BuildControls, recording the part's info pane.
            if (_panes[Part] == null && content.childCount > 0)
                _panes[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        void OpenTab()
        {
            // _tab is set before the reset, and FossilContent.Hints is indexed with it, so that
            // array must have an entry for every part.
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, FossilContent.Hints[_tab]);
            if (_inputScroll != null) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            // Schedules six refit frames, then places the stage at once so the first frame is not
            // misplaced.
            RefitSoon();
            ApplyStage(0f);
        }

        void ResetModels()
        {
            // Unpauses and clears the flash, tip, confetti and sparks before the topic's own
            // reset, so each tab opens clean.
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            ShowTip("");
            ClearConfetti();
            ClearSparks();
            if (T.reset != null) T.reset();
        }

        void UpdateBadge()
        {
            // Uses the topic's badge delegate when given, otherwise the part's label.
            SetText(_badge, T.badge != null ? T.badge() : FossilContent.PartLabels[Part]);
            RefreshGuide();
        }

        void TopicGuide()
        {
            // Topics without a guide fall back to Hint with "none".
            if (T.guide != null) T.guide();
            else Hint("none", null);
        }

        /* ====================  LIVE LOOP  ==================== */

        void RefitSoon() { _fitFrames = 6; }

        void Update()
        {
            if (!_built) return;
            // In edit mode only the layout is reapplied; nothing animates.
            if (!Application.isPlaying) { ApplyStage(0f); return; }

            // Real delta is capped at 0.05 s, so a stalled frame advances at most 50 ms. dt is
            // zero while paused, freezing the topic and sparks, while stars, flash, motes and
            // confetti run on real time.
            float rt = Mathf.Min(Time.deltaTime, 0.05f);
            float dt = _paused ? 0f : rt;

            TwinkleStars(Time.time);
            // The flash counts down in real time and hides itself when it runs out.
            if (_flashT > 0f) { _flashT -= rt; if (_flashT <= 0f) HideFlash(); }
            if (T.update != null) T.update(dt, rt);
            StepSparks(dt);
            StepMotes(Time.time);
            StepConfetti(rt);
            StepGuide();

            HandlePointer();

            Vector2 s = new Vector2(Screen.width, Screen.height);
            // A change in screen size schedules six refit frames.
            if (s != _lastScreen) { _lastScreen = s; RefitSoon(); }
            ApplyStage(rt);
        }

        void LateUpdate()
        {
            if (!_built) return;
            // Caption layout is kept only while playing; mirroring, facing and letters run in edit
            // mode too.
            if (Application.isPlaying)
            {
                TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.KeepCaptions(_mid);
                TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitles();
            // The sky follows the stage position, since it is parented elsewhere.
            if (_sky != null && _stage != null) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        void HandlePointer()
        {
            var p = UnityEngine.InputSystem.Pointer.current;
            // Clicks are tracked only for topics with a click handler.
            if (p == null || T.click == null) return;
            // A press that starts over UI is not counted as a stage click.
            if (p.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = p.position.ReadValue(); }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            Vector2 pos = p.position.ReadValue();
            // Tolerance is 8 px at 1080 px height and scales with it; at 2160 px it is 16 px, and
            // a drag beyond that is not a click.
            float tol = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > tol * tol) return;
            T.click(pos);
        }

        /// <summary>True while the pointer is over the UI.
        /// EventSystem.IsPointerOverGameObject() reads the mouse, so for a touch it must be
        /// asked for the touch's own pointer.</summary>
        static bool OverUI()
        {
            // Without an event system nothing counts as UI.
            var es = UnityEngine.EventSystems.EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;

            // Only the primary touch, and only while pressed, is checked against its own pointer
            // id.
            var ts = UnityEngine.InputSystem.Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed
                && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        /* ====================  FIT · FRAME · ANIMATE  ==================== */

        void ContentExtents(out float hw, out float hh)
        {
            // Authored extents are used unless auto-fit replaces them with measured ones.
            Vector2 ext = T.extent;
            hw = ext.x; hh = ext.y;
            AutoExtents(ref hw, ref hh);
        }

        void AutoExtents(ref float hw, ref float hh)
        {
            if (!autoFit || !_view) return;

            float now = Time.realtimeSinceStartup;
            // Measures until one measurement succeeds, then in edit mode again every 0.5 s; in
            // play mode only AutoCentre updates the targets. A success snaps both current and
            // target values.
            if (!_autoOk || (!Application.isPlaying && now - _autoAt > 0.5f))
            {
                _autoAt = now;
                if (MeasureModel(out Vector3 c, out Vector2 e))
                { _autoC = _autoCT = c; _autoE = _autoET = e; _autoOk = true; }
            }
            // No meshes, no numbers — the authored extents stand rather than guessing small.
            if (!_autoOk) return;

            hw = _autoE.x; hh = _autoE.y;
        }

        void AutoCentre(ref Vector3 centre)
        {
            // Without auto-fit or a measurement, the centre stays at zero.
            if (!autoFit || !_autoOk) return;

            if (Application.isPlaying)
            {
                float now = Time.realtimeSinceStartup;
                // Play mode re-measures at most every 0.4 s.
                if (now - _autoPoll > 0.4f)
                {
                    _autoPoll = now;
                    if (MeasureModel(out Vector3 c, out Vector2 e))
                    {
                        // The local named name holds the larger target half-extent.
                        float name = Mathf.Max(_autoET.x, _autoET.y);
                        // Targets change only past a 10% threshold; with target extent (2, 1), the
                        // centre must move over 0.2, or the width leave 1.8–2.2, or the height
                        // leave 0.9–1.1.
                        bool moved = (c - _autoCT).magnitude > name * 0.1f;
                        bool grew = Mathf.Abs(e.x - _autoET.x) > _autoET.x * 0.1f
                                 || Mathf.Abs(e.y - _autoET.y) > _autoET.y * 0.1f;
                        if (moved || grew) { _autoCT = c; _autoET = e; }
                    }
                }
                // Time, not frames, so the settle speed does not depend on the frame rate.
                float k = 1f - Mathf.Exp(-6f * Time.unscaledDeltaTime);
                // k = 1 - e^(-6·dt) eases toward the targets; at 60 fps dt ≈ 0.0167 gives k ≈
                // 0.095 per frame.
                if ((_autoC - _autoCT).sqrMagnitude > 1e-6f
                 || (_autoE - _autoET).sqrMagnitude > 1e-6f)
                {
                    _autoC = Vector3.Lerp(_autoC, _autoCT, k);
                    _autoE = Vector2.Lerp(_autoE, _autoET, k);
                    // Keeps at least one refit frame pending while easing, so the fit follows the
                    // moving extents.
                    if (_fitFrames < 1) _fitFrames = 1;
                }
            }
            centre = _autoC;
        }

        /// <summary>
        /// Tilt is the negated viewTilt scaled by the topic's tilt factor.
        /// </summary>
        float CurrentTilt() { return -viewTilt * T.tilt; }

        void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;

            // Cinemachine composition is centred on the free area only in play mode.
            if (Application.isPlaying) CenterOnModelArea();

            Camera cam = Cam;
            // Edit mode refits every call; play mode only while refit frames remain.
            if (cam && (_fitFrames > 0 || !Application.isPlaying))
            {
                if (_fitFrames > 0) _fitFrames--;
                FitToFreeArea(cam);
            }

            // Yaw comes from the camera's facing, then the tilt is applied about the local x axis.
            _view.rotation = _face * Quaternion.Euler(CurrentTilt(), 0f, 0f);

            // Parent scale is floored at 0.0001 so the division below stays finite; dividing by it
            // makes the view's world scale equal _fit × stageScale.
            float parent = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float scale = _fit * stageScale;
            Vector3 centre = Vector3.zero;
            AutoCentre(ref centre);
            // Offsets along the facing, then subtracts the rotated, scaled model centre so the
            // measured centre lands on the stage point.
            _view.position = _stage.position + _face * (stageOffset + Vector3.up * _lift) - _view.rotation * (centre * scale);
            _view.localScale = Vector3.one * (scale / parent);

            UpdateLights(scale);
            UpdateWidths(scale);
        }

        void FitToFreeArea(Camera cam)
        {
            Transform t = cam.transform;
            Vector3 world = _stage.position;
            // Depth along the camera's forward axis, floored at 0.05 so the ratios below stay
            // positive.
            float dist = Mathf.Max(0.05f, Vector3.Dot(world - t.position, t.forward));

            Vector3 flat = Vector3.ProjectOnPlane(t.forward, Vector3.up);
            // Facing is the camera's forward flattened onto the ground; looking straight up or
            // down falls back to the full forward with the camera's up.
            _face = flat.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(flat.normalized, Vector3.up)
                                                : Quaternion.LookRotation(t.forward, t.up);

            Rect pr = cam.pixelRect;
            float left = pr.xMin, right = pr.xMax, bottom = pr.yMin, top = pr.yMax;
            // Canvases are forced to update so the free rectangle reflects this frame's layout.
            Canvas.ForceUpdateCanvases();
            if (TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.FreeRect(_mid, out Rect free))
            { left = free.xMin; right = free.xMax; bottom = free.yMin; top = free.yMax; }
            float width = Mathf.Max(50f, right - left);
            float s = _uiRoot != null ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            // Both sizes are floored at 50 px; height loses the top and bottom reserves, scaled by
            // the UI root's scale, plus 20 px.
            float height = Mathf.Max(50f, (top - bottom) - (bottomReserve + topReserve) * s - 20f);

            // Half the visible height at unit distance; for orthographic cameras the size is
            // divided by dist so that multiplying by dist below cancels out.
            float visH = cam.orthographic ? cam.orthographicSize / dist
                                          : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // World units per screen pixel at the stage's depth.
            float unitsPerPx = (dist * visH) / (pr.height * 0.5f);

            ContentExtents(out float extW, out float extH);
            // Takes the tighter of the two axis fits with a 6% margin; height 800, 0.01 units/px,
            // extH 2 gives 2.0; width 1200, extW 4 gives 1.5; so _fit = 1.5 × 0.94 = 1.41.
            _fit = Mathf.Min(height * 0.5f * unitsPerPx / extH, width * 0.5f * unitsPerPx / extW) * 0.94f;
            _lift = 0f;
        }

        /// <summary>Keeps the model volume centred on the free playground via the
        /// CinemachinePositionComposer's ScreenPosition.</summary>
        void CenterOnModelArea()
        {
            if (!TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.FreeRect(_mid, out Rect free)) return;
            Script.NewInputSystem.CameraPanner panner = GetComponent<Script.NewInputSystem.CameraPanner>();
            Unity.Cinemachine.CinemachineCamera vcam = panner != null ? panner.cam : null;
            if (!vcam) return;
            Unity.Cinemachine.CinemachinePositionComposer composer = vcam.GetComponent<Unity.Cinemachine.CinemachinePositionComposer>();
            if (!composer) return;
            float sw = Screen.width;
            float sh = Screen.height;
            if (sw < 1f || sh < 1f) return;
            float s = _uiRoot != null ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float bReserve = bottomReserve * s;
            float tReserve = topReserve * s;
            float safeBottom = free.yMin + bReserve;
            float safeTop = free.yMax - tReserve;
            // If the reserves leave less than 20 px, the whole free rectangle is used instead.
            if (safeTop - safeBottom < 20f) { safeBottom = free.yMin; safeTop = free.yMax; }
            // Screen position is an offset from the screen centre as a fraction of its size, with
            // y flipped because pixel rows count from the bottom; a free centre at x 960 on a 1920
            // px screen gives 0.
            Vector2 sp = new Vector2(free.center.x / sw - 0.5f, 0.5f - ((safeBottom + safeTop) * 0.5f) / sh);
            Unity.Cinemachine.ScreenComposerSettings c = composer.Composition;
            // Leaves the composer alone when the change is negligible.
            if ((c.ScreenPosition - sp).sqrMagnitude < 1e-8f) return;
            c.ScreenPosition = sp;
            composer.Composition = c;
        }

        void MirrorTitles()
        {
            // Topic title and tag delegates are optional; a missing one hides its UI line.
            Mirror(T.title != null ? T.title() : null, _titleLine);
            Mirror(_result3D, _resultLine);
            Mirror(T.tag != null ? T.tag() : null, _tagLine);
        }

        /// <summary>
        /// Hides the world-space source and shows a UI copy only while the text is non-empty; a
        /// null source hides the copy.
        /// </summary>
        static void Mirror(TextMeshPro src, TextMeshProUGUI dst)
        {
            if (!dst) return;
            if (!src) { if (dst.gameObject.activeSelf) dst.gameObject.SetActive(false); return; }
            if (src.gameObject.activeSelf) src.gameObject.SetActive(false);

            bool on = !string.IsNullOrEmpty(src.text);
            if (dst.gameObject.activeSelf != on) dst.gameObject.SetActive(on);
            // Text and colour are written only when they differ.
            if (dst.text != src.text) dst.text = src.text;
            if (dst.color != src.color) dst.color = src.color;
        }

        Vector2 ToScreen(Vector3 world)
        {
            Camera cam = Cam;
            // Returns an off-screen sentinel when there is no camera or the point is behind it.
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 p = cam.WorldToScreenPoint(world);
            return p.z < 0f ? new Vector2(-9999f, -9999f) : new Vector2(p.x, p.y);
        }

        /* ====================  UI BUILDERS  ==================== */

        /// <summary>Mass number over atomic number before the element symbol.</summary>
        Notation MakeNotation(Transform parent, float size)
        {
            // Settings gated on _fresh are applied only then; otherwise the existing alignment,
            // spacing and wrapping stay.
            RectTransform n = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            RectTransform nums = VBox(n, -size * 0.12f, "Numbers");
            if (_fresh) nums.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;

            TextMeshProUGUI a = Txt(nums, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            TextMeshProUGUI z = Txt(nums, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            TextMeshProUGUI sym = Txt(n, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh)
            {
                a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f;
                a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// Arguments come as z, a, symbol; each part is written only when its text object exists.
        /// </summary>
        static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        /// <summary>Small label over a big value, in a soft raised card.</summary>
        Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform card = UiRect("Fact", parent, true);
            Image plate = Get<Image>(card.gameObject);
            if (_fresh)
            {
                plate.sprite = Round;
                plate.type = Image.Type.Sliced;
                plate.pixelsPerUnitMultiplier = 3.2f;
                plate.color = new Color(1f, 1f, 1f, 0.05f);
                plate.raycastTarget = false;
                VLayout(card, 2f, new RectOffset(10, 8, 8, 8)).childAlignment = TextAnchor.UpperLeft;
                Flex(card.gameObject, 1f);
            }
            StrokeChild(card, CRim, 10f);

            TextMeshProUGUI l = Txt(card, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // Label spacing is also reapplied during an upgrade.
            if (_fresh || _upgrade) l.lineSpacing = 6f;
            l.text = P(label);
            TextMeshProUGUI v = Txt(card, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = v };
        }

        /// <summary>A wrapping row of chips; <paramref name="size"/> is forwarded to each chip.</summary>
        List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            RectTransform wrap = Flow(parent, 7f, 7f, objName);
            List<Pill> pills = new List<Pill>();
            // idx copies the loop variable so each chip's callback reports its own index.
            for (int i = 0; i < count; i++) { int idx = i; pills.Add(MakePill(wrap, "", style, () => click(idx), size)); }
            return pills;
        }

        /// <summary>Big display text with a little line-height so Bangla matras stay legible.</summary>
        TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            // Line spacing is set only on fresh objects, keeping edited values otherwise.
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        /// <summary>Quiet tint box that pulls a long explanation away from the knobs.</summary>
        RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            // The note text is 18 pt in ink colour on the soft accent tint.
            RectTransform card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        /// <summary>
        /// Up to four decimals, trailing zeros dropped, with a dot separator in every culture;
        /// 0.12345 gives "0.1235" and 2.5 gives "2.5".
        /// </summary>
        static string Pct(double v) { return v.ToString("0.####", CultureInfo.InvariantCulture); }
    }
}
