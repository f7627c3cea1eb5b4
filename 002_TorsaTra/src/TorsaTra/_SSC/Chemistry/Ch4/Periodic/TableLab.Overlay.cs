/*
 * Builds the lab's screen furniture and drives its messages: a left input panel, a right
 * information panel, and an overlay on _mid holding the title, result popup, tip card, action bar
 * and hint line, plus shared card-styling helpers. Every builder applies anchors, sprites and
 * layout settings only when _fresh is set; otherwise the values already on the object are left as
 * they are. The result popup and the tip card sit in the same caption slot: ShowResult hides the
 * tip and starts the _resultT timer, while HideResult clears the timer before calling ShowTip so
 * the last stored tip text comes back. Action buttons are created hidden through ActionButton,
 * collected in _actions, and revealed a set at a time by ShowActions, while ShowModeUI switches
 * the per-mode controls, panes and tabs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        // -------------------------------------------------------- build
        private void BuildInput(RectTransform safe)
        {
            // The panel is pinned to the left edge at full height and leftPanelWidth wide, with
            // its pivot on the left so the width grows inward from that edge.
            var inputPanel = UiRect("Input Panel", safe, true);
            bool fresh = _fresh;
            var inputImg = Get<Image>(inputPanel.gameObject);
            if (fresh)
            {
                inputPanel.anchorMin = new Vector2(0,0);  inputPanel.anchorMax = new Vector2(0,1);  inputPanel.pivot = new Vector2(0,0.5f);
                inputPanel.sizeDelta = new Vector2(leftPanelWidth, 0);  inputPanel.anchoredPosition = Vector2.zero;
                inputImg.sprite = Round; inputImg.type = Image.Type.Sliced; inputImg.pixelsPerUnitMultiplier = 2f;
                inputImg.color = CStage; Depth(inputImg, 0);
            }
            Ch3.Ch3Layout.PlacePanel(inputPanel, 60f);    // slide the panel in from the left
            StrokeChild(inputPanel, Fade(CRim, 1.5f), 16);

            // Everything inside scrolls on its own, so the panel keeps its height even when a change inflates the layout.
            var list = MakeScroll(inputPanel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);

            var badge = UiRect("Badge", list, true);
            var bImg = Get<Image>(badge.gameObject);
            if (fresh)
            {
                bImg.sprite = Round; bImg.type = Image.Type.Sliced; bImg.pixelsPerUnitMultiplier = 3.2f;
                bImg.color = new Color(1,1,1,0.06f); bImg.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(badge.gameObject);
                hl.padding = new RectOffset(12, 12, 6, 6); hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = true; hl.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40;
            }
            // The badge text starts empty; _badge keeps the reference so other code can fill it in
            // later.
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            Rule(list, new Color(1,1,1,0.1f), 1f);

            // Must run after the badge and rule so the controls appear beneath them in the
            // scrolling list.
            BuildControls(list);
        }

        private void BuildSide(RectTransform safe)
        {
            // Information panel along the right edge.
            var rightSideMat = UiRect("Information Panel", safe, true);
            bool fresh = _fresh;
            var right = Get<Image>(rightSideMat.gameObject);
            if (fresh)
            {
                // Mirror of the input panel: anchored and pivoted on the right edge,
                // rightPanelWidth wide, full height.
                rightSideMat.anchorMin = new Vector2(1,0);  rightSideMat.anchorMax = new Vector2(1,1);  rightSideMat.pivot = new Vector2(1,0.5f);
                rightSideMat.sizeDelta = new Vector2(rightPanelWidth, 0);  rightSideMat.anchoredPosition = Vector2.zero;
                right.sprite = Round; right.type = Image.Type.Sliced; right.pixelsPerUnitMultiplier = 2f;
                right.color = CStage; Depth(right, 0);
            }
            Ch3.Ch3Layout.PlacePanel(rightSideMat, -50f);
            StrokeChild(rightSideMat, Fade(CRim, 1.5f), 16);

            var col = MakeScroll(rightSideMat, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(col);
        }

        private void BuildOverlay()
        {
            // ---- Title / Results: a centred title block plus one result line directly beneath it.
            _titleBlock = UiRect("Title Block", _mid, true);
            if (_fresh)
            {
                _titleBlock.anchorMin = new Vector2(0,1);  _titleBlock.anchorMax = new Vector2(1,1);  _titleBlock.pivot = new Vector2(0.5f,1);
                _titleBlock.anchoredPosition = new Vector2(0,-6);  _titleBlock.sizeDelta = new Vector2(-40f, 0);
                var vl = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                vl.spacing = 2;  vl.childAlignment = TextAnchor.UpperCenter;
                vl.childControlWidth = vl.childControlHeight = true; vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold, TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
            if (_fresh) _resultLine.lineSpacing = 10f;
            // Stays hidden until result text is shown on it.
            _resultLine.gameObject.SetActive(false);

            // ---- Flash (kept for compatibility — main messages now go through ShowResult)
            var flash = UiRect("Flash", _mid, true);
            bool fl = _fresh;
            var fImg = Get<Image>(flash.gameObject);
            if (fl)
            {
                flash.anchorMin = flash.anchorMax = new Vector2(0.5f,1);  flash.pivot = new Vector2(0.5f,1);
                // Hangs 10 px below the band reserved by topReserve at the top of the mat.
                flash.anchoredPosition = new Vector2(0,-topReserve - 10f);
                // 320/140 equals 32/14, so the sprite's ~32 px corner renders at the same 14 px
                // radius as the stroke added below (see Card).
                fImg.sprite = Round; fImg.type = Image.Type.Sliced; fImg.pixelsPerUnitMultiplier = 320f / 140f;
                fImg.color = Hex("0a0b1c", 0.9f); fImg.raycastTarget = false;
                var fv = Get<VerticalLayoutGroup>(flash.gameObject);
                fv.padding = new RectOffset(22, 22, 12, 14);  fv.childAlignment = TextAnchor.MiddleCenter;
                fv.childControlWidth = fv.childControlHeight = true; fv.childForceExpandWidth = fv.childForceExpandHeight = false;
                var frt = Get<ContentSizeFitter>(flash.gameObject);
                frt.horizontalFit = frt.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flash, CAccent, 14f);
            _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            if (fl) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            flash.gameObject.SetActive(false);

            // ---- Result popup
            _resultBox = UiRect("Result Popup", _mid, true);
            bool pl = _fresh;
            _resultBg = Get<Image>(_resultBox.gameObject);
            _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
            if (pl)
            {
                _resultBox.anchorMin = new Vector2(0.08f,0);  _resultBox.anchorMax = new Vector2(0.92f,0);  _resultBox.pivot = new Vector2(0.5f,0);
                // Spans 8% to 92% of the width and sits at CaptionY, the same slot the tip card
                // uses, which is why the two are kept mutually exclusive.
                _resultBox.anchoredPosition = new Vector2(0, CaptionY);  _resultBox.sizeDelta = Vector2.zero;
                _resultBg.sprite = Round; _resultBg.type = Image.Type.Sliced; _resultBg.pixelsPerUnitMultiplier = 320f / 140f;
                _resultBg.color = Hex("0a0b1c", 0.92f); _resultBg.raycastTarget = false;
                // A zero-alpha group that still blocked raycasts would swallow clicks, so both
                // raycast blocking and interactivity are turned off.
                _resultGroup.blocksRaycasts = false;  _resultGroup.interactable = false;     // shown only briefly; never blocks interaction
                var pv = Get<VerticalLayoutGroup>(_resultBox.gameObject);
                pv.padding = new RectOffset(22, 22, 14, 16);
                pv.childControlWidth = pv.childControlHeight = true; pv.childForceExpandWidth = true; pv.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_resultBox.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _resultStroke = StrokeChild(_resultBox, CAccent, 14f);
            LowerCaption(_resultBox);                                     // a leftover slot at y 172 drops to the caption line
            _result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
            if (pl) _result.lineSpacing = 12f;
            // Starts hidden; ShowResult turns it on.
            _resultBox.gameObject.SetActive(false);

            // ---- Action buttons at the foot of the mat, left to right
            _actionBar = UiRect("Action Bar", _mid, true);
            if (_fresh)
            {
                // Anchored at bottom centre with zero width; the horizontal ContentSizeFitter
                // widens the tray to the preferred width of whatever buttons are active, so hiding
                // buttons shrinks it.
                _actionBar.anchorMin = new Vector2(0.5f,0);  _actionBar.anchorMax = new Vector2(0.5f,0);  _actionBar.pivot = new Vector2(0.5f,0);
                _actionBar.anchoredPosition = new Vector2(0,38);  _actionBar.sizeDelta = new Vector2(0, 74);   // bottom inset from the safe area + height of the button row
                var abImg = Get<Image>(_actionBar.gameObject);
                abImg.sprite = Round; abImg.type = Image.Type.Sliced; abImg.pixelsPerUnitMultiplier = 1.6f;
                abImg.color = CStage; abImg.raycastTarget = true;                     // a solid tray for the buttons
                Depth(abImg, 0);
                Get<ContentSizeFitter>(_actionBar.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                var abh = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
                abh.padding = new RectOffset(10,10,8,8); abh.spacing = 12f; abh.childAlignment = TextAnchor.MiddleCenter;
                abh.childControlWidth = abh.childControlHeight = true; abh.childForceExpandWidth = abh.childForceExpandHeight = false;
            }
            StrokeChild(_actionBar, CRim, 20f);

            // ---- Hint / Tip: a lighter card hugging the lower edge.
            var tipImg = UiRect("Tip", _mid, true);
            bool tl = _fresh;
            var tImg = Get<Image>(tipImg.gameObject);
            if (tl)
            {
                tipImg.anchorMin = new Vector2(0,0);  tipImg.anchorMax = new Vector2(1,0);  tipImg.pivot = new Vector2(0.5f,0);
                // Full width less 24 px per side, bottom-anchored at CaptionY like the result
                // popup.
                tipImg.anchoredPosition = new Vector2(0, CaptionY);  tipImg.sizeDelta = new Vector2(-48f, 0);
                tImg.sprite = Round; tImg.type = Image.Type.Sliced; tImg.pixelsPerUnitMultiplier = 320f/120f;
                tImg.color = Hex("11162d", 0.94f); tImg.raycastTarget = false;
                var tipV = Get<VerticalLayoutGroup>(tipImg.gameObject);
                tipV.padding = new RectOffset(16,16,10,12);
                tipV.childControlWidth = tipV.childControlHeight = true; tipV.childForceExpandWidth = true; tipV.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tipImg.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                Depth(tImg, 1);
            }
            StrokeChild(tipImg, CRim, 12f);
            LowerCaption(tipImg);
            _tip = Txt(tipImg, "", 19f, CInk, FontStyles.Normal, TextAlignmentOptions.Top, "Text");
            if (tl) _tip.lineSpacing = 14f;
            // Hidden until ShowTip receives non-empty text while no result is running.
            tipImg.gameObject.SetActive(false);

            // ---- Hint
            var hintRt = UiRect("Hint", _mid, true);
            bool hl2 = _fresh;
            _hint = Get<TextMeshProUGUI>(hintRt.gameObject);
            if (hl2)
            {
                hintRt.anchorMin = new Vector2(0,0);  hintRt.anchorMax = new Vector2(1,0);  hintRt.pivot = new Vector2(0.5f,0);
                hintRt.anchoredPosition = new Vector2(0,14);  hintRt.sizeDelta = new Vector2(0,30);   // bottom edge, beneath the action bar
                // Without an assigned banglaFont the text component keeps whatever font it already
                // has.
                if (banglaFont != null) _hint.font = banglaFont;
                _hint.fontSize = 17f; _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center; _hint.raycastTarget = false;
            }
        }

        // --------------------------------------------------------- flash notice / result / action bar
        private void ShowFlash(string title, string sub, float time)
        {
            // The brief callout card is gone; this just hides it.
            HideFlash();
        }

        private void HideFlash()
        {
            // Clearing the timer together with the card keeps the flash from counting as still
            // running.
            _flashT = 0;
            // The text sits inside the Flash rect, so its parent is the card that gets hidden.
            if (_flash != null) _flash.transform.parent.gameObject.SetActive(false);
        }

        // A timed pop-up for the main message.
        //   tone: 0 = neutral (accent), 1 = good (emerald), 2 = attention (red)
        private void ShowResult(string s, int tone)
        {
            // Nothing has been built yet, so there is nothing to show.
            if (_resultBox == null) return;
            // Empty or null text closes the popup instead of showing an empty card.
            if (string.IsNullOrEmpty(s)) { HideResult(); return; }

            Color accent;          // accent for the border
            switch (tone)
            {
                case 1:  accent = CGood; break;
                case 2:  accent = CBad;  break;
                default: accent = CAccent; break;
            }
            if (_resultStroke != null) _resultStroke.color = accent;
            // Tone 2 gets a dark red tint, tone 1 a dark green, and any other value, including 0
            // or an out-of-range number, the neutral navy also used when the popup is built.
            if (_resultBg != null) _resultBg.color = tone == 2 ? Hex("2a1418", 0.94f)
                                                  : tone == 1 ? Hex("10261b", 0.94f) : Hex("0a0b1c", 0.92f);

            SetText(_result, s);
            // While _resultT is above zero, ShowTip keeps the tip card hidden.
            _resultT = resultSeconds;

            // Read before activation so the pop can tell whether a result was already on screen.
            bool wasOn = _resultBox.gameObject.activeSelf;
            _resultBox.gameObject.SetActive(true);
            // Only the card is hidden; _tipText is kept, so HideResult can restore the same tip.
            if (_tip != null) _tip.transform.parent.gameObject.SetActive(false);    // make way for the result

            if (!Application.isPlaying)
            {
                // Outside play mode no tweens run, so the box is snapped to its final scale and
                // opacity.
                _resultBox.localScale = Vector3.one;
                if (_resultGroup != null) _resultGroup.alpha = 1f;
                return;
            }
            // Restart the pop every time a new message arrives. A result already on screen gets a small punch.
            _resultBox.DOKill();
            if (_resultGroup != null) _resultGroup.DOKill();
            if (wasOn)
            {
                _resultBox.localScale = Vector3.one;
                // Reset to scale 1 first so the 6% punch starts from rest rather than from a
                // half-finished scale.
                _resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
                if (_resultGroup != null) _resultGroup.alpha = 1f;
            }
            else
            {
                // A fresh popup grows from 60% to full size with an overshoot while fading in over
                // 0.25 s.
                _resultBox.localScale = Vector3.one * 0.6f;
                _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
                if (_resultGroup != null) { _resultGroup.alpha = 0f; _resultGroup.DOFade(1f, 0.25f); }
            }
        }

        // Fade the result pop-up out and bring the hints back
        private void HideResult()
        {
            // Reset first so the ShowTip calls below see no running result and can show the tip
            // again.
            _resultT = 0f;
            if (_resultBox == null) return;
            _resultBox.DOKill();
            if (_resultGroup != null) _resultGroup.DOKill();
            // With no tweens outside play mode, or nothing currently visible, the popup is hidden
            // at once and the tip restored.
            if (!Application.isPlaying || !_resultBox.gameObject.activeSelf)
            {
                _resultBox.gameObject.SetActive(false);
                ShowTip(_tipText);
                return;
            }
            // The local copy is what the delayed callback checks, so the callback does not depend
            // on the _resultBox field.
            var box = _resultBox;
            box.DOScale(0.9f, 0.2f).SetEase(Ease.InBack);
            if (_resultGroup != null) _resultGroup.DOFade(0f, 0.2f);
            // The 0.2 s delay matches the shrink and fade. SetTarget ties the call to the box, so
            // the next ShowResult can cancel it with DOKill.
            DOVirtual.DelayedCall(0.2f, () =>
            {
                if (box != null) box.gameObject.SetActive(false);
                ShowTip(_tipText);
            }).SetTarget(box);
        }

        // Action button (white rounded button) from a label and a callback; starts hidden
        private Pill ActionButton(string text, UnityEngine.Events.UnityAction onClick)
        {
            // Created as a child of _actionBar, so buttons line up in the bar's horizontal layout
            // in creation order.
            var p = MakePill(_actionBar, text, 1, onClick, 21f);
            SizeButton(p, -1f, 58f);
            SetPillOn(p, false);
            // The game object is deactivated as well, so the bar's fitter leaves the button out of
            // its width.
            if (p.button != null) p.button.gameObject.SetActive(false);     // not shown until needed
            // Registration here is what lets ShowActions manage the button.
            _actions.Add(p);
            return p;
        }

        // Show only the listed actions
        private void ShowActions(params Pill[] list)
        {
            // Every registered action is checked, so a call with no arguments hides them all; for
            // example, ShowActions(a, c) leaves a and c visible and hides b.
            foreach (var p in _actions)
            {
                if (p != null && p.button != null)
                    p.button.gameObject.SetActive(System.Array.IndexOf(list, p) >= 0);
            }
        }

        // A caption left at the old y of 172 is moved down to the caption line.
        private static void LowerCaption(RectTransform rt)
        {
            // Uses an approximate match because the stored y is a float; any other y, or a null
            // rect, is left untouched.
            if (rt == null || !Mathf.Approximately(rt.anchoredPosition.y, 172f)) return;
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, CaptionY);
        }

        // Enhanced hints/panel
        private void ShowTip(string s)
        {
            // Stored even when the tip card is missing or a result is showing, so HideResult can
            // bring this text back later.
            _tipText = s;
            if (_tip == null) return;
            // Shown only when there is text and no result timer is running; for example, with
            // _resultT at 1.5 the text is saved but the card stays hidden.
            bool show = !string.IsNullOrEmpty(s) && _resultT <= 0f;
            // The hint card shares this slot with the result popup — only one may occupy it at a time.
            _tip.transform.parent.gameObject.SetActive(show);
            if (show) SetText(_tip, s);
        }

        private void ShowModeUI(int m)
        {
            // Nine modes are assumed: _ctrlRoots and _panes are indexed 0 to 8 directly, while
            // _tabCards may be shorter and is bounds-checked. For m = 3, only index 3 of each is
            // active and its tab is marked on.
            for (int i = 0; i < 9; i++)
            {
                if (_ctrlRoots[i] != null) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i] != null) _panes[i].SetActive(i == m);
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // A normalized position of 1 is the top, so each mode change opens the information
            // panel from its start.
            if (_sideScroll != null) _sideScroll.verticalNormalizedPosition = 1f;
            // Only mode 1 turns this on; every other mode passes false.
            PxShow(m == 1);
        }

        // ------------------------------------------------------- misc ui helpers
        private void Depth(Image img, int kind)    // kind: 0 = raised tile, 1 = card/panel, 2 = resting trough bed
        {
            if (img == null) return;
            var gradient = Get<AtomicGradient>(img.gameObject);
            // Kind 2 gets an even 0.3/0.3 shade, kind 0 a 0.1/0.45 shade, and any other kind falls
            // to the card values 0.14/0.34.
            gradient.topLight = kind == 2 ? 0.3f : kind == 0 ? 0.1f : 0.14f;
            gradient.bottomDark = kind == 2 ? 0.3f : kind == 0 ? 0.45f : 0.34f;

            // Checking for an existing Shadow keeps repeated calls on the same image from stacking
            // extra shadows.
            if (img.GetComponent<Shadow>() == null)
            {
                var sh = img.gameObject.AddComponent<Shadow>();                 // the piece's own drop shadow
                sh.effectColor = CDrop;
                sh.effectDistance = kind == 2 ? new Vector2(0, -2) : new Vector2(0, -3);
                // Raised pieces get a second, wider, fainter shadow: 10 px down for tiles and 7 px
                // for cards.
                if (kind != 2)
                {
                    var amb = img.gameObject.AddComponent<Shadow>();            // ambient lift
                    amb.effectColor = Fade(CDrop, 0.45f);
                    amb.effectDistance = kind == 0 ? new Vector2(0, -10) : new Vector2(0, -7);
                }
            }

            if (kind == 2) return;                                   // troughs stay unframed

            // A crisp beveled rim.
            var bevel = UiRect("Bevel", img.rectTransform, true);
            var bImg = Get<Image>(bevel.gameObject);
            // The rim's sprite, size and layout settings are applied only on a fresh build;
            // otherwise the existing Bevel keeps its setup.
            if (!_fresh) return;
            Stretch(bevel, 0, 0, 0, 0);
            // Ignoring layout keeps the rim from taking a slot in the parent's layout group while
            // it still stretches over the whole image.
            Get<LayoutElement>(bevel.gameObject).ignoreLayout = true;      // overlay: never a layout slot
            // The multiplier copies the parent image's so the rim's corners match the card's
            // corners.
            bImg.sprite = Bevel; bImg.type = Image.Type.Sliced; bImg.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            bImg.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
            bImg.raycastTarget = false;
            // As first sibling it draws before all other children, so the content renders over the
            // rim.
            bevel.SetSiblingIndex(0);                                  // keep it beneath the panel's content
        }

        // A rounded card with a vertical layout, depth shading and a white rim.
        private RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing)
        {
            var c = UiRect(objName, parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(c.gameObject);
            if (fresh)
            {
                // Worked example: radius 12 gives a multiplier of 32/12 ≈ 2.67, and radius 14
                // gives ≈ 2.29, the same as the 320/140 used for the popups.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 32f / radius;   // the slice's ~32px corner now renders at `radius`
                img.color = color;
                VLayout(c, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);                                               // raised card: drop + ambient shadow + bevel
            }
            // Added on every call, not only when fresh, with the same radius as the card's
            // corners.
            StrokeChild(c, CRim, radius);
            return c;
        }

        // Info side-panel card: a rounded dark-navy card with an optional in-card heading.
        private RectTransform InfoCard(Transform parent, string title)
        {
            // All info cards share the CPanelCard colour, 12 px corners, 14/14/12/14 padding and 8
            // px spacing.
            var inf = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
            // A null or empty title gives a card with no heading, so its first child is whatever
            // the caller adds next.
            if (!string.IsNullOrEmpty(title))              // an inner section heading
                Txt(inf, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return inf;
        }

        // Info-panel data card: a rounded card for one metric.
        private RectTransform InfoBlock(Transform parent, string objName)
        {
            // Same construction as InfoCard but with CInfoCard colour, slightly rounder 14 px
            // corners, more padding and no heading.
            return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);
        }

        private void Section(Transform parent, string title)
        {
            // 16px bold muted caption
            Txt(parent, title, 16f, Fade(CStageInk, 0.6f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }
    }
}
