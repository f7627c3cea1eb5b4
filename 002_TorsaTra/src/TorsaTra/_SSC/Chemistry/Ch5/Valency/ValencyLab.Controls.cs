/*
 * Builds and restyles the lab's side-panel widgets: info cards, tab cards, mode cards, pills, tags
 * and pause buttons, plus the flash and tip overlays and the mode switch that shows one control
 * root and pane at a time. Each builder gets or creates a named child through UiRect, applies
 * sprite, layout, depth and button colours only when _fresh says the object is new, and always
 * refreshes text, stroke and click listener, so the same builder can run again over an existing
 * hierarchy. Builders return small holder objects (TabCard, Pill, PauseButton) whose references
 * let SetTabOn, SetPillOn, SetPillDisabled and UpdatePauseUI recolour or relabel widgets later
 * without searching the hierarchy.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    // Presentation layer: rounded cards, hairline strokes, a soft-shadow depth
    // treatment and accent-filled pill buttons. Every card carries the
    // AtomicCardFX brightening. Persisted objects are only styled when fresh
    // (build-once); sprites regenerate by persist key.
    public partial class ValencyLab : MonoBehaviour
    {
        // ---------- shared feedback ----------
        void ShowFlash(string title, string sub, float time)
        {
            // Without a flash label nothing is shown and _flashT is left unchanged.
            if (_flash == null) return;
            // The title is bold and tinted; a non-empty subtitle goes on a second line at 80%
            // size, while a null or empty one adds nothing, not even the line break.
            string body = "<b><color=#F8A5C8>" + title + "</color></b>" + (string.IsNullOrEmpty(sub) ? "" : "\n<size=80%>" + sub + "</size>");
            SetText(_flash, body);
            // The text sits inside a panel object, so the parent is what gets shown or hidden.
            _flash.transform.parent.gameObject.SetActive(true);
            // HideFlash resets this timer to zero along with hiding the panel.
            _flashT = time;
        }
        void HideFlash() { _flashT = 0; if (_flash != null) _flash.transform.parent.gameObject.SetActive(false); }
        void ShowTip(string s)
        {
            if (_tip == null) return;
            // A null or empty string hides the tip panel.
            bool w = !string.IsNullOrEmpty(s);
            _tip.transform.parent.gameObject.SetActive(w);
            // Text is written only when the tip is visible, so a hidden tip keeps its last text.
            if (w) SetText(_tip, s);
        }

        // ---------- mode switching ----------
        void ShowModeUI(int m)
        {
            // Exactly one index matches m, so one control root and one pane stay active; an m
            // outside 0 to TabCount-1 hides all of them and leaves every tab idle.
            for (int i = 0; i < TabCount; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                // _tabCards can hold fewer entries than TabCount, so tabs past its end are skipped
                // rather than indexed.
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // A vertical normalized position of 1 is the top of a ScrollRect, so each mode switch
            // opens the side panel scrolled to the top.
            if (_sideScroll != null) _sideScroll.verticalNormalizedPosition = 1f;
        }

        // Depth treatment: top light band + bottom shade, a tight drop shadow
        // (plus a soft one except for buttons), and (except for buttons) a raised
        // inner bevel child.
        void Depth(Image img, int kind) // 0 surface, 1 raised card, 2 button
        {
            if (img == null) return;
            // Gradient strength by kind: surface 0.10 light and 0.45 shade, raised card 0.14 and
            // 0.34, button 0.30 and 0.30. These values are set on every call.
            var mat = Get<AtomicGradient>(img.gameObject);
            mat.topLight    = kind == 2 ? 0.30f : (kind == 0 ? 0.10f : 0.14f);
            mat.bottomDark  = kind == 2 ? 0.30f : (kind == 0 ? 0.45f : 0.34f);
            // Shadows are added only when the object has none yet, so calling Depth again on the
            // same image never stacks extra shadows.
            if (img.GetComponent<Shadow>() == null)
            {
                var sh = img.gameObject.AddComponent<UnityEngine.UI.Shadow>();
                // Buttons get a 2-unit drop and everything else a 3-unit drop in the base colour.
                sh.effectColor = CDrop; sh.effectDistance = kind == 2 ? new Vector2(0, -2) : new Vector2(0, -3);
                if (kind != 2)
                {
                    var sh2 = img.gameObject.AddComponent<UnityEngine.UI.Shadow>();
                    // The second, softer shadow uses the drop colour at 0.45 strength and falls 10
                    // units below a surface or 7 below a raised card.
                    sh2.effectColor = Fade(CDrop, 0.45f); sh2.effectDistance = kind == 0 ? new Vector2(0, -10) : new Vector2(0, -7);
                }
            }
            if (kind == 2) return; // flat fill buttons read better without the bevel
            // The bevel is looked up or created even on a rebuild, but styled only when the UiRect
            // call just made it.
            var bv = UiRect("Bevel", img.rectTransform, true);
            var biv = Get<Image>(bv.gameObject);
            if (!_fresh) return;
            // The bevel covers its parent completely and is kept out of the layout group, so it
            // does not take a slot among the card's laid-out children.
            Stretch(bv, 0, 0, 0, 0);
            Get<LayoutElement>(bv.gameObject).ignoreLayout = true;
            // The bevel copies the parent's multiplier so its sliced corners match the parent's
            // rounding.
            biv.sprite = Bevel; biv.type = Image.Type.Sliced; biv.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            biv.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white; biv.raycastTarget = false;
            // Moving it to sibling index 0 draws it first, behind every other child of the card.
            bv.SetSiblingIndex(0);
        }

        // Persisted rounded panel/card (build-once).
        RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing)
        {
            var r = UiRect(objName, parent, true);
            // Freshness is captured right after this card's own UiRect call; the Depth and
            // StrokeChild calls that follow build further children.
            bool fresh = _fresh;
            var img = Get<Image>(r.gameObject);
            if (fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // The multiplier is 32 divided by the radius, so radius 12 gives about 2.67 and
                // radius 14 about 2.29.
                img.pixelsPerUnitMultiplier = 32f / radius; img.color = color;
                VLayout(r, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }
            // The stroke is refreshed even on a rebuild, which keeps it present when the card
            // already exists.
            StrokeChild(r, CRim, radius);
            return r;
        }

        // The "info card" used for objective / legend / tip blocks —
        // optional title, body children laid out by the caller.
        RectTransform InfoCard(Transform parent, string title)
        {
            // Info cards use radius 12 with 14/14/12/14 padding and 8 spacing; the caller adds
            // body children to the returned card.
            var c = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
            if (!string.IsNullOrEmpty(title))
                Txt(c, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return c;
        }

        // The rounded rows inside that card.
        RectTransform InfoBlock(Transform parent, string objName)
        {
            // Blocks differ from info cards only in fill colour, radius 14, slightly larger
            // padding and spacing 9.
            return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);
        }

        void Section(Transform parent, string title)
        {
            // Same heading style as the info-card title but a little more transparent, 0.62
            // against 0.65.
            Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }


        // A full-width rounded tab-menu card (title + tag on the first row, a
        // hint under it, a chevron, glow + depth + hover FX).
        TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityAction onClick)
        {
            var card = UiRect("Tab Card", parent, true);
            bool fresh = _fresh;
            var bg = Get<Image>(card.gameObject);
            if (fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced;
                // The ratio 14 over 6.125 works out to about 2.29 for the card fill.
                bg.pixelsPerUnitMultiplier = 14f / 6.125f;
                bg.color = CardIdle;
                Depth(bg, 1);
            }
            var glow = UiRect("Glow", card, true);
            // The glow has its own freshness flag because it is a separate child that may be new
            // while the card is not.
            bool gFresh = _fresh;
            var gImg = Get<Image>(glow.gameObject);
            if (gFresh)
            {
                // Inset by one unit on each side and excluded from layout so the horizontal group
                // does not treat it as a column.
                Stretch(glow, 1, 1, 1, 1); Get<LayoutElement>(glow.gameObject).ignoreLayout = true;
                gImg.sprite = CardGlow; gImg.type = Image.Type.Simple;
                gImg.color = CAccent; gImg.raycastTarget = false;
            }
            var stroke = StrokeChild(card, CRim, 14f);
            if (fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                hl.padding = new RectOffset(14, 12, 11, 12); hl.spacing = 10; hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }
            var col = VBox(card, 5f, "Text Column");
            // The text column takes all spare width, pushing the chevron to the right edge.
            if (_fresh) Flex(col.gameObject, 1f);
            var head = HBox(col, 8f, TextAnchor.MiddleLeft, "Head");
            var tit = Txt(head, title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            // No-wrap keeps the title on one row beside its tag.
            if (_fresh) tit.textWrappingMode = TextWrappingModes.NoWrap;
            var tg = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));
            var s = Txt(col, sub, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");
            var chev = Txt(card, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                // The chevron is held at a fixed 16-unit width and does not grow.
                var cle = Get<LayoutElement>(chev.gameObject); cle.minWidth = cle.preferredWidth = 16; cle.flexibleWidth = 0;
            }
            var b = Get<Button>(card.gameObject);
            if (fresh)
            {
                b.targetGraphic = bg;
                var c = b.colors;
                // Highlight channels above 1, scaled by the 1.4 colour multiplier, brighten the
                // tinted background on hover instead of darkening it.
                c.highlightedColor = new Color(1.12f, 1.12f, 1.15f); c.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                c.colorMultiplier = 1.4f; c.fadeDuration = 0.15f;
                b.colors = c;
                // Navigation is disabled so keyboard or gamepad input does not move selection
                // between cards.
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added on every build, even when the card is not fresh; earlier ones
            // are cleared first, so a reused card keeps one.
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(card.gameObject);
            var tcd = new TabCard { bg = bg, stroke = stroke, glow = gImg, tagBg = tg.GetComponent<Image>(),
                title = tit, tag = tg.GetComponentInChildren<TextMeshProUGUI>(), sub = s, chevron = chev };
            // Every new or rebuilt card starts idle; ShowModeUI turns on the card for the current
            // mode.
            SetTabOn(tcd, false);
            return tcd;
        }

        static void SetTabOn(TabCard c, bool on)
        {
            // A card without a background is left untouched entirely, even if its other parts
            // exist.
            if (c == null || c.bg == null) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke != null) c.stroke.color = on ? CAccent : CRim;
            if (c.glow != null) c.glow.enabled = on;
            if (c.chevron != null) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag != null) c.tag.color = on ? CAccent : CMuted;
            // The idle tag background matches the faint white SmallTag receives in MakeTabCard.
            if (c.tagBg != null) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            if (c.title != null) c.title.color = on ? Color.white : CInk;
        }

        // Rounded chip.
        RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            var tag = UiRect("Tag", parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(tag.gameObject);
            if (fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // The chip's multiplier is 7 over 2.1875, which is 3.2.
                img.pixelsPerUnitMultiplier = 7f / 2.1875f; img.color = bg; img.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(tag.gameObject);
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.padding = new RectOffset(9, 9, 2, 2);
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                // The chip is fixed at 26 units high and never stretches in width.
                var tle = Get<LayoutElement>(tag.gameObject); tle.flexibleWidth = 0; tle.preferredHeight = tle.minHeight = 26;
            }
            var t = Txt(tag, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                t.textWrappingMode = TextWrappingModes.NoWrap; t.lineSpacing = 0f;
                // The text row is 22 high inside the 26-unit chip, and zero line spacing keeps
                // one-line labels centred.
                var tle2 = Get<LayoutElement>(t.gameObject); tle2.preferredHeight = tle2.minHeight = 22;
            }
            return tag;
        }

        // The mode strip: a row that stretches its cards equally.
        RectTransform ModeRow(Transform parent)
        {
            var row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            // Forcing expansion on both axes gives every child an equal share of the row's width
            // and its full height.
            if (_fresh) { var hl = row.GetComponent<HorizontalLayoutGroup>(); hl.childForceExpandWidth = true; hl.childForceExpandHeight = true; }
            return row;
        }

        // A mode card for the side panel (fill + stroke, centred icon + label).
        class Pill
        {
            public Button button;
            public Image fill, stroke;
            public TextMeshProUGUI label;
            public CanvasGroup group;
            public int style; // 0 = frosted white action card, 1 = info-blue panel card, otherwise dark tab
        }

        /// <summary>
        /// Mode cards use style 3, which SetPillOn handles in its default branch as a dark tab, not
        /// either of the two named styles.
        /// </summary>
        Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            var card = UiRect("Mode Card", parent, true);
            bool fresh = _fresh;
            var fill = Get<Image>(card.gameObject);
            if (fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                // Flexible width 1 lets several cards in a ModeRow share the row evenly.
                Flex(card.gameObject, 1f);
                var vg = Get<VerticalLayoutGroup>(card.gameObject);
                vg.padding = new RectOffset(8, 8, 12, 12); vg.spacing = 6; vg.childAlignment = TextAnchor.MiddleCenter;
                vg.childControlWidth = vg.childControlHeight = true; vg.childForceExpandWidth = true; vg.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            var stroke = StrokeChild(card, CRim, 12f);
            // A negative icon index builds a label-only card with no icon child.
            if (icon >= 0)
            {
                var iconRT = UiRect("Icon", card, true);
                bool iconFresh = _fresh;
                var iconImg = Get<Image>(iconRT.gameObject);
                if (iconFresh)
                {
                    var le = Get<LayoutElement>(iconRT.gameObject);
                    le.preferredHeight = le.minHeight = 34;
                    // The icon sprite is set only when the icon child is new; a rebuild keeps
                    // whatever sprite it already has.
                    iconImg.sprite = IconSprite(icon);
                    iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;
                }
            }
            var label = Txt(card, text, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            var button = Get<Button>(card.gameObject);
            if (fresh)
            {
                button.targetGraphic = fill;
                var cb = button.colors;
                cb.highlightedColor = new Color(1.10f, 1.10f, 1.15f); cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.3f; cb.fadeDuration = 0.15f;
                button.colors = cb;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(onClick);
            Get<AtomicCardFX>(card.gameObject);
            // The CanvasGroup is fetched here so SetPillDisabled can fade the whole card later.
            var pill = new Pill { button = button, fill = fill, stroke = stroke, label = label, group = Get<CanvasGroup>(card.gameObject), style = 3 };
            SetPillOn(pill, false);
            return pill;
        }

        // The full-size pill for the actions sheet and background controls:
        // frosted white + stroke, or accent-filled.
        Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
        {
            var rt = UiRect("Button", parent, true);
            bool fresh = _fresh;
            var fill = Get<Image>(rt.gameObject);
            // Style 0 radius grows with the font size: size 16 gives (20 + 18) × 0.5 = 19 and a
            // multiplier of about 1.68; other styles use a fixed 10, giving 3.2.
            float ppm = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / ppm;
                // Only style 1 gets Depth, as kind 2, which adds the single tight shadow and no
                // bevel.
                if (style == 1) Depth(fill, 2); // accent pills read flat (no bevel)
            }
            // The stroke uses the same radius value as the fill so their corners line up.
            var stroke = StrokeChild(rt, CLine, ppm);
            if (fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(rt.gameObject);
                hl.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }
            var label = Txt(rt, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            var button = Get<Button>(rt.gameObject);
            if (fresh)
            {
                button.targetGraphic = fill;
                var c = button.colors;
                c.highlightedColor = new Color(0.92f, 0.92f, 0.95f); c.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // A white disabled tint leaves the fill colour as is; the faded look comes from
                // the CanvasGroup alpha set in SetPillDisabled.
                c.disabledColor = Color.white;
                c.fadeDuration = 0.08f;
                button.colors = c;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            button.onClick.RemoveAllListeners();
            // With a null callback old listeners are still cleared, so the button ends up with no
            // click listener.
            if (onClick != null) button.onClick.AddListener(onClick);
            Get<AtomicCardFX>(rt.gameObject);
            var pill = new Pill { button = button, fill = fill, stroke = stroke, label = label, group = Get<CanvasGroup>(rt.gameObject), style = style };
            SetPillOn(pill, false);
            return pill;
        }

        static void SetPillOn(Pill p, bool on)
        {
            if (p == null || p.fill == null) return;
            // Style 0 and 1 pills turn accent-filled with white text when on; every other style
            // value, including the 3 used by ModeCard, uses the dark tab colours.
            switch (p.style)
            {
                case 0: // frosted white action card
                    p.fill.color = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color = on ? Color.white : CInk;
                    break;
                case 1: // info-blue mode tile
                    p.fill.color = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CStageInk;
                    break;
                default: // dark top tab
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        /// <summary>
        /// Text passes through P before being assigned to the label.
        /// </summary>
        static void SetPillText(Pill p, string text) { if (p != null && p.label != null) p.label.text = P(text); }

        static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || p.button == null) return;
            // Disabling both blocks clicks and fades the pill to 0.4 opacity; enabling restores
            // full opacity.
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        class PauseButton { public Image icon; public TextMeshProUGUI label; }

        void Pause(Transform parent)
        {
            var btn = UiRect("Pause Button", parent, true);
            bool fresh = _fresh;
            var fill = Get<Image>(btn.gameObject);
            if (fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / 12f; fill.color = CPause;
                var hl = Get<HorizontalLayoutGroup>(btn.gameObject);
                hl.padding = new RectOffset(14, 14, 11, 11); hl.spacing = 10; hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(btn, CRim, 12f);
            var icon = UiRect("Icon", btn, true);
            bool iconFresh = _fresh;
            var iconImg = Get<Image>(icon.gameObject);
            if (iconFresh)
            {
                var le = Get<LayoutElement>(icon.gameObject);
                // The icon is a fixed 20 by 20 slot; its sprite is assigned only by UpdatePauseUI.
                le.minWidth = le.preferredWidth = le.preferredHeight = le.minHeight = 20;
                iconImg.preserveAspect = true;
                iconImg.raycastTarget = false;
            }
            // The label is written with the same string UpdatePauseUI uses while playing, so a new
            // button reads correctly before that method first runs.
            var label = Txt(btn, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            var b = Get<Button>(btn.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                var c = b.colors;
                c.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                c.colorMultiplier = 1.3f; c.fadeDuration = 0.12f;
                b.colors = c;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Removing TogglePause before adding it keeps one such listener per button across
            // rebuilds, while listeners added elsewhere stay.
            b.onClick.RemoveListener(TogglePause);
            b.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(btn.gameObject);
            // Each call appends a holder, so every pause button built is relabelled together by
            // UpdatePauseUI.
            _pauseBtns.Add(new PauseButton { icon = iconImg, label = label });
        }

        /// <summary>
        /// All pause buttons share the one _paused flag, so any of them toggles the same state.
        /// </summary>
        void TogglePause() { _paused = !_paused; UpdatePauseUI(); }

        void UpdatePauseUI()
        {
            // Both sprites are fetched by persist key; the painting delegate only describes how
            // each one is produced.
            var pauseSprite = PersistSprite("sprite_icon_pause", () => RadioactiveIcons.Paint(10, Color.white, 96), 0f);
            var playSprite = PersistSprite("sprite_icon_play", () => RadioactiveIcons.Paint(11, Color.white, 96), 0f);
            foreach (var pb in _pauseBtns)
            {
                // The Unity object check skips icons and labels whose objects have been destroyed;
                // while paused the play sprite is shown, otherwise the pause sprite.
                if (pb.icon) pb.icon.sprite = _paused ? playSprite : pauseSprite;
                if (pb.label) pb.label.text = P(_paused ? "চালান" : "থামান");
            }
        }
    }
}
