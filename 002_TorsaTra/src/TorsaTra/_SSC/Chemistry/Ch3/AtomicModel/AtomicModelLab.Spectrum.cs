/*
 * Draws the lab's spectrum textures and energy ladder and builds its Canvas UI from code. BuildUI
 * creates the canvas, safe area and model area, then the input panel, the flash message and the
 * information panel, in that order, because BuildFlash parents itself under _mid. Most builders
 * write layout and style only when _fresh is set, and read it right after the UiRect call it
 * concerns. DrawFS and DrawSpec fill pixel buffers, upload them, and position pooled TextMeshPro
 * labels, hiding any pooled labels left over. DrawLadder deletes its own previous children and
 * rebuilds the ladder, tap targets and jump arrow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    /// <summary>
    /// SSC Ch.3 - Atomic model micro-lab (hydrogen levels, energy ladder, emission spectrum).
    /// Builds its UI hierarchy on a Canvas from code.
    /// </summary>
    public partial class AtomicModelLab : MonoBehaviour
    {
        /// <summary>
        /// The slider's 0..100 value becomes t in 0..1. The window width hi shrinks exponentially
        /// and its centre moves, so the view goes from the whole visible band to a narrow region.
        /// Each Balmer line and its Fine offsets are then drawn onto the tinted background.
        /// </summary>
        void DrawFS()
        {
            if (!_fsTex) return;
            // With no slider, t is 0, which gives the widest view.
            float t = _fsSlider ? _fsSlider.value / 100f : 0f;
            float hi = 370f * Mathf.Pow(1f / 7400f, t);
            // The window centre is lo + hi/2 = 565 + 91.28003·min(1, 4t), so it stops moving at t
            // = 0.25. At t = 0, hi = 370 and lo = 380, covering 380–750. At t = 1, hi = 0.05 and
            // lo ≈ 656.255.
            float lo = 565f + 91.28003f * Mathf.Min(1f, t * 4f) - hi / 2f;
            const int W = 680;
            Color bg = new Color(0.02f, 0.027f, 0.051f, 1f);
            for (int x = 0; x < W; x++)
            {
                float lam = lo + x / (float)W * hi;
                Color c = bg;
                // Wavelengths outside 380–750 keep the plain background.
                if (lam >= 380f && lam <= 750f)
                {
                    Vector3 r = WlRgb(lam);
                    c = Color.Lerp(bg, new Color(r.x, r.y, r.z, 1f), 0.12f);
                }
                // Rows 0–25 always stay background; only rows 26 and up get the faint 12%
                // wavelength tint and, later, the lines.
                for (int y = 0; y < FsH; y++) _fsPx[y * W + x] = y < 26 ? bg : c;
            }
            // The line half-width scales inversely with the window width. At hi = 0.05 it is
            // 0.0006/0.05·680 ≈ 8.2 px. In wide views it is clamped to 1.6 px, so the drawn width
            // w is at least 4 px.
            float whw = Mathf.Max(1.6f, 0.0006f / hi * W);
            foreach (float b in Balmer)
            {
                Vector3 col = WlRgb(b);
                for (int m = 0; m < Fine.GetLength(0); m++)
                {
                    float x = (b + Fine[m, 0] - lo) / hi * W;
                    // Lines more than 20 px outside the texture are skipped; the column loop below
                    // still clips partly visible profiles.
                    if (x < -20 || x > W + 20) continue;
                    float amp = Mathf.Min(1f, Fine[m, 1] * 0.9f), w = whw * 2.5f;
                    for (int xx = Mathf.FloorToInt(x - w); xx <= Mathf.CeilToInt(x + w); xx++)
                    {
                        if (xx < 0 || xx >= W) continue;
                        // This is a triangular profile: full amp at the line centre, falling
                        // linearly to zero at distance w, sampled at pixel centres (xx + 0.5).
                        float g = amp * Mathf.Max(0f, 1f - Mathf.Abs(xx + 0.5f - x) / w);
                        if (g <= 0f) continue;
                        for (int y = 26; y < FsH; y++)
                        {
                            int p = y * W + xx; Color e = _fsPx[p];
                            // The blend is additive and clamped per channel, so overlapping
                            // components saturate at 1 instead of wrapping.
                            _fsPx[p] = new Color(Mathf.Min(1f, e.r + col.x * g), Mathf.Min(1f, e.g + col.y * g),
                                                 Mathf.Min(1f, e.b + col.z * g), 1f);
                        }
                    }
                }
            }
            // The whole buffer is uploaded once after all lines are drawn, without rebuilding
            // mipmaps.
            _fsTex.SetPixels(_fsPx); _fsTex.Apply(false);

            // line labels: only while they fit inside the window
            int j = 0;
            // The label mode depends on window width. Above 40, each Balmer line is labelled with
            // its rounded value. Below 0.08, only Fine components 0 and 3 near 656.28 are
            // labelled, with 4 decimals. In between, there is one fixed label at 656.28.
            if (hi > 40f)
                foreach (float b in Balmer)
                {
                    float x = (b - lo) / hi * W;
                    // j counts labels actually placed, so pool slots stay contiguous from 0.
                    if (x > 20 && x < W - 20) FsLabel(j++, x, Bn(Mathf.RoundToInt(b)));
                }
            else if (hi < 0.08f) // fine mode
            {
                for (int m = 0; m < Fine.GetLength(0); m++)
                    if (m == 0 || m == 3)
                    {
                        float x = (656.28f + Fine[m, 0] - lo) / hi * W;
                        if (x > 20 && x < W - 20) FsLabel(j++, x, F(656.28f + Fine[m, 0], 4));
                    }
            }
            else
            {
                float x = (656.28f - lo) / hi * W;
                // This label has no margin check; FsLabel clamps its anchor to 0..1, which pins it
                // to an edge when it is off-screen.
                FsLabel(j++, x, "৬৫৬.২৮");
            }
            // Pooled labels beyond this draw's count are hidden rather than destroyed, so later
            // draws can reuse them.
            for (int k = j; k < _fsLabels.Count; k++) if (_fsLabels[k]) _fsLabels[k].gameObject.SetActive(false);

            // The edge readouts are lo and lo + hi; the middle readout is the window width itself.
            // Each is formatted with hi as the scale argument.
            SetText(_fsLo, FmtNm(lo, hi));
            SetText(_fsMid, "দেখার পরিসর: " + FmtNm(hi, hi));
            SetText(_fsHi, FmtNm(lo + hi, hi));
            // The status text is picked by window width: above 2 gives index 0, above 0.3 index 1,
            // above 0.075 index 2, otherwise index 3.
            SetText(_fsStat, hi > 2f ? AtomicModelContent.FsStats[0] : hi > 0.3f ? AtomicModelContent.FsStats[1] :
                hi > 0.075f ? AtomicModelContent.FsStats[2] : AtomicModelContent.FsStats[3]);
        }

        /// <summary>
        /// Label pool for the zoomable spectrum. Missing slots up to index i are created once and
        /// kept. The requested label is anchored on the bottom edge at x as a fraction of 680 and
        /// then shown.
        /// </summary>
        void FsLabel(int i, float x, string text)
        {
            while (_fsLabels.Count <= i)
            {
                RectTransform r = UiRect("Line Label", _fsRt, false);
                r.pivot = new Vector2(0.5f, 0f); r.sizeDelta = new Vector2(110f, 20f);
                TextMeshProUGUI t = r.gameObject.AddComponent<TextMeshProUGUI>();
                if (banglaFont) t.font = banglaFont;
                t.fontSize = 15f; t.color = Hex("cfd6ea", 1f); t.alignment = TextAlignmentOptions.Bottom;
                t.textWrappingMode = TextWrappingModes.NoWrap; t.raycastTarget = false;
                _fsLabels.Add(t);
            }
            TextMeshProUGUI z = _fsLabels[i]; RectTransform rt = z.rectTransform;
            // 680 matches the texture width W used in DrawFS, so pixel x maps to the same
            // horizontal fraction.
            Vector2 p = new Vector2(Mathf.Clamp01(x / 680f), 0f);
            rt.anchorMax = p; rt.anchorMin = p;
            rt.anchoredPosition = new Vector2(0f, 1f);
            z.text = P("<b>" + text + "</b>");
            z.gameObject.SetActive(true);
        }

        /// <summary>
        /// Sprites are cached by key through PersistSprite. The stroke key embeds the rounded
        /// multiplier, so mult 1.5 uses "sprite_stroke_150", and its border width is capped at 12.
        /// </summary>
        private Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f);
        private Sprite Arrow => PersistSprite("sprite_arrow", TriangleTexture);
        private Sprite StrokeSprite(float mult) =>
            PersistSprite("sprite_stroke_" + Mathf.RoundToInt(mult * 100f),
                          () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);

        /// <summary>Ladder runs in 'old px' (300 wide area); drawn scale keeps it filling the panel.</summary>
        private float LadScale => _ladder && _ladder.rect.width > 10f
            ? _ladder.rect.width / LadW : (rightPanelWidth - 12f - 32f) / LadW;

        /// <summary>
        /// Builds the root overlay canvas and the panel hierarchy. Canvas, scaler and raycaster are
        /// fetched or added on every call; their settings are written only on a fresh build.
        /// </summary>
        private void BuildUI()
        {
            RectTransform ui = UiRect(UiName, transform, true);
            // The flag is captured right after the root UiRect call, before any further UI calls.
            bool fresh = _fresh;
            _uiRoot = ui;
            Canvas canvas = Get<Canvas>(ui.gameObject);
            var scaler = Get<CanvasScaler>(ui.gameObject);
            Get<GraphicRaycaster>(ui.gameObject);
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                // A match value of 0.5 weights screen width and height equally when scaling from
                // the 1920×1080 reference.
                scaler.matchWidthOrHeight = 0.5f;
            }

            RectTransform safe = UiRect("Safe Area", ui, true);
            if (_fresh)
                Stretch(safe, panelSide, panelBottom, panelSide, panelTop);

            _mid = UiRect("Model Area", safe, true);
            // Model area spans between fixed left+right panel widths minus one gap each side.
            if (_fresh)
                Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);

            // This order matters: _mid is assigned above, and BuildFlash parents the flash object
            // under it.
            BuildInput(safe);
            BuildFlash();
            BuildSide(safe);
        }

        // ---------------------------------------------------------------- Input panel

        private void BuildInput(RectTransform safe)
        {
            // The panel is anchored to the safe area's left edge at full height, with a fixed
            // width of leftPanelWidth.
            RectTransform panel = UiRect("Input Panel", safe, true);
            bool pn = _fresh;
            Image pimg = Get<Image>(panel.gameObject);
            if (pn)
            {
                panel.anchorMin = new Vector2(0f, 0f); panel.anchorMax = new Vector2(0f, 1f);
                panel.pivot = new Vector2(0f, 0.5f); panel.sizeDelta = new Vector2(leftPanelWidth, 0f);
                panel.anchoredPosition = Vector2.zero;
                pimg.sprite = Round; pimg.type = Image.Type.Sliced; pimg.pixelsPerUnitMultiplier = 2f;
                pimg.color = CStage;
            }
            // PlacePanel and the stroke run on every build, not only on fresh ones.
            Ch3Layout.PlacePanel(panel, 60f);
            StrokeChild(panel, new Color(1, 1, 1, 0.1f), 16f);
            RectTransform scroll = MakeScroll(panel, out ScrollRect sr, new RectOffset(16, 16, 16, 16), 12f);
            RemoveScrollbar(panel, sr);

            // ACTIVE MODE BADGE.
            RectTransform badge = UiRect("Badge", scroll, true);
            // The flag is captured before Txt creates the text child, which is why it is reused
            // for the second block below.
            bool bn2 = _fresh;
            Image boimg = Get<Image>(badge.gameObject);
            if (bn2)
            {
                boimg.sprite = Round; boimg.type = Image.Type.Sliced; boimg.pixelsPerUnitMultiplier = 3.2f;
                boimg.color = new Color(1, 1, 1, 0.06f); boimg.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(badge.gameObject);
                hl.padding = new RectOffset(12, 12, 8, 9);
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = true; hl.childForceExpandHeight = false; // text fills its width
            }
            _badge = Txt(badge, "", 16f, CStageInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (bn2)
            {
                HorizontalLayoutGroup hl = Get<HorizontalLayoutGroup>(badge.gameObject);
                hl.childAlignment = TextAnchor.MiddleLeft; hl.padding = new RectOffset(12, 12, 6, 6);
                // The badge is a fixed 38px row inside the input column.
                LayoutElement be = Get<LayoutElement>(badge.gameObject);
                // The 26 px text height plus 6 + 6 px of padding gives the fixed 38 px badge row.
                be.preferredHeight = be.minHeight = 38f;
                _badge.alignment = TextAlignmentOptions.MidlineLeft; _badge.lineSpacing = 0f;
                var bt = Get<LayoutElement>(_badge.gameObject);
                bt.preferredHeight = bt.minHeight = 26f;
            }

            Rule(scroll, new Color(1, 1, 1, 0.1f), 1f);

            BuildModePanels(scroll);
        }

        /// <summary>
        /// The section heading uses the panel ink at 60% alpha.
        /// </summary>
        private void Section(Transform parent, string title)
        {
            Txt(parent, title, 15f, Fade(CStageInk, 0.6f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }

        /// <summary>
        /// Builds a label-over-value column and returns the value text so callers can update it
        /// later.
        /// </summary>
        private TextMeshProUGUI Cell(Transform parent, string label, string value)
        {
            RectTransform col = VBox(parent, 2f, "Column");
            Txt(col, label, 15f, Fade(CStageInk, 0.62f), FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            var t = Txt(col, value, 18f, CStageInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) t.lineSpacing = 10f;
            return t;
        }

        /// <summary>
        /// The flow layout's spacing and zero padding are set only when the object is new.
        /// </summary>
        private RectTransform Flow(Transform parent, float sx, float sy)
        {
            RectTransform gridArea = UiRect("Buttons", parent, true);
            bool fresh = _fresh;
            AtomicFlowLayout grid = Get<AtomicFlowLayout>(gridArea.gameObject);
            if (fresh)
            {
                grid.spacingX = sx; grid.spacingY = sy;
                grid.padding = new RectOffset(0, 0, 0, 0);
            }
            return gridArea;
        }

        /// <summary>
        /// An existing flash keeps its settings, because the method returns before styling. A new
        /// one is styled, then hidden until ShowFlash turns it on.
        /// </summary>
        private void BuildFlash()
        {
            RectTransform fx = UiRect("Flash", _mid, true);
            bool fn = _fresh;
            _flash = Get<TextMeshProUGUI>(fx.gameObject);
            if (!fn) return;
            fx.anchorMin = fx.anchorMax = new Vector2(0.5f, 0.5f); fx.sizeDelta = new Vector2(800f, 220f);
            if (banglaFont) _flash.font = banglaFont;
            _flash.fontSize = 46f; _flash.alignment = TextAlignmentOptions.Center;
            _flash.color = Hex("ffb4b4", 1f); _flash.raycastTarget = false;
            _flash.text = P("<b>পরমাণু ধ্বংস!</b>\n<size=55%>কিন্তু বাস্তবে এমন হয় না</size>");
            fx.gameObject.SetActive(false);
        }

        private void ShowFlash(bool on)
        {
            if (_flash) _flash.gameObject.SetActive(on);
        }

        /// <summary>Mode switch: show this mode's controls panel, its model pane, and its tab's accent.</summary>
        void ShowModeUI(int m)
        {
            // The loop covers four modes. An index outside 0..3 hides every controls root and
            // pane; tab cards are only touched up to the number that exist.
            for (int i = 0; i < 4; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // Switching modes scrolls the information panel back to the top.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        private void BuildSide(RectTransform safe)
        {
            RectTransform side = UiRect("Information Panel", safe, true);
            if (_fresh)
            {
                side.anchorMin = new Vector2(1f, 0f); side.anchorMax = new Vector2(1f, 1f);
                side.pivot = new Vector2(1f, 0.5f); side.sizeDelta = new Vector2(rightPanelWidth, 0f);
                side.anchoredPosition = Vector2.zero;
            }
            bool sn = _fresh;
            Image simg = Get<Image>(side.gameObject);
            if (sn)
            {
                simg.sprite = Round; simg.type = Image.Type.Sliced; simg.pixelsPerUnitMultiplier = 2f;
                simg.color = CStage; simg.raycastTarget = true;
            }
            // _sideScroll is stored here so ShowModeUI can reset its scroll position.
            RectTransform scroll = MakeScroll(side, out _sideScroll, new RectOffset(14, 14, 14, 14), 12f);
            Ch3Layout.PlacePanel(side, -50f);
            StrokeChild(side, new Color(1, 1, 1, 0.1f), 16f);

            BuildInfoPanes(scroll);
        }

        private void BuildSpectrum(Transform parent)
        {
            _specRt = UiRect("Spectrum", parent, true);
            bool sn = _fresh;
            var le = Get<LayoutElement>(_specRt.gameObject);
            RawImage rimg = Get<RawImage>(_specRt.gameObject);
            if (sn)
            { le.preferredHeight = 70f; le.minHeight = 70f; rimg.raycastTarget = false; }
            // The texture and its pixel buffer are created on every call, not only on fresh
            // builds. The buffer length 680 × SpecH matches the texture.
            _specTex = Own(new Texture2D(680, SpecH, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "AtomSpectrum"
            });
            _specPx = new Color32[680 * SpecH];
            rimg.texture = _specTex;

            RectTransform ax = HBox(parent, 0f, TextAnchor.UpperLeft, "Axis");
            if (_fresh)
                ax.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
            var alignOpts = new[] { TextAlignmentOptions.TopLeft, TextAlignmentOptions.Top, TextAlignmentOptions.TopRight };
            // The three axis ticks are aligned left, centre and right under the spectrum.
            for (int i = 0; i < 3; i++)
            {
                var tick = Txt(ax, AtomicModelContent.SpecAxis[i], 13f, CMuted, FontStyles.Normal,
                               alignOpts[i], "Tick");
                if (_fresh) Flex(tick.gameObject);
            }
            _specNote = Txt(parent, "ইলেকট্রন নিচে নামলে যে আলো বের হয়, তা প্রিজমের মধ্য দিয়ে পাঠালে এমন আলাদা আলাদা রঙের রেখা দেখা যায়। n = ৩, ৪, ৫ থেকে n = ২-এ নামিয়ে দেখো।", 15f, CMuted,
                            FontStyles.Normal, TextAlignmentOptions.TopLeft, "Spectrum Note");

            RectTransform erow = HBox(parent, 0f, TextAnchor.MiddleLeft, "Clear");
            var clear = Txt(erow, "<u>মুছে ফেলো</u>", 15f, CAccent, FontStyles.Normal,
                            TextAlignmentOptions.TopLeft, "Clear Text");
            if (_fresh) { clear.raycastTarget = true; clear.textWrappingMode = TextWrappingModes.NoWrap; }
            Button clearBtn = Get<Button>(clear.gameObject);
            clearBtn.transition = Selectable.Transition.None;
            // Clearing empties the emission list and redraws, which removes every line and
            // invisible entry.
            clearBtn.onClick.AddListener(() => { _emitted.Clear(); DrawSpec(); });
        }

        /// <summary>
        /// Redraws the emission spectrum. A faint 380–750 gradient goes across the width, visible
        /// emissions become coloured bands with labels, and emissions outside the visible range are
        /// listed in the note text.
        /// </summary>
        void DrawSpec()
        {
            if (!_specTex) return;
            const int W = 680, H = 112;
            Color bg = new Color(0.02f, 0.027f, 0.051f);
            for (int x = 0; x < W; x++)
            {
                Vector3 r = WlRgb(380f + x / (float)W * 370f);
                Color tint = Color.Lerp(bg, new Color(r.x, r.y, r.z), 0.13f);
                for (int y = 0; y < H; y++) _specPx[y * W + x] = tint;
            }
            int drawn = 0;
            var seen = new HashSet<string>(); var inv = new List<string>(); var invInfo = new Dictionary<string, Emitted>();
            foreach (var e in _emitted)
            {
                // Each non-visible emission is keyed by from-to. inv keeps first-seen order
                // without duplicates, and invInfo holds the last emission for each key.
                if (!e.ci.vis) { string k = e.from + "-" + e.to; if (!seen.Contains(k)) { seen.Add(k); inv.Add(k); } invInfo[k] = e; continue; }
                // This maps 380–750 onto 0–680; for example, 656.28 gives (276.28 / 370)·680 ≈
                // 507.8.
                float x = (e.lam - 380f) / 370f * W;
                Vector3 r = WlRgb(e.lam); Color c = new Color(r.x, r.y, r.z);
                for (int xx = Mathf.FloorToInt(x - 18); xx <= Mathf.CeilToInt(x + 18); xx++)
                {
                    if (xx < 0 || xx >= W) continue;
                    float d = Mathf.Abs(xx + 0.5f - x);
                    // The band has a flat core of ±3 px at full colour, then a Gaussian tail
                    // starting at 0.75. At d = 8, g = exp(−0.5)·0.75 ≈ 0.45. g drops below 0.01
                    // near d ≈ 17.7, so the ±18 px loop covers the whole tail.
                    float g = d <= 3 ? 1f : Mathf.Exp(-(d - 3) * (d - 3) / 50f) * 0.75f;
                    if (g < 0.01f) continue;
                    for (int y = 0; y < H; y++) _specPx[y * W + xx] = Color.Lerp(_specPx[y * W + xx], c, g);
                }
                TextMeshProUGUI lab = SpecLabel(drawn++);
                // Label centres are kept at least 40 px from either edge so the 70 px wide labels
                // stay inside.
                float cx = Mathf.Clamp(x, 40f, W - 40f) / W;
                RectTransform lt = lab.rectTransform; lt.anchorMin = lt.anchorMax = new Vector2(cx, 0f);
                lt.anchoredPosition = new Vector2(0f, 3f);
                lab.text = P("<b>" + Bn(Mathf.RoundToInt(e.lam)) + "</b>");
                lab.gameObject.SetActive(true);
            }
            for (int k = drawn; k < _specLabels.Count; k++) if (_specLabels[k]) _specLabels[k].gameObject.SetActive(false);
            _specTex.SetPixels32(_specPx); _specTex.Apply(false);

            // The note is rebuilt from its base text on every draw, so the invisible-light list
            // never accumulates across redraws.
            var sb = new StringBuilder("ইলেকট্রন নিচে নামলে যে আলো বের হয়, তা প্রিজমের মধ্য দিয়ে পাঠালে এমন আলাদা আলাদা রঙের রেখা দেখা যায়। n = ৩, ৪, ৫ থেকে n = ২-এ নামিয়ে দেখো।");
            if (inv.Count > 0)
            {
                sb.Append("\nঅদৃশ্য আলো: ");
                for (int i = 0; i < inv.Count; i++)
                {
                    Emitted e = invInfo[inv[i]];
                    if (i > 0) sb.Append(", ");
                    sb.Append(Bn(e.from)).Append(" → ").Append(Bn(e.to)).Append(" = ")
                      .Append(Bn(Mathf.RoundToInt(e.lam))).Append(" nm (")
                      .Append(e.lam < 380f ? "অতিবেগুনি" : "অবলোহিত").Append(")");
                }
                sb.Append("।");
            }
            SetText(_specNote, sb.ToString());
        }

        /// <summary>
        /// Same lazy pool pattern as FsLabel, but this returns the label so DrawSpec can place and
        /// fill it.
        /// </summary>
        private TextMeshProUGUI SpecLabel(int i)
        {
            while (_specLabels.Count <= i)
            {
                RectTransform r = UiRect("Line Label", _specRt, false);
                r.pivot = new Vector2(0.5f, 0f); r.sizeDelta = new Vector2(70f, 22f);
                TextMeshProUGUI t = r.gameObject.AddComponent<TextMeshProUGUI>();
                if (banglaFont) t.font = banglaFont;
                t.fontSize = 15f; t.color = Color.white;
                t.alignment = TextAlignmentOptions.Bottom; t.raycastTarget = false;
                _specLabels.Add(t);
            }
            return _specLabels[i];
        }

        /// <summary>
        /// Maps energy to ladder y in unscaled units, growing downward: 0 gives 20, and −14 gives
        /// 230.
        /// </summary>
        private static float Ly(float e) { return 20f + e / -14f * 210f; }

        /// <summary>
        /// Rebuilds the energy ladder from scratch. Children flagged DontSave are removed first,
        /// then the axis, level lines, tap targets, the optional jump arrow and the position dot
        /// are drawn.
        /// </summary>
        void DrawLadder()
        {
            if (!_ladder) return;
            // The loop walks children from last to first, so removing one never shifts the index
            // of a child not yet visited.
            for (int ch = _ladder.childCount - 1; ch >= 0; ch--)
            {
                GameObject kid = _ladder.GetChild(ch).gameObject;
                if ((kid.hideFlags & HideFlags.DontSave) != 0) Zap(kid);
            }
            Color muted = CInk;
            ULine(new Vector2(30, 12), new Vector2(30, 236), 1f, Fade(muted, 0.35f));
            UText("০", 12, new Vector2(25, Ly(0) + 4), Fade(muted, 0.7f), new Vector2(1, 0.5f));
            UText("শক্তি (eV)", 12, new Vector2(9, 128), Fade(muted, 0.7f), new Vector2(0.5f, 0.5f), 90f);
            // These are dashes along the zero-energy line, 3 units long every 6, from x = 34 to
            // just under 160.
            for (float e = 34; e < 160; e += 6) ULine(new Vector2(e, Ly(0)), new Vector2(e + 3, Ly(0)), 1f, Fade(muted, 0.35f));
            // During a jump, the target level _to is emphasised; otherwise it is _bn.
            int emph = _hasJump ? _to : _bn;

            for (int n = 1; n <= 5; n++)
            {
                float y = Ly(Ec(n));
                bool emphasised = n == emph;
                // A for-loop variable is shared across iterations, so capturing n directly would
                // make every button request the final value. The per-iteration copy keeps each
                // level.
                int lv = n;
                RectTransform tap = UiRect("Step " + n, _ladder, false);
                tap.anchorMax = tap.anchorMin = new Vector2(0, 1); tap.pivot = new Vector2(0, 0.5f);
                // Positions are in unscaled ladder units, multiplied by LadScale, and y is negated
                // because the anchor is the top-left corner.
                tap.anchoredPosition = new Vector2(34, -y) * LadScale; tap.sizeDelta = new Vector2(126f, 14f) * LadScale;
                // The fully transparent Image gives the Button a raycast target without drawing
                // anything.
                tap.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
                Button tb = tap.gameObject.AddComponent<Button>(); tb.transition = Selectable.Transition.None;
                tb.onClick.AddListener(() => RequestJump(lv));

                ULine(new Vector2(38, y), new Vector2(160, y), emphasised ? 3f : 1.5f, emphasised ? CAccent : muted);
                // Text labels appear only for levels 1 and 2, plus one shared note drawn at level
                // 4's height.
                if (n <= 2)
                    UText("n=" + Bn(n) + " (" + Shell[n] + ") " + F(Ec(n), 1) + " eV", 12, new Vector2(166, y),
                          emphasised ? CAccent : muted, new Vector2(0, 0.5f));
                else if (n == 4) UText("n=৩,৪,৫ ওপরে ঘন", 12, new Vector2(166, y), Fade(muted, 0.8f), new Vector2(0, 0.5f));
            }
            if (_hasJump)
            {
                float y1 = Ly(Ec(_from)), y2 = Ly(Ec(_to)); Color c = _ci.color; c.a = 1f;
                // y2 > y1 means the target lies lower on the panel. The shaft stops 6 units short
                // of the target so the arrowhead sits at the end.
                bool up = y2 > y1;
                ULine(new Vector2(118, y1), new Vector2(118, y2 + (up ? -6 : 6)), 3f, c);
                RectTransform ah = UiRect("Arrow", _ladder, false);
                ah.anchorMax = ah.anchorMin = new Vector2(0, 1); ah.pivot = new Vector2(1, 0.5f);
                ah.anchoredPosition = new Vector2(118, -y2) * LadScale; ah.sizeDelta = new Vector2(10f, 10f) * LadScale;
                ah.localRotation = Quaternion.Euler(0, 0, up ? -90f : 90f);
                Image ai = ah.gameObject.AddComponent<Image>(); ai.sprite = Arrow; ai.color = c; ai.raycastTarget = false;
                // The caption depends only on whether _to is above _from, not on the drawn
                // direction.
                UText(_to > _from ? "শোষণ" : "বিকিরণ", 12, new Vector2(124, (y1 + y2) * 0.5f), muted, new Vector2(0, 0.5f));
            }

            // Dot on the emphasised level
            float ny = Ly(Ec(emph));
            // A larger dot in the card colour drawn first acts as an outline behind the blue dot.
            UDot(new Vector2(78, ny), 8f, CCard);     // backing
            UDot(new Vector2(78, ny), 6f, Hex("3a86ff", 1f));
        }
    }
}
