/*
 * Builds and runs the electrolysis lab stage. EnsureBuilt clears any previously generated objects,
 * then builds the 3D stage and the UI. The clamped part number then routes building, controls,
 * info, resets, badges and per-frame updates to that part's methods. Update advances timers and
 * the simulation with a pause-aware delta, turns taps into clicks and calls ApplyStage. ApplyStage
 * refits the view's scale and facing to the free screen area over a countdown of frames.
 * LateUpdate keeps UI boxes inside the free area, copies the hidden 3D title into the UI title
 * line and keeps the sky centred on the stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Cinemachine;
using TorsaTra._SSC.Chemistry.Ch3;
using Script.NewInputSystem;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        /// <summary>
        /// Destroys generated children, meaning those flagged DontSave or DontSaveInEditor,
        /// including inactive ones, plus every tracked object in _owned. It then empties every
        /// cache and part reference so a rebuild starts from nothing.
        /// </summary>
        void ClearBuilt()
        {
            foreach (var tr in GetComponentsInChildren<Transform>(true))
                if (tr && tr != transform && (tr.gameObject.hideFlags & (HideFlags.DontSave | HideFlags.DontSaveInEditor)) != 0) Zap(tr.gameObject);
            foreach (var o in _owned) if (o) Zap(o);
            _owned.Clear(); _assets.Clear(); _occ.Clear(); _billboards.Clear(); _lights.Clear(); _widths.Clear(); _tabCards.Clear(); _pauseBtns.Clear();
            _sparks.Clear(); _motes.Clear(); _confetti.Clear(); _letters.Clear(); _actions.Clear(); _result3D = null; _title3D = null; _puffs.Clear();
            ClearCellRefs();
            ClearCdRefs(); ClearSaRefs(); ClearWaRefs(); ClearUsRefs(); ClearRealRefs(); ClearGuideRefs();
            // Four slots, one per part.
            for (int i = 0; i < 4; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
        }

        /// <summary>
        /// Returns early only while the built flag is set and the stage, view and UI root still
        /// exist. If any of them has been destroyed, everything is cleared and rebuilt.
        /// </summary>
        void EnsureBuilt()
        {
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // A buildVersion below 1 marks older persisted hierarchy, which is removed before
            // building.
            _upgrade = buildVersion < 1;
            if (buildVersion < 1) DropPersisted();

            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            _built = true;
            // The version is bumped and the scene marked changed only in edit mode, so in play
            // mode the upgrade path runs again on each build.
            if (_upgrade && !Application.isPlaying) { buildVersion = 1; _sceneChanged = true; }
            _upgrade = false;
        }

        void DropPersisted()
        {
            // The stage is looked up under "Target" because BuildStage parents it there when that
            // child exists.
            foreach (var n in new[] { UiName, SkyName, "Target/" + StageName })
            {
                var t = transform.Find(n);
                if (t) DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// Out-of-range values are clamped, so part 7 gives 3 and -2 gives 0. The switches below
        /// therefore treat 3 as their default case.
        /// </summary>
        int Part => Mathf.Clamp(part, 0, 3);

        void BuildStage()
        {
            var parent = transform.Find("Target");
            // The sky is a sibling at the root, while the view and its lights sit under the stage,
            // so they move and scale with it.
            _stage = Node(StageName, parent ? parent : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8, 12, -10), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10, -6, 8), Hex("c4b5fd", 1f), 0.55f);
                AddLight(_view, "Fill Light", new Vector3(0, 3, -14), Hex("ffe8c2", 1f), 0.4f);
            }
            BuildConfetti();
            BuildSparks();
            BuildPuffs(_view, 140);

            // Each part gets 30 motes in a box of its own size and tint, followed by its own stage
            // content.
            switch (Part)
            {
                case 0:
                    BuildMotes(30, new Vector3(4.4f, 3.2f, 1.6f), Vector3.zero, Hex("f8a5c8", 1f));
                    BuildCdStage();
                    break;
                case 1:
                    BuildMotes(30, new Vector3(4.6f, 3f, 1.6f), Vector3.zero, Hex("ffe066", 1f));
                    BuildSaStage();
                    break;
                case 2:
                    BuildMotes(30, new Vector3(4.6f, 3f, 1.6f), Vector3.zero, Hex("ffc9a8", 1f));
                    BuildWaStage();
                    break;
                default:
                    BuildMotes(30, new Vector3(4.4f, 3f, 1.6f), Vector3.zero, Hex("b2f2bb", 1f));
                    BuildUsStage();
                    break;
            }
            AddKeySpot();
            Realize(_view);
            // The 3D title label starts hidden. MirrorTitle keeps it hidden and copies its text
            // and colour into the UI title line.
            _title3D = Label(_view, "", CLabel, 4.4f, "Title Label", false);
            _title3D.gameObject.SetActive(false);
        }

        void SetTitle(string s, Color c) => SetLabel(_title3D, s, c);

        void BuildControls(Transform content)
        {
            BuildGuideCard(content);
            switch (Part)
            {
                case 0: BuildCdControls(content); break;
                case 1: BuildSaControls(content); break;
                case 2: BuildWaControls(content); break;
                default: BuildUsControls(content); break;
            }
        }

        void BuildInfo(Transform content)
        {
            switch (Part)
            {
                case 0: BuildCdInfo(content); break;
                case 1: BuildSaInfo(content); break;
                case 2: BuildWaInfo(content); break;
                default: BuildUsInfo(content); break;
            }
        }

        void OpenTab()
        {
            // The tab always follows the clamped part. Calling ApplyStage with zero delta lays out
            // the view at once, without advancing anything.
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, ElectroContent.Hints[_tab]);
            // A vertical normalized position of 1 scrolls the input panel to its top.
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }

        /// <summary>
        /// Unpauses and clears flash, result, tip and effects before the part-specific reset, so
        /// the reset starts from a quiet stage.
        /// </summary>
        void ResetModels()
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
                case 0: ResetCd(); break;
                case 1: ResetSa(); break;
                case 2: ResetWa(); break;
                default: ResetUs(); break;
            }
        }

        void UpdateBadge()
        {
            string txt;
            switch (_tab)
            {
                case 0: txt = CdBadge(); break;
                case 1: txt = SaBadge(); break;
                case 2: txt = WaBadge(); break;
                default: txt = UsBadge(); break;
            }
            SetText(_badge, txt);
        }

        /// <summary>
        /// ApplyStage refits for the next six calls in play mode. Screen size changes and new
        /// extents restart this countdown.
        /// </summary>
        void RefitSoon() => _fitFrames = 6;

        void SetExtents(float hw, float hh)
        {
            _hw = hw; _hh = hh;
            RefitSoon();
        }

        /// <summary>
        /// In edit mode only the stage layout is applied. In play mode the delta is capped at 0.05
        /// s, so a 0.2 s hitch advances only 0.05 s.
        /// </summary>
        void Update()
        {
            if (!_built) return;
            if (!Application.isPlaying) { ApplyStage(0f); return; }
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            // While paused, sdt is zero: the simulation, sparks and puffs freeze, but flash and
            // result timers and confetti keep running on dt, and stars and motes keep running on
            // Time.time.
            float sdt = _paused ? 0f : dt;

            TwinkleStars(Time.time);

            if (_flashT > 0f) { _flashT -= dt; if (_flashT <= 0f) HideFlash(); }
            if (_resultT > 0f) { _resultT -= dt; if (_resultT <= 0f) HideResult(); }

            _clock += sdt;
            switch (_tab)
            {
                case 0: UpdateCd(sdt); break;
                case 1: UpdateSa(sdt); break;
                case 2: UpdateWa(sdt); break;
                default: UpdateUs(sdt); break;
            }
            StepGuide();
            StepSparks(sdt);
            StepMotes(Time.time);
            StepConfetti(dt);
            StepPuffs(sdt);

            HandlePointer();

            var sz = new Vector2(Screen.width, Screen.height);
            // A change in screen size restarts the refit countdown.
            if (sz != _lastScreen) { _lastScreen = sz; RefitSoon(); }

            ApplyStage(dt);
        }

        void LateUpdate()
        {
            if (!_built) return;
            if (Application.isPlaying)
            {
                Ch3Layout.KeepCaptions(_mid);
                Ch3Layout.KeepInFree(_resultBox, _mid, 20f);
                Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitle();
            // The sky follows the stage's position only, not its rotation or scale.
            if (_sky && _stage) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        /// <summary>
        /// A tap counts only if the press began outside UI and the release lands within 8 px scaled
        /// to a 1080-tall screen, for example 16 px on a 2160-tall screen. Only tab 2 reacts to
        /// taps.
        /// </summary>
        void HandlePointer()
        {
            var p = UnityEngine.InputSystem.Pointer.current;
            if (p == null) return;
            if (p.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = p.position.ReadValue(); }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            var pos = p.position.ReadValue();
            float cap = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > cap * cap) return;
            if (_tab == 2) WaClick(pos);
        }

        /// <summary>
        /// Returns the index of the active transform whose screen position is nearest the pointer
        /// within 46 px at 1080 height, or -1 if none qualify. Points behind the camera map to
        /// -9999 and never win.
        /// </summary>
        int Pick(Vector2 pos, IList<Transform> list)
        {
            int best = -1; float bd = 46f * Screen.height / 1080f;
            for (int i = 0; i < list.Count; i++)
            {
                var t = list[i]; if (!t || !t.gameObject.activeInHierarchy) continue;
                float d = (ToScreen(t.position) - pos).magnitude;
                if (d < bd) { bd = d; best = i; }
            }
            return best;
        }

        /// <summary>
        /// Adds a check against the primary touch's id while it is pressed, since the parameterless
        /// call tests the default pointer.
        /// </summary>
        static bool OverUI()
        {
            var es = UnityEngine.EventSystems.EventSystem.current; if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            var ts = UnityEngine.InputSystem.Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        void ContentExtents(out float hw, out float hh)
        {
            hw = _hw; hh = _hh;
        }

        /// <summary>
        /// The view is turned to _face and offset from the stage by stageOffset in that rotated
        /// frame. Its local scale divides out the stage's lossy scale so its world scale equals
        /// _fit * stageScale. For example, a stage lossy scale of 2, _fit of 0.5 and stageScale of
        /// 1 give a local scale of 0.25 and a world scale of 0.5.
        /// </summary>
        void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;
            if (Application.isPlaying) CenterOnModelArea();
            var cam = Cam;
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
            StepFxLights(s);
        }

        void FitToFreeArea(Camera cam)
        {
            var cTr = cam.transform;
            var sp = _stage.position;
            // Depth is measured along the camera's forward axis and floored at 0.05 so the scale
            // below never collapses.
            float cd = Mathf.Max(0.05f, Vector3.Dot(sp - cTr.position, cTr.forward));

            // Facing uses the camera's forward flattened onto the horizontal plane. A camera
            // looking straight down falls back to its own forward and up.
            var fwd = Vector3.ProjectOnPlane(cTr.forward, Vector3.up);
            _face = fwd.sqrMagnitude > 1e-4f ? Quaternion.LookRotation(fwd.normalized, Vector3.up)
                                             : Quaternion.LookRotation(cTr.forward, cTr.up);

            var pr = cam.pixelRect;
            float fxMin = pr.xMin, fxMax = pr.xMax, fyBot = pr.yMin, fyTop = pr.yMax;
            Canvas.ForceUpdateCanvases();
            // The free rect from the layout replaces the full camera pixel rect when one is
            // available.
            if (Ch3Layout.FreeRect(_mid, out var fr))
            {
                fxMin = fr.xMin; fxMax = fr.xMax; fyBot = fr.yMin; fyTop = fr.yMax;
            }
            float pw = Mathf.Max(50f, fxMax - fxMin);
            float uLs = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            // The bottom and top reserves are in UI units, so they are multiplied by the UI root's
            // scale to get pixels.
            float yMin = bottomReserve * uLs, yMax = topReserve * uLs;
            float ph = Mathf.Max(50f, fyTop - fyBot - yMin - yMax - 20f);

            float halfH = cam.orthographic ? cam.orthographicSize / cd : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // World units per pixel at the stage's depth. For perspective with a 60° field of
            // view, depth 10 and height 1080: tan 30° ≈ 0.577, so pxWorld ≈ 10 * 2 * 0.577 / 1080
            // ≈ 0.0107. For orthographic cameras the depth cancels out.
            float pxWorld = cd * 2f * halfH / pr.height;
            ContentExtents(out var hw, out var hh);
            float fitH = ph * 0.5f * pxWorld / hh;
            float fitW = pw * 0.5f * pxWorld / hw;
            // The tighter of the height and width fits wins, and 0.94 leaves a margin. For
            // example, ph 800, pxWorld 0.0107 and hh 2 give fitH ≈ 2.14.
            _fit = Mathf.Min(fitH, fitW) * 0.94f;
        }

        void MirrorTitle()
        {
            if (!_title3D || !_titleLine) return;
            // Re-hides the 3D label every frame and writes text and colour only when they differ.
            if (_title3D.gameObject.activeSelf) _title3D.gameObject.SetActive(false);
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        /// <summary>
        /// Moves the Cinemachine composer's screen position so the framed target sits at the centre
        /// of the free area.
        /// </summary>
        void CenterOnModelArea()
        {
            if (!Ch3Layout.FreeRect(_mid, out var fr)) return;

            if (!_pan) _pan = GetComponent<CameraPanner>();
            CinemachineCamera cam = _pan ? _pan.cam : null;
            if (!cam) return;
            if (!_composer || (_composer.gameObject != cam.gameObject))
                _composer = cam.GetComponent<CinemachinePositionComposer>();
            var comp = _composer;
            if (!comp) return;

            float sw = Screen.width, sh = Screen.height;
            if (sw < 1f || sh < 1f) return;

            float uLs = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float yMin = fr.yMin + bottomReserve * uLs;
            float yMax = fr.yMax - topReserve * uLs;
            // If the reserves leave less than 20 px, they are ignored and the whole free rect is
            // used.
            if (yMax - yMin < 20f) { yMin = fr.yMin; yMax = fr.yMax; }
            // Composition uses offsets from -0.5 to 0.5 with y pointing down, hence the flip. For
            // example, a free centre at x 1200 on a 1920-wide screen gives 1200 / 1920 - 0.5 =
            // 0.125.
            var screenPos = new Vector2(fr.center.x / sw - 0.5f, 0.5f - (yMin + yMax) * 0.5f / sh);

            var settings = comp.Composition;
            // Tiny differences are skipped to avoid rewriting the composer every frame.
            if ((settings.ScreenPosition - screenPos).sqrMagnitude < 1e-8f) return;
            settings.ScreenPosition = screenPos;
            comp.Composition = settings;
        }

        Vector2 ToScreen(Vector3 world)
        {
            var cam = Cam;
            if (!cam) return new Vector2(-9999f, -9999f);
            var v = cam.WorldToScreenPoint(world);
            // No camera, or a point behind it, yields a far off-screen sentinel instead of a
            // mirrored position.
            return v.z < 0f ? new Vector2(-9999f, -9999f) : new Vector2(v.x, v.y);
        }

        void GridRow(Transform parent, string[] cells, bool header, out List<TextMeshProUGUI> list)
        {
            var row = UiRect(header ? "Header" : "Row", parent, true);
            // Row styling, the cell spacing reset and the flex weight are applied only while
            // _fresh is set.
            bool was = _fresh;
            var img = Get<Image>(row.gameObject);
            if (was)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 320f / 90f;
                img.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0.03f);
                img.raycastTarget = false;
                var hg = Get<HorizontalLayoutGroup>(row.gameObject);
                hg.padding = new RectOffset(6, 6, 6, 6);
                hg.spacing = 4;
                hg.childAlignment = TextAnchor.MiddleLeft;
                hg.childControlWidth = hg.childControlHeight = true;
                hg.childForceExpandWidth = true;
                hg.childForceExpandHeight = false;
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // Header cells are 13 pt, muted and bold. The first body column is 15 pt, bold and
                // white, and the other columns are 14 pt in stage ink.
                var cell = Txt(row, cells[i], header ? 13f : (i == 0 ? 15f : 14f),
                    header ? CMuted : (i == 0 ? Color.white : CStageInk),
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal,
                    TextAlignmentOptions.Midline, "Cell");
                if (_fresh)
                {
                    cell.lineSpacing = 0f;
                    // The first column gets a flex weight of 1.4 against 1 for the others, so it
                    // is wider.
                    Flex(cell.gameObject, i == 0 ? 1.4f : 1f);
                }
                list.Add(cell);
            }
        }

        static void ClearChildren(Transform t)
        {
            if (!t) return;
            var drop = new List<GameObject>();
            // Children are collected before destroying so the transform enumeration isn't altered
            // mid-loop. Each is deactivated so it disappears at once.
            foreach (Transform kid in t) drop.Add(kid.gameObject);
            foreach (var g in drop) { g.SetActive(false); Zap(g); }
        }

        /// <summary>
        /// Single-answer marking. Before reveal, nothing is highlighted and every button stays
        /// interactable. After reveal, all buttons lock, the right pill turns green, a wrong pick
        /// turns red and the other pills are disabled.
        /// </summary>
        void MarkPills(List<Pill> pills, bool revealed, int right, int picked)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                SetPillOn(pills[i], false);
                SetPillDisabled(pills[i], revealed && i != right && i != picked);
                if (pills[i].button) pills[i].button.interactable = !revealed;
                if (revealed)
                {
                    if (i == right) pills[i].fill.color = Hex("2f9e44", 1f);
                    else if (i == picked) pills[i].fill.color = Hex("6b2027", 1f);
                }
            }
        }

        /// <summary>
        /// Multi-answer marking. Before reveal, chosen pills show as on. After reveal, correct
        /// pills turn green, wrong choices turn red and untouched wrong pills fade to 0.4 alpha.
        /// </summary>
        void MarkMulti(List<Pill> pills, HashSet<int> chosen, bool revealed, ICollection<int> right)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                bool on = chosen.Contains(i);
                SetPillOn(pills[i], on && !revealed);
                SetPillDisabled(pills[i], false);
                if (pills[i].button) pills[i].button.interactable = !revealed;
                if (revealed)
                {
                    if (right.Contains(i)) pills[i].fill.color = Hex("2f9e44", 1f);
                    else if (on) pills[i].fill.color = Hex("6b2027", 1f);
                    else pills[i].group.alpha = 0.4f;
                }
            }
        }

        /// <summary>
        /// Wraps the text in a TextMesh Pro rich-text colour tag.
        /// </summary>
        static string Q(string s) => "<color=#A9CFC9>" + s + "</color>";

        /// <summary>
        /// Quadratic ease-in-out: 0.25 maps to 0.125, 0.5 to 0.5 and 0.75 to 0.875.
        /// </summary>
        static float Smooth(float t) => t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;
        static float Rnd(float a, float b) => UnityEngine.Random.Range(a, b);
        /// <summary>
        /// Each axis is drawn independently from the same range, so the result fills a cube, not a
        /// sphere.
        /// </summary>
        static Vector3 RndV(float a, float b) => new(Rnd(a, b), Rnd(a, b), Rnd(a, b));
    }
}
