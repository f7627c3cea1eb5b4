/*
 * Builds the page's small UI pieces and runs one chemistry topic section: it puts a MatterLab on
 * every scene object whose trimmed name is listed in MatterContent.PartObjects and that has a
 * direct child named "Target". On enable, the part index is synced from the object name, the stage
 * and UI are built if needed, and the tab is opened. Each frame the topic's callbacks run on the
 * Topic picked by T from the lazily built _table, and the model view is scaled and placed to fit
 * the screen area the UI leaves free. The 3D title texts are then copied into UI lines, and
 * pointer taps go to the topic's click handler.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using TMPro;
using Unity.Cinemachine;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    public partial class MatterLab : MonoBehaviour
    {
        // ---------------------------------------------------------------- notation block

        /// <summary>Mass and atomic numbers stacked to the left of the element symbol.</summary>
        private Notation MakeNotation(Transform parent, float size)
        {
            // The notation is a horizontal row: a vertical stack of the two numbers on the left,
            // and the symbol on the right.
            RectTransform notat = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            // Negative spacing pulls the two stacked numbers together, e.g. size 60 gives -7.2.
            RectTransform nos = VBox(notat, -size * 0.12f, "Numbers");
            if (_fresh) nos.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            // The numbers are 42% of the symbol size (25.2 for size 60). The mass number is added
            // first, so it sits above the atomic number.
            TextMeshProUGUI a = Txt(nos, "1", size * 0.42f, CAccent, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Mass Number");
            TextMeshProUGUI z = Txt(nos, "1", size * 0.42f, CProton, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Atomic Number");
            TextMeshProUGUI sym = Txt(notat, "H", size, Color.white, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh)
            {
                // Zero line spacing and no wrapping keep each digit line tight and on a single
                // line, so the stack lines up against the symbol.
                a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f;
                a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
            }
            // Only the three text references are kept; SetNotation fills them later.
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// Takes the atomic number before the mass number. A null notation is ignored, and each
        /// destroyed text component is skipped. All strings go through P before they are assigned.
        /// </summary>
        private static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        // ---------------------------------------------------------------- fact cards

        /// <summary>Small label over a readable value.</summary>
        private Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform r = UiRect("Fact", parent, true);
            Image img = Get<Image>(r.gameObject);
            if (_fresh)
            {
                // A faint rounded, sliced panel at 5% alpha. It is not a raycast target, so it
                // never blocks pointer input to what lies behind it.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 3.2f;
                img.color = new Color(1f, 1f, 1f, 0.05f); img.raycastTarget = false;
                VLayout(r, 2f, new RectOffset(10, 8, 8, 8)).childAlignment = TextAnchor.UpperLeft;
                Flex(r.gameObject, 1f);
            }
            // The rim stroke is added on every build, not only when _fresh is set.
            StrokeChild(r, CRim, 10f);
            TextMeshProUGUI k = Txt(r, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // The label text is rewritten on every build, but its spacing is set only on fresh or
            // upgrade builds.
            if (_fresh || _upgrade) k.lineSpacing = 6f;
            k.text = P(label);
            TextMeshProUGUI v = Txt(r, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            // Only the value text is handed back; the label stays as built.
            return new Fact { value = v };
        }

        /// <summary>A wrapping row of <paramref name="count"/> generic pills.</summary>
        private List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size,
            Action<int> click)
        {
            RectTransform row = Flow(parent, 7f, 7f, objName);
            var pills = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // The index is copied per iteration because the for-loop variable is shared, so
                // without the copy every pill would report count when clicked.
                int idx = i;
                // Pills start with empty text; the caller fills them.
                pills.Add(MakePill(row, "", style, () => click(idx), size));
            }
            return pills;
        }

        /// <summary>A big bold readout.</summary>
        private TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        /// <summary>A soft violet callout with a chalky line inside.</summary>
        private RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            RectTransform card = Card(parent, "Note Card", CAccentSoft, 12f,
                new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        /// <summary>
        /// Up to four decimals with trailing zeros dropped, always with a dot: 12.50 gives "12.5"
        /// and 0.123456 gives "0.1235".
        /// </summary>
        private static string Pct(double v) =>
            v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);

        // ---------------------------------------------------------------- topic table

        private static int TabCount => MatterContent.PartObjects.Length;
        public static string[] PartObjects => MatterContent.PartObjects;
        public static string[] PartLabels => MatterContent.PartLabels;

        /// <summary>
        /// Builds the topic table on first use, then returns the entry for the clamped Part, so the
        /// index always stays within the table.
        /// </summary>
        private Topic T { get { if (_table == null) _table = Topics(); return _table[Part]; } }

        // ---------------------------------------------------------------- wiring

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Hook()
        {
            // Removing the handler before adding it keeps a single subscription if Hook runs
            // again.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
            // Scenes that are already loaded get no sceneLoaded event, so they are scanned here.
            // Attach skips scenes that are not loaded.
            for (int s = 0; s < UnityEngine.SceneManagement.SceneManager.sceneCount; s++)
                Attach(UnityEngine.SceneManagement.SceneManager.GetSceneAt(s));
        }

        /// <summary>The topic this object's name stands for, or -1 when it has no Target child or the name is unknown.</summary>
        public static int PartOf(Transform t)
        {
            // Needs a direct child named Target. Trimming lets names with stray spaces match, and
            // an unknown name gives -1 from IndexOf.
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(MatterContent.PartObjects, t.name.Trim());
        }

        private static void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene,
            UnityEngine.SceneManagement.LoadSceneMode mode) => Attach(scene);

        private static void Attach(UnityEngine.SceneManagement.Scene scene)
        {
            if (!scene.isLoaded) return;
            // Inactive objects are scanned as well, so hidden sections still get their component.
            foreach (GameObject root in scene.GetRootGameObjects())
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    // On an active object, OnEnable runs inside AddComponent before part is
                    // assigned; SyncPart there derives the same index from the name.
                    if (p >= 0 && !t.GetComponent<MatterLab>()) t.gameObject.AddComponent<MatterLab>().part = p;
                }
        }

        // -------------------------------------------------------------- camera

        private Camera Cam
        {
            get
            {
                // Camera.main is queried again whenever the cached camera is gone or disabled.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        private void Awake()
        {
            if (!Application.isPlaying) return;
            var pan = GetComponent<Script.NewInputSystem.CameraPanner>();
            // With orbitAroundTarget set, the panner rotates around the screen centre.
            if (pan && orbitAroundTarget) pan.rotateAround =
                Script.NewInputSystem.CameraPanner.RotationPivot.ScreenCenter;
        }

        private void OnEnable()
        {
            // The part is synced first, so that EnsureBuilt builds and OpenTab shows the topic
            // this object's name selects.
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        // The child keeps its asset's name, so dropping the component onto a duplicated scene
        // object is enough to grow that section its own model and controls.
        private void SyncPart()
        {
            // When the name matches no topic, the serialized part stays as it is.
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }

        // Runs from a deferred call in the editor — the component may have been destroyed or
        // disabled in the meantime.
        private void DeferredEnable()
        {
            // !this catches a destroyed component. Only edit mode proceeds; in play mode OnEnable
            // already did this.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        /// <summary>
        /// Only hides the flash in play mode, and only once the UI exists.
        /// </summary>
        private void OnDisable() { if (_uiRoot && Application.isPlaying) HideFlash(); }

        private void OnDestroy()
        {
            // Clearing _built makes the next EnsureBuilt rebuild from scratch.
            foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        private static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            // Play mode defers destruction to the end of the frame; edit mode cannot use Destroy,
            // so it destroys at once.
            if (Application.isPlaying) Destroy(o); else DestroyImmediate(o);
        }

        // ---------------------------------------------------------------- build

        private void ResolveFont()
        {
            // An assigned font is kept. Otherwise the first loaded TMP font whose name contains
            // "SUTOM" is used, and the field stays null if none is loaded.
            if (banglaFont) return;
            foreach (TMP_FontAsset fa in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (fa && fa.name.Contains("SUTOM")) { banglaFont = fa; return; }
        }

        private void ClearBuilt()
        {
            // Only generated children flagged DontSave are removed, including inactive ones.
            // Authored children stay.
            foreach (Transform c in GetComponentsInChildren<Transform>(true))
                if (c && c != transform && ((c.gameObject.hideFlags & HideFlags.DontSave) != 0))
                    Zap(c.gameObject);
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
            // _table is kept on purpose; _ctrlRoots / _panes are rebuilt per part.
            if (_table == null) _table = Topics();
            // Each topic's clear callback drops the references it holds to the objects just
            // destroyed.
            foreach (Topic t in _table) t.clear?.Invoke();
            // Control roots and panes are cleared so BuildControls and BuildInfo record fresh
            // ones.
            for (int i = 0; i < TabCount; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
        }

        private void EnsureBuilt()
        {
            // The build is skipped only if the stage, view and UI root all still exist; losing any
            // one of them forces a full rebuild.
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // A buildVersion below 1 marks this as an upgrade for the rest of the build, which
            // MakeFact and other builders check.
            _upgrade = buildVersion < 1;
            // Pre-v1 copies saved their stage, sky and UI into the scene; drop them before
            // building anew.
            if (buildVersion < 1) DropPersisted();
            BuildStage();
            BuildUI();
            global::TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.Polish(_uiRoot);
            _built = true;
            // The new version is written back only in edit mode, and _sceneChanged is flagged
            // along with it.
            if (_upgrade && !Application.isPlaying) { buildVersion = 1; _sceneChanged = true; }
            _upgrade = false;
        }

        private void DropPersisted()
        {
            // Destroys with DestroyImmediate in both modes, so the old pieces are gone before
            // BuildStage runs.
            foreach (string n in new[] { UiName, SkyName, "Target/Matter Stage" })
            {
                Transform c = transform.Find(n);
                if (c) DestroyImmediate(c.gameObject);
            }
        }

        /// <summary>
        /// Keeps part a valid index: 99 with five topics gives 4, and -3 gives 0.
        /// </summary>
        private int Part => Mathf.Clamp(part, 0, TabCount - 1);

        private void BuildStage()
        {
            // Pieces grow under this section's own Target when it has one, else under this object.
            Transform target = transform.Find("Target");
            // The stage grows under Target when there is one. The sky grows under this object, and
            // LateUpdate moves it to the stage position.
            _stage = Node(StageName, target ? target : transform).transform;
            _sky = Node(SkyName, transform).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage).transform;
            if (addStageLights)
            {
                // The lights are children of _view, so they rotate and scale with the model.
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("f8a5c8"), 0.5f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("bfd4ff"), 0.45f);
            }
            BuildConfetti();
            BuildSparks();
            Vector2 e = T.extent;
            // 36 motes fill a box 10% larger than the topic's extents: an extent of (4,3) gives
            // (4.4, 3.3, 1.6).
            BuildMotes(36, new Vector3(e.x * 1.1f, e.y * 1.1f, 1.6f), Vector3.zero, T.mote);
            if (T.stage != null) T.stage();      // the topic's model pieces
        }

        private void BuildControls(Transform content)
        {
            if (T.controls != null) T.controls(content);
            // Only the first build of a tab records anything, and it takes whatever child content
            // ended with as that tab's control root.
            if (!_ctrlRoots[Part] && content.childCount > 0)
                _ctrlRoots[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        private void BuildInfo(Transform content)
        {
            if (T.info != null) T.info(content);
            // The same rule as BuildControls: the last child present after the first call becomes
            // the tab's pane.
            if (!_panes[Part] && content.childCount > 0)
                _panes[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        private void OpenTab()
        {
            // The tab always follows the clamped Part.
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, MatterContent.Hints[_tab]);
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            // A zero step places the stage at once, before the next Update.
            ApplyStage(0f);
        }

        private void ResetModels()
        {
            // Pause, flash, tip and effects are reset before the topic's own models are reset.
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            ShowTip("");
            ClearConfetti();
            ClearSparks();
            if (T.reset != null) T.reset();             // the topic's own models back to start
        }

        private void UpdateBadge()
        {
            // The topic's badge callback wins; otherwise the part label is shown.
            SetText(_badge, T.badge != null ? T.badge() : MatterContent.PartLabels[Part]);
            RefreshGuide();
        }

        private void TopicGuide()
        {
            // Topics without a guide fall back to the "none" hint.
            if (T.guide != null) T.guide(); else Hint("none");
        }

        /// <summary>The model can reflow for a moment after the tab opens — refit over a few frames.</summary>
        private void RefitSoon() { _fitFrames = 6; }

        // ---------------------------------------------------------------- runtime

        private void Update()
        {
            if (!_built) return;
            // In edit mode only the stage placement runs, so the model stays fitted in the scene
            // view.
            if (!Application.isPlaying) { ApplyStage(0f); return; }
            // The step is capped at 50 ms, so a 0.2 s stall still advances only 0.05.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            // par is zero while paused. The topic and the sparks freeze, while the flash timer and
            // confetti keep using dt.
            float par = _paused ? 0f : dt;

            TwinkleStars(Time.time);
            if (_flashT > 0f)
            {
                _flashT -= dt;
                if (_flashT <= 0f) HideFlash();
            }

            if (T.update != null) T.update(par, dt);    // the topic's own per-frame step
            StepSparks(par);
            StepMotes(Time.time);
            StepConfetti(dt);
            StepGuide();
            HandlePointer();

            var cur = new Vector2(Screen.width, Screen.height);
            // A resolution change starts a fresh six-frame refit.
            if (cur != _lastScreen) { _lastScreen = cur; RefitSoon(); }
            ApplyStage(dt);
        }

        private void LateUpdate()
        {
            if (!_built) return;
            if (Application.isPlaying)
            {
                Ch3.Ch3Layout.KeepCaptions(_mid);
                Ch3.Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitles();
            // The sky follows the stage each frame, after any movement in Update.
            if (_sky && _stage) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        private void HandlePointer()
        {
            Pointer p = Pointer.current;
            // Taps are tracked only for topics that have a click handler.
            if (p == null || T.click == null) return;

            // A press that starts over UI never counts as a model tap.
            if (p.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = p.position.ReadValue(); }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;

            // A model tap is a drag that ended where it began — anything further is a rotation.
            Vector2 up = p.position.ReadValue();
            // The tap slop scales with screen height: 8 px at 1080 and 16 px at 2160. It is
            // compared squared to avoid a root.
            float slop = 8f * Screen.height / 1080f;
            if ((up - _downPos).sqrMagnitude > slop * slop) return;

            T.click(up);
        }

        /// <summary>The pointer is on some part of the page UI (works for mouse, touch and stylus).</summary>
        private static bool OverUI()
        {
            EventSystem es = EventSystem.current;
            if (!es) return false;
            // The default pointer check covers mouse and pen.
            if (es.IsPointerOverGameObject()) return true;
            Touchscreen ts = Touchscreen.current;
            // Touches are checked by their own id, since the parameterless check may not see them.
            return ts != null && ts.primaryTouch.press.isPressed
                && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        /// <summary>How big the animated part is — the topic's half extents.</summary>
        private void ContentExtents(out float hw, out float hh)
        {
            Vector2 e = T.extent;
            hw = e.x; hh = e.y;
        }

        private float CurrentTilt() => -viewTilt * T.tilt;

        private void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;
            if (Application.isPlaying) CenterOnModelArea();
            Camera cam = Cam;
            if (cam)
            {
                // Refit over the first few frames too, so a tab switch landing before the layout
                // settles still fits the area actually available.
                if (_fitFrames > 0 || !Application.isPlaying)
                {
                    // Play mode refits only while frames remain; edit mode refits every frame.
                    if (_fitFrames > 0) _fitFrames--;
                    FitToFreeArea(cam);
                }
            }
            // The view turns to the camera's flattened heading and then tilts about its own x
            // axis.
            _view.rotation = _face * Quaternion.Euler(CurrentTilt(), 0f, 0f);
            // The offset is rotated by _face, so it is relative to the camera heading. _lift is
            // currently zero.
            _view.position = _stage.position + _face * (stageOffset + Vector3.up * _lift);

            // Lossy scale so the effect holds whatever the parent size is.
            float parent = Mathf.Max(0.0001f, _stage.lossyScale.x);
            // Dividing by the parent's lossy scale gives the fitted world size: with eff 0.5 and a
            // parent scale of 2, the local scale is 0.25.
            float eff = _fit * stageScale;
            _view.localScale = Vector3.one * (eff / parent);

            UpdateLights(eff);
            UpdateWidths(eff);
        }

        /// <summary>
        /// The model is fitted to the area it actually has left — between the page's fence and
        /// the control panel's <b>visible top</b> — measured from the live RectTransforms, so this
        /// holds on every topic at once and across phone sizes.
        /// </summary>
        private void FitToFreeArea(Camera cam)
        {
            Transform cam_t = cam.transform;
            Vector3 center = _stage.position;
            // Depth along the camera axis is clamped to 0.05, so a stage at or behind the camera
            // does not divide by zero.
            float depth = Mathf.Max(0.05f, Vector3.Dot(center - cam_t.position, cam_t.forward));

            // Face the camera's heading, flattened onto the horizontal plane.
            Vector3 flat = Vector3.ProjectOnPlane(cam_t.forward, Vector3.up);
            // If the camera looks almost straight up or down, its unflattened forward and up are
            // used instead.
            _face = flat.sqrMagnitude > 1e-4f
                ? Quaternion.LookRotation(flat.normalized, Vector3.up)
                : Quaternion.LookRotation(cam_t.forward, cam_t.up);

            Rect full = cam.pixelRect;
            float L = full.xMin, Rt = full.xMax, B = full.yMin, Top = full.yMax;
            // Canvases are forced to update so the free rect reflects this frame's layout.
            Canvas.ForceUpdateCanvases();
            if (Ch3.Ch3Layout.FreeRect(_mid, out Rect free))
            {
                L = free.xMin; Rt = free.xMax; B = free.yMin; Top = free.yMax;
            }
            float availW = Mathf.Max(50f, Rt - L);
            float uiS = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            // The reserves are in canvas units, so they are scaled to pixels; 20 px are kept as
            // margin, and at least 50 px remain.
            float availH = Mathf.Max(50f, Top - B - (bottomReserve + topReserve) * uiS - 20f);

            // For perspective this is the half-height per unit of depth, tan(fov/2). For
            // orthographic, dividing by depth makes depth*hSize equal orthographicSize.
            float hSize = cam.orthographic ? cam.orthographicSize / depth : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // World units per pixel at the stage depth: fov 60 at depth 10 on a 1080 px view gives
            // 5.77/540 ≈ 0.0107.
            float pxPerUnit = depth * hSize / (full.height * 0.5f);
            ContentExtents(out float worldHW, out float worldHH);
            // Half the free space in world units over the half extent, on each axis. The smaller
            // scale wins: 400 px × 0.0107 / 3 ≈ 1.43.
            float fit = Mathf.Min((availH * 0.5f * pxPerUnit) / worldHH,
                                  (availW * 0.5f * pxPerUnit) / worldHW);
            _fit = fit * 0.94f;      // keep a little breathing room around the model
            _lift = 0f;          // the frame stays centred on the horizontal axis
        }

        /// <summary>
        /// Moves the position composer's screen position so the camera's target lands at the
        /// centre of the free area, between the bottom and top reserves.
        /// </summary>
        private void CenterOnModelArea()
        {
            // Without a free rect, the composition is left unchanged.
            if (!Ch3.Ch3Layout.FreeRect(_mid, out Rect free)) return;
            var pan = GetComponent<Script.NewInputSystem.CameraPanner>();
            CinemachineCamera cine = pan ? pan.cam : null;
            if (!cine) return;
            var composer = cine.GetComponent<CinemachinePositionComposer>();
            if (!composer) return;
            float w = Screen.width, h = Screen.height;
            if (w < 1f || h < 1f) return;
            float uiS = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float lowY = free.yMin + bottomReserve * uiS;
            float topY = free.yMax - topReserve * uiS;
            // If the band between the reserves is under 20 px, the whole free rect is used
            // instead.
            if (topY - lowY < 20f) { lowY = free.yMin; topY = free.yMax; }   // the reserves would swallow it
            // An offset from the screen centre as a fraction: free centre x 600 of 1000 gives 0.1.
            // Band 100–700 of height 1000 has its middle at 400, giving 0.5-0.4 = 0.1.
            var want = new Vector2(free.center.x / w - 0.5f, 0.5f - (lowY + topY) * 0.5f / h);
            ScreenComposerSettings s = composer.Composition;
            // Tiny changes are skipped, so the composer settings are not rewritten every frame.
            if ((s.ScreenPosition - want).sqrMagnitude < 1e-8f) return;
            s.ScreenPosition = want;
            composer.Composition = s;
        }

        // ---------------------------------------------------------------- titles

        private void MirrorTitles()
        {
            // Topic titles come from 3D texts; a missing callback hides the UI line.
            Mirror(T.title != null ? T.title() : null, _titleLine);
            Mirror(_result3D, _resultLine);
            Mirror(T.tag != null ? T.tag() : null, _tagLine);
        }

        private static void Mirror(TextMeshPro src, TextMeshProUGUI dst)
        {
            if (!dst) return;
            // With no source, the UI line is hidden.
            if (!src) { if (dst.gameObject.activeSelf) dst.gameObject.SetActive(false); return; }
            // The 3D source is hidden, so only its UI copy is seen.
            if (src.gameObject.activeSelf) src.gameObject.SetActive(false);
            bool show = !string.IsNullOrEmpty(src.text);
            // The UI line is visible only while the source text is non-empty. Each property is
            // written only when it has changed.
            if (dst.gameObject.activeSelf != show) dst.gameObject.SetActive(show);
            if (dst.text != src.text) dst.text = src.text;
            if (dst.color != src.color) dst.color = src.color;
        }

        // ---------------------------------------------------------------- pointer mapping

        private Vector2 ToScreen(Vector3 world)
        {
            Camera cam = Cam;
            // -9999 stands for off screen: either there is no camera, or the point is behind it
            // (negative z).
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 s = cam.WorldToScreenPoint(world);
            if (s.z < 0f) return new Vector2(-9999f, -9999f);
            return new Vector2(s.x, s.y);
        }
    }
}
