/*
 * Attaches one lab per matching scene object, builds its 3D stage and UI for one topic, and drives
 * that topic every frame. After each scene load, every transform, inactive ones included, that has
 * a "Target" child and whose trimmed name is in the part list gets a ConceptLab holding that
 * index. OnEnable syncs the part, builds on demand after clearing earlier generated objects, and
 * opens the tab. Update advances topic callbacks and effects with a clamped delta, then ApplyStage
 * fits the view into the screen area the UI leaves free. Topic behaviour is dispatched through T,
 * a lazily built delegate table indexed by the clamped part.
 */
using System;
using System.Collections.Generic;
using Script.NewInputSystem;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    public partial class ConceptLab : MonoBehaviour
    {
        /// <summary>
        /// Stacks the mass number above the atomic number, left of a large symbol; the numbers are
        /// 42% of the symbol size and the spacing is negative to pull them together, so size 100
        /// gives 42-point numbers with -12 spacing. Alignment, line spacing and wrapping are set
        /// only when _fresh is set.
        /// </summary>
        Notation MakeNotation(Transform parent, float size)
        {
            RectTransform row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            RectTransform numbers = VBox(row, -size * .12f, "Numbers");
            if (_fresh) numbers.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            TextMeshProUGUI a = Txt(numbers, "1", size * .42f, CAccent, FontStyles.Bold, TextAlignmentOptions.Right, "Mass Number");
            TextMeshProUGUI z = Txt(numbers, "1", size * .42f, CProton, FontStyles.Bold, TextAlignmentOptions.Right, "Atomic Number");
            TextMeshProUGUI sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.Left, "Symbol");
            if (_fresh) a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f;
            if (_fresh) a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// Each label is checked on its own, so a partly built Notation still takes what it can;
        /// note the argument order is z before a.
        /// </summary>
        static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        /// <summary>
        /// Returns only the value label, which starts empty and is filled later through Fact.value;
        /// the stroke is added on every build, but the card styling only under _fresh.
        /// </summary>
        Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform row = UiRect("Fact", parent, true);
            Image img = Get<Image>(row.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 3.2f;
                img.color = new Color(1f, 1f, 1f, .05f); img.raycastTarget = false;
                VLayout(row, 2f, new RectOffset(10, 8, 8, 8)).childAlignment = TextAnchor.UpperLeft;
                Flex(row.gameObject);
            }
            StrokeChild(row, CRim, 10f);
            TextMeshProUGUI k = Txt(row, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // Label spacing is also applied on an upgrade build, so older saved cards get it too.
            if (_fresh || _upgrade) k.lineSpacing = 6f;
            k.text = P(label);
            TextMeshProUGUI v = Txt(row, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = v };
        }

        /// <summary>
        /// Pills start with empty text and are labelled by the caller; each click reports the
        /// pill's index.
        /// </summary>
        List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            RectTransform flow = Flow(parent, 7f, 7f, objName);
            List<Pill> pills = new();
            for (int i = 0; i < count; i++)
            {
                // The loop variable is shared across iterations, so without this copy every lambda
                // would see count when clicked.
                int idx = i;
                pills.Add(MakePill(flow, "", style, () => click(idx), size));
            }
            return pills;
        }

        TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            RectTransform card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        /// <summary>
        /// Up to four decimals with trailing zeros dropped and always a '.' separator, e.g. 0.5
        /// gives "0.5" and 3.0 gives "3".
        /// </summary>
        static string Pct(double v) { return v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture); }

        static int TabCount { get { return ConceptContent.PartObjects.Length; } }
        public static string[] PartObjects { get { return ConceptContent.PartObjects; } }
        public static string[] PartLabels { get { return ConceptContent.PartLabels; } }

        /// <summary>
        /// The table is built on first use and indexed by the clamped Part rather than the raw
        /// field.
        /// </summary>
        Topic T
        {
            get
            {
                if (_table == null) _table = Topics();
                return _table[Part];
            }
        }

        // ── Wiring ────────────────────────────────────────────────────────
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            // Removing first keeps repeated Hook calls from registering the handler twice.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;

            // Scenes loaded before this runs raise no sceneLoaded for this handler, so they are
            // scanned directly.
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        /// <summary>
        /// Returns -1 for null or when there is no "Target" child; otherwise the index of the
        /// trimmed name, so "Atom " matches "Atom", and -1 when absent.
        /// </summary>
        public static int PartOf(Transform t)
        {
            if (t == null || t.Find("Target") == null) return -1;
            return Array.IndexOf(ConceptContent.PartObjects, t.name.Trim());
        }

        static void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            Attach(scene);
        }

        static void Attach(UnityEngine.SceneManagement.Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                // Inactive objects are included so disabled parts also receive a component.
                Transform[] all = root.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in all)
                {
                    int p = PartOf(t);
                    // Existing components are kept, so rescanning on later loads never stacks a
                    // second ConceptLab.
                    if (p >= 0 && t.GetComponent<ConceptLab>() == null)
                        t.gameObject.AddComponent<ConceptLab>().part = p;
                }
            }
        }

        /// <summary>
        /// A cached camera that is missing or inactive is replaced by Camera.main, which can still
        /// be null.
        /// </summary>
        Camera Cam { get { if (_cam == null || !_cam.isActiveAndEnabled) _cam = Camera.main; return _cam; } }

        void Awake()
        {
            if (!Application.isPlaying) return;
            CameraPanner panner = GetComponent<CameraPanner>();
            // Play mode only; orbiting around the target switches the panner's pivot to the screen
            // centre.
            if (panner != null && orbitAroundTarget) panner.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }

        void OnEnable()
        {
            // The part must be synced first because EnsureBuilt and OpenTab read the topic through
            // Part.
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        void SyncPart()
        {
            int p = PartOf(transform);
            // When the name no longer matches, the serialized part is kept.
            if (p >= 0) part = p;
        }

        void DeferredEnable()
        {
            // Edit-mode counterpart of OnEnable; it stops if the component was destroyed,
            // disabled, or the game is playing.
            if (this == null || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        void OnDisable()
        {
            if (_uiRoot != null && Application.isPlaying) HideFlash();
        }

        void OnDestroy()
        {
            // Everything recorded in _owned is destroyed and the built flag cleared, so a later
            // enable rebuilds from scratch.
            foreach (UnityEngine.Object o in _owned) if (o != null) Zap(o);
            _owned.Clear(); _built = false;
        }

        static void Zap(UnityEngine.Object o)
        {
            if (o == null) return;
            // Destroy is deferred and not allowed in edit mode, so DestroyImmediate is used there.
            if (Application.isPlaying) Destroy(o); else DestroyImmediate(o);
        }

        void ResolveFont()
        {
            // An assigned font is kept; otherwise the first loaded TMP font whose name contains
            // the given text is taken.
            if (banglaFont) return;
            TMP_FontAsset[] all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            foreach (TMP_FontAsset f in all) if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }
        }

        void ClearBuilt()
        {
            Transform[] all = GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < all.Length; i++)
            {
                Transform t = all[i];
                if (t == null || t == transform) continue;
                // Only generated children carry the DontSave flag; authored children without it
                // survive the clear.
                if ((t.gameObject.hideFlags & HideFlags.DontSave) == 0) continue;
                Zap(t.gameObject);
            }
            foreach (UnityEngine.Object o in _owned) if (o != null) Zap(o);
            _owned.Clear(); _assets.Clear(); _occ.Clear();
            _billboards.Clear(); _lights.Clear(); _widths.Clear(); _tabCards.Clear();
            _pauseBtns.Clear(); _sparks.Clear(); _motes.Clear(); _confetti.Clear(); _letters.Clear(); _asks.Clear();
            _result3D = null;
            ClearGuideRefs();
            // The table is ensured so every topic's clear callback runs even before T was first
            // read.
            if (_table == null) _table = Topics();
            if (_table != null) foreach (Topic t in _table) t.clear?.Invoke();
            for (int i = 0; i < TabCount; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
        }

        void EnsureBuilt()
        {
            // A rebuild happens when never built or when any of the stage, view or UI roots has
            // been destroyed.
            if (_built && _stage != null && _view != null && _uiRoot != null) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // A buildVersion below 1 marks older scene data: its saved objects are dropped and
            // _upgrade lets upgrade-only styling apply during this build.
            _upgrade = buildVersion < 1;
            if (buildVersion < 1) DropPersisted();
            BuildStage();
            BuildUI();
            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.Polish(_uiRoot);
            _built = true;
            // In edit mode the version is bumped and the scene flagged as changed, so the
            // migration runs once; in play mode buildVersion is left as it was.
            if (_upgrade && !Application.isPlaying) { buildVersion = 1; _sceneChanged = true; }
            _upgrade = false;
        }

        void DropPersisted()
        {
            // Objects saved by earlier builds are found by name: the UI, the sky, and the stage
            // under Target.
            string[] old = { UiName, SkyName, "Target/" + StageName };
            foreach (string n in old)
            {
                Transform t = transform.Find(n);
                if (t != null) DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// With five tabs, part 7 gives 4 and -1 gives 0.
        /// </summary>
        int Part { get { return Mathf.Clamp(part, 0, TabCount - 1); } }

        void BuildStage()
        {
            Transform host = transform.Find("Target");
            // The stage hangs under the Target child when present, while the sky stays on this
            // object and follows the stage in LateUpdate.
            _stage = Node(StageName, host != null ? host : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;

            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("f8a5c8"), .5f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("bfd4ff"), .45f);
            }
            BuildConfetti();
            BuildSparks();

            Vector2 e = T.extent;
            // 36 motes fill a box 10% larger than the topic extent and 1.6 deep.
            BuildMotes(36, new Vector3(e.x * 1.1f, e.y * 1.1f, 1.6f), Vector3.zero, T.mote);

            // The topic's own stage is built last, after the view, lights and effects exist.
            if (T.stage != null) T.stage();
        }

        void BuildControls(Transform content)
        {
            if (T.controls != null) T.controls(content);
            // The last child of content is recorded as the tab's control root, once per tab.
            if (_ctrlRoots[Part] == null && content.childCount > 0)
                _ctrlRoots[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        void BuildInfo(Transform content)
        {
            if (T.info != null) T.info(content);
            // Likewise the last child becomes the tab's info pane, recorded once.
            if (_panes[Part] == null && content.childCount > 0)
                _panes[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        void OpenTab()
        {
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, ConceptContent.Hints[_tab]);
            // A normalized position of 1 scrolls the input list to the top.
            if (_inputScroll != null) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge(); RefitSoon();
            // A zero delta places the stage immediately without advancing anything time based.
            ApplyStage(0f);
        }

        void ResetModels()
        {
            _paused = false; UpdatePauseUI(); HideFlash(); ShowTip("");
            ClearConfetti(); ClearSparks();
            if (T.reset != null) T.reset();
        }

        void UpdateBadge()
        {
            // The topic's badge callback wins; otherwise the part label is shown.
            SetText(_badge, T.badge != null ? T.badge() : PartLabels[Part]);
            RefreshGuide();
        }

        void TopicGuide()
        {
            if (T.guide != null) { T.guide(); return; }
            Hint("none", null);
        }

        /// <summary>
        /// ApplyStage refits the camera framing while this counter is above zero, giving the layout
        /// six frames to settle.
        /// </summary>
        void RefitSoon() { _fitFrames = 6; }

        void Update()
        {
            if (!_built) return;
            // In edit mode only the stage placement is kept current.
            if (!Application.isPlaying) { ApplyStage(0f); return; }

            // Deltas are capped at 0.05 s, so a 0.3 s stall advances by 0.05; the raw value keeps
            // flashes and confetti running while paused, and dt is zero for sparks and the topic.
            float raw = Mathf.Min(Time.deltaTime, .05f);
            float dt = _paused ? 0f : raw;
            TwinkleStars(Time.time);
            if (_flashT > 0f) { _flashT -= raw; if (_flashT <= 0f) HideFlash(); }

            if (T.update != null) T.update(dt, raw);

            StepSparks(dt);
            StepMotes(Time.time);
            StepConfetti(raw);
            StepGuide();
            HandlePointer();

            Vector2 sz = new(Screen.width, Screen.height);
            // Any screen size change requests a refit.
            if (sz != _lastScreen) { _lastScreen = sz; RefitSoon(); }
            ApplyStage(raw);
        }

        void LateUpdate()
        {
            if (!_built) return;
            if (Application.isPlaying)
            {
                TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.KeepCaptions(_mid);
                TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitles();
            // The sky follows the stage position every frame but not its rotation.
            if (_sky != null && _stage != null) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        /// <summary>
        /// A click is a press that starts off the UI and releases within 8 pixels at 1080 height,
        /// scaled with screen height, so a 2160-high screen allows 16 pixels; squared distances
        /// avoid a square root.
        /// </summary>
        void HandlePointer()
        {
            Pointer pt = Pointer.current;
            if (pt == null || T.click == null) return;

            if (pt.press.wasPressedThisFrame)
            {
                _down = !OverUI();
                _downPos = pt.position.ReadValue();
            }
            // Releases are ignored when the press began over UI or was not seen.
            if (!pt.press.wasReleasedThisFrame || !_down) return;

            _down = false;
            Vector2 up = pt.position.ReadValue();
            float thr = 8f * Screen.height / 1080f;
            if ((up - _downPos).sqrMagnitude > thr * thr) return;
            T.click(up);
        }

        /// <summary>
        /// Besides the default pointer, a pressed primary touch is checked by its touch id.
        /// </summary>
        static bool OverUI()
        {
            EventSystem es = EventSystem.current;
            if (es == null) return false;
            if (es.IsPointerOverGameObject()) return true;
            Touchscreen t = Touchscreen.current;
            return t != null && t.primaryTouch.press.isPressed
                   && es.IsPointerOverGameObject(t.primaryTouch.touchId.ReadValue());
        }

        void ContentExtents(out float hw, out float hh)
        {
            Vector2 e = T.extent;
            hw = e.x; hh = e.y;
        }

        /// <summary>
        /// The topic's tilt factor scales the shared view tilt, and the sign is flipped.
        /// </summary>
        float CurrentTilt() { return -viewTilt * T.tilt; }

        /// <summary>
        /// Order matters: the camera is recentred, the fit updated, then the view faces the camera
        /// horizontally with tilt, offset and lift applied.
        /// </summary>
        void ApplyStage(float dt)
        {
            if (_stage == null || _view == null) return;

            if (Application.isPlaying) CenterOnModelArea();

            Camera cam = Cam;
            // Edit mode refits every call; play mode only while refit frames remain.
            if (cam != null && (_fitFrames > 0 || !Application.isPlaying))
            {
                if (_fitFrames > 0) _fitFrames--;
                FitToFreeArea(cam);
            }

            _view.rotation = _face * Quaternion.Euler(CurrentTilt(), 0f, 0f);
            _view.position = _stage.position + _face * (stageOffset + Vector3.up * _lift);
            // The floor avoids division by zero; dividing by the parent's scale makes the world
            // scale equal _fit times stageScale, so fit 2, stageScale 1 and parent 0.5 give local
            // scale 4.
            float parentScale = Mathf.Max(.0001f, _stage.lossyScale.x);
            float s = _fit * stageScale;
            _view.localScale = Vector3.one * (s / parentScale);

            UpdateLights(s);
            UpdateWidths(s);
        }

        /// <summary>
        /// Depth is the stage's distance along the camera forward, at least 0.05. Facing uses only
        /// the camera's horizontal direction, falling back to its full rotation when it looks
        /// straight up or down.
        /// </summary>
        void FitToFreeArea(Camera cam)
        {
            Transform cTr = cam.transform;
            Vector3 sc = _stage.position;

            float depth = Mathf.Max(.05f, Vector3.Dot(sc - cTr.position, cTr.forward));

            Vector3 flat = Vector3.ProjectOnPlane(cTr.forward, Vector3.up);
            _face = flat.sqrMagnitude > .0001f
                ? Quaternion.LookRotation(flat.normalized, Vector3.up)
                : Quaternion.LookRotation(cTr.forward, cTr.up);

            Rect device = cam.pixelRect;
            // Inside this method T names the top edge of the rectangle, not the topic.
            float L = device.xMin, R = device.xMax, B = device.yMin, T = device.yMax;

            // Canvases are updated first so the free rect reflects the current layout; without
            // one, the full camera rect is used.
            Canvas.ForceUpdateCanvases();
            if (TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.FreeRect(_mid, out Rect free))
            { L = free.xMin; R = free.xMax; B = free.yMin; T = free.yMax; }

            float fw = Mathf.Max(50f, R - L);
            float reserveScale = _uiRoot != null ? Mathf.Max(.1f, ((Transform)_uiRoot).lossyScale.x) : 1f;
            // Height loses the reserves scaled by the UI scale plus a 20-pixel margin; width and
            // height are at least 50.
            float fh = Mathf.Max(50f, T - B - (bottomReserve + topReserve) * reserveScale - 20f);

            // For orthographic cameras dividing by depth cancels the later multiply, so world
            // units per pixel do not depend on depth.
            float hFov = cam.orthographic
                ? cam.orthographicSize / depth
                : Mathf.Tan(cam.fieldOfView * .5f * Mathf.Deg2Rad);
            // World units per screen pixel at stage depth: a 60-degree field of view, depth 10 and
            // height 1080 give 10*0.577/540, about 0.0107.
            float wPer = depth * hFov / (device.height * .5f);

            ContentExtents(out float hw, out float hh);
            // Continuing, fh 800 with hh 3 gives 1.43 and fw 1200 with hw 5 gives 1.28; the
            // smaller wins and 0.94 leaves a margin, about 1.21.
            _fit = Mathf.Min(fh * .5f * wPer / hh, fw * .5f * wPer / hw) * .94f;
            _lift = 0f;
        }

        /// <summary>
        /// Moves the Cinemachine composer's screen position so the target sits at the centre of the
        /// free area, in offsets where 0 is screen centre.
        /// </summary>
        void CenterOnModelArea()
        {
            if (!TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.FreeRect(_mid, out Rect free)) return;

            CameraPanner panner = GetComponent<CameraPanner>();
            CinemachineCamera brain = panner != null ? panner.cam : null;
            if (brain == null) return;
            CinemachinePositionComposer composer = brain.GetComponent<CinemachinePositionComposer>();
            if (composer == null) return;

            float scrW = Screen.width, scrH = Screen.height;
            if (scrW < 1f || scrH < 1f) return;

            float reserveScale = _uiRoot != null ? Mathf.Max(.1f, ((Transform)_uiRoot).lossyScale.x) : 1f;
            float top = free.yMin + bottomReserve * reserveScale;
            float bottom = free.yMax - topReserve * reserveScale;
            // If the reserves leave less than 20 pixels, the whole free rect is used.
            if (bottom - top < 20f) { top = free.yMin; bottom = free.yMax; }

            // Example: free centre x 960 on width 1920 gives 0; top 100 and bottom 900 on height
            // 1080 give 0.5 - 500/1080, about 0.037.
            Vector2 norm = new(free.center.x / scrW - .5f,
                               .5f - (top + bottom) * .5f / scrH);

            ScreenComposerSettings comp = composer.Composition;
            // Nearly unchanged positions are not written back, avoiding reassignment every frame.
            if ((comp.ScreenPosition - norm).sqrMagnitude < 1e-8f) return;
            comp.ScreenPosition = norm;
            composer.Composition = comp;
        }

        void MirrorTitles()
        {
            Mirror(T.title != null ? T.title() : null, _titleLine);
            Mirror(_result3D, _resultLine);
            Mirror(T.tag != null ? T.tag() : null, _tagLine);
        }

        /// <summary>
        /// The 3D source is hidden and its text and colour are shown on the UI label instead; the
        /// label is hidden when the source is null or its text empty, and fields are written only
        /// when they differ.
        /// </summary>
        static void Mirror(TextMeshPro src, TextMeshProUGUI dst)
        {
            if (dst == null) return;
            if (src == null) { if (dst.gameObject.activeSelf) dst.gameObject.SetActive(false); return; }

            if (src.gameObject.activeSelf) src.gameObject.SetActive(false);

            bool show = !string.IsNullOrEmpty(src.text);
            if (dst.gameObject.activeSelf != show) dst.gameObject.SetActive(show);
            if (dst.text != src.text) dst.text = src.text;
            if (dst.color != src.color) dst.color = src.color;
        }

        Vector2 ToScreen(Vector3 world)
        {
            Camera c = Cam;
            // A far offscreen point is returned when there is no camera or the point lies behind
            // it.
            if (c == null) return new Vector2(-9999f, -9999f);
            Vector3 sp = c.WorldToScreenPoint(world);
            if (sp.z < 0f) return new Vector2(-9999f, -9999f);
            return new Vector2(sp.x, sp.y);
        }
    }
}
