using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
// ═══════════════════════════════════════════════════════════════════════════
//  BondingLab — UI
//
//  Screen overlay, control panel, parameter bar — and all of their small
//  building blocks. Nothing here holds chemistry state: every widget is an
//  output of the lessons, and every widget's only job is to report back when
//  the learner touches it.
//
//  Structure notes:
//   • Side tabs   — each of the five ways to bond is a slim selectable row.
//   • Info blocks — theory and status are short cards INSIDE the panel, not a
//                   wall of plain text under a heading.
//   • Actions     — one consistent pill treatment for every verb.
// ═══════════════════════════════════════════════════════════════════════════
public partial class BondingLab : MonoBehaviour
{
    // ---------------------------------------------------------------------
    //  Layered text panel: bubble + animated title/subtitle + a button.
    // ---------------------------------------------------------------------
    void BuildOverlay()
    {
        // Header block — the title, with the result line tucked beneath it so the
        // two read as one statement. Held at default alpha; the result colours it.
        _titleBlock = UiRect("Title Block", _mid, true);
        if (_fresh)
        {
            _titleBlock.anchorMin = new Vector2(0f, 1f);
            _titleBlock.anchorMax = new Vector2(1f, 1f);
            _titleBlock.pivot = new Vector2(0.5f, 1f);
            _titleBlock.anchoredPosition = new Vector2(0f, -6f);
            _titleBlock.sizeDelta = new Vector2(-40f, 0f);
            var vlg = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
            vlg.spacing = 2f;
            vlg.childAlignment = TextAnchor.UpperCenter;
            vlg.childControlWidth = vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;
            Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        _titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold,
            TextAlignmentOptions.Top, "Title");
        _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold,
            TextAlignmentOptions.Top, "Result");
        if (_fresh) _resultLine.lineSpacing = 10f;
        _resultLine.gameObject.SetActive(false);

        // Flash card — below the header, centred. One per process, announcing
        // whatever the lesson is doing. Never wraps to a second line.
        var fb = UiRect("Flash", _mid, true);
        var fc = Get<Image>(fb.gameObject);
        if (_fresh)
        {
            fb.anchorMin = fb.anchorMax = new Vector2(0.5f, 1f);
            fb.pivot = new Vector2(0.5f, 1f);
            fb.anchoredPosition = new Vector2(0f, -topReserve - 10f);
            fc.sprite = Round;
            fc.type = Image.Type.Sliced;
            fc.pixelsPerUnitMultiplier = 64f / 28f; // 2.2857144f
            fc.color = Hex("0a0e1e", 0.90f);
            fc.raycastTarget = false;
            var fl = Get<VerticalLayoutGroup>(fb.gameObject);
            fl.padding = new RectOffset(22, 22, 12, 14);
            fl.childAlignment = TextAnchor.MiddleCenter;
            fl.childControlWidth = fl.childControlHeight = true;
            fl.childForceExpandWidth = fl.childForceExpandHeight = false;
            var cf = Get<ContentSizeFitter>(fb.gameObject);
            cf.horizontalFit = cf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        StrokeChild(fb, CAccent, 14f);
        _flash = Txt(fb, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
        if (_fresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
        fb.gameObject.SetActive(false);

        // Result popup — the large moment at the end of a process: a heavier
        // type ramp above the action bar. The tip no longer fights it.
        _resultBox = UiRect("Result Popup", _mid, true);
        _resultBg = Get<Image>(_resultBox.gameObject);
        _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
        if (_fresh)
        {
            _resultBox.anchorMin = new Vector2(0.08f, 0f);
            _resultBox.anchorMax = new Vector2(0.92f, 0f);
            _resultBox.pivot = new Vector2(0.5f, 0f);
            _resultBox.anchoredPosition = new Vector2(0f, 172f);
            _resultBox.sizeDelta = Vector2.zero;
            _resultBg.sprite = Round;
            _resultBg.type = Image.Type.Sliced;
            _resultBg.pixelsPerUnitMultiplier = 64f / 28f; // 2.2857144f
            _resultBg.color = Hex("0a0e1e", 0.92f);
            _resultBg.raycastTarget = false;
            _resultGroup.blocksRaycasts = false;
            _resultGroup.interactable = false;
            var rl = Get<VerticalLayoutGroup>(_resultBox.gameObject);
            rl.padding = new RectOffset(22, 22, 14, 16);
            rl.childControlWidth = rl.childControlHeight = true;
            rl.childForceExpandWidth = true;
            rl.childForceExpandHeight = false;
            Get<ContentSizeFitter>(_resultBox.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        // The accent border is fetched each time so its colour can follow the tone.
        _resultStroke = StrokeChild(_resultBox, CAccent, 14f);
        _result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal,
            TextAlignmentOptions.Top, "Text");
        if (_fresh) _result.lineSpacing = 12f;
        _resultBox.gameObject.SetActive(false);

        // Action bar — centred along the screen's bottom edge. Centring is
        // correct for 1 button as much as 6.
        _actionBar = UiRect("Action Bar", _mid, true);
        if (_fresh)
        {
            _actionBar.anchorMin = _actionBar.anchorMax = new Vector2(0.5f, 0f);
            _actionBar.pivot = new Vector2(0.5f, 0f);
            _actionBar.anchoredPosition = new Vector2(0f, 38f);
            _actionBar.sizeDelta = new Vector2(0f, 74f);
            var img = Get<Image>(_actionBar.gameObject);
            img.sprite = Round;
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = 64f / 40f; // 1.6f
            img.color = CStage; // sits on the dark stage, not on the bright panel
            img.raycastTarget = true;
            Depth(img, 0);
            Get<ContentSizeFitter>(_actionBar.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            var h = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
            h.padding = new RectOffset(10, 10, 8, 8);
            h.spacing = 12f;
            h.childAlignment = TextAnchor.MiddleCenter;
            h.childControlWidth = h.childControlHeight = true;
            h.childForceExpandWidth = h.childForceExpandHeight = false;
        }
        StrokeChild(_actionBar, CRim, 20f);

        // Tip card — above the action bar, spanning the width. Holds the diagram
        // legend or a brief default hint. MUST stay on the dark stage: a pale
        // plate here would write white-on-white.
        var hb = UiRect("Tip", _mid, true);
        var hc = Get<Image>(hb.gameObject);
        if (_fresh)
        {
            hb.anchorMin = new Vector2(0f, 0f);
            hb.anchorMax = new Vector2(1f, 0f);
            hb.pivot = new Vector2(0.5f, 0f);
            hb.anchoredPosition = new Vector2(0f, 172f);
            hb.sizeDelta = new Vector2(-48f, 0f);
            hc.sprite = Round;
            hc.type = Image.Type.Sliced;
            hc.pixelsPerUnitMultiplier = 64f / 24f; // 2.6666667f
            hc.color = Hex("132554", 0.94f);
            hc.raycastTarget = false;
            var hl = Get<VerticalLayoutGroup>(hb.gameObject);
            hl.padding = new RectOffset(16, 16, 10, 12);
            hl.childControlWidth = hl.childControlHeight = true;
            hl.childForceExpandWidth = true;
            hl.childForceExpandHeight = false;
            Get<ContentSizeFitter>(hb.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            Depth(hc, 1);
        }
        StrokeChild(hb, CRim, 12f);
        _tip = Txt(hb, "", 19f, CInk, FontStyles.Normal,
            TextAlignmentOptions.Top, "Text");
        if (_fresh) _tip.lineSpacing = 14f;
        hb.gameObject.SetActive(false);

        // Key hint — the one line you are told to look at.
        var hintRect = UiRect("Hint", _mid, true);
        _hint = Get<TextMeshProUGUI>(hintRect.gameObject);
        if (_fresh)
        {
            hintRect.anchorMin = new Vector2(0f, 0f);
            hintRect.anchorMax = new Vector2(1f, 0f);
            hintRect.pivot = new Vector2(0.5f, 0f);
            hintRect.anchoredPosition = new Vector2(0f, 14f);
            hintRect.sizeDelta = new Vector2(0f, 30f);
            if (banglaFont) _hint.font = banglaFont;
            _hint.fontSize = 17f;
            _hint.color = Fade(CStageInk, 0.6f); // sits on dark
            _hint.alignment = TextAlignmentOptions.Center;
            _hint.raycastTarget = false;
        }
    }

    void ShowFlash(string title, string sub, float time)
    {
        // Milestone checkmarks and chapter stamps are no longer displayed.
        // The tip line already carries the same message as lesson text.
        HideFlash();
    }

    void HideFlash()
    {
        // The timer is zeroed first so a countdown elsewhere cannot reach zero and hide the card a
        // second time, even when the flash text was never built.
        _flashT = 0f;
        if (!_flash) return;
        // The card is the text's parent, so hiding that parent takes the background, border and
        // text together.
        _flash.transform.parent.gameObject.SetActive(false);
    }

    // ---------------------------------------------------------------------
    //  Result popup.
    //   tone: 0 neutral, 1 good, 2 bad.
    //   Colour is encoded twice — the accent rail and the panel fill.
    // ---------------------------------------------------------------------
    void ShowResult(string s, int tone)
    {
        // Before BuildOverlay has run there is nothing to show; the call is ignored rather than
        // throwing.
        if (!_resultBox) return;
        // A null or empty message is a request to close, so it runs the animated hide and never
        // leaves an empty box on screen.
        if (string.IsNullOrEmpty(s)) { HideResult(); return; }

        // Any tone other than 1 or 2, negative values included, falls back to the neutral accent.
        var c = tone == 1 ? CGood : tone == 2 ? CBad : CAccent;
        if (_resultStroke) _resultStroke.color = c;
        if (_resultBg)
            _resultBg.color = tone == 1 ? Hex("10261b", 0.94f)
                            : tone == 2 ? Hex("2a1418", 0.94f)
                            :             Hex("0a0e1e", 0.92f);
        SetText(_result, s);
        // Reloading the countdown on every call means a repeated result extends its time on screen
        // instead of stacking a second popup.
        _resultT = resultSeconds;

        // Activity is read before activating, because the entry animation depends on whether the
        // box was already visible.
        bool wasOn = _resultBox.gameObject.activeSelf;
        _resultBox.gameObject.SetActive(true);
        // The tip shares the same height above the action bar, so it is hidden here; ShowTip keeps
        // it hidden while _resultT is above zero.
        if (_tip) _tip.transform.parent.gameObject.SetActive(false);

        // Outside play mode no tween would run, so the box is set to its final scale and alpha at
        // once; otherwise it would stay at 0.6 scale and fully transparent.
        if (!Application.isPlaying) { _resultBox.localScale = Vector3.one; if (_resultGroup) _resultGroup.alpha = 1f; return; }

        // Stops any tweens already running on the box and its group, such as a hide still
        // underway, so the new animation starts from known values.
        DOTween.Kill(_resultBox);
        if (_resultGroup) DOTween.Kill(_resultGroup);
        if (wasOn)
        {
            // A retime of an already-open popup — settle it, don't re-pop.
            _resultBox.localScale = Vector3.one;
            _resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
            if (_resultGroup) _resultGroup.alpha = 1f;
            return;
        }
        // Entry: scale 0.6→1.0 with OutBack over ~0.45s, CanvasGroup fade
        // simultaneously.
        _resultBox.localScale = Vector3.one * 0.6f;
        _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
        if (_resultGroup)
        {
            _resultGroup.alpha = 0f;
            // The fade takes 0.25s, shorter than the 0.45s scale, so the text is fully visible
            // while OutBack is still overshooting.
            _resultGroup.DOFade(1f, 0.25f);
        }
    }

    void HideResult()
    {
        // The timer is zeroed before anything else so that the ShowTip calls below see no popup
        // and let the tip come back.
        _resultT = 0f;
        if (!_resultBox) return;
        // This kill also removes the delayed deactivation from a previous hide, because that call
        // is bound to the same box.
        DOTween.Kill(_resultBox);
        if (_resultGroup) DOTween.Kill(_resultGroup);
        // With no running tweens, or with the box already hidden, the hide happens at once and the
        // tip comes back immediately.
        if (!Application.isPlaying || !_resultBox.gameObject.activeSelf)
        {
            _resultBox.gameObject.SetActive(false);
            // _tipText is restored and not cleared, so the last tip returns once the popup is
            // gone.
            ShowTip(_tipText);
            return;
        }
        // Exit: scale 1→0.85 with InBack over ~0.2s, CanvasGroup fade
        // simultaneously; deactivate on complete via a target-bound delayed
        // call, then bring back the tip.
        var box = _resultBox;
        box.DOScale(0.85f, 0.2f).SetEase(Ease.InBack);
        if (_resultGroup) _resultGroup.DOFade(0f, 0.2f);
        // SetTarget(box) ties the delayed call to the box, so a ShowResult that arrives during the
        // 0.2s exit cancels it and the box is not switched off just after it reopened.
        DOVirtual.DelayedCall(0.2f, () => { if (box) box.gameObject.SetActive(false); ShowTip(_tipText); }).SetTarget(box);
    }

    // ---------------------------------------------------------------------
    //  Action bar
    //
    //  Processes offer the verbs they mean and the rest stay hidden. Every
    //  verb is the same pill — one height, one type ramp.
    // ---------------------------------------------------------------------
    BondingLab.Pill ActionButton(string text, UnityAction onClick)
    {
        // Every verb is built into the same action bar at one font size (21) and one height (58)
        // so the pills match; a width of -1 is passed to SizeButton.
        var p = MakePill(_actionBar, text, 1, onClick, 21f);
        SizeButton(p, -1f, 58f);
        SetPillOn(p, false);
        // New buttons start hidden, and only ShowActions makes them visible.
        if (p.button) p.button.gameObject.SetActive(false);
        // Registering the button in _actions is what lets ShowActions reach it later.
        _actions.Add(p);
        return p;
    }

    void ShowActions(params BondingLab.Pill[] list)
    {
        foreach (var a in _actions)
            if (a != null && a.button) a.button.gameObject.SetActive(Array.IndexOf(list, a) >= 0);
    }

    /// The tip line — hidden while a result popup is showing.
    void ShowTip(string s)
    {
        // The text is stored even while the tip is hidden, so HideResult can bring it back later.
        _tipText = s;
        if (!_tip) return;
        // The tip shows only when it has text and no result countdown is running; an empty string
        // hides it.
        bool on = !string.IsNullOrEmpty(s) && _resultT <= 0f;
        _tip.transform.parent.gameObject.SetActive(on);
        if (on) SetText(_tip, s);
    }

    void ShowModeUI(int m)
    {
        // The loop is fixed at five, the number of bonding modes. An m outside 0..4 hides every
        // control root and pane and deselects every tab.
        for (int i = 0; i < 5; i++)
        {
            if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
            if (_panes[i]) _panes[i].SetActive(i == m);
            // There may be fewer tab cards than modes, and the index is checked before use.
            if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
        }
        if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f; // reset on tab switch
    }

    // ---------------------------------------------------------------------
    //  Bits
    // ---------------------------------------------------------------------

    /// Give an element a light-falls-top / darkens-bottom sheen plus a
    /// drop-shadow under it, and (except for kind 2) a bevel child drawn
    /// behind its other children.
    void Depth(Image img, int kind = 1)
    {
        if (!img) return;
        var ag = Get<AtomicGradient>(img.gameObject);
        // Kind 0 is the heaviest bottom darkening at 0.45, kind 1 sits in the middle at 0.34, and
        // kind 2 is flat with 0.3 top and bottom.
        ag.topLight = kind == 2 ? 0.3f : kind == 0 ? 0.1f : 0.14f;
        ag.bottomDark = kind == 2 ? 0.3f : kind == 0 ? 0.45f : 0.34f;
        // The shadow anchors a panel onto the stage and separates a card from
        // the panel behind it: a tight dark one plus a wide faint one.
        if (!img.GetComponent<Shadow>())
        {
            var s = img.gameObject.AddComponent<Shadow>();
            s.effectColor = CDrop;
            s.effectDistance = kind == 2 ? new Vector2(0f, -2f) : new Vector2(0f, -3f);
            if (kind != 2)
            {
                var s2 = img.gameObject.AddComponent<Shadow>();
                s2.effectColor = Fade(CDrop, 0.45f);
                s2.effectDistance = kind == 0 ? new Vector2(0f, -10f) : new Vector2(0f, -7f);
            }
        }
        if (kind == 2) return;
        // The bevel child is looked up or created every call, but it is only configured when
        // _fresh is set.
        var bev = UiRect("Bevel", img.rectTransform, true);
        var bi = Get<Image>(bev.gameObject);
        if (!_fresh) return;
        Stretch(bev, 0f, 0f, 0f, 0f);
        Get<LayoutElement>(bev.gameObject).ignoreLayout = true;
        bi.sprite = Bevel;
        bi.type = Image.Type.Sliced;
        // The bevel copies the parent's slicing multiplier so its corners line up with the rounded
        // fill beneath it.
        bi.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
        bi.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
        bi.raycastTarget = false;
        // Sibling index 0 puts the bevel behind the element's other children, and ignoreLayout
        // keeps layout groups from giving it a slot.
        bev.SetSiblingIndex(0);
    }

    // ---- card widgets -------------------------------------------------
    // Panel → card → text: contrast is the whole hierarchy. A card is a
    // filled, sliced ROUNDED sprite with a hairline border.

    /// Surface that settles onto the panel: rounded sprite, hairline border,
    /// and the shared depth sheen.
    RectTransform Card(Transform parent, string objName, Color color, float radius,
                       RectOffset pad, float spacing)
    {
        var r = UiRect(objName, parent, true);
        var img = Get<Image>(r.gameObject);
        if (_fresh)
        {
            img.sprite = Round;
            img.type = Image.Type.Sliced;
            // The multiplier is 32 divided by the radius, so a radius of 12 gives 2.667 and a
            // radius of 14 gives 2.286. A radius of zero would divide by zero.
            img.pixelsPerUnitMultiplier = 32f / radius;
            img.color = color;
            // Cards read top-aligned: title first, hierarchy below.
            VLayout(r, spacing, pad).childAlignment = TextAnchor.UpperLeft;
            Depth(img, 1);
        }
        // The stroke is applied outside the _fresh block, so a rebuild still finds or updates the
        // border.
        StrokeChild(r, CRim, radius);
        return r;
    }

    /// A labelled panel card with a heading.
    RectTransform InfoCard(Transform parent, string title)
    {
        var s = Card(parent, "Info Card", CPanelCard, 12f,
                     new RectOffset(14, 14, 12, 14), 8f);
        if (!string.IsNullOrEmpty(title))
            Txt(s, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Heading");
        return s;
    }

    /// A full-height panel block — theory, instruction, status, results.
    RectTransform InfoBlock(Transform parent, string objName)
    {
        return Card(parent, objName, CInfoCard, 14f,
                    new RectOffset(16, 16, 14, 16), 9f);
    }

    /// A section heading inside the panel.
    void Section(Transform parent, string title)
    {
        Txt(parent, title, 16f, Fade(CStageInk, 0.55f), FontStyles.Bold,
            TextAlignmentOptions.TopLeft, "Heading");
    }

    // ---------------------------------------------------------------------
    //  Tab cards
    //
    //  The five ways to bond are five tabs: a slim card, a tag chip beside
    //  the title, a chevron on the right, and a glow on the selected one.
    // ---------------------------------------------------------------------
    BondingLab.TabCard MakeTabCard(Transform parent, string title, string tag,
                                   string sub, UnityAction onClick)
    {
        var rt = UiRect("Tab Card", parent, true);
        var img = Get<Image>(rt.gameObject);
        if (_fresh)
        {
            img.sprite = Round;
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = 64f / 28f; // 2.2857144f
            img.color = CardIdle;
            Depth(img, 1); // settles it onto the stage
        }
        // SELECTED ACCENT — drawn behind the content, ignored by the layout.
        var glow = UiRect("Glow", rt, true);
        var glowImg = Get<Image>(glow.gameObject);
        if (_fresh)
        {
            // The glow is inset 1 on each side so it stays inside the stroke instead of covering
            // it.
            Stretch(glow, 1f, 1f, 1f, 1f);
            Get<LayoutElement>(glow.gameObject).ignoreLayout = true;
            glowImg.sprite = CardGlow;
            glowImg.type = Image.Type.Simple;
            glowImg.color = CAccent;
            glowImg.raycastTarget = false;
        }
        var stroke = StrokeChild(rt, CRim, 14f);
        if (_fresh)
        {
            var row = Get<HorizontalLayoutGroup>(rt.gameObject);
            row.padding = new RectOffset(14, 12, 11, 12);
            row.spacing = 10f;
            row.childAlignment = TextAnchor.MiddleLeft;
            row.childControlWidth = row.childControlHeight = true;
            row.childForceExpandWidth = row.childForceExpandHeight = false;
        }

        var text = VBox(rt, 5f, "Text Column");
        if (_fresh) Flex(text.gameObject, 1f);
        var head = HBox(text, 8f, TextAnchor.MiddleLeft, "Head");
        var t = Txt(head, title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
        if (_fresh) t.textWrappingMode = TextWrappingModes.NoWrap;

        // Tag chip beside the title.
        var chip = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));

        var sd = Txt(text, sub, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");

        var chev = Txt(rt, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
        if (_fresh)
        {
            chev.textWrappingMode = TextWrappingModes.NoWrap;
            // A real declared width so the gap before it is a deliberate margin,
            // never whatever slack the label happened to leave.
            var cle = Get<LayoutElement>(chev.gameObject);
            // The chevron has a fixed width of 16 and no flexible width, so the flexible text
            // column takes all the spare space.
            cle.minWidth = cle.preferredWidth = 16f;
            cle.flexibleWidth = 0f;
        }

        var b = Get<Button>(rt.gameObject);
        if (_fresh)
        {
            b.targetGraphic = img;
            var setBtn = b.colors;
            // Colour values above 1 are allowed for the tint here; with the 1.4 multiplier,
            // hovering brightens the idle card fill.
            setBtn.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
            setBtn.pressedColor = new Color(0.85f, 0.85f, 0.90f);
            setBtn.colorMultiplier = 1.4f;
            setBtn.fadeDuration = 0.15f;
            b.colors = setBtn;
            // Navigation is turned off so keyboard or gamepad focus never leaves a tab highlighted
            // as if it were selected.
            b.navigation = new Navigation { mode = Navigation.Mode.None };
        }
        // The listener is added on every build, whether fresh or not, so each call adds one more
        // click handler.
        b.onClick.AddListener(onClick);
        Get<AtomicCardFX>(rt.gameObject); // hover pop + press

        var card = new BondingLab.TabCard
        {
            bg = img, stroke = stroke, glow = glowImg,
            tagBg = chip.GetComponent<Image>(), title = t,
            tag = chip.GetComponentInChildren<TextMeshProUGUI>(), sub = sd, chevron = chev,
        };
        // Each card starts deselected; ShowModeUI then marks the current mode's tab.
        SetTabOn(card, false);
        return card;
    }

    static void SetTabOn(BondingLab.TabCard c, bool on)
    {
        // A card with no background is treated as unbuilt, and none of its parts are recoloured.
        if (c == null || !c.bg) return;
        c.bg.color = on ? CardActive : CardIdle;
        if (c.stroke) c.stroke.color = on ? CAccent : CRim;
        if (c.glow) c.glow.enabled = on;
        if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
        if (c.tag) c.tag.color = on ? CAccent : CMuted;
        if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
        if (c.title) c.title.color = on ? Color.white : CInk;
    }
}
}
