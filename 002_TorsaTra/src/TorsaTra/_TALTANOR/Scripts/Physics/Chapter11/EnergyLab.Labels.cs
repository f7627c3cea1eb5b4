/*
 * Draws the lab's screen-space text bubbles and lays out its control rows. LookFor maps a key to a
 * style, and RoundSprite generates the rounded box and border textures. LabelRoot finds or creates
 * the container and canvas once. GetLabel builds one pooled bubble per key, which ShowLabel
 * projects from a stage-local point and rebuilds only when its text or color changes. The row
 * helpers share _rowHeight, the cached base positions in _rowY and the caption metrics _labelTop
 * and _labelBase, with LayoutLabels capturing the metrics that CompactRow reads. The remaining
 * helpers format input values, fit font sizes once and reset the result panel to hidden.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class EnergyLab : MonoBehaviour
    {
        /// <summary>
        /// Only the keys "board", "warn", "hud" and "phase" get their own style; any other key
        /// falls through to the default after the switch.
        /// </summary>
        static LabelLook LookFor(string key)
        {
            // Every style shares this light color, which Rich uses for the small '|' parts of the
            // first line.
            var light = Hex(0xDCE8F7u);
            switch (key)
            {
                case "board": return new LabelLook { back = Hex(0x062A26u), border = Hex(0x1D6B60u), sub = Hex(0x8FD9CCu), light = light, size = 1.05f, subSize = 0.85f, pad = new Vector2(8f, 3f) };
                case "warn": return new LabelLook { back = new Color(0.27450982f, 0.047058824f, 0.07058824f, 0.85f), border = Hex(0xFF5E78u), sub = Hex(0xFF8C95u), light = light, size = 1f, subSize = 0.85f, pad = new Vector2(7f, 2f) };
                case "hud": return new LabelLook { back = new Color(0.03137255f, 0.07058824f, 0.12156863f, 0.7f), sub = Hex(0x8FA3C2u), light = light, size = 0.92f, subSize = 0.85f, pad = new Vector2(9f, 4f) };
                case "phase": return new LabelLook { back = new Color(0.03137255f, 0.07058824f, 0.12156863f, 0.82f), border = Hex(0x2A3E63u), sub = Hex(0x8FA3C2u), light = light, size = 1.08f, subSize = 0.85f, pad = new Vector2(10f, 4f) };
            }
            // No border is set here or for "hud", so border keeps Color's zero default, its alpha
            // is 0, and GetLabel adds no edge image for these labels.
            return new LabelLook { back = new Color(0.03137255f, 0.07058824f, 0.12156863f, 0.6f), sub = Hex(0x9FB3D1u), light = light, size = 0.92f, subSize = 0.85f, pad = new Vector2(6f, 1f) };
        }

        // 32px white rounded rect (corner radius 10), 9-sliced at 10px; ring keeps only the outer band.
        static Sprite RoundSprite(bool ring)
        {
            // No mipmaps, and clamp wrapping so bilinear sampling at the texture edge never pulls
            // in texels from the opposite side.
            var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            var px = new Color[32 * 32];
            for (var y = 0; y < 32; y++)
                for (var x = 0; x < 32; x++)
                {
                    // The clamped point is the nearest point of the inner square from 10 to 22, so
                    // d is the distance to that core: 0 inside it, and growing past the corners.
                    // Pixel (0,0) has its center at (0.5,0.5), nearest (10,10), d ≈ 13.4, and ends
                    // transparent.
                    var ccx = Mathf.Clamp(x + 0.5f, 10f, 22f);
                    var ccy = Mathf.Clamp(y + 0.5f, 10f, 22f);
                    var d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(ccx, ccy));
                    // One-pixel antialiased edge: alpha is 1 for d ≤ 9.5 and 0 for d ≥ 10.5. Pixel
                    // (16,0) has d = 9.5 and is fully opaque.
                    var fill = Mathf.Clamp01(10f - d + 0.5f);
                    // The ring cuts out an inner region with a ramp from d 7.9 to 8.9, leaving
                    // alpha 1 only where d lies between 8.9 and 9.5, a band about two pixels wide.
                    var a = ring
                        ? fill * (1f - Mathf.Clamp01(8.4f - d + 0.5f))
                        : fill;
                    px[y * 32 + x] = new Color(1f, 1f, 1f, a);
                }
            tex.SetPixels(px);
            tex.Apply();
            // 100 pixels per unit and a 10px border on every side, so Sliced images stretch only
            // the middle and keep the corners intact.
            return UnityEngine.Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f,
                0, SpriteMeshType.FullRect, new Vector4(10, 10, 10, 10));
        }

        // Labels draw in labelUI; otherwise a "LabelUI" child is searched or created, with its own overlay canvas if none.
        Transform LabelRoot()
        {
            // Returns early once cached, so the round sprites below are generated only on the
            // first call.
            if (_labelRoot) return _labelRoot;
            if (labelUI) _labelRoot = labelUI;
            if (!_labelRoot)
            {
                // Includes inactive children.
                foreach (var t in GetComponentsInChildren<Transform>(true))
                    if (t != transform && t.name.Trim() == "LabelUI")
                    {
                        _labelRoot = t;
                        break;
                    }
            }
            if (!_labelRoot)
            {
                var go = new GameObject("LabelUI", typeof(RectTransform));
                go.transform.SetParent(transform, false);
                _labelRoot = go.transform;
            }
            // UI children need a RectTransform parent, so a plain Transform root gets a
            // RectTransform child that becomes the root instead.
            if (!(_labelRoot is RectTransform))
            {
                var go = new GameObject("LabelCanvas", typeof(RectTransform));
                go.transform.SetParent(_labelRoot, false);
                _labelRoot = go.transform;
            }
            // GetComponentInParent also checks the root itself, so an existing canvas on it or
            // above it is reused.
            _labelCanvas = _labelRoot.GetComponentInParent<Canvas>();
            if (!_labelCanvas)
            {
                // The fallback overlay canvas uses sorting order -5, placing it beneath overlay
                // canvases with a higher order. It scales from 1920x1080 with width and height
                // weighted equally.
                _labelCanvas = _labelRoot.gameObject.AddComponent<Canvas>();
                _labelCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                _labelCanvas.sortingOrder = -5;
                var scaler = _labelRoot.gameObject.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.matchWidthOrHeight = 0.5f;
            }
            var rt = (RectTransform)_labelRoot;
            // A root that is not itself the canvas is stretched to fill its parent, so label
            // positions map across the full canvas area.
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

        // One pooled label per key.
        StageLabel GetLabel(string key, float sizeMul, bool background)
        {
            // A key seen before returns its existing label; a new label is built only on the first
            // request for that key.
            if (_labelIndex.TryGetValue(key, out var id))
                return _labels[id];

            // Calling LabelRoot first guarantees that _roundFill and _roundEdge exist before the
            // images below use them.
            var root = LabelRoot();
            var look = LookFor(key);
            var go = new GameObject("Label_" + key, typeof(RectTransform));
            go.layer = root.gameObject.layer;
            var rt = (RectTransform)go.transform;
            rt.SetParent(root, false);
            // Centered anchors and pivot make the anchoredPosition set by ShowLabel the bubble's
            // center.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);

            var box = go.AddComponent<Image>();
            box.sprite = _roundFill;
            box.type = Image.Type.Sliced;
            // A multiplier above 1 draws the 10px sliced corners smaller than their texture size.
            box.pixelsPerUnitMultiplier = 2.2f;
            box.color = look.back;
            box.raycastTarget = false;

            Image edge = null;
            // The edge is a stretched child drawn after the box, so the ring sits on top of the
            // fill for styles with a visible border.
            if (look.border.a > 0f)
            {
                var eo = new GameObject("Edge", typeof(RectTransform)) { layer = go.layer };
                var er = (RectTransform)eo.transform;
                er.SetParent(rt, false);
                er.anchorMin = Vector2.zero;
                er.anchorMax = Vector2.one;
                er.offsetMin = er.offsetMax = Vector2.zero;
                edge = eo.AddComponent<Image>();
                edge.sprite = _roundEdge;
                edge.type = Image.Type.Sliced;
                edge.pixelsPerUnitMultiplier = 2.2f;
                edge.color = look.border;
                edge.raycastTarget = false;
            }
            var to = new GameObject("Text", typeof(RectTransform)) { layer = go.layer };
            var trt = (RectTransform)to.transform;
            trt.SetParent(rt, false);
            trt.anchorMin = Vector2.zero;
            trt.anchorMax = Vector2.one;
            trt.offsetMin = trt.offsetMax = Vector2.zero;

            var txt = to.AddComponent<TextMeshProUGUI>();
            // Prefers the font of panelInfoTxt, then worldLabelFont; if neither is set,
            // TextMeshPro keeps its default font.
            var labelFont = panelInfoTxt ? panelInfoTxt.font : worldLabelFont;
            if (labelFont) txt.font = labelFont;
            // For example, labelFontPx 13 with the "phase" size 1.08 gives 14.04.
            txt.fontSize = labelFontPx * look.size;
            txt.fontStyle = FontStyles.Bold;
            txt.alignment = TextAlignmentOptions.Center;
            txt.textWrappingMode = TextWrappingModes.NoWrap;
            txt.raycastTarget = false;
            // Negative spacing pulls the smaller sub-lines closer to the first line.
            txt.lineSpacing = -10f;

            var label = new StageLabel { root = rt, box = box, edge = edge, text = txt };
            // Created hidden; ShowLabel activates the label the first time it is placed.
            go.SetActive(false);
            // The array doubles when full: a 4-slot array grows to 8 when the fifth label arrives.
            if (_labelCount >= _labels.Length)
                Array.Resize(ref _labels, _labels.Length * 2);
            _labels[_labelCount] = label;
            // The slot index is stored before _labelCount advances, so the index and the array
            // entry stay paired.
            _labelIndex[key] = _labelCount++;
            return label;
        }

        // First line in the main color, its '|' parts appended small in the light color;
        // following lines in the sub color at subSize.
        static string Rich(string text, Color main, LabelLook look)
        {
            // For example, "Speed|m/s\nkinetic" gives "Speed" in the main color, then " m/s" at
            // 85% in the light color, then a new line "kinetic" in the sub color at
            // round(subSize×100)%, which is 85% for every style.
            var lines = text.Split('\n');
            var parts = lines[0].Split('|');
            // MultiLangText.Process runs on each piece separately, after splitting, so the '|' and
            // newline separators are read from the raw text.
            var s = "<color=#" + ColorUtility.ToHtmlStringRGB(main) + ">" + MultiLangText.Process(parts[0]) + "</color>";
            for (var i = 1; i < parts.Length; i++)
                s += " <color=#" + ColorUtility.ToHtmlStringRGB(look.light) + "><size=85%>" +
                     MultiLangText.Process(parts[i]) + "</size></color>";
            for (var i = 1; i < lines.Length; i++)
                s += "\n<size=" + Mathf.RoundToInt(look.subSize * 100f) + "%><color=#" +
                     ColorUtility.ToHtmlStringRGB(look.sub) + ">" + MultiLangText.Process(lines[i]) + "</color></size>";
            return s;
        }

        // Screen-space bubble at a stage-local 3D point; re-laid out only when text or color changes.
        void ShowLabel(string key, string text, Vector3 local, Color color, float sizeMul, bool background = true)
        {
            // The label is fetched or created before the visibility check, so a key gets its
            // pooled label even when the point is behind the camera.
            var sl = GetLabel(key, sizeMul, background);
            var world = _stage.TransformPoint(local);
            var sp = _cam.WorldToScreenPoint(world);
            // Points behind or almost on the camera plane return here without setting used or
            // moving the label.
            if (sp.z <= 0.01f)
                return;
            // Text and RGBA color are combined into one key, so the same text in a new color also
            // rebuilds the markup and size.
            var raw = text + "#" + ColorUtility.ToHtmlStringRGBA(color);
            if (sl.raw != raw)
            {
                sl.raw = raw;
                var look = LookFor(key);
                sl.text.text = Rich(text, color, look);
                // The mesh is refreshed so the measurement below reflects the new markup; 99999 is
                // effectively unbounded width and height.
                sl.text.ForceMeshUpdate();
                var pv = sl.text.GetPreferredValues(sl.text.text, 99999, 99999);
                // For example, labelFontPx 26 doubles the "board" pad (8,3) to (16,6), making the
                // box 32 wider and 12 taller than the text.
                var pad = look.pad * (labelFontPx / 13f); // per-style pad design at 13px sizing
                sl.root.sizeDelta = new Vector2(pv.x + pad.x * 2f, pv.y + pad.y * 2f);
            }
            sl.used = true;
            if (!sl.root.gameObject.activeSelf)
                sl.root.gameObject.SetActive(true);
            var canvasRT = (RectTransform)_labelCanvas.transform;
            // Overlay canvases need a null camera for the screen-to-local conversion; other render
            // modes use the canvas's worldCamera.
            var cam = _labelCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _labelCanvas.worldCamera;
            var par = (RectTransform)sl.root.parent;
            // The point is converted into the parent's local space and rounded to whole units, so
            // the text lands on pixel boundaries.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    par ? par : canvasRT, sp, cam, out var lp))
                sl.root.anchoredPosition = new Vector2(Mathf.Round(lp.x), Mathf.Round(lp.y));
        }

        /// <summary>
        /// Clearing raw makes the next ShowLabel for every pooled label rebuild its markup and
        /// re-measure its box, even when text and color are unchanged.
        /// </summary>
        void ResetLabelExtents()
        {
            for (var i = 0; i < _labelCount; i++) _labels[i].raw = null;
        }

        // Auto-size once within [40%, 100%] of baseSize, then fix the size at 95% of the result.
        static void FitOnce(TMP_Text t, float baseSize)
        {
            // For example, baseSize 20 lets TextMeshPro pick a size between 8 and 20. If it
            // settles on 16, auto-sizing is turned off and the size is fixed at 15.2, so later
            // text changes keep that size.
            if (!t || baseSize <= 0f) return;
            t.fontSizeMax = baseSize;
            t.fontSizeMin = baseSize * 0.4f;
            t.enableAutoSizing = true;
            t.ForceMeshUpdate();
            var s = t.fontSize;
            t.enableAutoSizing = false;
            t.fontSize = s * 0.95f;
        }

        // Up to four decimals; scientific notation outside [1e-3, 1e5).
        static void SetInput(TMP_InputField input, double v)
        {
            if (!input) return;
            var a = System.Math.Abs(v);
            // Examples: 0 becomes "0", 12.345678 becomes "12.3457", 123456 becomes "1.235e+5", and
            // 0.0001234 becomes "1.234e-4"; negative values keep their sign.
            var s = a == 0d ? "0" : a >= 1e-3 && a < 1e5 ? v.ToString("0.####", Inv) : v.ToString("0.###e+0", Inv);
            if (input.text == s) return;
            // Skipping identical text avoids needless updates, and SetTextWithoutNotify keeps
            // value-changed listeners from firing for a programmatic change.
            input.SetTextWithoutNotify(s);
            input.ForceLabelUpdate();
        }

        // Three-slot window keeps the bottom row reachable; auto-hides when rows all fit.
        void BuildRowScroll()
        {
            // Runs only once: it returns when a scroll window already exists, when there is no row
            // group, or when there are no rows.
            if (!_rowGroup || _rows.Count == 0 || _rowScroll) return;
            // _rowHeight becomes the tallest row, which is the unit for the window height and the
            // scroll step.
            foreach (var r in _rows)
                _rowHeight = Mathf.Max(_rowHeight, ((RectTransform)r.root.transform).rect.height);

            var rowRect = ((RectTransform)_rows[0].root.transform).rect;
            var rowW = rowRect.width;
            // For example, a 400-wide row gets a 14-wide bar; rows narrower than about 286 get the
            // minimum of 10.
            var barW = Mathf.Max(10f, rowW * 0.035f);
            // The viewport takes the first row's sibling index, so it fills the rows' place among
            // the group's other children.
            var slot = _rows[0].root.transform.GetSiblingIndex();
            var layer = _rowGroup.gameObject.layer;

            var vp = new GameObject("RowsViewport", typeof(RectTransform));
            vp.layer = layer;
            _rowViewport = (RectTransform)vp.transform;
            _rowViewport.SetParent(_rowGroup.transform, false);
            _rowViewport.SetSiblingIndex(slot);
            _rowViewport.anchorMin = _rowViewport.anchorMax = new Vector2(0f, 1f);
            _rowViewport.pivot = new Vector2(0.5f, 0.5f);
            _rowViewport.sizeDelta = new Vector2(rowW + barW, _rowHeight * 3f);
            // A transparent image gives the viewport a raycast target, so drags and wheel input
            // reach the ScrollRect. RectMask2D clips rows outside the window.
            vp.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            vp.AddComponent<RectMask2D>();

            var ct = new GameObject("RowsContent", typeof(RectTransform));
            ct.layer = layer;
            _rowContent = (RectTransform)ct.transform;
            _rowContent.SetParent(_rowViewport, false);
            _rowContent.anchorMin = new Vector2(0f, 1f);
            _rowContent.anchorMax = new Vector2(1f, 1f);
            _rowContent.pivot = new Vector2(0.5f, 1f);
            _rowContent.offsetMin = new Vector2(0f, 0f);
            // The content stops barW short of the right edge, so rows never run underneath the
            // scrollbar.
            _rowContent.offsetMax = new Vector2(-barW, 0f);
            var vlg = ct.AddComponent<VerticalLayoutGroup>();
            vlg.childAlignment = TextAnchor.UpperLeft;
            vlg.childControlWidth = false;
            vlg.childControlHeight = false;
            vlg.childForceExpandWidth = false;
            vlg.childForceExpandHeight = false;
            // With childScaleHeight, rows are stacked by their scaled height. The size fitter then
            // grows the content to the rows' combined preferred height.
            vlg.childScaleHeight = true;
            vlg.spacing = _rowGroup.spacing;
            ct.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            foreach (var r in _rows)
            {
                r.root.transform.SetParent(_rowContent, false);
                r.root.transform.localScale = Vector3.one; // FitRowsScaled may have scaled the rows
            }

            var sb = new GameObject("RowsScrollbar", typeof(RectTransform));
            sb.layer = layer;
            var sbr = (RectTransform)sb.transform;
            sbr.SetParent(_rowViewport, false);
            sbr.anchorMin = new Vector2(1f, 0f);
            sbr.anchorMax = new Vector2(1f, 1f);
            sbr.pivot = new Vector2(1f, 0.5f);
            sbr.sizeDelta = new Vector2(barW, 0f);
            sbr.anchoredPosition = Vector2.zero;
            // Pinned to the right edge, spanning the full viewport height, barW wide.
            sb.AddComponent<Image>().color = new Color(0.07f, 0.13f, 0.227f, 0.9f);

            var area = new GameObject("Sliding Area", typeof(RectTransform)) { layer = layer };
            var ar = (RectTransform)area.transform;
            ar.SetParent(sbr, false);
            ar.anchorMin = Vector2.zero;
            ar.anchorMax = Vector2.one;
            ar.offsetMin = new Vector2(2f, 2f);
            ar.offsetMax = new Vector2(-2f, -2f);
            var hd = new GameObject("Handle", typeof(RectTransform)) { layer = layer };
            var hr = (RectTransform)hd.transform;
            hr.SetParent(ar, false);
            hr.offsetMin = hr.offsetMax = Vector2.zero;
            var hImage = hd.AddComponent<Image>();
            hImage.color = Field;
            _rowBar = sb.AddComponent<Scrollbar>();
            _rowBar.handleRect = hr;
            _rowBar.targetGraphic = hImage;
            // With BottomToTop, value 1 is the top, matching verticalNormalizedPosition 1 set in
            // FitRows.
            _rowBar.direction = Scrollbar.Direction.BottomToTop;

            _rowScroll = vp.AddComponent<ScrollRect>();
            _rowScroll.content = _rowContent;
            _rowScroll.viewport = _rowViewport;
            _rowScroll.horizontal = false;
            _rowScroll.vertical = true;
            _rowScroll.movementType = ScrollRect.MovementType.Clamped;
            // Each wheel notch scrolls 40% of a row.
            _rowScroll.scrollSensitivity = _rowHeight * 0.4f;
            _rowScroll.verticalScrollbar = _rowBar;
            // Permanent visibility leaves FitRows in control, which shows or hides the bar by
            // toggling its GameObject.
            _rowScroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        }

        void FitRows(int count)
        {
            if (!_rowGroup || count == 0) return;
            // Without a scroll window, the rows are compacted and scaled to fit instead.
            if (!_rowScroll)
            {
                FitRowsScaled(count);
                return;
            }
            foreach (var r in _rows)
            {
                // compact false restores each slider and input to its cached base position and
                // each row to _rowHeight.
                CompactRow(r, false); // base slider/input positions for the later reflow
                r.root.transform.localScale = Vector3.one;
            }
            // For example, 5 rows of height 60 with spacing 8 give a window of 3×60 + 2×8 = 196,
            // with the bar shown and scrolling on. Two rows give 128, with no bar and no
            // scrolling.
            var visible = Mathf.Min(count, 3);
            var spacing = _rowGroup.spacing;
            _rowViewport.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                _rowHeight * visible + spacing * Mathf.Max(visible - 1, 0));
            var overflow = count > 3;
            if (_rowBar.gameObject.activeSelf != overflow)
                _rowBar.gameObject.SetActive(overflow);
            _rowScroll.vertical = overflow;
            // The content is rebuilt before the group, so the group lays out around the
            // already-resized content and viewport.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rowContent);
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_rowGroup.transform);
            _rowScroll.verticalNormalizedPosition = 1f;
        }

        // Without a scroll window: compact the rows if they don't fit, then scale them into the free height.
        void FitRowsScaled(int count)
        {
            // Measures the tallest row here when BuildRowScroll has not already done so; with no
            // measurable height, nothing is scaled.
            if (_rowHeight <= 0f)
                foreach (var r in _rows)
                    _rowHeight = Mathf.Max(_rowHeight, ((RectTransform)r.root.transform).rect.height);
            if (_rowHeight <= 0f) return;

            // Free height is the group's inner height minus each active non-row child at its
            // scaled height, minus the spacing between all active children.
            var free = ((RectTransform)_rowGroup.transform).rect.height - _rowGroup.padding.vertical;
            var active = 0;
            foreach (Transform child in _rowGroup.transform)
            {
                if (!child.gameObject.activeSelf) continue;
                active++;
                // Rows are matched by their root GameObject, so their own heights are not deducted
                // from the free height.
                if (!_rows.Exists(r => r.root == child.gameObject))
                    free -= ((RectTransform)child).rect.height * child.localScale.y;
            }
            free -= _rowGroup.spacing * Mathf.Max(active - 1, 0);

            // Rows compact only when full-height rows overflow. For example, free 300 with 6 rows
            // of 60 needs 360 and compacts; if compact rows are 50, the scale is 300/300 = 1.
            var compact = count * _rowHeight > free;
            var rowH = _rowHeight;
            foreach (var r in _rows)
                rowH = Mathf.Min(rowH, CompactRow(r, compact));
            // Scaling never enlarges rows and never shrinks them below 30%; 6 rows of 50 in 90
            // free gives 0.3.
            var scale = Mathf.Clamp(free / (count * rowH), 0.3f, 1f);
            _rowGroup.childScaleHeight = true;
            foreach (var r in _rows)
                r.root.transform.localScale = new Vector3(scale, scale, 1f);
        }

        // Shifts slider and input up toward the label when compact and returns the resulting row height.
        float CompactRow(Row row, bool compact)
        {
            var rowRt = (RectTransform)row.root.transform;
            var sliderRt = (RectTransform)row.slider.transform;
            var inputRt = (RectTransform)row.input.transform;
            // Each original y position is cached the first time it is seen, so repeated calls
            // shift from the base position and never add up.
            if (!_rowY.ContainsKey(sliderRt)) _rowY[sliderRt] = sliderRt.anchoredPosition.y;
            if (!_rowY.ContainsKey(inputRt)) _rowY[inputRt] = inputRt.anchoredPosition.y;

            var shift = 0f;
            var height = _rowHeight;
            if (compact && row.label)
            {
                // Depth of the caption's bottom below the row top: the caption offset (_labelTop,
                // or one derived from the label's position) plus a half-height estimate from the
                // base font or the label rect.
                var labelBottom = (_labelTop > 0f ? _labelTop : _rowHeight * 0.5f - row.label.rectTransform.localPosition.y)
                                  + (_labelBase > 0f ? _labelBase * 0.65f : row.label.rectTransform.rect.height * 0.5f);
                var inputTop = -_rowY[inputRt] - inputRt.rect.height * 0.5f;
                var inputBottom = -_rowY[inputRt] + inputRt.rect.height * 0.5f;
                // The input moves up to 2 units below the caption, and the row is cut to the
                // input's new bottom plus 4. For example, caption bottom 20, input top 35 and
                // input bottom 55 give shift 13 and height 46.
                shift = Mathf.Max(0f, inputTop - labelBottom - 2f);
                height = Mathf.Min(_rowHeight, inputBottom - shift + 4f);
            }
            sliderRt.anchoredPosition = new Vector2(sliderRt.anchoredPosition.x, _rowY[sliderRt] + shift);
            inputRt.anchoredPosition = new Vector2(inputRt.anchoredPosition.x, _rowY[inputRt] + shift);
            rowRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            return height;
        }

        // Row captions start at the input's left edge; all share one font size small enough for the longest.
        void LayoutLabels()
        {
            if (_rows.Count == 0 || !_rows[0].label) return;
            var first = _rows[0];
            var firstRt = (RectTransform)first.root.transform;
            // While _labelTop is negative, the first row supplies the base font size, color and
            // caption offset shared by all rows, and these are captured only once.
            if (_labelTop < 0f)
            {
                _labelBase = first.label.fontSize;
                _labelColor = first.label.color;
                _labelTop = firstRt.rect.yMax - first.label.rectTransform.localPosition.y;
            }

            var size = _labelBase;
            // Only rows that have a matching entry in _ctrls are laid out and resized.
            for (var i = 0; i < _rows.Count && i < _ctrls.Count; i++)
            {
                var row = _rows[i];
                if (!row.label) continue;
                var rowRt = (RectTransform)row.root.transform;
                var inputRt = (RectTransform)row.input.transform;
                // The input's left edge is computed from its pivot; the caption spans from there
                // to 6 units short of the row's right edge.
                var left = inputRt.localPosition.x - inputRt.rect.width * inputRt.pivot.x;
                var width = rowRt.rect.xMax - 6f - left;
                var label = row.label;
                var lrt = label.rectTransform;
                lrt.anchorMin = lrt.anchorMax = new Vector2(0.5f, 0.5f);
                lrt.pivot = new Vector2(0f, 0.5f);
                lrt.sizeDelta = new Vector2(width, Mathf.Max(lrt.sizeDelta.y, _labelBase * 1.3f));
                lrt.localPosition = new Vector3(left, rowRt.rect.yMax - _labelTop, 0f);
                label.enableAutoSizing = false;
                label.textWrappingMode = TextWrappingModes.NoWrap;
                label.overflowMode = TextOverflowModes.Ellipsis;
                label.alignment = TextAlignmentOptions.MidlineLeft;
                label.color = _labelColor;
                label.fontSize = _labelBase;
                // Measured at the base size; a caption too wide shrinks the shared size in
                // proportion. For example, base 24, width 200 and preferred 250 give 19.2.
                var preferred = label.GetPreferredValues(label.text, 99999f, 999f).x;
                if (preferred > width && preferred > 0f)
                    size = Mathf.Min(size, _labelBase * width / preferred);
            }
            // A 2% margin is applied, with a floor of 55% of the base; 19.2 becomes 18.8, and text
            // still too long is cut with an ellipsis.
            size = Mathf.Max(size * 0.98f, _labelBase * 0.55f);
            for (var i = 0; i < _rows.Count && i < _ctrls.Count; i++)
                if (_rows[i].label)
                    _rows[i].label.fontSize = size;
        }

        void CacheResultPanel()
        {
            // A CanvasGroup is ensured and the panel hidden before it is activated, so it is
            // active but invisible and ignores raycasts.
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();
            if (!_resCg)
                _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            HideResultInstant();
            if (!resultPanel.gameObject.activeSelf)
                resultPanel.gameObject.SetActive(true);
        }

        void HideResultInstant()
        {
            // Any running sequence is killed first so it cannot overwrite the hidden state.
            // Without a cached CanvasGroup the method stops here, before touching _resRt.
            _resSeq?.Kill();
            _resSeq = null;
            if (!_resCg) return;
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = false;
            _resRt.localScale = Vector3.one * popStartScale;
        }
    }
}
