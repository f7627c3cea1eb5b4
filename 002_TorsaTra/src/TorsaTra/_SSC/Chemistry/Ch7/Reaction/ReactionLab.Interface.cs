/*
 * Builds the lab's screen-space canvas: a scaled overlay canvas, a safe area holding a left input
 * panel and a right information panel, and a middle model area carrying the title, flash, result
 * caption, tip, action bar and hint over the 3D view. BuildUI creates the frame first because
 * BuildOverlay, BuildInput and BuildSide all parent into the rects it assigns. Each element checks
 * the fresh flag right after its UiRect call and writes anchors, sprites and layout only when it
 * is set, while PlacePanel, StrokeChild, text creation and the hiding of popups run on every
 * build. Sprites come from PersistSprite under fixed names, so repeated builds reuse them.
 */
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    // Interface layer: frame, styles, overlay and panels.
    public partial class ReactionLab
    {
        Sprite Round {
            get { return PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f); }
        }

        Sprite Bevel {
            get { return PersistSprite("sprite_bevel", BevelTexture, 34f); }
        }

        Sprite CardGlow {
            get { return PersistSprite("sprite_card_glow", CardGlowTexture, 0f); }
        }

        /// <summary>
        /// The cache key is the multiplier rounded to hundredths, so 1.5 maps to
        /// "sprite_stroke_150" and multipliers closer than 0.005 share one sprite. The border
        /// argument is 1.5 × mult, capped at 12: 1.5 gives 2.25, while 10 would give 15 and is
        /// clamped to 12.
        /// </summary>
        Sprite StrokeSprite(float mult) {
            int key = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + key,
                () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }

        /// <summary>
        /// One cached sprite per id, painted at 96 in the ink colour, so each icon is painted only
        /// once.
        /// </summary>
        Sprite IconSprite(int id) {
            return PersistSprite("sprite_icon_" + id,
                () => RadioactiveIcons.Paint(id, CInk, 96), 0f);
        }

        // ---- frame ----

        void BuildUI() {
            // The canvas, scaler and raycaster live on the root object. The GraphicRaycaster is
            // requested only so that it exists, because UI clicks need one.
            RectTransform root = UiRect(UiName, transform, true);
            bool fresh = _fresh;
            _uiRoot = root;
            Canvas c = Get<Canvas>(root.gameObject);
            CanvasScaler scaler = Get<CanvasScaler>(root.gameObject);
            Get<GraphicRaycaster>(root.gameObject);
            if (fresh) {
                c.renderMode = RenderMode.ScreenSpaceOverlay;
                c.sortingOrder = canvasSortingOrder;
                // Scales against 1920×1080 with match 0.5, which weighs width and height equally,
                // so the panel sizes below stay in reference pixels on any aspect ratio.
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
            }
            // Safe Area is inset from the screen by the panel margins. Model Area is then inset by
            // each side panel's width plus the gap, which leaves it as the strip between the two
            // panels.
            RectTransform safe = UiRect("Safe Area", root, true);
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);
            // BuildOverlay must run after _mid is assigned, since every overlay element parents to
            // it.
            BuildOverlay();
            BuildInput(safe);
            BuildSide(safe);
        }

        void BuildInput(RectTransform safe) {
            RectTransform panel = UiRect("Input Panel", safe, true);
            bool fresh = _fresh;
            Image img = Get<Image>(panel.gameObject);
            if (fresh) {
                // Anchored to the left edge over the full height with a left pivot, so the panel
                // is leftPanelWidth wide and grows rightward from the safe area's edge.
                panel.anchorMin = new Vector2(0f, 0f);
                panel.anchorMax = new Vector2(0f, 1f);
                panel.pivot = new Vector2(0f, 0.5f);
                panel.sizeDelta = new Vector2(leftPanelWidth, 0f);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // The multiplier scales the sliced corner size of the shared Round sprite.
                // Different elements use different multipliers to get different corner radii from
                // one texture.
                img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }
            Ch3Layout.PlacePanel(panel, 60f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            // Everything below goes into the scroll content, not the panel itself, so a long
            // control list scrolls inside the fixed panel.
            RectTransform inner = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);
            RectTransform steps = UiRect("Badge", inner, true);
            bool fl = _fresh;
            Image si = Get<Image>(steps.gameObject);
            if (fl) {
                si.sprite = Round;
                si.type = Image.Type.Sliced;
                // A faint 6% white pill holding a single stretched text. Its minimum height of 40
                // keeps the badge from collapsing while the text is empty.
                si.pixelsPerUnitMultiplier = 3.2f;
                si.color = new Color(1f, 1f, 1f, 0.06f);
                si.raycastTarget = false;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(steps.gameObject);
                h.padding = new RectOffset(12, 12, 6, 6);
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = false;
                LayoutElement e = Get<LayoutElement>(steps.gameObject);
                e.minHeight = 40f;
            }
            _badge = Txt(steps, "", 17f, CStageInk, FontStyles.Normal,
                TextAlignmentOptions.Left, "Text");
            Rule(inner, new Color(1f, 1f, 1f, 0.10f), 1f);
            BuildControls(inner);
        }

        void BuildSide(RectTransform safe) {
            RectTransform panel = UiRect("Information Panel", safe, true);
            bool fresh = _fresh;
            Image img = Get<Image>(panel.gameObject);
            if (fresh) {
                // Mirrors the input panel: anchored and pivoted on the right edge, rightPanelWidth
                // wide, full height.
                panel.anchorMin = new Vector2(1f, 0f);
                panel.anchorMax = new Vector2(1f, 1f);
                panel.pivot = new Vector2(1f, 0.5f);
                panel.sizeDelta = new Vector2(rightPanelWidth, 0f);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }
            Ch3Layout.PlacePanel(panel, -50f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            RectTransform inner = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(inner);
        }

        // ---- 3D overlay ----

        void BuildOverlay() {
            _titleBlock = UiRect("Title Block", _mid, true);
            if (_fresh) {
                _titleBlock.anchorMin = new Vector2(0f, 1f);
                _titleBlock.anchorMax = new Vector2(1f, 1f);
                _titleBlock.pivot = new Vector2(0.5f, 1f);
                _titleBlock.anchoredPosition = new Vector2(0f, -6f);
                // A negative width delta on a top-stretched rect leaves a 20-unit margin on each
                // side.
                _titleBlock.sizeDelta = new Vector2(-40f, 0f);
                VerticalLayoutGroup v = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                v.spacing = 2f;
                v.childAlignment = TextAnchor.UpperCenter;
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
                ContentSizeFitter f = Get<ContentSizeFitter>(_titleBlock.gameObject);
                f.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold,
                TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold,
                TextAlignmentOptions.Top, "Result");
            if (_fresh) _resultLine.lineSpacing = 10f;
            // The result line is created hidden and stays hidden until something turns it on.
            _resultLine.gameObject.SetActive(false);
            RectTransform fr = UiRect("Flash", _mid, true);
            bool ff = _fresh;
            Image flImg = Get<Image>(fr.gameObject);
            if (ff) {
                fr.anchorMin = fr.anchorMax = new Vector2(0.5f, 1f);
                fr.pivot = new Vector2(0.5f, 1f);
                // Sits at the top centre, pushed down past topReserve plus 10, so it appears below
                // the area kept for the title.
                fr.anchoredPosition = new Vector2(0f, -topReserve - 10f);
                flImg.sprite = Round;
                flImg.type = Image.Type.Sliced;
                flImg.pixelsPerUnitMultiplier = 32f / 14f;
                flImg.color = Hex("0a0b1c", 0.90f);
                flImg.raycastTarget = false;
                VerticalLayoutGroup v = Get<VerticalLayoutGroup>(fr.gameObject);
                v.padding = new RectOffset(22, 22, 12, 14);
                v.childAlignment = TextAnchor.MiddleCenter;
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = v.childForceExpandHeight = false;
                ContentSizeFitter z = Get<ContentSizeFitter>(fr.gameObject);
                // Fits both axes to its text, and with NoWrap set below, the box widens to one
                // line of flash text.
                z.horizontalFit = z.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(fr, CAccent, 14f);
            _flash = Txt(fr, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            if (ff) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            fr.gameObject.SetActive(false);
            // Review screen caption, at the viewport foot
            _resultBox = UiRect("Result Popup", _mid, true);
            bool ff2 = _fresh;
            _resultBg = Get<Image>(_resultBox.gameObject);
            _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
            // Spans 8%–92% of the model width and sits at CaptionY from the bottom, with height
            // coming from its content.
            if (ff2) {
                _resultBox.anchorMin = new Vector2(0.08f, 0f);
                _resultBox.anchorMax = new Vector2(0.92f, 0f);
                _resultBox.pivot = new Vector2(0.5f, 0f);
                _resultBox.anchoredPosition = new Vector2(0f, CaptionY);
                _resultBox.sizeDelta = Vector2.zero;
                _resultBg.sprite = Round;
                _resultBg.type = Image.Type.Sliced;
                _resultBg.pixelsPerUnitMultiplier = 32f / 14f;
                _resultBg.color = Hex("0a0b1c", 0.92f);
                _resultBg.raycastTarget = false;
                // With raycasts off on both the image and the canvas group, the caption never
                // intercepts clicks meant for the 3D view underneath.
                _resultGroup.blocksRaycasts = false;
                _resultGroup.interactable = false;
                VerticalLayoutGroup v = Get<VerticalLayoutGroup>(_resultBox.gameObject);
                v.padding = new RectOffset(22, 22, 14, 16);
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
                ContentSizeFitter f = Get<ContentSizeFitter>(_resultBox.gameObject);
                f.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            // The stroke is kept in a field, unlike most strokes here, so it can be reached again
            // after the build.
            _resultStroke = StrokeChild(_resultBox, CAccent, 14f);
            LowerCaption(_resultBox);
            _result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
            if (ff2) _result.lineSpacing = 12f;
            _resultBox.gameObject.SetActive(false);
            _actionBar = UiRect("Action Bar", _mid, true);
            if (_fresh) {
                // Pinned to the bottom centre 38 units up, 74 tall. Its width comes from the
                // ContentSizeFitter, so the bar grows around whichever action buttons are active.
                _actionBar.anchorMin = new Vector2(0.5f, 0f);
                _actionBar.anchorMax = new Vector2(0.5f, 0f);
                _actionBar.pivot = new Vector2(0.5f, 0f);
                _actionBar.anchoredPosition = new Vector2(0f, 38f);
                _actionBar.sizeDelta = new Vector2(0f, 74f);
                Image img = Get<Image>(_actionBar.gameObject);
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 1.6f;
                img.color = CStage;
                // Unlike the caption boxes, the bar takes raycasts, so clicks in the gaps between
                // buttons stop at the bar.
                img.raycastTarget = true;
                Depth(img, 0);
                Get<ContentSizeFitter>(_actionBar.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
                h.padding = new RectOffset(10, 10, 8, 8);
                h.spacing = 12f;
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            StrokeChild(_actionBar, CRim, 20f);
            RectTransform tp = UiRect("Tip", _mid, true);
            bool tf = _fresh;
            Image tpImg = Get<Image>(tp.gameObject);
            if (tf) {
                tp.anchorMin = new Vector2(0f, 0f);
                tp.anchorMax = new Vector2(1f, 0f);
                tp.pivot = new Vector2(0.5f, 0f);
                // The tip shares CaptionY with the result popup, so both occupy the same place
                // above the viewport foot.
                tp.anchoredPosition = new Vector2(0f, CaptionY);
                tp.sizeDelta = new Vector2(-48f, 0f);
                tpImg.sprite = Round;
                tpImg.type = Image.Type.Sliced;
                tpImg.pixelsPerUnitMultiplier = 32f / 12f;
                tpImg.color = Hex("11162d", 0.94f);
                tpImg.raycastTarget = false;
                VerticalLayoutGroup v = Get<VerticalLayoutGroup>(tp.gameObject);
                v.padding = new RectOffset(16, 16, 10, 12);
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
                ContentSizeFitter f = Get<ContentSizeFitter>(tp.gameObject);
                f.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                // Tip content spans the model width less 24 on each side. It starts hidden, as the
                // flash and result popup do.
                Depth(tpImg, 1);
            }
            StrokeChild(tp, CRim, 12f);
            LowerCaption(tp);
            _tip = Txt(tp, "", 19f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
            if (tf) _tip.lineSpacing = 14f;
            tp.gameObject.SetActive(false);
            RectTransform h2 = UiRect("Hint", _mid, true);
            bool hf = _fresh;
            _hint = Get<TextMeshProUGUI>(h2.gameObject);
            if (hf) {
                // A 30-unit text strip 14 above the bottom, at 60% of the stage ink alpha. The
                // font is replaced only when banglaFont is assigned, so otherwise the component
                // keeps whatever font it already has.
                h2.anchorMin = new Vector2(0f, 0f);
                h2.anchorMax = new Vector2(1f, 0f);
                h2.pivot = new Vector2(0.5f, 0f);
                h2.anchoredPosition = new Vector2(0f, 14f);
                h2.sizeDelta = new Vector2(0f, 30f);
                if (banglaFont != null) _hint.font = banglaFont;
                _hint.fontSize = 17f;
                _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center;
                _hint.raycastTarget = false;
            }
        }

        void ShowFlash(string title, string sub, float time) {
            HideFlash();
        }

        /// <summary>
        /// Clears the flash timer and hides the text's parent object, which takes the backdrop and
        /// stroke down together with the text. The null check lets this run before BuildOverlay has
        /// created the text.
        /// </summary>
        void HideFlash() {
            _flashT = 0f;
            if (_flash != null) _flash.transform.parent.gameObject.SetActive(false);
        }
    }
}
