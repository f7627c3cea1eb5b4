/*
 * Builds and runs one chapter lab on any object whose trimmed name is listed in PartObjects and
 * which has a "Target" child. A static hook adds the component to such objects in every loaded
 * scene. On enable it syncs the part index, builds the 3D stage and the UI once, and then opens
 * the tab. The clamped Part value (0 to 8) picks one of nine recipe sets for stage, controls,
 * info, reset, per-frame update and badge. Update advances timers and the chosen simulation, and
 * ApplyStage places and scales the view. In the UI helpers, layout and styling are applied only
 * while _fresh is set, while listeners, texts and returned references are set on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab
    {
        /// <summary>
        /// Builds a Background, Fill Area/Fill and Handle Slide Area/Handle hierarchy under one
        /// root and returns its Slider. Because wholeNumbers is on, onChange only ever receives
        /// whole-valued floats between min and max. The listener is added even when _fresh is off.
        /// </summary>
        private Slider MakeSlider(Transform parent, string objName,
            float min, float max, Color fill, UnityAction<float> onChange)
        {
            var root = UiRect(objName, parent);
            // Fixes the row height at 40 units so a parent layout group gives every slider the
            // same height.
            if (_fresh) { var le = Get<LayoutElement>(root.gameObject); le.minHeight = le.preferredHeight = 40f; }

            var bgRt = UiRect("Background", root);
            var bg = Get<Image>(bgRt.gameObject);
            if (_fresh)
            {
                // Horizontally stretched, vertically centred 12-unit band: the track the fill and
                // handle run along.
                bgRt.anchorMin = new Vector2(0f, 0.5f);
                bgRt.anchorMax = new Vector2(1f, 0.5f);
                bgRt.pivot = new Vector2(0.5f, 0.5f);
                bgRt.sizeDelta = new Vector2(0f, 12f);
                bgRt.anchoredPosition = Vector2.zero;
                bg.sprite = Round; bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 16f / 3f;
                bg.color = new Color(1f, 1f, 1f, 0.12f);
            }

            var fillArea = UiRect("Fill Area", root);
            if (_fresh)
            {
                fillArea.anchorMin = new Vector2(0f, 0.5f);
                fillArea.anchorMax = new Vector2(1f, 0.5f);
                fillArea.pivot = new Vector2(0.5f, 0.5f);
                // With full-width anchors and a centred pivot, the area's width is W-14 and its
                // centre is shifted 7 left. For W = 300 it spans 0 to 286, so it starts at the
                // left edge and stops 14 short of the right.
                fillArea.sizeDelta = new Vector2(-14f, 12f);
                fillArea.anchoredPosition = new Vector2(-7f, 0f);
            }
            var fillRt = UiRect("Fill", fillArea);
            var fi = Get<Image>(fillRt.gameObject);
            if (_fresh)
            {
                // Slider sizes the fill by its anchors, and this extra 14 is added on top. The
                // fill is 14 wide at the minimum value and reaches 286+14 = 300, the full track,
                // at the maximum.
                fillRt.sizeDelta = new Vector2(14f, 0f);
                fi.sprite = Round; fi.type = Image.Type.Sliced;
                fi.pixelsPerUnitMultiplier = 16f / 3f;
                fi.color = fill;
                fi.raycastTarget = false;
            }

            var handleArea = UiRect("Handle Slide Area", root);
            // The insets of 14 are half of the 28-unit handle set below, so the handle's edges
            // stay inside the track at both ends of its travel.
            if (_fresh) Stretch(handleArea, 14f, 0f, 14f, 0f);
            var handleRt = UiRect("Handle", handleArea);
            var hi = Get<Image>(handleRt.gameObject);
            if (_fresh)
            {
                handleRt.sizeDelta = new Vector2(28f, 0f);
                hi.sprite = Round;
                hi.color = Color.white;
                var sh = hi.gameObject.AddComponent<Shadow>();
                // A drop shadow 2 units below the handle; CDrop supplies its colour.
                sh.effectColor = CDrop; sh.effectDistance = new Vector2(0f, -2f);
            }
            // Outlines the handle in the fill colour, so each slider's handle matches its own
            // fill.
            if (_fresh) StrokeChild(handleRt, fill, 14f);

            var slider = Get<Slider>(root.gameObject);
            if (_fresh)
            {
                slider.fillRect = fillRt;
                slider.handleRect = handleRt;
                slider.targetGraphic = hi;
                slider.direction = Slider.Direction.LeftToRight;
                slider.minValue = min;
                slider.maxValue = max;
                slider.wholeNumbers = true;
                // With navigation off, arrow keys or a gamepad cannot move focus onto the slider
                // and change its value by accident.
                slider.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        /// <summary>
        /// Lays out nuclide notation: a right-aligned column with the mass number above the atomic
        /// number, to the left of the element symbol. The numbers are 42% of size and the column
        /// spacing is -12% of size, pulling the two lines together. For size 60 the numbers are
        /// 25.2 and the spacing is -7.2. The placeholders show hydrogen-1 until SetNotation is
        /// called.
        /// </summary>
        private Notation MakeNotation(Transform parent, float size)
        {
            var row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            var nums = VBox(row, -size * 0.12f, "Numbers");
            if (_fresh)
                nums.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            var a = Txt(nums, "1", size * 0.42f, CAccent, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Mass Number");
            var z = Txt(nums, "1", size * 0.42f, CProton, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Atomic Number");
            var sym = Txt(row, "H", size, Color.white, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh)
            {
                // Zero line spacing and no wrapping keep each text to one tight line, so the
                // stacked numbers line up with the symbol's height.
                a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f;
                a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// The argument order is atomic number, then mass number, then symbol. A null Notation, or
        /// any destroyed text inside it, is skipped rather than written to.
        /// </summary>
        private static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        /// <summary>
        /// Builds a faint rounded card with a small muted label over a bold value, and returns only
        /// the value text for callers to fill in later. The card flexes to share its row with
        /// sibling cards.
        /// </summary>
        private Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            var card = UiRect("Fact", parent);
            var image = Get<Image>(card.gameObject);
            if (_fresh)
            {
                image.sprite = Round; image.type = Image.Type.Sliced;
                image.pixelsPerUnitMultiplier = 16f / 5f;
                image.color = new Color(1f, 1f, 1f, 0.05f);
                image.raycastTarget = false;
                var v = VLayout(card, 2f, new RectOffset(10, 8, 8, 8));
                v.childAlignment = TextAnchor.UpperLeft;
                Flex(card.gameObject, 1f);
            }
            // Unlike the styling above, the outline is added on every call, including rebuilds
            // where _fresh is off.
            StrokeChild(card, CRim, 10f);
            var l = Txt(card, label, 14f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, "Label");
            // The label spacing is also applied on an upgrade build, so older saved cards pick up
            // the current spacing.
            if (_fresh || _upgrade) l.lineSpacing = 6f;
            // The label is reassigned on every call, so a reused card shows the label passed in
            // now.
            l.text = P(label);
            var g = Txt(card, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { g.lineSpacing = 0f; g.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = g };
        }

        /// <summary>
        /// Creates count empty-labelled pills in a wrapping row, 7 units apart each way. Each
        /// pill's click reports its own index to click.
        /// </summary>
        private List<Pill> PillFlow(Transform parent, string objName, int count, int style,
            float size, Action<int> click)
        {
            var row = Flow(parent, 7f, 7f, objName);
            var list = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // The C# for-loop variable is shared across iterations, so without this copy every
                // lambda would report count instead of its own index.
                int idx = i;
                list.Add(MakePill(row, "", style, () => click(idx), size));
            }
            return list;
        }

        private TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            var t = Txt(parent, s, size, c, FontStyles.Bold,
                TextAlignmentOptions.TopLeft, objName);
            // Line spacing of 4 is set on new text only; existing text keeps its spacing.
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        private RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            // A soft accent card with 14/14/12/14 padding. Its note text is handed back through
            // the out parameter so callers can update it later.
            var card = Card(parent, "Note Card", CAccentSoft, 12f,
                new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        private static string Pct(double v)
        {
            // Up to four decimals, trailing zeros dropped, and always a dot as the separator: 12.5
            // gives "12.5", 0.123456 gives "0.1235", 3.0 gives "3".
            return v.ToString("0.####", CultureInfo.InvariantCulture);
        }

        // ============================================================ LABEL API

        public static string[] PartLabels { get { return TableContent.PartLabels; } }

        // ============================================================ SCENE MARKERS

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            // Removing before adding keeps the handler subscribed once, even if this hook runs
            // more than once.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            // sceneLoaded only fires for later loads, so scenes that are already open are scanned
            // here directly.
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        public static int PartOf(Transform t)
        {
            // The transform qualifies only if it has a "Target" child. Its trimmed name, so " X "
            // matches "X", is then looked up in PartObjects. A null transform, a missing Target or
            // an unlisted name gives -1.
            return t && t.Find("Target") ? Array.IndexOf(PartObjects, t.name.Trim()) : -1;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Attach(scene); }

        private static void Attach(Scene scene)
        {
            // Scenes that are not yet loaded are skipped; they are handled when sceneLoaded fires
            // for them.
            if (!scene.isLoaded) return;
            foreach (var root in scene.GetRootGameObjects())
                foreach (var t in root.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    // Inactive objects are included in the scan, and an object that already has
                    // the component is left alone, so running Attach again adds no duplicates.
                    if (p >= 0 && !t.GetComponent<TableLab>()) t.gameObject.AddComponent<TableLab>().part = p;
                }
        }

        // ============================================================ CAMERA

        private Camera Cam
        {
            get
            {
                // The camera is looked up again whenever the cached one is destroyed or disabled.
                // The result can still be null if no main camera exists.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        // ============================================================ LIFECYCLE

        private void Awake()
        {
            if (!Application.isPlaying) return;
            var rig = GetComponent<Script.NewInputSystem.CameraPanner>();
            // Only applies when a CameraPanner sits on the same object and orbitAroundTarget is
            // set; it then rotates around the screen centre.
            if (rig && orbitAroundTarget) rig.rotateAround = Script.NewInputSystem.CameraPanner.RotationPivot.ScreenCenter;
        }

        private void OnEnable()
        {
            // The part must be synced first, because EnsureBuilt chooses its recipes by Part and
            // OpenTab needs the built objects.
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        private void SyncPart()
        {
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }

        private void DeferredEnable()
        {
            // Runs only in edit mode on a live, active component; a destroyed component fails the
            // this check and does nothing.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }


        private void OnDisable()
        {
            // Nothing to hide if the UI was never built, or outside play mode.
            if (!_uiRoot || !Application.isPlaying) return;
            HideFlash();
            HideResult();
        }

        private void OnDestroy()
        {
            // Destroys the owned objects and clears _built, so a later EnsureBuilt does a full
            // rebuild instead of returning early.
            foreach (var o in _owned) if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        private static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            // Destroy is deferred and is not allowed in edit mode, so edit-mode removal uses
            // DestroyImmediate.
            if (Application.isPlaying) Destroy(o);
            else DestroyImmediate(o);
        }

        private void ResolveFont()
        {
            // A font that is already assigned is kept; otherwise the first loaded TMP font whose
            // name contains the fixed substring is used.
            if (banglaFont) return;
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }
        }

        private void ClearBuilt()
        {
            // Destroys every descendant flagged with any DontSave bit, leaving the component's own
            // transform, and then the owned objects. The caches are cleared afterwards so nothing
            // points at destroyed objects.
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t && t != transform && (t.gameObject.hideFlags & (HideFlags.DontSave)) != 0)
                    Zap(t.gameObject);
            foreach (var o in _owned) if (o) Zap(o);
            _owned.Clear();
            ClearRoomRefs();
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
            ClearCellRefs();
            ClearHsRefs();
            ClearTbRefs();
            ClearCfRefs();
            ClearPpRefs();
            ClearGrRefs();
            ClearLbRefs();
            ClearFlRefs();
            ClearFoRefs();
            ClearDtRefs();
            ClearTileRefs();
            ClearRealRefs();
            ClearGuideRefs();
            // Nine slots, one per part index 0 to 8.
            for (int i = 0; i < 9; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
        }

        private void EnsureBuilt()
        {
            // Returns early only while built and while stage, view and UI root all still exist. If
            // any of them has been destroyed, everything is torn down and rebuilt.
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // Any saved buildVersion below 7 is an upgrade. For example, at 5 the upgrade path
            // drops persisted objects but skips ReferenceLook, which runs only below 4.
            _upgrade = buildVersion < 7;
            if (buildVersion < 4) ReferenceLook();
            if (buildVersion < 7) DropPersisted();
            BuildStage();
            BuildUI();
            Ch3.Ch3Layout.Polish(_uiRoot);
            _built = true;
            // The version is bumped and the scene marked changed only in edit mode. In play mode
            // buildVersion stays, so a play-mode rebuild takes the upgrade path again.
            if (_upgrade && !Application.isPlaying)
            {
                buildVersion = 7;
                _sceneChanged = true;
            }
            _upgrade = false;
        }

        private void DropPersisted()
        {
            // These paths are removed with DestroyImmediate before BuildStage creates them anew.
            foreach (var n in new[] { UiName, SkyName, "Target/Table Stage" })
            {
                var t = transform.Find(n);
                if (t) UnityEngine.Object.DestroyImmediate(t.gameObject);
            }
        }

        // ============================================================ STAGE

        private int Part { get { return Mathf.Clamp(part, 0, 8); } }

        /// <summary>
        /// The stage goes under the Target child when there is one, and otherwise under this
        /// object. The sky hangs directly off this object and is moved to the stage in LateUpdate.
        /// Pose and activation changes the part recipe and room make to nodes created before them
        /// are undone by Restore. Realize runs after the key spot is added.
        /// </summary>
        private void BuildStage()
        {
            var stageRoot = transform.Find("Target");
            _stage = Node(StageName, stageRoot ? stageRoot : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("f8a5c8"), 0.5f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8c2"), 0.4f);
            }
            BuildConfetti();
            BuildSparks();
            BuildPuffs(_view, 140);

            // _bake is true only while the recipe and room are built in edit mode, and it is
            // cleared straight afterwards.
            _bake = !Application.isPlaying;
            var snapshot = Snapshot(_view);
            switch (Part)
            {
                case 0: BuildHsStage(); break;
                case 1: BuildTbStage(); break;
                case 2: BuildCfStage(); break;
                case 3: BuildPpStage(); break;
                case 4: BuildGrStage(); break;
                case 5: BuildLbStage(); break;
                case 6: BuildFlStage(); break;
                case 7: BuildFoStage(); break;
                default: BuildDtStage(); break;
            }
            BuildRoom();
            _bake = false;

            Restore(snapshot);
            AddKeySpot();
            Realize(_view);
            _title3D = Label(_view, "", CLabel, 4.4f, "Title Label", false);
            _title3D.gameObject.SetActive(false);
        }

        /// <summary>
        /// Records local pose and active state for each descendant of root that has no DontSave
        /// bit. The root itself is left out. A null root gives an empty list.
        /// </summary>
        private static List<Pose> Snapshot(Transform root)
        {
            var list = new List<Pose>();
            if (!root) return list;
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t != root && (t.gameObject.hideFlags & (HideFlags.DontSave)) == 0)
                    list.Add(new Pose { t = t, p = t.localPosition, r = t.localRotation,
                        s = t.localScale, on = t.gameObject.activeSelf });
            return list;
        }

        private static void Restore(List<Pose> list)
        {
            // Entries whose transform has been destroyed since the snapshot are skipped.
            foreach (var e in list)
                if (e.t)
                {
                    e.t.localPosition = e.p;
                    e.t.localRotation = e.r;
                    e.t.localScale = e.s;
                    // a recipe that hides a node without reaching Realize would stay hidden
                    if (e.t.gameObject.activeSelf != e.on) e.t.gameObject.SetActive(e.on);
                }
        }

        private void SetTitle(string s, Color c)
        {
            SetLabel(_title3D, s, c);
        }

        // ============================================================ UI

        private void BuildControls(Transform content)
        {
            // The guide card is created first, so it comes before the part's controls in the
            // content's child order.
            BuildGuideCard(content);
            switch (Part)
            {
                case 0: BuildHsControls(content); break;
                case 1: BuildTbControls(content); break;
                case 2: BuildCfControls(content); break;
                case 3: BuildPpControls(content); break;
                case 4: BuildGrControls(content); break;
                case 5: BuildLbControls(content); break;
                case 6: BuildFlControls(content); break;
                case 7: BuildFoControls(content); break;
                default: BuildDtControls(content); break;
            }
        }

        private void BuildInfo(Transform content)
        {
            switch (Part)
            {
                case 0: BuildHsInfo(content); break;
                case 1: BuildTbInfo(content); break;
                case 2: BuildCfInfo(content); break;
                case 3: BuildPpInfo(content); break;
                case 4: BuildGrInfo(content); break;
                case 5: BuildLbInfo(content); break;
                case 6: BuildFlInfo(content); break;
                case 7: BuildFoInfo(content); break;
                default: BuildDtInfo(content); break;
            }
        }

        // ============================================================ LOOP

        private void ShowLayer()
        {
            // For layer 9 the bit is 512. It is added to every MainCamera-tagged camera and to
            // Cam, so the lab's objects are rendered even if a camera's mask left that layer out.
            int bit = 1 << gameObject.layer;
            foreach (var c in Camera.allCameras)
                if (c && c.CompareTag("MainCamera") && (c.cullingMask & bit) == 0)
                    c.cullingMask |= bit;
            var main = Cam;
            if (main && (main.cullingMask & bit) == 0) main.cullingMask |= bit;
        }

        private void MobileLite()
        {
            // Runs once, only in play mode on a mobile platform with a built view. Every renderer
            // and light under the view loses its shadows.
            if (_lite || !Application.isPlaying || !Application.isMobilePlatform || !_view) return;
            _lite = true;
            foreach (var r in _view.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            foreach (var l in _view.GetComponentsInChildren<Light>(true))
                l.shadows = LightShadows.None; // intensity and colour stay (palette identity)
        }

        private void OpenTab()
        {
            ShowLayer();
            MobileLite();
            ApplySceneLight();
            // The tab always follows the clamped part; there is no separate tab choice in this
            // code.
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, TableContent.Hints[_tab]);
            // A value of 1 scrolls the input panel back to its top.
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            // Places the view at once, without waiting for the next Update.
            ApplyStage(0f);
        }

        private void ResetModels()
        {
            // Unpauses, clears the flash, result, tip and effects, and only then runs the part's
            // reset, so each part starts from a clean state.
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
                case 0: ResetHs(); break;
                case 1: ResetTb(); break;
                case 2: ResetCf(); break;
                case 3: ResetPp(); break;
                case 4: ResetGr(); break;
                case 5: ResetLb(); break;
                case 6: ResetFl(); break;
                case 7: ResetFo(); break;
                default: ResetDt(); break;
            }
        }

        private void UpdateBadge()
        {
            string s;
            switch (_tab)
            {
                case 0: s = HsBadge(); break;
                case 1: s = TbBadge(); break;
                case 2: s = CfBadge(); break;
                case 3: s = PpBadge(); break;
                case 4: s = GrBadge(); break;
                case 5: s = LbBadge(); break;
                case 6: s = FlBadge(); break;
                case 7: s = FoBadge(); break;
                default: s = DtBadge(); break;
            }
            SetText(_badge, s);
        }

        private void RefitSoon()
        {
            // ApplyStage refits the view on each of the next six frames while this counter counts
            // down, giving layout time to settle.
            _fitFrames = 6;
        }

        private void SetExtents(float halfWidth, float halfHeight)
        {
            // The half-extents are stored for ContentExtents to read back, and a refit is
            // scheduled.
            _hw = halfWidth;
            _hh = halfHeight;
            RefitSoon();
        }

        private void Update()
        {
            // Edit mode only probes and places the stage each tick; nothing is simulated there.
            if (!_built) return;
            StepProbe();
            if (!Application.isPlaying) { ApplyStage(0f); return; }

            // A 0.2 s frame hitch counts as 0.05. While paused, step is 0, so _clock, the part
            // simulation, sparks and puffs freeze. The flash and result timers and the confetti
            // keep running on dt, and the stars and motes on Time.time.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            float step = _paused ? 0f : dt;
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

            _clock += step;
            switch (_tab)
            {
                case 0: UpdateHs(step); break;
                case 1: UpdateTb(step); break;
                case 2: UpdateCf(step); break;
                case 3: UpdatePp(step); break;
                case 4: UpdateGr(step); break;
                case 5: UpdateLb(step); break;
                case 6: UpdateFl(step); break;
                case 7: UpdateFo(step); break;
                default: UpdateDt(step); break;
            }

            StepGuide();
            StepSparks(step);
            StepMotes(Time.time);
            StepConfetti(dt);
            StepPuffs(step);
            HandlePointer();

            var screen = new Vector2(Screen.width, Screen.height);
            // A change in screen size, such as a rotation or window resize, schedules a refit.
            if (screen != _lastScreen)
            {
                _lastScreen = screen;
                RefitSoon();
            }
            ApplyStage(dt);
        }

        private void LateUpdate()
        {
            if (!_built) return;
            // Runtime only: in edit mode the text layout is rebuilt between ticks, so a
            // keep pass would read pre-layout metrics and spuriously "fix" healthy text.
            if (Application.isPlaying)
            {
                Ch3.Ch3Layout.KeepCaptions(_mid);
                Ch3.Ch3Layout.KeepInFree(_resultBox, _mid, 20f);
                Ch3.Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitle();
            // Keeps the backdrop centred on the stage every frame, after any movement of the
            // stage.
            if (_sky && _stage) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        // ============================================================ INPUT

        private void HandlePointer()
        {
            // A press counts only if it starts off the UI. The release counts as a click only if
            // the pointer moved at most 8 px, scaled by height: 16 px on a 2160-px-tall screen.
            // Parts 2, 5 and 7 have no click handler here.
            var p = Pointer.current;
            if (p == null) return;
            if (p.press.wasPressedThisFrame)
            {
                _down = !OverUI();
                _downPos = p.position.ReadValue();
            }
            if (p.press.wasReleasedThisFrame && _down)
            {
                _down = false;
                var pos = p.position.ReadValue();
                float slop = 8f * Screen.height / 1080f;
                if ((pos - _downPos).sqrMagnitude > slop * slop) return;
                switch (_tab)
                {
                    case 0: HsClick(pos); break;
                    case 1: TbClick(pos); break;
                    case 3: PpClick(pos); break;
                    case 4: GrClick(pos); break;
                    case 6: FlClick(pos); break;
                    case 8: DtClick(pos); break;
                }
            }
        }

        /// <summary>
        /// Returns the index of the active transform whose screen position is nearest to pos,
        /// within 46 px at 1080 height. Ties keep the earlier index, and -1 means nothing was close
        /// enough.
        /// </summary>
        private int Pick(Vector2 pos, IList<Transform> list)
        {
            int found = -1;
            float best = 46f * Screen.height / 1080f;
            for (int i = 0; i < list.Count; i++)
            {
                var t = list[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                float d = (ToScreen(t.position) - pos).magnitude;
                if (d < best) { best = d; found = i; }
            }
            return found;
        }

        private static bool OverUI()
        {
            var es = EventSystem.current;
            if (!es) return false;
            // Covers the mouse and the default pointer first, then checks the primary touch by its
            // touch id, since a touch is reported under its own id.
            if (es.IsPointerOverGameObject()) return true;
            var t = Touchscreen.current;
            return t != null && t.primaryTouch.press.isPressed
                   && es.IsPointerOverGameObject(t.primaryTouch.touchId.ReadValue());
        }

        // ============================================================ STAGE MOTION

        private void ContentExtents(out float hw, out float hh)
        {
            hw = _hw;
            hh = _hh;
        }

        private void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;
            if (Application.isPlaying)
            {
                // Centring on the model area happens only in play mode.
                CenterOnModelArea();
            }
            var cam = Cam;
            if (cam)
            {
                // In play mode fitting runs only while refit frames remain; in edit mode it runs
                // every tick.
                if (_fitFrames > 0 || !Application.isPlaying)
                {
                    if (_fitFrames > 0) _fitFrames--;
                    FitToFreeArea(cam);
                }
            }
            _view.rotation = _face;
            _view.position = _stage.position + _face * stageOffset;

            // The view is a child of the stage, so dividing by the stage's world scale makes the
            // view's world scale equal _fit * stageScale. A stage scale of 2 with a total of 0.5
            // gives a local scale of 0.25. The 0.0001 floor avoids dividing by zero.
            float baseScale = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float total = _fit * stageScale;
            _view.localScale = Vector3.one * (total / baseScale);

            // The lights, widths and effect lights are given the same total scale, so they stay in
            // proportion to the scaled view.
            UpdateLights(total);
            UpdateWidths(total);
            StepFxLights(total);
        }
    }
}
