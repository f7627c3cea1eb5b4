/*
 * Builds and runs one page of the ions lab, chosen by a part index from 0 to 4. Static hooks add
 * an IonsLab to every scene transform that has a "Target" child and whose trimmed name is listed
 * in PartObjects, and that index then chooses the stage, controls, info, reset, badge, update and
 * tap handlers. OnEnable syncs the part, builds the stage and UI only when they are missing or out
 * of date, and then opens the page. Each frame, Update steps the active model, its effects,
 * pointer taps and the guide, and ApplyStage fits and scales the View node into the screen area
 * the UI leaves free. LateUpdate then keeps overlays, the title, the sky and camera-facing objects
 * in place, and the widget helpers apply most of their styling only when _fresh is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using Script.NewInputSystem;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3;
namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    // ==================================================================
    // IONS LAB
    // ==================================================================
    public partial class IonsLab : MonoBehaviour
    {
        /// <summary>
        /// Puts a column with the mass number above the atomic number into a row, with the symbol
        /// to its right. The negative column spacing pulls the two small numbers together: at size
        /// 50 the spacing is -6 and each number is 21 points. Returns the three texts as one
        /// Notation for SetNotation to fill.
        /// </summary>
        IonsLab.Notation MakeNotation(Transform parent, float size)
        {
            var row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            var col = VBox(row, -size * 0.12f, "Numbers");

            // keep the two numbers on the same vertical line
            if (_fresh) col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;

            // Both numbers start as "1" and the symbol as "H", so the row shows a complete
            // placeholder until SetNotation writes real values.
            var mass = Txt(col, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            var atom = Txt(col, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");

            var sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");

            // Spacing and wrapping are only set on a fresh build; otherwise the texts keep
            // whatever Txt returned.
            if (_fresh)
            {
                mass.lineSpacing = atom.lineSpacing = sym.lineSpacing = 0f;
                mass.textWrappingMode = atom.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
            }

            return new Notation { a = mass, z = atom, sym = sym };
        }

        // Mass number (a) on top, atomic number (Z) below.
        static void SetNotation(Notation n, int z, int a, string sym)
        {
            // A null notation is ignored, and each missing text is skipped on its own, so a partly
            // built notation still updates the parts it has. Every value goes through P, so z 11,
            // a 23 and "Na" writes P("23") on top, P("11") below and P("Na") beside them.
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        // ---------------- facts ----------------

        Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            // Builds a rounded, almost transparent panel with a muted label over a bold value, and
            // gives it flex weight 1 so facts in one row share the width. Only the value text is
            // returned, so callers update a fact by writing Fact.value.
            var root = UiRect("Fact", parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(root.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 3.2f;
                img.color = new Color(1f, 1f, 1f, 0.05f);
                img.raycastTarget = false;

                var col = VLayout(root, 2f, new RectOffset(10, 8, 8, 8));
                // A fact reads "Atomic Number: 1" — label on top, value under it.
                col.childAlignment = TextAnchor.UpperLeft;
                Flex(root.gameObject, 1f);
            }
            // The stroke is added on every build, fresh or not, unlike the panel styling above.
            StrokeChild(root, CRim, 10f);

            var lab = Txt(root, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // The label's spacing is also set during an upgrade build, where _fresh may be false.
            if (_fresh || _upgrade) lab.lineSpacing = 6f;    // clear the gap above the value's ascenders
            // Txt received the raw label; here it is replaced by its P form.
            lab.text = P(label);

            var val = Txt(root, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh)
            {
                val.lineSpacing = 0f;
                val.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Fact { value = val };
        }

        // ---------------- pill flow ----------------

        List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            // Lays out count empty pills in a flow with 7 units of spacing each way. Each pass
            // copies i into idx, so every closure keeps its own index: count 3 gives pills that
            // call click(0), click(1) and click(2), rather than all sharing the loop's final
            // value.
            var flow = Flow(parent, 7f, 7f, objName);
            var list = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                int idx = i;
                list.Add(MakePill(flow, "", style, () => click(idx), size));
            }
            return list;
        }

        // ---------------- text helpers ----------------

        TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            // Bold, top-left text; on a fresh build it gets 4 units of line spacing for multi-line
            // headings.
            var t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            // A soft accent card with 12-unit corners and padding. The note text starts empty and
            // is handed back through the out parameter, so callers can fill it later.
            var card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        /// <summary>
        /// Keeps up to four decimals, drops trailing zeros and always uses '.' whatever the device
        /// culture: 12.5 gives "12.5", 0.333333 gives "0.3333" and 3.0 gives "3".
        /// </summary>
        static string Pct(double v)
        {
            return v.ToString("0.####", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns IonsContent's own array, not a copy.
        /// </summary>
        public static string[] PartLabels { get { return IonsContent.PartLabels; } }

        // ---------------- scene wiring ----------------

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            // Removing the handler before adding it keeps a single subscription if Hook runs
            // again. Scenes already loaded by then raise no sceneLoaded event, so the loop
            // attaches to each of them directly.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        // The part this transform stands for, or -1 when it is not ours to wire.
        public static int PartOf(Transform t)
        {
            // A transform counts only if it has a child named "Target" and its trimmed name is in
            // PartObjects, so "Name " with a trailing space still matches; any other name gives
            // -1.
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Attach(scene); }

        static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            // Walks every transform, inactive ones included, and adds a component only where none
            // exists, so a second Attach on the same scene adds no duplicates. On an active object
            // AddComponent runs OnEnable before part is assigned here, which is why OnEnable reads
            // the part itself through SyncPart.
            foreach (var root in scene.GetRootGameObjects())
                foreach (var t in root.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    if (p >= 0 && !t.GetComponent<IonsLab>())
                        t.gameObject.AddComponent<IonsLab>().part = p;
                }
        }

        // ==================================================================
        // LIFECYCLE
        // ==================================================================

        Camera Cam
        {
            get
            {
                // Asks again for Camera.main when the cached camera has been destroyed or
                // disabled; the result is null when the scene has no main camera.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        void Awake()
        {
            // Only in play mode, and only when both a CameraPanner and orbitAroundTarget are
            // present, is the orbit pivot moved to the screen centre.
            if (!Application.isPlaying) return;

            var panner = GetComponent<CameraPanner>();
            if (panner && orbitAroundTarget)
                panner.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }

        /// <summary>
        /// Order matters: the part must be known before EnsureBuilt picks which stage to build, and
        /// OpenTab needs the built UI.
        /// </summary>
        void OnEnable() { SyncPart(); EnsureBuilt(); OpenTab(); }

        // Never import our UI into another part.
        void SyncPart()
        {
            // A recognised object name overrides the serialized part; for an unrecognised name the
            // serialized value stays.
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }

        void DeferredEnable()
        {
            // Does the same work as OnEnable, but only in edit mode, and returns if the component
            // has been destroyed or disabled in the meantime.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        void OnDisable()
        {
            // Only in play mode with the UI built are the timed flash and result overlays hidden,
            // so they do not reappear on the next enable.
            if (!_uiRoot || !Application.isPlaying) return;
            HideFlash();
            HideResult();
        }

        void OnDestroy()
        {
            // Never leave scene objects behind: the SerializeField refs are gone with
            // this instance, so spawned children would stay loose in the scene.
            foreach (var o in _owned) if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        static void Zap(UnityEngine.Object o)
        {
            // Destroy is deferred to the end of the frame and is only allowed in play mode; edit
            // mode needs DestroyImmediate.
            if (!o) return;
            if (Application.isPlaying) Destroy(o);
            else DestroyImmediate(o);
        }

        // ==================================================================
        // BUILD
        // ==================================================================

        void ResolveFont()
        {
            // An assigned font is kept. Otherwise the first loaded TMP font asset whose name
            // contains the fragment is taken, including assets not placed in any scene; if none
            // matches, banglaFont stays unset.
            if (banglaFont) return;
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }
        }

        void ClearBuilt()
        {
            // Removes every descendant flagged DontSave, which Unity does not save with the scene,
            // so rebuilt helpers never pile up next to their old copies. The owned objects and
            // every cache are then emptied, so each builder starts from empty lists.
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t && t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                    Zap(t.gameObject);
            foreach (var o in _owned) if (o) Zap(o);
            _owned.Clear();
            _assets.Clear();
            _occ.Clear(); _billboards.Clear(); _lights.Clear(); _widths.Clear(); _tabCards.Clear();
            _pauseBtns.Clear(); _sparks.Clear(); _motes.Clear(); _confetti.Clear(); _letters.Clear(); _actions.Clear();
            _result3D = null; _title3D = null;
            // every stage builder draws from these pools
            ClearStructRefs();
            ClearOctetRefs();
            ClearNobleRefs();
            ClearBondRefs();
            ClearIonRefs();
            ClearGuideRefs();
            // Control roots and panes are nulled slot by slot for every tab, so an index from the
            // last build cannot point at a destroyed object.
            for (int i = 0; i < TabCount; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
        }

        void EnsureBuilt()
        {
            // Rebuild when WE went missing — not merely because this instance is fresh.
            // A new component instance (new part, or a scene copy) must simply REUSE
            // the stage and UI already stored under the prefab.
            if (_built && _stage && _view && _uiRoot) return;
            // A rebuild always clears first and resolves the font before anything creates text.
            // The host's layer is read before building, and _sceneChanged starts false on each
            // build.
            ClearBuilt(); ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;

            // _upgrade is true for stored versions 0 to 3. It drops the persisted UI, sky and
            // stage, and makes MakeFact set label spacing even on a reused object.
            _upgrade = buildVersion < 4;
            if (buildVersion < 4) DropPersisted();

            BuildStage();
            BuildUI();
            // Polish runs on the finished UI tree, after BuildUI and before the guide tag is
            // added.
            Ch3.Ch3Layout.Polish(_uiRoot);
            BuildGuideTag();
            _built = true;

            // The version is stored as 4, and the scene marked changed, only in edit mode. In play
            // mode buildVersion keeps its old value.
            if (_upgrade && !Application.isPlaying)
            {
                buildVersion = 4;
                _sceneChanged = true;
            }
            _upgrade = false;
        }

        // The design lives persisted on the prefab instance under stable names.
        // A stale copy from an earlier build version is dropped once so the new
        // blueprint gets a home.
        void DropPersisted()
        {
            // Removes each persisted object by its path under the host; a path that is not found
            // is skipped.
            string[] names =
            {
                UiName, SkyName, "Target/Ions Stage"
            };
            foreach (var name in names)
            {
                var t = transform.Find(name);
                if (t) DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// Clamps the serialized index: -2 reads as 0 and 7 reads as 4. Every switch sends 4 to the
        /// ion page through its default branch.
        /// </summary>
        int Part { get { return Mathf.Clamp(part, 0, 4); } }


        void BuildStage()
        {
            // The stage hangs under "Target" when that child exists and under the host otherwise.
            // The sky is placed under the host rather than the stage, so LateUpdate moves it to
            // the stage position by hand.
            Transform copy = transform.Find("Target");
            _stage = Node(StageName, copy ? copy : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;

            // The lights are children of View, so they turn and scale with the model when
            // ApplyStage moves it.
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("f8a5c8", 1f), 0.50f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("bfd4ff", 1f), 0.45f);
            }

            // Confetti and sparks are built for every part, before the part's own motes and stage.
            BuildConfetti();
            BuildSparks();
            switch (Part)
            {
                case 0:  // electron structure: soft blue bloom
                    BuildMotes(36, new Vector3(4f, 3.4f, 1.6f), Vector3.zero, Hex("a5d8ff", 1f));
                    BuildStructStage();
                    break;
                case 1:  // octet: soft pink valence bloom
                    BuildMotes(34, new Vector3(4.4f, 3.6f, 1.6f), Vector3.zero, Hex("f8a5c8", 1f));
                    BuildOctetStage();
                    break;
                case 2:  // noble gas: warm gold bloom
                    BuildMotes(36, new Vector3(4f, 3.6f, 1.6f), Vector3.zero, Hex("ffe066", 1f));
                    BuildNobleStage();
                    break;
                case 3:  // chemical bond: soft green bloom
                    BuildMotes(34, new Vector3(4.4f, 3f, 1.6f), Vector3.zero, Hex("b2f2bb", 1f));
                    BuildBondStage();
                    break;
                default:  // ion: warm red bloom
                    BuildMotes(36, new Vector3(4f, 3.6f, 1.6f), Vector3.zero, Hex("ffc9c9", 1f));
                    BuildIonStage();
                    break;
            }

            // Records which label of the built part is the title; MirrorTitle copies it to the
            // overlay every frame.
            _title3D = Part == 0 ? _sName : Part == 1 ? _oName : Part == 2 ? _nName : Part == 3 ? _bName : _iTop;
        }

        void BuildControls(Transform content)
        {
            // Uses the same index-to-page mapping as BuildStage, so the controls always match the
            // stage that was built.
            switch (Part)
            {
                case 0: BuildStructControls(content); break;
                case 1: BuildOctetControls(content); break;
                case 2: BuildNobleControls(content); break;
                case 3: BuildBondControls(content); break;
                default: BuildIonControls(content); break;
            }
        }

        void BuildInfo(Transform content)
        {
            // The info pane follows the same mapping again.
            switch (Part)
            {
                case 0: BuildStructInfo(content); break;
                case 1: BuildOctetInfo(content); break;
                case 2: BuildNobleInfo(content); break;
                case 3: BuildBondInfo(content); break;
                default: BuildIonInfo(content); break;
            }
        }

        // ==================================================================
        // LIFECYCLE HOOKS
        // ==================================================================

        void OpenTab()
        {
            // _tab always equals the clamped part, so each instance shows one page. Models are
            // reset before the badge is written, so the badge shows the reset state, and
            // ApplyStage(0) places the view at once instead of waiting for Update.
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            // The hint reads the instruction that matches the visible action.
            SetText(_hint, IonsContent.Hints[_tab]);

            // The page opens on its action, not on whatever scroll position it was left at.
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }

        void ResetModels()
        {
            // Unpauses and updates the pause controls, then clears overlays, the tip and particle
            // effects before the part resets its own model, so no effect from a previous run stays
            // on screen.
            _paused = false; UpdatePauseUI();
            HideFlash(); HideResult(); ShowTip(""); ClearConfetti(); ClearSparks();
            switch (Part)
            {
                case 0:
                    ResetStruct();
                    break;
                case 1:
                    ResetOctet();
                    break;
                case 2:
                    ResetNoble();
                    break;
                case 3:
                    ResetBond();
                    break;
                default:
                    ResetIon();
                    break;
            }
        }

        void UpdateBadge()
        {
            // Each page supplies its own badge text, chosen by _tab with the same index mapping as
            // Part.
            string t;
            switch (_tab)
            {
                case 0:  t = StructBadge(); break;
                case 1: t = OctetBadge(); break;
                case 2: t = NobleBadge(); break;
                case 3: t = BondBadge(); break;
                default: t = IonBadge(); break;
            }
            SetText(_badge, t);
        }

        /// <summary>
        /// ApplyStage counts this down by one per call and refits on each of those calls, so a
        /// layout that settles over several frames is still followed.
        /// </summary>
        void RefitSoon() { _fitFrames = 6; }

        // ==================================================================
        // PER-FRAME
        // ==================================================================

        void Update()
        {
            // Until EnsureBuilt has run nothing is stepped. In edit mode only the view placement
            // runs, and ApplyStage then fits on every call.
            if (!_built) return;
            if (!Application.isPlaying)
            {
                ApplyStage(0f);
                return;
            }
            // A 0.3 s hitch advances the models by only 0.05 s. While paused the models and sparks
            // get 0, but rawDt still drives the flash and result timers and the confetti, so
            // overlays run out during a pause. Stars and motes follow Time.time.
            float rawDt = Mathf.Min(Time.deltaTime, 0.05f);
            float dt = _paused ? 0f : rawDt;
            TwinkleStars(Time.time);

            // Each timer counts down only while positive and hides its overlay on the frame it
            // reaches zero or below.
            if (_flashT > 0f) { _flashT -= rawDt; if (_flashT <= 0f) HideFlash(); }
            if (_resultT > 0f) { _resultT -= rawDt; if (_resultT <= 0f) HideResult(); }

            switch (_tab)
            {
                case 0: UpdateStruct(dt, rawDt); break;
                case 1: UpdateOctet(dt, rawDt); break;
                case 2: UpdateNoble(dt, rawDt); break;
                case 3: UpdateBond(dt, rawDt); break;
                default: UpdateIon(dt, rawDt); break;
            }

            StepSparks(dt);
            StepMotes(Time.time);
            StepConfetti(rawDt);
            HandlePointer();
            StepGuide();

            // Re-fit whenever the visible window changes shape.
            var scr = new Vector2(Screen.width, Screen.height);
            // A change in screen size, such as a rotation or a resized window, starts another
            // six-frame refit.
            if (scr != _lastScreen) { _lastScreen = scr; RefitSoon(); }

            // Placement runs last, so it uses this frame's fit and state.
            ApplyStage(rawDt);
        }

        void LateUpdate()
        {
            // Captions and overlays are clamped to the free area only in play mode. The title
            // mirror, sky follow, camera facing and letter placement run in both modes.
            if (!_built) return;

            // Keep captions and overlays inside the free model area (play mode only).
            if (Application.isPlaying)
            {
                Ch3Layout.KeepCaptions(_mid);
                Ch3Layout.KeepInFree(_resultBox, _mid, 20f);
                Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }

            MirrorTitle();

            // the sky dome follows the stage
            if (_sky && _stage) _sky.position = _stage.position;

            FaceCamera();
            PlaceLetters();
        }

        // ==================================================================
        // INPUT
        // ==================================================================

        void HandlePointer()
        {
            // A press that starts over UI is never treated as a tap. A release counts only if the
            // pointer moved no more than the slop, which is 8 px at 1080 px screen height and 16
            // px at 2160. A 10 px move at 1080 gives 100 > 64 and is read as a drag; only pages 0,
            // 1 and 4 respond to a tap.
            var p = Pointer.current;
            if (p == null) return;
            if (p.press.wasPressedThisFrame)
            {
                _down = !OverUI();
                _downPos = p.position.ReadValue();
            }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;

            var pos = p.position.ReadValue();
            float slop = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > slop * slop) return;   // that was a drag

            switch (_tab)
            {
                case 0: StructClick(pos); break;
                case 1: OctetClick(pos); break;
                case 4: IonClick(pos); break;
            }
        }

        // Nearest live target within pick distance. Nothing within reach -> -1, so
        // a shell can never be selected by a stray tap from across the model.
        int Pick(Vector2 pos, IList<Transform> list)
        {
            // The reach is 46 px at 1080 px screen height and 92 px at 2160. Destroyed and
            // inactive targets are skipped, and the strict "<" keeps the first of two equally near
            // targets.
            int best = -1;
            float bestD = 46f * Screen.height / 1080f;     // a fingertip, not a pixel
            for (int i = 0; i < list.Count; i++)
            {
                var t = list[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                float d = (ToScreen(t.position) - pos).magnitude;
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }

        // True when the press began on the tab strip / cockpit.
        static bool OverUI()
        {
            // Without an EventSystem nothing counts as UI. The extra touch check asks about the
            // primary touch's own pointer id while that touch is pressed.
            var es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            var ts = Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed
                && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        // ==================================================================
        // FIT
        // ==================================================================

        // Geometry half-extents per model, used to scale the rig to the view.
        void ContentExtents(out float hw, out float hh)
        {
            // Half-width and half-height of each model in its own units at scale 1; FitToFreeArea
            // divides the available pixel span by these values.
            switch (_tab)
            {
                case 0:  // electron structure
                    hw = 3.6f; hh = 3.0f; break;
                case 1:  // octet
                    hw = 4.2f; hh = 3.9f; break;
                case 2:  // noble gas
                    hw = 3.4f; hh = 3.0f; break;
                case 3:  // bond
                    hw = 4.4f; hh = 2.6f; break;
                default:  // ion
                    hw = 3.6f; hh = 3.0f; break;
            }
        }

        // No part tilts the model.
        float CurrentTilt() { return 0f; }

        // ==================================================================
        // APPLY STAGE — the single pass that places, faces and scales the view
        // ==================================================================

        void ApplyStage(float dt)
        {
            // In play mode the composer is re-centred on every call; fitting runs only while refit
            // frames remain, and on every call in edit mode.
            if (!_stage || !_view) return;
            if (Application.isPlaying) CenterOnModelArea();

            var cam = Cam;
            if (cam && (_fitFrames > 0 || !Application.isPlaying))
            {
                if (_fitFrames > 0) _fitFrames--;
                FitToFreeArea(cam);
            }

            // The tilt is zero, so the view only turns to face the camera's flattened forward.
            _view.rotation = _face * Quaternion.Euler(CurrentTilt(), 0f, 0f);
            _view.position = _stage.position + _face * (stageOffset + Vector3.up * _lift);
            // Dividing by the stage's world scale makes the view's world scale _fit × stageScale.
            // For example, a stage scale of 2 with _fit 0.5 and stageScale 1 gives a local scale
            // of 0.25 and a world scale of 0.5; the 0.0001 floor avoids dividing by zero.
            float parentScale = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float scale = _fit * stageScale;
            _view.localScale = Vector3.one * (scale / parentScale);
            UpdateLights(scale);
            UpdateWidths(scale);
        }

        // Fit the model to the free-space rectangle the page leaves it.
        void FitToFreeArea(Camera cam)
        {
            var ct = cam.transform;
            Vector3 at = _stage.position;
            // d is the stage's depth along the camera's view direction, at least 0.05. The facing
            // uses only the camera's horizontal heading, and falls back to the camera's full
            // orientation when it looks almost straight up or down.
            float d = Mathf.Max(0.05f, Vector3.Dot(at - ct.position, ct.forward));
            Vector3 fwd = Vector3.ProjectOnPlane(ct.forward, Vector3.up);
            _face = fwd.sqrMagnitude > 1e-4f
                ? Quaternion.LookRotation(fwd.normalized, Vector3.up)
                : Quaternion.LookRotation(ct.forward, ct.up);
            // Starts from the whole camera viewport and narrows it to the free rect when the
            // layout reports one.
            Rect sa = cam.pixelRect;
            float left = sa.xMin, right = sa.xMax, bottom = sa.yMin, top = sa.yMax;

            // Let the UI rebuild its layout so the read below is this frame's truth.
            Canvas.ForceUpdateCanvases();
            // The model works in the area the page leaves it.
            if (Ch3Layout.FreeRect(_mid, out Rect free))
            {
                left = free.xMin; right = free.xMax;
                bottom = free.yMin; top = free.yMax;
            }
            float targetW = Mathf.Max(50f, right - left);
            // Reserve the bottom and top bands, in UI points at the canvas scale.
            float barScale  = bottomReserve * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float selScale  = topReserve    * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float targetH   = Mathf.Max(50f, (top - bottom) - barScale - selScale - 20f);

            // World height of one screen pixel at the stage distance, so content
            // extents (world meters) map onto the reserved pixel rectangle.
            float scale = cam.orthographic ? cam.orthographicSize / d
                : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float wpp = d * scale / (sa.height * 0.5f);

            ContentExtents(out float hw, out float hh);
            // The smaller of the two ratios wins, with 6% kept as a margin. With targetH 800 and
            // hh 3 the height gives 400 × 0.0107 / 3 ≈ 1.427; with targetW 1000 and hw 3.6 the
            // width gives 500 × 0.0107 / 3.6 ≈ 1.486; so _fit ≈ 1.427 × 0.94 ≈ 1.341.
            _fit = Mathf.Min(targetH * 0.5f * wpp / hh, targetW * 0.5f * wpp / hw) * 0.94f;
            _lift = 0f;
        }

        // The 3D title stays hidden; the overlay line mirrors its text and colour.
        void MirrorTitle()
        {
            // Text and colour are written only when they differ, and the 3D label is switched off
            // only while it is active, so a steady frame writes nothing.
            if (!_title3D || !_titleLine) return;
            var labelGo = _title3D.gameObject;
            if (labelGo.activeSelf) labelGo.SetActive(false);
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        // Steers the camera composer so the model sits centred in the free area.
        void CenterOnModelArea()
        {
            // The screen position is an offset from the centre, and y is flipped because pixel y
            // grows upward. With a 1920 × 1080 screen, a free centre at x 1200 and a band from 100
            // to 700, the target is (0.125, 0.5 − 400/1080 ≈ 0.130). A band under 20 px falls back
            // to the whole free rect.
            if (!Ch3Layout.FreeRect(_mid, out Rect r)) return;        // pixel rect, known now
            var panner = GetComponent<CameraPanner>();
            var cam = panner ? panner.cam : null;
            if (!cam) return;
            var composer = cam.GetComponent<CinemachinePositionComposer>();
            if (!composer) return;

            float W = Screen.width, H = Screen.height;
            if (W < 1f || H < 1f) return;                            // no display yet

            // The band the model may occupy: free slot minus the reserved bands.
            float ds    = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float yMin  = r.yMin + bottomReserve * ds;
            float yMax  = r.yMax - topReserve * ds;
            if (yMax - yMin < 20f) { yMin = r.yMin; yMax = r.yMax; }

            Vector2 target = new Vector2(
                r.center.x / W - 0.5f,
                0.5f - ((yMin + yMax) * 0.5f) / H);

            var comp = composer.Composition;
            // Changes smaller than 1e-4 in screen units are not written back to the composer.
            if ((comp.ScreenPosition - target).sqrMagnitude < 1e-8f) return;   // no write
            comp.ScreenPosition = target;
            composer.Composition = comp;
        }

        Vector2 ToScreen(Vector3 world)
        {
            var cam = Cam;
            // Without a camera, or for a point behind it, the result is far off screen, so Pick
            // can never select it.
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 s = cam.WorldToScreenPoint(world);
            return s.z < 0f ? new Vector2(-9999f, -9999f) : new Vector2(s.x, s.y);
        }

        static Vector3 Rot(Vector3 v, float deg)
        {
            // Turns a vector counter-clockwise about Z and drops its z: (1,0,0) at 90° gives about
            // (0,1,0).
            float r = deg * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, 0f);
        }

        // ==================================================================
        // GRID ROWS
        // ==================================================================

        void GridRow(Transform parent, string[] cells, bool header, UnityAction click,
                     out List<TextMeshProUGUI> list, out Image bg)
        {
            // The header gets a clear background and each row a faint one. Only clickable rows
            // catch raycasts; their button has no keyboard navigation and a highlight brighter
            // than white, boosted by a 1.5 multiplier. The click listener is added on every build,
            // not just on fresh ones.
            var root = UiRect(header ? "Header" : "Row", parent, true);
            bool fresh = _fresh;
            bg = Get<Image>(root.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 128f / 36f;
                bg.color = header ? new Color(0, 0, 0, 0) : new Color(1f, 1f, 1f, 0.03f);
                bg.raycastTarget = click != null;

                var h = Get<HorizontalLayoutGroup>(root.gameObject);
                h.padding = new RectOffset(6, 6, 6, 6); h.spacing = 4f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;   // cell heights are
                h.childForceExpandWidth = true; h.childForceExpandHeight = false; // content-driven
            }
            if (click != null)
            {
                var b = Get<Button>(root.gameObject);
                if (fresh)
                {
                    b.targetGraphic = bg; b.navigation = new Navigation { mode = Navigation.Mode.None };
                    var cb = b.colors; cb.highlightedColor = new Color(1.3f, 1.3f, 1.4f); cb.colorMultiplier = 1.5f; b.colors = cb;
                }
                b.onClick.AddListener(click);
            }

            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // Header cells are 13-point bold muted text. In data rows the first cell is
                // 15-point bold white with flex weight 1.4, and the other cells are 14-point
                // normal text with weight 1, so the first column takes a larger share of the
                // width.
                var t = Txt(root, cells[i], header ? 13f : (i == 0 ? 15f : 14f),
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
    }
}
