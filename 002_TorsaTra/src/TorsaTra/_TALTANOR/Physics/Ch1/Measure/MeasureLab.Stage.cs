/*
 * Builds, resets and runs a measuring laboratory scene for the tab chosen by a clamped part index.
 * EnsureBuilt removes anything generated earlier, upgrades look settings saved by older build
 * versions, and then composes the 3D stage and its UI. OpenTab resets that tab's models and
 * interface. Each frame, Update advances the tab's simulation and effects with a capped, pausable
 * timestep, turns short pointer presses into taps, and ApplyStage rescales the stage so its
 * content fills the screen area the UI leaves free. LateUpdate then realigns captions, the title
 * and the room after the camera has moved.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3;
using Script.NewInputSystem;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        /// <summary>
        /// Destroys generated children and owned objects, then empties every cache and reference. A
        /// rebuild therefore starts with no handles to objects from the previous build.
        /// </summary>
        void ClearBuilt()
        {
            // Includes inactive children; the root is skipped so this component's own object is
            // never destroyed, and only DontSave-flagged objects are treated as generated.
            foreach (var tr in GetComponentsInChildren<Transform>(true))
                if (tr && tr != transform && (tr.gameObject.hideFlags & HideFlags.DontSave) != 0)
                    Zap(tr.gameObject);
            // Owned objects can sit outside this hierarchy, so they are destroyed separately;
            // entries that are already gone are skipped.
            foreach (var o in _owned) if (o) Zap(o);
            _owned.Clear(); ClearRoomRefs(); _assets.Clear(); _occ.Clear(); _billboards.Clear(); _lights.Clear();
            _widths.Clear(); _tabCards.Clear(); _pauseBtns.Clear(); _sparks.Clear(); _motes.Clear(); _confetti.Clear();
            _letters.Clear(); _actions.Clear(); _result3D = null; _title3D = null; _puffs.Clear();
            ClearCellRefs(); ClearCaRefs(); ClearSgRefs(); ClearRuRefs(); ClearSiRefs(); ClearRealRefs(); ClearGuideRefs();
            // One control root and pane slot for each part index from 0 to 4.
            for (int i = 0; i < 5; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
        }

        /// <summary>
        /// Returns early only when the build flag is set and the stage, view and UI roots all still
        /// exist; losing any of them forces a full rebuild.
        /// </summary>
        void EnsureBuilt()
        {
            if (_built && _stage && _view && _uiRoot) return;
            // Setting _upgrade before the look presets run records that the saved settings predate
            // BuildVersion.
            ClearBuilt(); ResolveFont(); _layer = gameObject.layer; _sceneChanged = false; _upgrade = buildVersion < BuildVersion;
            // The presets run in ascending order. For example, a saved version of 3 gets
            // ReferenceLook, NaturalLook and PremiumLook, and also has actionsInPanel and sceneFog
            // switched off.
            if (buildVersion < 4) ReferenceLook();
            if (buildVersion < 11) NaturalLook();
            if (buildVersion < 20) PremiumLook();
            if (buildVersion < 21) { actionsInPanel = false; sceneFog = false; }
            // Previously saved UI, sky and stage objects are removed so the fresh build does not
            // sit beside them.
            if (buildVersion < BuildVersion) DropPersisted();
            BuildStage(); BuildUI(); Ch3Layout.Polish(_uiRoot); _built = true;
            // The version is stamped, and the scene flagged as changed, only outside play mode; in
            // play mode the upgrade steps run again on every build.
            if (_upgrade && !Application.isPlaying) { buildVersion = BuildVersion; _sceneChanged = true; }
            _upgrade = false;
        }

        /// <summary>
        /// DestroyImmediate removes the objects before BuildStage creates replacements with the
        /// same names in the same call.
        /// </summary>
        void DropPersisted()
        {
            foreach (var name in new[] { UiName, SkyName, "Target/Measure Stage" })
            {
                var t = transform.Find(name);
                if (t) DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// Clamped to 0–4. Parts 3 and 4 both take the default branch of the per-tab switches.
        /// </summary>
        int Part { get { return Mathf.Clamp(part, 0, 4); } }

        // Built at world (0,0,0), then scaled and moved wholesale into place at run time.
        void BuildStage()
        {
            // The stage goes under a "Target" child when one exists, otherwise under this object.
            var target = transform.Find("Target");
            _stage = Node(StageName, target ? target : transform, true).transform;
            // The sky hangs off this transform rather than the stage; LateUpdate copies the stage
            // position onto it.
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, 6f, 8f), Hex("dce6ff"), 0.28f);
                AddLight(_view, "Fill Light", new Vector3(-6f, 4f, -14f), Hex("fff4e6"), 0.32f);
            }
            BuildConfetti();
            BuildSparks();
            BuildPuffs(_view, 140);

            // _bake is true only while the tab and room are built in edit mode.
            _bake = !Application.isPlaying;
            // Poses of everything already under the view (lights, effects) are captured before the
            // tab builders and BuildRoom run, then put back by Restore; objects created after the
            // snapshot are not included.
            var anchors = Snapshot(_view);
            switch (Part)
            {
                case 0: BuildCaStage(); break;
                case 1: BuildSgStage(); break;
                case 2: BuildRuStage(); break;
                default: BuildSiStage(); break;
            }
            BuildRoom();
            _bake = false; Restore(anchors);
            AddKeySpot(); AddSoftLights();
            Realize(_view);

            // The screen's own banner (hidden: the chrome already shows the tab name).
            _title3D = Label(_view, "", CLabel, 4.4f, "Title Label");
            _title3D.gameObject.SetActive(false);
        }

        /// <summary>
        /// Records local position, rotation, scale and active state for each descendant except the
        /// root and DontSave-flagged objects; a missing root yields an empty list.
        /// </summary>
        static List<Pose> Snapshot(Transform root)
        {
            var l = new List<Pose>();
            if (!root) return l;
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
            {
                if (t == root || (t.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                l.Add(new Pose { t = t, p = t.localPosition, r = t.localRotation, s = t.localScale, on = t.gameObject.activeSelf });
            }
            return l;
        }

        /// <summary>
        /// Entries whose transform was destroyed in the meantime are skipped, and SetActive is
        /// called only when the state actually differs.
        /// </summary>
        static void Restore(List<Pose> list)
        {
            foreach (var e in list)
            {
                if (!e.t) continue;
                e.t.localPosition = e.p; e.t.localRotation = e.r; e.t.localScale = e.s;
                if (e.t.gameObject.activeSelf != e.on) e.t.gameObject.SetActive(e.on);
            }
        }

        void SetTitle(string s, Color c) { SetLabel(_title3D, s, c); }

        // ----- control cards (one group per tab; the shared InputPanel shows the active one) -----
        void BuildControls(Transform content)
        {
            // The guide card is added first, so it precedes the tab's own controls among the
            // content's children.
            if (showGuideCard) BuildGuideCard(content);
            switch (Part)
            {
                case 0: BuildCaControls(content); break;
                case 1: BuildSgControls(content); break;
                case 2: BuildRuControls(content); break;
                default: BuildSiControls(content); break;
            }
        }

        void BuildInfo(Transform content)
        {
            BuildMagnifier(content);
            switch (Part)
            {
                case 0: BuildCaInfo(content); break;
                case 1: BuildSgInfo(content); break;
                case 2: BuildRuInfo(content); break;
                default: BuildSiInfo(content); break;
            }
        }

        void ShowLayer()
        {
            // The bit for this object's layer, for example layer 8 gives 256. It is OR-ed into
            // every MainCamera-tagged camera and into Cam, and no other bits are removed.
            int bit = 1 << gameObject.layer;
            foreach (var c in Camera.allCameras)
                if (c && c.CompareTag("MainCamera") && (c.cullingMask & bit) == 0) c.cullingMask |= bit;
            var cam = Cam;
            if (cam && (cam.cullingMask & bit) == 0) cam.cullingMask |= bit;
        }

        // Phones and tablets cannot afford the laboratory's full lighting rig: shadows are
        // switched off and the extra stage lamps are disabled in play mode.
        // Scene authoring is a no-op; its lights stay so the designer's scene never changes.
        void MobileLite()
        {
            // Runs at most once per play session because _lite latches, and never in edit mode or
            // before the view exists.
            if (_lite || !Application.isPlaying || !_view) return;
            bool mobile = Application.isMobilePlatform;
            // A frame rate is applied only on mobile, and only when no target has been set (zero
            // or negative).
            if (mobile && mobileFrameRate > 0 && Application.targetFrameRate <= 0)
                Application.targetFrameRate = mobileFrameRate;
            // The platform picks which switch decides whether the lighting is trimmed.
            if (!(mobile ? liteOnMobile : liteOnDesktop)) return;
            _lite = true;
            foreach (var r in _view.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = ShadowCastingMode.Off; r.receiveShadows = false;
            }
            foreach (var l in _view.GetComponentsInChildren<Light>(true))
            {
                l.shadows = LightShadows.None;                // every moving shadow is an extra pass
                if (l != _keySpot && l != _tableLight && l.name != "Key Light" && l.name != "Fx Light")
                    l.enabled = false;                        // fill / rim / backdrop only add cost
            }
            // Disables the probe and resets its counter.
            if (_probe) { _probe.enabled = false; _probeIn = 0; }
        }

        void OpenTab()
        {
            // Visibility and lighting are settled before the tab state is reset and its UI mode
            // shown.
            ShowLayer(); MobileLite(); ApplySceneLight();
            _tab = Part; ResetModels(); ShowModeUI(_tab);
            SetText(_hint, MeasureContent.Hints[_tab]);
            // A value of 1 scrolls the input panel to its top.
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            // Queues a refit and then poses the stage immediately with a zero timestep.
            UpdateBadge(); RefitSoon(); ApplyStage(0f);
        }

        void ResetModels()
        {
            // Unpausing and clearing overlays and effects happens before the tab-specific reset.
            _paused = false; UpdatePauseUI(); HideFlash(); HideResult(); ShowTip("");
            ClearConfetti(); ClearSparks(); ClearPuffs();
            switch (Part)
            {
                case 0: ResetCa(); break;
                case 1: ResetSg(); break;
                case 2: ResetRu(); break;
                default: ResetSi(); break;
            }
        }

        void UpdateBadge()
        {
            string s;
            // _tab comes from Part in OpenTab, so it selects the same branch as the builders.
            switch (_tab) { case 0: s = CaBadge(); break; case 1: s = SgBadge(); break; case 2: s = RuBadge(); break; default: s = SiBadge(); break; }
            SetText(_badge, s);
        }

        /// <summary>
        /// 30 frames of refitting give canvas and layout changes time to settle before the fit
        /// stops updating.
        /// </summary>
        void RefitSoon() { _fitFrames = 30; }   // lets any canvas and control change land
        void SetExtents(float hw, float hh) { _hw = hw; _hh = hh; RefitSoon(); }

        // -------------------------------------------------------------------- per-frame loop
        void Update()
        {
            if (!_built) return;
            StepProbe();
            // In edit mode only the stage pose is reapplied; no simulation runs.
            if (!Application.isPlaying) { ApplyStage(0f); return; }   // the stage is composed from edit mode on
            LockCameraStep(); // keep the camera still before anything else can see its transform
            // Caps the step at 50 ms, so a 0.2 s hitch advances the scene by only 0.05 s.
            float dtScaled = Mathf.Min(Time.deltaTime, 0.05f);
            // While paused, the tab model, sparks and puffs get a zero step. Flash and result
            // timers and confetti keep using dtScaled, and stars and motes follow Time.time, so
            // they keep moving.
            float sdt = _paused ? 0f : dtScaled;

            TwinkleStars(Time.time);
            if (_flashT > 0f) { _flashT -= dtScaled; if (_flashT <= 0f) HideFlash(); }
            if (_resultT > 0f) { _resultT -= dtScaled; if (_resultT <= 0f) HideResult(); }

            _clock += sdt;
            switch (_tab)
            {
                case 0: UpdateCa(sdt); break;
                case 1: UpdateSg(sdt); break;
                case 2: UpdateRu(sdt); break;
                default: UpdateSi(sdt); break;
            }
            StepGuide();
            StepSparks(sdt);
            StepMotes(Time.time);
            StepConfetti(dtScaled);
            StepPuffs(sdt);
            HandlePointer();

            var sz = new Vector2(Screen.width, Screen.height);
            // A change in screen size schedules a refit.
            if (sz != _lastScreen) { _lastScreen = sz; RefitSoon(); }
            ApplyStage(dtScaled);
        }

        // Runs late (script order 1000), so the frame renders the captions where the camera framed them.
        void LateUpdate()
        {
            if (!_built) return;
            if (Application.isPlaying)
            {
                // Only in play mode are captions and the result and title boxes kept inside the
                // free area.
                Ch3Layout.KeepCaptions(_mid);
                Ch3Layout.KeepInFree(_resultBox, _mid, 20f);
                Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitle();
            // Room follows the stage.
            if (_sky && _stage) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        /// <summary>
        /// Reserves 24 UI units at the top when the title is hidden.
        /// </summary>
        float TopRes { get { return showTitle ? topReserve : 24f; } }
        /// <summary>
        /// The full bottom reserve applies when actions are outside the panel or the tip bar is
        /// shown; otherwise it is 36.
        /// </summary>
        float BottomRes { get { return !actionsInPanel || showTipBar ? bottomReserve : 36f; } }

        // The camera stays still on the instrument tabs.
        bool CamLocked { get { return freezeCameraOnInstruments && Part <= 2; } }

        // Keeps CameraPanner aligned with freezeCameraOnInstruments every frame.
        void LockCameraStep()
        {
            // Warns only once; without a panner the method returns every frame.
            if (!_pan) _pan = GetComponent<CameraPanner>();
            if (!_pan)
            {
                if (!_panWarned)
                    Debug.LogWarning("[MeasureLab] '" + name + "' has no CameraPanner, so the camera cannot turn or zoom. " +
                                     "Reopen the scene so it is wired again.", this);
                _panWarned = true; return;
            }
            // The panner is off while the camera is locked or a drag is in progress.
            bool want = !CamLocked && !_dragging;
            if (_pan.enabled != want) _pan.enabled = want;
        }

        // ------------------------------------------------- input (New Input System) ----
        // Where a touch started, so a drag is not taken for a tap.

        void HandlePointer()
        {
            var p = UnityEngine.InputSystem.Pointer.current;
            if (p == null) return;
            // A pointer consumed by a drag cancels any pending tap.
            if (DragPointer(p)) { _down = false; return; }
            // A press that starts over UI does not arm a tap.
            if (p.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = p.position.ReadValue(); }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            var pos = p.position.ReadValue();
            // Tap tolerance scales with screen height: 8 px at 1080, 16 px at 2160.
            float r = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > r * r) return;   // a drag, not a tap
            switch (_tab)
            {
                // Only parts 3 and 4 react to taps.
                case 3: case 4: SiClick(pos); break;
            }
        }

        // Nearest visible transform within a grab radius scaled to the screen height.
        int Pick(Vector2 pos, IList<Transform> list)
        {
            // The grab radius is 46 px at 1080 height. The method returns -1 when nothing is
            // inside it, and the strict comparison keeps the earlier index on ties.
            int best = -1; float bestD = 46f * Screen.height / 1080f;
            for (int i = 0; i < list.Count; i++)
            {
                var t = list[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                float d = (ToScreen(t.position) - pos).magnitude;
                if (d >= bestD) continue;
                bestD = d; best = i;
            }
            return best;
        }

        // Also checks the primary touch, which the parameterless check does not cover.
        static bool OverUI()
        {
            // Without an EventSystem, nothing counts as over UI.
            var es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            var ts = Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        // ------------------------------------------- perspective-aware layout and stage pose
        // Half extents of the current tab's content, as set by SetExtents.
        void ContentExtents(out float hw, out float hh) { hw = _hw; hh = _hh; }

        void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;
            if (Application.isPlaying) CenterOnModelArea();
            var cam = Cam;
            if (cam)
            {
                // Re-fit after any canvas rebuild (mode readouts on screen) so the content and
                // its measured extents are seen from the same camera.
                if (_fitFrames > 0 || !Application.isPlaying)
                {
                    // In play mode the fit runs only while the countdown lasts; in edit mode it
                    // runs on every call.
                    if (_fitFrames > 0) _fitFrames--;
                    FitToFreeArea(cam);
                }
            }
            // The view faces the flattened camera direction, and stageOffset is applied in that
            // turned frame.
            _view.rotation = _face; _view.position = _stage.position + _face * stageOffset;
            // Dividing by the parent's world scale makes the view's world scale equal f. For
            // example, a parent scale of 2, _fit 0.5 and stageScale 1 give local 0.25 and world
            // 0.5. The floor avoids division by zero.
            float parent = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float f = _fit * stageScale;
            _view.localScale = Vector3.one * (f / parent);
            UpdateLights(f); UpdateWidths(f); StepFxLights(f);
        }

        // Solves the scale at which the content fills the free screen area, with a 6% margin,
        // and turns the stage to face the camera.
        void FitToFreeArea(Camera cam)
        {
            // Depth of the stage pivot along the camera's forward axis, never below 0.05.
            var tr = cam.transform; var pivot = _stage.position; float dist = Mathf.Max(0.05f, Vector3.Dot(pivot - tr.position, tr.forward)); float fov = cam.fieldOfView;
            if (Application.isPlaying)
            {
                if (!_pan) _pan = GetComponent<CameraPanner>();
                var vcam = _pan ? _pan.cam : null;
                if (vcam)
                {
                    // The cached composer is refreshed when the virtual camera's object changes.
                    if (!_composer || _composer.gameObject != vcam.gameObject) _composer = vcam.GetComponent<CinemachinePositionComposer>();
                    tr = vcam.transform;
                    if (_composer) dist = Mathf.Max(0.05f, _composer.CameraDistance);
                    fov = vcam.Lens.FieldOfView;
                }
            }
            // Orbits stay horizontal.
            var flat = Vector3.ProjectOnPlane(tr.forward, Vector3.up);
            // Looking straight up or down leaves almost no horizontal direction, so the full
            // camera rotation is used instead.
            _face = flat.sqrMagnitude > 1e-4f ? Quaternion.LookRotation(flat.normalized, Vector3.up) : Quaternion.LookRotation(tr.forward, tr.up);
            var pr = cam.pixelRect; float left = pr.xMin, right = pr.xMax, bottom = pr.yMin, top = pr.yMax;
            // Forces a layout pass so FreeRect reads the current canvas geometry.
            Canvas.ForceUpdateCanvases();
            Rect free;
            if (Ch3Layout.FreeRect(_mid, out free))
            {
                left = free.xMin; right = free.xMax; bottom = free.yMin; top = free.yMax;
            }
            float pw = Mathf.Max(50f, right - left);
            float sc = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float botRes = BottomRes * sc, topRes = TopRes * sc;   // both live on _uiRoot, so their world heights scale with the captions
            // Usable height is the free rect minus the top and bottom reserves and 20 px, never
            // less than 50.
            float ph = Mathf.Max(50f, top - bottom - botRes - topRes - 20f);
            float viewH = cam.orthographic ? cam.orthographicSize / dist : Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
            // World units per pixel at the pivot depth. For a 60° field of view, distance 10 and a
            // 1080 px viewport: 10 × 0.577 / 540 ≈ 0.0107.
            float wppY = dist * viewH / (pr.height * 0.5f);
            float hw, hh; ContentExtents(out hw, out hh);
            // Takes the tighter of the height and width fits, then applies a 6% margin. Example:
            // ph 800 with hh 2 gives 2.14, pw 1600 with hw 5 gives 1.71, so _fit ≈ 1.61.
            _fit = Mathf.Min(ph * 0.5f * wppY / hh, pw * 0.5f * wppY / hw) * 0.94f;
        }

        void MirrorTitle()
        {
            // The title block and hint follow showTitle and showHint on every frame.
            if (_titleBlock && _titleBlock.gameObject.activeSelf != showTitle) _titleBlock.gameObject.SetActive(showTitle);
            if (_hint && _hint.gameObject.activeSelf != showHint) _hint.gameObject.SetActive(showHint);
            if (!_title3D || !_titleLine) return;                      // not composed yet
            if (_title3D.gameObject.activeSelf) _title3D.gameObject.SetActive(false);  // chrome bar replaces it
            // Text and colour are assigned only when they differ.
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        void CenterOnModelArea()
        {
            Rect content;
            if (!Ch3Layout.FreeRect(_mid, out content)) return;
            if (!_pan) _pan = GetComponent<CameraPanner>();
            var ind = _pan ? _pan.cam : null;
            if (!ind) return;
            if (!_composer || _composer.gameObject != ind.gameObject) _composer = ind.GetComponent<CinemachinePositionComposer>();
            var composer = _composer;
            if (!composer) return;
            float w = Screen.width, h = Screen.height;
            if (w < 1f || h < 1f) return;
            float sc = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            // The vertical band that stays inside the free rect once the reserves are removed.
            float lo = content.yMin + BottomRes * sc;
            float hi = content.yMax - TopRes * sc;
            // A band under 20 px falls back to the whole free rect.
            if (hi - lo < 20f) { lo = content.yMin; hi = content.yMax; }
            // Offset from the screen centre as a fraction of the screen, with y flipped because
            // screen pixels grow upward. Example: w 1920 and centre x 1200 give 0.125; lo 100, hi
            // 900 and h 1080 give about 0.037.
            var anchor = new Vector2(content.center.x / w - 0.5f, 0.5f - (lo + hi) * 0.5f / h);
            var comp = composer.Composition;
            // An unchanged anchor is not written back.
            if ((comp.ScreenPosition - anchor).sqrMagnitude < 1e-8f) return;
            comp.ScreenPosition = anchor; composer.Composition = comp;
        }

        Vector2 ToScreen(Vector3 world)
        {
            // Points behind the camera, or with no camera, map far off screen, so Pick never
            // selects them.
            var c = Cam; if (!c) return new Vector2(-9999, -9999);
            var sp = c.WorldToScreenPoint(world);
            return sp.z < 0 ? new Vector2(-9999, -9999) : new Vector2(sp.x, sp.y);
        }

        // ------------------------------------------------------------------- shared widgets
        void GridRow(Transform parent, string[] cells, bool header,
                     out List<TextMeshProUGUI> list)
        {
            var row = UiRect(header ? "Header" : "Row", parent, true);
            var bg = Get<Image>(row.gameObject);
            // Row styling is applied only when _fresh is set; the cells are created either way.
            if (_fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 3.5555556f;
                bg.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0.03f);
                bg.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(row.gameObject);
                hl.padding = new RectOffset(6, 6, 6, 6); hl.spacing = 4f;
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = true; hl.childControlHeight = true; hl.childForceExpandWidth = true; hl.childForceExpandHeight = false;
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // Headers use 13 pt muted bold text, the first column 15 pt white bold, and the
                // other columns 14 pt stage ink.
                var cell = Txt(row, cells[i], header ? 13f : i == 0 ? 15f : 14f,
                               header ? CMuted : i == 0 ? Color.white : CStageInk,
                               header || i == 0 ? FontStyles.Bold : FontStyles.Normal,
                               TextAlignmentOptions.Midline, "Cell");
                // The first column gets 1.4 times the flexible width of the others.
                if (_fresh) { cell.lineSpacing = 0f; Flex(cell.gameObject, i == 0 ? 1.4f : 1f); }
                list.Add(cell);
            }
        }

        static void ClearChildren(Transform t)
        {
            if (!t) return;
            var kids = new List<GameObject>();
            // Children are copied first so the hierarchy is not changed while it is being
            // enumerated.
            foreach (Transform c in t) kids.Add(c.gameObject);
            // Each child is deactivated before removal, so it disappears at once even if
            // destruction is deferred.
            foreach (var k in kids) { k.SetActive(false); Zap(k); }
        }

        /// <summary>
        /// Quadratic ease-in-out: 0.25 maps to 0.125, 0.5 to 0.5 and 0.75 to 0.875.
        /// </summary>
        static float Smooth(float t) { return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f; }
        static float Rnd(float a, float b) { return UnityEngine.Random.Range(a, b); }
        static Vector3 RndV(float a, float b) { return new Vector3(Rnd(a, b), Rnd(a, b), Rnd(a, b)); }

        /// <summary>
        /// Before the answer is revealed, every pill is enabled, unselected and clickable. After
        /// it, buttons lock, the right pill turns green, a wrong pick turns red and all other pills
        /// are disabled. A correct pick shows green because the right-answer check comes first.
        /// </summary>
        void MarkPills(List<Pill> pills, bool revealed, int right, int picked)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                SetPillOn(pills[i], false);
                SetPillDisabled(pills[i], revealed && i != right && i != picked);
                if (pills[i].button) pills[i].button.interactable = !revealed;
                if (!revealed) continue;
                if (i == right) pills[i].fill.color = Hex("2f9e44");
                else if (i == picked) pills[i].fill.color = Hex("6b2027");
            }
        }
        /// <summary>
        /// Chosen pills show as selected only until the answer is revealed. After that, correct
        /// ones turn green, wrongly chosen ones red, and unchosen wrong ones fade to 0.4 alpha.
        /// </summary>
        void MarkMulti(List<Pill> pills, HashSet<int> chosen, bool revealed, ICollection<int> right)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                bool c = chosen.Contains(i);
                SetPillOn(pills[i], c && !revealed); SetPillDisabled(pills[i], false);
                if (pills[i].button) pills[i].button.interactable = !revealed;
                if (!revealed) continue;
                if (right.Contains(i)) pills[i].fill.color = Hex("2f9e44");
                else if (c) pills[i].fill.color = Hex("6b2027");
                else pills[i].group.alpha = 0.4f;
            }
        }

        /// <summary>
        /// Wraps the text in a TextMeshPro rich-text colour tag.
        /// </summary>
        static string Q(string s) { return "<color=#A9CFC9>" + s + "</color>"; }
    }
}
