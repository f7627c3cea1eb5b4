/*
 * Builds, runs and tears down the EnergyUseLab scene component, and supplies the small UI widget
 * builders it uses. A static hook scans every loaded scene and attaches the component to matching
 * part objects. On enable, the component syncs its part index, rebuilds the stage and UI if any
 * key object is missing, and opens the tab for that part. Update then drives the per-part
 * simulation with a clamped, pausable time step and keeps a shared `_fitFrames` counter.
 * ApplyStage reads that counter to refit and rescale the 3D view into the screen area the UI
 * leaves free. Widget builders style their objects only while `_fresh` is set, but they wire
 * listeners and return references on every call.
 */
using System;
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry.Ch3;
using Script.NewInputSystem;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using ParticleSystem = UnityEngine.ParticleSystem;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab : MonoBehaviour
    {
        /// <summary>
        /// Builds a standard Slider hierarchy: background, fill area with fill, and handle slide
        /// area with handle. `_fresh` is read again after each UiRect/Get call, so each block's
        /// styling follows the state left by the object it just made.
        /// </summary>
        private Slider MakeSlider(Transform parent, string objName, float min, float max,
                                        Color fill, UnityAction<float> onChange)
        {
            RectTransform s = UiRect(objName, parent);
            // The flag is saved right after the root is created, so the Slider settings at the end
            // follow the root's state rather than whatever later child calls leave in `_fresh`.
            bool fresh = _fresh;
            if (fresh) { LayoutElement le = Get<LayoutElement>(s.gameObject); le.minHeight = le.preferredHeight = 40f; }
            RectTransform bg = UiRect("Background", s);
            bool h = _fresh;
            Image bgI = Get<Image>(bg.gameObject);
            if (h)
            {
                bg.anchorMin = new Vector2(0, .5f); bg.anchorMax = new Vector2(1, .5f); bg.pivot = new Vector2(.5f, .5f);
                bg.sizeDelta = new Vector2(0, 12f); bg.anchoredPosition = Vector2.zero;
                bgI.sprite = Round; bgI.type = Image.Type.Sliced; bgI.pixelsPerUnitMultiplier = 16f / 3f;
                bgI.color = new Color(1, 1, 1, .12f);
            }
            RectTransform area = UiRect("Fill Area", s);
            if (_fresh)
            { area.anchorMin = new Vector2(0, .5f); area.anchorMax = new Vector2(1, .5f); area.pivot = new Vector2(.5f, .5f);
              // The fill area is inset 14 px in width and shifted 7 px left, so the fill's right
              // edge lines up with the handle's centre inside the 14 px padded slide area.
              area.sizeDelta = new Vector2(-14f, 12f); area.anchoredPosition = new Vector2(-7f, 0f); }
            RectTransform fillR = UiRect("Fill", area);
            bool j = _fresh;
            Image fillI = Get<Image>(fillR.gameObject);
            if (j)
            {
                fillR.sizeDelta = new Vector2(14f, 0f);
                fillI.sprite = Round; fillI.type = Image.Type.Sliced; fillI.pixelsPerUnitMultiplier = 16f / 3f;
                fillI.color = fill; fillI.raycastTarget = false;
            }
            RectTransform slide = UiRect("Handle Slide Area", s);
            if (_fresh) Stretch(slide, 14f, 0f, 14f, 0f);
            RectTransform hs = UiRect("Handle", slide);
            bool k = _fresh;
            Image hi = Get<Image>(hs.gameObject);
            if (k)
            {
                hs.sizeDelta = new Vector2(28f, 0f);
                hi.sprite = Round; hi.color = Color.white;
                Shadow sh = hi.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop; sh.effectDistance = new Vector2(0f, -2f);
            }
            // The stroke outline is in the fill colour, so the handle is tinted to match its bar.
            if (k) StrokeChild(hs, fill, 14f);
            Slider sl = Get<Slider>(s.gameObject);
            if (fresh)
            {
                sl.fillRect = fillR; sl.handleRect = hs; sl.targetGraphic = hi;
                sl.direction = Slider.Direction.LeftToRight;
                sl.minValue = min; sl.maxValue = max; sl.wholeNumbers = true;
                sl.navigation = new Navigation { mode = Navigation.Mode.None };  // arrow keys belong to the camera
            }
            // The listener is added whether or not the slider was just created, so the caller's
            // callback is always connected to the returned slider.
            sl.onValueChanged.AddListener(onChange);
            return sl;
        }

        /// <summary>
        /// Stacks mass number over atomic number in a right-aligned column beside the symbol. The
        /// column spacing is negative, -12% of `size`, which pulls the two small numbers together;
        /// for example, size 50 gives -6 spacing and 21-point numbers.
        /// </summary>
        private Notation MakeNotation(Transform parent, float size)
        {
            RectTransform row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            RectTransform col = VBox(row, -size * .12f, "Numbers");
            if (_fresh) col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            TextMeshProUGUI a = Txt(col, "1", size * .42f, CAccent, FontStyles.Bold,
                                   TextAlignmentOptions.MidlineRight, "Mass Number");
            TextMeshProUGUI z = Txt(col, "1", size * .42f, CProton, FontStyles.Bold,
                                   TextAlignmentOptions.MidlineRight, "Atomic Number");
            TextMeshProUGUI sym = Txt(row, "H", size, Color.white, FontStyles.Bold,
                                     TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh)
            {
                a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f;
                a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// Null-safe on the holder and on each text, so a partly built notation still updates. Note
        /// that the argument order is z, then a.
        /// </summary>
        private static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        /// <summary>
        /// Makes a translucent rounded row with a muted label over a bold value. Only the value
        /// text is handed back, so callers update the value and never the label.
        /// </summary>
        private Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform row = UiRect("Fact", parent);
            bool h = _fresh;
            Image rowI = Get<Image>(row.gameObject);
            if (h)
            {
                rowI.sprite = Round; rowI.type = Image.Type.Sliced; rowI.pixelsPerUnitMultiplier = 3.2f;
                rowI.color = new Color(1f, 1f, 1f, 0.05f);
                rowI.raycastTarget = false;
                VLayout(row, 2f, new RectOffset(10, 8, 8, 8)).childAlignment = TextAnchor.UpperLeft;
                Flex(row.gameObject);
            }
            // Unlike the styling above, the stroke child is requested on every call, not just on
            // fresh rows.
            StrokeChild(row, CRim, 10f);
            TextMeshProUGUI l = Txt(row, label, 14f, CMuted, FontStyles.Normal,
                                   TextAlignmentOptions.TopLeft, "Label");
            // Label spacing is also reapplied during an upgrade build, so rows that survive from
            // an older build get the new spacing.
            if (_fresh || _upgrade) l.lineSpacing = 6f;
            // Text is reassigned even on an existing row, so the label always matches the `label`
            // argument.
            l.text = P(label);
            TextMeshProUGUI v = Txt(row, "", size, c, FontStyles.Bold,
                                   TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = v };
        }

        /// <summary>
        /// Creates `count` unlabelled pills in a wrapping flow. Each pill reports its own index to
        /// `click`.
        /// </summary>
        private List<Pill> PillFlow(Transform parent, string objName, int count, int style,
                                          float size, Action<int> click)
        {
            RectTransform f = Flow(parent, 7f, 7f, objName);
            List<Pill> list = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // A per-iteration copy is needed because the lambda would otherwise capture the
                // shared loop variable and every pill would report `count`.
                int idx = i;
                list.Add(MakePill(f, "", style, () => { click(idx); }, size));
            }
            return list;
        }

        private TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold,
                                    TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        private RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            RectTransform c = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(c, "", 18f, CInk, "Note");
            return c;
        }

        /// <summary>
        /// Formats with at most four decimals and drops trailing zeros, always with a dot separator
        /// whatever the machine's culture. For example, 1.5 gives "1.5", 2.0 gives "2" and 0.00004
        /// gives "0".
        /// </summary>
        private static string Pct(double v)
        {
            return v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string[] PartLabels
        {
            get { return UseContent.PartLabels; }
        }

        /// <summary>
        /// Runs once after the first scene loads. It also scans scenes that are already open,
        /// because `sceneLoaded` fires only for later loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            // Unsubscribing first keeps the handler registered only once if the hook runs again.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++)
                Attach(SceneManager.GetSceneAt(i));
        }

        /// <summary>
        /// Returns -1 for a null transform, one with no "Target" child, or one whose trimmed name
        /// is not in `PartObjects`; otherwise it returns the name's index.
        /// </summary>
        public static int PartOf(Transform t)
        {
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Attach(scene);
        }

        /// <summary>
        /// Walks every transform in the scene, including inactive ones, and adds the component
        /// where a part matches. Objects that already have the component are skipped, so repeated
        /// scans add no duplicates.
        /// </summary>
        private static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    if (p >= 0 && !t.GetComponent<EnergyUseLab>())
                        t.gameObject.AddComponent<EnergyUseLab>().part = p;
                }
            }
        }

        private Camera Cam
        {
            get
            {
                // Camera.main is fetched again whenever the cached camera is destroyed or
                // disabled, so a camera switch is picked up.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        private void Awake()
        {
            // Only in play mode does the panner switch to orbiting about the screen centre.
            if (!Application.isPlaying) return;
            CameraPanner pan = GetComponent<CameraPanner>();
            if (pan && orbitAroundTarget) pan.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }

        /// <summary>
        /// The order matters: the part index must be set before building, because BuildStage and
        /// BuildControls branch on Part, and OpenTab needs the built UI.
        /// </summary>
        private void OnEnable()
        {
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        private void SyncPart()
        {
            int p = PartOf(transform);
            // The serialized `part` is overridden only when the object's own name identifies a
            // part; otherwise the inspector value stays.
            if (p >= 0) part = p;
        }

        /// <summary>
        /// Edit-mode counterpart of OnEnable. It bails out in play mode, or if the component has
        /// been destroyed or disabled before it runs.
        /// </summary>
        private void DeferredEnable()
        {
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        private void OnDisable()
        {
            // Transient flash and result overlays are hidden only when the UI exists and the game
            // is playing.
            if (!_uiRoot || !Application.isPlaying) return;
            HideFlash();
            HideResult();
        }

        private void OnDestroy()
        {
            // Tears down every object this component created and marks it unbuilt, so a later
            // EnsureBuilt starts over.
            foreach (Object o in _owned)
                if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        private static void Zap(Object o)
        {
            if (!o) return;
            // Object.Destroy is deferred to the end of the frame and is not allowed in edit mode,
            // hence DestroyImmediate there.
            if (Application.isPlaying) { Object.Destroy(o); return; }
            Object.DestroyImmediate(o);
        }

        /// <summary>
        /// A font already assigned is kept. Otherwise every loaded TMP font asset is searched,
        /// including assets not referenced by the scene, and the first whose name contains the
        /// substring is used.
        /// </summary>
        private void ResolveFont()
        {
            if (banglaFont) return;
            foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }
            }
        }

        private void ClearBuilt()
        {
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                // Only generated children carrying the DontSave flag are destroyed; the part's own
                // scene children stay.
                if (t && t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                    Zap(t.gameObject);
            }
            foreach (Object o in _owned)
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
            _actions.Clear();
            _result3D = null;
            _title3D = null;
            _puffs.Clear();
            ClearCeRefs();
            ClearEpRefs();
            ClearFuRefs();
            ClearAgRefs();
            ClearRealRefs();
            ClearGuideRefs();
            // Clears the four per-part slots, one for each value Part can take.
            for (int i = 0; i < 4; i++)
            {
                _ctrlRoots[i] = null;
                _panes[i] = null;
            }
        }

        private void EnsureBuilt()
        {
            // A rebuild happens only when never built or when the stage, view or UI root has been
            // destroyed, for example by a scene reload.
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // Objects built before version 1 are deleted and rebuilt. In edit mode the version is
            // then raised and the scene flagged as changed, so this happens only once.
            _upgrade = buildVersion < 1;
            if (_upgrade) DropPersisted();
            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            _built = true;
            if (_upgrade && !Application.isPlaying)
            {
                buildVersion = 1;
                _sceneChanged = true;
            }
            // The upgrade flag stays true only while the build runs, because widget builders such
            // as MakeFact read it during that time.
            _upgrade = false;
        }

        private void DropPersisted()
        {
            foreach (string path in new[] { UiName, SkyName, "Target/Use Stage" })
            {
                Transform t = transform.Find(path);
                if (t) Object.DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// Clamps the serialized index to 0..3, so out-of-range values fall to the nearest part: 7
        /// becomes 3 and -2 becomes 0.
        /// </summary>
        private int Part
        {
            get { return Mathf.Clamp(part, 0, 3); }
        }

        private void BuildStage()
        {
            Transform target = transform.Find("Target");
            // The stage hangs under "Target" when it exists, so it moves with that object; the sky
            // hangs from the root and is moved to the stage position every LateUpdate.
            _stage = Node(StageName, target ? target : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("c4b5fd", 1f), 0.55f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8c2", 1f), 0.4f);
            }
            BuildConfetti();
            BuildSparks();
            BuildPuffs(_view, 140);
            switch (Part)
            {
                case 0:
                    BuildMotes(30, new Vector3(4.4f, 3.2f, 1.6f), Vector3.zero, Hex("f8a5c8", 1f));
                    BuildCeStage();
                    break;
                case 1:
                    BuildMotes(30, new Vector3(4.6f, 3f, 1.6f), Vector3.zero, Hex("ffe066", 1f));
                    BuildEpStage();
                    break;
                case 2:
                    BuildMotes(30, new Vector3(4.6f, 3f, 1.6f), Vector3.zero, Hex("ffc9a8", 1f));
                    BuildFuStage();
                    break;
                default:
                    BuildMotes(30, new Vector3(4.4f, 3f, 1.6f), Vector3.zero, Hex("b2f2bb", 1f));
                    BuildAgStage();
                    break;
            }
            // Every Dress step runs whichever part is selected.
            DressCell();
            DressEngine();
            DressPhoto();
            DressFuel();
            DressAcid();
            DressGreen();
            _title3D = Label(_view, "", CLabel, 4.4f, "Title Label", false);
            // The 3D title stays hidden; MirrorTitle copies its text and colour into the UI title
            // line.
            _title3D.gameObject.SetActive(false);
        }

        private void SetTitle(string s, Color c)
        {
            SetLabel(_title3D, s, c);
        }

        private void BuildControls(Transform content)
        {
            BuildGuideCard(content);
            switch (Part)
            {
                case 0: BuildCeControls(content); return;
                case 1: BuildEpControls(content); return;
                case 2: BuildFuControls(content); return;
                default: BuildAgControls(content); return;
            }
        }

        private void BuildInfo(Transform content)
        {
            switch (Part)
            {
                case 0: BuildCeInfo(content); return;
                case 1: BuildEpInfo(content); return;
                case 2: BuildFuInfo(content); return;
                default: BuildAgInfo(content); return;
            }
        }

        /// <summary>
        /// `_tab` is set before ResetModels and UpdateBadge, which read it. RefitSoon comes before
        /// ApplyStage(0f) so the view is fitted and placed in the same call.
        /// </summary>
        private void OpenTab()
        {
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, UseContent.Hints[_tab]);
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
                case 0: ResetCe(); return;
                case 1: ResetEp(); return;
                case 2: ResetFu(); return;
                default: ResetAg(); return;
            }
        }

        private void UpdateBadge()
        {
            string s;
            switch (_tab)
            {
                case 0: s = CeBadge(); break;
                case 1: s = EpBadge(); break;
                case 2: s = FuBadge(); break;
                default: s = AgBadge(); break;
            }
            SetText(_badge, s);
        }

        /// <summary>
        /// Requests six frames of refitting, which gives the UI layout time to settle after a
        /// change before the last fit is kept.
        /// </summary>
        private void RefitSoon()
        {
            _fitFrames = 6;
        }

        /// <summary>
        /// Stores the model's half-width and half-height; FitToFreeArea divides by them to fit the
        /// content to the free screen area.
        /// </summary>
        private void SetExtents(float hw, float hh)
        {
            _hw = hw;
            _hh = hh;
            RefitSoon();
        }

        private void Update()
        {
            if (!_built) return;
            // In edit mode the component only keeps the view fitted; nothing is simulated.
            if (!Application.isPlaying) { ApplyStage(0f); return; }
            // Frame time is capped at 0.05 s, so a 0.2 s hitch advances the models by just 0.05 s.
            float rawDt = Mathf.Min(Time.deltaTime, 0.05f);
            float dt = _paused ? 0f : rawDt;
            TwinkleStars(Time.time);
            if (_flashT > 0f)
            {
                // Overlay timers use the unpaused time, so flashes and results still expire while
                // the simulation is paused.
                _flashT -= rawDt;
                if (_flashT <= 0f) HideFlash();
            }
            if (_resultT > 0f)
            {
                _resultT -= rawDt;
                if (_resultT <= 0f) HideResult();
            }
            _clock += dt;
            switch (_tab)
            {
                case 0: UpdateCe(dt); break;
                case 1: UpdateEp(dt); break;
                case 2: UpdateFu(dt); break;
                default: UpdateAg(dt); break;
            }
            StepGuide();
            StepSparks(dt);
            StepMotes(Time.time);
            StepConfetti(rawDt);
            StepPuffs(dt);
            RealUpdate(dt);
            HandlePointer();
            Vector2 screen = new Vector2(Screen.width, Screen.height);
            // A screen resize restarts the refit window.
            if (screen != _lastScreen)
            {
                _lastScreen = screen;
                RefitSoon();
            }
            ApplyStage(rawDt);
        }

        /// <summary>
        /// Layout clamping, sky following, camera facing and letter placement run after every
        /// Update has moved things, so they use this frame's final positions.
        /// </summary>
        private void LateUpdate()
        {
            if (!_built) return;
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

        /// <summary>
        /// A click counts only if the press began off the UI and the release lands within a slop of
        /// the press point. The slop is 8 px at 1080 screen height and scales with height, so it is
        /// 16 px at 2160; squared distances avoid a square root. Only tab 0 reacts to clicks.
        /// </summary>
        private void HandlePointer()
        {
            Pointer p = Pointer.current;
            if (p == null) return;
            if (p.press.wasPressedThisFrame)
            {
                _down = !OverUI();
                _downPos = p.position.ReadValue();
            }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            Vector2 pos = p.position.ReadValue();
            float slop = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > slop * slop) return;
            if (_tab == 0) CeClick(pos);
        }

        /// <summary>
        /// Returns the index of the active transform whose screen position is nearest to `pos`,
        /// within a 46 px radius at 1080 height, or -1 if none is that close. Objects behind the
        /// camera map to (-9999, -9999) and so are never chosen.
        /// </summary>
        private int Pick(Vector2 pos, IList<Transform> list)
        {
            int best = -1;
            float bestDist = 46f * Screen.height / 1080f;
            for (int i = 0; i < list.Count; i++)
            {
                Transform t = list[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                float d = (ToScreen(t.position) - pos).magnitude;
                if (d < bestDist)
                {
                    bestDist = d;
                    best = i;
                }
            }
            return best;
        }

        private static bool OverUI()
        {
            EventSystem es = EventSystem.current;
            if (!es) return false;
            // The parameterless check covers the mouse. A held primary touch is also tested by its
            // own touch id.
            if (es.IsPointerOverGameObject()) return true;
            Touchscreen ts = Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed
                   && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        private void ContentExtents(out float hw, out float hh)
        {
            hw = _hw;
            hh = _hh;
        }

        /// <summary>
        /// The view is refitted every call in edit mode, but in play only while `_fitFrames`
        /// remains. The local scale divides out the stage's world scale so the world scale equals
        /// `_fit` × `stageScale`. For example, `_fit` 0.5, `stageScale` 2 and stage lossy scale 4
        /// give a local scale of 0.25 and a world scale of 1.
        /// </summary>
        private void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;
            if (Application.isPlaying) CenterOnModelArea();
            Camera cam = Cam;
            if (cam && (_fitFrames > 0 || !Application.isPlaying))
            {
                if (_fitFrames > 0) _fitFrames--;
                FitToFreeArea(cam);
            }
            _view.rotation = _face;
            _view.position = _stage.position + _face * stageOffset;
            float parentScale = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float scale = _fit * stageScale;
            _view.localScale = Vector3.one * (scale / parentScale);
            UpdateLights(scale);
            UpdateWidths(scale);
            StepFxLights(scale);
        }

        /// <summary>
        /// The view is turned to face the camera's flattened forward direction, so it only yaws;
        /// the raw forward is used when the camera looks straight up or down.
        /// </summary>
        private void FitToFreeArea(Camera cam)
        {
            Transform ct = cam.transform;
            Vector3 center = _stage.position;
            float depth = Mathf.Max(0.05f, Vector3.Dot(center - ct.position, ct.forward));
            Vector3 flat = Vector3.ProjectOnPlane(ct.forward, Vector3.up);
            _face = flat.sqrMagnitude > 0.0001f
                ? Quaternion.LookRotation(flat.normalized, Vector3.up)
                : Quaternion.LookRotation(ct.forward, ct.up);
            Rect px = cam.pixelRect;
            float xMin = px.xMin, xMax = px.xMax, yMin = px.yMin, yMax = px.yMax;
            // Canvases are refreshed before reading the free rectangle so it reflects this frame's
            // layout; the full camera rect is the fallback.
            Canvas.ForceUpdateCanvases();
            Rect free;
            if (Ch3Layout.FreeRect(_mid, out free))
            {
                xMin = free.xMin; xMax = free.xMax; yMin = free.yMin; yMax = free.yMax;
            }
            float width = Mathf.Max(50f, xMax - xMin);
            float uiScale = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float bottom = bottomReserve * uiScale;
            float top = topReserve * uiScale;
            // Height drops the bottom and top reserves, scaled by the UI scale, plus a 20 px
            // margin; both sizes are floored at 50 px.
            float height = Mathf.Max(50f, yMax - yMin - bottom - top - 20f);
            // For an orthographic camera, `depth` × `halfTan` becomes `orthographicSize`; for
            // perspective it is the half-height visible at that depth.
            float halfTan = cam.orthographic ? cam.orthographicSize / depth : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float worldPerPixel = depth * halfTan / (px.height * 0.5f);
            float hw, hh;
            ContentExtents(out hw, out hh);
            // For example, a 60° FOV at depth 10 shows about 5.77 world units of half-height; on a
            // 1080 px view that is about 0.0107 units per pixel. With a free area of 1000×800 px
            // and extents hw 3, hh 2, the candidates are about 1.78 and 2.14; the smaller, 1.78,
            // times 0.94 gives a fit of about 1.67.
            _fit = Mathf.Min(height * 0.5f * worldPerPixel / hh, width * 0.5f * worldPerPixel / hw) * 0.94f;
        }

        private void MirrorTitle()
        {
            if (!_title3D || !_titleLine) return;
            if (_title3D.gameObject.activeSelf) _title3D.gameObject.SetActive(false);
            // Values are copied only when they differ, which avoids dirtying the text mesh every
            // frame.
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        /// <summary>
        /// Moves the Cinemachine composer's screen position to the centre of the free rect, less
        /// the reserves. The x value is cx/sw − 0.5 and the y value is 0.5 − mid/sh. For example, a
        /// centre x of 1200 on a 1920 px width gives 0.125, and a 100–900 band on 1080 px gives
        /// about 0.037.
        /// </summary>
        private void CenterOnModelArea()
        {
            Rect free;
            if (!Ch3Layout.FreeRect(_mid, out free)) return;
            if (!_pan) _pan = GetComponent<CameraPanner>();
            CinemachineCamera vcam = _pan ? _pan.cam : null;
            if (!vcam) return;
            // The cached composer is looked up again whenever the panner's camera changes.
            if (!_composer || _composer.gameObject != vcam.gameObject)
                _composer = vcam.GetComponent<CinemachinePositionComposer>();
            CinemachinePositionComposer composer = _composer;
            if (!composer) return;
            float sw = Screen.width;
            float sh = Screen.height;
            if (sw < 1f || sh < 1f) return;
            float uiScale = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float lo = free.yMin + bottomReserve * uiScale;
            float hi = free.yMax - topReserve * uiScale;
            // When the reserves leave a band under 20 px, the whole free rect is used.
            if (hi - lo < 20f)
            {
                lo = free.yMin;
                hi = free.yMax;
            }
            Vector2 target = new Vector2(free.center.x / sw - 0.5f, 0.5f - (lo + hi) * 0.5f / sh);
            ScreenComposerSettings comp = composer.Composition;
            // Tiny changes are skipped, so the composition is not reassigned every frame.
            if ((comp.ScreenPosition - target).sqrMagnitude < 1e-8f) return;
            comp.ScreenPosition = target;
            composer.Composition = comp;
        }

        private Vector2 ToScreen(Vector3 world)
        {
            Camera cam = Cam;
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 sp = cam.WorldToScreenPoint(world);
            // A negative z means the point is behind the camera, so it is sent far off-screen
            // instead of being projected.
            if (sp.z < 0f) return new Vector2(-9999f, -9999f);
            return new Vector2(sp.x, sp.y);
        }
    }
}
