/*
 * Builds the electrolysis lab's screen UI: a left input panel, a right information panel, and the
 * overlay pieces floating over the 3D area (title block, flash, result popup, action bar, tip and
 * hint). Each builder obtains its object through UiRect and Get and applies anchors, sprites and
 * layout only when the _fresh flag read right after UiRect is set, so a rebuild over existing
 * objects leaves their settings alone while text references are re-bound every time. At runtime,
 * ShowResult and ShowTip share one caption slot, coordinated through _resultT and the remembered
 * _tipText, and HideResult hands the slot back to the tip. ShowActions and ShowModeUI choose which
 * buttons, control roots and panes are active, and Depth and Card give plates a shared gradient,
 * shadow and sheen treatment.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        /// <summary>
        /// Left column: a full-height plate whose scroll body holds a status badge, a divider and
        /// the mode controls.
        /// </summary>
        void BuildInput(RectTransform safe)
        {
            var input = UiRect("Input Panel", safe);
            float wInput = leftPanelWidth;
            // Kept in a local so the checks below still describe this panel rather than whatever
            // later builder calls leave in _fresh.
            var fresh = _fresh;
            var inputImg = Get<Image>(input.gameObject);
            if (fresh)
            {
                // Pinned to the left edge and stretched to full height, with the width taken from
                // leftPanelWidth and the pivot on the left edge so that width grows inward.
                input.anchorMin = new Vector2(0f, 0f);
                input.anchorMax = new Vector2(0f, 1f);
                input.pivot = new Vector2(0f, 0.5f);
                input.sizeDelta = new Vector2(wInput, 0f);
                input.anchoredPosition = Vector2.zero;
                inputImg.sprite = Round;
                inputImg.type = Image.Type.Sliced;
                // The multiplier follows the 32/radius rule used in Card: 32 / 16 = 2, which
                // matches the 16-pixel rim stroked below.
                inputImg.pixelsPerUnitMultiplier = 2f;
                inputImg.color = CStage;
                Depth(inputImg, 0);
            }
            Ch3Layout.PlacePanel(input, 60f);
            StrokeChild(input, Fade(CRim, 1.5f), 16f);   // hairline rim
            // Content goes into the scroll body, never into the plate directly, so a long control
            // list scrolls inside the fixed panel.
            var bodyIn = MakeScroll(input, out _inputScroll,
                new RectOffset(16, 16, 16, 18), spacing: 12f);
            // badge: faint translucent card
            var badge = UiRect("Badge", bodyIn);
            var badgeFresh = _fresh;
            var badgeImg = Get<Image>(badge.gameObject);
            if (badgeFresh)
            {
                badgeImg.sprite = Round;
                badgeImg.type = Image.Type.Sliced;
                // 32 / 3.2 gives a 10-pixel corner radius.
                badgeImg.pixelsPerUnitMultiplier = 3.2f;
                badgeImg.color = new Color(1f, 1f, 1f, 0.06f);
                badgeImg.raycastTarget = false;
                var bl = Get<HorizontalLayoutGroup>(badge.gameObject);
                bl.padding = new RectOffset(12, 12, 6, 6); bl.childAlignment = TextAnchor.MiddleLeft;
                bl.childControlWidth = bl.childControlHeight = true;
                bl.childForceExpandWidth = true; bl.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            // Created or looked up on every build, so _badge is re-bound even when the badge
            // styling was skipped.
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            Rule(bodyIn, new Color(1f, 1f, 1f, 0.1f), 1f);
            // Called last so the mode controls sit under the badge and divider in the vertical
            // flow.
            BuildControls(bodyIn);
        }

        /// <summary>
        /// Mirror of BuildInput on the right edge; its scroll body is filled by BuildInfo.
        /// </summary>
        void BuildSide(RectTransform safe)
        {
            var side = UiRect("Information Panel", safe);
            float wSide = rightPanelWidth;
            var fresh = _fresh;
            var sideImg = Get<Image>(side.gameObject);
            if (fresh)
            {
                // Anchored to the right edge with a right-side pivot, so the panel's width of
                // rightPanelWidth extends leftward from the screen edge.
                side.anchorMin = new Vector2(1f, 0f);
                side.anchorMax = new Vector2(1f, 1f);
                side.pivot = new Vector2(1f, 0.5f);
                side.sizeDelta = new Vector2(wSide, 0f);
                side.anchoredPosition = Vector2.zero;
                sideImg.sprite = Round;
                sideImg.type = Image.Type.Sliced;
                sideImg.pixelsPerUnitMultiplier = 2f;
                sideImg.color = CStage;
                Depth(sideImg, 0);
            }
            Ch3Layout.PlacePanel(side, -50f);
            StrokeChild(side, Fade(CRim, 1.5f), 16f);
            var info = MakeScroll(side, out _sideScroll,
                new RectOffset(14, 14, 14, 18), spacing: 12f);
            BuildInfo(info);
        }

        void BuildOverlay()
        {
            // Floating captions over the big empty 3D area. Each owns a bg
            // STROKER child and is shown/hidden wholesale.
            // The title + result line block lives under the panels but above
            // the 3D view, as page flow rather than a floating popup.
            _titleBlock = UiRect("Title Block", _mid);
            if (_fresh)
            {
                // Stretched across the top of _mid; with anchors at 0 and 1, a sizeDelta of -40
                // leaves a 20-pixel inset on each side, and the block starts 6 pixels below the
                // top.
                _titleBlock.anchorMin = new Vector2(0f, 1f);
                _titleBlock.anchorMax = new Vector2(1f, 1f);
                _titleBlock.pivot = new Vector2(0.5f, 1f);
                _titleBlock.anchoredPosition = new Vector2(0f, -6f);
                _titleBlock.sizeDelta = new Vector2(-40f, 0f);
                var tbl = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                tbl.spacing = 2f; tbl.childAlignment = TextAnchor.UpperCenter;
                tbl.childControlWidth = tbl.childControlHeight = true;
                tbl.childForceExpandWidth = true; tbl.childForceExpandHeight = false;
                // Height follows the preferred size of the title plus result line, so hiding the
                // result line shrinks the block.
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold,
                TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold,
                TextAlignmentOptions.Top, "Result");
            if (_fresh) _resultLine.lineSpacing = 10f;
            // The result line starts hidden whether or not the block was just created.
            _resultLine.gameObject.SetActive(false);
            var flash = UiRect("Flash", _mid);
            var flashFresh = _fresh;
            var flashImg = Get<Image>(flash.gameObject);
            if (flashFresh)
            {
                flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1f);
                flash.pivot = new Vector2(0.5f, 1f);
                // Hangs from the top centre, 10 pixels below the band reserved by topReserve.
                flash.anchoredPosition = new Vector2(0f, -topReserve - 10f);
                flashImg.sprite = Round;
                flashImg.type = Image.Type.Sliced;
                // 32 / 14: the same border-mapping rule as Card, matched to the 14-pixel accent
                // stroke added below.
                flashImg.pixelsPerUnitMultiplier = 2.2857144f;
                flashImg.color = Hex("0a0b1c", 0.9f);
                flashImg.raycastTarget = false;
                var fl = Get<VerticalLayoutGroup>(flash.gameObject);
                fl.padding = new RectOffset(22, 22, 12, 14); fl.childAlignment = TextAnchor.MiddleCenter;
                fl.childControlWidth = fl.childControlHeight = true;
                fl.childForceExpandWidth = fl.childForceExpandHeight = false;
                var ff = Get<ContentSizeFitter>(flash.gameObject);
                // Fits both width and height to the text, and NoWrap further down keeps it on one
                // line, so the plate grows sideways with long captions.
                ff.horizontalFit = ff.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flash, CAccent, 14f);
            _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal,
                TextAlignmentOptions.Center, "Text");
            if (flashFresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            flash.gameObject.SetActive(false);

            // ---------- RESULT POPUP ----------
            _resultBox = UiRect("Result Popup", _mid);
            var resultFresh = _fresh;
            _resultBg = Get<Image>(_resultBox.gameObject);
            _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
            if (resultFresh)
            {
                // Spans 8% to 92% of the width; with a zero sizeDelta the box is exactly 84% wide,
                // and its height comes from the content size fitter.
                _resultBox.anchorMin = new Vector2(0.08f, 0f);
                _resultBox.anchorMax = new Vector2(0.92f, 0f);
                _resultBox.pivot = new Vector2(0.5f, 0f);
                _resultBox.anchoredPosition = new Vector2(0f, CaptionY);
                _resultBox.sizeDelta = Vector2.zero;
                _resultBg.sprite = Round;
                _resultBg.type = Image.Type.Sliced;
                _resultBg.pixelsPerUnitMultiplier = 2.2857144f; // glow margin 14px maps 1:1
                _resultBg.color = Hex("0a0b1c", 0.92f);
                _resultBg.raycastTarget = false;
                // The popup is display only: it neither catches clicks nor blocks the 3D view
                // beneath it.
                _resultGroup.blocksRaycasts = false;
                _resultGroup.interactable = false;
                var rl = Get<VerticalLayoutGroup>(_resultBox.gameObject);
                rl.padding = new RectOffset(22, 22, 14, 16);
                rl.childControlWidth = rl.childControlHeight = true;
                rl.childForceExpandWidth = true; rl.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_resultBox.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            // The stroke is kept so ShowResult can recolour the rim by tone.
            _resultStroke = StrokeChild(_resultBox, CAccent, 14f);
            // Applied after the fresh block, so an older popup still sitting at the 172 slot is
            // moved even when its styling was skipped.
            LowerCaption(_resultBox);
            _result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal,
                TextAlignmentOptions.Top, "Text");
            if (resultFresh) _result.lineSpacing = 12f;
            // Hidden at build; ShowResult activates it and plays the entrance.
            _resultBox.gameObject.SetActive(false);

            // ---------- ACTION BAR ----------
            // One dark bar holding the mode's action buttons.
            _actionBar = UiRect("Action Bar", _mid);
            if (_fresh)
            {
                // Centred horizontally 38 pixels above the bottom, with a fixed height of 74; the
                // width comes from the fitter, so the bar hugs whichever buttons are active.
                _actionBar.anchorMin = new Vector2(0.5f, 0f);
                _actionBar.anchorMax = new Vector2(0.5f, 0f);
                _actionBar.pivot = new Vector2(0.5f, 0f);
                _actionBar.anchoredPosition = new Vector2(0f, 38f);
                _actionBar.sizeDelta = new Vector2(0f, 74f);
                var abImg = Get<Image>(_actionBar.gameObject);
                abImg.sprite = Round;
                abImg.type = Image.Type.Sliced;
                abImg.pixelsPerUnitMultiplier = 1.6f;
                abImg.color = CStage;
                // The bar background catches pointer events, so clicks between its buttons don't
                // pass through to what lies beneath.
                abImg.raycastTarget = true;
                Depth(abImg, 0);
                Get<ContentSizeFitter>(_actionBar.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                var abl = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
                abl.padding = new RectOffset(10, 10, 8, 8);
                abl.spacing = 12f;
                abl.childAlignment = TextAnchor.MiddleCenter;
                abl.childControlWidth = abl.childControlHeight = true;
                abl.childForceExpandWidth = abl.childForceExpandHeight = false;
            }
            StrokeChild(_actionBar, CRim, 20f);

            // ---------- small tip ----------
            var tip = UiRect("Tip", _mid);
            var tipFresh = _fresh;
            var tipImg = Get<Image>(tip.gameObject);
            if (tipFresh)
            {
                tip.anchorMin = new Vector2(0f, 0f);
                tip.anchorMax = new Vector2(1f, 0f);
                tip.pivot = new Vector2(0.5f, 0f);
                // Uses the same CaptionY slot as the result popup; ShowTip and ShowResult keep the
                // two from showing at once.
                tip.anchoredPosition = new Vector2(0f, CaptionY);
                tip.sizeDelta = new Vector2(-48f, 0f);
                tipImg.sprite = Round;
                tipImg.type = Image.Type.Sliced;
                // 32 / 12, matching the 12-pixel rim stroked below.
                tipImg.pixelsPerUnitMultiplier = 2.6666667f;
                tipImg.color = Hex("11162d", 0.94f);
                tipImg.raycastTarget = false;
                var tl2 = Get<VerticalLayoutGroup>(tip.gameObject);
                tl2.padding = new RectOffset(16, 16, 10, 12);
                tl2.childControlWidth = tl2.childControlHeight = true;
                tl2.childForceExpandWidth = true; tl2.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tip.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                Depth(tipImg, 1);
            }
            // Tip is the overlay's quiet member - hairline rim.
            StrokeChild(tip, CRim, 12f);
            LowerCaption(tip);
            _tip = Txt(tip, "", 19f, CInk, FontStyles.Normal,
                TextAlignmentOptions.Top, "Text");
            if (tipFresh) _tip.lineSpacing = 14f;
            // Starts hidden; ShowTip reveals it only when it has text and no result is on screen.
            tip.gameObject.SetActive(false);
            // ---------- FLOATING HINT (the 3D view's only caption) ----------
            var hint = UiRect("Hint", _mid);
            var hintFresh = _fresh;
            // The hint is a bare text object with no plate, so its text component is fetched
            // directly.
            _hint = Get<TextMeshProUGUI>(hint.gameObject);
            if (hintFresh)
            {
                hint.anchorMin = new Vector2(0f, 0f);
                hint.anchorMax = new Vector2(1f, 0f);
                hint.pivot = new Vector2(0.5f, 0f);
                hint.anchoredPosition = new Vector2(0f, 14f);          // in the empty bar strip under the stage
                hint.sizeDelta = new Vector2(0f, 30f);
                if (banglaFont) _hint.font = banglaFont;               // instruction is Bangla copy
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
        /// Clears the flash timer and deactivates the text's parent, the Flash plate, so its
        /// background disappears along with the text.
        /// </summary>
        void HideFlash()
        {
            _flashT = 0f;
            if (_flash) _flash.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Tone 2 gives a CBad rim over a dark red plate, tone 1 a CGood rim over a dark green
        /// plate, and any other value the CAccent rim over the default dark plate.
        /// </summary>
        void ShowResult(string s, int tone)
        {
            if (!_resultBox) return;                        // overlay not built
            // An empty message acts as a hide request, which also restores the stored tip.
            if (string.IsNullOrEmpty(s)) { HideResult(); return; }
            var c = tone == 2 ? CBad : tone == 1 ? CGood : CAccent;
            if (_resultStroke) _resultStroke.color = c;
            if (_resultBg)
                _resultBg.color = tone == 2 ? Hex("2a1418", 0.94f)
                                : tone == 1 ? Hex("10261b", 0.94f) : Hex("0a0b1c", 0.92f);
            SetText(_result, s);
            // Starts the display timer; while it is above zero, ShowTip keeps the tip hidden.
            _resultT = resultSeconds;
            // The previous state is read before activation to choose between the pulse and the
            // spring-in.
            var was = _resultBox.gameObject.activeSelf;
            _resultBox.gameObject.SetActive(true);
            if (_tip) _tip.transform.parent.gameObject.SetActive(false);   // result owns the caption slot

            // Outside play mode no tweens run, so the box is snapped to full scale and full
            // opacity.
            if (!Application.isPlaying)                     // edit mode: shown as built
            {
                _resultBox.localScale = Vector3.one;
                if (_resultGroup) _resultGroup.alpha = 1f;
                return;
            }
            // Kills pending tweens without completing them; because HideResult's delayed
            // deactivation targets this box, a ShowResult within that 0.2 s cancels it and the
            // popup stays up.
            _resultBox.DOKill(false);
            if (_resultGroup) _resultGroup.DOKill(false);
            if (was)       // updating text: soft pulse, never pop off/on
            {
                _resultBox.localScale = Vector3.one;
                // A 6% punch over 0.35 s with vibrato 6 and elasticity 0.6, starting from a forced
                // scale of 1 so repeated updates don't compound.
                _resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
                if (_resultGroup) _resultGroup.alpha = 1f;
            }
            else           // spring-in
            {
                // From 60% scale up to 100% over 0.45 s with overshoot, while alpha fades from 0
                // to 1 in 0.25 s.
                _resultBox.localScale = Vector3.one * 0.6f;
                _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
                if (_resultGroup) { _resultGroup.alpha = 0f; _resultGroup.DOFade(1f, 0.25f); }
            }
        }

        void HideResult()
        {
            // The timer is cleared first so the ShowTip calls below are allowed to show the tip.
            _resultT = 0f;
            if (!_resultBox) return;
            _resultBox.DOKill(false);
            if (_resultGroup) _resultGroup.DOKill(false);
            // In edit mode, or when the box is already inactive, it is hidden at once and the tip
            // restored with no animation.
            if (!Application.isPlaying || !_resultBox.gameObject.activeSelf)
            { _resultBox.gameObject.SetActive(false); ShowTip(_tipText); return; }
            var box = _resultBox;
            // Shrinks to 85% and fades out over 0.2 s; ShowResult resets scale and alpha on the
            // next show, so the leftover values never show.
            box.DOScale(0.85f, 0.2f).SetEase(Ease.InBack);
            if (_resultGroup) _resultGroup.DOFade(0f, 0.2f);
            DOVirtual.DelayedCall(0.2f, () =>
            { if (box) box.gameObject.SetActive(false); ShowTip(_tipText); }).SetTarget(box);
        }

        // ---------------------------------------------------------------

        Pill ActionButton(string text, UnityAction onClick)
        {   // small verb button inside the bar; ShowActions picks the ones to show
            // The button is created inactive and registered in _actions; it appears only once
            // ShowActions names it.
            var p = MakePill(_actionBar, text, 1, onClick, 21f);
            // A fixed height of 58 fits inside the bar's 74-pixel height minus its 8-pixel top and
            // bottom padding.
            SizeButton(p, -1f, 58f);
            SetPillOn(p, false);
            if (p.button) p.button.gameObject.SetActive(false);
            _actions.Add(p);
            return p;
        }
        void ShowActions(params Pill[] list)
        {
            // Every registered button is shown only if it appears in list, so calling with no
            // arguments hides all of them.
            foreach (var p in _actions)
                if (p != null && p.button) p.button.gameObject.SetActive(Array.IndexOf(list, p) >= 0);
        }
        // Any caption still at the old 172 slot moves down to CaptionY.
        static void LowerCaption(RectTransform rt)
        {
            // Mathf.Approximately tolerates float drift, but any rect moved to another height is
            // left where it is.
            if (!rt || !Mathf.Approximately(rt.anchoredPosition.y, 172f)) return;
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, CaptionY);
        }
        void ShowTip(string s)
        {
            // Stored before any check so HideResult can restore this text later, even if it can't
            // be shown now.
            _tipText = s;
            if (!_tip) return;
            // With text "Press start" and _resultT at 2, the tip stays hidden; once the timer
            // reaches 0 and HideResult calls ShowTip again, it appears.
            var show = !string.IsNullOrEmpty(s) && _resultT <= 0f;     // RESULT owns the slot
            _tip.transform.parent.gameObject.SetActive(show);
            if (show) SetText(_tip, s);
        }
        void ShowModeUI(int m)
        {
            // Exactly one of the four modes is active; an m outside 0 to 3 turns every root, pane
            // and tab off.
            for (int i = 0; i < 4; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                // Tabs are guarded by count because _tabCards may hold fewer than four entries.
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // A normalized position of 1 is the top of a ScrollRect, so each mode switch opens the
            // info panel at its start.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        void Depth(Image img, int kind)
        {   // kind 0 = floating panel, 1 = flow card, 2 = plate.
            //   kind 0 and 1: a hard drop shadow (-3) plus a softer, deeper
            //   one (-10 for panels, -7 for cards) and a glass sheen overlay.
            //   kind 2 (flat plate): a single short drop (-2), no sheen.
            if (!img) return;
            // The base card gets a white->ink wash (factors only - hue
            // preserved) as its own layer.
            var ag = Get<AtomicGradient>(img.gameObject);
            // Panels get the lightest top wash (0.10) and the darkest bottom (0.45); cards use
            // 0.14 and 0.34; plates use an even 0.30 at both ends.
            ag.topLight = kind == 2 ? 0.30f : kind == 0 ? 0.10f : 0.14f;
            ag.bottomDark = kind == 2 ? 0.30f : kind == 0 ? 0.45f : 0.34f;
            // Shadows are added only when none exist yet, so repeated builds never stack extra
            // drops on the same image.
            if (!img.GetComponent<Shadow>())
            {
                var soft = img.gameObject.AddComponent<Shadow>();     // base: hard drop shadow
                soft.effectColor = CDrop; soft.effectDistance = kind == 2 ? new Vector2(0f, -2f) : new Vector2(0f, -3f);
                if (kind != 2)
                {
                    var deep = img.gameObject.AddComponent<Shadow>(); // softer, deeper drop
                    deep.effectColor = Fade(CDrop, 0.45f);
                    deep.effectDistance = kind == 0 ? new Vector2(0f, -10f) : new Vector2(0f, -7f);
                }
            }
            // Glass sheen stretched over the whole plate.
            if (kind == 2) return;                     // 3D stage plate: NO glass sheen - the wrap-around view must read into it
            // The Bevel child is looked up even on rebuilds, but it is configured only when it has
            // just been created.
            var bevel = UiRect("Bevel", img.rectTransform);
            var bImg = Get<Image>(bevel.gameObject);
            if (!_fresh) return;
            Stretch(bevel, 0f, 0f, 0f, 0f);
            // Ignoring layout keeps the sheen stretched over the whole plate instead of being
            // placed as a flow item.
            Get<LayoutElement>(bevel.gameObject).ignoreLayout = true;   // layout groups must not stretch the glass
            bImg.sprite = Bevel;
            bImg.type = Image.Type.Sliced;
            bImg.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier; // same border-mapping factor as the plate
            bImg.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
            bImg.raycastTarget = false;
            // Moved to the first sibling slot so it renders beneath the text and strokes added to
            // the plate.
            bevel.SetSiblingIndex(0);                   // under all labels/strokers
        }
        RectTransform Card(Transform parent, string objName, Color color,
            float radius, RectOffset pad, float spacing)
        {   // non-scrolling section plate
            // kind 1 (flow card): tinted flow card, children aligned top-left
            var card = UiRect(objName, parent);
            var fresh = _fresh;
            var img = Get<Image>(card.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // The multiplier scales the rounded sprite's border to the requested radius:
                // radius 12 gives 2.667 and radius 14 gives 2.286.
                img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                VLayout(card, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }
            // Stroked on every call and outside the fresh block, with the same radius as the fill.
            StrokeChild(card, CRim, radius);
            return card;
        }
        RectTransform InfoCard(Transform parent, string title)
        {
            var card = Card(parent, "Info Card", CPanelCard, 12f,
                new RectOffset(14, 14, 12, 14), spacing: 8f);
            // The heading is added only for a non-empty title; otherwise the card holds just what
            // the caller adds.
            if (!string.IsNullOrEmpty(title))
                Txt(card, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return card;
        }
        RectTransform InfoBlock(Transform parent, string objName)
        {
            // Same plate as InfoCard but with the CInfoCard tint, a slightly larger radius and
            // padding, and no heading.
            return Card(parent, objName, CInfoCard, 14f,
                new RectOffset(16, 16, 14, 16), spacing: 9f);
        }
        /// <summary>
        /// A bare heading in the parent's flow, with no card around it.
        /// </summary>
        void Section(Transform parent, string title)
        { Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading"); }
    }
}
