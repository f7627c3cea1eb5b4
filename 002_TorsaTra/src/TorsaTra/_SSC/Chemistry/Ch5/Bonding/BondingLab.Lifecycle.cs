/*
 * Attaches and runs the interactive bonding lab. A static hook runs after each scene load and adds
 * this component to every transform whose trimmed name is in PartObjects and that has a "Target"
 * child, setting `part` from that name's index. OnEnable then syncs the part, builds the 3D stage
 * and UI if any core reference is missing, and opens that part's tab. Each frame, Update sends a
 * capped time step to the active part's logic, and ApplyStage scales and turns the model view to
 * fit the screen area the UI leaves free. `_owned` and the DontSave-flagged children hold
 * everything the build creates, and ClearBuilt or OnDestroy removes them. The lab part's controls
 * and notebook pane are built here as well.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    public partial class BondingLab : MonoBehaviour
    {
        /// <summary>
        /// Builds the left panel for the lab part: substance pills, the crystal pill, two question
        /// cards, the day slider, a note card and the action buttons, with each reference kept in a
        /// field for the lab logic. The root goes into slot 4 of `_ctrlRoots`, the slot matching
        /// the default branch of the Part switches.
        /// </summary>
        private void BuildWorkControls(Transform content)
        {
            RectTransform p = VBox(content, 10f, "Lab Panel");
            Section(p, "পদার্থ বাছুন");
            // One pill per LS entry, in LS order, so the index passed to LoadWork is the
            // substance's index in LS.
            _lbPills = PillFlow(p, "Substance Buttons", LS.Length, 1, 17f, delegate (int i)
            {
                LoadWork(i);
            });
            for (int i = 0; i < LS.Length; i++)
            {
                // The label joins the substance name with its formula, formatted by
                // BondingContent.Sub and shrunk to 70% by a TMP rich-text size tag.
                SetPillText(_lbPills[i], LS[i].n + " <size=70%>" + BondingContent.Sub(LS[i].f) + "</size>");
            }
            // Enters the crystal experiment with `true`, the same call the salt button makes.
            _lbCrysPill = MakePill(p, "কেলাস গঠন পরীক্ষা", 1, delegate
            {
                EnterCrys(true);
            }, 18f);
            // The question text starts empty and is filled later through `_lbQ`. The card's
            // GameObject is kept so the card can be shown or hidden as a whole.
            RectTransform askC = Card(p, "Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _lbQ = InfoText(askC, "", 16f, CInk, "Question");
            _lbAskCard = askC.gameObject;
            RectTransform cAsk = Card(p, "Crystal Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            InfoText(cAsk, "<b>আগে অনুমান করুন:</b> লবণের ঘন দ্রবণে সুতা ঝুলিয়ে কয়েকদিন রেখে দিলাম। পানি ধীরে ধীরে শুকালে কী হবে?", 16f, CInk, "Question");
            // The answer index reaches CrysAnswer unchanged, so the label order set just below
            // fixes which index means which answer.
            _lbCOpts = PillFlow(cAsk, "Answer Buttons", 3, 0, 16f, delegate (int i)
            {
                CrysAnswer(i);
            });
            SetPillText(_lbCOpts[0], "কিছুই থাকবে না");
            SetPillText(_lbCOpts[1], "সুতায় দানা (কেলাস) জমবে");
            SetPillText(_lbCOpts[2], "সব বাষ্প হয়ে উড়ে যাবে");
            _lbCAskCard = cAsk.gameObject;
            RectTransform dC = Card(p, "Day Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 8f);
            // The slider runs from 0 to 70 days and sends each value to OnDay. The returned
            // `_lbDv` is the row's value text.
            _lbDv = SliderRow(dC, "রোদে রাখা দিন", out _lbDaySlider, 0f, 70f, CGold, delegate (float v)
            {
                OnDay(v);
            });
            _lbDayCard = dC.gameObject;
            NoteCard(p, out _lbMsg);
            Pause(p);
            // These action buttons get no parent from this panel. Only their references are stored
            // here.
            _lbDropBtn = ActionButton("১ · পানিতে দিন", delegate
            {
                WorkDrop();
            });
            _lbSwBtn = ActionButton("২ · বিদ্যুৎ পরীক্ষা", delegate
            {
                WorkSwitch();
            });
            _lbIon = ActionButton("আয়নিক", delegate
            {
                WorkDecide(true);
            });
            _lbCov = ActionButton("সমযোজী", delegate
            {
                WorkDecide(false);
            });
            _lbSaltBtn = ActionButton("লবণ", delegate
            {
                EnterCrys(true);
            });
            _lbSugarBtn = ActionButton("চিনি", delegate
            {
                EnterCrys(false);
            });
            // Reloads the substance at the stored index `_lbI`, which returns from the crystal
            // view to the current test.
            _lbBack = ActionButton("পরীক্ষায় ফিরুন", delegate
            {
                LoadWork(_lbI);
            });
            _ctrlRoots[4] = p.gameObject;
        }

        /// <summary>
        /// Builds the lab's info pane: a header, an intro, the notebook grid and the decision
        /// rules. `_lbRows` ends with one list of cell texts per LS entry. Its three result columns
        /// start as "?" until the tests fill them in.
        /// </summary>
        private void BuildWorkInfo(Transform content)
        {
            RectTransform p = VBox(content, 12f, "Lab Info");
            InfoHeader(p, "একক কাজ · ভার্চুয়াল ল্যাব", BondingContent.PartTags[4], "আয়নিক না সমযোজী? পরীক্ষা করে বলুন");
            RectTransform ov = InfoBlock(p, "Intro");
            InfoText(ov, "বইয়ের কাজ: খাদ্য লবণ, কর্পূর, ন্যাপথলিন, কাপড় কাচা সোডা আলাদা পাত্রে পানিতে মেশান। পানিতে দ্রবীভূত হলে আয়নিক, না হলে সমযোজী। এখানে আরও দুটি পদার্থ আর একটি বাড়তি পরীক্ষা (বিদ্যুৎ) আছে। শেষে \"কেলাস গঠন\" পরীক্ষাটিও করুন।", 18f, CInk, "Body");
            RectTransform q = Block(p, "Lab Notebook", "ল্যাব খাতা");
            GridRow(q, new string[] { "পদার্থ", "দ্রবীভূত?", "বাল্ব?", "বন্ধন" }, true, out var _);
            // Cleared first so a rebuild does not append a second set of rows, and so row i keeps
            // matching LS[i].
            _lbRows.Clear();
            foreach (Kind k in LS)
            {
                GridRow(q, new string[] { k.n, "?", "?", "?" }, false, out var lst);
                _lbRows.Add(lst);
            }
            RectTransform s = Block(p, "Steps", "কীভাবে বুঝবেন");
            InfoText(s, "<b>পানিতে গলে আর বাল্ব জ্বলে</b> → আয়নিক\n<b>পানিতে গলে না, বাল্বও জ্বলে না</b> → সমযোজী\n<b>গলে কিন্তু বাল্ব জ্বলে না</b> (যেমন চিনি) → সমযোজী", 17f, CInk, "Body");
            _panes[4] = p.gameObject;
        }

        /// <summary>
        /// Exposes the shared part labels through this class without copying them.
        /// </summary>
        public static string[] PartLabels { get { return BondingContent.PartLabels; } }

        /// <summary>
        /// Runs once after the first scene has loaded. Removing the handler before adding it keeps
        /// a repeat call from registering it twice. The loop covers scenes that are already loaded,
        /// because they will not raise sceneLoaded again.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }
        /// <summary>
        /// Returns the index of the transform's trimmed name in PartObjects, or -1 when the
        /// transform is null, has no direct child named "Target", or has a name that is not listed.
        /// </summary>
        public static int PartOf(Transform t)
        {
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Attach(scene); }
        /// <summary>
        /// Walks every transform in the scene, inactive ones included. It adds a component only
        /// where none exists, so reloading or re-running Attach never stacks duplicates.
        /// </summary>
        private static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject root in scene.GetRootGameObjects())
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    if (p >= 0 && !t.GetComponent<BondingLab>())
                        t.gameObject.AddComponent<BondingLab>().part = p;
                }
        }

        /// <summary>
        /// Re-reads Camera.main whenever the cached camera is destroyed or disabled, so a camera
        /// swap is picked up the next time Cam is read.
        /// </summary>
        private Camera Cam { get { if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main; return _cam; } }
        /// <summary>
        /// Only in play mode, and only with orbitAroundTarget set, the sibling CameraPanner's
        /// rotation pivot is switched to the screen centre.
        /// </summary>
        private void Awake()
        {
            if (!Application.isPlaying) return;
            Script.NewInputSystem.CameraPanner p = GetComponent<Script.NewInputSystem.CameraPanner>();
            if (p && orbitAroundTarget) p.rotateAround = Script.NewInputSystem.CameraPanner.RotationPivot.ScreenCenter;
        }
        /// <summary>
        /// The order matters. The part must be synced before EnsureBuilt builds that part's stage,
        /// and OpenTab needs the UI references the build creates.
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
            if (p >= 0) part = p;
        }
        /// <summary>
        /// Repeats the OnEnable steps in edit mode only. The `this` check stops it on a component
        /// that has already been destroyed.
        /// </summary>
        private void DeferredEnable()
        {
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }
        /// <summary>
        /// Only transient overlays are hidden, and only in play mode with a built UI. The built
        /// hierarchy stays for the next enable.
        /// </summary>
        private void OnDisable()
        {
            if (!_uiRoot || !Application.isPlaying) return;
            HideFlash(); HideResult();
        }
        /// <summary>
        /// Destroys every live object in `_owned` and clears `_built`, so a later enable starts a
        /// full rebuild.
        /// </summary>
        private void OnDestroy()
        {
            foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
            _owned.Clear(); _built = false;
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame and works only in play mode. In edit mode
        /// DestroyImmediate is used instead.
        /// </summary>
        private static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            if (Application.isPlaying) Destroy(o); else DestroyImmediate(o);
        }

        /// <summary>
        /// Keeps an assigned font. Otherwise it takes the first loaded TMP font asset whose name
        /// contains "SUTOM". If none is loaded, `banglaFont` stays null.
        /// </summary>
        private void ResolveFont()
        {
            if (banglaFont) return;
            TMP_FontAsset[] all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            for (int i = 0; i < all.Length; i++)
                if (all[i] && all[i].name.Contains("SUTOM")) { banglaFont = all[i]; return; }
        }

        /// <summary>
        /// Resets to an unbuilt state. It destroys every child flagged DontSave except this
        /// transform, destroys the owned objects, and empties every cache and per-part reference
        /// list. The loop bound of 5 covers the five parts.
        /// </summary>
        private void ClearBuilt()
        {
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t && t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                    Zap(t.gameObject);
            foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
            _owned.Clear();
            _assets.Clear(); _occ.Clear(); _billboards.Clear(); _lights.Clear(); _widths.Clear();
            _tabCards.Clear(); _pauseBtns.Clear(); _sparks.Clear(); _motes.Clear(); _confetti.Clear();
            _letters.Clear(); _actions.Clear(); _result3D = null; _title3D = null;
            ClearIonicRefs(); ClearCovRefs(); ClearPropRefs(); ClearMetalRefs(); ClearWorkRefs(); ClearGuideRefs();
            for (int i = 0; i < 5; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
        }

        /// <summary>
        /// Rebuilds when `_built` is false or the stage, view or UI root has been lost. The fixed
        /// order is: clear, resolve the font, build the stage before the UI, then polish the
        /// finished UI. A `buildVersion` below 3 first drops persisted objects. In edit mode it
        /// also raises the version to 3 and sets `_sceneChanged`.
        /// </summary>
        private void EnsureBuilt()
        {
            bool ok = _built && _stage && _view && _uiRoot;
            if (ok) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            _upgrade = buildVersion < 3;
            if (buildVersion < 3) DropPersisted();
            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            _built = true;
            if (_upgrade && !Application.isPlaying) { buildVersion = 3; _sceneChanged = true; }
            _upgrade = false;
        }
        /// <summary>
        /// Looks up the persisted UI root, the sky and the stage under "Target" by name, and
        /// removes each one that exists at once, in either mode.
        /// </summary>
        private void DropPersisted()
        {
            string[] names = { UiName, SkyName, "Target/Bonding Stage" };
            for (int i = 0; i < names.Length; i++)
            {
                Transform x = transform.Find(names[i]);
                if (x) DestroyImmediate(x.gameObject);
            }
        }

        /// <summary>
        /// Clamps `part` into 0 to 4. For example, 7 becomes 4 (the lab) and -1 becomes 0 (ionic).
        /// </summary>
        private int Part { get { return Mathf.Clamp(part, 0, 4); } }
        /// <summary>
        /// The stage hangs under "Target" when that child exists. The sky hangs under this
        /// transform instead, which is why LateUpdate copies the stage position onto it every
        /// frame. The lights hang under View, so they follow its rotation and scale. Each part gets
        /// its own mote count, spread and colour before its stage is built.
        /// </summary>
        private void BuildStage()
        {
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
            switch (Part)
            {
                case 0: BuildMotes(34, new Vector3(4.4f, 3.2f, 1.6f), Vector3.zero, Hex("f8a5c8")); BuildIonicStage(); break;
                case 1: BuildMotes(30, new Vector3(3.6f, 2.6f, 1.4f), Vector3.zero, Hex("a5d8ff")); BuildCovStage(); break;
                case 2: BuildMotes(30, new Vector3(4.0f, 3.0f, 1.6f), Vector3.zero, Hex("ffe066")); BuildPropStage(); break;
                case 3: BuildMotes(30, new Vector3(4.4f, 3.0f, 1.6f), Vector3.zero, Hex("ffc078")); BuildMetalStage(); break;
                default: BuildMotes(30, new Vector3(4.0f, 3.0f, 1.6f), Vector3.zero, Hex("b2f2bb")); BuildWorkStage(); break;
            }
            // The 3D title stays inactive. MirrorTitle copies its text and colour into the UI
            // title line.
            _title3D = Label(_view, "", CLabel, 4.4f, "Title Label", false);
            _title3D.gameObject.SetActive(false);
        }
        private void SetTitle(string s, Color c) { SetLabel(_title3D, s, c); }

        private void BuildControls(Transform content)
        {
            BuildGuideCard(content);
            switch (Part)
            {
                case 0: BuildIonicControls(content); break;
                case 1: BuildCovControls(content); break;
                case 2: BuildPropControls(content); break;
                case 3: BuildMetalControls(content); break;
                default: BuildWorkControls(content); break;
            }
        }
        private void BuildInfo(Transform content)
        {
            switch (Part)
            {
                case 0: BuildIonicInfo(content); break;
                case 1: BuildCovInfo(content); break;
                case 2: BuildPropInfo(content); break;
                case 3: BuildMetalInfo(content); break;
                default: BuildWorkInfo(content); break;
            }
        }
        /// <summary>
        /// The tab is always set to this component's own part. OpenTab resets the models, refreshes
        /// the mode UI and hint, and scrolls the controls to the top (1 is the top). It then
        /// updates the badge, asks for a refit and applies the stage at once with a zero time step.
        /// </summary>
        private void OpenTab()
        {
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, BondingContent.Hints[_tab]);
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }
        /// <summary>
        /// Unpauses, hides overlays, tips, confetti and sparks, and then runs the reset for the
        /// current part.
        /// </summary>
        private void ResetModels()
        {
            _paused = false; UpdatePauseUI();
            HideFlash(); HideResult(); ShowTip("");
            ClearConfetti(); ClearSparks();
            switch (Part)
            {
                case 0: ResetIonic(); break;
                case 1: ResetCov(); break;
                case 2: ResetProp(); break;
                case 3: ResetMetal(); break;
                default: ResetWork(); break;
            }
        }
        private void UpdateBadge()
        {
            SetText(_badge, _tab == 0 ? IonicBadge() : _tab == 1 ? CovBadge() : _tab == 2 ? PropBadge() : _tab == 3 ? MetalBadge() : WorkBadge());
        }
        /// <summary>
        /// Makes ApplyStage call FitToFreeArea again on each of its next six calls, instead of just
        /// once.
        /// </summary>
        private void RefitSoon() { _fitFrames = 6; }

        /// <summary>
        /// In edit mode only the stage placement runs. In play mode the time step is capped at 0.05
        /// s, so a 0.2 s hitch still advances 0.05. While paused, the model, guide and sparks get a
        /// zero step, but the flash and result timers and the confetti keep running on `dt`. A
        /// change in screen size triggers a refit.
        /// </summary>
        private void Update()
        {
            if (!_built) return;
            if (!Application.isPlaying) { ApplyStage(0f); return; }
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            float step = _paused ? 0f : dt;
            TwinkleStars(Time.time);
            if (_flashT > 0f) { _flashT -= dt; if (_flashT <= 0f) HideFlash(); }
            if (_resultT > 0f) { _resultT -= dt; if (_resultT <= 0f) HideResult(); }
            switch (_tab)
            {
                case 0: UpdateIonic(step); break;
                case 1: UpdateCov(step); break;
                case 2: UpdateProp(step); break;
                case 3: UpdateMetal(step); break;
                default: UpdateWork(step); break;
            }
            StepGuide();
            StepSparks(step);
            StepMotes(Time.time);
            StepConfetti(dt);
            HandlePointer();
            Vector2 now = new Vector2(Screen.width, Screen.height);
            if (now != _lastScreen) { _lastScreen = now; RefitSoon(); }
            ApplyStage(dt);
        }
        /// <summary>
        /// Runs after all Update calls, so the captions, the sky position, camera-facing labels and
        /// letter placement use this frame's final transforms.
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
        /// A click counts only when the press starts off the UI and the release lands within the
        /// tolerance. The tolerance is 8 px at a 1080-px-high screen and scales with height, so it
        /// is 16 px at 2160. Only the ionic (0) and metal (3) tabs react to clicks.
        /// </summary>
        private void HandlePointer()
        {
            Pointer p = Pointer.current;
            if (p == null) return;
            if (p.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = p.position.ReadValue(); }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            Vector2 pos = p.position.ReadValue();
            float tol = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > tol * tol) return;
            switch (_tab)
            {
                case 0: IonicClick(pos); break;
                case 3: MetalClick(); break;
            }
        }
        /// <summary>
        /// Returns the index of the closest active transform whose screen position lies within 46
        /// px (scaled to 1080 px height) of `pos`, or -1 if none does. Points behind the camera map
        /// to -9999 and so are never picked.
        /// </summary>
        private int Pick(Vector2 pos, IList<Transform> list)
        {
            int best = -1; float bestD = 46f * Screen.height / 1080f;
            for (int i = 0; i < list.Count; i++)
            {
                Transform t = list[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                float d = (ToScreen(t.position) - pos).magnitude;
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }
        /// <summary>
        /// Checks the mouse pointer first, then the primary touch by its touch id, so a touch that
        /// lands on the UI also counts as over the UI.
        /// </summary>
        private static bool OverUI()
        {
            EventSystem cur = EventSystem.current;
            if (!cur) return false;
            if (cur.IsPointerOverGameObject()) return true;
            Touchscreen ts = Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed && cur.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }
        /// <summary>
        /// Gives the half-width and half-height, in View local units, of each part's model.
        /// FitToFreeArea uses them.
        /// </summary>
        private void ContentExtents(out float hw, out float hh)
        {
            switch (_tab)
            {
                case 0: hw = 4.4f; hh = 3.2f; break;
                case 1: hw = 3.4f; hh = 2.2f; break;
                case 2: hw = 4.2f; hh = 3.0f; break;
                case 3: hw = 4.4f; hh = 2.8f; break;
                default: hw = 3.2f; hh = 3.0f; break;
            }
        }

        /// <summary>
        /// Turns View to `_face`, offsets it from the stage, and sets its local scale to s divided
        /// by the stage's lossy scale. This keeps the world scale at `_fit` times stageScale: a
        /// stage lossy scale of 2 with s = 1 gives a local scale of 0.5. The 0.0001 floor prevents
        /// a divide by zero.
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
            float ls = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float s = _fit * stageScale;
            _view.localScale = Vector3.one * (s / ls);
            UpdateLights(s);
            UpdateWidths(s);
        }

        /// <summary>
        /// Measures depth d along the camera's forward axis. `_face` is the forward axis flattened
        /// onto the horizontal, or the raw camera rotation when the camera looks straight up or
        /// down. The free rect falls back to the camera's full pixel rect, and the reserves scale
        /// with the UI scale. `freeHalfW` is world units per pixel at depth d. For example, at fov
        /// 60, d = 10 and 1080 px height, 10×0.577/540 ≈ 0.0107. With freeH = 800, hh = 3.2, freeW
        /// = 1200 and hw = 4.4, the two ratios are 1.34 and 1.46. The smaller times 0.94 gives a
        /// fit of about 1.26.
        /// </summary>
        private void FitToFreeArea(Camera cam)
        {
            Transform ct = cam.transform;
            Vector3 c = _stage.position;
            float d = Mathf.Max(0.05f, Vector3.Dot(c - ct.position, ct.forward));
            Vector3 f = Vector3.ProjectOnPlane(ct.forward, Vector3.up);
            _face = f.sqrMagnitude > 1e-4f ? Quaternion.LookRotation(f.normalized, Vector3.up) : Quaternion.LookRotation(ct.forward, ct.up);
            Rect pr = cam.pixelRect;
            float left = pr.xMin, right = pr.xMax, bottom = pr.yMin, top = pr.yMax;
            // Forces canvas layout first so the free rect reflects this frame's UI sizes.
            Canvas.ForceUpdateCanvases();
            if (Ch3Layout.FreeRect(_mid, out Rect free)) { left = free.xMin; right = free.xMax; bottom = free.yMin; top = free.yMax; }
            float freeW = Mathf.Max(50f, right - left);
            float reserve = bottomReserve * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float topR = topReserve * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float freeH = Mathf.Max(50f, top - bottom - reserve - topR - 20f);
            float tan = cam.orthographic ? cam.orthographicSize / d : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float freeHalfW = d * tan / (pr.height * 0.5f);
            ContentExtents(out float hw, out float hh);
            _fit = Mathf.Min(freeH * 0.5f * freeHalfW / hh, freeW * 0.5f * freeHalfW / hw) * 0.94f;
        }

        /// <summary>
        /// Forces the 3D title off and copies its text and colour to the UI line only when they
        /// differ, so nothing is reassigned on frames with no change.
        /// </summary>
        private void MirrorTitle()
        {
            if (!_title3D || !_titleLine) return;
            if (_title3D.gameObject.activeSelf) _title3D.gameObject.SetActive(false);
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        /// <summary>
        /// Moves the Cinemachine composer's screen position to the centre of the free rect, after
        /// taking off the top and bottom reserves, so the model sits in the open area. For example,
        /// a centre x of 1200 on a 1920-wide screen gives 0.125. The y offset is flipped. If the
        /// reserves leave less than 20 px, the full rect is used. Changes too small to matter are
        /// not written.
        /// </summary>
        private void CenterOnModelArea()
        {
            if (!Ch3Layout.FreeRect(_mid, out Rect r)) return;
            float w = Screen.width, h = Screen.height;
            if (w < 1f || h < 1f) return;
            Script.NewInputSystem.CameraPanner p = GetComponent<Script.NewInputSystem.CameraPanner>();
            Unity.Cinemachine.CinemachineCamera vcam = p ? p.cam : null;
            if (!vcam) return;
            Unity.Cinemachine.CinemachinePositionComposer pc = vcam.GetComponent<Unity.Cinemachine.CinemachinePositionComposer>();
            if (!pc) return;
            float btnW = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float bottom = r.yMin + bottomReserve * btnW;
            float top = r.yMax - topReserve * btnW;
            if (top - bottom < 20f) { bottom = r.yMin; top = r.yMax; }
            Vector2 want = new Vector2(r.center.x / w - 0.5f, 0.5f - ((bottom + top) * 0.5f) / h);
            Unity.Cinemachine.ScreenComposerSettings s = pc.Composition;
            if ((s.ScreenPosition - want).sqrMagnitude < 1e-8f) return;
            s.ScreenPosition = want;
            pc.Composition = s;
        }

        /// <summary>
        /// Returns a far off-screen sentinel when there is no camera or the point is behind it, so
        /// distance checks treat the point as out of reach.
        /// </summary>
        private Vector2 ToScreen(Vector3 world)
        {
            Camera cam = Cam;
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 sp = cam.WorldToScreenPoint(world);
            return sp.z < 0f ? new Vector2(-9999f, -9999f) : new Vector2(sp.x, sp.y);
        }

        /// <summary>
        /// Builds one notebook row of text cells in a horizontal layout. The background and layout
        /// settings are applied only when `_fresh` is set. The header is transparent and muted. The
        /// first cell of every row is bold and gets a 1.4 flex weight, against 1 for the other
        /// cells. `list` returns the cell texts in column order.
        /// </summary>
        private void GridRow(Transform parent, string[] cells, bool header, out List<TextMeshProUGUI> list)
        {
            RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
            bool fresh = _fresh;
            Image bg = Get<Image>(row.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.5555556f;
                bg.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0.03f);
                bg.raycastTarget = false;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(6, 6, 6, 6);
                h.spacing = 4f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = false;
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                TextMeshProUGUI t = Txt(row, cells[i], header ? 13f : (i == 0 ? 15f : 14f),
                    header ? CMuted : (i == 0 ? Color.white : CStageInk),
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal,
                    TextAlignmentOptions.Midline, "Cell");
                if (_fresh)
                {
                    t.lineSpacing = 0f;
                    Flex(t.gameObject, i == 0 ? 1.4f : 1f);
                }
                list.Add(t);
            }
        }

        /// <summary>
        /// The children are copied to a list first, so destroying them never changes the transform
        /// while it is being enumerated. Each one is deactivated before Zap, so it vanishes at once
        /// even when Destroy is deferred in play mode.
        /// </summary>
        private static void ClearChildren(Transform t)
        {
            if (!t) return;
            List<GameObject> kids = new List<GameObject>();
            foreach (Transform k in t) kids.Add(k.gameObject);
            for (int i = 0; i < kids.Count; i++) { kids[i].SetActive(false); Zap(kids[i]); }
        }
        /// <summary>
        /// Quadratic ease-in-out from 0 to 1: 0.25 gives 0.125, 0.5 gives 0.5, and 0.75 gives
        /// 0.875.
        /// </summary>
        private static float Smooth(float t)
        {
            return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;
        }
        private static float Rnd(float a, float b) { return UnityEngine.Random.Range(a, b); }
        private static Vector3 RndV(float a, float b) { return new Vector3(Rnd(a, b), Rnd(a, b), Rnd(a, b)); }

        /// <summary>
        /// Turns every pill off. Once answers are revealed, it disables all pills except the right
        /// and picked ones, colours the right pill green and a wrong pick dark red. When picked
        /// equals right, green wins. Before reveal, all pills stay enabled and their fill colours
        /// are left unchanged.
        /// </summary>
        private void MarkPills(List<Pill> pills, bool revealed, int right, int picked)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                SetPillOn(pills[i], false);
                SetPillDisabled(pills[i], revealed && i != right && i != picked);
                if (revealed)
                {
                    if (i == right) pills[i].fill.color = Hex("2f9e44");
                    else if (i == picked) pills[i].fill.color = Hex("6b2027");
                }
            }
        }
    }
}
