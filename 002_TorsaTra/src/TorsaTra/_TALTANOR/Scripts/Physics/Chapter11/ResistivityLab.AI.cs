/*
 * Projects points on a stage through a camera into pooled screen-space labels, and lays out the
 * lab's control rows of slider, input field and caption. A label is created once per key by
 * GetLabel, styled by LookFor from the key's prefix, and refreshed by ShowLabel on each call. The
 * first creation runs LabelRoot, which sets the root, the Canvas and the two rounded sprites that
 * later labels reuse. For the rows, BuildRowScroll decides which path FitRows takes: once a scroll
 * view exists it shows up to three rows, otherwise FitRowsScaled compacts and scales the rows to
 * fit the group. CompactRow and LayoutLabels share the remembered original control positions and
 * the caption metrics measured once from the first row.
 */
using System;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class ResistivityLab : MonoBehaviour
    {
        /// <summary>
        /// The g_ and h_ prefixes are tested before the switch, and any w_ key is rewritten to
        /// warn, so it gets the warning look; a key matching no case falls to the default look. The
        /// hud and default looks have fully transparent borders, which makes GetLabel skip the edge
        /// image for them.
        /// </summary>
        private static LabelLook LookFor(string key)      //依類別定配色
        {
            // Only the warn case uses these three colors; bright is the light color in every look.
            Color errorBack = new Color(0.27450982f, 0.047058824f, 0.07058824f, 0.85f);  //錯誤/警示底
            Color errorBorder = Hex(0xFF5E78);                            //錯誤/警示色
            Color errorSub = Hex(0xFF8C95);                               //錯誤引注
            Color bright = Hex(0xDCE8F7);                                 //主體內的輔助色
            if (key.StartsWith("g_")) return new LabelLook {              //探針
                back = new Color(0.03137255f, 0.07058824f, 0.12156863f, 0.72f), border = Hex(0xFFC857),
                sub = Hex(0xFFC857, 0.85f), light = bright, size = 0.92f, subSize = 0.85f,
                pad = new Vector2(7f, 1f) };
            if (key.StartsWith("h_")) return new LabelLook {                //感測器
                back = new Color(0.15686275f, 0.10980392f, 0.015686275f, 0.88f), border = Hex(0xFFC857),
                sub = Hex(0xFFC857, 0.85f), light = bright, size = 0.96f, subSize = 0.85f,
                pad = new Vector2(9f, 3f) };
            if (key.StartsWith("w_")) key = "warn";                         //w_前綴的簡寫即警示
            switch (key)
            {
                case "meter": case "pa": case "pv": case "board":         //電表/A/V/看板
                    return new LabelLook { back = Hex(0x062A26), border = Hex(0x1D6B60), sub = Hex(0x8FD9CC),
                        light = bright, size = 1.05f, subSize = 0.85f, pad = new Vector2(8f, 3f) };
                case "warn":
                    return new LabelLook { back = errorBack, border = errorBorder,
                        sub = errorSub, light = bright, size = 1f, subSize = 0.85f, pad = new Vector2(7f, 2f) };
                case "hud":
                    return new LabelLook { back = new Color(0.03137255f, 0.07058824f, 0.12156863f, 0.7f), border = new Color(0, 0, 0, 0),
                        sub = Hex(0x8FA3C2), light = bright, size = 0.92f, subSize = 0.85f, pad = new Vector2(9f, 4f) };
                case "phase":                                             //階段
                    return new LabelLook { back = new Color(0.03137255f, 0.07058824f, 0.12156863f, 0.82f), border = Hex(0x2A3E63),
                        sub = Hex(0x8FA3C2), light = bright, size = 1.08f, subSize = 0.85f, pad = new Vector2(10f, 4f) };
                default:                                                  //其他標籤
                    return new LabelLook { back = new Color(0.03137255f, 0.07058824f, 0.12156863f, 0.6f), border = new Color(0, 0, 0, 0),
                        sub = Hex(0x9FB3D1), light = bright, size = 0.92f, subSize = 0.85f, pad = new Vector2(6f, 1f) };
            }
        }
        /// <summary>
        /// Builds a 32×32 white texture whose alpha forms a rounded rectangle with corner radius
        /// 10, so the color comes only from the Image tint. With ring true, only a band about 1.6
        /// px wide along the edge stays opaque, which gives an outline instead of a fill.
        /// </summary>
        private static Sprite RoundSprite(bool ring)      //九宮格圓角圖：填色或描邊環
        {
            const int S = 32; const float c1 = 10f, c2 = 22f;        //圓角半徑=10
            var t = new Texture2D(S, S, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            Color[] px = new Color[S * S];
            for (int y = 0; y < S; y++) for (int x = 0; x < S; x++)
            {
                // Clamping the pixel centre into the inner square [10,22] finds its nearest point
                // in that square. Example: pixel (0,0) has centre (0.5,0.5) and nearest point
                // (10,10), so d≈13.4 and alpha is 0. Pixel (16,16) has d=0 and alpha 1.
                float cx = Mathf.Clamp(x + 0.5f, c1, c2), cy = Mathf.Clamp(y + 0.5f, c1, c2);
                float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy));
                // Alpha falls from 1 to 0 as d goes from 9.5 to 10.5, which gives a one-pixel
                // antialiased edge.
                float a = Mathf.Clamp01(c1 - d + 0.5f);
                // For the ring, the second factor is 0 where d ≤ 7.9 and 1 where d ≥ 8.9, which
                // hollows out the centre. At d=9.5 the alpha is 1; at d=0 it is 0.
                px[y * S + x] = new Color(1, 1, 1, ring ? a * (1f - Mathf.Clamp01((c1 - 1.6f) - d + 0.5f)) : a);
            }
            t.SetPixels(px); t.Apply();
            // The 10-pixel border on every side matches the corner radius, so a Sliced image
            // stretches only the middle and keeps round corners at any label size.
            return Sprite.Create(t, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(c1, c1, c1, c1));
        }
        /// <summary>
        /// The full body runs only while no root is cached; after that the cached root returns at
        /// once. The search order is the labelUI field, then any descendant other than this object,
        /// inactive ones included, whose trimmed name is LabelUI, and last a new LabelUI child.
        /// </summary>
        private Transform LabelRoot()                     //標籤植的根；無則自造（外部可自擺）
        {
            if (_labelRoot) return _labelRoot;
            if (labelUI) _labelRoot = labelUI;            //Inspector直給
            if (!_labelRoot)                              //依名稱兜底
                foreach (Transform t in GetComponentsInChildren<Transform>(true))
                    if (t != transform && t.name.Trim() == "LabelUI") { _labelRoot = t; break; }
            if (!_labelRoot)
            {
                var go = new GameObject("LabelUI", typeof(RectTransform));
                go.transform.SetParent(transform, false);
                _labelRoot = go.transform;
            }
            // Label placement needs a RectTransform, so a plain Transform root gets a
            // RectTransform child, and that child becomes the root.
            if (!(_labelRoot is RectTransform))
            {
                var rt = new GameObject("LabelCanvas", typeof(RectTransform));
                rt.transform.SetParent(_labelRoot, false);
                _labelRoot = rt.transform;
            }
            // A Canvas on the root or on any ancestor is reused; ShowLabel later reads its render
            // mode.
            _labelCanvas = _labelRoot.GetComponentInParent<Canvas>();
            if (!_labelCanvas)                            //這棵樹下沒有Canvas就自建一個覆蓋式的
            {
                _labelCanvas = _labelRoot.gameObject.AddComponent<Canvas>();
                _labelCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                _labelCanvas.sortingOrder = -5;           //墊在按鈕/面板之下
                var cs = _labelRoot.gameObject.AddComponent<CanvasScaler>();
                // Scales from a 1920×1080 reference, weighing width and height equally.
                cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                cs.referenceResolution = new Vector2(1920, 1080);
                cs.matchWidthOrHeight = 0.5f;
            }
            var rect = (RectTransform)_labelRoot;
            // When the Canvas sits on an ancestor, the root is stretched to fill its parent so its
            // local space covers that area. A root that carries its own new Canvas is left as the
            // Canvas sets it.
            if (_labelCanvas.gameObject != _labelRoot.gameObject)
            {
                rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
                rect.offsetMin = rect.offsetMax = Vector2.zero;
            }
            // The sprites are made only on this first pass, because later calls return early.
            // Their textures are added to _owned.
            _roundFill = RoundSprite(false); _roundEdge = RoundSprite(true);
            _owned.Add(_roundFill.texture); _owned.Add(_roundEdge.texture);
            return _labelRoot;
        }
        /// <summary>
        /// Works as a keyed pool: a key seen before returns the same StageLabel, so its look is
        /// fixed when it is first created. A new label takes the next slot in _labels, and
        /// _labelIndex records that slot under its key.
        /// </summary>
        private StageLabel GetLabel(string key, float sizeMul, bool background)   //池裡取一個標籤（新建時帶入底框）
        {
            if (_labelIndex.TryGetValue(key, out int slot)) return _labels[slot];
            Transform parent = LabelRoot();
            LabelLook look = LookFor(key);
            var go = new GameObject("Label_" + key, typeof(RectTransform));
            go.layer = parent.gameObject.layer;
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            var box = go.AddComponent<Image>();           //填色
            box.sprite = _roundFill; box.type = Image.Type.Sliced; box.pixelsPerUnitMultiplier = 2.2f;
            box.color = look.back; box.raycastTarget = false;
            Image edge = null;
            // Only the border's alpha is checked, so the hud and default looks get no Edge child
            // and edge stays null.
            if (look.border.a > 0f)                       //描邊：框色不透明才有
            {
                var eg = new GameObject("Edge", typeof(RectTransform)) { layer = go.layer };
                RectTransform er = (RectTransform)eg.transform;
                er.SetParent(rt, false);
                er.anchorMin = Vector2.zero; er.anchorMax = Vector2.one; er.offsetMax = er.offsetMin = Vector2.zero;
                edge = eg.AddComponent<Image>();
                edge.sprite = _roundEdge; edge.type = Image.Type.Sliced; edge.pixelsPerUnitMultiplier = 2.2f;
                edge.color = look.border; edge.raycastTarget = false;
            }
            var ch = new GameObject("Text", typeof(RectTransform)) { layer = go.layer };
            RectTransform crt = (RectTransform)ch.transform;
            crt.SetParent(rt, false);
            crt.anchorMin = Vector2.zero; crt.anchorMax = Vector2.one; crt.offsetMax = crt.offsetMin = Vector2.zero;
            var text = ch.AddComponent<TextMeshProUGUI>();
            // Falls back to worldLabelFont when panelInfoTxt is unset; with neither set, the text
            // keeps its default font.
            TMP_FontAsset font = panelInfoTxt ? panelInfoTxt.font : worldLabelFont;  //與PanelInfo同一字型
            if (font) text.font = font;
            // Example: labelFontPx 20 with the phase look (size 1.08) gives 21.6.
            text.fontSize = labelFontPx * look.size;
            text.fontStyle = FontStyles.Bold;         //粗體
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.raycastTarget = false;
            text.lineSpacing = -10f;                  //標籤行距縮一點
            var sl = new StageLabel { root = rt, box = box, edge = edge, text = text };
            // A new label starts hidden with raw null, so its first ShowLabel fills it, sizes it
            // and then activates it.
            go.SetActive(false);
            // Doubling the array when it is full keeps the slots already recorded in _labelIndex
            // valid.
            if (_labelCount >= _labels.Length) System.Array.Resize(ref _labels, _labels.Length * 2);
            _labels[_labelCount] = sl; _labelIndex[key] = _labelCount++;
            return sl;
        }
        /// <summary>
        /// Splits the text into lines on '\n' and the first line into blocks on '|'. Example:
        /// "R|2.0 Ω\nnote" gives R in main, a space and "2.0 Ω" in light at 85%, then a new line
        /// with "note" in sub color at subSize (0.85 becomes 85%). Each piece passes through
        /// MultiLangText.Process before it is wrapped in tags, and a '|' in a later line stays as
        /// plain text.
        /// </summary>
        private static string Rich(string text, Color main, LabelLook look)   //第一行主色（第二字塊起輔助色），其餘行換更小字
        {
            var lines = text.Split('\n');
            var seg = lines[0].Split('|');
            string s = "<color=#" + ColorUtility.ToHtmlStringRGB(main) + ">" + Utilities.TextRenderSystem.MultiLangText.Process(seg[0]) + "</color>";
            for (int i = 1; i < seg.Length; i++)
                s += " <color=#" + ColorUtility.ToHtmlStringRGB(look.light) + "><size=85%>" + Utilities.TextRenderSystem.MultiLangText.Process(seg[i]) + "</size></color>";
            for (int i = 1; i < lines.Length; i++)
                s += "\n<size=" + Mathf.RoundToInt(look.subSize * 100f) + "%><color=#" + ColorUtility.ToHtmlStringRGB(look.sub) + ">"
                    + Utilities.TextRenderSystem.MultiLangText.Process(lines[i]) + "</color></size>";
            return s;
        }
        /// <summary>
        /// If the point is behind the camera, the method returns early and leaves used, the
        /// position and the active state as they were.
        /// </summary>
        private void ShowLabel(string key, string text, Vector3 local, Color color, float sizeMul, bool background = true)  //把舞台座標投到畫面上顯示標籤
        {
            StageLabel ln = GetLabel(key, sizeMul, background);
            Vector3 world = _stage.TransformPoint(local);
            Vector3 scr = _cam.WorldToScreenPoint(world);
            if (scr.z <= 0.01f) return;                    //跑進攝影機背後
            // The cache key joins the text and the RGBA color, so the rich text and box size are
            // rebuilt only when either changes. ResetLabelExtents clears this key to force a new
            // measurement.
            string raw = text + "#" + ColorUtility.ToHtmlStringRGBA(color);   //原始字串+色
            if (ln.raw != raw)
            {
                ln.raw = raw;
                LabelLook look = LookFor(key);
                ln.text.text = Rich(text, color, look);
                ln.text.ForceMeshUpdate();
                Vector2 pref = ln.text.GetPreferredValues(ln.text.text, 99999f, 99999f);  //量文字所需大小
                // Padding scales with labelFontPx relative to 13. At 13, the meter look's (8,3)
                // adds 16 px to the width and 6 px to the height; at 26 it adds 32 and 12.
                Vector2 pad = look.pad * (labelFontPx / 13f);
                ln.root.sizeDelta = new Vector2(pref.x + pad.x * 2f, pref.y + pad.y * 2f);
            }
            ln.used = true;
            if (!ln.root.gameObject.activeSelf) ln.root.gameObject.SetActive(true);
            var canvasRt = (RectTransform)_labelCanvas.transform;
            // An overlay canvas needs a null camera for the screen-to-local conversion; other
            // render modes use the canvas's worldCamera.
            Camera camUI = _labelCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _labelCanvas.worldCamera;
            RectTransform parRect = ln.root.parent as RectTransform;
            // Converts the point into the label's parent rect, or into the canvas rect if the
            // parent is not a RectTransform. If the conversion fails, the label keeps its last
            // position.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parRect ? parRect : canvasRt, scr, camUI, out Vector2 lp))
                ln.root.anchoredPosition = new Vector2(Mathf.Round(lp.x), Mathf.Round(lp.y));  //像素對齊，免標籤上字與線條交去糊
            // The scale swings between 0.94 and 1.06 with a period of about 1.1 s (2π/5.7). Labels
            // with other keys have their scale left untouched here.
            if (key.StartsWith("h_")) ln.root.localScale = Vector3.one * (1f + 0.06f * Mathf.Sin(Time.time * 5.7f));  //感測器標籤隨時間縮放，提示「正在量」
        }
        /// <summary>
        /// Only the cached strings are cleared; each label's size is recomputed on its next
        /// ShowLabel.
        /// </summary>
        private void ResetLabelExtents()                  //下次都重算一次標籤大小
        {
            for (int i = 0; i < _labelCount; i++) _labels[i].raw = null;
        }
        //三、自適應字體
        private static void FitOnce(TMP_Text t, float baseSize)   //讀一次自適應字號後固定下來，避免回授振盪
        {
            // A null text or a non-positive base leaves the text untouched. Example: base 40 gives
            // an autosize range of 16 to 40; if 32 fits, the final size is 30.4. With autosizing
            // switched off again, later layout changes no longer resize the text.
            if (!t || baseSize <= 0f) return;
            t.fontSizeMax = baseSize; t.fontSizeMin = baseSize * 0.4f;
            t.enableAutoSizing = true; t.ForceMeshUpdate();
            float fit = t.fontSize;
            t.enableAutoSizing = false;
            t.fontSize = fit * 0.95f;                  //再收一點點
        }
        private static void SetInput(TMP_InputField input, double v)   //不觸發事件地寫入輸入欄
        {
            if (!input) return;
            double a = Math.Abs(v);                       //壓不到正規範圍的小數就打科學記號
            // Examples: 0.0123456 gives "0.0123", 42 gives "42", 2.5e-6 gives "2.5e-6" and 123456
            // gives "1.235e+5". A negative value keeps its sign, because the absolute value is
            // used only for the range test.
            string s = a == 0 ? "0" : a >= 1e-3 && a < 1e5 ? v.ToString("0.####", Inv) : v.ToString("0.###e+0", Inv);
            // When the formatted text is already shown, the method skips both the write and the
            // label refresh.
            if (input.text == s) return;
            input.SetTextWithoutNotify(s); input.ForceLabelUpdate();
        }
        //四、行
        private void BuildRowScroll()                     //把行包進viewport+捲動條
        {
            // Builds at most once, and does nothing without a group or rows. The scroll view takes
            // the first row's place inside _rowGroup. _rowHeight becomes the tallest row's height,
            // which FitRows and the scroll sensitivity then use.
            if (!_rowGroup || _rows.Count == 0 || _rowScroll) return;
            foreach (Row r in _rows) _rowHeight = Mathf.Max(_rowHeight, ((RectTransform)r.root.transform).rect.height);  //所有滑桿/輸入列一致的量測高
            float innerW = ((RectTransform)_rows[0].root.transform).rect.width;
            // Example: a first row 400 wide gives a 14-pixel bar; narrow rows still get at least
            // 10.
            float barW = Mathf.Max(10f, innerW * 0.035f);
            int idx = _rows[0].root.transform.GetSiblingIndex();
            int layer = _rowGroup.gameObject.layer;
            var vp = new GameObject("RowsViewport", typeof(RectTransform)); vp.layer = layer;
            _rowViewport = (RectTransform)vp.transform;
            _rowViewport.SetParent(_rowGroup.transform, false);        //版面器能看到它
            _rowViewport.SetSiblingIndex(idx);
            _rowViewport.anchorMin = _rowViewport.anchorMax = new Vector2(0f, 1f); _rowViewport.pivot = new Vector2(0.5f, 0.5f);
            // The starting height covers three rows without spacing; FitRows later resets it with
            // spacing included.
            _rowViewport.sizeDelta = new Vector2(innerW + barW, _rowHeight * 3f);
            // The invisible Image gives the viewport a raycast target, so drags and the wheel
            // reach the ScrollRect even over gaps. RectMask2D clips rows that fall outside the
            // viewport.
            vp.AddComponent<Image>().color = new Color(0, 0, 0, 0);    //窗口不著色但要射線目標
            vp.AddComponent<RectMask2D>();
            var ct = new GameObject("RowsContent", typeof(RectTransform)); ct.layer = layer;
            _rowContent = (RectTransform)ct.transform;
            _rowContent.SetParent(_rowViewport, false);
            _rowContent.anchorMin = new Vector2(0f, 1f); _rowContent.anchorMax = new Vector2(1f, 1f); _rowContent.pivot = new Vector2(0.5f, 1f);
            // The content spans the viewport width minus the bar width, is anchored at the top and
            // grows downward.
            _rowContent.offsetMin = new Vector2(0f, 0f); _rowContent.offsetMax = new Vector2(-barW, 0f);
            VerticalLayoutGroup sg = ct.AddComponent<VerticalLayoutGroup>();
            sg.childAlignment = TextAnchor.UpperLeft;
            sg.childControlWidth = false; sg.childControlHeight = false;
            // childScaleHeight makes the layout use each row's scaled height. The
            // ContentSizeFitter sets the content height to the stacked total, which is the range
            // the ScrollRect scrolls over.
            sg.childForceExpandWidth = false; sg.childForceExpandHeight = false; sg.childScaleHeight = true;
            sg.spacing = _rowGroup.spacing;
            ct.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            foreach (Row r in _rows)
            {
                r.root.transform.SetParent(_rowContent, false);        //連同其子層的滑桿與輸入
                // Reparenting with worldPositionStays false keeps the local values, and resetting
                // the scale to 1 lets FitRows work from the rows' original size.
                r.root.transform.localScale = Vector3.one;             //相對縮放從1起算
            }
            var bg = new GameObject("RowsScrollbar", typeof(RectTransform)); bg.layer = layer;
            RectTransform sbRt = (RectTransform)bg.transform;
            sbRt.SetParent(_rowViewport, false);
            sbRt.anchorMin = new Vector2(1f, 0f); sbRt.anchorMax = new Vector2(1f, 1f);
            // Pins the scrollbar to the viewport's right edge at full height and barW wide; the
            // sliding area below is inset 2 px on every side.
            sbRt.pivot = new Vector2(1f, 0.5f); sbRt.sizeDelta = new Vector2(barW, 0f); sbRt.anchoredPosition = Vector2.zero;
            bg.AddComponent<Image>().color = new Color(0.07f, 0.13f, 0.227f, 0.9f);
            var area = new GameObject("Sliding Area", typeof(RectTransform)) { layer = layer };
            RectTransform areaRt = (RectTransform)area.transform;
            areaRt.SetParent(sbRt, false);
            areaRt.anchorMin = Vector2.zero; areaRt.anchorMax = Vector2.one;
            areaRt.offsetMin = new Vector2(2f, 2f); areaRt.offsetMax = new Vector2(-2f, -2f);
            var han = new GameObject("Handle", typeof(RectTransform)) { layer = layer };
            RectTransform hanRt = (RectTransform)han.transform;
            hanRt.SetParent(areaRt, false);
            hanRt.offsetMax = hanRt.offsetMin = Vector2.zero;
            Image hanImg = han.AddComponent<Image>(); hanImg.color = Field;
            _rowBar = bg.AddComponent<Scrollbar>();
            _rowBar.handleRect = hanRt; _rowBar.targetGraphic = hanImg;
            // BottomToTop makes value 1 the top, which matches the verticalNormalizedPosition of 1
            // set in FitRows.
            _rowBar.direction = Scrollbar.Direction.BottomToTop;
            _rowScroll = vp.AddComponent<ScrollRect>();
            _rowScroll.content = _rowContent; _rowScroll.viewport = _rowViewport;
            _rowScroll.horizontal = false; _rowScroll.vertical = true;
            _rowScroll.movementType = ScrollRect.MovementType.Clamped;
            // Each wheel step moves 40% of a row's height.
            _rowScroll.scrollSensitivity = _rowHeight * 0.4f;
            _rowScroll.verticalScrollbar = _rowBar; _rowScroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        }
        private void FitRows(int count)                   //行距與可見列數：有捲動時最多顯示3列，超過才出捲動條
        {
            if (!_rowGroup || count == 0) return;
            if (!_rowScroll) { FitRowsScaled(count); return; }   //沒有捲動：整欄縮放填滿
            // Restores each row's original control positions, its _rowHeight height and a scale of
            // 1, so the scroll view lists full-size rows.
            foreach (Row r in _rows) { CompactRow(r, false); r.root.transform.localScale = Vector3.one; }  //先回到原本的滑桿y與原始比例再量
            int visible = Mathf.Min(count, 3);
            float spacing = _rowGroup.spacing;
            // Example: _rowHeight 60, spacing 8 and count 5 give 3 visible rows, a viewport 196
            // high and a shown scrollbar. A count of 2 gives 128, with the bar hidden and
            // scrolling off.
            _rowViewport.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _rowHeight * visible + spacing * Mathf.Max(visible - 1, 0));
            bool over = count > 3;                              //超過3列才有捲動
            if (_rowBar.gameObject.activeSelf != over) _rowBar.gameObject.SetActive(over);
            _rowScroll.vertical = over;
            // The content is rebuilt first so its size is correct before the outer group positions
            // the viewport.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rowContent);  //先讓維度與總高到位
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_rowGroup.transform);
            _rowScroll.verticalNormalizedPosition = 1f;         //回頂端從第一列看
        }
        private void FitRowsScaled(int count)             //固定列高的緊縮/放大版
        {
            // Runs when no scroll view exists. It measures _rowHeight if still unset and gives up
            // if the rows have no height.
            if (_rowHeight <= 0f) foreach (Row r in _rows) _rowHeight = Mathf.Max(_rowHeight, ((RectTransform)r.root.transform).rect.height);
            if (_rowHeight <= 0f) return;
            // avail starts as the group's inner height. It then loses the scaled height of every
            // active child that is not a row, and the spacing between all n active children, rows
            // included.
            float avail = ((RectTransform)_rowGroup.transform).rect.height - _rowGroup.padding.vertical;
            int n = 0;
            foreach (Transform child in _rowGroup.transform)
                if (child.gameObject.activeSelf) { n++; if (!_rows.Exists(r => r.root == child.gameObject)) avail -= ((RectTransform)child).rect.height * child.localScale.y; }
            avail -= _rowGroup.spacing * Mathf.Max(n - 1, 0);
            // Example: avail 300 and 4 rows of 90 need 360, so the rows are compacted. Compacted
            // to 80, the scale is 300/320 = 0.9375; compacted to 70, 300/280 clamps to 1. The
            // scale never drops below 0.3, even when the rows still overflow.
            bool compact = count * _rowHeight > avail;          //排不下才緊縮列
            float row = _rowHeight;
            // Without compacting, CompactRow restores the original positions and returns
            // _rowHeight, so row stays _rowHeight.
            foreach (Row r in _rows) row = Mathf.Min(row, CompactRow(r, compact));  //統一一個列高（最矮的那一個決定）
            float s = Mathf.Clamp(avail / (count * row), 0.3f, 1f);
            // Makes the group lay rows out by their scaled height, so scaled rows close up instead
            // of leaving gaps.
            _rowGroup.childScaleHeight = true;
            foreach (Row r in _rows) r.root.transform.localScale = new Vector3(s, s, 1f);  //同一個比例縮放
        }
        /// <summary>
        /// Moves the slider and the input up by the same push and shrinks the row to fit. With
        /// compact false, or with no label, push is 0 and the height is _rowHeight, which restores
        /// the original layout. Returns the height it set.
        /// </summary>
        private float CompactRow(Row row, bool compact)   //把列緊縮到剛好裝得下內容：滑桿與輸入往上貼近標籤
        {
            RectTransform rt = (RectTransform)row.root.transform;
            RectTransform slider = (RectTransform)row.slider.transform;
            RectTransform input = (RectTransform)row.input.transform;
            // Each control's original y is stored on its first call and never updated, so repeated
            // compacting always starts from the original layout instead of piling up shifts.
            if (!_rowY.ContainsKey(slider)) _rowY[slider] = slider.anchoredPosition.y;
            if (!_rowY.ContainsKey(input)) _rowY[input] = input.anchoredPosition.y;
            float push = 0f, h = _rowHeight;
            if (compact && row.label)
            {
                // The caption's bottom is measured below the row top. It is the caption's top
                // offset, taken from LayoutLabels' _labelTop once measured or else estimated from
                // half the row height and the label's local y. Added to it is 0.65 of the base
                // font size, or half the label rect when no base is set.
                float captionBottom = (_labelTop > 0f ? _labelTop : _rowHeight * 0.5f - row.label.rectTransform.localPosition.y)
                    + (_labelBase > 0f ? _labelBase * 0.65f : row.label.rectTransform.rect.height * 0.5f);
                // Both edges are taken from the input field, treating -anchoredPosition.y as its
                // centre's distance below the row top.
                float sliderTop = -_rowY[input] - input.rect.height * 0.5f;  //原版面輸入欄上緣（y往下為負）
                float sliderBot = -_rowY[input] + input.rect.height * 0.5f;  //輸入欄下緣（原版的最低處）
                // Example: caption bottom 25 and an input centred at -50 and 30 tall give a top of
                // 35 and a bottom of 65. Then push = 35−25−2 = 8 and h = min(_rowHeight, 65−8+4) =
                // 61. Because push is never negative, the controls never move down.
                push = Mathf.Max(0f, sliderTop - captionBottom - 2f);
                h = Mathf.Min(_rowHeight, sliderBot - push + 4f);            //平移後的最低處+4
            }
            slider.anchoredPosition = new Vector2(slider.anchoredPosition.x, _rowY[slider] + push);
            input.anchoredPosition = new Vector2(input.anchoredPosition.x, _rowY[input] + push);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
            return h;
        }
        private void LayoutLabels()                       //每行滑桿標籤的排版：左界同輸入框、固定字高、統一字號
        {
            // The caption metrics come from the first row and are reused for every row and by
            // CompactRow through _labelTop and _labelBase. Rows beyond _ctrls.Count are left as
            // they are.
            if (_rows.Count == 0 || !_rows[0].label) return;
            Row first = _rows[0];
            RectTransform frt = (RectTransform)first.root.transform;
            // A negative _labelTop means the metrics are not measured yet. _labelTop is the
            // distance from the row top down to the caption's local y.
            if (_labelTop < 0f)               //只量一次，之後每一行都用同一條
            {
                _labelBase = first.label.fontSize;
                _labelColor = first.label.color;
                _labelTop = frt.rect.yMax - first.label.rectTransform.localPosition.y;
            }
            float fontMin = _labelBase;
            for (int i = 0; i < _rows.Count && i < _ctrls.Count; i++)
            {
                Row r = _rows[i];
                if (!r.label) continue;
                RectTransform rt = (RectTransform)r.root.transform;
                RectTransform ir = (RectTransform)r.input.transform;
                // Finds the input's left edge in row space as its local x minus the pivot's share
                // of its width. The caption runs from there to 6 px short of the row's right edge.
                float left = ir.localPosition.x - ir.rect.width * ir.pivot.x;
                float width = rt.rect.xMax - 6f - left;   //左界同輸入框
                TextMeshProUGUI t = r.label;
                RectTransform trt = t.rectTransform;
                trt.anchorMin = trt.anchorMax = new Vector2(0.5f, 0.5f);  //寬與左緣自己給
                trt.pivot = new Vector2(0f, 0.5f);   //由左界往右延伸
                // Keeps the current height unless it is below 1.3 times the base font size.
                trt.sizeDelta = new Vector2(width, Mathf.Max(trt.sizeDelta.y, _labelBase * 1.3f));
                trt.localPosition = new Vector3(left, frt.rect.yMax - _labelTop, 0f);   //固定字高
                t.enableAutoSizing = false;            //標籤不自適應
                t.textWrappingMode = TextWrappingModes.NoWrap; t.overflowMode = TextOverflowModes.Ellipsis;  //過長以省略號收尾
                t.alignment = TextAlignmentOptions.CaplineLeft;  //靠左、以大寫線對齊
                t.color = _labelColor;            //本色
                t.fontSize = _labelBase;          //先試本號看寬
                float need = t.GetPreferredValues(t.text, 99999f, 999f).x;
                // Example: base 24, width 200 and a need of 250 give 19.2. The tightest ratio
                // among rows wins, and since fontMin starts at the base, captions never grow. The
                // next step turns 19.2 into 18.816, which stays above the 13.2 floor.
                if (need > width && need > 0f) fontMin = Mathf.Min(fontMin, _labelBase * width / need);  //最寬的一行決定統一字號
            }
            // 2% more is taken off for rounding slack, then the size is floored at _labelBase × 0.55
            // so narrow panels keep labels readable; text still too wide ends in an ellipsis.
            fontMin = Mathf.Max(fontMin * 0.98f, _labelBase * 0.55f);  //統一字號，再保一條下界：太窄的欄不把標籤壓得過小
            // Applies one size to every captioned row within the same bounds as the measuring
            // loop, so all captions match.
            for (int i = 0; i < _rows.Count && i < _ctrls.Count; i++)   //套用統一字號
                if (_rows[i].label) _rows[i].label.fontSize = fontMin;
        }
    }
}
