/*
 * Builds the lab's screen overlay under `_mid` and provides the helpers that drive it at run time.
 * The overlay holds a title block, a flash banner, a result popup, an action bar, a tip box and a
 * hint line. Each builder fetches its components every time but applies anchors, layout and
 * styling only when `_fresh` is set; text objects and strokes are attached on every call. The
 * result popup and the tip sit at the same `CaptionY` spot and take turns. `ShowResult` hides the
 * tip, and `HideResult` brings it back from the text remembered in `_tipText`, while `_resultT`
 * above zero keeps `ShowTip` from reopening it. The rest builds the cards and tab cards, and
 * `Depth` adds their gradient, shadows and bevel.
 */
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        /// <summary>
        /// Creates the overlay objects in drawing order under `_mid`, so later siblings render over
        /// earlier ones. When `_fresh` is false, only the object references are collected and the
        /// existing layout and colours are kept.
        /// </summary>
        void BuildOverlay()
        {
            _titleBlock = UiRect("Title Block", _mid);
            if (_fresh)
            {
                _titleBlock.anchorMin = new Vector2(0f, 1f);
                _titleBlock.anchorMax = new Vector2(1f, 1f);
                _titleBlock.pivot = new Vector2(0.5f, 1f);
                _titleBlock.anchoredPosition = new Vector2(0f, -6f);
                // With anchors stretched across the full width, a width delta of -40 leaves a
                // 20-unit margin on each side.
                _titleBlock.sizeDelta = new Vector2(-40f, 0f);
                var tbv = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                tbv.spacing = 2f;
                tbv.childAlignment = TextAnchor.UpperCenter;
                tbv.childControlWidth = tbv.childControlHeight = true;
                tbv.childForceExpandWidth = true; tbv.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, CLabel, FontStyles.Bold, TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
            if (_fresh) _resultLine.lineSpacing = 10f;
            // The result line starts hidden and only the title shows until other code turns it on.
            _resultLine.gameObject.SetActive(false);

            var fl = UiRect("Flash", _mid);
            var flBg = Get<Image>(fl.gameObject);
            if (_fresh)
            {
                fl.anchorMin = fl.anchorMax = new Vector2(0.5f, 1f);
                fl.pivot = new Vector2(0.5f, 1f);
                // Hangs the banner from the top centre, 10 units below the height kept free by
                // `topReserve`.
                fl.anchoredPosition = new Vector2(0f, -topReserve - 10f);
                flBg.sprite = Round; flBg.type = Image.Type.Sliced;
                flBg.pixelsPerUnitMultiplier = 96f / 42f;
                flBg.color = Hex("0a0b1c", 0.9f); flBg.raycastTarget = false;
                var fv = Get<VerticalLayoutGroup>(fl.gameObject);
                fv.padding = new RectOffset(22, 22, 12, 14);
                fv.childAlignment = TextAnchor.MiddleCenter;
                fv.childControlWidth = fv.childControlHeight = true;
                fv.childForceExpandWidth = fv.childForceExpandHeight = false;
                var fits = Get<ContentSizeFitter>(fl.gameObject);
                fits.horizontalFit = fits.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(fl, CAccent, 14f);
            _flash = Txt(fl, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center);
            if (_fresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            // The flash stays hidden after building; `HideFlash` hides it again through the parent
            // of `_flash`.
            fl.gameObject.SetActive(false);

            _resultBox = UiRect("Result Popup", _mid);
            _resultBg = Get<Image>(_resultBox.gameObject);
            _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
            if (_fresh)
            {
                // Horizontal anchors at 0.08 and 0.92 make the popup span 84% of the parent width
                // with no extra delta.
                _resultBox.anchorMin = new Vector2(0.08f, 0f);
                _resultBox.anchorMax = new Vector2(0.92f, 0f);
                _resultBox.pivot = new Vector2(0.5f, 0f);
                _resultBox.anchoredPosition = new Vector2(0f, CaptionY);
                _resultBox.sizeDelta = Vector2.zero;
                _resultBg.sprite = Round; _resultBg.type = Image.Type.Sliced;
                _resultBg.pixelsPerUnitMultiplier = 96f / 42f;
                _resultBg.color = Hex("0a0b1c", 0.92f);
                _resultBg.raycastTarget = false;
                // Raycasts are switched off on the image and the canvas group, so the popup never
                // catches clicks meant for controls beneath it.
                _resultGroup.blocksRaycasts = false;
                _resultGroup.interactable = false;
                var rv = Get<VerticalLayoutGroup>(_resultBox.gameObject);
                rv.padding = new RectOffset(22, 22, 14, 16);
                rv.childControlWidth = rv.childControlHeight = true;
                rv.childForceExpandWidth = true; rv.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_resultBox.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _resultStroke = StrokeChild(_resultBox, CAccent, 14f);
            // Runs on every build, so a popup restored from older settings at y 172 is still moved
            // to `CaptionY`.
            LowerCaption(_resultBox);
            _result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal, TextAlignmentOptions.Top);
            if (_fresh) _result.lineSpacing = 12f;
            _resultBox.gameObject.SetActive(false);

            _actionBar = UiRect("Action Bar", _mid);
            if (_fresh)
            {
                _actionBar.anchorMin = new Vector2(0.5f, 0f);
                _actionBar.anchorMax = new Vector2(0.5f, 0f);
                _actionBar.pivot = new Vector2(0.5f, 0f);
                _actionBar.anchoredPosition = new Vector2(0f, 38f);
                // Only the height is fixed at 74; the width comes from the content size fitter,
                // sized to the buttons `ActionButton` adds.
                _actionBar.sizeDelta = new Vector2(0f, 74f);
                var abBg = Get<Image>(_actionBar.gameObject);
                abBg.sprite = Round;
                abBg.type = Image.Type.Sliced;
                abBg.pixelsPerUnitMultiplier = 1.6f;
                abBg.color = CStage;
                // Unlike the other overlay backgrounds, the bar takes raycasts, so clicks on the
                // gaps between buttons stop at the bar.
                abBg.raycastTarget = true;
                Depth(abBg, 0);
                Get<ContentSizeFitter>(_actionBar.gameObject).horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                var abh = Get<HorizontalLayoutGroup>(_actionBar.gameObject);
                abh.padding = new RectOffset(10, 10, 8, 8);
                abh.spacing = 12f;
                abh.childAlignment = TextAnchor.MiddleCenter;
                abh.childControlWidth = abh.childControlHeight = true;
                abh.childForceExpandWidth = abh.childForceExpandHeight = false;
            }
            StrokeChild(_actionBar, CRim, 20f);

            var tip = UiRect("Tip", _mid);
            var tipBg = Get<Image>(tip.gameObject);
            if (_fresh)
            {
                tip.anchorMin = new Vector2(0f, 0f);
                tip.anchorMax = new Vector2(1f, 0f);
                tip.pivot = new Vector2(0.5f, 0f);
                // Uses the same `CaptionY` as the result popup, which is why `ShowResult` and
                // `HideResult` switch the tip off and on.
                tip.anchoredPosition = new Vector2(0f, CaptionY);
                tip.sizeDelta = new Vector2(-48f, 0f);
                tipBg.sprite = Round;
                tipBg.type = Image.Type.Sliced;
                tipBg.pixelsPerUnitMultiplier = 96f / 36f;
                tipBg.color = Hex("11162d", 0.94f);
                tipBg.raycastTarget = false;
                var tipv = Get<VerticalLayoutGroup>(tip.gameObject);
                tipv.padding = new RectOffset(16, 16, 10, 12);
                tipv.childControlWidth = tipv.childControlHeight = true;
                tipv.childForceExpandWidth = true; tipv.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tip.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                Depth(tipBg, 1);
            }
            StrokeChild(tip, CRim, 12f);
            LowerCaption(tip);
            _tip = Txt(tip, "", 19f, CInk, FontStyles.Normal, TextAlignmentOptions.Top);
            if (_fresh) _tip.lineSpacing = 14f;
            tip.gameObject.SetActive(false);

            var hint = UiRect("Hint", _mid);
            _hint = Get<TextMeshProUGUI>(hint.gameObject);
            if (_fresh)
            {
                hint.anchorMin = new Vector2(0f, 0f);
                hint.anchorMax = new Vector2(1f, 0f);
                hint.pivot = new Vector2(0.5f, 0f);
                hint.anchoredPosition = new Vector2(0f, 14f);
                hint.sizeDelta = new Vector2(0f, 30f);
                // Keeps the font already on the text object when `banglaFont` is not assigned.
                if (banglaFont) _hint.font = banglaFont;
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
        /// Clears the flash timer and hides the flash's parent box; a missing `_flash` still resets
        /// the timer.
        /// </summary>
        void HideFlash()
        {
            _flashT = 0f;
            if (_flash) _flash.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows `s` in the result popup. A `tone` of 2 picks the bad colours, 1 the good colours,
        /// and any other value the accent look. A null or empty `s` hides the popup instead.
        /// </summary>
        void ShowResult(string s, int tone)
        {
            if (!_resultBox) return;
            if (string.IsNullOrEmpty(s)) { HideResult(); return; }
            var acc = tone == 2 ? CBad : tone == 1 ? CGood : CAccent;
            if (_resultStroke) _resultStroke.color = acc;
            if (_resultBg) _resultBg.color = tone == 2 ? Hex("2a1418", 0.94f) : tone == 1 ? Hex("10261b", 0.94f) : Hex("0a0b1c", 0.92f);
            SetText(_result, s);
            // `ShowTip` treats any `_resultT` above zero as a result on screen and keeps the tip
            // hidden.
            _resultT = resultSeconds;
            bool wasVisible = _resultBox.gameObject.activeSelf;
            _resultBox.gameObject.SetActive(true);
            if (_tip) _tip.transform.parent.gameObject.SetActive(false);

            // Outside play mode no tweens run, so the popup is set straight to its final scale and
            // full opacity.
            if (!Application.isPlaying)
            {
                _resultBox.localScale = Vector3.one;
                if (_resultGroup) _resultGroup.alpha = 1f;
                return;
            }

            // Running tweens are killed without completing, including a pending `HideResult`. That
            // delayed call targets this rect, so it cannot deactivate a popup that was just shown
            // again.
            _resultBox.DOKill(false);
            if (_resultGroup) _resultGroup.DOKill(false);
            // A popup already on screen gets a short punch from full scale instead of replaying
            // the entrance.
            if (wasVisible)
            {
                _resultBox.localScale = Vector3.one;
                _resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
                if (_resultGroup) _resultGroup.alpha = 1f;
            }
            else
            {
                // A newly shown popup grows from 0.6 to 1 over 0.45 s with overshoot while fading
                // in over 0.25 s.
                _resultBox.localScale = Vector3.one * 0.6f;
                _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
                if (_resultGroup) { _resultGroup.alpha = 0f; _resultGroup.DOFade(1f, 0.25f); }
            }
        }
        /// <summary>
        /// Hides the result popup and then restores the last tip text. `_resultT` is cleared first
        /// so `ShowTip` is allowed to show the tip again.
        /// </summary>
        void HideResult()
        {
            _resultT = 0f;
            if (!_resultBox) return;
            _resultBox.DOKill(false);
            if (_resultGroup) _resultGroup.DOKill(false);
            // Skips the exit animation in edit mode or when the popup is already hidden, and
            // restores the tip at once.
            if (!Application.isPlaying || !_resultBox.gameObject.activeSelf)
            {
                _resultBox.gameObject.SetActive(false);
                ShowTip(_tipText);
                return;
            }
            // The local copy lets the delayed callback check that this exact object still exists
            // after 0.2 s.
            var box = _resultBox;
            box.DOScale(0.85f, 0.2f).SetEase(Ease.InBack);
            if (_resultGroup) _resultGroup.DOFade(0f, 0.2f);
            // Deactivation waits for the 0.2 s shrink and fade to finish. `SetTarget` ties the
            // call to the popup so a later `DOKill` on it cancels the call.
            DOVirtual.DelayedCall(0.2f, () =>
            {
                if (box) box.gameObject.SetActive(false);
                ShowTip(_tipText);
            }).SetTarget(box);
        }

        /// <summary>
        /// Adds a button to the action bar that starts off and hidden. It is recorded in `_actions`
        /// so `ShowActions` can reveal it later.
        /// </summary>
        Pill ActionButton(string text, UnityEngine.Events.UnityAction onClick)
        {
            var p = MakePill(_actionBar, text, 1, onClick, 21f);
            SizeButton(p, -1f, 58f);
            SetPillOn(p, false);
            if (p.button) p.button.gameObject.SetActive(false);
            _actions.Add(p);
            return p;
        }
        /// <summary>
        /// Shows exactly the listed buttons among those made by `ActionButton` and hides every
        /// other one. An empty list hides them all, and a listed pill not in `_actions` is ignored.
        /// </summary>
        void ShowActions(params Pill[] list)
        {
            foreach (var p in _actions)
                if (p != null && p.button)
                    p.button.gameObject.SetActive(System.Array.IndexOf(list, p) >= 0);
        }

        /// <summary>
        /// Moves a rect only if its y position is approximately 172, placing it at `CaptionY` and
        /// keeping its x. Any other position is left as it is.
        /// </summary>
        static void LowerCaption(RectTransform rt)
        {
            if (!rt || !Mathf.Approximately(rt.anchoredPosition.y, 172f)) return;
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, CaptionY);
        }

        /// <summary>
        /// Always stores `s` in `_tipText`, even without a tip object or while a result is showing,
        /// so `HideResult` can restore it later. Null or empty text hides the tip.
        /// </summary>
        void ShowTip(string s)
        {
            _tipText = s;
            if (!_tip) return;
            bool show = !string.IsNullOrEmpty(s) && _resultT <= 0f;
            _tip.transform.parent.gameObject.SetActive(show);
            if (show) SetText(_tip, s);
        }

        /// <summary>
        /// Turns on the control root and pane for mode `m` and marks its tab card active. Five
        /// modes are assumed, so an `m` outside 0 to 4 turns all of them off. Tab cards beyond the
        /// count of `_tabCards` are skipped.
        /// </summary>
        void ShowModeUI(int m)
        {
            for (int i = 0; i < 5; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // Scrolls the side panel back to the top each time the mode changes.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Gives an image a depth look by kind. Kind 0 (action bar) gets a 0.1 top light, 0.45
        /// bottom dark and shadows at -3 and -10. Kind 1 (cards) gets 0.14, 0.34, -3 and -7. Kind 2
        /// gets 0.3 and 0.3, a single shadow at -2 and no bevel.
        /// </summary>
        void Depth(Image img, int kind)
        {
            if (!img) return;
            var g = Get<AtomicGradient>(img.gameObject);
            g.topLight = kind == 2 ? 0.3f : kind == 0 ? 0.1f : 0.14f;
            g.bottomDark = kind == 2 ? 0.3f : kind == 0 ? 0.45f : 0.34f;
            // Shadows are added only when the image has none, so repeated calls do not stack extra
            // shadows.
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

            var edge = UiRect("Bevel", ((Graphic)img).rectTransform);
            var b = Get<Image>(edge.gameObject);
            if (!_fresh) return;
            Stretch(edge, 0f, 0f, 0f, 0f);
            // The bevel is stretched over its parent and ignored by layout, so a layout group on
            // the card never places it as content.
            Get<LayoutElement>(edge.gameObject).ignoreLayout = true;
            b.sprite = Bevel;
            b.type = Image.Type.Sliced;
            b.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            b.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
            b.raycastTarget = false;
            // As first sibling it is drawn before the card's other children and so sits under
            // them.
            edge.SetSiblingIndex(0);
        }

        /// <summary>
        /// Makes a rounded panel with a vertical layout. The sprite density scales inversely with
        /// `radius`: a radius of 12 gives 32/12 ≈ 2.67, and 14 gives about 2.29.
        /// </summary>
        RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing)
        {
            var r = UiRect(objName, parent);
            var img = Get<Image>(r.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                var l = VLayout(r, spacing, pad); l.childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }
            StrokeChild(r, CRim, radius);
            return r;
        }
        /// <summary>
        /// Panel-coloured card with an optional faded heading; a null or empty title adds no
        /// heading.
        /// </summary>
        RectTransform InfoCard(Transform parent, string title)
        {
            var c = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
            if (!string.IsNullOrEmpty(title))
                Txt(c, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return c;
        }
        RectTransform InfoBlock(Transform parent, string objName)
        {
            return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);
        }
        void Section(Transform parent, string title)
        {
            Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }

        /// <summary>
        /// Builds a clickable tab card. It has a background, a glow overlay, a rim stroke, and a
        /// text column with the title and tag chip in one row above the subtitle, followed by a
        /// chevron. The returned `TabCard` holds the parts that `SetTabOn` restyles.
        /// </summary>
        TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityEngine.Events.UnityAction onClick)
        {
            var root = UiRect("Tab Card", parent);
            var img = Get<Image>(root.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 96f / 42f;
                img.color = CardIdle;
                Depth(img, 1);
            }
            var glowRt = UiRect("Glow", root);
            var glowImg = Get<Image>(glowRt.gameObject);
            if (_fresh)
            {
                // The glow is inset one unit on each side and ignored by layout, so it overlays
                // the card without taking a slot in the horizontal row.
                Stretch(glowRt, 1f, 1f, 1f, 1f);
                Get<LayoutElement>(glowRt.gameObject).ignoreLayout = true;
                glowImg.sprite = CardGlow;
                glowImg.type = Image.Type.Simple;
                glowImg.color = CAccent;
                glowImg.raycastTarget = false;
            }

            var stroke = StrokeChild(root, CRim, 14f);

            if (_fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(root.gameObject);
                hl.padding = new RectOffset(14, 12, 11, 12);
                hl.spacing = 10f;
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }

            var text = VBox(root, 5f, "Text Column");
            // The text column takes the flexible width, which pushes the chevron to the right
            // edge.
            if (_fresh) Flex(text.gameObject, 1f);
            var head = HBox(text, 8f, TextAnchor.MiddleLeft, "Head");
            var titleT = Txt(head, title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) titleT.textWrappingMode = TextWrappingModes.NoWrap;
            var tagChip = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));
            var subT = Txt(text, sub, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");

            var chev = Txt(root, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                var cl = Get<LayoutElement>(chev.gameObject);
                cl.minWidth = cl.preferredWidth = 16f;
                cl.flexibleWidth = 0f;
            }

            var btn = Get<Button>(root.gameObject);
            if (_fresh)
            {
                btn.targetGraphic = img;
                var cb = btn.colors;
                // Channel values above 1, together with a multiplier of 1.4, make the hovered card
                // brighter than its idle tint rather than just tinted.
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.4f;
                cb.fadeDuration = 0.15f;
                btn.colors = cb;
                // Navigation is turned off so keyboard or gamepad focus does not move between tab
                // cards.
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Added outside the _fresh check, after the earlier one is cleared, so the button keeps one listener.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(root.gameObject);

            var tc = new TabCard
            {
                bg = img, stroke = stroke, glow = glowImg,
                tagBg = tagChip.GetComponent<Image>(),
                title = titleT, tag = tagChip.GetComponentInChildren<TextMeshProUGUI>(),
                sub = subT, chevron = chev
            };
            // Every card starts in the off state; `ShowModeUI` then turns on the card for the
            // active mode.
            SetTabOn(tc, false);
            return tc;
        }
    }
}
