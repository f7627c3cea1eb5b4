/*
 * Runs the per-frame loop of a six-tab lab screen and keeps its 3D view sized and centred in the
 * screen area the UI leaves free. OpenTab, ResetModels, UpdateBadge and Update each switch on a
 * tab index to per-tab routines, and every index from 5 up falls to the rate routines. Update
 * advances timers and the active tab with a capped, pause-aware step and ends with ApplyStage.
 * LateUpdate keeps UI blocks inside the free area and turns labels toward the camera. ApplyStage
 * recomputes the fit only while the _fitFrames counter set by RefitSoon is above zero; in edit
 * mode it recomputes on every call.
 */
using System;
using Script.NewInputSystem;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab
    {
        /// <summary>
        /// Scale from content units to world units, computed by FitToFreeArea and multiplied by
        /// stageScale in ApplyStage.
        /// </summary>
        float _fit = 1f;
        /// <summary>
        /// Rotation about the vertical axis only, toward the camera's horizontal forward; applied
        /// to the view and to stageOffset.
        /// </summary>
        Quaternion _face = Quaternion.identity;
        float _hw = 4.4f, _hh = 3f;     // half-size of the content area, in stage units

        /// <summary>
        /// _tab is set first because ShowModeUI and UpdateBadge read it. ResetModels runs before
        /// UpdateBadge so the badge shows the reset state. RefitSoon sets the counter to 6 and
        /// ApplyStage(0f) uses one of those refits at once, when a camera is present, leaving 5 for
        /// the following frames.
        /// </summary>
        void OpenTab()
        {
            _tab = Part;
            ResetModels();
            ShowModeUI(_tab);
            SetText(_hint, ReactionContent.Hints[_tab]);
            // A normalized position of 1 is the top of a ScrollRect, so each newly opened tab
            // starts with its input list scrolled up.
            if (_inputScroll) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            RefitSoon();
            ApplyStage(0f);
        }

        /// <summary>
        /// Clears the effects shared by all tabs, then resets the models of Part: 0 to 4 each have
        /// their own reset, and any other value resets the rate tab.
        /// </summary>
        void ResetModels()
        {
            // A new tab always starts unpaused; UpdatePauseUI keeps the pause buttons in step with
            // that.
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            HideResult();
            ShowTip("");
            ClearConfetti();
            ClearSparks();
            switch (Part)
            {
                case 0: ResetChange(); break;
                case 1: ResetDir(); break;
                case 2: ResetRedox(); break;
                case 3: ResetTypes(); break;
                case 4: ResetLife(); break;
                default: ResetRate(); break;
            }
        }

        /// <summary>
        /// Uses the same index-to-tab mapping as ResetModels, but keyed on _tab, so any index above
        /// 4 shows the rate badge.
        /// </summary>
        void UpdateBadge()
        {
            string b;
            switch (_tab)
            {
                case 0: b = ChangeBadge(); break;
                case 1: b = DirBadge(); break;
                case 2: b = RedoxBadge(); break;
                case 3: b = TypesBadge(); break;
                case 4: b = LifeBadge(); break;
                default: b = RateBadge(); break;
            }
            SetText(_badge, b);
        }

        /// <summary>
        /// ApplyStage refits on each of its next six calls, so a layout or camera change that lands
        /// a frame or two later is still taken into account.
        /// </summary>
        void RefitSoon() => _fitFrames = 6;

        /// <summary>
        /// Changing the extents always schedules a refit, because _fit depends on them.
        /// </summary>
        void SetExtents(float hw, float hh) { _hw = hw; _hh = hh; RefitSoon(); }

        /// <summary>
        /// Nothing runs until _built is set. In edit mode only the stage is placed, with dt 0, so
        /// nothing animates.
        /// </summary>
        void Update()
        {
            if (!_built) return;
            if (!Application.isPlaying) { ApplyStage(0f); return; }

            // The frame time is capped at 0.05 s, so a 0.2 s hitch advances everything by 0.05 s.
            // When paused, step is 0, but the flash and result timers, confetti and ApplyStage
            // still use dt and keep running.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            float step = _paused ? 0f : dt;
            TwinkleStars(Time.time);
            if (_flashT > 0f) { _flashT -= dt; if (_flashT <= 0f) HideFlash(); }
            if (_resultT > 0f) { _resultT -= dt; if (_resultT <= 0f) HideResult(); }
            // _clock counts only unpaused time.
            _clock += step;

            switch (_tab)
            {
                case 0: UpdateChange(step); break;
                case 1: UpdateDir(step); break;
                case 2: UpdateRedox(step); break;
                case 3: UpdateTypes(step); break;
                case 4: UpdateLife(step); break;
                default: UpdateRate(step); break;
            }

            StepGuide();
            StepSparks(step);
            StepMotes(Time.time);
            StepConfetti(dt);        // success confetti is not a reaction result — never paused
            HandlePointer();

            // A change in screen size schedules a refit, because the free area in pixels changes
            // with it.
            Vector2 s = new Vector2(Screen.width, Screen.height);
            if (s != _lastScreen) { _lastScreen = s; RefitSoon(); }

            // The stage is placed last, after this frame's tab update and input.
            ApplyStage(dt);
        }

        void LateUpdate()
        {
            if (!_built) return;
            // Keep the captions, the result box and the title block inside the free area.
            if (Application.isPlaying)
            {
                Ch3.Ch3Layout.KeepCaptions(_mid);
                Ch3.Ch3Layout.KeepInFree(_resultBox, _mid, 20);
                Ch3.Ch3Layout.KeepInFree(_titleBlock, _mid, 20);
            }

            // MirrorTitle and the calls after it also run in edit mode. Only the caption and
            // free-area clamping above is limited to play mode.
            MirrorTitle();
            if (_sky && _stage) _sky.position = _stage.position; // backdrop never jitters with the camera pan
            FaceCamera();
            PlaceLetters();
        }

        // A tap (press and release in place, not started over the UI) is passed to
        // the tabs that pick things on the stage.
        void HandlePointer()
        {
            // A press records whether it started off the UI and where it started. A release acts
            // only if that press started off the UI, and _down is cleared so a release is handled
            // once.
            Pointer p = Pointer.current;
            if (p == null) return;
            if (p.press.wasPressedThisFrame) { _down = !OverUI(); _downPos = p.position.ReadValue(); }
            if (!p.press.wasReleasedThisFrame || !_down) return;
            _down = false;

            // drag, not a tap — don't let a camera pan also pick up an ion
            Vector2 rel = p.position.ReadValue();
            // The tolerance scales with screen height: 8 px at 1080 px tall, about 5.3 px at 720.
            // Comparing squared lengths avoids a square root.
            float dragTol = 8f * Screen.height / 1080f;
            if ((rel - _downPos).sqrMagnitude > dragTol * dragTol) return;

            // Only tabs 2 and 4 take taps; the other tabs ignore them.
            switch (_tab)
            {
                case 2: RedoxClick(rel); break;
                case 4: LifeClick(rel); break;
            }
        }

        // Picks the member of `list` whose projected marker is under `pos`, within a
        // fixed screen radius.
        int Pick(Vector2 pos, IList<Transform> list)
        {
            // Returns -1 when nothing lies within the radius. The radius is 46 px at 1080 px tall,
            // about 30.7 px at 720. bestD shrinks as closer markers are found, so the nearest one
            // wins. Destroyed and inactive transforms are skipped, and markers that ToScreen puts
            // at -9999 are never within range.
            int best = -1;
            float bestD = 46f * Screen.height / 1080f;
            for (int i = 0; i < list.Count; i++)
            {
                Transform t = list[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                float d = (ToScreen(t.position) - pos).magnitude;
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }

        // Touch/mouse over this screen's own UI.
        static bool OverUI()
        {
            // With no EventSystem this always returns false. The parameterless check is followed
            // by a check using the primary touch's id while that touch is pressed, so a finger
            // resting on UI also counts as over UI.
            EventSystem es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            Touchscreen ts = Touchscreen.current;
            return ts != null && ts.primaryTouch.press.isPressed && es.IsPointerOverGameObject(ts.primaryTouch.touchId.ReadValue());
        }

        // ── shared layout/animation helpers ─────────────────────────────────────

        void ContentExtents(out float hw, out float hh) { hw = _hw; hh = _hh; }

        // Turns the view toward the camera, places it at the stage with its offset
        // and scales it to the free area.
        void ApplyStage(float dt)
        {
            // Does nothing without both a stage and a view. In play mode the camera composer is
            // re-centred on every call.
            if (!_stage || !_view) return;

            if (Application.isPlaying) CenterOnModelArea();

            Camera cam = Cam;
            if (cam)
            {
                // In edit mode the fit is recomputed on every call; in play mode only while the
                // refit counter lasts, which it decrements.
                if (_fitFrames > 0 || !Application.isPlaying)
                {
                    if (_fitFrames > 0) _fitFrames--;
                    FitToFreeArea(cam);
                }
            }

            _view.rotation = _face;
            // The offset is rotated by _face, so it is measured relative to the viewing direction
            // and not in world axes.
            _view.position = _stage.position + _face * stageOffset;
            // Dividing by the parent's x scale gives the view a world size of s whatever its
            // parent's scale: with s = 0.5 and a parent scale of 2, the local scale is 0.25. The
            // 0.0001 floor prevents division by zero.
            float parentScale = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float s = _fit * stageScale;
            _view.localScale = Vector3.one * (s / parentScale);

            UpdateLights(s);
            UpdateWidths(s);
        }

        // free = free rect of `_mid` − bottom/top reserves; the content extents are
        // fitted into it.
        void FitToFreeArea(Camera cam)
        {
            // depth is the stage's distance along the camera's forward axis. The 0.05 floor keeps
            // it positive when the stage is at or behind the camera.
            Transform ct = cam.transform;
            Vector3 anchor = _stage.position;
            float depth = Mathf.Max(0.05f, Vector3.Dot(anchor - ct.position, ct.forward));

            // Despite its name, up holds the camera's forward direction flattened onto the
            // horizontal plane. When the camera looks straight up or down it is nearly zero, so
            // the camera's full rotation is used instead.
            Vector3 up = Vector3.ProjectOnPlane(ct.forward, Vector3.up);
            _face = up.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(up.normalized, Vector3.up) : Quaternion.LookRotation(ct.forward, ct.up);

            // The camera's pixel rect is the fallback. When FreeRect succeeds for _mid it replaces
            // it, after ForceUpdateCanvases has brought the canvas layout up to date.
            Rect pr = cam.pixelRect;
            float freeL = pr.xMin, freeR = pr.xMax, freeB = pr.yMin, freeT = pr.yMax;
            Canvas.ForceUpdateCanvases();
            Rect gb;
            if (Ch3.Ch3Layout.FreeRect(_mid, out gb)) { freeL = gb.xMin; freeR = gb.xMax; freeB = gb.yMin; freeT = gb.yMax; }
            float freeW = Mathf.Max(50f, freeR - freeL);
            // The reserves are in canvas units and are turned into pixels with the UI root's
            // scale. A further 20 px is taken off the height, and both sizes are kept at 50 px or
            // more.
            float sc = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float bot = bottomReserve * sc;
            float top = topReserve * sc;
            float freeH = Mathf.Max(50f, freeT - freeB - bot - top - 20);

            // halfH is the view's half-height in world units per unit of depth; multiplied by
            // depth, it gives the half-height at the stage. ppu is then world units per pixel:
            // with a 60° field of view, depth 10 and a 1080 px rect, 10 × 0.577 / 540 ≈ 0.0107.
            float halfH = cam.orthographic ? cam.orthographicSize / depth : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float ppu = (depth * halfH) / (pr.height * 0.5f);

            ContentExtents(out float haw, out float hah);
            // Each of these is world units per content unit that fits one axis. With freeH 800 and
            // hah 3, 800 × 0.5 / 3 ≈ 133 px per unit, times 0.0107 ≈ 1.43. The smaller of the two
            // is kept so both axes fit, and 0.94 leaves a 6% margin.
            float byH = (freeH * 0.5f / hah) * ppu;
            float byW = (freeW * 0.5f / haw) * ppu;
            _fit = Mathf.Min(byH, byW) * 0.94f;
        }

        // Copies the hidden 3D title's text and colour onto the 2D title line.
        void MirrorTitle()
        {
            // Runs every LateUpdate. It hides the 3D title and writes text and colour only when
            // they differ from the 2D line.
            if (!_title3D || !_titleLine) return;
            if (_title3D.gameObject.activeSelf) _title3D.gameObject.SetActive(false);
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        // Moves the camera composer's screen position to the center of the free area
        // of `_mid` between the reserves, not (0.5, 0.5).
        void CenterOnModelArea()
        {
            // Returns without change when there is no free rect, no panner camera or no composer.
            // The composer is fetched again when missing or when it sits on a different object
            // than the panner's camera.
            Rect free;
            if (!Ch3.Ch3Layout.FreeRect(_mid, out free)) return;
            if (!_pan) _pan = GetComponent<CameraPanner>();
            var cam = _pan ? _pan.cam : null;
            if (!cam) return;
            if (!_composer || _composer.gameObject != cam.gameObject) _composer = cam.GetComponent<Unity.Cinemachine.CinemachinePositionComposer>();
            var composer = _composer;
            if (!composer) return;

            float W = Screen.width, H = Screen.height;
            if (W < 1f || H < 1f) return;
            float scale = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float minY = free.yMin + bottomReserve * scale;
            float maxY = free.yMax - topReserve * scale;
            // When the reserves leave less than 20 px between them, the whole free rect is used
            // instead.
            if (maxY - minY < 20f) { minY = free.yMin; maxY = free.yMax; }
            // x is the free-area centre as a fraction of width minus 0.5, and y is 0.5 minus the
            // band's centre as a fraction of height. With W 1920 and a centre x of 1200, x is
            // 0.125. With a band from 200 to 800 and H 1080, y is 0.5 − 500/1080 ≈ 0.037.
            Vector2 target = new Vector2(free.center.x / W - 0.5f, 0.5f - (minY + maxY) * 0.5f / H);

            var comp = composer.Composition;
            Vector2 delta = comp.ScreenPosition - target;
            // The composition is written back only when the target moved by more than 0.0001.
            if (delta.sqrMagnitude < 1e-8f) return;
            comp.ScreenPosition = target;
            composer.Composition = comp;
        }

        // Projects a world position onto the screen, or off-screen when the camera
        // is behind it.
        Vector2 ToScreen(Vector3 world)
        {
            // The -9999 result, for a missing camera or a point behind it, lies far outside Pick's
            // radius, so such points are never picked.
            Camera cam = Cam;
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 scr = cam.WorldToScreenPoint(world);
            if (scr.z < 0f) return new Vector2(-9999f, -9999f);
            return new Vector2(scr.x, scr.y);
        }

        // A header-or-row grid line spanning columns.
        void GridRow(Transform parent, string[] cells, bool header, out List<TextMeshProUGUI> list)
        {
            // Background and layout settings are applied only when _fresh is set. Cell texts are
            // created and collected every time, in column order. Header cells are 13 pt bold, the
            // first column is 15 pt bold white, and other cells are 14 pt normal. The first column
            // takes 1.4 times the flexible width of the others.
            RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
            Image bg = Get<Image>(row.gameObject);
            if (_fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.5555556f;
                bg.color = header ? new Color(0, 0, 0, 0) : new Color(1, 1, 1, 0.03f);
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
            for (int c = 0; c < cells.Length; c++)
            {
                TextMeshProUGUI t = Txt(row, cells[c], header ? 13f : (c == 0 ? 15f : 14f), header ? CMuted : (c == 0 ? UnityEngine.Color.white : CStageInk), header || c == 0 ? FontStyles.Bold : FontStyles.Normal, TextAlignmentOptions.Midline, "Cell");
                if (_fresh)
                {
                    t.lineSpacing = 0f;   // line spacing is handled by the LayoutGroup
                    Flex(t.gameObject, c == 0 ? 1.4f : 1f);
                }
                list.Add(t);
            }
        }

        /// <summary>
        /// Children are collected into a list before removal, so the loop does not walk the
        /// transform while its children are being deactivated and passed to Zap.
        /// </summary>
        static void ClearChildren(Transform t)
        {
            if (!t) return;
            List<GameObject> old = new List<GameObject>();
            foreach (Transform c in t) old.Add(c.gameObject);
            foreach (GameObject g in old) { g.SetActive(false); Zap(g); }
        }

        // Ease in-out.
        static float Smooth(float t) => t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2 * t + 2, 2) / 2f;
        /// <summary>
        /// Uses the float overload of Random.Range. RndV draws each axis separately, giving a
        /// random point in a cube, not a uniform scale.
        /// </summary>
        static float Rnd(float a, float b) => UnityEngine.Random.Range(a, b);
        static Vector3 RndV(float a, float b) => new Vector3(Rnd(a, b), Rnd(a, b), Rnd(a, b));

        /// <summary>
        /// Unselects every pill. After the reveal, all pills except right and picked are disabled
        /// and every button is locked. right gets the first colour, and picked gets the second only
        /// when it is not right. A picked value of -1 colours nothing.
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
                    if (i == right) pills[i].fill.color = Hex("2f9e44");
                    else if (i == picked) pills[i].fill.color = Hex("6b2027");
                }
            }
        }

        /// <summary>
        /// Before the reveal, only the chosen pills show as on. After it, every index in right gets
        /// the first colour, whether it was chosen or not. A chosen pill outside right gets the
        /// second colour, and every other pill fades to alpha 0.4. chosen and right must not be
        /// null.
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
                    if (right.Contains(i)) pills[i].fill.color = Hex("2f9e44");
                    else if (on) pills[i].fill.color = Hex("6b2027");
                    else pills[i].group.alpha = 0.4f;
                }
            }
        }

        // Numbers in grey-green.
        static string Q(string s) => "<color=#A9CFC9>" + s + "</color>";

        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();

        // ── tab 1 state ──
        readonly List<WaterMol> _chW = new List<WaterMol>();
        int _chT = -20;
        readonly int[] _chPick = { -1, -1 };
        readonly List<List<TextMeshProUGUI>> _chCount = new List<List<TextMeshProUGUI>>();

        // ── tab 2 state ──
        readonly List<DMol> _drP = new List<DMol>();
        float _drTarget = 25f;
        readonly List<int[]> _drHist = new List<int[]>();
        readonly HashSet<string> _drMsgDone = new HashSet<string>();
        readonly Dictionary<string, int> _drPick = new Dictionary<string, int>();
        readonly HashSet<int> _drSeen = new HashSet<int>();
        readonly List<TextMeshProUGUI> _drLegend = new List<TextMeshProUGUI>();
        readonly Dictionary<string, Stack<Mol>> _drPool = new Dictionary<string, Stack<Mol>>();

        // ── effects ──
        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        float _cfGravity = 5f;
        float _cfTerminal = 1.1f;
        float _cfFlutter = 0.6f;

        // ── guide ──
        readonly List<GuideRow> _gRows = new List<GuideRow>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        string[] _gSteps = new string[0];
        readonly HashSet<string> _gDone = new HashSet<string>();

        // ── stage ──
        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();

        // ── tab 5 state ──
        readonly List<Nail> _nails = new List<Nail>();
        readonly List<Tablet> _lfTabs = new List<Tablet>();
        float _lfPh = 1.5f;
        float _lfPhT = 1.5f;
        float _lfLastPh = -1f;
        int _lfAcidPick = -1;
        readonly HashSet<int> _lfChosen = new HashSet<int>();

        // ── tab 6 state ──
        readonly List<RTube> _rtT = new List<RTube>();
        readonly List<Ptc> _rtP = new List<Ptc>();
        readonly List<KeyValuePair<Transform, MeshRenderer>> _rtGas = new List<KeyValuePair<Transform, MeshRenderer>>();
        readonly List<Vector2> _rtColl = new List<Vector2>();
        readonly List<Vector2> _rtSucc = new List<Vector2>();
        int _rtTemp = 20;
        readonly int[] _rtPick = { -1, -1 };
        readonly List<TextMeshProUGUI> _rtQa = new List<TextMeshProUGUI>();

        // ── tab 3 state ──
        readonly List<Ball3> _rdEA = new List<Ball3>();
        readonly List<Ball3> _rdEB = new List<Ball3>();
        readonly List<Shot> _rdShots = new List<Shot>();
        readonly List<Transform> _rdPans = new List<Transform>();
        readonly List<Transform> _rdStrings = new List<Transform>();
        readonly List<Transform> _rdStacks = new List<Transform>();
        float _rdEqT = -1f;
        readonly Dictionary<int, int> _rdPick = new Dictionary<int, int>();
        readonly HashSet<int> _rdSolved = new HashSet<int>();
        readonly HashSet<int> _rdPairsDone = new HashSet<int>();
        readonly List<TextMeshProUGUI> _rdEqLines = new List<TextMeshProUGUI>();
        readonly List<List<TextMeshProUGUI>> _rdRows = new List<List<TextMeshProUGUI>>();

        // ── tab 4 state ──
        readonly List<FloatIon> _tyIons = new List<FloatIon>();
        readonly List<Transform> _tyFallD = new List<Transform>();
        readonly List<Transform> _tyFallP = new List<Transform>();
        readonly List<Flake> _tyFlakes = new List<Flake>();
        readonly Dictionary<int, int> _tyPred = new Dictionary<int, int>();
        readonly Dictionary<int, int> _tyAns = new Dictionary<int, int>();
        readonly Dictionary<int, int> _tyPickQ = new Dictionary<int, int>();
        readonly int[] _tyGot = new int[10];
        readonly List<UnityEngine.UI.Image> _tyChipBg = new List<UnityEngine.UI.Image>();
        readonly List<TextMeshProUGUI> _tyChipText = new List<TextMeshProUGUI>();

        // ── UI ──
        readonly List<Pill> _actions = new List<Pill>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        /// <summary>
        /// Both arrays have six slots, one for each case of the tab switches above.
        /// </summary>
        readonly UnityEngine.GameObject[] _ctrlRoots = new UnityEngine.GameObject[6];
        readonly UnityEngine.GameObject[] _panes = new UnityEngine.GameObject[6];
        string _tipText = "";

        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.3f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Header("Background")]
        public Color backgroundTop = new Color(0.16f, 0.13f, 0.38f, 1f);
        public Color backgroundBottom = new Color(0.01f, 0.012f, 0.05f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = 0.45f;

        [Header("Result")]
        [Range(1f, 15f)] public float resultSeconds = 5f;

        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        /// <summary>
        /// Both reserves are in canvas units. FitToFreeArea and CenterOnModelArea each scale them
        /// by the UI root's scale and take them off the bottom and top of the free area.
        /// </summary>
        public float bottomReserve = 210f;
        public float topReserve = 120f;
        public int canvasSortingOrder = 5;
    }
}
