/*
 * Builds screen-space labels that track points on the stage, and lays out the lab's row panel and
 * result popup. LabelRoot finds or creates a UI root with a canvas and two generated rounded
 * sprites. GetLabel creates and caches one label per key. ShowLabel projects a stage-local point
 * through _cam every call, but rebuilds text and size only when the text or color changes. Rows
 * either go into a scroll view that shows up to three of them (BuildRowScroll, then FitRows) or
 * are scaled to fit the group's height, and row labels share one shrunk font size. The result
 * panel pops in with a DOTween scale and CanvasGroup fade.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class ResistorLab : MonoBehaviour
    {
        /// <summary>
        /// Draws a 32×32 white texture whose alpha forms a rounded square, or only its outline when
        /// ring is true. Each pixel center is clamped into the 10..22 box, so d is the distance
        /// from the pixel to that inner box. For pixel (0,16) the center is (0.5,16.5), the clamped
        /// point is (10,16.5), d = 9.5 and alpha is 1. For pixel (0,0), d ≈ 13.4 and alpha is 0.
        /// </summary>
        private static Sprite RoundSprite(bool ring)
        {
            Texture2D tex = new(32, 32, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            Color[] px = new Color[32 * 32];
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    float cx = Mathf.Clamp(x + 0.5f, 10f, 22f);
                    float cy = Mathf.Clamp(y + 0.5f, 10f, 22f);
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy));
                    // Alpha is 1 up to d = 9.5 and fades to 0 over the next pixel, which gives an
                    // antialiased edge.
                    float v = Mathf.Clamp01(10f - d + 0.5f);
                    // The ring multiplier removes pixels with d below about 7.9 and fades them
                    // back in by 8.9, leaving a band roughly two pixels wide at the edge.
                    if (ring) v *= 1f - Mathf.Clamp01(8.4f - d + 0.5f);
                    px[y * 32 + x] = new Color(1f, 1f, 1f, v);
                }
            tex.SetPixels(px);
            tex.Apply();
            // The 10-pixel borders on every side match the clamp box, so a sliced Image stretches
            // only the flat middle and keeps the corners undistorted.
            return Sprite.Create(tex, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                new Vector4(10f, 10f, 10f, 10f));
        }

        /// <summary>
        /// Runs its full body only while _labelRoot is unset. It resolves the root from labelUI
        /// first, then from a descendant named "LabelUI" (inactive ones included), and otherwise
        /// creates a new child. It also sets _labelCanvas and the two rounded sprites that GetLabel
        /// and ShowLabel rely on.
        /// </summary>
        private Transform LabelRoot()
        {
            if (_labelRoot) return _labelRoot;
            if (labelUI) _labelRoot = labelUI;
            if (!_labelRoot)
                foreach (Transform t in GetComponentsInChildren<Transform>(true))
                    if (t != transform && t.name.Trim() == "LabelUI") { _labelRoot = t; break; }
            if (!_labelRoot)
            {
                GameObject go = new("LabelUI", typeof(RectTransform));
                go.transform.SetParent(transform, false);
                _labelRoot = go.transform;
            }
            // Label objects are RectTransforms and are later positioned with the root as a
            // RectTransform, so a plain Transform gets a RectTransform child to hold them instead.
            if (_labelRoot is not RectTransform)
            {
                GameObject go = new("LabelCanvas", typeof(RectTransform));
                go.transform.SetParent(_labelRoot, false);
                _labelRoot = go.transform;
            }
            _labelCanvas = _labelRoot.GetComponentInParent<Canvas>();
            // With no canvas above, the root becomes its own overlay canvas that scales from a
            // 1920×1080 reference, weighting width and height equally.
            if (!_labelCanvas)
            {
                _labelCanvas = _labelRoot.gameObject.AddComponent<Canvas>();
                _labelCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                _labelCanvas.sortingOrder = -5;
                CanvasScaler sc = _labelRoot.gameObject.AddComponent<CanvasScaler>();
                sc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                sc.referenceResolution = new Vector2(1920f, 1080f);
                sc.matchWidthOrHeight = 0.5f;
            }
            RectTransform rt = (RectTransform)_labelRoot;
            // When the canvas sits on a parent, the root is stretched to fill it so that its local
            // coordinates cover the whole canvas. A root that is the canvas itself is sized by the
            // canvas.
            if (_labelCanvas.gameObject != _labelRoot.gameObject)
            {
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = rt.offsetMax = Vector2.zero;
            }
            _roundFill = RoundSprite(false);
            _roundEdge = RoundSprite(true);
            _owned.Add(_roundFill.texture);
            _owned.Add(_roundEdge.texture);
            return _labelRoot;
        }

        /// <summary>
        /// Returns the cached label when the key already exists, so sizeMul and background take
        /// effect only on first creation. A new label is a sliced rounded background, an Edge
        /// outline child that is added only when the border is visible, and a stretched Text child.
        /// It starts inactive until ShowLabel places it.
        /// </summary>
        private StageLabel GetLabel(string key, float sizeMul, bool background)
        {
            if (_labelIndex.TryGetValue(key, out int idx)) return _labels[idx];
            Transform root = LabelRoot();
            LabelLook look = LookFor(key, sizeMul);
            // A label without a background gets clear colors, so the Edge child is skipped and the
            // text gets a dark outline instead (set below).
            if (!background)
            {
                look.back = Color.clear;
                look.border = Color.clear;
            }
            GameObject go = new("Label_" + key, typeof(RectTransform));
            go.layer = root.gameObject.layer;
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(root, false);
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            Image box = go.AddComponent<Image>();
            box.sprite = _roundFill;
            box.type = Image.Type.Sliced;
            // Raising pixels per unit shrinks the 10-pixel slice borders to about 4.5 units, which
            // sets the drawn corner radius.
            box.pixelsPerUnitMultiplier = 2.2f;
            box.color = look.back;
            box.raycastTarget = false;
            Image edge = null;
            if (look.border.a > 0f)
            {
                GameObject eg = new("Edge", typeof(RectTransform)) { layer = go.layer };
                RectTransform er = (RectTransform)eg.transform;
                er.SetParent(rt, false);
                er.anchorMin = Vector2.zero;
                er.anchorMax = Vector2.one;
                er.offsetMax = er.offsetMin = Vector2.zero;
                edge = eg.AddComponent<Image>();
                edge.sprite = _roundEdge;
                edge.type = Image.Type.Sliced;
                edge.pixelsPerUnitMultiplier = 2.2f;
                edge.color = look.border;
                edge.raycastTarget = false;
            }
            GameObject tg = new("Text", typeof(RectTransform)) { layer = go.layer };
            RectTransform tr = (RectTransform)tg.transform;
            tr.SetParent(rt, false);
            tr.anchorMin = Vector2.zero;
            tr.anchorMax = Vector2.one;
            tr.offsetMax = tr.offsetMin = Vector2.zero;
            TextMeshProUGUI txt = tg.AddComponent<TextMeshProUGUI>();
            // Uses the panel text's font when that text exists and falls back to worldLabelFont.
            // Otherwise TMP's default font stays.
            TMP_FontAsset font = panelInfoTxt ? panelInfoTxt.font : worldLabelFont;
            if (font) txt.font = font;
            txt.fontSize = labelFontPx * look.size;
            txt.fontStyle = FontStyles.Bold;
            txt.alignment = TextAlignmentOptions.Center;
            txt.textWrappingMode = TextWrappingModes.NoWrap;
            txt.raycastTarget = false;
            txt.lineSpacing = -10f;
            if (!background)
            {
                txt.outlineWidth = 0.18f;
                txt.outlineColor = new Color32(0, 0, 0, 191);
            }
            StageLabel entry = new()
            {
                root = rt, box = box, edge = edge, text = txt, look = look
            };
            go.SetActive(false);
            // When the label array is full, it doubles in size. The index map stores each label's
            // slot, so later lookups by key skip any search.
            if (_labelCount >= _labels.Length) System.Array.Resize(ref _labels, _labels.Length * 2);
            _labels[_labelCount] = entry;
            _labelIndex[key] = _labelCount++;
            return entry;
        }

        /// <summary>
        /// Builds TMP rich text. The first line uses the main color. Each later line is scaled to
        /// look.subSize as a percentage and tinted look.sub; for example, a subSize of 0.8 gives
        /// &lt;size=80%&gt;. Colors are written as RGB only, so alpha is dropped from the markup.
        /// </summary>
        private static string Rich(string text, Color main, LabelLook look)
        {
            var lines = text.Split('\n');                         // خط اول = عنوان، بقیه = مقدار زیرش
            string hex = "<color=#" + ColorUtility.ToHtmlStringRGB(main) + ">" + MultiLangText.Process(lines[0]) + "</color>";
            for (int i = 1; i < lines.Length; i++)
                hex += "\n<size=" + Mathf.RoundToInt(look.subSize * 100f) + "%><color=#" + ColorUtility.ToHtmlStringRGB(look.sub) +
                       ">" + MultiLangText.Process(lines[i]) + "</color></size>";
            return hex;
        }

        /// <summary>
        /// Call this every frame for each visible label. It returns before marking the label used
        /// when the point is at or behind the camera plane (z ≤ 0.01), so the label keeps its
        /// previous position and active state.
        /// </summary>
        private void ShowLabel(string key, string text, Vector3 local, Color color, float sizeMul, bool background = true)
        {
            StageLabel l = GetLabel(key, sizeMul, background);
            Vector3 world = _stage.TransformPoint(local);
            Vector3 sp = _cam.WorldToScreenPoint(world);
            if (sp.z <= 0.01f) return;
            // The cache key joins the text with the RGBA color, so a change in either one rebuilds
            // the markup and box size.
            string raw = text + "#" + ColorUtility.ToHtmlStringRGBA(color);
            if (l.raw != raw)
            {
                l.raw = raw;
                l.text.text = Rich(text, color, l.look);
                l.text.ForceMeshUpdate();
                // Very large bounds give the unwrapped preferred size. The padding scales with
                // labelFontPx relative to 13, so at labelFontPx 26 the padding doubles.
                Vector2 size = l.text.GetPreferredValues(l.text.text, 99999f, 99999f);
                Vector2 pad = l.look.pad * (labelFontPx / 13f);
                l.root.sizeDelta = new Vector2(size.x + pad.x * 2f, size.y + pad.y * 2f);
            }
            l.used = true;
            if (!l.root.gameObject.activeSelf) l.root.gameObject.SetActive(true);
            // Overlay canvases need a null camera for the screen-to-local conversion. Other render
            // modes use the canvas's worldCamera.
            Camera cam = _labelCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _labelCanvas.worldCamera;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    (RectTransform)l.root.parent, sp, cam, out Vector2 local2))
                l.root.anchoredPosition = new Vector2(Mathf.Round(local2.x), Mathf.Round(local2.y)); // pixel-snap یکنواخت
        }

        /// <summary>
        /// Clearing every cached raw string makes the next ShowLabel of each label rebuild its
        /// markup and recompute its box size, even if the text is unchanged.
        /// </summary>
        private void ResetLabelExtents()
        {
            for (int i = 0; i < _labelCount; i++) _labels[i].raw = null;
        }

        /// <summary>
        /// Lets TMP auto-size once between 40% and 100% of baseSize, then fixes the font at 95% of
        /// the chosen size and turns auto-sizing off. For example, with a base of 30 and a chosen
        /// size of 24, the fixed size is 22.8. Later text changes are not refit.
        /// </summary>
        private static void FitOnce(TMP_Text t, float baseSize)
        {
            if (!t || baseSize <= 0f) return;
            t.fontSizeMax = baseSize;
            t.fontSizeMin = baseSize * 0.4f;
            t.enableAutoSizing = true;
            t.ForceMeshUpdate();
            float size = t.fontSize;
            t.enableAutoSizing = false;
            t.fontSize = size * 0.95f;
        }

        /// <summary>
        /// Formats v for an input field. Zero becomes "0". Magnitudes from 0.001 up to 100000 use
        /// up to four decimals, so 1234.56789 becomes "1234.5679". Other values use scientific
        /// notation, so 0.0005 becomes "5e-4" and 250000 becomes "2.5e+5".
        /// </summary>
        private static void SetInput(TMP_InputField input, double v)
        {
            if (!input) return;
            double a = System.Math.Abs(v);
            string s = a == 0d ? "0"
                : (a >= 0.001 && a < 100000d) ? v.ToString("0.####", Inv) : v.ToString("0.###e+0", Inv);
            // Skipping an unchanged string avoids rewriting the field and refreshing its label.
            if (input.text == s) return;
            input.SetTextWithoutNotify(s);             // ادیت در حال انجام را آزار ندهد
            input.ForceLabelUpdate();
        }

        /// <summary>
        /// Builds the row scroll view once; the _rowScroll guard stops it from running again. It
        /// needs _rowGroup and at least one row. The viewport takes the first row's sibling slot
        /// and is sized to three rows at the tallest row's height. All rows move into a content
        /// object, and a scrollbar track is added on the right.
        /// </summary>
        private void BuildRowScroll()
        {
            if (!_rowGroup || _rows.Count == 0 || _rowScroll) return;
            foreach (Row r in _rows) _rowHeight = Mathf.Max(_rowHeight, ((RectTransform)r.root.transform).rect.height);
            float width = ((RectTransform)_rows[0].root.transform).rect.width;
            // The scrollbar width is 3.5% of the row width with a minimum of 10, so a row 400 wide
            // gives a 14-wide bar.
            float bar = Mathf.Max(10f, width * 0.035f);
            int sibling = _rows[0].root.transform.GetSiblingIndex();
            int layer = _rowGroup.gameObject.layer;
            GameObject vpGo = new("RowsViewport", typeof(RectTransform)) { layer = layer };
            _rowViewport = (RectTransform)vpGo.transform;
            _rowViewport.SetParent(_rowGroup.transform, false);
            _rowViewport.SetSiblingIndex(sibling);
            _rowViewport.anchorMin = _rowViewport.anchorMax = new Vector2(0f, 1f);
            _rowViewport.pivot = new Vector2(0.5f, 0.5f);
            _rowViewport.sizeDelta = new Vector2(width + bar, _rowHeight * 3f);
            // A fully transparent Image still lets the ScrollRect receive pointer and wheel events
            // over empty viewport areas, while the RectMask2D clips rows outside it.
            vpGo.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            vpGo.AddComponent<RectMask2D>();
            GameObject cgo = new("RowsContent", typeof(RectTransform)) { layer = layer };
            _rowContent = (RectTransform)cgo.transform;
            _rowContent.SetParent(_rowViewport, false);
            _rowContent.anchorMin = new Vector2(0f, 1f);
            _rowContent.anchorMax = new Vector2(1f, 1f);
            _rowContent.pivot = new Vector2(0.5f, 1f);
            _rowContent.offsetMin = Vector2.zero;
            // The content stops short of the scrollbar. The ContentSizeFitter makes its height
            // follow the stacked rows, so the scroll range matches the real content.
            _rowContent.offsetMax = new Vector2(-bar, 0f);
            var g = cgo.AddComponent<VerticalLayoutGroup>();
            g.childAlignment = TextAnchor.UpperLeft;
            g.childControlWidth = false;
            g.childControlHeight = false;
            g.childForceExpandWidth = false;
            g.childForceExpandHeight = false;
            g.childScaleHeight = true;
            g.spacing = _rowGroup.spacing;
            cgo.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            foreach (Row r in _rows)
            {
                r.root.transform.SetParent(_rowContent, false);
                r.root.transform.localScale = Vector3.one;
            }
            GameObject bgGo = new("RowsScrollbar", typeof(RectTransform)) { layer = layer };
            RectTransform track = (RectTransform)bgGo.transform;
            track.SetParent(_rowViewport, false);
            track.anchorMin = new Vector2(1f, 0f);
            track.anchorMax = new Vector2(1f, 1f);
            track.pivot = new Vector2(1f, 0.5f);
            track.sizeDelta = new Vector2(bar, 0f);
            track.anchoredPosition = Vector2.zero;
            bgGo.AddComponent<Image>().color = new Color(0.07f, 0.13f, 0.227f, 0.9f);
            var area = new GameObject("Sliding Area", typeof(RectTransform)) { layer = layer }.GetComponent<RectTransform>();
            area.SetParent(track, false);
            area.anchorMin = Vector2.zero;
            area.anchorMax = Vector2.one;
            area.offsetMin = new Vector2(2f, 2f);
            area.offsetMax = new Vector2(-2f, -2f);
            GameObject hg = new("Handle", typeof(RectTransform)) { layer = layer };
            RectTransform handle = (RectTransform)hg.transform;
            handle.SetParent(area, false);
            handle.offsetMin = handle.offsetMax = Vector2.zero;
            Image hi = hg.AddComponent<Image>();
            hi.color = Field;
            _rowBar = bgGo.AddComponent<Scrollbar>();
            _rowBar.handleRect = handle;
            _rowBar.targetGraphic = hi;
            // BottomToTop matches ScrollRect's normalized position, where 1 is the top.
            _rowBar.direction = Scrollbar.Direction.BottomToTop;
            _rowScroll = vpGo.AddComponent<ScrollRect>();
            _rowScroll.content = _rowContent;
            _rowScroll.viewport = _rowViewport;
            _rowScroll.horizontal = false;
            _rowScroll.vertical = true;
            _rowScroll.movementType = ScrollRect.MovementType.Clamped;
            _rowScroll.scrollSensitivity = _rowHeight * 0.4f;     // چرخش موس در کل پنل
            _rowScroll.verticalScrollbar = _rowBar;
            _rowScroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        }

        /// <summary>
        /// Sizes the row area for count rows. Without a scroll view it falls back to scaling.
        /// Otherwise it uncompacts every row and sizes the viewport for up to three of them: a row
        /// height of 60, spacing of 8 and five rows give 3·60 + 2·8 = 196. The scrollbar and
        /// scrolling are enabled only above three rows.
        /// </summary>
        private void FitRows(int count)
        {
            if (!_rowGroup || count == 0) return;
            if (!_rowScroll) { FitRowsScaled(count); return; }
            foreach (Row r in _rows) { CompactRow(r, false); r.root.transform.localScale = Vector3.one; }
            int visible = Mathf.Min(count, 3);
            float spacing = _rowGroup.spacing;
            _rowViewport.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _rowHeight * visible + spacing * Mathf.Max(visible - 1, 0));
            bool scroll = count > 3;
            if (_rowBar.gameObject.activeSelf != scroll) _rowBar.gameObject.SetActive(scroll);
            _rowScroll.vertical = scroll;
            // Rebuilding the content and group layouts first makes sure the size is current before
            // the view snaps back to the top.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rowContent);
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_rowGroup.transform);
            _rowScroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Fits rows into the group's height by scaling them. The available height is the group
        /// height minus padding, minus the heights of active children that are not rows, minus the
        /// spacing between all active children. If count rows at full height do not fit, the rows
        /// are compacted. With 300 available, four rows and a smallest height of 100, the scale is
        /// 0.75, clamped to 0.3..1.
        /// </summary>
        private void FitRowsScaled(int count)
        {
            if (_rowHeight <= 0f)
                foreach (Row r in _rows)
                    _rowHeight = Mathf.Max(_rowHeight, ((RectTransform)r.root.transform).rect.height);
            if (_rowHeight <= 0f) return;
            float avail = ((RectTransform)_rowGroup.transform).rect.height - _rowGroup.padding.vertical;
            int active = 0;
            foreach (Transform child in _rowGroup.transform)
                if (child.gameObject.activeSelf)
                {
                    active++;
                    if (!_rows.Exists(r => r.root == child.gameObject))
                        avail -= ((RectTransform)child).rect.height * child.localScale.y;
                }
            avail -= _rowGroup.spacing * Mathf.Max(active - 1, 0);
            bool tight = count * _rowHeight > avail;
            float uniform = _rowHeight;
            foreach (Row r in _rows) uniform = Mathf.Min(uniform, CompactRow(r, tight));
            float scale = Mathf.Clamp(avail / (count * uniform), 0.3f, 1f);
            // childScaleHeight makes the layout group stack the scaled heights instead of the
            // unscaled rect heights.
            _rowGroup.childScaleHeight = true;
            foreach (Row r in _rows) r.root.transform.localScale = new Vector3(scale, scale, 1f);
        }

        /// <summary>
        /// Returns the row height it applies. The first call stores the original slider and input y
        /// values in _rowY, so later shifts are applied to those originals and never add up. With
        /// compact false, both controls return to their original positions at full row height.
        /// </summary>
        private float CompactRow(Row row, bool compact)
        {
            RectTransform rt = (RectTransform)row.root.transform;
            RectTransform slider = (RectTransform)row.slider.transform;
            RectTransform input = (RectTransform)row.input.transform;
            if (!_rowY.ContainsKey(slider)) _rowY[slider] = slider.anchoredPosition.y;
            if (!_rowY.ContainsKey(input)) _rowY[input] = input.anchoredPosition.y;
            float shift = 0f;
            float height = _rowHeight;
            if (compact && row.label)
            {
                // This estimates how far the label reaches below the row's origin. It uses the
                // captured label top and 65% of the base font size when LayoutLabels has set them,
                // and otherwise derives the estimate from the label's own transform.
                float labelH = (_labelTop > 0f ? _labelTop : _rowHeight * 0.5f - row.label.rectTransform.localPosition.y)
                               + (_labelBase > 0f ? _labelBase * 0.65f : row.label.rectTransform.rect.height * 0.5f);
                float inputBottom = -_rowY[input] - input.rect.height * 0.5f;
                float inputTop = -_rowY[input] + input.rect.height * 0.5f;
                // Depths are measured as -y. For an input at y = -50 with height 30 and a label
                // depth of 20, the input's upper edge is at depth 35, the shift is 13 and the row
                // height becomes min(_rowHeight, 65 − 13 + 4) = 56.
                shift = Mathf.Max(0f, inputBottom - labelH - 2f);
                height = Mathf.Min(_rowHeight, inputTop - shift + 4f);
            }
            slider.anchoredPosition = new Vector2(slider.anchoredPosition.x, _rowY[slider] + shift);
            input.anchoredPosition = new Vector2(input.anchoredPosition.x, _rowY[input] + shift);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            return height;
        }

        /// <summary>
        /// The first call records the first row label's font size, color and distance from the row
        /// top; the negative _labelTop marks these as not yet captured. Every row label then copies
        /// that style. It starts at its input's left edge and runs to 6 units short of the row's
        /// right side.
        /// </summary>
        private void LayoutLabels()
        {
            if (_rows.Count == 0 || !_rows[0].label) return;
            Row first = _rows[0];
            RectTransform firstRt = (RectTransform)first.root.transform;
            if (_labelTop < 0f)
            {
                _labelBase = first.label.fontSize;
                _labelColor = first.label.color;
                _labelTop = firstRt.rect.yMax - first.label.rectTransform.localPosition.y;
            }
            float size = _labelBase;
            // Only rows that have a matching _ctrls entry are laid out and resized.
            for (int i = 0; i < _rows.Count && i < _ctrls.Count; i++)
            {
                Row row = _rows[i];
                if (!row.label) continue;
                RectTransform rt = (RectTransform)row.root.transform;
                RectTransform input = (RectTransform)row.input.transform;
                float inputLeft = input.localPosition.x - input.rect.width * input.pivot.x;
                float width = rt.rect.xMax - 6f - inputLeft;
                RectTransform lrt = row.label.rectTransform;
                lrt.anchorMin = lrt.anchorMax = new Vector2(0.5f, 0.5f);
                lrt.pivot = new Vector2(0f, 0.5f);
                lrt.sizeDelta = new Vector2(width, Mathf.Max(lrt.sizeDelta.y, _labelBase * 1.3f));
                lrt.localPosition = new Vector3(inputLeft, rt.rect.yMax - _labelTop, 0f);
                row.label.enableAutoSizing = false;
                row.label.textWrappingMode = TextWrappingModes.NoWrap;
                row.label.overflowMode = TextOverflowModes.Ellipsis;
                row.label.alignment = TextAlignmentOptions.MidlineLeft;
                row.label.color = _labelColor;
                row.label.fontSize = _labelBase;
                // If any label is too wide at the base size, the shared size shrinks in
                // proportion. For example, a base of 20, a width of 150 and a preferred width of
                // 200 give 15, then 14.7 after the 0.98 factor. The size never goes below 55% of
                // the base.
                float preferred = row.label.GetPreferredValues(row.label.text, 99999f, 999f).x;
                if (preferred > width && preferred > 0f)
                    size = Mathf.Min(size, _labelBase * width / preferred);
            }
            size = Mathf.Max(size * 0.98f, _labelBase * 0.55f);
            for (int i = 0; i < _rows.Count && i < _ctrls.Count; i++)
                if (_rows[i].label) _rows[i].label.fontSize = size;
        }

        /// <summary>
        /// Makes sure the result panel has a CanvasGroup and hides it through alpha and scale
        /// before activating it. The object stays active while it looks hidden, so PopResult only
        /// has to animate.
        /// </summary>
        private void CacheResultPanel()
        {
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();
            if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            HideResultInstant();
            if (!resultPanel.gameObject.activeSelf) resultPanel.gameObject.SetActive(true);
        }

        private void HideResultInstant()
        {
            // Killing the running sequence first stops an unfinished pop from overriding the
            // hidden state.
            _resSeq?.Kill();
            _resSeq = null;
            if (!_resCg) return;
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = false;
            _resRt.localScale = Vector3.one * popStartScale;
        }

        /// <summary>
        /// Restarts the pop from the start scale at zero alpha. The panel scales to 1 over
        /// popDuration while fading in over the first 60% of that time. Raycasts are blocked at
        /// once, not when the animation ends. SetUpdate(true) runs the tween on unscaled time, and
        /// SetLink ties its lifetime to this GameObject.
        /// </summary>
        private void PopResult()
        {
            if (!_resCg) return;
            _resSeq?.Kill();
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = true;
            _resRt.localScale = Vector3.one * popStartScale;
            _resSeq = DOTween.Sequence()
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(_resCg.DOFade(1f, popDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }
    }
}
