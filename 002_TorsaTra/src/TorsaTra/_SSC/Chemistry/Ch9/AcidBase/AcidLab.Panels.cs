/*
 * Builds and animates the acid–base lab's screen-space interface. The layout is a 1920×1080-scaled
 * canvas holding a safe area, a left input panel, a right information panel, and a middle model
 * area. The model area carries the title, flash, result popup, action bar, tip card and hint. Each
 * builder gets its object through UiRect and applies sprites, colours and layout only inside a
 * branch gated on _fresh; otherwise it leaves existing values untouched. The result popup and tip
 * card sit at the same CaptionY spot. ShowResult hides the tip and arms _resultT; HideResult
 * clears that timer and restores the last text stored by ShowTip.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
public partial class AcidLab : MonoBehaviour
{
    /// <summary>
    /// Builds a rounded stroke sprite whose name depends on mult, so different stroke weights get
    /// separate sprites.
    /// </summary>
    Sprite StrokeSprite(float mult)
    {
        // The key keeps mult to hundredths, so 1.504 and 1.496 both round to 150 and share the
        // name "sprite_stroke_150".
        int key = Mathf.RoundToInt(mult * 100f);
        // The second RoundTexture argument is 1.5 × mult, capped at 12. For example, mult 1.5
        // gives 2.25, while mult 10 would give 15 and is held at 12.
        return PersistSprite("sprite_stroke_" + key, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
    }
    /// <summary>
    /// Builds an icon sprite for one id, painted in CInk at 96. Each id gets its own sprite name.
    /// </summary>
    Sprite IconSprite(int id)
    {
        return PersistSprite("sprite_icon_" + id, () => RadioactiveIcons.Paint(id, CInk, 96), 0f);
    }
    /// <summary>
    /// Creates the canvas and the nested rectangles that every other builder hangs off. It must run
    /// before anything that reads _uiRoot or _mid.
    /// </summary>
    void BuildUI()
    {
        var canvas = UiRect(UiName, transform, true);
        // The flag is copied right after UiRect, so canvas setup depends on that call and not on
        // later Get calls.
        bool fresh = _fresh;
        _uiRoot = canvas;
        var cv = Get<Canvas>(canvas.gameObject);
        var scaler = Get<CanvasScaler>(canvas.gameObject);
        Get<GraphicRaycaster>(canvas.gameObject);
        if (fresh)
        {
            cv.renderMode = RenderMode.ScreenSpaceOverlay;
            cv.sortingOrder = canvasSortingOrder;
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Layout values throughout the panels are in this 1920×1080 reference space. A match
            // of 0.5 weighs width and height equally when the screen aspect differs.
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;
        }
        var safe = UiRect("Safe Area", canvas, true);
        if (_fresh)
        {
            Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
        }
        _mid = UiRect("Model Area", safe, true);
        if (_fresh)
        {
            // The model area is inset on each side by that side panel's width plus panelGap, so it
            // fills the gap between the input and information panels.
            Stretch(_mid, leftPanelWidth + panelGap, 0, rightPanelWidth + panelGap, 0);
        }
        // BuildOverlay comes first because it parents everything to _mid, which is assigned just
        // above. The two side panels only need the safe area.
        BuildOverlay();
        BuildInput(safe);
        BuildSide(safe);
    }
    /// <summary>
    /// Builds the left panel as a scrolling column: a status badge, a thin separator rule, then the
    /// mode controls from BuildControls.
    /// </summary>
    void BuildInput(RectTransform safe)
    {
        var panel = UiRect("Input Panel", safe, true);
        bool fresh = _fresh;
        var pimg = Get<Image>(panel.gameObject);
        if (fresh)
        {
            // Anchors span the full height at the left edge with the pivot on that edge. Only the
            // width, leftPanelWidth, is set, and the panel hugs the left side of the safe area.
            panel.anchorMin = new Vector2(0f, 0f);
            panel.anchorMax = new Vector2(0f, 1f);
            panel.pivot = new Vector2(0f, 0.5f);
            panel.sizeDelta = new Vector2(leftPanelWidth, 0);
            panel.anchoredPosition = Vector2.zero;
            pimg.sprite = Round;
            pimg.type = Image.Type.Sliced;
            pimg.pixelsPerUnitMultiplier = 2f;
            pimg.color = CStage;
            Depth(pimg, 0);
        }
        Ch3Layout.PlacePanel(panel, 60f);
        StrokeChild(panel, Fade(CRim, 1.5f), 16f);

        // MakeScroll hands back the scroll content as the parent for every item below, and stores
        // the ScrollRect in _inputScroll.
        var content = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);

        var badge = UiRect("Badge", content, true);
        bool fb = _fresh;
        var bimg = Get<Image>(badge.gameObject);
        if (fb)
        {
            bimg.sprite = Round;
            bimg.type = Image.Type.Sliced;
            bimg.pixelsPerUnitMultiplier = 3.2f;
            // A 6%-white fill gives the badge a faint lighter strip on the panel colour.
            // raycastTarget is off, so it never catches clicks.
            bimg.color = new Color(1f, 1f, 1f, 0.06f);
            bimg.raycastTarget = false;
            var row = Get<HorizontalLayoutGroup>(badge.gameObject);
            row.padding = new RectOffset(12, 12, 6, 6);
            row.childAlignment = TextAnchor.MiddleLeft;
            row.childControlWidth = row.childControlHeight = true;
            row.childForceExpandWidth = true;
            row.childForceExpandHeight = false;
            var badgeLe = Get<LayoutElement>(badge.gameObject);
            badgeLe.minHeight = 40f;
        }
        // _badge is created empty and filled in elsewhere. It is made outside the fresh branch, so
        // the field is set on every build.
        _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");

        Rule(content, new Color(1f, 1f, 1f, 0.1f), 1f);
        BuildControls(content);
    }
    /// <summary>
    /// Mirror of BuildInput on the right edge. Its scroll content is filled by BuildInfo, and its
    /// ScrollRect kept in _sideScroll is reset to the top by ShowModeUI.
    /// </summary>
    void BuildSide(RectTransform safe)
    {
        var panel = UiRect("Information Panel", safe, true);
        bool fresh = _fresh;
        var img = Get<Image>(panel.gameObject);
        if (fresh)
        {
            panel.anchorMin = new Vector2(1f, 0f);
            panel.anchorMax = new Vector2(1f, 1f);
            panel.pivot = new Vector2(1f, 0.5f);
            panel.sizeDelta = new Vector2(rightPanelWidth, 0);
            panel.anchoredPosition = Vector2.zero;
            img.sprite = Round;
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = 2f;
            img.color = CStage;
            Depth(img, 0);
        }
        Ch3Layout.PlacePanel(panel, -50f);
        StrokeChild(panel, Fade(CRim, 1.5f), 16f);
        var content = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
        BuildInfo(content);
    }
    /// <summary>
    /// Lays out the floating parts of the model area. Every piece except the title block and hint
    /// starts hidden and is switched on by the Show methods.
    /// </summary>
    void BuildOverlay()
    {
        _titleBlock = UiRect("Title Block", _mid, true);
        bool fresh = _fresh;
        if (fresh)
        {
            _titleBlock.anchorMin = new Vector2(0f, 1f);
            _titleBlock.anchorMax = new Vector2(1f, 1f);
            _titleBlock.pivot = new Vector2(0.5f, 1f);
            _titleBlock.anchoredPosition = new Vector2(0f, -6f);
            // A width delta of -40 with full-width anchors leaves 20 px of margin on each side.
            // The height comes from the ContentSizeFitter below.
            _titleBlock.sizeDelta = new Vector2(-40f, 0f);
            var vl = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
            vl.spacing = 2f;
            vl.childAlignment = TextAnchor.UpperCenter;
            vl.childControlWidth = vl.childControlHeight = true;
            vl.childForceExpandWidth = true;
            vl.childForceExpandHeight = false;
            var csf = Get<ContentSizeFitter>(_titleBlock.gameObject);
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        _titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold, TextAlignmentOptions.Top, "Title");
        _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
        if (_fresh)
        {
            _resultLine.lineSpacing = 10f;
        }
        // The result line stays hidden after every build, whatever state it had before.
        _resultLine.gameObject.SetActive(false);

        var flash = UiRect("Flash", _mid, true);
        bool ff = _fresh;
        var fimg = Get<Image>(flash.gameObject);
        if (ff)
        {
            flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1f);
            flash.pivot = new Vector2(0.5f, 1f);
            // The flash card hangs 10 px below the topReserve band at the top of the model area.
            flash.anchoredPosition = new Vector2(0f, -topReserve - 10f);
            fimg.sprite = Round;
            fimg.type = Image.Type.Sliced;
            fimg.pixelsPerUnitMultiplier = 32f / 14f;
            fimg.color = Hex("0a0b1c", 0.9f);
            fimg.raycastTarget = false;
            var frow = Get<VerticalLayoutGroup>(flash.gameObject);
            frow.padding = new RectOffset(22, 22, 12, 14);
            frow.childAlignment = TextAnchor.MiddleCenter;
            frow.childControlWidth = frow.childControlHeight = true;
            frow.childForceExpandWidth = frow.childForceExpandHeight = false;
            var fcsf = Get<ContentSizeFitter>(flash.gameObject);
            // Fitting both axes makes the card grow around its single text line, because wrapping
            // is turned off below.
            fcsf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fcsf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        StrokeChild(flash, CAccent, 14f);
        _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
        if (ff)
        {
            _flash.textWrappingMode = TextWrappingModes.NoWrap;
        }
        // HideFlash finds this card as the parent of _flash, so _flash must stay a direct child.
        flash.gameObject.SetActive(false);

        // ── centred result popup ─────────────
        _resultBox = UiRect("Result Popup", _mid, true);
        bool rf = _fresh;
        _resultBg = Get<Image>(_resultBox.gameObject);
        _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
        if (rf)
        {
            // Anchors from 8% to 92% of the model width with a zero size delta make the popup span
            // that band. Its height comes from its text through the ContentSizeFitter.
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
            // The CanvasGroup lets clicks pass through the popup to the model and buttons behind
            // it.
            _resultGroup.blocksRaycasts = false;
            _resultGroup.interactable = false;
            var rrow = Get<VerticalLayoutGroup>(_resultBox.gameObject);
            rrow.padding = new RectOffset(22, 22, 14, 16);
            rrow.childControlWidth = rrow.childControlHeight = true;
            rrow.childForceExpandWidth = true;
            rrow.childForceExpandHeight = false;
            var rcsf = Get<ContentSizeFitter>(_resultBox.gameObject);
            rcsf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        _resultStroke = StrokeChild(_resultBox, CAccent, 14f);
        // LowerCaption runs outside the fresh branch, so an existing popup left at y 172 is moved
        // down to CaptionY too.
        LowerCaption(_resultBox);
        _result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
        if (rf)
        {
            _result.lineSpacing = 12f;
        }
        _resultBox.gameObject.SetActive(false);

        // ── bottom action pills ─────────────
        _actionBar = UiRect("Action Bar", _mid, true);
        bool af = _fresh;
        if (af)
        {
            // Anchored at bottom centre 38 px up, with a fixed height of 74. The width comes from
            // the horizontal fit, so the bar shrinks or grows with the pills ActionButton adds.
            _actionBar.anchorMin = new Vector2(0.5f, 0f);
            _actionBar.anchorMax = new Vector2(0.5f, 0f);
            _actionBar.pivot = new Vector2(0.5f, 0f);
            _actionBar.anchoredPosition = new Vector2(0f, 38f);
            _actionBar.sizeDelta = new Vector2(0f, 74f);
            var aimg = Get<Image>(_actionBar.gameObject);
            aimg.sprite = Round;
            aimg.type = Image.Type.Sliced;
            aimg.pixelsPerUnitMultiplier = 40f / 25f;
            aimg.color = CStage;
            aimg.raycastTarget = true;
            Depth(aimg, 0);
            var acsf = Get<ContentSizeFitter>(_actionBar.gameObject);
            acsf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            var arow = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
            arow.padding = new RectOffset(10, 10, 8, 8);
            arow.spacing = 12f;
            arow.childAlignment = TextAnchor.MiddleCenter;
            arow.childControlWidth = arow.childControlHeight = true;
            arow.childForceExpandWidth = false;
            arow.childForceExpandHeight = false;
        }
        StrokeChild(_actionBar, CRim, 20f);

        // ── tip caption card ───────────────────────────────────────────────
        var tip = UiRect("Tip", _mid, true);
        bool tf = _fresh;
        var timg = Get<Image>(tip.gameObject);
        if (tf)
        {
            tip.anchorMin = new Vector2(0f, 0f);
            tip.anchorMax = new Vector2(1f, 0f);
            tip.pivot = new Vector2(0.5f, 0f);
            // The tip card uses the same CaptionY as the result popup. ShowResult and ShowTip keep
            // only one of the two visible at a time.
            tip.anchoredPosition = new Vector2(0f, CaptionY);
            // A width delta of -48 leaves 24 px on each side of the full-width anchors.
            tip.sizeDelta = new Vector2(-48f, 0f);
            timg.sprite = Round;
            timg.type = Image.Type.Sliced;
            timg.pixelsPerUnitMultiplier = 80f / 30f;
            timg.color = Hex("11162d", 0.94f);
            timg.raycastTarget = false;
            var trow = Get<VerticalLayoutGroup>(tip.gameObject);
            trow.padding = new RectOffset(16, 16, 10, 12);
            trow.childControlWidth = trow.childControlHeight = true;
            trow.childForceExpandWidth = true;
            trow.childForceExpandHeight = false;
            var tcsf = Get<ContentSizeFitter>(tip.gameObject);
            tcsf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            Depth(timg, 1);
        }
        StrokeChild(tip, CRim, 12f);
        LowerCaption(tip);
        _tip = Txt(tip, "", 19f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
        if (tf)
        {
            _tip.lineSpacing = 14f;
        }
        tip.gameObject.SetActive(false);

        var hint = UiRect("Hint", _mid, true);
        bool hf = _fresh;
        // The hint is a bare text object with no card. Its font falls back to the TMP default when
        // banglaFont is not assigned.
        _hint = Get<TextMeshProUGUI>(hint.gameObject);
        if (hf)
        {
            hint.anchorMin = new Vector2(0f, 0f);
            hint.anchorMax = new Vector2(1f, 0f);
            hint.pivot = new Vector2(0.5f, 0f);
            hint.anchoredPosition = new Vector2(0f, 14f);
            hint.sizeDelta = new Vector2(0f, 30f);
            if (banglaFont)
            {
                _hint.font = banglaFont;
            }
            _hint.fontSize = 17f;
            _hint.color = Fade(CStageInk, 0.6f);
            _hint.alignment = TextAlignmentOptions.Center;
            _hint.raycastTarget = false;
        }
    }
    void ShowFlash(string title, string sub, float time)
    {
        HideFlash();
    }
    /// <summary>
    /// Zeroes the flash timer and deactivates the flash card, the parent of _flash, when that text
    /// exists.
    /// </summary>
    void HideFlash()
    {
        _flashT = 0;
        if (_flash)
        {
            _flash.transform.parent.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Shows text s in the result popup. Tone 2 gives a red stroke and dark red background, tone 1
    /// green, and any other value the neutral accent colour.
    /// </summary>
    void ShowResult(string s, int tone)
    {
        if (!_resultBox)
        {
            return;
        }
        // Null or empty text means hide, so callers can clear the popup through ShowResult itself.
        if (string.IsNullOrEmpty(s))
        {
            HideResult();
            return;
        }
        var accent = tone == 2 ? CBad : (tone == 1 ? CGood : CAccent);
        if (_resultStroke)
        {
            _resultStroke.color = accent;
        }
        if (_resultBg)
        {
            _resultBg.color = tone == 2 ? Hex("2a1418", 0.94f) : (tone == 1 ? Hex("10261b", 0.94f) : Hex("0a0b1c", 0.92f));
        }
        SetText(_result, s);
        // While _resultT is positive, ShowTip will not bring the tip card back.
        _resultT = resultSeconds;
        bool wasActive = _resultBox.gameObject.activeSelf;
        _resultBox.gameObject.SetActive(true);
        if (_tip)
        {
            _tip.transform.parent.gameObject.SetActive(false);
        }
        // Outside play mode no tweens run, so the popup snaps to full size and opacity.
        if (!Application.isPlaying)
        {
            _resultBox.localScale = Vector3.one;
            if (_resultGroup)
            {
                _resultGroup.alpha = 1f;
            }
            return;
        }
        // Running scale and fade tweens are killed first so new ones do not fight them. This also
        // stops the delayed deactivation HideResult attaches to the same box.
        _resultBox.DOKill();
        if (_resultGroup)
        {
            (_resultGroup).DOKill();
        }
        // A popup that was already showing only gets a 6% punch over 0.35 s to signal new text. A
        // hidden one pops in from 60% scale over 0.45 s while fading in over 0.25 s.
        if (wasActive)
        {
            _resultBox.localScale = Vector3.one;
            _resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
            if (_resultGroup)
            {
                (_resultGroup).alpha = 1f;
            }
        }
        else
        {
            _resultBox.localScale = Vector3.one * 0.6f;
            _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
            if (_resultGroup)
            {
                (_resultGroup).alpha = 0f;
                (_resultGroup).DOFade(1f, 0.25f);
            }
        }
    }
    /// <summary>
    /// Clears the result timer first, so the ShowTip calls below pass their _resultT &lt;= 0 check
    /// and bring back the last tip text.
    /// </summary>
    void HideResult()
    {
        _resultT = 0;
        if (!_resultBox)
        {
            return;
        }
        _resultBox.DOKill();
        if (_resultGroup)
        {
            (_resultGroup).DOKill();
        }
        // In edit mode, or when the popup is already inactive, it is hidden at once with no
        // animation.
        if (!Application.isPlaying || !_resultBox.gameObject.activeSelf)
        {
            _resultBox.gameObject.SetActive(false);
            ShowTip(_tipText);
            return;
        }
        var box = _resultBox;
        // Shrinks to 85% and fades out over 0.2 s. Deactivation waits for a delayed call of the
        // same length.
        box.DOScale(0.85f, 0.2f).SetEase(Ease.InBack);
        if (_resultGroup)
        {
            (_resultGroup).DOFade(0f, 0.2f);
        }
        // The callback checks box again because the object may have been destroyed during the 0.2
        // s. SetTarget(box) lets a later DOKill on the box cancel this call if ShowResult reopens
        // the popup first.
        DOVirtual.DelayedCall(0.2f, () =>
        {
            if (box)
            {
                box.gameObject.SetActive(false);
            }
            ShowTip(_tipText);
        }).SetTarget(box);
    }
    /// <summary>
    /// Adds a pill to the action bar. The pill starts in its off state and hidden, and is
    /// registered in _actions so ShowActions can switch it on later.
    /// </summary>
    AcidLab.Pill ActionButton(string text, UnityAction onClick)
    {
        var p = MakePill(_actionBar, text, 1, onClick, 21f);
        // A height of 58 fits inside the bar's 74 px height minus its 8 px top and bottom padding.
        SizeButton(p, -1f, 58f);
        SetPillOn(p, false);
        if (p.button)
        {
            p.button.gameObject.SetActive(false);
        }
        _actions.Add(p);
        return p;
    }
    /// <summary>
    /// Shows exactly the listed pills among those made by ActionButton and hides the others.
    /// Calling it with no arguments hides every action.
    /// </summary>
    void ShowActions(params AcidLab.Pill[] list)
    {
        foreach (var p in _actions)
        {
            if (p != null && p.button)
            {
                p.button.gameObject.SetActive(Array.IndexOf(list, p) >= 0);
            }
        }
    }
    /// <summary>
    /// Lifts an old bottom-anchored caption off the control bar, keeping user tweaks.
    /// </summary>
    static void LowerCaption(RectTransform rt)
    {
        // Only a y of exactly 172, within float tolerance, is moved to CaptionY. For example, a
        // card at y 150 is left where it is, and so is a null rect.
        if (!rt || !Mathf.Approximately(rt.anchoredPosition.y, 172))
        {
            return;
        }
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, CaptionY);
    }
    /// <summary>
    /// Stores the text even when the tip object is missing or the card stays hidden, so HideResult
    /// can restore it later.
    /// </summary>
    void ShowTip(string s)
    {
        _tipText = s;
        if (!_tip)
        {
            return;
        }
        // The card shows only for non-empty text while no result is on screen. An empty string
        // hides it.
        bool on = !string.IsNullOrEmpty(s) && _resultT <= 0;
        _tip.transform.parent.gameObject.SetActive(on);
        if (on)
        {
            SetText(_tip, s);
        }
    }
    /// <summary>
    /// Switches among the six modes, 0 to 5, by activating only the control root, pane and tab
    /// whose index equals m. Any m outside that range hides them all.
    /// </summary>
    void ShowModeUI(int m)
    {
        for (int i = 0; i < 6; i++)
        {
            if (_ctrlRoots[i])
            {
                _ctrlRoots[i].SetActive(i == m);
            }
            if (_panes[i])
            {
                _panes[i].SetActive(i == m);
            }
            // _tabCards may hold fewer than six entries, so tabs beyond its count are skipped.
            if (i < _tabCards.Count)
            {
                SetTabOn(_tabCards[i], i == m);
            }
        }
        // Fresh model → fresh page: never open a scrolled-down guide.
        if (_sideScroll)
        {
            // 1 is the top position of a vertical ScrollRect.
            _sideScroll.verticalNormalizedPosition = 1;
        }
    }
    /// <summary>
    /// Adds a gradient, drop shadows and a bevel child to an image. Kind 0 is used for panels and
    /// bars, kind 1 for cards and the tip, and kind 2 gets a flatter, evenly lit look with no
    /// bevel.
    /// </summary>
    void Depth(Image img, int kind)
    {
        if (!img)
        {
            return;
        }
        var gradient = Get<AtomicGradient>(img.gameObject);
        // Kind 0 gets top 0.10 and bottom 0.45, the strongest darkening. Kind 1 gets 0.14 and
        // 0.34, and kind 2 gets 0.30 at both ends.
        gradient.topLight = kind == 2 ? 0.30f : (kind == 0 ? 0.10f : 0.14f);
        gradient.bottomDark = kind == 2 ? 0.30f : (kind == 0 ? 0.45f : 0.34f);
        // Shadows are added only when none is present, so building again does not stack extra
        // shadow components.
        if (!img.GetComponent<Shadow>())
        {
            var ds = img.gameObject.AddComponent<Shadow>();
            ds.effectColor = CDrop;
            ds.effectDistance = kind == 2 ? new Vector2(0, -2) : new Vector2(0, -3);
            if (kind != 2)
            {
                // Kinds 0 and 1 add a second, softer shadow at 45% of CDrop, dropped 10 px for
                // kind 0 or 7 px for kind 1.
                var ds2 = img.gameObject.AddComponent<Shadow>();
                ds2.effectColor = Fade(CDrop, 0.45f);
                ds2.effectDistance = kind == 0 ? new Vector2(0, -10) : new Vector2(0, -7);
            }
        }
        if (kind == 2)
        {
            return;
        }
        var bev = UiRect("Bevel", img.rectTransform, true);
        var bimg = Get<Image>(bev.gameObject);
        // An existing bevel keeps its settings. Only a newly created one is configured below.
        if (!_fresh)
        {
            return;
        }
        Stretch(bev, 0, 0, 0, 0);
        // ignoreLayout keeps the parent's layout group from treating the bevel as a row or column
        // item, so it can fill the whole image.
        Get<LayoutElement>(bev.gameObject).ignoreLayout = true;
        bimg.sprite = Bevel;
        bimg.type = Image.Type.Sliced;
        // Copying the parent's multiplier makes the bevel's sliced corners match the parent's
        // rounded corners.
        bimg.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
        bimg.color = kind == 0 ? new Color(1f, 1f, 1f, 0.80f) : Color.white;
        bimg.raycastTarget = false;
        // Moving it to the first sibling slot draws the bevel under every other child of the
        // image.
        bev.SetSiblingIndex(0);
    }
    /// <summary>
    /// Makes a rounded card that stacks its children top-left with the given padding and spacing,
    /// and gives it kind 1 depth and a rim stroke.
    /// </summary>
    RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing)
    {
        var card = UiRect(objName, parent, true);
        bool fresh = _fresh;
        var img = Get<Image>(card.gameObject);
        if (fresh)
        {
            img.sprite = Round;
            img.type = Image.Type.Sliced;
            // The 32 / radius multiplier means a larger radius gives larger corners. For example,
            // radius 12 gives about 2.67 and radius 16 gives 2.
            img.pixelsPerUnitMultiplier = 32f / radius;
            img.color = color;
            var vl = VLayout(card, spacing, pad);
            vl.childAlignment = TextAnchor.UpperLeft;
            Depth(img, 1);
        }
        StrokeChild(card, CRim, radius);
        return card;
    }
    RectTransform InfoCard(Transform parent, string title)
    {
        var card = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
        // With a null or empty title the card is built with no heading.
        if (!string.IsNullOrEmpty(title))
        {
            Txt(card, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }
        return card;
    }
    /// <summary>
    /// A larger-padded card in CInfoCard with radius 14, for main content blocks, compared with the
    /// smaller InfoCard.
    /// </summary>
    RectTransform InfoBlock(Transform parent, string objName)
    {
        return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);
    }
    /// <summary>
    /// Small section heading above a block.
    /// </summary>
    void Section(Transform parent, string title)
    {
        // Same style as the InfoCard heading but slightly fainter, at 62% instead of 65%.
        Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
    }
}
}
