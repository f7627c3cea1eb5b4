using TorsaTra._SSC.Chemistry.Ch3;
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    public partial class LifeLab : MonoBehaviour
    {
        public static string[] PartObjects => LifeContent.PartObjects;
        public static string[] PartLabels => LifeContent.PartLabels;
        private static int TabCount => LifeContent.PartObjects.Length;

        private Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityAction<float> onChange)
        {
            var root = UiRect(objName, parent);
            // Each UiRect call updates _fresh, so it is copied right away; later calls would
            // overwrite it before the slider setup below.
            bool fresh = _fresh;
            if (fresh)
            {
                var le = Get<UnityEngine.UI.LayoutElement>(root.gameObject);
                le.minHeight = le.preferredHeight = 40f;
            }

            var bgRing = UiRect("Background", root);
            bool bgFresh = _fresh;
            var bg = Get<Image>(bgRing.gameObject);
            if (bgFresh)
            {
                bgRing.anchorMin = new UnityEngine.Vector2(0f, 0.5f); bgRing.anchorMax = new UnityEngine.Vector2(1f, 0.5f);
                bgRing.pivot = new UnityEngine.Vector2(0.5f, 0.5f);
                bgRing.sizeDelta = new UnityEngine.Vector2(0f, 12f); bgRing.anchoredPosition = UnityEngine.Vector2.zero;
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 5.3333335f;
                bg.color = new Color(1f, 1f, 1f, 0.12f);
            }

            var faRect = UiRect("Fill Area", root);
            if (_fresh)
            {
                faRect.anchorMin = new UnityEngine.Vector2(0f, 0.5f); faRect.anchorMax = new UnityEngine.Vector2(1f, 0.5f);
                faRect.pivot = new UnityEngine.Vector2(0.5f, 0.5f);
                // Fill area is narrowed by 14 px and shifted 7 px left, so the fill ends under the
                // knob's centre instead of past it.
                faRect.sizeDelta = new UnityEngine.Vector2(-14f, 12f); faRect.anchoredPosition = new UnityEngine.Vector2(-7f, 0f);
            }

            var fill2 = UiRect("Fill", faRect);
            bool fillFresh = _fresh;
            var fillImg = Get<Image>(fill2.gameObject);
            if (fillFresh)
            {
                fill2.sizeDelta = new UnityEngine.Vector2(14f, 0f);
                fillImg.sprite = Round; fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 5.3333335f; fillImg.color = fill; fillImg.raycastTarget = false;
            }

            var slide = UiRect("Handle Slide Area", root);
            // Handle travel is inset 14 px on each side, half the 28 px knob, so the knob stays
            // inside the track at both ends.
            if (_fresh) Stretch(slide, 14f, 0f, 14f, 0f);

            var handle = UiRect("Handle", slide);
            bool knobFresh = _fresh;
            var img = Get<Image>(handle.gameObject);
            if (knobFresh)
            {
                handle.sizeDelta = new UnityEngine.Vector2(28f, 0f);
                img.sprite = Round; img.color = Color.white;
                var sh = img.gameObject.AddComponent<Shadow>(); sh.effectColor = CDrop; sh.effectDistance = new UnityEngine.Vector2(0f, -2f);
            }
            if (knobFresh) StrokeChild(handle, fill, 14f); // ring around the knob

            var slider = Get<Slider>(root.gameObject);
            if (fresh)
            {
                slider.fillRect = fill2; slider.handleRect = handle; slider.targetGraphic = img;
                slider.direction = Slider.Direction.LeftToRight;
                // Whole numbers only; a fresh slider is configured once, but the listener below is
                // added on every call.
                slider.minValue = min; slider.maxValue = max; slider.wholeNumbers = true;
                slider.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        // ------------------------------------------------------------------ panel controls

        private Notation MakeNotation(Transform parent, float size)
        {
            var h = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            var ints = VBox(h, -size * 0.12f, "Numbers");
            if (_fresh) ints.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            var mass = Txt(ints, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            var atomic = Txt(ints, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            var sym = Txt(h, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh)
            {
                atomic.lineSpacing = sym.lineSpacing = 0f;
                mass.lineSpacing = 0f;
                atomic.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
                mass.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Notation { a = mass, z = atomic, sym = sym };
        }

        private static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        private Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            var card = UiRect("Fact", parent);
            bool fresh = _fresh;
            var face = Get<Image>(card.gameObject);
            if (fresh)
            {
                face.sprite = Round; face.type = Image.Type.Sliced;
                face.pixelsPerUnitMultiplier = 3.2f;
                face.color = new Color(1f, 1f, 1f, 0.05f); face.raycastTarget = false;
                var n = VLayout(card, 2f, new RectOffset(10, 8, 8, 8));
                n.childAlignment = TextAnchor.UpperLeft;
                Flex(card.gameObject, 1f);
            }
            StrokeChild(card, CRim, 10f); // rounded outline around each detail card
            var l = Txt(card, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // Label spacing is also reapplied during an upgrade, unlike most styling, which only
            // runs on fresh objects.
            if (_fresh || _upgrade) l.lineSpacing = 6f;
            l.text = P(label);
            var v = Txt(card, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = v };
        }

        private List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            var flow = Flow(parent, 7f, 7f, objName);
            var pills = new List<Pill>();
            for (int n = 0; n < count; n++) { int idx = n; pills.Add(MakePill(flow, "", style, () => click(idx), size)); }
            return pills;
        }
        private TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            var t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }
        private RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            var card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        // ------------------------------------------------------------------ generic
        private static string Pct(double v)
        {
            return v.ToString("0.####", CultureInfo.InvariantCulture);
        }

        // The current topic's hooks and settings.
        private Topic T => (_table ?? (_table = Topics()))[Part];

        // Attach to every part model once the first scene has loaded, and on each later load.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            // Removing the handler before adding it keeps a repeated hook from subscribing twice.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            // The hook installs after the scene already loaded, so catch those as well.
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        // Which part a model belongs to: its object is named for one of the parts and
        // holds a Target child.
        public static int PartOf(Transform t)
        {
            // A model must have a Target child; a name match alone returns -1.
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(LifeContent.PartObjects, t.name.Trim());
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Attach(scene);
        }

        // Hand every part model its LifeLab component the moment the scene loads.
        private static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (var r in scene.GetRootGameObjects())
                foreach (var t in r.GetComponentsInChildren<Transform>(true))
                {
                    int tab = PartOf(t);
                    // The existing-component check keeps repeated scene loads and the initial
                    // sweep from adding a second LifeLab.
                    if (tab >= 0 && !t.GetComponent<LifeLab>()) t.gameObject.AddComponent<LifeLab>().part = tab;
                }
        }

        // The camera the stage is viewed through.
        private Camera Cam
        {
            get
            {
                // An inactive or destroyed cached camera is swapped for Camera.main on every read.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        private void Awake()
        {
            if (!Application.isPlaying) return;
            // Orbit around the screen centre when asked to orbit the target.
            var panner = GetComponent<Script.NewInputSystem.CameraPanner>();
            if (panner && orbitAroundTarget) panner.rotateAround = Script.NewInputSystem.CameraPanner.RotationPivot.ScreenCenter;
        }

        private void OnEnable()
        {
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        private void SyncPart()
        {
            // The part object's own name decides which model this is.
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }

        // Delayed enable in edit mode.
        private void DeferredEnable()
        {
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        private void OnDisable()
        {
            if (_uiRoot && Application.isPlaying) HideFlash();
        }

        private void OnDestroy()
        {
            foreach (var o in _owned) if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        private static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            if (Application.isPlaying) Destroy(o);
            else DestroyImmediate(o);
        }

        // Pick up the Bangla font asset by name.
        private void ResolveFont()
        {
            if (banglaFont) return;
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }
        }

        // Drop anything we generated before.
        private void ClearBuilt()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t && t != transform && (t.gameObject.hideFlags & (HideFlags.DontSave)) != 0) Zap(t.gameObject);
            foreach (var o in _owned) if (o) Zap(o);
            _owned.Clear(); _assets.Clear(); _occ.Clear(); _billboards.Clear(); _lights.Clear();
            _widths.Clear(); _tabCards.Clear(); _pauseBtns.Clear(); _sparks.Clear(); _motes.Clear();
            _confetti.Clear(); _letters.Clear(); _asks.Clear(); _result3D = null;
            ClearGuideRefs();
            foreach (var d in _table ?? (_table = Topics())) d.clear?.Invoke();
            // Per-topic control and pane roots are cleared so BuildControls and BuildInfo capture
            // them again on the next build.
            for (int i = 0; i < TabCount; i++) { _ctrlRoots[i] = _panes[i] = null; }
        }

        private void EnsureBuilt()
        {
            // The build is skipped only when the flag is set and the stage, view and UI root all
            // still exist; losing any one rebuilds everything.
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // The upgrade flag must be set before DropPersisted and BuildUI, since the builders
            // read it to reapply styling to reused objects.
            _upgrade = buildVersion < 1;
            // Older builds: the persisted pieces are discarded and rebuilt.
            if (buildVersion < 1) DropPersisted();
            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            _built = true;
            // Mark the scene changed so the upgrade persists once.
            if (_upgrade && !Application.isPlaying) { buildVersion = 1; _sceneChanged = true; }
            _upgrade = false;
        }

        // Drop the persisted UI canvas, sky and stage so the upgrade rebuilds them.
        private void DropPersisted()
        {
            foreach (var n in new[] { UiName, SkyName, "Target/Life Stage" })
            {
                var t = transform.Find(n);
                if (t) DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// Out-of-range part values are clamped to a valid topic index, which assumes at least one
        /// part exists.
        /// </summary>
        private int Part => Mathf.Clamp(part, 0, TabCount - 1);

        // -- stage (3D objects in the world) ---------------------------------------------
        private void BuildStage()
        {
            var target = transform.Find("Target");
            _stage = Node(StageName, target ? target : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("f8a5c8", 1f), 0.5f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("bfd4ff", 1f), 0.45f);
            }
            BuildConfetti();
            BuildSparks();
            var ext = T.extent;
            BuildMotes(36, new Vector3(ext.x * 1.1f, ext.y * 1.1f, 1.6f), Vector3.zero, T.mote);
            T.stage?.Invoke();
        }

        // -- per-part content hooks ----------------------------------------------------
        // Controls / info for the CURRENT topic. Each hook is null for parts that have
        // none, so a missing topic simply contributes nothing.
        private void BuildControls(Transform content)
        {
            T.controls?.Invoke(content);
            // The last child added by the hook is taken as this topic's control root, and only on
            // the first build.
            if (_ctrlRoots[Part] == null && content.childCount > 0)
                _ctrlRoots[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        private void BuildInfo(Transform content)
        {
            T.info?.Invoke(content);
            if (_panes[Part] == null && content.childCount > 0)
                _panes[Part] = content.GetChild(content.childCount - 1).gameObject;
        }

        private void OpenTab()
        {
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, LifeContent.Hints[_tab]);
            // A vertical normalized position of 1 is the top of the scroll view.
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f; // fresh topic: start at its top
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }

        private void ResetModels()
        {
            _paused = false; UpdatePauseUI(); HideFlash(); ShowTip(""); ClearConfetti(); ClearSparks();
            T.reset?.Invoke();
        }

        // The part badge mirrors the CURRENT topic.
        private void UpdateBadge()
        {
            SetText(_badge, T.badge != null ? T.badge() : PartLabels[Part]);
            RefreshGuide();
        }

        // ---- hint arrow ---------------------------------------------------
        // Points at whatever the topic's guide hook names; "none" hides it.
        private void TopicGuide()
        {
            if (T.guide != null) T.guide();
            else Hint("none");
        }

        /// <summary>
        /// Refit runs over six frames so the fit settles while the UI layout catches up after a
        /// change.
        /// </summary>
        private void RefitSoon() { _fitFrames = 6; }

        private void Update()
        {
            if (!_built) return;
            if (!Application.isPlaying) { ApplyStage(0f); return; }
            // Frame time is capped at 0.05 s so a stall does not throw animations far ahead.
            float real = Mathf.Min(Time.deltaTime, 0.05f);
            float dt = _paused ? 0f : real;        // model motion freezes behind the pause sheet
            TwinkleStars(Time.time);
            // The success flash counts down in real time.
            if (_flashT > 0f) { _flashT -= real; if (_flashT <= 0f) HideFlash(); }
            T.update?.Invoke(dt, real);
            StepSparks(dt);
            StepMotes(Time.time);                  // background motes keep drifting even when paused
            StepConfetti(real);
            StepGuide();
            HandlePointer();                       // click the active lab's model (if it has one)

            var res = new Vector2(Screen.width, Screen.height);
            // A resolution change schedules a refit, because the free area and pixels per unit
            // both depend on screen size.
            if (res != _lastScreen) { _lastScreen = res; RefitSoon(); }
            ApplyStage(real);
        }

        // After this frame's updates and layout: mirror the 3D title/result/state texts to
        // the overlays, then face the model to the camera and place the letters.
        private void LateUpdate()
        {
            if (!_built) return;
            if (Application.isPlaying)
            {
                Ch3Layout.KeepCaptions(_mid);
                Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitles();
            // The sky is moved after the stage has been placed for this frame, so it never lags a
            // frame behind.
            if (_sky && _stage) _sky.position = _stage.position; // sky rides along with the stage
            FaceCamera();
            PlaceLetters();
        }

        // Click the model of the active lab: hand the pointer position to the topic's
        // click hook. Pointer presses that begin over the UI are ignored.
        private void HandlePointer()
        {
            var pointer = Pointer.current;
            if (pointer == null || T.click == null) return;
            // Press and release must both land on the stage and not pan the camera.
            if (pointer.press.wasPressedThisFrame)
            {
                // A press that starts over the UI is remembered as not armed, so its release never
                // reaches the topic's click hook.
                _down = !OverUI();
                _downPos = pointer.position.ReadValue();
            }
            if (!pointer.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            var pos = pointer.position.ReadValue();
            // Click tolerance is 8 px at 1080 px screen height and scales with the screen.
            // Movement beyond it between press and release counts as a pan.
            float tol = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > tol * tol) return; // a pan, not a click
            T.click(pos);
        }

        // True while the pointer (or, on touch, the active finger) is over a UI graphic.
        private static bool OverUI()
        {
            var es = UnityEngine.EventSystems.EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            var ts = Touchscreen.current;
            // On touch, IsPointerOverGameObject without an id checks the mouse pointer, so the
            // primary finger is checked by its touch id.
            return ts != null && ts.primaryTouch.press.isPressed
                && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        // -- shared algorithms --------------------------------------------------------
        // Content extents of the CURRENT topic for the framing fit: the manual `extent`,
        // replaced by the measured model when auto fit has a measurement.
        private void ContentExtents(out float hw, out float hh)
        {
            var e = T.extent;
            hw = e.x; hh = e.y;
            AutoExtents(ref hw, ref hh);
        }

        // The framing fit consumes the SMOOTHED measurement, so it can never out-run the
        // glide or jump on a size change.
        private void AutoExtents(ref float hw, ref float hh)
        {
            if (!autoFit || !_view) return;
            float now = Time.realtimeSinceStartup;
            // In play mode a measurement is taken once and later updates come from AutoCentre's
            // polling; edit mode re-measures at most every half second.
            if (!_autoOk || (!Application.isPlaying && now - _autoAt > 0.5f))
            {
                _autoAt = now;                     // rate-limit re-measuring
                // A first successful measurement sets both the smoothed values and their targets,
                // so the model snaps into place instead of gliding from zero.
                if (MeasureModel(out var c, out var he)) { _autoC = _autoCT = c; _autoE = _autoET = he; _autoOk = true; }
            }
            if (!_autoOk) return;                  // empty scene: leave the manual extent in charge
            hw = _autoE.x; hh = _autoE.y;
        }

        // The framing pivot is the measured centre, smoothed the same way.
        private void AutoCentre(ref Vector3 centre)
        {
            if (!autoFit || !_autoOk) return;
            if (Application.isPlaying)
            {
                // Poll the live bounds (rate-limited) and glide toward them when they
                // moved or changed size by more than a tenth.
                float now = Time.realtimeSinceStartup;
                if (now - _autoPoll > 0.4f)
                {
                    _autoPoll = now;
                    if (MeasureModel(out var c, out var he))
                    {
                        // The tolerance scales with the larger half-extent, so small models react
                        // to small moves and large ones ignore jitter.
                        float s = Mathf.Max(_autoET.x, _autoET.y);
                        bool mc = (c - _autoCT).magnitude > s * 0.1f;
                        // A size change counts only above ten percent on either axis, so
                        // measurement noise does not restart the glide.
                        bool me = Mathf.Abs(he.x - _autoET.x) > _autoET.x * 0.1f || Mathf.Abs(he.y - _autoET.y) > _autoET.y * 0.1f;
                        // Target values are replaced only on a real move; the smoothed values then
                        // follow them below.
                        if (mc || me) { _autoCT = c; _autoET = he; }
                    }
                }
                // Frame-rate independent smoothing factor: at 60 fps k is about 0.095 per frame,
                // so roughly 63% of the gap closes in about a sixth of a second.
                float k = 1f - Mathf.Exp(-6f * Time.unscaledDeltaTime);
                // Glide only while the smoothed values still differ from the targets, so a settled
                // model stops requesting refits.
                if ((_autoC - _autoCT).sqrMagnitude > 1e-6f || (_autoE - _autoET).sqrMagnitude > 1e-6f)
                {
                    _autoC = Vector3.Lerp(_autoC, _autoCT, k);
                    _autoE = Vector2.Lerp(_autoE, _autoET, k);
                    if (_fitFrames < 1) _fitFrames = 1; // reframe for the glide's new size
                }
            }
            centre = _autoC;
        }

        // The topic's share of the view tilt.
        private float CurrentTilt() => -viewTilt * T.tilt;

        private void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;
            // In play mode the virtual camera aims at the free model area.
            if (Application.isPlaying) CenterOnModelArea();
            // Refit while a refit is pending, and always in edit mode.
            var c = Cam;
            if (c && (_fitFrames > 0 || !Application.isPlaying))
            {
                if (_fitFrames > 0) _fitFrames--;
                FitToFreeArea(c);
            }
            _view.rotation = _face * Quaternion.Euler(CurrentTilt(), 0f, 0f);
            // The 0.0001 floor keeps the scale division finite for a collapsed stage.
            float ss = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float s = _fit * stageScale;
            // The model's measured centre (smoothed) is the pivot the view turns around.
            Vector3 mc = Vector3.zero;
            AutoCentre(ref mc);
            // rotate about the measured centre, then shift the rest of the way into place
            _view.position = _stage.position + _face * (stageOffset + Vector3.up * _lift) - _view.rotation * (mc * s);
            // Dividing by the stage's lossy scale makes the view's world scale equal s whatever
            // the stage is scaled by; the 0.0001 floor in ss avoids dividing by zero.
            _view.localScale = Vector3.one * (s / ss); // undo the stage's own scale
            UpdateLights(s);
            UpdateWidths(s);
        }

        // Fit the model to the space NO UI covers.
        private void FitToFreeArea(Camera cam)
        {
            var t = cam.transform;
            Vector3 o = _stage.position;
            float dist = Mathf.Max(0.05f, Vector3.Dot(o - t.position, t.forward));

            // Face the camera square-on when its heading is level; a camera looking
            // straight up or down keeps a full 3D orientation.
            var flat = Vector3.ProjectOnPlane(t.forward, Vector3.up);
            _face = flat.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(flat.normalized, Vector3.up)
                                                : Quaternion.LookRotation(t.forward, t.up);

            var full = cam.pixelRect;
            // Default to the whole view, then narrow it to the free rectangle of the UI.
            float l = full.xMin, r = full.xMax, b = full.yMin, top = full.yMax;
            Canvas.ForceUpdateCanvases();
            if (Ch3Layout.FreeRect(_mid, out Rect free)) { l = free.xMin; r = free.xMax; b = free.yMin; top = free.yMax; }

            float W = Mathf.Max(50f, r - l);
            // The band reserves are in canvas units; scale them to screen pixels.
            float uiS = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            // The reserves are taken off the height only, plus a further 20 px; the 50 px floor
            // keeps the fit finite when the UI leaves almost no room.
            float H = Mathf.Max(50f, top - b - (bottomReserve + topReserve) * uiS - 20f);
            float tanV = cam.orthographic ? cam.orthographicSize / dist : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // Half the view height in world units at dist, divided by half the pixel height.
            // Example: dist 10, 60° field of view, 1080 px tall gives 10 * 0.577 / 540, about
            // 0.0107 world units per pixel.
            float pxPerUnit = dist * tanV / (full.height * 0.5f);   // world units per pixel at `dist`
            ContentExtents(out float hw, out float hh);
            // Scale is the smaller of the height and width ratios, so the taller or wider side of
            // the model fills its span; the 0.94 leaves a six percent margin. Example: H=600 px,
            // pxPerUnit=0.01, hh=2 gives 1.5; W=1000, hw=4 gives 1.25; _fit = 1.25 * 0.94 = 1.175.
            _fit = Mathf.Min(H * 0.5f * pxPerUnit / hh, W * 0.5f * pxPerUnit / hw) * 0.94f;
            _lift = 0f; // everything stays centred on the free rectangle
        }

        // Aim the virtual camera's composer so the model sits in the middle of the free
        // area between the top and bottom reserves.
        private void CenterOnModelArea()
        {
            if (!Ch3Layout.FreeRect(_mid, out Rect free)) return;
            var panner = GetComponent<Script.NewInputSystem.CameraPanner>();
            var cine = panner ? panner.cam : null;
            if (!cine) return;
            var comp = cine.GetComponent<Unity.Cinemachine.CinemachinePositionComposer>();
            if (!comp) return; // without the composer there is nothing to aim
            float sw = Screen.width, sh = Screen.height;
            if (sw < 1f || sh < 1f) return;
            float uiS = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float free0 = free.yMin + bottomReserve * uiS, free1 = free.yMax - topReserve * uiS;
            // If the reserves leave less than 20 px, the whole free rectangle is used instead so
            // the aim point stays inside it.
            if (free1 - free0 < 20f) { free0 = free.yMin; free1 = free.yMax; }
            // Composer screen position is an offset from the screen centre in fractions of the
            // screen, with y counted downward, hence 0.5 minus the normalized height.
            var centre = new Vector2(free.center.x / sw - 0.5f, 0.5f - (free0 + free1) * 0.5f / sh);
            var s = comp.Composition;
            // The composition is written only when it changes, so an unchanged aim point does no
            // work each frame.
            if ((s.ScreenPosition - centre).sqrMagnitude < 1e-8f) return;
            s.ScreenPosition = centre;
            comp.Composition = s;
        }

        // 3D title/result/state → their overlay mirrors.
        private void MirrorTitles()
        {
            Mirror(T.title != null ? T.title() : null, _titleLine);
            Mirror(_result3D, _resultLine);
            Mirror(T.tag != null ? T.tag() : null, _tagLine);
        }

        private static void Mirror(TextMeshPro src, TextMeshProUGUI dst)
        {
            if (!dst) return;
            if (!src) { if (dst.gameObject.activeSelf) dst.gameObject.SetActive(false); return; }
            // The 3D source is hidden whenever a mirror exists, so the text is shown only by its
            // overlay.
            if (src.gameObject.activeSelf) src.gameObject.SetActive(false); // never a duplicate
            bool on = !string.IsNullOrEmpty(src.text);
            // Toggling, text and colour are written only when they differ, which avoids dirtying
            // layout and the text mesh each frame.
            if (dst.gameObject.activeSelf != on) dst.gameObject.SetActive(on); // empty text = nothing shown
            if (dst.text != src.text) dst.text = src.text;
            if (dst.color != src.color) dst.color = src.color;
        }

        private Vector2 ToScreen(Vector3 world)
        {
            var c = Cam;
            if (!c) return new Vector2(-9999, -9999);
            Vector3 sp = c.WorldToScreenPoint(world);
            // A point behind the camera has a negative z, so it returns the same off-screen
            // sentinel as a missing camera.
            if (sp.z < 0f) return new Vector2(-9999, -9999);
            return new Vector2(sp.x, sp.y);
        }

    }
}
