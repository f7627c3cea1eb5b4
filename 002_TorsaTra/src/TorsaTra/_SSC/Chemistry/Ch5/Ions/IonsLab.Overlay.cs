/*
 * Builds and drives the lab's on-screen overlay: a right-hand information panel, a title block, a
 * flash toast, a verdict card, an action bar, a tip card and a hint line, plus shared builders for
 * cards, depth effects and mode tabs. Every builder asks UiRect for a named child and applies
 * anchors, sprites and layout groups only while _fresh is set. Calls outside that guard, such as
 * strokes, text and listeners, run on every build. The verdict card and the tip sit in the same
 * spot near the bottom. ShowResult hides the tip, HideResult brings it back from _tipText, and
 * ShowTip stays hidden while _resultT is above zero. ShowActions and ShowModeUI switch per-mode
 * buttons, panes and tabs on and off.
 */
using System;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    public partial class IonsLab : MonoBehaviour
    {
        /// <summary>
        /// Builds the full-height information panel on the right edge of the safe area and hands
        /// its scroll viewport to BuildInfo.
        /// </summary>
        private void BuildSide(RectTransform safe)
        {
            RectTransform side = UiRect("Information Panel", safe);
            // _fresh is read once so every one-time style step in this method checks the same
            // value.
            bool fresh = _fresh;
            Image img = Get<Image>(side.gameObject);
            if (fresh)
            {
                // Both anchors sit at x = 1 and span y from 0 to 1, with a zero height delta, so
                // the panel fills the safe area's height and is rightPanelWidth wide from the
                // right edge.
                side.anchorMin = new Vector2(1f, 0f); side.anchorMax = new Vector2(1f, 1f);
                side.pivot = new Vector2(1f, 0.5f); side.sizeDelta = new Vector2(rightPanelWidth, 0f);
                side.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage; Depth(img, 0);
            }
            // normalize placement even on a reopen where the cached tree already exists (resolution / DPI can change)
            Ch3.Ch3Layout.PlacePanel(side, -50f);
            StrokeChild(side, Fade(CRim, 1.5f), 16f);
            // MakeScroll returns the ScrollRect through _sideScroll, which ShowModeUI scrolls back
            // to the top on every mode change. BuildInfo fills the viewport it returns.
            RectTransform viewport = MakeScroll(side, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(viewport);
        }

        /// <summary>
        /// Creates the overlay elements under _mid. Each element's fresh-only block sets its
        /// layout, and its text and stroke are fetched on every call.
        /// </summary>
        private void BuildOverlay()
        {
            _titleBlock = UiRect("Title Block", _mid);
            if (_fresh)
            {
                _titleBlock.anchorMin = new Vector2(0f, 1f); _titleBlock.anchorMax = new Vector2(1f, 1f);
                _titleBlock.pivot = new Vector2(0.5f, 1f); _titleBlock.anchoredPosition = new Vector2(0f, -6f);
                // The anchors stretch across the width, so a -40 width delta leaves a 20-unit gap
                // on each side.
                _titleBlock.sizeDelta = new Vector2(-40f, 0f);
                VerticalLayoutGroup tv = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                tv.spacing = 2f; tv.childAlignment = TextAnchor.UpperCenter; tv.childControlWidth = tv.childControlHeight = true;
                tv.childForceExpandWidth = true; tv.childForceExpandHeight = false;
                // The vertical fitter makes the block as tall as its visible lines, so it grows
                // when the result line is turned on.
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold, TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
            if (_fresh) _resultLine.lineSpacing = 10f;
            // The result line starts hidden, so the title block holds only the title at first.
            _resultLine.gameObject.SetActive(false);

            // ---------- Transient Flash — toasts / warnings; fixed near the top of the view ----------
            RectTransform flash = UiRect("Flash", _mid);
            bool freshFlash = _fresh;
            Image flashImg = Get<Image>(flash.gameObject);
            if (freshFlash)
            {
                flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1f); flash.pivot = new Vector2(0.5f, 1f);
                // With topReserve = 80, for example, the toast's top edge sits 90 units below the
                // top of _mid.
                flash.anchoredPosition = new Vector2(0f, -topReserve - 10f);
                // The multiplier follows the 32 / radius pattern that Card uses, and it matches
                // the 14 passed to StrokeChild below, so the fill and the stroke corners line up.
                flashImg.sprite = Round; flashImg.type = Image.Type.Sliced; flashImg.pixelsPerUnitMultiplier = 32f / 14f;
                flashImg.color = Hex("0a0e1e", 0.9f); flashImg.raycastTarget = false;
                VerticalLayoutGroup fv = Get<VerticalLayoutGroup>(flash.gameObject);
                fv.padding = new RectOffset(22, 22, 12, 14); fv.childAlignment = TextAnchor.MiddleCenter;
                fv.childControlWidth = fv.childControlHeight = true; fv.childForceExpandWidth = fv.childForceExpandHeight = false;
                // Both fits use the preferred size, so the toast wraps its text. Together with
                // NoWrap below, its width grows with the message on a single line.
                ContentSizeFitter ff = Get<ContentSizeFitter>(flash.gameObject); ff.horizontalFit = ff.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flash, CAccent, 14f);
            _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            if (freshFlash) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            // HideFlash reaches this same object through _flash.transform.parent.
            flash.gameObject.SetActive(false);

            // ---------- Result Popup — the verdict card, centred near the bottom ----------
            _resultBox = UiRect("Result Popup", _mid);
            bool freshRes = _fresh;
            _resultBg = Get<Image>(_resultBox.gameObject); _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
            if (freshRes)
            {
                // The horizontal anchors span 84% of _mid's width. The card sits 126 units above
                // the bottom, which is the same height as the tip card.
                _resultBox.anchorMin = new Vector2(0.08f, 0f); _resultBox.anchorMax = new Vector2(0.92f, 0f);
                _resultBox.pivot = new Vector2(0.5f, 0f); _resultBox.anchoredPosition = new Vector2(0f, 126f);
                _resultBox.sizeDelta = Vector2.zero; // height from the content
                _resultBg.sprite = Round; _resultBg.type = Image.Type.Sliced; _resultBg.pixelsPerUnitMultiplier = 32f / 14f;
                _resultBg.color = Hex("0a0e1e", 0.92f); _resultBg.raycastTarget = false;
                // The card neither takes clicks nor blocks them, so input still reaches the action
                // bar and the stage behind it.
                _resultGroup.blocksRaycasts = false; _resultGroup.interactable = false;
                VerticalLayoutGroup rv = Get<VerticalLayoutGroup>(_resultBox.gameObject);
                rv.padding = new RectOffset(22, 22, 14, 16); rv.childControlWidth = rv.childControlHeight = true;
                rv.childForceExpandWidth = true; rv.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_resultBox.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            // The stroke is kept so ShowResult can recolour it for each tone.
            _resultStroke = StrokeChild(_resultBox, CAccent, 14f);
            _result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
            if (freshRes) _result.lineSpacing = 12f;
            _resultBox.gameObject.SetActive(false);

            // ---------- Action Bar — per-mode buttons ----------
            _actionBar = UiRect("Action Bar", _mid);
            if (_fresh)
            {
                _actionBar.anchorMin = _actionBar.anchorMax = new Vector2(0.5f, 0f); _actionBar.pivot = new Vector2(0.5f, 0f);
                // Both anchors are at the bottom centre. The width comes from the horizontal
                // fitter, which sizes the bar to its buttons, and the height is a fixed 74.
                _actionBar.anchoredPosition = new Vector2(0f, 38f); _actionBar.sizeDelta = new Vector2(0f, 74f);
                Image ba = Get<Image>(_actionBar.gameObject);
                ba.sprite = Round; ba.type = Image.Type.Sliced; ba.pixelsPerUnitMultiplier = 32f / 20f;
                ba.color = CStage;
                // The bar takes raycasts, so clicks on the gaps between buttons stop here.
                ba.raycastTarget = true;
                Depth(ba, 0); // the floating action panel: raised card
                ContentSizeFitter bf = Get<ContentSizeFitter>(_actionBar.gameObject); bf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                HorizontalLayoutGroup bh = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
                bh.padding = new RectOffset(10, 10, 8, 8); bh.spacing = 12f; bh.childAlignment = TextAnchor.MiddleCenter;
                bh.childControlWidth = bh.childControlHeight = true; bh.childForceExpandWidth = bh.childForceExpandHeight = false;
            }
            StrokeChild(_actionBar, CRim, 20f);

            // ---------- Tip — a floating instruction card near the bottom of the canvas ----------
            RectTransform tipBg = UiRect("Tip", _mid);
            bool freshTip = _fresh;
            Image tipImg = Get<Image>(tipBg.gameObject);
            if (freshTip)
            {
                tipBg.anchorMin = new Vector2(0f, 0f); tipBg.anchorMax = new Vector2(1f, 0f);
                tipBg.pivot = new Vector2(0.5f, 0f); tipBg.anchoredPosition = new Vector2(0f, 126f);
                // The anchors stretch across the width, so a -48 width delta leaves 24 units on
                // each side.
                tipBg.sizeDelta = new Vector2(-48f, 0f); // height from the content; no scroll
                tipImg.sprite = Round; tipImg.type = Image.Type.Sliced; tipImg.pixelsPerUnitMultiplier = 32f / 12f;
                tipImg.color = Hex("132554", 0.94f); tipImg.raycastTarget = false;
                VerticalLayoutGroup tv2 = Get<VerticalLayoutGroup>(tipBg.gameObject);
                tv2.padding = new RectOffset(16, 16, 10, 12); tv2.childControlWidth = tv2.childControlHeight = true;
                tv2.childForceExpandWidth = true; tv2.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tipBg.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                Depth(tipImg, 1);
            }
            StrokeChild(tipBg, CRim, 12f);
            _tip = Txt(tipBg, "", 19f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
            if (freshTip) _tip.lineSpacing = 14f;
            tipBg.gameObject.SetActive(false);

            // ---------- Hint — a line along the bottom of the view ----------
            RectTransform hintRt = UiRect("Hint", _mid);
            bool freshHint = _fresh;
            // The hint is a bare TextMeshProUGUI on its own rect, with no card behind it.
            _hint = Get<TextMeshProUGUI>(hintRt.gameObject);
            if (freshHint)
            {
                hintRt.anchorMin = new Vector2(0f, 0f); hintRt.anchorMax = new Vector2(1f, 0f);
                hintRt.pivot = new Vector2(0.5f, 0f); hintRt.anchoredPosition = new Vector2(0f, 14f);
                hintRt.sizeDelta = new Vector2(0f, 30f);
                // The font is replaced only when banglaFont is assigned. Otherwise TextMeshPro's
                // default font stays.
                if (banglaFont != null) _hint.font = banglaFont;
                _hint.fontSize = 17f; _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center; _hint.raycastTarget = false;
            }
        }

        private void ShowFlash(string title, string sub, float time)
        {
            HideFlash();
        }

        private void HideFlash()
        {
            // _flashT is cleared before the toast's parent card is turned off.
            _flashT = 0f; if (_flash) _flash.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>Shows the verdict in the tall verdict card above the bottom bar (the tip defers to it).</summary>
        private void ShowResult(string s, int tone)
        {
            // Before the overlay is built, calls do nothing.
            if (!_resultBox) return;
            // An empty or null verdict is treated as a request to hide the card.
            if (string.IsNullOrEmpty(s)) { HideResult(); return; }
            // Tone 1 uses CGood, tone 2 uses CBad, and any other value uses CAccent. The
            // background below uses the same three-way choice.
            Color col = tone == 1 ? CGood : (tone == 2 ? CBad : CAccent);
            if (_resultStroke) _resultStroke.color = col;
            if (_resultBg) _resultBg.color = tone == 1 ? Hex("10261b", 0.94f) : (tone == 2 ? Hex("2a1418", 0.94f) : Hex("0a0e1e", 0.92f));
            SetText(_result, s);
            // While _resultT is above zero, ShowTip keeps the tip hidden.
            _resultT = resultSeconds;
            // The animation depends on whether the card was already showing before this call.
            bool wasShown = _resultBox.gameObject.activeSelf;
            _resultBox.gameObject.SetActive(true);
            if (_tip) _tip.transform.parent.gameObject.SetActive(false); // the eye lands on the result, not the tip
            // Outside play mode no tweens run, so the card snaps to full scale and full alpha.
            if (!Application.isPlaying) { _resultBox.localScale = Vector3.one; if (_resultGroup) _resultGroup.alpha = 1f; }
            else
            {
                // Running tweens on the card and its group are stopped first. This includes
                // HideResult's delayed deactivation, which is targeted at the box, so it cannot
                // turn off a card that has just been shown again.
                DOTween.Kill(_resultBox); if (_resultGroup) DOTween.Kill(_resultGroup);
                // A card that is already visible gets a short punch at full scale. A new card
                // grows from 0.6 with an OutBack ease and fades in over 0.25 s.
                if (wasShown) { _resultBox.localScale = Vector3.one; _resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f); if (_resultGroup) _resultGroup.alpha = 1f; }
                else { _resultBox.localScale = Vector3.one * 0.6f; _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack); if (_resultGroup) { _resultGroup.alpha = 0f; _resultGroup.DOFade(1f, 0.25f); } }
            }
        }

        private void HideResult()
        {
            // _resultT is cleared first so the ShowTip calls below are allowed to show the tip.
            _resultT = 0f; if (!_resultBox) return;
            DOTween.Kill(_resultBox); if (_resultGroup) DOTween.Kill(_resultGroup);
            // Outside play mode, or when the card is already inactive, it is turned off at once
            // and the last tip is restored.
            if (!Application.isPlaying || !_resultBox.gameObject.activeSelf) { _resultBox.gameObject.SetActive(false); ShowTip(_tipText); return; }
            RectTransform box = _resultBox;
            box.DOScale(0.85f, 0.2f).SetEase(Ease.InBack);
            if (_resultGroup) _resultGroup.DOFade(0f, 0.2f);
            // The delay matches the 0.2 s shrink and fade. SetTarget(box) ties the call to the
            // box, so DOTween.Kill on the box cancels it.
            DOVirtual.DelayedCall(0.2f, () => { if (box) box.gameObject.SetActive(false); ShowTip(_tipText); }).SetTarget(box);
        }

        private Pill ActionButton(string text, UnityEngine.Events.UnityAction onClick)
        {
            // The pill is parented to _actionBar and given a height of 58. The bar's horizontal
            // fitter then widens to fit it.
            Pill p = MakePill(_actionBar, text, 0, onClick, 21f); SizeButton(p, -1f, 58f);
            Depth(p.fill, 1);
            SetPillOn(p, true); // the bar buttons share one "on" look
            // Every new button starts hidden, and ShowActions decides which ones appear.
            if (p.button) p.button.gameObject.SetActive(false); // per-mode visibility handled in ShowActions
            // Registering the pill in _actions is what lets ShowActions switch it on and off
            // later.
            _actions.Add(p); return p;
        }

        /// <summary>
        /// Shows only the listed pills among the registered ones. An empty list hides them all, and
        /// null entries or entries without a button are skipped.
        /// </summary>
        private void ShowActions(params Pill[] list)
        {
            foreach (Pill d in _actions)
            {
                if (d == null || d.button == null) continue;
                d.button.gameObject.SetActive(System.Array.IndexOf(list, d) >= 0);
            }
        }

        private void ShowTip(string s)
        {
            // The text is stored even when the tip is missing or held back, so HideResult can show
            // it again later.
            _tipText = s; if (!_tip) return;
            // The tip appears only when it has text and no verdict countdown is running.
            bool show = !string.IsNullOrEmpty(s) && _resultT <= 0f;
            _tip.transform.parent.gameObject.SetActive(show);
            if (show) SetText(_tip, s);
        }

        /// <summary>
        /// Turns on the control root, pane and tab highlight for mode m, and turns off those of
        /// every other mode below TabCount.
        /// </summary>
        private void ShowModeUI(int m)
        {
            for (int i = 0; i < TabCount; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                // _tabCards can be shorter than TabCount, so indexes beyond it are skipped.
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // A normalized position of 1 is the top of a ScrollRect, so every mode opens with its
            // information scrolled to the start.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Puts depth on a component: kind 0 = raised, 2 = sunken (a well), anything else = flat panel.
        /// Sets the gradient's top light and bottom dark, adds drop shadows (skipped when the component
        /// already has one, so a rebuild does not stack more), and for non-sunken kinds a bevel child.
        /// </summary>
        private void Depth(Image img, int kind)
        {
            if (img == null) return;
            AtomicGradient gr = Get<AtomicGradient>(img.gameObject);
            // For example, kind 0 gives 0.1 and 0.45, kind 2 gives 0.3 and 0.3, and kind 1 gives
            // 0.14 and 0.34.
            gr.topLight = kind == 2 ? 0.3f : (kind == 0 ? 0.1f : 0.14f);
            gr.bottomDark = kind == 2 ? 0.3f : (kind == 0 ? 0.45f : 0.34f);
            // An existing Shadow means the effects were added on an earlier build.
            bool freshRim = !img.GetComponent<Shadow>();
            if (freshRim)
            {
                Shadow d = img.gameObject.AddComponent<Shadow>(); d.effectColor = CDrop; d.effectDistance = kind == 2 ? new Vector2(0f, -2f) : new Vector2(0f, -3f);
                if (kind != 2)
                {
                    // A second, fainter shadow set further down: 10 units for raised and 7 for
                    // flat.
                    Shadow d2 = img.gameObject.AddComponent<Shadow>(); d2.effectColor = Fade(CDrop, 0.45f); d2.effectDistance = kind == 0 ? new Vector2(0f, -10f) : new Vector2(0f, -7f); // a soft contact shadow
                }
            }
            if (kind == 2) return; // a well gets no bevel
            // The bevel child is fetched even on a rebuild, but it is styled only on the first
            // one.
            RectTransform bev = UiRect("Bevel", img.rectTransform);
            Image bv = Get<Image>(bev.gameObject);
            if (!_fresh) return; // child exists from the first build
            // ignoreLayout keeps the parent's layout group from placing the bevel, so it stays
            // stretched over the whole image.
            Stretch(bev, 0f, 0f, 0f, 0f); Get<LayoutElement>(bev.gameObject).ignoreLayout = true;
            bv.sprite = Bevel; bv.type = Image.Type.Sliced; bv.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            bv.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
            bv.raycastTarget = false;
            // As the first child, the bevel draws just above its parent image and beneath the
            // image's other children.
            bev.SetSiblingIndex(0);
        }

        /// <summary>
        /// Makes a rounded, flat-depth card with a vertical layout and a rim stroke of the given
        /// radius.
        /// </summary>
        private RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing = 8f)
        {
            RectTransform card = UiRect(objName, parent);
            bool fresh = _fresh;
            Image img = Get<Image>(card.gameObject);
            if (fresh)
            {
                // The multiplier is 32 / radius. For example, radius 12 gives about 2.67, and the
                // stroke below uses the same radius.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                VLayout(card, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1); // flat panel depth
            }
            StrokeChild(card, CRim, radius);
            return card;
        }

        /// <summary>An information card with an optional heading.</summary>
        private RectTransform InfoCard(Transform parent, string title)
        {
            // A panel-coloured card with radius 12, padding of 14/14/12/14 and spacing 8.
            RectTransform card = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
            // The heading is added only for a non-empty title. An empty one gives a card with no
            // heading.
            if (!string.IsNullOrEmpty(title)) Txt(card, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return card;
        }

        /// <summary>The sub-card inside a parent card; no title.</summary>
        private RectTransform InfoBlock(Transform parent, string objName)
        {
            // An inner card that uses CInfoCard and a radius of 14, with slightly wider padding
            // and spacing than InfoCard.
            return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);
        }

        /// <summary>A section heading.</summary>
        private void Section(Transform parent, string title)
        {
            // Matches InfoCard's heading size and style, with a slightly lower alpha.
            Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }

        /// <summary>The mode-menu card: a title with a small tag over a subtitle, and a chevron on the right.</summary>
        private TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityEngine.Events.UnityAction onClick)
        {
            // Builds one mode tab from a background, a glow, a stroke, a text column and a
            // chevron, and returns their handles as a TabCard.
            RectTransform tab = UiRect("Tab Card", parent);
            bool freshT = _fresh;
            Image bg = Get<Image>(tab.gameObject);
            if (freshT)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 14f;
                bg.color = CardIdle;
                Depth(bg, 1);
            }
            RectTransform glowRt = UiRect("Glow", tab); // a soft glow inside the card
            bool freshGl = _fresh;
            Image glow = Get<Image>(glowRt.gameObject);
            if (freshGl)
            {
                // The glow is inset by 1 on every side and ignored by the layout, so it fills the
                // card without taking a layout slot.
                Stretch(glowRt, 1f, 1f, 1f, 1f); Get<LayoutElement>(glowRt.gameObject).ignoreLayout = true;
                glow.sprite = CardGlow; glow.type = Image.Type.Simple; glow.color = CAccent;
                glow.raycastTarget = false;
            }
            // The stroke is kept in the TabCard so the tab's on and off state can restyle it.
            Image stroke = StrokeChild(tab, CRim, 14f);
            if (freshT)
            {
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(tab.gameObject);
                h.padding = new RectOffset(14, 12, 11, 12); h.spacing = 10f; h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            RectTransform texts = VBox(tab, 5f, "Text Column"); // header row (title + small tag) over the subtitle
            // A flexible width of 1 lets the text column take the spare width, while the chevron
            // stays fixed at 16.
            if (_fresh) Flex(texts.gameObject, 1f);
            RectTransform head = HBox(texts, 8f, TextAnchor.MiddleLeft, "Head");
            TextMeshProUGUI t = Txt(head, title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) t.textWrappingMode = TextWrappingModes.NoWrap;
            RectTransform tagRt = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f)); // small tag pill
            TextMeshProUGUI su = Txt(texts, sub, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");
            TextMeshProUGUI ch = Txt(tab, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                ch.textWrappingMode = TextWrappingModes.NoWrap;
                LayoutElement cle = Get<LayoutElement>(ch.gameObject); cle.minWidth = cle.preferredWidth = 16f; cle.flexibleWidth = 0f;
            }
            Button b = Get<Button>(tab.gameObject);
            // Tints above 1 brighten the background on hover, scaled further by the 1.4 colour
            // multiplier. Navigation is turned off so keyboard or gamepad focus never lands on the
            // tab.
            if (freshT) { b.targetGraphic = bg; ColorBlock cb = b.colors; cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f); cb.pressedColor = new Color(0.85f, 0.85f, 0.9f); cb.colorMultiplier = 1.4f; cb.fadeDuration = 0.15f; b.colors = cb; b.navigation = new Navigation { mode = Navigation.Mode.None }; }
            b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(tab.gameObject); // the same card treatment as the Atomic intro
            // The tag's background is the Image on the tag rect, and its text is the first
            // TextMeshProUGUI beneath it.
            TabCard tc = new TabCard { bg = bg, stroke = stroke, glow = glow, tagBg = tagRt.GetComponent<Image>(), title = t, tag = tagRt.GetComponentInChildren<TextMeshProUGUI>(), sub = su, chevron = ch };
            // Every tab starts in the off look. ShowModeUI later switches on the tab for the
            // active mode.
            SetTabOn(tc, false);
            return tc;
        }
    }
}
