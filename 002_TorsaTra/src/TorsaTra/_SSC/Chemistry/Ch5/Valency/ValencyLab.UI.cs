/*
 * Builds the lab's screen-space UI under one canvas scaled from a 1920×1080 reference. The canvas
 * holds a safe area, a left input panel, a right scrolling info panel, and a middle model area
 * carrying the title, flash, tip and hint overlays. Each builder gets or creates a named object,
 * then applies layout and colour only when _fresh is set, so rebuilding keeps existing objects as
 * they are. The middle area is created before BuildOverlay runs, since every overlay is parented
 * to it. Shared rounded, bevel, glow, stroke and icon sprites are requested through PersistSprite
 * by fixed keys.
 */
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    public partial class ValencyLab
    {
        private Sprite Round { get { return PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f); } }
        private Sprite Bevel { get { return PersistSprite("sprite_bevel", BevelTexture, 34f); } }
        private Sprite CardGlow { get { return PersistSprite("sprite_card_glow", CardGlowTexture, 0f); } }
        private Sprite StrokeSprite(float mult)
        {
            int r = Mathf.RoundToInt(mult * 100);
            // The key encodes mult × 100 rounded, so mult 1.5 uses "sprite_stroke_150" with a
            // stroke of 2.25. The stroke is capped at 12 from mult 8 upward.
            return PersistSprite("sprite_stroke_" + r, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }
        private Sprite IconSprite(int id)
        {
            // Icons are painted at 96 pixels in the ink colour, one key per id.
            return PersistSprite("sprite_icon_" + id, () => RadioactiveIcons.Paint(id, CInk, 96), 0f);
        }

        // ============================================================
        // UI FRAMEWORK
        // ============================================================
        private void BuildUI()
        {
            // The local fresh is taken right after the root is fetched, before other helpers run.
            // It decides whether the canvas and scaler are configured.
            RectTransform root = UiRect(UiName, transform, true);
            bool fresh = _fresh;
            _uiRoot = root;
            Canvas canvas = Get<Canvas>(root.gameObject);
            CanvasScaler scaler = Get<CanvasScaler>(root.gameObject);
            Get<GraphicRaycaster>(root.gameObject);
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920, 1080);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                // A match value of 0.5 weighs width and height equally when scaling from the
                // reference resolution.
                scaler.matchWidthOrHeight = 0.5f;
            }

            RectTransform safe = UiRect("Safe Area", root, true);
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);

            // দুই panel-এর মাঝের জায়গা: 3D model ও overlay এখানে।
            _mid = UiRect("Model Area", safe, true);
            // The model area is inset by each panel's width plus the gap, so it spans only the
            // space between the two panels.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);

            // BuildInput and BuildSide both take the safe area, while BuildOverlay works through
            // _mid. That is why _mid is assigned first.
            BuildInput(safe);
            BuildOverlay();
            BuildSide(safe);
            BuildGuideTag();
        }

        // -- বাম input panel --
        private void BuildInput(RectTransform safe)
        {
            // The panel is anchored to the left edge at full height with a fixed width. Its
            // background setup runs only when new, while placement and the stroke are applied on
            // every build.
            RectTransform panel = UiRect("Input Panel", safe, true);
            bool fresh = _fresh;
            Image pbg = Get<Image>(panel.gameObject);
            if (fresh)
            {
                panel.anchorMin = new Vector2(0f, 0f);
                panel.anchorMax = new Vector2(0f, 1f);
                panel.pivot = new Vector2(0f, 0.5f);
                panel.sizeDelta = new Vector2(leftPanelWidth, 0f);
                panel.anchoredPosition = Vector2.zero;
                pbg.sprite = Round;
                pbg.type = Image.Type.Sliced;
                pbg.pixelsPerUnitMultiplier = 2f;
                pbg.color = CStage;
                Depth(pbg, 0);
            }
            Ch3Layout.PlacePanel(panel, 60f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            // Everything else in the panel goes into the scroll column: the badge, a divider, then
            // the controls from BuildControls.
            RectTransform column = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12);

            // badge
            RectTransform badge = UiRect("Badge", column, true);
            // The badge row keeps at least 40 units of height. It does not catch raycasts, so
            // clicks pass through it.
            bool bfresh = _fresh;
            Image bbg = Get<Image>(badge.gameObject);
            if (bfresh)
            {
                bbg.sprite = Round;
                bbg.type = Image.Type.Sliced;
                bbg.pixelsPerUnitMultiplier = 3.2f;
                bbg.color = new Color(1f, 1f, 1f, 0.06f);
                bbg.raycastTarget = false;
                HorizontalLayoutGroup hl = Get<HorizontalLayoutGroup>(badge.gameObject);
                hl.padding = new RectOffset(12, 12, 6, 6);
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = true;
                hl.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            _badge = Txt(badge, "", 17, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            Rule(column, new Color(1f, 1f, 1f, 0.1f), 1f);
            BuildControls(column);
        }

        // -- ডান info panel --
        private void BuildSide(RectTransform safe)
        {
            // Mirrors BuildInput on the right edge, with a pivot at the right and the width taken
            // from rightPanelWidth.
            RectTransform panel = UiRect("Information Panel", safe, true);
            bool fresh = _fresh;
            Image pbg = Get<Image>(panel.gameObject);
            if (fresh)
            {
                panel.anchorMin = new Vector2(1, 0);
                panel.anchorMax = new Vector2(1, 1);
                panel.pivot = new Vector2(1, 0.5f);
                panel.sizeDelta = new Vector2(rightPanelWidth, 0);
                panel.anchoredPosition = Vector2.zero;
                pbg.sprite = Round;
                pbg.type = Image.Type.Sliced;
                pbg.pixelsPerUnitMultiplier = 2f;
                pbg.color = CStage;
                Depth(pbg, 0);
            }
            Ch3Layout.PlacePanel(panel, -50f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            RectTransform content = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12);
            BuildInfo(content);
        }

        /// <summary>
        /// Creates the overlays inside the model area. The result, tag, flash and tip start hidden.
        /// </summary>
        private void BuildOverlay()
        {
            // শিরোনাম
            _titleBlock = UiRect("Title Block", _mid, true);
            // The title block spans the top with 20 units of inset on each side. Its height
            // follows its text through the ContentSizeFitter.
            if (_fresh)
            {
                _titleBlock.anchorMin = new Vector2(0, 1);
                _titleBlock.anchorMax = new Vector2(1, 1);
                _titleBlock.pivot = new Vector2(0.5f, 1);
                _titleBlock.anchoredPosition = new Vector2(0, -6);
                _titleBlock.sizeDelta = new Vector2(-40, 0);
                VerticalLayoutGroup vg = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                vg.spacing = 2f;
                vg.childAlignment = TextAnchor.UpperCenter;
                vg.childControlWidth = vg.childControlHeight = true;
                vg.childForceExpandWidth = true;
                vg.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, Hex("ffd6e2", 1f), FontStyles.Bold, TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
            _tagLine = Txt(_titleBlock, "", 20, Hex("8ce99a", 1f), FontStyles.Bold, TextAlignmentOptions.Top, "Tag");
            if (_fresh) _resultLine.lineSpacing = _tagLine.lineSpacing = 10f;
            _resultLine.gameObject.SetActive(false);
            _tagLine.gameObject.SetActive(false);

            // প্রতিক্রিয়া
            RectTransform flash = UiRect("Flash", _mid, true);
            // The flash hangs from the top centre, 10 units below topReserve, and sizes itself to
            // its text on both axes. With wrapping off, longer messages make it wider instead of
            // taller.
            bool ffresh = _fresh;
            Image fbg = Get<Image>(flash.gameObject);
            if (ffresh)
            {
                flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1);
                flash.pivot = new Vector2(0.5f, 1);
                flash.anchoredPosition = new Vector2(0, -topReserve - 10);
                fbg.sprite = Round;
                fbg.type = Image.Type.Sliced;
                fbg.pixelsPerUnitMultiplier = 2.2857144f;
                fbg.color = Hex("0a0e1e", 0.9f);
                fbg.raycastTarget = false;
                VerticalLayoutGroup fv = Get<VerticalLayoutGroup>(flash.gameObject);
                fv.padding = new RectOffset(22, 22, 12, 14);
                fv.childAlignment = TextAnchor.MiddleCenter;
                fv.childControlWidth = fv.childControlHeight = true;
                fv.childForceExpandWidth = fv.childForceExpandHeight = false;
                ContentSizeFitter fcs = Get<ContentSizeFitter>(flash.gameObject);
                fcs.horizontalFit = fcs.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flash, CAccent, 14f);
            _flash = Txt(flash, "", 22, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            if (ffresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            flash.gameObject.SetActive(false);

            // নিচের টিপ
            RectTransform tip = UiRect("Tip", _mid, true);
            // The tip spans the bottom 48 units up with 24 units of inset on each side. Its height
            // grows with its text.
            bool tfresh = _fresh;
            Image tbg = Get<Image>(tip.gameObject);
            if (tfresh)
            {
                tip.anchorMin = new Vector2(0f, 0f);
                tip.anchorMax = new Vector2(1f, 0f);
                tip.pivot = new Vector2(0.5f, 0f);
                tip.anchoredPosition = new Vector2(0f, 48f);
                tip.sizeDelta = new Vector2(-48f, 0f);
                tbg.sprite = Round;
                tbg.type = Image.Type.Sliced;
                tbg.pixelsPerUnitMultiplier = 2.6666667f;
                tbg.color = Hex("0d1b3e", 0.72f);
                tbg.raycastTarget = false;
                VerticalLayoutGroup tv = Get<VerticalLayoutGroup>(tip.gameObject);
                tv.padding = new RectOffset(16, 16, 10, 12);
                tv.childControlWidth = tv.childControlHeight = true;
                tv.childForceExpandWidth = true;
                tv.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tip.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(tip, Hex("4dabf7", 0.45f), 12f);
            _tip = Txt(tip, "", 18, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (tfresh) _tip.lineSpacing = 14f;
            tip.gameObject.SetActive(false);

            // The hint is a 30-unit strip 14 units above the bottom. Its font is replaced only
            // when banglaFont is assigned.
            RectTransform hintRect = UiRect("Hint", _mid, true);
            bool hfresh = _fresh;
            _hint = Get<TextMeshProUGUI>(hintRect.gameObject);
            if (hfresh)
            {
                hintRect.anchorMin = new Vector2(0, 0);
                hintRect.anchorMax = new Vector2(1, 0);
                hintRect.pivot = new Vector2(0.5f, 0);
                hintRect.anchoredPosition = new Vector2(0, 14);
                hintRect.sizeDelta = new Vector2(0, 30);
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17;
                _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center;
                _hint.raycastTarget = false;
            }
        }
    }
}
