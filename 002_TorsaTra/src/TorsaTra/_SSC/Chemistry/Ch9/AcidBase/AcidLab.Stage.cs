    /*
     * Runs one lab scene whose behaviour is chosen by a part index: values 0 to 4 pick their own
     * builders, resets, badges, per-frame updates and click handlers, and any other value falls to
     * the Sw set. OpenTab copies Part into _tab, then resets and re-places the view, and each
     * later Update advances timers, the active part and shared effects. Size changes reach the 3D
     * view through _fitFrames: SetExtents or a new screen size arms it, ApplyStage counts it down
     * while FitToFreeArea recomputes _fit, and _fit then sets the scale and placement of _view.
     * Smaller helpers capture and restore transforms, build table rows, pick objects near a tap
     * and colour answer pills.
     */
    using System.Collections.Generic;
using Script.NewInputSystem;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        /// <summary>
        /// Records local position, rotation, scale and active flag for every descendant, inactive
        /// ones included, but not the root itself; a null or destroyed root gives an empty list.
        /// </summary>
        static List<Pose> Snapshot(Transform root)
        {
            var list = new List<Pose>();
            if (!root) return list;
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
            {
                // Objects flagged DontSave are left out of the list, so Restore never touches
                // them.
                if (t == root || (t.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                list.Add(new Pose { t = t, p = t.localPosition, r = t.localRotation, s = t.localScale, on = t.gameObject.activeSelf });
            }
            return list;
        }

        /// <summary>
        /// Entries whose transform has since been destroyed are skipped, and SetActive is only
        /// called when the stored flag differs from the current one.
        /// </summary>
        static void Restore(List<Pose> list)
        {
            foreach (var e in list)
            {
                if (!e.t) continue;
                e.t.localPosition = e.p;
                e.t.localRotation = e.r;
                e.t.localScale = e.s;
                if (e.t.gameObject.activeSelf != e.on) e.t.gameObject.SetActive(e.on);
            }
        }

        void SetTitle(string s, Color c) => SetLabel(_title3D, s, c);

        void BuildControls(Transform content)
        {
            BuildGuideCard(content);
            switch (Part)
            {
                case 0: BuildIdControls(content); break;
                case 1: BuildPhControls(content); break;
                case 2: BuildNtControls(content); break;
                case 3: BuildGsControls(content); break;
                case 4: BuildHwControls(content); break;
                default: BuildSwControls(content); break;
            }
        }

        void BuildInfo(Transform content)
        {
            switch (Part)
            {
                case 0: BuildIdInfo(content); break;
                case 1: BuildPhInfo(content); break;
                case 2: BuildNtInfo(content); break;
                case 3: BuildGsInfo(content); break;
                case 4: BuildHwInfo(content); break;
                default: BuildSwInfo(content); break;
            }
        }

        /// <summary>
        /// Adds this object's layer to the culling mask of each camera tagged MainCamera and of
        /// Cam, so the lab renders; for layer 8 the bit is 256.
        /// </summary>
        void ShowLayer()
        {
            int bit = 1 << gameObject.layer;
            foreach (var c in Camera.allCameras)
                if (c && c.CompareTag("MainCamera") && (c.cullingMask & bit) == 0) c.cullingMask |= bit;
            var cam = Cam;
            if (cam && (cam.cullingMask & bit) == 0) cam.cullingMask |= bit;
        }

        /// <summary>
        /// Runs at most once per instance, and only in play mode on a mobile platform; it switches
        /// off shadow casting, shadow receiving and light shadows for everything under _view,
        /// including inactive objects.
        /// </summary>
        void MobileLite()
        {
            if (_lite || !Application.isPlaying || !Application.isMobilePlatform || !_view) return;
            _lite = true;
            foreach (var r in _view.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            foreach (var l in _view.GetComponentsInChildren<Light>(true))
                l.shadows = LightShadows.None;
        }

        /// <summary>
        /// _tab must be copied from Part before the reset, the mode UI and the hint lookup; Part
        /// must therefore be a valid index into AcidContent.Hints. The final ApplyStage(0) places
        /// the view at once instead of waiting for the next Update.
        /// </summary>
        void OpenTab()
        {
            ShowLayer();
            MobileLite();
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, AcidContent.Hints[_tab]);
            // A normalized position of 1 scrolls the input list back to the top.
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }

        /// <summary>
        /// Clears pause, flash, result, tip and the shared effect pools before the part-specific
        /// reset, which is chosen by Part rather than _tab.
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
                case 0: ResetId(); break;
                case 1: ResetPh(); break;
                case 2: ResetNt(); break;
                case 3: ResetGs(); break;
                case 4: ResetHw(); break;
                default: ResetSw(); break;
            }
        }

        void UpdateBadge()
        {
            string b;
            switch (_tab)
            {
                case 0: b = IdBadge(); break;
                case 1: b = PhBadge(); break;
                case 2: b = NtBadge(); break;
                case 3: b = GsBadge(); break;
                case 4: b = HwBadge(); break;
                default: b = SwBadge(); break;
            }
            SetText(_badge, b);
        }

        /// <summary>
        /// Makes the next six ApplyStage calls recompute the fit rather than only one.
        /// </summary>
        void RefitSoon() => _fitFrames = 6;

        /// <summary>
        /// These half sizes of the content are the divisors FitToFreeArea uses when computing _fit,
        /// so they must not be zero.
        /// </summary>
        void SetExtents(float hw, float hh)
        {
            _hw = hw;
            _hh = hh;
            RefitSoon();
        }

        /// <summary>
        /// In edit mode only the stage is placed. In play, raw is capped at 0.05 s, so a slow frame
        /// steps at most 50 ms. dt is zero while paused, which freezes the parts, sparks and puffs,
        /// while flash and result timers, confetti and stars use raw or Time.time and keep running.
        /// </summary>
        void Update()
        {
            if (!_built) return;
            if (!Application.isPlaying) { ApplyStage(0f); return; }
            float raw = Mathf.Min(Time.deltaTime, 0.05f);
            float dt = _paused ? 0f : raw;
            TwinkleStars(Time.time);
            if (_flashT > 0f) { _flashT -= raw; if (_flashT <= 0f) HideFlash(); }
            if (_resultT > 0f)
            {
                _resultT -= raw;
                if (_resultT <= 0f) HideResult();
            }
            _clock += dt;
            switch (_tab)
            {
                case 0: UpdateId(dt); break;
                case 1: UpdatePh(dt); break;
                case 2: UpdateNt(dt); break;
                case 3: UpdateGs(dt); break;
                case 4: UpdateHw(dt); break;
                default: UpdateSw(dt); break;
            }
            StepGuide();
            StepSparks(dt);
            StepMotes(Time.time);
            StepConfetti(raw);
            StepPuffs(dt);
            HandlePointer();
            // A change in screen size re-arms the fit, because the free area and pixel scale
            // depend on it.
            var screen = new Vector2(Screen.width, Screen.height);
            if (screen != _lastScreen)
            {
                _lastScreen = screen;
                RefitSoon();
            }
            ApplyStage(raw);
        }

        /// <summary>
        /// Runs after every Update: in play it keeps captions, the result box and the title block
        /// inside the free area with a 20 margin, then mirrors the title, keeps the sky centred on
        /// the stage and turns objects toward the camera.
        /// </summary>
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
            if (_sky && _stage) _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
        }

        /// <summary>
        /// A tap counts only if the press began off the UI and the release lies within 8 px at 1080
        /// height, scaled with screen height, so 16 px on a 2160 screen; longer drags are ignored.
        /// Only tabs 0, 3, 4 and 5 route taps.
        /// </summary>
        void HandlePointer()
        {
            var p = Pointer.current;
            if (p == null) return;
            if (p.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = p.position.ReadValue(); }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;
            var pos = p.position.ReadValue();
            float tol = 8f * Screen.height / 1080f;
            if ((pos - _downPos).sqrMagnitude > tol * tol) return;
            switch (_tab)
            {
                case 0: IdClick(pos); break;
                case 3: GsClick(pos); break;
                case 4: HwClick(pos); break;
                case 5: SwClick(pos); break;
            }
        }

        /// <summary>
        /// Returns the index of the nearest active transform within 46 px (scaled to 1080 height)
        /// of pos, or -1. Objects behind the camera map to -9999 through ToScreen and so fall out
        /// of range.
        /// </summary>
        int Pick(Vector2 pos, IList<Transform> list)
        {
            int best = -1;
            float bd = 46f * Screen.height / 1080f;
            for (int i = 0; i < list.Count; i++)
            {
                var t = list[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                float d = (ToScreen(t.position) - pos).magnitude;
                if (d < bd) { bd = d; best = i; }
            }
            return best;
        }

        /// <summary>
        /// Checks the default pointer first, then the primary touch by its touch id, since a touch
        /// over UI is looked up by id.
        /// </summary>
        static bool OverUI()
        {
            var es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            var ts = Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        void ContentExtents(out float hw, out float hh)
        {
            hw = _hw;
            hh = _hh;
        }

        /// <summary>
        /// Dividing by the parent's lossy scale makes the view's world scale equal _fit times
        /// stageScale; for example, a parent scale of 2 and a final scale of 0.5 give a localScale
        /// of 0.25. The 0.0001 floor prevents division by zero.
        /// </summary>
        void ApplyStage(float dt)
        {
            if (!_stage || !_view) return;
            if (Application.isPlaying) CenterOnModelArea();
            var cam = Cam;
            // In edit mode the fit is recomputed on every call, without using up _fitFrames.
            if (cam && (_fitFrames > 0 || !Application.isPlaying))
            {
                if (_fitFrames > 0) _fitFrames--;
                FitToFreeArea(cam);
            }
            _view.rotation = _face;
            _view.position = _stage.position + _face * stageOffset;
            float baseS = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float final = _fit * stageScale;
            _view.localScale = Vector3.one * (final / baseS);
            UpdateLights(final);
            UpdateWidths(final);
            StepFxLights(final);
        }

        /// <summary>
        /// _face turns only about the vertical axis, following the camera's forward projected flat;
        /// a camera looking straight up or down falls back to its full rotation. _fit is the
        /// smaller of the vertical and horizontal fits times 0.94; for example, depth 10 and a 60°
        /// field of view give halfH ≈ 0.577, and on a 1080 px camera umPerPx ≈ 0.0107, so availH
        /// 800 with hh 2 gives about 2.14 before the margin.
        /// </summary>
        void FitToFreeArea(Camera cam)
        {
            var c = cam.transform;
            var center = _stage.position;
            float depth = Mathf.Max(0.05f, Vector3.Dot(center - c.position, c.forward));
            var proj = Vector3.ProjectOnPlane(c.forward, Vector3.up);
            _face = proj.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(proj.normalized, Vector3.up) : Quaternion.LookRotation(c.forward, c.up);
            var px = cam.pixelRect;
            float left = px.xMin, right = px.xMax, bottom = px.yMin, top = px.yMax;
            // Forces canvas layout first so FreeRect reads this frame's sizes.
            Canvas.ForceUpdateCanvases();
            if (Ch3Layout.FreeRect(_mid, out var free))
            {
                left = free.xMin;
                right = free.xMax;
                bottom = free.yMin;
                top = free.yMax;
            }
            float availW = Mathf.Max(50f, right - left);
            float rail = bottomReserve * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float topRail = topReserve * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float availH = Mathf.Max(50f, top - bottom - rail - topRail - 20f);
            // For orthographic cameras dividing by depth makes depth times halfH equal
            // orthographicSize, matching the perspective formula.
            float halfH = cam.orthographic ? cam.orthographicSize / depth : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float umPerPx = depth * halfH / (px.height * 0.5f);
            ContentExtents(out float hw, out float hh);
            _fit = Mathf.Min(availH * 0.5f * umPerPx / hh, availW * 0.5f * umPerPx / hw) * 0.94f;
        }

        /// <summary>
        /// The 3D title stays hidden and its text and colour are copied to the UI title line, with
        /// writes made only on change.
        /// </summary>
        void MirrorTitle()
        {
            if (!_title3D || !_titleLine) return;
            if (_title3D.gameObject.activeSelf) _title3D.gameObject.SetActive(false);
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        /// <summary>
        /// Aims the position composer at the centre of the free area, less the top and bottom
        /// reserves scaled by the UI root. Values are offsets from screen centre: cx 1200 on a 1920
        /// screen gives 0.125; y is flipped against x. Writes under a 1e-8 squared change are
        /// skipped.
        /// </summary>
        void CenterOnModelArea()
        {
            if (!Ch3Layout.FreeRect(_mid, out var free)) return;
            if (!_pan) _pan = GetComponent<CameraPanner>();
            var vcam = _pan ? _pan.cam : null;
            if (!vcam) return;
            // The cached composer is fetched again when the panner's camera object has changed.
            if (!_composer || _composer.gameObject != vcam.gameObject)
                _composer = vcam.GetComponent<CinemachinePositionComposer>();
            var composer = _composer;
            if (!composer) return;
            float rw = Screen.width, rh = Screen.height;
            if (rw < 1f || rh < 1f) return;
            float scale = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float bottom = free.yMin + bottomReserve * scale;
            float top = free.yMax - topReserve * scale;
            // If the reserves leave less than 20 of height, they are ignored and the whole
            // free rect is used.
            if (top - bottom < 20f) { bottom = free.yMin; top = free.yMax; }
            float cx = free.center.x;
            float cy = (bottom + top) * 0.5f;
            var target = new Vector2(cx / rw - 0.5f, 0.5f - cy / rh);
            var comp = composer.Composition;
            if ((comp.ScreenPosition - target).sqrMagnitude < 1e-8f) return;
            comp.ScreenPosition = target;
            composer.Composition = comp;
        }

        /// <summary>
        /// Returns -9999, -9999 when there is no camera or the point is behind it.
        /// </summary>
        Vector2 ToScreen(Vector3 world)
        {
            var cam = Cam;
            if (!cam) return new Vector2(-9999, -9999);
            var v = cam.WorldToScreenPoint(world);
            return v.z < 0f ? new Vector2(-9999, -9999) : new Vector2(v.x, v.y);
        }

        /// <summary>
        /// Background and row layout, plus each cell's line spacing and flex weight, are set only
        /// when _fresh is set; the cell list is always rebuilt. The first cell is larger, bold and
        /// gets weight 1.4.
        /// </summary>
        void GridRow(Transform parent, string[] cells, bool header, out List<TextMeshProUGUI> list)
        {
            var row = UiRect(header ? "Header" : "Row", parent, true);
            bool fresh = _fresh;
            var bg = Get<Image>(row.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 20f / 5.625f;
                bg.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0.03f);
                bg.raycastTarget = false;
                var h = Get<HorizontalLayoutGroup>(row.gameObject);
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
                var tx = Txt(row, cells[i], header ? 13f : i == 0 ? 15f : 14f, header ? CMuted : i == 0 ? Color.white : CStageInk,
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal, TextAlignmentOptions.Midline, "Cell");
                if (_fresh)
                {
                    tx.lineSpacing = 0f;
                    Flex(tx.gameObject, i == 0 ? 1.4f : 1f);
                }
                list.Add(tx);
            }
        }

        /// <summary>
        /// Children are copied to a list before removal, so the transform is not changed while
        /// being enumerated; each is deactivated first so it stops showing at once.
        /// </summary>
        static void ClearChildren(Transform t)
        {
            if (!t) return;
            var tmp = new List<GameObject>();
            foreach (Transform c in t) tmp.Add(c.gameObject);
            foreach (var g in tmp) { g.SetActive(false); Zap(g); }
        }

        /// <summary>
        /// Quadratic ease-in-out on 0 to 1: 0.25 gives 0.125, 0.5 gives 0.5 and 0.75 gives 0.875.
        /// </summary>
        static float Smooth(float t) => t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;
        static float Rnd(float a, float b) => Random.Range(a, b);
        static Vector3 RndV(float a, float b) => new Vector3(Rnd(a, b), Rnd(a, b), Rnd(a, b));

        /// <summary>
        /// Before reveal, every pill is unselected and enabled. After reveal, buttons lock, only
        /// the right and picked pills stay enabled, and when picked equals right the right-answer
        /// colour wins.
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
        /// Chosen pills show as on until reveal; then the correct ones take the right-answer
        /// colour, even if chosen, wrong picks the other colour and the rest fade to 0.4 alpha.
        /// </summary>
        void MarkMulti(List<Pill> pills, HashSet<int> chosen, bool revealed, ICollection<int> right)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                bool sel = chosen.Contains(i);
                SetPillOn(pills[i], sel && !revealed);
                SetPillDisabled(pills[i], false);
                if (pills[i].button) pills[i].button.interactable = !revealed;
                if (revealed)
                {
                    if (right.Contains(i)) pills[i].fill.color = Hex("2f9e44", 1f);
                    else if (sel) pills[i].fill.color = Hex("6b2027", 1f);
                    else pills[i].group.alpha = 0.4f;
                }
            }
        }

        /// <summary>
        /// Wraps the text in a TextMeshPro rich-text colour tag.
        /// </summary>
        static string Q(string s) => "<color=#A9CFC9>" + s + "</color>";
    }
}
