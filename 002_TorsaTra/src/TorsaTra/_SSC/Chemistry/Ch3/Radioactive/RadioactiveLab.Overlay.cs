/*
 * Builds the lab's on-screen overlay and the styled pieces of its side panel, and switches their
 * look at run time. BuildOverlay makes a top flash banner, a bottom tip panel and a hint line
 * under it; ShowFlash, HideFlash and ShowTip then switch those panels on and off and fill in their
 * text. The factory methods (Card, MakeTabCard, ModeCard, MakePill, SmallTag) share one pattern:
 * styling runs only while _fresh is set, but strokes, text and click listeners are set up on every
 * call. Each factory ends by calling SetTabOn or SetPillOn with false, so every control starts in
 * its idle look. ShowModeUI, SetPillDisabled and SetPillText change them later.
 */
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    public partial class RadioactiveLab : MonoBehaviour
    {
        /// <summary>
        /// Creates the flash, tip and hint objects under _mid and keeps their text components in
        /// _flash, _tip and _hint. The flash and tip panels start hidden. The hint is left active.
        /// </summary>
        private void BuildOverlay()
        {
            // ── 방사선 섬광(G3) ──
            RectTransform f = UiRect("Flash", _mid);
            Image fi = Get<Image>(f.gameObject);
            if (_fresh)
            {
                // The flash is pinned to the top centre, 24 units below the top edge. The
                // ContentSizeFitter set below sizes it to its text plus padding, so long titles
                // widen the box instead of wrapping.
                f.anchorMin = (f.anchorMax = new Vector2(0.5f, 1f));
                f.pivot = new Vector2(0.5f, 1f);
                f.anchoredPosition = new Vector2(0f, -24f);
                // Sliced sprite with multiplier 32/14 (about 2.29), so the corner radius of the
                // Round sprite renders at roughly 14 units.
                fi.sprite = Round; fi.type = Image.Type.Sliced; fi.pixelsPerUnitMultiplier = 32f / 14f;
                fi.color = Hex("0a0e1e", 0.9f); fi.raycastTarget = false;
                var vg = Get<VerticalLayoutGroup>(f.gameObject);
                vg.padding = new RectOffset(22, 22, 12, 14); vg.childAlignment = TextAnchor.MiddleCenter;
                vg.childControlWidth = vg.childControlHeight = true; vg.childForceExpandWidth = vg.childForceExpandHeight = false;
                var csf = Get<ContentSizeFitter>(f.gameObject);
                csf.horizontalFit = csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(f, CAccent, 14f);
            _flash = Txt(f, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            // No wrapping, so the ContentSizeFitter widens the box rather than breaking the line.
            if (_fresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            f.gameObject.SetActive(false);

            // ── 해설(G2) — 짙은 남색 판 ──
            RectTransform t = UiRect("Tip", _mid);
            Image ti = Get<Image>(t.gameObject);
            if (_fresh)
            {
                // Stretches across the bottom edge. The -48 width inset leaves 24 units free on
                // each side. The height comes from the ContentSizeFitter, so the panel grows
                // upward from 48 units above the bottom.
                t.anchorMin = new Vector2(0f, 0f); t.anchorMax = new Vector2(1f, 0f); t.pivot = new Vector2(0.5f, 0f);
                t.anchoredPosition = new Vector2(0f, 48f);
                t.sizeDelta = new Vector2(-48f, 0f);
                ti.sprite = Round; ti.type = Image.Type.Sliced; ti.pixelsPerUnitMultiplier = 72f / 27f;
                ti.color = Hex("0d1b3e", 0.72f); ti.raycastTarget = false;
                var vg = Get<VerticalLayoutGroup>(t.gameObject);
                vg.padding = new RectOffset(16, 16, 10, 12); vg.childControlWidth = vg.childControlHeight = true; vg.childForceExpandWidth = true; vg.childForceExpandHeight = false;
                Get<ContentSizeFitter>(t.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(t, Hex("4dabf7", 0.45f), 12f);
            _tip = Txt(t, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (_fresh) _tip.lineSpacing = 14f;
            t.gameObject.SetActive(false);

            // ── 가이드(G4) ──
            RectTransform h = UiRect("Hint", _mid);
            _hint = Get<TextMeshProUGUI>(h.gameObject);
            if (_fresh)
            {
                // A full-width strip from 14 to 44 units above the bottom. It sits just under the
                // tip panel, which starts at 48.
                h.anchorMin = new Vector2(0f, 0f); h.anchorMax = new Vector2(1f, 0f); h.pivot = new Vector2(0.5f, 0f);
                h.anchoredPosition = new Vector2(0f, 14f);
                h.sizeDelta = new Vector2(0f, 30f);
                // The font is replaced only when banglaFont is assigned; otherwise the TextMeshPro
                // default stays.
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17f;
                _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center;
                _hint.raycastTarget = false;
            }
        }

        /// <summary>
        /// The title is shown bold in a fixed pink colour, and sub goes on a second line at 80%
        /// size. For example, ShowFlash("Alpha", "", 2f) shows only the coloured bold title, and
        /// the time 2 is stored in _flashT.
        /// </summary>
        private void ShowFlash(string title, string sub, float time)
        {
            if (!_flash) return;
            string s = "<b><color=#F8A5C8>" + title + "</color></b>" + (string.IsNullOrEmpty(sub) ? "" : "\n<size=80%>" + sub + "</size>");
            SetText(_flash, s);
            // The text's parent is the "Flash" panel, so the whole box appears, not just the
            // label.
            _flash.transform.parent.gameObject.SetActive(true);
            _flashT = time;
        }
        /// <summary>
        /// Zeroes _flashT and hides the flash panel. The panel is skipped when _flash is missing.
        /// </summary>
        private void HideFlash() { _flashT = 0f; if (_flash) _flash.transform.parent.gameObject.SetActive(false); }

        /// <summary>
        /// A null or empty string hides the tip panel. Its old text is left in place and shows
        /// again on the next non-empty call.
        /// </summary>
        private void ShowTip(string s)
        {
            if (!_tip) return;
            bool on = !string.IsNullOrEmpty(s);
            _tip.transform.parent.gameObject.SetActive(on);
            if (on) SetText(_tip, s);
        }

        /// <summary>m번째 모드의 전용 컨트롤만 펼친다 — 잔여 라벨·스피너가 다른 모드에 남지 않게.</summary>
        private void ShowModeUI(int m)
        {
            // The count is fixed at 5, so _ctrlRoots and _panes need at least five slots. Any m
            // outside 0 to 4 hides every control root and pane and shows every tab as idle.
            for (int i = 0; i < 5; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                // Tab cards are only touched if they exist, so a list shorter than five is
                // allowed.
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // A normalized position of 1 is the top of the scroll view, so each mode switch starts
            // at the top of its controls.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>카드·버튼이 떠 보이도록 AtomicGradient + Shadow + 바깥 Bevel을 단다.
        /// kind 0 = 패널(가장 높음) · 1 = 카드/버튼 · 2 = 영역 경계선(광택 없이 얕은 그림자만).</summary>
        private void Depth(Image img, int kind)
        {
            // Does nothing for a missing image. Callers style through here only inside their
            // _fresh blocks.
            if (!img) return;
            var gradient = Get<AtomicGradient>(img.gameObject);
            // Panels get less top light (0.1) and a darker bottom (0.45) than cards and buttons
            // (0.14 and 0.34). Boundary lines use 0.3 for both.
            gradient.topLight = kind == 0 ? 0.1f : kind == 2 ? 0.3f : 0.14f;
            // So gradient values work out as: kind 0 gives 0.1/0.45, kind 2 gives 0.3/0.3, and any
            // other kind, such as 1, gives 0.14/0.34.
            gradient.bottomDark = kind == 0 ? 0.45f : kind == 2 ? 0.3f : 0.34f;
            // Shadows are added only when the object has none yet, so calling Depth again does not
            // stack more of them.
            if (!img.GetComponent<Shadow>())
            {
                Shadow sh = img.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop;
                // The first shadow is a tight drop of 3 units (2 for boundary lines).
                sh.effectDistance = kind == 2 ? new Vector2(0f, -2f) : new Vector2(0f, -3f);
                if (kind != 2)
                {
                    // Panels and cards get a second, softer shadow further down (10 units for
                    // panels, 7 for cards) for a layered lift.
                    Shadow sh2 = img.gameObject.AddComponent<Shadow>();
                    sh2.effectColor = Fade(CDrop, 0.45f);
                    sh2.effectDistance = kind == 0 ? new Vector2(0f, -10f) : new Vector2(0f, -7f);
                }
            }
            if (kind == 2) return;                         // 경계선은 광택을 달지 않는다
            // The bevel child is created even when _fresh is false, but it is styled only in the
            // fresh pass below.
            RectTransform sp = UiRect("Bevel", img.rectTransform);
            Image bv = Get<Image>(sp.gameObject);
            if (!_fresh) return;
            Stretch(sp, 0f, 0f, 0f, 0f);
            // ignoreLayout keeps the bevel out of the parent's layout group, so it overlays the
            // card instead of taking a slot.
            Get<LayoutElement>(sp.gameObject).ignoreLayout = true;
            // Copies the parent's pixelsPerUnitMultiplier, so the bevel's corners match the card's
            // corners.
            bv.sprite = Bevel; bv.type = Image.Type.Sliced; bv.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            // 패널은 알파 0.8, 카드/버튼은 흰색 그대로.
            bv.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
            bv.raycastTarget = false;
            // Sibling index 0 draws the bevel first, behind the card's other children.
            sp.SetSiblingIndex(0);
        }

        /// <summary>말랑한 흰 스타일 카드/패널.</summary>
        private RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing)
        {
            // Fills, lays out and lifts the card only on the fresh pass. The rim stroke is set up
            // on every call.
            RectTransform card = UiRect(objName, parent);
            Image img = Get<Image>(card.gameObject);
            if (_fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // The multiplier is 32 divided by radius. For example, radius 12 gives about 2.67
                // and radius 14 about 2.29, so a larger radius gives rounder corners.
                img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                VerticalLayoutGroup layout = VLayout(card, spacing, pad);
                layout.childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }
            StrokeChild(card, CRim, radius);
            return card;
        }

        /// <summary>굵은 제목 + 회색 본문을 담는 정보 칸 — 본문은 아래에 붙여 이어서 쌓는다.
        /// 제목이 null/빈 문자열이면 헤딩을 두지 않는다(본문이 맨 위에서 시작).</summary>
        private RectTransform InfoCard(Transform parent, string title = null)
        {
            // A panel-toned card with 12 radius, 14/14/12/14 padding and 8 spacing. Body rows are
            // added later by callers, stacked under the optional heading.
            RectTransform card = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
            // Heading/Subheading 스타일
            if (!string.IsNullOrEmpty(title))
                Txt(card, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return card;
        }

        /// <summary>굵은 핵심 값 + 회색 보충이 한 칸에 묶인 작은 정보 블록.</summary>
        private RectTransform InfoBlock(Transform parent, string objName)
        {
            // Uses the CInfoCard colour and slightly larger radius, padding and spacing than
            // InfoCard, and adds no heading.
            return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);
        }

        /// <summary>
        /// Adds only a bold heading text to parent, with no card around it.
        /// </summary>
        private void Section(Transform parent, string title)
        {
            Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }

        /// <summary>행 버튼 카드. 선택 시 강조 채움 + 강조 외곽선 + 뒤에서 번지는 glow. 경계선을 항상 둔다.</summary>
        private TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityAction onClick)
        {
            // The child order is: bevel (moved to index 0 by Depth), glow, stroke, then the text
            // column and the chevron. The layout group lays out only the children that do not
            // ignore layout.
            RectTransform card = UiRect("Tab Card", parent);
            Image bg = Get<Image>(card.gameObject);
            if (_fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 14f;
                bg.color = CardIdle;
                Depth(bg, 1);
            }

            // 뒤에서 번지는 glow — 비활성으로 시작(SetTabOn이 켠다).
            RectTransform gp = UiRect("Glow", card);
            Image gl = Get<Image>(gp.gameObject);
            if (_fresh)
            {
                // The glow fills the card apart from the 1-unit Stretch values, and ignores layout
                // so the row does not count it as a child.
                Stretch(gp, 1f, 1f, 1f, 1f);
                Get<LayoutElement>(gp.gameObject).ignoreLayout = true;
                gl.sprite = CardGlow; gl.type = Image.Type.Simple; gl.color = CAccent; gl.raycastTarget = false;
            }

            // 항상 보이는 외곽선 — 카드가 어디서 끝나는지 보여 주고, 선택 시 강조색으로 바뀐다.
            Image stroke = StrokeChild(card, CRim, 14f);

            if (_fresh)
            {
                HorizontalLayoutGroup hl = Get<HorizontalLayoutGroup>(card.gameObject);
                hl.padding = new RectOffset(14, 12, 11, 12); hl.spacing = 10f; hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }

            RectTransform col = VBox(card, 5f, "Text Column");
            // The text column takes the flexible width, which pushes the chevron to the right
            // edge.
            if (_fresh) Flex(col.gameObject, 1f);
            RectTransform head = HBox(col, 8f, TextAnchor.MiddleLeft, "Head");
            TextMeshProUGUI ttl = Txt(head, title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) ttl.textWrappingMode = TextWrappingModes.NoWrap;
            // Badge/Pill — 둥근 태그 칩
            RectTransform tagPill = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));
            TextMeshProUGUI s = Txt(col, sub, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");
            TextMeshProUGUI chev = Txt(card, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                LayoutElement le2 = Get<LayoutElement>(chev.gameObject);
                // The chevron is fixed at 16 wide and never stretches.
                le2.minWidth = le2.preferredWidth = 16f; le2.flexibleWidth = 0f;
            }

            Button b = Get<Button>(card.gameObject);
            if (_fresh)
            {
                b.targetGraphic = bg;
                ColorBlock cb = b.colors;
                // Channels above 1, with a multiplier of 1.4, brighten the card on hover. The
                // pressed colour darkens it slightly.
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f); cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.4f; cb.fadeDuration = 0.15f; b.colors = cb;
                b.navigation = new Navigation { mode = Navigation.Mode.None };         // 키보드 내비게이션은 켜지 않는다
            }
            // Added on every call, even when _fresh is false, so every build attaches its own
            // listener.
            b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(card.gameObject);

            // The tag's Image is on the pill itself and its label is the first TextMeshProUGUI
            // under it, which SmallTag creates as "Text".
            TabCard c = new TabCard { bg = bg, stroke = stroke, glow = gl, tagBg = tagPill.GetComponent<Image>(), title = ttl, tag = tagPill.GetComponentInChildren<TextMeshProUGUI>(), sub = s, chevron = chev };
            // Starts idle, so the glow is off and the colours are at rest until ShowModeUI or a
            // caller selects it.
            SetTabOn(c, false);
            return c;
        }

        /// <summary>
        /// Returns early for a null card or missing background. Every other part is optional and is
        /// skipped when absent.
        /// </summary>
        private static void SetTabOn(TabCard c, bool on)
        {
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // When selected, the tag chip takes a light accent tint; when idle, a near-transparent
            // white, the same colour MakeTabCard passes to SmallTag.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        /// <summary>카드에 붙는 둥근 칩 — 짧은 표식(Badge/Pill).</summary>
        private RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            RectTransform pill = UiRect("Tag", parent);
            Image img = Get<Image>(pill.gameObject);
            if (_fresh)
            {
                // Multiplier 32/10 gives a corner radius of about 10 units.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 32f / 10f;
                img.color = bg; img.raycastTarget = false;
                HorizontalLayoutGroup hl = Get<HorizontalLayoutGroup>(pill.gameObject);
                hl.childAlignment = TextAnchor.MiddleCenter; hl.padding = new RectOffset(9, 9, 2, 2);
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                LayoutElement le = Get<LayoutElement>(pill.gameObject);
                // The pill is fixed at 26 high: the 22-unit label row plus 2 units of padding
                // above and below.
                le.flexibleWidth = 0f; le.preferredHeight = le.minHeight = 26f;
            }
            TextMeshProUGUI label = Txt(pill, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh)
            {
                label.textWrappingMode = TextWrappingModes.NoWrap; label.lineSpacing = 0f;
                // 칠해진 pill 높이는 라벨 행이 좌우한다 — 행을 22로 못박는다.
                LayoutElement el = Get<LayoutElement>(label.gameObject);
                el.preferredHeight = el.minHeight = 22f;
            }
            return pill;
        }

        /// <summary>모드 카드를 같은 폭·같은 높이로 채우는 행.</summary>
        private RectTransform ModeRow(Transform parent)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                HorizontalLayoutGroup hl = row.GetComponent<HorizontalLayoutGroup>();
                // With width and height forced to expand, each card gets an equal share of the row
                // and they all match the tallest one.
                hl.childForceExpandWidth = true;
                hl.childForceExpandHeight = true;           // 카드끼리 높이 동일
            }
            return row;
        }

        /// <summary>모드 카드 — 위 아이콘 + 아래 모드 라벨의 세로 레이아웃. 선택 시 강조 하이라이트.</summary>
        private Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            RectTransform card = UiRect("Mode Card", parent);
            Image fill = Get<Image>(card.gameObject);
            if (_fresh)
            {
                // Uses the same 72/27 multiplier (about 2.67) as the tip panel, for a corner
                // radius near 12 units.
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 72f / 27f;
                Flex(card.gameObject, 1f);                           // 행을 등분한다
                VerticalLayoutGroup vg = Get<VerticalLayoutGroup>(card.gameObject);
                vg.padding = new RectOffset(8, 8, 12, 12); vg.spacing = 6f; vg.childAlignment = TextAnchor.MiddleCenter;
                vg.childControlWidth = vg.childControlHeight = true; vg.childForceExpandWidth = true; vg.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            Image stroke = StrokeChild(card, CRim, 12f);

            // A negative icon index builds a card with a label only.
            if (icon >= 0)
            {
                RectTransform iconRect = UiRect("Icon", card);
                Image iconImage = Get<Image>(iconRect.gameObject);
                if (_fresh)
                {
                    LayoutElement le = Get<LayoutElement>(iconRect.gameObject);
                    // The icon row is fixed at 34 high, and preserveAspect keeps the sprite from
                    // stretching into that row.
                    le.preferredHeight = le.minHeight = 34f;
                    iconImage.sprite = IconSprite(icon);
                    iconImage.preserveAspect = true;
                    iconImage.raycastTarget = false;
                }
            }

            TextMeshProUGUI label = Txt(card, text, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            Button b = Get<Button>(card.gameObject);
            if (_fresh)
            {
                b.targetGraphic = fill;
                ColorBlock cb = b.colors;
                cb.highlightedColor = new Color(1.1f, 1.1f, 1.15f); cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.3f; cb.fadeDuration = 0.15f; b.colors = cb;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(card.gameObject);

            // Style 3 has no case of its own in SetPillOn, so it falls to the default branch.
            Pill p = new Pill { button = b, fill = fill, stroke = stroke, label = label, group = Get<CanvasGroup>(card.gameObject), style = 3 }; // style 3 = 모드 카드
            SetPillOn(p, false);
            return p;
        }

        /// <summary>알약 버튼. style 0=주동작(강조 채움+흰 글씨) · 1=패널 위 버튼(밝은 면에 얇은 틀) · 2=한줄(카드 톤 채움+틀). size는 글자 크기.</summary>
        private Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size = 16f)
        {
            RectTransform card = UiRect("Button", parent);
            Image fill = Get<Image>(card.gameObject);
            // A style 0 radius is half the estimated button height, giving fully round ends. For
            // example, size 16 gives (20 + 18) × 0.5 = 19, so the multiplier is 32/19 (about
            // 1.68). Other styles use radius 10, so the multiplier is 3.2.
            float radius = style == 0 ? ((size * 1.25f) + 18f) * 0.5f : 10f;
            if (_fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / radius;
                // Style 0 and style 2 get no gradient or shadow at all.
                if (style == 1) Depth(fill, 2);             // style 1만 얕게 띄운다
            }
            Image stroke = StrokeChild(card, CLine, radius);
            if (_fresh)
            {
                HorizontalLayoutGroup hl = Get<HorizontalLayoutGroup>(card.gameObject);
                hl.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }
            TextMeshProUGUI label = Txt(card, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            Button b = Get<Button>(card.gameObject);
            if (_fresh)
            {
                b.targetGraphic = fill;
                ColorBlock cb = b.colors;
                cb.highlightedColor = new Color(0.92f, 0.92f, 0.95f); cb.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // A white disabled colour leaves the fill untinted. Dimming comes from the
                // CanvasGroup alpha in SetPillDisabled instead.
                cb.disabledColor = Color.white;
                cb.fadeDuration = 0.08f; b.colors = cb;
                b.navigation = new Navigation { mode = Navigation.Mode.None };      // 키보드 내비게이션은 켜지 않는다
            }
            // A null onClick is allowed and simply attaches nothing, for a button wired up
            // elsewhere.
            if (onClick != null) b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(card.gameObject);
            Pill p = new Pill { button = b, fill = fill, stroke = stroke, label = label, group = Get<CanvasGroup>(card.gameObject), style = style };
            SetPillOn(p, false);
            return p;
        }

        /// <summary>알약의 선택 표시.</summary>
        private static void SetPillOn(Pill p, bool on)
        {
            // Only fill is checked here. The style 0 and 1 branches also set stroke and label
            // directly.
            if (p == null || !p.fill) return;
            // Style 0 sits on the CCard colour, style 1 on CPanelCard with CStageInk text, and
            // every other style (2 and the mode cards' 3) on the tab card idle/active colours.
            switch (p.style)
            {
                case 0:                                        // 주동작 — 채움식
                    p.fill.color = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color = on ? Color.white : CInk;
                    break;
                case 1:                                        // 패널 위 버튼 — 밝은 면 + 얇은 틀. 선택은 채움+흰 글씨.
                    p.fill.color = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CStageInk;
                    break;
                default:                                       // 한줄 · 모드 카드(3) — 채움·선택, 틀, 글씨
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        /// <summary>버튼 글자 바꾸기.</summary>
        private static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            // The label gets the text after it passes through P, not the raw string.
            p.label.text = P(text);
        }

        /// <summary>비활성 시 알파를 낮춘다.</summary>
        private static void SetPillDisabled(Pill p, bool disabled)
        {
            // Requires button, then also uses group, which every Pill made by the factories here
            // carries.
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            // Together with the white disabledColor, a disabled pill keeps its colours but fades
            // to 40% opacity, its children included.
            p.group.alpha = disabled ? 0.4f : 1f;
        }
    }
}
