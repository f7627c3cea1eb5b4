/*
 * Lets the user drag scene handles with a pointer, hit-tests those handles in screen space, plays
 * a generated click sound, and builds the lab's overlay canvas. SetDrag registers the handles and
 * the move and end callbacks. DragPointer is then fed a pointer every frame: a fresh press starts
 * a drag when PickDrag finds a handle, each later movement goes to the move callback, and release
 * goes through EndDrag. PickDrag and PickDragStrict turn the handles' world geometry into screen
 * rects with ScreenBox or RendererBox. BuildUI creates the canvas root and the layout areas, then
 * the overlay and both side panels. Layout properties are only written when `_fresh` is true, and
 * it is read before the `Get` calls that may change it.
 */
using System;
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using Script.NewInputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UI = UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        /// <summary>
        /// Hides the magnifier view. Each part is checked on its own, so this works when either the
        /// box or the camera is missing.
        /// </summary>
        void HideMagnifier()
        {
            if (_magBox) _magBox.gameObject.SetActive(false);
            if (_magCam) _magCam.enabled = false;
        }
        /// <summary>
        /// Replaces the whole drag set, dropping null handles. It always resets `_dragStrict` to
        /// false, so a caller that wants strict picking must set it after this call.
        /// </summary>
        void SetDrag(Action<Vector2, Vector2> move, Action end, params Transform[] handles)
        {
            _dragHandles.Clear();
            foreach (var h in handles)
                if (h) _dragHandles.Add(h);
            _dragMove = move;
            _dragEnd = end;
            _dragStrict = false;
        }
        /// <summary>
        /// Returns true whenever the pointer is used by a drag this frame, including the release
        /// frame. Outside a drag it starts one only on a fresh press that is not over UI and lands
        /// on a handle; start and last positions both begin at the press point.
        /// </summary>
        bool DragPointer(UnityEngine.InputSystem.Pointer p)
        {
            if (p == null || _dragHandles.Count == 0 || _dragMove == null) return false;
            var now = p.position.ReadValue();
            if (!_dragging)
            {
                if (!p.press.wasPressedThisFrame || OverUI()) return false;
                if (PickDrag(now) < 0) return false;
                _dragging = true; _dragLast = _dragStart = now;
                // The CameraPanner on this object is fetched lazily and disabled for the drag, so
                // the same gesture does not also pan the camera.
                if (!_pan) _pan = GetComponent<CameraPanner>();
                if (_pan) _pan.enabled = false;
                return true;
            }
            if (p.press.isPressed)
            {
                // A squared threshold of 0.01 means the move callback fires only after more than
                // 0.1 pixel of motion. `_dragLast` is then advanced, so each callback receives the
                // step since the previous one, not the total since the press.
                if ((now - _dragLast).sqrMagnitude > 0.01f) { _dragMove(_dragLast, now); _dragLast = now; }
                return true;
            }
            EndDrag();
            return true;
        }
        /// <summary>
        /// Does nothing outside a drag, so repeated calls are harmless. The panner comes back only
        /// when the camera is not locked, and the end callback runs after `_dragging` is cleared.
        /// </summary>
        void EndDrag()
        {
            if (!_dragging) return;
            _dragging = false;
            if (_pan && !CamLocked) _pan.enabled = true;
            _dragEnd?.Invoke();
        }

        /// <summary>
        /// Returns an index into `_dragHandles`, or -1. A pivot within 64 px (scaled to screen
        /// height) competes by plain distance. A hit inside a padded mesh box costs its distance
        /// from the box centre plus 1000, so any pivot hit beats any box hit. Example at 1080 px:
        /// pivot A 50 px away scores 50, and box B with its centre 10 px away scores 1010, so A
        /// wins.
        /// </summary>
        int PickDrag(Vector2 pos)
        {
            if (_dragStrict) return PickDragStrict(pos);
            int best = -1;
            float bestDist = float.MaxValue;
            // The extra grab margin scales with screen height against a 1080-pixel reference, so
            // at 2160 pixels tall the box grows by twice 22 on every side.
            float grip = 22f * Screen.height / 1080f;
            for (int i = 0; i < _dragHandles.Count; i++)
            {
                var t = _dragHandles[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                float dist = (ToScreen(t.position) - pos).magnitude;
                // The pivot radius scales the same way as the grip: about 42.7 px on a 720 px tall
                // screen. On a pivot hit, `continue` skips the box test for that handle.
                if (dist < 64f * Screen.height / 1080f && dist < bestDist) { bestDist = dist; best = i; continue; }
                if (!ScreenBox(t, out var box)) continue;
                box.xMin -= grip; box.yMin -= grip; box.xMax += grip; box.yMax += grip;
                if (!box.Contains(pos)) continue;
                dist = (box.center - pos).magnitude + 1000f;
                if (dist >= bestDist) continue;
                bestDist = dist; best = i;
            }
            return best;
        }

        // Strict pick: grab only on the handle's own rendered meshes, padded by strictGrabPad.
        int PickDragStrict(Vector2 pos)
        {
            var cam = Cam;
            if (!cam) return -1;
            float grip = strictGrabPad * Screen.height / 1080f;
            for (int i = 0; i < _dragHandles.Count; i++)
            {
                var t = _dragHandles[i];
                if (!t || !t.gameObject.activeInHierarchy) continue;
                foreach (var rend in t.GetComponentsInChildren<MeshRenderer>(false))
                {
                    if (!rend || !rend.enabled || rend.GetComponent<TMP_Text>() || rend.name.StartsWith("Hint")) continue;
                    if (!RendererBox(cam, rend.bounds, out var box)) continue;
                    box.xMin -= grip; box.yMin -= grip; box.xMax += grip; box.yMax += grip;
                    if (box.Contains(pos)) return i;
                }
            }
            return -1;
        }

        // Eight corners of a renderer's bounds, projected to a screen rect.
        static bool RendererBox(Camera cam, Bounds b, out Rect box)
        {
            box = default;
            float l = float.MaxValue, bo = l, r = float.MinValue, top = r;
            bool any = false;
            for (int k = 0; k < 8; k++)
            {
                var c = new Vector3((k & 1) == 0 ? b.min.x : b.max.x,
                                    (k & 2) == 0 ? b.min.y : b.max.y,
                                    (k & 4) == 0 ? b.min.z : b.max.z);
                var s = cam.WorldToScreenPoint(c);
                if (s.z <= 0f) continue;
                l = Mathf.Min(l, s.x); bo = Mathf.Min(bo, s.y);
                r = Mathf.Max(r, s.x); top = Mathf.Max(top, s.y);
                any = true;
            }
            if (!any) return false;
            box = Rect.MinMaxRect(l, bo, r, top);
            return true;
        }

        // Same for all of a Transform's mesh renderers together.
        bool ScreenBox(Transform t, out Rect box)
        {
            box = default;
            var cam = Cam;
            if (!cam) return false;
            float l = float.MaxValue, bo = l, r = float.MinValue, top = r;
            bool any = false;
            foreach (var rend in t.GetComponentsInChildren<MeshRenderer>(false))
            {
                if (!rend || !rend.enabled || rend.GetComponent<TMP_Text>()) continue;
                var b = rend.bounds;
                for (int k = 0; k < 8; k++)
                {
                    var c = new Vector3((k & 1) == 0 ? b.min.x : b.max.x,
                                        (k & 2) == 0 ? b.min.y : b.max.y,
                                        (k & 4) == 0 ? b.min.z : b.max.z);
                    var s = cam.WorldToScreenPoint(c);
                    if (s.z <= 0f) continue;
                    l = Mathf.Min(l, s.x); bo = Mathf.Min(bo, s.y);
                    r = Mathf.Max(r, s.x); top = Mathf.Max(top, s.y);
                    any = true;
                }
            }
            if (!any) return false;
            box = Rect.MinMaxRect(l, bo, r, top);
            return true;
        }

        // A screen drag from→to, expressed in local units along localAxis through its screen projection.
        float AlongAxis(Transform t, Vector3 localPoint, Vector3 localAxis, Vector2 from, Vector2 to)
        {
            Vector2 a = ToScreen(t.TransformPoint(localPoint));
            Vector2 b = ToScreen(t.TransformPoint(localPoint + localAxis)) - a;
            return b.sqrMagnitude < 1e-4f ? 0f : Vector2.Dot(to - from, b) / b.sqrMagnitude;
        }
        /// <summary>
        /// Calls are throttled to one every 0.06 s of unscaled time and skipped outside play mode
        /// or with instrumentSounds off. The AudioSource is created once as a 2D child
        /// (spatialBlend 0) and tracked in `_owned`.
        /// </summary>
        void Click(float vol = 1f, float pitch = 1f)
        {
            if (!instrumentSounds || !Application.isPlaying || Time.unscaledTime - _lastClick < 0.06f) return;
            _lastClick = Time.unscaledTime;
            if (!_audio)
            {
                var go = new GameObject("Instrument Sound") { hideFlags = HideFlags.DontSave };
                go.transform.SetParent(transform, false);
                _owned.Add(go);
                _audio = go.AddComponent<AudioSource>();
                _audio.playOnAwake = false;
                _audio.spatialBlend = 0f;
            }
            if (!_clickClip)
            {
                // One synthesized tick: fast-decaying noise.
                int n = 1400;
                var data = new float[n];
                var rng = new System.Random(7);
                float low = 0f;
                for (int i = 0; i < n; i++)
                {
                    float env = Mathf.Pow(1f - i / (float)n, 7f);
                    float s = (float)(rng.NextDouble() * 2 - 1) * env;
                    // Subtracting 0.85 of the previous raw sample removes most low-frequency
                    // content, leaving a sharp tick.
                    data[i] = s - low * 0.85f;   // simple high-pass
                    low = s;
                }
                // The clip is mono, 44100 Hz, not streamed, and filled once, then reused by every
                // later click.
                _clickClip = Own(AudioClip.Create("Ratchet Click", n, 1, 44100, false));
                _clickClip.SetData(data, 0);
            }
            // Pitch is set on the shared source before each one-shot, and loudness is clickVolume
            // scaled by vol.
            _audio.pitch = pitch;
            _audio.PlayOneShot(_clickClip, clickVolume * vol);
        }

        // A labelled row of step buttons; the value readout sits before the first positive step.
        Spin MakeSpin(Transform parent, string label, int[] steps, Action<int> add)
        {
            var card = Card(parent, "Reading", CPanelCard, 12f, new RectOffset(10, 10, 8, 10), 6f);
            var lab = Txt(card, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            var row = HBox(card, 6f, TextAnchor.MiddleCenter, "Row");
            var spin = new Spin { label = lab };
            for (int i = 0; i < steps.Length; i++)
            {
                if (steps[i] > 0 && (i == 0 || steps[i - 1] < 0))
                {
                    var val = Txt(row, "0", 28f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
                    if (_fresh) { Flex(val.gameObject, 1f); val.lineSpacing = 0f; val.textWrappingMode = TextWrappingModes.NoWrap; }
                    spin.value = val;
                }
                // The step is copied into a loop-local variable because the lambda would otherwise
                // capture the shared `i` and read it after the loop ends.
                int step = steps[i];
                // Labels use a true minus sign and the magnitude formatted by MeasureContent.Bn.
                var pill = MakePill(row, (step > 0 ? "+" : "−") + MeasureContent.Bn(Mathf.Abs(step)), 1, () => add(step), 18f);
                SizeButton(pill, 56f, 46f);
                spin.pills.Add(pill);
            }
            return spin;
        }




        /// <summary>
        /// A primary button differs only in starting in the pill's on state.
        /// </summary>
        Pill PanelButton(Transform parent, string text, UnityAction click, bool primary = false)
        {
            var p = MakePill(parent, text, 1, click, 17f);
            if (primary) SetPillOn(p, true);
            return p;
        }

        /// <summary>
        /// Adds one header row, then `rows` placeholder rows of dashes, and returns their cell
        /// lists indexed [row][column]. The header cells are not returned. Each row's object is the
        /// parent of its first cell.
        /// </summary>
        List<List<TextMeshProUGUI>> TableRows(Transform parent, string[] head, int rows)
        {
            GridRow(parent, head, true, out var hc);
            var grid = new List<List<TextMeshProUGUI>>();
            for (int r = 0; r < rows; r++)
            {
                var cells = new string[head.Length];
                for (int c = 0; c < cells.Length; c++) cells[c] = "–";
                GridRow(parent, cells, false, out var row);
                grid.Add(row);
                if (row.Count > 0) row[0].transform.parent.gameObject.SetActive(false);   // Rows start hidden until filled.
            }
            return grid;
        }

        // Fills as many cells as both the row and the given values cover.
        static void FillRow(List<TextMeshProUGUI> row, params string[] cells)
        {
            if (row == null || row.Count == 0) return;
            bool empty = cells == null || cells.Length == 0;
            row[0].transform.parent.gameObject.SetActive(!empty);   // An empty fill hides the row.
            if (empty) return;
            for (int c = 0; c < row.Count && c < cells.Length; c++) SetText(row[c], cells[c]);
        }

        /// <summary>
        /// Rounds to the nearest multiple of step; Mathf.Round sends exact halves to the even
        /// neighbour. Example: Snap(2.37, 0.5) computes 4.74 → 5 → 2.5. Snapping can push RndStep's
        /// result past a or b when they are not multiples of step, e.g. a range of 0.1 to 0.9 with
        /// step 1 gives 0 or 1.
        /// </summary>
        static float Snap(float v, float step) => Mathf.Round(v / step) * step;
        static float RndStep(float a, float b, float step) => Snap(Random.Range(a, b), step);

        /// <summary>
        /// Each access calls PersistSprite with a fixed key and a factory for the texture.
        /// </summary>
        Sprite Round => PersistSprite("sprite_round",
            () => RoundTexture(32, 0f), 34f);
        Sprite Bevel => PersistSprite("sprite_bevel",
            () => BevelTexture(), 34f);
        Sprite CardGlow => PersistSprite("sprite_card_glow",
            () => CardGlowTexture(), 0f);
        /// <summary>
        /// The key uses mult in hundredths, so 1.5 becomes "sprite_stroke_150". Stroke width is 1.5
        /// × mult capped at 12, so every mult of 8 or more draws the same width under different
        /// keys.
        /// </summary>
        Sprite StrokeSprite(float mult)
        {
            int key = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + key, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }
        /// <summary>
        /// One key per icon id, painted in the ink colour at 96 px.
        /// </summary>
        Sprite IconSprite(int id)
        {
            return PersistSprite("sprite_icon_" + id,
                () => RadioactiveIcons.Paint(id, CInk, 96), 0f);
        }

        // ---------------------------------------------------------------- UI
        void BuildUI()
        {
            var root = UiRect(UiName, transform, transient: true);
            bool fresh = _fresh;    // Read before Get, which may change it.
            _uiRoot = root;
            var canvas = Get<Canvas>(root.gameObject);
            var scaler = Get<CanvasScaler>(root.gameObject);
            Get<GraphicRaycaster>(root.gameObject);
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920, 1080);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
            }

            var safe = UiRect("Safe Area", root, transient: true);
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);

            _mid = UiRect("Model Area", safe, transient: true);
            // The model area is inset on each side by that side panel's width plus the gap, so
            // models are not drawn under the panels.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);
            BuildOverlay();
            BuildInput(safe);
            BuildSide(safe);
        }

        /// <summary>
        /// The left panel is anchored full height to the left edge with its pivot on that edge, so
        /// its width is exactly leftPanelWidth. Inside a scroll view it stacks a badge, a divider,
        /// optional actions and the controls.
        /// </summary>
        void BuildInput(RectTransform safe)
        {
            var panel = UiRect("Input Panel", safe, transient: true);
            bool fresh = _fresh;
            var img = Get<Image>(panel.gameObject);
            if (fresh)
            {
                panel.anchorMin = new Vector2(0, 0); panel.anchorMax = new Vector2(0, 1);
                panel.pivot = new Vector2(0, 0.5f);
                panel.sizeDelta = new Vector2(leftPanelWidth, 0); panel.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }
            Ch3Layout.PlacePanel(panel, 60f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16);

            var content = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);

            var badge = UiRect("Badge", content, transient: true);
            var bimg = Get<Image>(badge.gameObject);
            if (_fresh)
            {
                bimg.sprite = Round; bimg.type = Image.Type.Sliced; bimg.pixelsPerUnitMultiplier = 3.2f;
                bimg.color = new Color(1f, 1f, 1f, 0.06f); bimg.raycastTarget = false;
                var bhl = Get<HorizontalLayoutGroup>(badge.gameObject);
                bhl.padding = new RectOffset(12, 12, 6, 6); bhl.childAlignment = TextAnchor.MiddleLeft;
                bhl.childControlWidth = bhl.childControlHeight = true; bhl.childForceExpandWidth = true; bhl.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");

            Rule(content, new Color(1, 1, 1, 0.1f), 1f); // 1px divider, white 10%

            // Actions go into this panel only when actionsInPanel is set; otherwise BuildOverlay
            // builds a separate action bar over the model area.
            if (actionsInPanel) BuildPanelActions(panel, (RectTransform)content.parent);
            BuildControls(content);
        }

        /// <summary>
        /// Mirrors the input panel on the right edge, with the pivot at x = 1 and width
        /// rightPanelWidth.
        /// </summary>
        void BuildSide(RectTransform safe)
        {
            var panel = UiRect("Information Panel", safe, transient: true);
            bool fresh = _fresh;
            var img = Get<Image>(panel.gameObject);
            if (fresh)
            {
                panel.anchorMin = new Vector2(1, 0); panel.anchorMax = new Vector2(1, 1);
                panel.pivot = new Vector2(1, 0.5f);
                panel.sizeDelta = new Vector2(rightPanelWidth, 0); panel.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }
            Ch3Layout.PlacePanel(panel, -50f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16);
            var content = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(content);
        }

        /// <summary>
        /// Everything here is parented to the model area. The result line, flash, result popup, tip
        /// and hint objects start hidden except the title and the hint.
        /// </summary>
        void BuildOverlay()
        {
            _titleBlock = UiRect("Title Block", _mid, transient: true);    // Top row of the model area: title and result lines.
            if (_fresh)
            {
                _titleBlock.anchorMin = new Vector2(0, 1); _titleBlock.anchorMax = new Vector2(1, 1);
                _titleBlock.pivot = new Vector2(0.5f, 1f);
                _titleBlock.anchoredPosition = new Vector2(0, -6f);
                // The anchors stretch across the width, so a −40 size delta insets the block 20
                // units from each side.
                _titleBlock.sizeDelta = new Vector2(-40f, 0);
                var vl = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                vl.spacing = 2f; vl.childAlignment = TextAnchor.UpperCenter;
                vl.childControlWidth = vl.childControlHeight = true; vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
                // Vertical preferred-size fitting lets the block grow with the title and result
                // text.
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold, TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
            if (_fresh) _resultLine.lineSpacing = ActionGap;
            _resultLine.gameObject.SetActive(false);

            // Flash overlay: dark translucent card with an accent border.
            var flash = UiRect("Flash", _mid, transient: true);
            bool fresh = _fresh;
            var flashImg = Get<Image>(flash.gameObject);
            if (fresh)
            {
                flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1);
                flash.pivot = new Vector2(0.5f, 1);
                // The flash hangs from the top centre, below topReserve plus one action gap.
                flash.anchoredPosition = new Vector2(0, -topReserve - ActionGap);
                flashImg.sprite = Round; flashImg.type = Image.Type.Sliced; flashImg.pixelsPerUnitMultiplier = 32f / 14f;
                flashImg.color = Hex("0a1120", 0.9f); flashImg.raycastTarget = false;
                var fv = Get<VerticalLayoutGroup>(flash.gameObject);
                fv.padding = new RectOffset(22, 22, 12, 14); fv.childAlignment = TextAnchor.MiddleCenter;
                fv.childControlWidth = fv.childControlHeight = true; fv.childForceExpandWidth = fv.childForceExpandHeight = false;
                // Both axes fit to preferred size, and the text is kept on one line, so the card's
                // width follows the message.
                var ff = Get<ContentSizeFitter>(flash.gameObject); ff.horizontalFit = ff.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flash, CAccent, ActionPad);
            _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            if (fresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            flash.gameObject.SetActive(false);

            _resultBox = UiRect("Result Popup", _mid, transient: true);   // Bottom caption block over the middle of the model area.
            bool fresh3 = _fresh;
            _resultBg = Get<Image>(_resultBox.gameObject);
            // The CanvasGroup turns off raycast blocking for the whole popup, so clicks over it
            // reach what lies beneath.
            _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
            if (fresh3)
            {
                // Anchored from 20% to 80% of the width at the bottom; a zero size delta makes its
                // width exactly that span.
                _resultBox.anchorMin = new Vector2(0.2f, 0f); _resultBox.anchorMax = new Vector2(0.8f, 0f);
                _resultBox.pivot = new Vector2(0.5f, 0f);
                _resultBox.anchoredPosition = new Vector2(0, CaptionY); _resultBox.sizeDelta = Vector2.zero;
                _resultBg.sprite = Round; _resultBg.type = Image.Type.Sliced; _resultBg.pixelsPerUnitMultiplier = 32f / 14f;
                _resultBg.color = Hex("0a1120", 0.92f); _resultBg.raycastTarget = false;
                _resultGroup.blocksRaycasts = false; _resultGroup.interactable = false;
                var rvl = Get<VerticalLayoutGroup>(_resultBox.gameObject);
                rvl.padding = new RectOffset(22, 22, 14, 16);
                rvl.childControlWidth = rvl.childControlHeight = true; rvl.childForceExpandWidth = true; rvl.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_resultBox.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _resultStroke = StrokeChild(_resultBox, CAccent, ActionPad);
            LowerCaption(_resultBox);
            _result = Txt(_resultBox, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
            if (fresh3) _result.lineSpacing = 12f;
            _resultBox.gameObject.SetActive(false);

            if (!actionsInPanel) BuildActionBar();
            // Uses the same CaptionY as the result popup, slightly narrower at 22%–78%, so both
            // occupy the same spot.
            var tip = UiRect("Tip", _mid, transient: true);   // Tip caption above the action bar.
            bool fresh4 = _fresh;
            var tipImg = Get<Image>(tip.gameObject);
            if (fresh4)
            {
                tip.anchorMin = new Vector2(0.22f, 0f); tip.anchorMax = new Vector2(0.78f, 0f);
                tip.pivot = new Vector2(0.5f, 0f);
                tip.anchoredPosition = new Vector2(0, CaptionY);
                tip.sizeDelta = Vector2.zero;
                tipImg.sprite = Round; tipImg.type = Image.Type.Sliced; tipImg.pixelsPerUnitMultiplier = 2.6666667f;
                tipImg.color = Hex("0e1626", 0.94f); tipImg.raycastTarget = false;
                var tvl = Get<VerticalLayoutGroup>(tip.gameObject);
                tvl.padding = new RectOffset(16, 16, 10, 12);
                tvl.childControlWidth = tvl.childControlHeight = true; tvl.childForceExpandWidth = true; tvl.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tip.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                Depth(tipImg, 1);
            }
            StrokeChild(tip, CRim, 12);
            LowerCaption(tip);
            _tip = Txt(tip, "", 16f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
            if (fresh4) _tip.lineSpacing = ActionPad;
            tip.gameObject.SetActive(false);

            var hint = UiRect("Hint", _mid, transient: true);   // Hint line along the bottom edge.
            bool fresh5 = _fresh;
            // The hint's text component sits on the rect itself rather than on a child.
            _hint = Get<TextMeshProUGUI>(hint.gameObject);
            if (fresh5)
            {
                hint.anchorMin = new Vector2(0, 0); hint.anchorMax = new Vector2(1, 0);
                hint.pivot = new Vector2(0.5f, 0);
                // A 30-unit strip across the full width, raised ActionPad above the bottom edge,
                // with its text faded to 60%.
                hint.anchoredPosition = new Vector2(0, ActionPad); hint.sizeDelta = new Vector2(0, 30);
                if (banglaFont) _hint.font = banglaFont;   // The hint text is Bangla; use the font that carries it.
                _hint.fontSize = 17f; _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center; _hint.raycastTarget = false;
            }
        }
    }
}
