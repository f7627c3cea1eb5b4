/*
 * Builds and animates a periodic-table panel in Unity UI. BuildPx creates the panel, mode buttons,
 * search box, temperature and year sliders, a grid of 118 element tiles with period and group
 * headers, and a legend. UpdateTb runs every frame after that: it keeps the header rows scaled to
 * fit, moves a light that follows the pointer, and eases each tile's hover lift, colours and alpha
 * toward goal values stored on the tile. Grid cells are positioned through PxPlace and PxSpan,
 * which turn the PxCols and PxRows track lists into anchors and offsets. Setup of new objects
 * happens only inside blocks gated by _fresh, while click and value listeners are cleared and
 * re-added on every build.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab
    {
        /// <summary>
        /// Per-frame update. It does nothing beyond showing the panel until BuildPx has created
        /// _pxGrid.
        /// </summary>
        private void UpdateTb(float dt)
        {
            PxShow(true);
            if (!_pxGrid) return;
            PxFitRows();
            // In play mode the unscaled frame time is used, so pausing Time.timeScale does not
            // freeze the table. The cap of 0.05 s keeps one long frame from snapping every
            // animation to its end.
            dt = Mathf.Clamp(Application.isPlaying ? Time.unscaledDeltaTime : dt, 0f, 0.05f);
            var over = false;
            var p = Pointer.current;
            if (p != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _pxGrid, p.position.ReadValue(), null, out var lp))
            {
                var rc = _pxGrid.rect;
                // The pointer counts as over the grid up to 40 units outside its rect. The light's
                // goal is only updated while the pointer is over it, so the light stays where it
                // was when the pointer leaves.
                over = lp.x > rc.xMin - 40f && lp.x < rc.xMax + 40f &&
                       lp.y > rc.yMin - 40f && lp.y < rc.yMax + 40f;
                if (over) _pxLightGoal = lp;
            }
            // Frame-rate independent exponential smoothing: at 60 fps, k = 1 - e^(-14/60) ≈ 0.21
            // of the remaining distance per frame.
            var k = 1f - Mathf.Exp(-dt * 14f);
            _pxLight = Vector2.Lerp(_pxLight, _pxLightGoal, k);
            _pxLightOn = Mathf.Lerp(_pxLightOn, over ? 1f : 0f, 1f - Mathf.Exp(-dt * 6f));
            if (_pxSpot)
            {
                _pxSpot.rectTransform.anchoredPosition = _pxLight;
                var c = _pxSpot.color;
                // The spotlight peaks at 11% alpha and fades with _pxLightOn. It is fully hidden
                // when pointerLight is off.
                c.a = pointerLight ? 0.11f * _pxLightOn : 0f;
                _pxSpot.color = c;
            }
            // Lift moves linearly, taking tileSmooth seconds to go from 0 to 1. The 0.01 floor
            // keeps a zero setting from dividing by zero.
            var kt = dt / Mathf.Max(0.01f, tileSmooth);
            foreach (var t in _pxTiles)
            {
                if (t == null || !t.rt || !t.face) continue;
                var target = t.z == _pxHov ? 1f : 0f;
                // Outside play mode the lift jumps straight to its target, so the editor shows the
                // final state.
                t.lift = Application.isPlaying ? Mathf.MoveTowards(t.lift, target, kt) : target;
                var e = PxEase(t.lift);
                t.face.anchoredPosition = new Vector2(0f, e * 2f);
                t.face.localScale = Vector3.one * (1f + tileHoverScale * e);
                var sh = t.shadow.rectTransform;
                // The shadow drops and grows slightly more than the face as the tile lifts, which
                // widens the gap between them. Its alpha goes from 0.22 to 0.55 and is scaled by
                // the tile's fade and background alpha, with a 0.15 floor on the latter.
                sh.anchoredPosition = new Vector2(0f, -(1f + tileShadow * 0.45f * e));
                sh.localScale = Vector3.one * (1f + tileHoverScale * e + 0.06f * e);
                var sc = t.shadow.color;
                sc.a = (0.22f + 0.33f * e) * t.alpha * Mathf.Max(0.15f, t.bg.color.a);
                t.shadow.color = sc;
                if (t.shine)
                {
                    // The shine layer is kept fully transparent every frame.
                    var h = t.shine.color;
                    h.a = 0f;
                    t.shine.color = h;
                }
                // Tile alpha moves linearly, reaching its goal within 0.2 s. PxEaseTile is then
                // called with alpha disabled so the fade is not applied twice.
                t.alpha = Mathf.MoveTowards(t.alpha, t.goalAlpha, dt / 0.2f);
                if (t.cg) t.cg.alpha = t.alpha;
                PxEaseTile(t, 1f - Mathf.Exp(-dt * 30f), false);
            }
            PxSpin(dt);
            // _pxPop counts down from 1 over 0.2 s. u is ease-out-quad, so the detail card fades
            // in from 35% and scales up from 90% quickly at first and then settles.
            if (_pxPop > 0f)
            {
                _pxPop = Mathf.Max(0f, _pxPop - dt * 5f);
                var u = 1f - _pxPop;
                u = 1f - (1f - u) * (1f - u);
                if (_pxDetailCg) _pxDetailCg.alpha = Mathf.Lerp(0.35f, 1f, u);
                if (_pxBig) _pxBig.rectTransform.localScale = Vector3.one * Mathf.Lerp(0.9f, 1f, u);
            }
        }
        /// <summary>
        /// Re-applies the horizontal margins only when they have changed, then scales the mode row
        /// and legend row down to fit the panel width.
        /// </summary>
        private void PxFitRows()
        {
            if (!_px) return;
            if (!Mathf.Approximately(_px.offsetMin.x, tableMarginLeft) ||
                !Mathf.Approximately(_px.offsetMax.x, -tableMarginRight))
            {
                _px.offsetMin = new Vector2(tableMarginLeft, _px.offsetMin.y);
                _px.offsetMax = new Vector2(-tableMarginRight, _px.offsetMax.y);
            }
            var w = _px.rect.width;
            // 28 allows for the 14-unit insets on both sides. The mode row also leaves 262 units
            // for the 250-wide search box at the top right.
            PxFit(_pxModesRt, w - 28f - 262f);
            PxFit(_pxLegRt, w - 28f);
        }
        /// <summary>
        /// Scales a row uniformly so its preferred width fits the available room, and never
        /// enlarges it past 1. Room under 50 is ignored.
        /// </summary>
        private static void PxFit(RectTransform rt, float room)
        {
            if (!rt || room < 50f) return;
            var n = LayoutUtility.GetPreferredWidth(rt);
            // Example: preferred width 800 in room 600 gives a scale of 0.75. The 0.002 tolerance
            // avoids rewriting the scale on every frame.
            var s = n > room ? room / n : 1f;
            if (Mathf.Abs(rt.localScale.x - s) > 0.002f)
                rt.localScale = new Vector3(s, s, 1f);
        }
        /// <summary>
        /// Smoothstep: maps 0..1 to 0..1 with a flat start and end, for example 0.25 → 0.156 and
        /// 0.5 → 0.5.
        /// </summary>
        private static float PxEase(float x) { return x * x * (3f - 2f * x); }
        /// <summary>
        /// Moves a tile's colours a fraction k toward its goal colours. Callers pass k as a
        /// per-frame smoothing factor.
        /// </summary>
        private static void PxEaseTile(PxTile t, float k, bool alpha = true)
        {
            var c = t.goalBg;
            // Tiles whose goal alpha is below 0.5 are dimmed. Their background is pushed 70% of
            // the way toward a grey of its own luminance, keeping its alpha.
            if (t.goalAlpha < 0.5f)
            {
                var v = PxLum(c);
                c = Color.Lerp(c, new Color(v, v, v, c.a), 0.7f);
            }
            t.bg.color = Color.Lerp(t.bg.color, c, k);
            if (alpha)
            {
                t.alpha = Mathf.Lerp(t.alpha, t.goalAlpha, k);
                if (t.cg) t.cg.alpha = t.alpha;
            }
            if (t.edge) t.edge.color = Color.Lerp(t.edge.color, t.goalEdge, k);
            if (t.num) t.num.color = Color.Lerp(t.num.color, t.goalSoft, k);
            if (t.sym) t.sym.color = Color.Lerp(t.sym.color, t.goalInk, k);
            if (t.name) t.name.color = Color.Lerp(t.name.color, t.goalSoft, k);
            if (t.val) t.val.color = Color.Lerp(t.val.color, t.goalSoft, k);
        }
        /// <summary>
        /// Switches the safe area between the periodic table and the input, information and middle
        /// panels. The local Set only calls SetActive when the state actually changes.
        /// </summary>
        private void PxShow(bool on)
        {
            void Set(Transform t, bool v)
            {
                if (t && t.gameObject.activeSelf != v) t.gameObject.SetActive(v);
            }
            if (!_uiRoot) return;
            var sf = _uiRoot.Find("Safe Area");
            if (!sf) return;
            Set(sf.Find("Input Panel"), !on);
            Set(sf.Find("Information Panel"), !on);
            Set(_mid, !on);
            Set(_px, on);
        }
        /// <summary>
        /// Works out the edges of a span of grid tracks as anchor fractions plus pixel offsets. NaN
        /// tracks are flexible and share the leftover space equally. Other entries are fixed sizes,
        /// and tracks are separated by 3-unit gaps.
        /// </summary>
        private static void PxSpan(float[] size, int from, int span, out float a0, out float o0, out float a1, out float o1)
        {
            int nan = 0;
            // total is the fixed space: every gap plus every fixed size. Each flexible track gets
            // (width - total) / nan.
            var total = 3f * (size.Length - 1);
            foreach (var v in size)
            {
                if (float.IsNaN(v)) nan++;
                else total += v;
            }
            // L is the fixed distance to the start of track from: one gap per preceding track plus
            // the preceding fixed sizes. nL counts the flexible tracks before it.
            var L = 3f * from;
            var nL = 0f;
            for (var i = 0; i < from; i++)
            {
                if (float.IsNaN(size[i])) nL++;
                else L += size[i];
            }
            var R = L;
            var nR = nL;
            // The right edge adds each spanned track and the gaps between spanned tracks, but not
            // a gap after the last one.
            for (var i = from; i < from + span; i++)
            {
                if (float.IsNaN(size[i])) nR++;
                else R += size[i];
                if (i > from) R += 3f;
            }
            // Edge = a·width + o. Example with sizes [20, NaN, NaN] and from = 1, span = 1: total
            // 26, L 23, nL 1, so a0 = 0.5 and o0 = 10. At width 126 that gives a left edge of 73 =
            // 23 + 50, and a right edge at a1 = 1, o1 = -3, which is 123.
            a0 = nL / nan;
            o0 = L - a0 * total;
            a1 = nR / nan;
            o1 = R - a1 * total;
        }
        /// <summary>
        /// Rows are counted from the top while Unity anchors count from the bottom. The row
        /// fractions are therefore flipped with 1 - y, and the row offsets are negated.
        /// </summary>
        private static void PxPlace(RectTransform rt, int row, int col, int rspan = 1, int cspan = 1)
        {
            float cx0, cox0, cx1, cox1, ry0, roy0, ry1, roy1;
            PxSpan(PxCols, col, cspan, out cx0, out cox0, out cx1, out cox1);
            PxSpan(PxRows, row, rspan, out ry0, out roy0, out ry1, out roy1);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchorMin = new Vector2(cx0, 1f - ry1);
            rt.anchorMax = new Vector2(cx1, 1f - ry0);
            rt.offsetMin = new Vector2(cox0, -roy1);
            rt.offsetMax = new Vector2(cox1, -roy0);
        }
        private static void PxAt(RectTransform rt, float x0, float y0, float x1, float y1, float l, float b, float r, float t)
        {
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchorMin = new Vector2(x0, y0);
            rt.anchorMax = new Vector2(x1, y1);
            rt.offsetMin = new Vector2(l, b);
            rt.offsetMax = new Vector2(r, t);
        }
        private TextMeshProUGUI PxText(Transform parent, string s, float size, Color c,
            FontStyles st, TextAlignmentOptions al, string nm, bool wrap = false)
        {
            // Text settings are applied only to newly created objects. Ellipsis overflow is always
            // replaced by Truncate, even on existing text.
            var t = Txt(parent, s, size, c, st, al, nm);
            if (_fresh)
            {
                t.fontSize = size;
                t.textWrappingMode = wrap ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
                t.overflowMode = wrap ? TextOverflowModes.Overflow : TextOverflowModes.Truncate;
                t.lineSpacing = 0f;
            }
            if (t.overflowMode == TextOverflowModes.Ellipsis) t.overflowMode = TextOverflowModes.Truncate;
            return t;
        }
        /// <summary>
        /// Turns on auto-sizing with the current size as the maximum, so the text only shrinks,
        /// down to min. The maximum is taken only the first time, before auto-sizing is enabled.
        /// </summary>
        private static void PxAuto(TextMeshProUGUI t, float min)
        {
            if (!t) return;
            if (!t.enableAutoSizing)
            {
                t.fontSizeMax = t.fontSize;
                t.enableAutoSizing = true;
            }
            t.fontSizeMin = min;
            t.overflowMode = TextOverflowModes.Overflow;
            t.margin = Vector4.zero;
        }
        private Image PxImage(RectTransform parent, string nm, Color c, float radius, bool hit = false)
        {
            var r = UiRect(nm, parent, true);
            var fresh = _fresh;
            var im = Get<Image>(r.gameObject);
            if (fresh)
            {
                im.sprite = Round;
                im.type = Image.Type.Sliced;
                // A larger radius lowers the multiplier and so enlarges the sliced corners. For
                // example, radius 8 gives 4 and radius 32 gives 1, and radii below 1 are treated
                // as 1.
                im.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                im.color = c;
                im.raycastTarget = hit;
            }
            return im;
        }
        /// <summary>
        /// The stroke is stretched outward by grow on all four sides, so it sits just outside the
        /// parent.
        /// </summary>
        private Image PxEdge(RectTransform parent, Color c, float radius, float grow)
        {
            var im = StrokeChild(parent, c, radius);
            if (_fresh) Stretch(im.rectTransform, -grow, -grow, -grow, -grow);
            return im;
        }
        /// <summary>
        /// Transition and navigation are switched off only on fresh objects. The listener is
        /// replaced on every call, so rebuilding never stacks duplicate click handlers.
        /// </summary>
        private Button PxClick(GameObject go, bool fresh, UnityAction click)
        {
            var b = Get<Button>(go);
            if (fresh)
            {
                b.transition = Selectable.Transition.None;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(click);
            return b;
        }
        private static void PxPillOn(Pill p, bool on)
        {
            if (p == null || !p.fill) return;
            // Off state: 4% white fill, line-coloured stroke and light label. On state: pink fill
            // and stroke with a white label.
            p.fill.color = on ? PxPink : new Color(1f, 1f, 1f, 0.04f);
            if (p.stroke) p.stroke.color = on ? PxPink : PxLine;
            if (p.label) p.label.color = on ? Color.white : PxLight;
        }
        private Pill PxButton(Transform parent, string text, float size, UnityAction click)
        {
            var p = MakePill(parent, text, 0, null, size);
            // Depth is added only when the fill has no AtomicGradient. The pill's listener is
            // replaced with click, and the pill starts in the off state.
            if (p.fill && !p.fill.GetComponent<AtomicGradient>()) Depth(p.fill, 1);
            p.button.onClick.RemoveAllListeners();
            p.button.onClick.AddListener(click);
            PxPillOn(p, false);
            return p;
        }
        /// <summary>
        /// Supplies a 256×4 gradient sprite under a fixed key per variant. The closure only paints
        /// the texture.
        /// </summary>
        private Sprite PxGradSprite(bool year)
        {
            return PersistSprite(year ? "sprite_pt_year" : "sprite_pt_pal", () =>
            {
                var t = new Texture2D(256, 4, TextureFormat.RGBA32, false)
                {
                    wrapMode = TextureWrapMode.Clamp,
                    filterMode = FilterMode.Bilinear,
                    name = "PtPal"
                };
                var px = new Color[256 * 4];
                for (var x = 0; x < 256; x++)
                {
                    var v = x / 255f;
                    // In the year variant, roughly the first 8% (x up to 20) is a flat tan. The
                    // rest restretches the full palette, so x = 128 (v ≈ 0.502) samples the
                    // palette at ≈ 0.459.
                    var c = year
                        ? (v < 0.08f ? Hex("d4a373") : PxPalColor((v - 0.08f) / 0.92f))
                        : PxPalColor(v);
                    for (var y = 0; y < 4; y++) px[y * 256 + x] = c;
                }
                t.SetPixels(px);
                t.Apply(false, false);
                return t;
            });
        }
        private void BuildPx(RectTransform safe)
        {
            var old = safe.Find("Periodic Table Panel");
            // A panel from a build version before 6 is destroyed and rebuilt, and the scene is
            // flagged as changed.
            if (old && pxVersion < 6)
            {
                DestroyImmediate(old.gameObject);
                _sceneChanged = true;
            }
            if (pxVersion != 6) pxVersion = 6;
            _px = UiRect("Periodic Table Panel", safe, true);
            // fresh holds the value read right after UiRect. Later checks read _fresh again after
            // each helper call.
            var fresh = _fresh;
            var panel = Get<Image>(_px.gameObject);
            if (fresh)
            {
                Stretch(_px, tableMarginLeft, 0f, tableMarginRight, 0f);
                panel.sprite = Round;
                panel.type = Image.Type.Sliced;
                panel.pixelsPerUnitMultiplier = 2f;
                panel.color = PxPanel;
                panel.raycastTarget = true;
            }
            StrokeChild(_px, PxLine, 16f);
            var modes = HBox(_px, 5f, TextAnchor.MiddleLeft, "Modes");
            _pxModesRt = modes;
            if (_fresh)
            {
                modes.anchorMin = modes.anchorMax = new Vector2(0f, 1f);
                modes.pivot = new Vector2(0f, 1f);
                modes.anchoredPosition = new Vector2(14f, -12f);
                modes.sizeDelta = new Vector2(0f, 40f);
                Get<ContentSizeFitter>(modes.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            for (var i = 0; i < PxModeKey.Length; i++)
            {
                // Each loop index is copied into a local so every closure keeps its own value
                // rather than the loop's final one.
                var mode = i;
                _pxModes.Add(PxButton(modes, PxModeName[i], 16f, () => PxSetMode(mode)));
            }
            BuildPxSearch();
            // The slider runs 0..1000 and maps to kelvin as 6000·(v/1000)^2.2, with a floor of 1.
            // For example, v = 500 gives about 1306 K and v = 1000 gives 6000 K. Quick buttons add
            // 273.15 to their values.
            _pxTempRow = BuildPxSlider("Temperature", "তাপমাত্রা", 0f, 1000f, PxTempName,
                out _pxTemp, out _pxTempV,
                v => { _pxT = Mathf.Max(1f, 6000f * Mathf.Pow(v / 1000f, 2.2f)); PxPaint(); },
                i => PxSetT(PxTempQuick[i] + 273.15f));
            _pxYearRow = BuildPxSlider("Year", "সাল", 1600f, 2010f, PxYearName,
                out _pxYear, out _pxYearV,
                v => { _pxYr = Mathf.RoundToInt(v); PxPaint(); },
                i => PxSetYear(PxYearQuick[i]));
            if (_pxYear) _pxYear.wholeNumbers = true;
            _pxGrid = UiRect("Grid", _px, true);
            if (_fresh) PxAt(_pxGrid, 0f, 0f, 1f, 1f, 14f, 90f, -14f, -64f);
            _pxSpot = PxImage(_pxGrid, "Pointer Light", Hex("8fa0ff", 0f), 32f, false);
            if (_fresh)
            {
                _pxSpot.sprite = SoftDot;
                _pxSpot.type = Image.Type.Simple;
                _pxSpot.rectTransform.anchorMin = _pxSpot.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                _pxSpot.rectTransform.sizeDelta = new Vector2(620f, 620f);
            }
            BuildPxDetail();
            // Each element takes its cell from TableContent.Pos. F-block elements are moved
            // instead to rows 9 and 10, starting at column 3.
            for (var z = 1; z <= 118; z++)
            {
                TableContent.Pos(z, out var row, out var col, out _, out _);
                if (TableContent.FBlock(z))
                {
                    // Lanthanides count from 57 and actinides from 89. For example, z = 71 goes to
                    // row 9, column 71 - 57 + 3 = 17.
                    row = z >= 89 ? 10 : 9;
                    col = (z >= 89 ? z - 89 : z - 57) + 3;
                }
                BuildPxTile(z, row, col);
            }
            // Two extra tiles with ids -1 and -2 fill rows 6 and 7 of column 3, where the f-block
            // rows are taken out of the main table.
            for (var i = 0; i < 2; i++) BuildPxTile(-1 - i, 6 + i, 3);
            for (var j = 0; j < 2; j++)
            {
                // Each label spans columns 0 to 2 of its f-block row, right-aligned and pulled in
                // 6 units from the tiles.
                var lab = PxText(_pxGrid, (j == 0 ? "ল্যান্থানাইড" : "অ্যাক্টিনাইড") + " →", 16f, PxMuted,
                    FontStyles.Normal, TextAlignmentOptions.MidlineRight, "F Label " + j);
                if (_fresh)
                {
                    PxPlace(lab.rectTransform, 9 + j, 0, 1, 3);
                    lab.rectTransform.offsetMax += new Vector2(-6f, 0f);
                }
            }
            var corner = PxText(_pxGrid, "পর্যায়", 14f, Hex("ff6b6b"), FontStyles.Bold, TextAlignmentOptions.Bottom, "Corner");
            if (_fresh) PxPlace(corner.rectTransform, 0, 0);
            var glab = PxText(_pxGrid, "গ্রুপ →", 15f, PxMuted, FontStyles.Normal,
                TextAlignmentOptions.Bottom, "Group Title");
            if (_fresh) PxPlace(glab.rectTransform, 0, 2, 1, 3);
            for (var i = 1; i <= 7; i++)
            {
                var period = i;
                // Period headers sit in column 0 of rows 1 to 7. Group headers sit one row above
                // PxGroupTop for their group. Clicking a header highlights that period or group.
                BuildPxHead("Period " + i, TableContent.Bn(i), Hex("e03131"), i, 0, false,
                    () => PxSetHL(period, 0));
            }
            for (var i = 1; i <= 18; i++)
            {
                var group = i;
                BuildPxHead("Group " + i, TableContent.Bn(i),
                    Hex("1c7ed6"), PxGroupTop[i] - 1, i, true, () => PxSetHL(0, group));
            }
            var bottom = UiRect("Foot", _px, true);
            // The footer is pinned to the bottom of the panel and spans 6 to 82 units up, under
            // the grid's 90-unit bottom inset.
            if (_fresh) PxAt(bottom, 0f, 0f, 1f, 0f, 14f, 6f, -14f, 82f);
            var leg = HBox(bottom, 6f, TextAnchor.MiddleLeft, "Legend");
            _pxLegRt = leg;
            if (_fresh)
            {
                leg.anchorMin = new Vector2(0f, 1f);
                leg.anchorMax = new Vector2(0f, 1f);
                leg.pivot = new Vector2(0f, 1f);
                leg.anchoredPosition = Vector2.zero;
                leg.sizeDelta = new Vector2(0f, 38f);
                Get<ContentSizeFitter>(leg.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            for (var i = 0; i < 10; i++) BuildPxLeg(leg, i);
            _pxGrad = HBox(leg, 10f, TextAnchor.MiddleLeft, "Gradient");
            _pxGradImg = PxImage(_pxGrad, "Bar", Color.white, 6f, false);
            if (_fresh)
            {
                _pxGradImg.type = Image.Type.Simple;
                var ge = Get<LayoutElement>(_pxGradImg.gameObject);
                ge.preferredWidth = ge.minWidth = 240f;
                ge.preferredHeight = ge.minHeight = 12f;
            }
            _pxGradMin = PxText(_pxGrad, "", 15f, PxMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Min");
            _pxGradMid = PxText(_pxGrad, "", 15f, PxMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Mid");
            _pxGradMax = PxText(_pxGrad, "", 15f, PxMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Max");
            _pxUnknownSw = PxImage(_pxGrad, "Unknown Swatch", Hex("e9ecef"), 3f, false);
            if (_fresh)
            {
                var ge = Get<LayoutElement>(_pxUnknownSw.gameObject);
                ge.minHeight = ge.preferredHeight = 14f;
                ge.preferredWidth = ge.minWidth = 14f;
            }
            _pxUnknown = PxText(_pxGrad, "মান জানা নেই", 15f, PxMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Unknown");
            _pxStat = PxText(bottom, "", 17f, PxLight, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Stat", true);
            if (_fresh)
            {
                PxAt(_pxStat.rectTransform, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 36f);
                _pxStat.alignment = TextAlignmentOptions.MidlineLeft;
                _pxStat.raycastTarget = true;
            }
            // Clicking the status line clears any period or group highlight.
            PxClick(_pxStat.gameObject, true, () => { if (_pxHlP > 0 || _pxHlG > 0) PxSetHL(0, 0); });
            // The saved mode is clamped into range, and the temperature, year and mode are then
            // reapplied. The panel is shown only when tab 1 is active.
            _pxMode = Mathf.Clamp(_pxMode, 0, PxModeKey.Length - 1);
            PxSetT(_pxT, false);
            PxSetYear(_pxYr, false);
            PxSetMode(_pxMode);
            PxShow(_tab == 1);
        }
        /// <summary>
        /// Builds the search field in the top-right corner and wires typing to PxFind.
        /// </summary>
        private void BuildPxSearch()
        {
            var box = UiRect("Search", _px, true);
            var fresh = _fresh;
            var bg = Get<Image>(box.gameObject);
            if (fresh)
            {
                box.anchorMin = box.anchorMax = new Vector2(1f, 1f);
                box.pivot = new Vector2(1f, 1f);
                box.anchoredPosition = new Vector2(-14f, -12f);
                box.sizeDelta = new Vector2(250f, 40f);
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 4f;
                bg.color = new Color(1f, 1f, 1f, 0.05f);
            }
            StrokeChild(box, PxLine, 8f);
            var view = UiRect("Text Area", box, true);
            if (_fresh) Stretch(view, 14f, 4f, 14f, 4f);
            // RectMask2D clips the typed text to the padded text area.
            Get<RectMask2D>(view.gameObject);
            var ph = PxText(view, "খোঁজো: Na, সোডিয়াম, ১১", 17f, PxMuted, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, "Placeholder");
            if (_fresh) Stretch(ph.rectTransform, 0f, 0f, 0f, 0f);
            var txt = PxText(view, "", 18f, PxLight, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            if (_fresh)
            {
                Stretch(txt.rectTransform, 0f, 0f, 0f, 0f);
                // Rich text is off so typed tags are shown as plain characters.
                txt.richText = false;
            }
            _pxSearch = Get<TMP_InputField>(box.gameObject);
            if (fresh)
            {
                _pxSearch.textViewport = view;
                _pxSearch.textComponent = txt;
                _pxSearch.placeholder = ph;
                _pxSearch.lineType = TMP_InputField.LineType.SingleLine;
                _pxSearch.caretColor = PxLight;
                _pxSearch.selectionColor = Fade(PxPink, 0.4f);
                _pxSearch.targetGraphic = bg;
                _pxSearch.navigation = new Navigation { mode = Navigation.Mode.None };
                if (banglaFont) _pxSearch.fontAsset = banglaFont;
            }
            // The value listener is replaced on every build so PxFind is registered only once.
            _pxSearch.onValueChanged.RemoveAllListeners();
            _pxSearch.onValueChanged.AddListener(PxFind);
        }
    }
}
