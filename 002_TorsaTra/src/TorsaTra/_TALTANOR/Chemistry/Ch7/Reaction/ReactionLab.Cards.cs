/*
 * Builds and drives the lab's on-screen UI: a result banner that animates in and out, a tip line,
 * action-bar buttons, mode panels, and factories for cards, tab cards, tags, mode cards and pill
 * buttons. The result banner and the tip share `_resultT` and `_tipText`. ShowResult sets
 * `_resultT` and hides the tip, and ShowTip refuses to show while `_resultT` is above zero.
 * HideResult zeroes `_resultT` and restores the remembered tip text. Every factory builds its
 * objects on each call, but applies sprite, layout and colour-block styling only when `_fresh` is
 * true. Each factory replaces the click listeners and sets the initial off state; the static
 * setters then recolour tab cards and pills from a single on/off flag.
 */
using System;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab : MonoBehaviour
    {
        /// <summary>
        /// Tone picks the palette: 1 is good, 2 is bad, and any other value is accent. An empty or
        /// null string hides the banner instead of showing a blank box.
        /// </summary>
        void ShowResult(string s, int tone)
        {
            if (!_resultBox)
            {
                return;
            }

            if (string.IsNullOrEmpty(s))
            {
                HideResult();
                return;
            }

            // Example: tone 0 or 3 both fall through to CAccent. The background below makes the
            // same three-way choice with its own colours.
            Color c = tone == 1 ? CGood : tone == 2 ? CBad : CAccent;
            if (_resultStroke)
            {
                _resultStroke.color = c;
            }

            if (_resultBg)
            {
                _resultBg.color = tone == 1 ? Hex("10261b", 0.94f) :
                    tone == 2 ? Hex("2a1418", 0.94f) : Hex("0a0b1c", 0.92f);
            }

            SetText(_result, s);
            // Restarting `_resultT` keeps the tip suppressed, because ShowTip shows only while
            // `_resultT <= 0`.
            _resultT = resultSeconds;
            // Read before SetActive(true), so the branch below can tell a refresh of a visible
            // banner from its first appearance.
            bool wasShown = _resultBox.gameObject.activeSelf;
            _resultBox.gameObject.SetActive(true);

            // Giấu gợi ý đi, để mỗi lúc chỉ hiện một thứ ở đáy
            if (_tip)
            {
                // The tip's parent is switched off, which is the same object ShowTip toggles, so
                // the whole tip container goes.
                _tip.transform.parent.gameObject.SetActive(false);
            }

            // Outside play mode no tweens are started; the box snaps straight to full scale and
            // full alpha.
            if (!Application.isPlaying)
            {
                _resultBox.localScale = Vector3.one;
                if (_resultGroup)
                {
                    _resultGroup.alpha = 1f;
                }

                return;
            }

            // Killing tweens on the box also cancels a pending hide from HideResult, whose delayed
            // call is targeted at this RectTransform. Without this, a result shown during the 0.2s
            // hide would be switched off again.
            _resultBox.DOKill();
            if (_resultGroup)
            {
                _resultGroup.DOKill();
            }

            // Already visible: scale is reset to 1 and punched by 0.06 over 0.35s, so repeated
            // results pulse instead of replaying the entrance.
            if (wasShown)
            {
                _resultBox.localScale = Vector3.one;
                _resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
                if (_resultGroup)
                {
                    _resultGroup.alpha = 1f;
                }

                return;
            }

            // First appearance: the box grows from 0.6 to 1 over 0.45s with an OutBack overshoot
            // while the group fades in over 0.25s.
            _resultBox.localScale = Vector3.one * 0.6f;
            _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
            if (_resultGroup)
            {
                _resultGroup.alpha = 0f;
                _resultGroup.DOFade(1f, 0.25f);
            }
        }

        void HideResult()
        {
            // Zeroed before the null check, so the tip can show again even when there is no
            // banner.
            _resultT = 0f;
            if (!_resultBox)
            {
                return;
            }

            _resultBox.DOKill();
            if (_resultGroup)
            {
                _resultGroup.DOKill();
            }

            // When not playing or already hidden, the box is deactivated at once and the tip is
            // restored from `_tipText`.
            if (!Application.isPlaying || !_resultBox.gameObject.activeSelf)
            {
                _resultBox.gameObject.SetActive(false);
                ShowTip(_tipText);
                return;
            }

            // A local copy is captured by the lambda, and the lambda checks that the copy still
            // exists before touching it.
            RectTransform box = _resultBox;
            // The shrink to 0.85 and the fade both last 0.2s, matching the delay below, so
            // deactivation happens exactly as the animation ends.
            box.DOScale(0.85f, 0.2f).SetEase(Ease.InBack);
            if (_resultGroup)
            {
                _resultGroup.DOFade(0f, 0.2f);
            }

            // SetTarget(box) ties this call to the box, so a later DOKill on `_resultBox` in
            // ShowResult or HideResult cancels it.
            DOVirtual.DelayedCall(0.2f, () =>
            {
                if (box)
                {
                    box.gameObject.SetActive(false);
                }

                ShowTip(_tipText);
            }).SetTarget(box);
        }

        // Nút dưới dải điều khiển, dùng rồi ẩn
        Pill ActionButton(string text, UnityAction onClick)
        {
            // A style-1 pill with a size-21 label and height 58, created hidden and off. It is
            // registered in `_actions` so ShowActions can reveal it later.
            Pill p = MakePill(_actionBar, text, 1, onClick, 21f);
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
        /// Every pill in `_actions` is shown only if Array.IndexOf finds it in `list`. Calling with
        /// no arguments hides all of them, and pills never added through ActionButton are left
        /// alone.
        /// </summary>
        void ShowActions(params Pill[] list)
        {
            foreach (Pill p in _actions)
            {
                if (p != null && p.button)
                {
                    p.button.gameObject.SetActive(Array.IndexOf(list, p) >= 0);
                }
            }
        }

        // Bài 4, 5, 6 đã đưa dòng phụ đề lên y 172, phòng thí nghiệm này
        // thấp hơn nên xuống lại y 124
        static void LowerCaption(RectTransform rt)
        {
            // Acts only when the y position is approximately 172; any other y, including an
            // already moved caption, is left unchanged. The x position is kept.
            if (!rt || !Mathf.Approximately(rt.anchoredPosition.y, 172f))
            {
                return;
            }

            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, CaptionY);
        }

        void ShowTip(string s)
        {
            // Stored even when `_tip` is missing, so HideResult can restore the latest tip later.
            _tipText = s;
            if (!_tip)
            {
                return;
            }

            // Shown only for non-empty text while no result is counting down; otherwise the
            // container is hidden.
            bool show = !string.IsNullOrEmpty(s) && _resultT <= 0f;
            _tip.transform.parent.gameObject.SetActive(show);
            if (show)
            {
                SetText(_tip, s);
            }
        }

        // Chỉ một panel mode còn hiện, mode khác bị khử, chọn thẻ ở
        // cột trái, thẻ có thanh cuộn bên phải
        void ShowModeUI(int m)
        {
            // A fixed count of six: `_ctrlRoots` and `_panes` must have at least six entries,
            // while `_tabCards` is bounds-checked. An `m` outside 0–5 hides every control root and
            // pane and turns every tab off.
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

                if (i < _tabCards.Count)
                {
                    SetTabOn(_tabCards[i], i == m);
                }
            }

            if (_sideScroll)
            {
                // A value of 1 puts the ScrollRect at its top, so each mode switch starts the side
                // column scrolled up.
                _sideScroll.verticalNormalizedPosition = 1f;
            }
        }

        /// <summary>
        /// Kind 2 gives topLight/bottomDark of 0.3/0.3, kind 0 gives 0.1/0.45, and any other kind
        /// gives 0.14/0.34. These are set on every call.
        /// </summary>
        void Depth(Image img, int kind)
        {
            if (!img)
            {
                return;
            }

            AtomicGradient axu = Get<AtomicGradient>(img.gameObject);
            axu.topLight = kind == 2 ? 0.3f : kind == 0 ? 0.1f : 0.14f;
            axu.bottomDark = kind == 2 ? 0.3f : kind == 0 ? 0.45f : 0.34f;
            // Shadows are added only when none exists, so repeated calls don't stack them. Kind 2
            // gets one 2px drop. Other kinds get a 3px drop plus a softer 45%-faded one at 10px
            // for kind 0 or 7px otherwise.
            if (!img.GetComponent<Shadow>())
            {
                Shadow s1 = img.gameObject.AddComponent<Shadow>();
                s1.effectColor = CDrop;
                s1.effectDistance = kind == 2 ? new Vector2(0, -2) : new Vector2(0, -3);
                if (kind != 2)
                {
                    Shadow s2 = img.gameObject.AddComponent<Shadow>();
                    s2.effectColor = Fade(CDrop, 0.45f);
                    s2.effectDistance = kind == 0 ? new Vector2(0, -10) : new Vector2(0, -7);
                }
            }

            if (kind == 2)
            {
                return;
            }

            // The Bevel child is fetched or created on every call, but styled only when `_fresh`.
            // Index 0 draws it behind the image's other children, and ignoreLayout keeps a parent
            // layout group from positioning it.
            RectTransform rt = UiRect("Bevel", img.rectTransform, true);
            Image bv = Get<Image>(rt.gameObject);
            if (!_fresh)
            {
                return;
            }

            Stretch(rt, 0, 0, 0, 0);
            Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
            bv.sprite = Bevel;
            bv.type = Image.Type.Sliced;
            bv.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            bv.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
            bv.raycastTarget = false;
            rt.SetSiblingIndex(0);
        }

        RectTransform Card(Transform parent, string objName, Color color, float radius,
            RectOffset pad, float spacing)
        {
            RectTransform rt = UiRect(objName, parent, true);
            bool c = _fresh;
            Image img = Get<Image>(rt.gameObject);
            if (c)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // The multiplier falls as the radius grows, which makes the sliced corners draw
                // larger; radius 12 gives about 2.67.
                img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                VerticalLayoutGroup v = VLayout(rt, spacing, pad);
                v.childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }

            // The stroke sits outside the `_fresh` block, so it passes through StrokeChild on
            // every call.
            StrokeChild(rt, CRim, radius);
            return rt;
        }

        RectTransform InfoCard(Transform parent, string title)
        {
            // Radius 12 with tighter padding; the heading is added only for a non-empty title, in
            // ink faded to 65%.
            RectTransform rt = Card(parent, "Info Card", CPanelCard, 12f,
                new RectOffset(14, 14, 12, 14), 8f);
            if (!string.IsNullOrEmpty(title))
            {
                Txt(rt, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold,
                    TextAlignmentOptions.TopLeft, "Heading");
            }

            return rt;
        }

        RectTransform InfoBlock(Transform parent, string objName)
        {
            // Differs from InfoCard only in colour, a radius of 14 and roomier padding and
            // spacing, and it has no heading.
            return Card(parent, objName, CInfoCard, 14f,
                new RectOffset(16, 16, 14, 16), 9f);
        }

        void Section(Transform parent, string title)
        {
            Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Heading");
        }

        TabCard MakeTabCard(Transform parent, string title, string tag, string sub,
            UnityAction onClick)
        {
            // Builds a background, a glow overlay, a stroke, and a text column holding a title
            // with a tag and a subtitle, plus a chevron. The whole card acts as one button.
            RectTransform rt = UiRect("Tab Card", parent, true);
            bool c = _fresh;
            Image bg = Get<Image>(rt.gameObject);
            if (c)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                // 160/70 is about 2.29, the same corner scale Card would give for radius 14.
                bg.pixelsPerUnitMultiplier = 160f / 70f;
                bg.color = CardIdle;
                Depth(bg, 1);
            }

            RectTransform gt = UiRect("Glow", rt, true);
            bool cg = _fresh;
            Image glow = Get<Image>(gt.gameObject);
            if (cg)
            {
                // Stretched with a 1-unit inset on each side, and ignored by the card's horizontal
                // layout so it overlays instead of taking a slot.
                Stretch(gt, 1f, 1f, 1f, 1f);
                Get<LayoutElement>(gt.gameObject).ignoreLayout = true;
                glow.sprite = CardGlow;
                glow.type = Image.Type.Simple;
                glow.color = CAccent;
                glow.raycastTarget = false;
            }

            Image stroke = StrokeChild(rt, CRim, 14f);

            if (c)
            {
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(rt.gameObject);
                h.padding = new RectOffset(14, 12, 11, 12);
                h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }

            RectTransform col = VBox(rt, 5f, "Text Column");

            if (_fresh)
            {
                Flex(col.gameObject, 1f);
            }

            RectTransform head = HBox(col, 8f, TextAnchor.MiddleLeft, "Head");
            TextMeshProUGUI t1 = Txt(head, title, 19f, CInk, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh)
            {
                t1.textWrappingMode = TextWrappingModes.NoWrap;
            }

            RectTransform tagBox = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));

            TextMeshProUGUI t2 = Txt(col, sub, 16f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, "Subtitle");

            TextMeshProUGUI chev = Txt(rt, ">", 24f, CMuted, FontStyles.Bold,
                TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                LayoutElement le = Get<LayoutElement>(chev.gameObject);
                le.minWidth = le.preferredWidth = 16f;
                le.flexibleWidth = 0f;
            }

            Button btn = Get<Button>(rt.gameObject);
            if (c)
            {
                btn.targetGraphic = bg;
                ColorBlock cb = btn.colors;
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.4f;
                cb.fadeDuration = 0.15f;
                btn.colors = cb;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // Runtime listeners are cleared first, so building on an existing object doesn't stack
            // click handlers.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(rt.gameObject);

            TabCard tc = new TabCard
            {
                bg = bg, stroke = stroke, glow = glow,
                tagBg = tagBox.GetComponent<Image>(),
                title = t1,
                tag = tagBox.GetComponentInChildren<TextMeshProUGUI>(),
                sub = t2, chevron = chev
            };
            // Cards start off; ShowModeUI later turns on the one matching the active mode.
            SetTabOn(tc, false);
            return tc;
        }

        static void SetTabOn(TabCard c, bool on)
        {
            // A null card or one without a background is ignored. Every other part is optional and
            // skipped when missing.
            if (c == null || !c.bg)
            {
                return;
            }

            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke)
            {
                c.stroke.color = on ? CAccent : CRim;
            }

            if (c.glow)
            {
                c.glow.enabled = on;
            }

            if (c.chevron)
            {
                c.chevron.color = on ? CAccent : CMuted;
            }

            if (c.tag)
            {
                c.tag.color = on ? CAccent : CMuted;
            }

            if (c.tagBg)
            {
                // When on, the tag background is accent at 18% alpha; when off, it returns to the
                // same faint white SmallTag was given here.
                c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            }

            if (c.title)
            {
                c.title.color = on ? Color.white : CInk;
            }
        }

        RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            RectTransform rt = UiRect("Tag", parent, true);
            bool c = _fresh;
            Image img = Get<Image>(rt.gameObject);
            if (c)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // 3.2 matches the radius-10 case of the 32/radius rule used elsewhere.
                img.pixelsPerUnitMultiplier = 32f / 10f;
                img.color = bg;
                img.raycastTarget = false;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(rt.gameObject);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.padding = new RectOffset(9, 9, 2, 2);
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                LayoutElement le = Get<LayoutElement>(rt.gameObject);
                le.flexibleWidth = 0f;
                // The tag has a fixed height of 26 with a 22-high text inside and no flexible
                // width, so it never stretches the title row.
                le.preferredHeight = le.minHeight = 26f;
            }

            TextMeshProUGUI t = Txt(rt, text, 14f, fg, FontStyles.Bold,
                TextAlignmentOptions.Midline, "Text");
            if (c)
            {
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.lineSpacing = 0f;
                LayoutElement le = Get<LayoutElement>(t.gameObject);
                le.preferredHeight = le.minHeight = 22f;
            }

            return rt;
        }

        RectTransform ModeRow(Transform parent)
        {
            RectTransform rt = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                HorizontalLayoutGroup h = rt.GetComponent<HorizontalLayoutGroup>();
                // Forced expansion, together with the flexible width ModeCard sets, splits the row
                // evenly among its mode cards.
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = true;
            }

            return rt;
        }

        /// <summary>
        /// A negative icon skips the icon. Style 3 routes the card to the default branch of
        /// SetPillOn, giving it tab-card colours.
        /// </summary>
        Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            RectTransform rt = UiRect("Mode Card", parent, true);
            bool c = _fresh;
            Image bg = Get<Image>(rt.gameObject);
            if (c)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 160f / 60f;
                Flex(rt.gameObject, 1f);
                VerticalLayoutGroup v = Get<VerticalLayoutGroup>(rt.gameObject);
                v.padding = new RectOffset(8, 8, 12, 12);
                v.spacing = 6f;
                v.childAlignment = TextAnchor.MiddleCenter;
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
                Depth(bg, 1);
            }

            Image stroke = StrokeChild(rt, CRim, 12f);

            if (icon >= 0)
            {
                RectTransform ig = UiRect("Icon", rt, true);
                bool ci = _fresh;
                Image im = Get<Image>(ig.gameObject);
                if (ci)
                {
                    LayoutElement le = Get<LayoutElement>(ig.gameObject);
                    le.preferredHeight = le.minHeight = 34f;
                    im.sprite = IconSprite(icon);
                    im.preserveAspect = true;
                    im.raycastTarget = false;
                }
            }

            TextMeshProUGUI lbl = Txt(rt, text, 17f, CInk, FontStyles.Bold,
                TextAlignmentOptions.Center, "Text");

            Button btn = Get<Button>(rt.gameObject);
            if (c)
            {
                btn.targetGraphic = bg;
                ColorBlock cb = btn.colors;
                cb.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
                cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.3f;
                cb.fadeDuration = 0.15f;
                btn.colors = cb;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(rt.gameObject);
            Pill p = new Pill
            {
                button = btn, fill = bg, stroke = stroke, label = lbl,
                group = Get<CanvasGroup>(rt.gameObject), style = 3
            };
            SetPillOn(p, false);
            return p;
        }

        Pill MakePill(Transform parent, string text, int style, UnityAction onClick,
            float size)
        {
            RectTransform rt = UiRect("Button", parent, true);
            bool c = _fresh;
            Image bg = Get<Image>(rt.gameObject);
            // Style 0 derives its radius from the label size: size 21 gives (26.25 + 18) × 0.5 ≈
            // 22.1, so the multiplier is about 1.45. Every other style uses 10, giving 3.2.
            float radius = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (c)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 32f / radius;
                // Only style 1 gets the flat kind-2 depth treatment.
                if (style == 1)
                {
                    Depth(bg, 2);
                }
            }

            Image stroke = StrokeChild(rt, CLine, radius);

            if (c)
            {
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(rt.gameObject);
                h.padding = style == 0 ? new RectOffset(16, 16, 9, 10) :
                    new RectOffset(12, 12, 8, 9);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }

            TextMeshProUGUI lbl = Txt(rt, text, size, CInk, FontStyles.Bold,
                TextAlignmentOptions.Center, "Text");
            if (c)
            {
                lbl.textWrappingMode = TextWrappingModes.NoWrap;
            }

            Button btn = Get<Button>(rt.gameObject);
            if (c)
            {
                btn.targetGraphic = bg;
                ColorBlock cb = btn.colors;
                cb.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                cb.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // A white disabled tint leaves colours untouched; SetPillDisabled dims through the
                // CanvasGroup instead.
                cb.disabledColor = Color.white;
                cb.fadeDuration = 0.08f;
                btn.colors = cb;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            btn.onClick.RemoveAllListeners();
            // Unlike the tab and mode cards, a null handler is accepted here and leaves the button
            // with no runtime listener.
            if (onClick != null)
            {
                btn.onClick.AddListener(onClick);
            }

            Get<AtomicCardFX>(rt.gameObject);

            Pill p = new Pill
            {
                button = btn, fill = bg, stroke = stroke, label = lbl,
                group = Get<CanvasGroup>(rt.gameObject), style = style
            };
            SetPillOn(p, false);
            return p;
        }

        static void SetPillOn(Pill p, bool on)
        {
            if (p == null || !p.fill)
            {
                return;
            }

            // Style 0 idles on CCard/CLine and style 1 on CPanelCard/CRim with stage ink. Any
            // other style, such as 3 from ModeCard, uses CardIdle/CardActive. All of them turn
            // accent with a white label when on.
            switch (p.style)
            {
                case 0:
                    p.fill.color = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color = on ? Color.white : CInk;
                    break;
                case 1:
                    p.fill.color = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CStageInk;
                    break;
                default:
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        static void SetPillText(Pill p, string text)
        {
            // A null pill or one without a label leaves the text unchanged.
            if (p == null || !p.label)
            {
                return;
            }

            p.label.text = P(text);
        }

        static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button)
            {
                return;
            }

            // A disabled pill stops taking clicks and drops to 40% opacity; enabling it restores
            // full opacity.
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }
    }
}
