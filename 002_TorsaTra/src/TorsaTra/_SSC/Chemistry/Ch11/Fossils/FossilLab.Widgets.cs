/*
 * Builds the lab's reusable UI widgets (cards, tab cards, tags, mode cards, pills and pause
 * buttons) and switches their visual state. Each builder calls UiRect and reads _fresh right after
 * it, keeping a local copy, so one-time setup (sprite, layout, button colours) runs only when that
 * read is true; strokes, text children, listeners and card effects are handled on every call.
 * Builders return small handle objects (TabCard, Pill) or register PauseButton entries, and the
 * static SetTabOn, SetPillOn, SetPillText and SetPillDisabled later recolour or toggle those
 * handles without rebuilding anything. Pause buttons share the _paused flag, and UpdatePauseUI
 * refreshes all of them together.
 */
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    public partial class FossilLab : MonoBehaviour
    {
        /// Light-from-above / shade-below gradient on a pill or card. 0 card,
        /// 1 button, 2 badge (subtle directional shade only).
        private void Depth(Image img, int kind)
        {
            // A missing or destroyed image is ignored, so callers can pass optional images without
            // checks.
            if (!img) return;
            var g = Get<AtomicGradient>(img.gameObject);
            // Kind 2 gets top 0.3 and bottom 0.30, kind 0 gets 0.1 and 0.45, and any other kind (1
            // in practice) gets 0.14 and 0.34.
            g.topLight = kind == 2 ? 0.3f : (kind == 0 ? 0.1f : 0.14f);
            g.bottomDark = kind == 2 ? 0.30f : (kind == 0 ? 0.45f : 0.34f);
            // Shadows are added only when the object has none, so calling Depth again on the same
            // image does not stack more drop shadows.
            if (!img.GetComponent<Shadow>())
            {
                var s = img.gameObject.AddComponent<Shadow>();
                s.effectColor = CDrop;
                s.effectDistance = kind == 2 ? new Vector2(0, -2f) : new Vector2(0, -3f);
                // Badges keep a single 2-unit shadow, while cards and buttons get a second,
                // fainter and longer shadow: 10 units for kind 0 and 7 for other kinds.
                if (kind != 2)
                {
                    var s2 = img.gameObject.AddComponent<Shadow>();
                    s2.effectColor = Fade(CDrop, 0.45f);
                    s2.effectDistance = kind == 0 ? new Vector2(0, -10) : new Vector2(0, -7);
                }
            }
            // Badges stop here and get no bevel overlay.
            if (kind == 2) return;
            var bevRT = UiRect("Bevel", img.rectTransform, true);
            var bev = Get<Image>(bevRT.gameObject);
            // This _fresh is read after the Bevel UiRect call, so an existing bevel keeps its
            // current sprite and layout settings.
            if (!_fresh) return;
            Stretch(bevRT, 0, 0, 0, 0);
            // The bevel ignores layout so a parent layout group on the image does not place it as
            // a content child.
            Get<LayoutElement>(bevRT.gameObject).ignoreLayout = true;
            bev.sprite = Bevel;
            bev.type = Image.Type.Sliced;
            // Copying the multiplier makes the sliced bevel's corners match the rounded corners of
            // the image underneath.
            bev.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            bev.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
            bev.raycastTarget = false;
            // Sibling index 0 draws the bevel before the other children, so it sits under the
            // card's text and icons.
            bevRT.SetSiblingIndex(0);
        }

        /// <summary>
        /// Makes a rounded vertical-layout card. Radius must be positive, because the slice
        /// multiplier is 32 / radius; for example, 12 gives about 2.67 and 14 gives about 2.29.
        /// </summary>
        private RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad,
            float spacing)
        {
            var rt = UiRect(objName, parent, true);
            // The local copy keeps the value read after this UiRect call, because helper calls
            // made later read _fresh again.
            bool fresh = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                var vl = VLayout(rt, spacing, pad);
                vl.childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }

            // The rim stroke is applied on every call, including when the card already existed,
            // not just on first build.
            StrokeChild(rt, CRim, radius);
            return rt;
        }

        /// Card holding a leftbox-style header (<see cref="Txt" /> Heading).
        private RectTransform InfoCard(Transform parent, string title)
        {
            var rt = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
            // A null or empty title gives a card with no heading, leaving only the padded layout.
            if (!string.IsNullOrEmpty(title))
            {
                Txt(rt, title, 16, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            }

            return rt;
        }

        /// Inner weather-tone block (info rows / summary rows).
        private RectTransform InfoBlock(Transform parent, string objName)
        {
            return Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);
        }

        /// Small white section header ("Module Library", "Contents").
        private void Section(Transform parent, string title)
        {
            Txt(parent, title, 16, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }

        /// Module/element list card: title + small tag, subtitle, chevron.
        private TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityEngine.Events.UnityAction onClick)
        {
            // Builds a clickable row: a background with a depth effect, an accent glow overlay, a
            // rim stroke, a text column holding a title and tag with a subtitle below, and a
            // chevron. The returned handle is what SetTabOn recolours.
            var rt = UiRect("Tab Card", parent, true);
            bool fresh = _fresh;
            var bg = Get<Image>(rt.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 32f / 14f;
                bg.color = CardIdle;
                Depth(bg, 1);
            }

            var glowRT = UiRect("Glow", rt, true);
            // The glow has its own copy because it was created by a separate UiRect call and may
            // be new even when the card is not.
            bool freshGlow = _fresh;
            var glow = Get<Image>(glowRT.gameObject);
            if (freshGlow)
            {
                Stretch(glowRT, 1, 1, 1, 1);
                // The glow must ignore layout, or the card's HorizontalLayoutGroup would treat it
                // as a row item next to the text column.
                Get<LayoutElement>(glowRT.gameObject).ignoreLayout = true;
                glow.sprite = CardGlow;
                glow.type = Image.Type.Simple;
                glow.color = CAccent;
                glow.raycastTarget = false;
            }

            var stroke = StrokeChild(rt, CRim, 14f);
            if (fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(rt.gameObject);
                hl.padding = new RectOffset(14, 12, 11, 12);
                hl.spacing = 10f;
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }

            var colRT = VBox(rt, 5f, "Text Column");
            if (_fresh)
            {
                // Flexible width lets the text column take the spare row width, which pushes the
                // chevron to the right edge.
                Flex(colRT.gameObject, 1f);
            }

            var headRT = HBox(colRT, 8f, TextAnchor.MiddleLeft, "Head");
            var titleT = Txt(headRT, title, 19, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh)
            {
                titleT.textWrappingMode = TextWrappingModes.NoWrap;
            }

            var tagTag = SmallTag(headRT, tag, CMuted, new Color(1, 1, 1, 0.06f));
            // The tag's background image and its text are saved separately so SetTabOn can tint
            // each of them.
            var tg = tagTag.GetComponent<Image>();
            var tagT = tagTag.GetComponentInChildren<TextMeshProUGUI>();

            var subT = Txt(colRT, sub, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");

            var chev = Txt(rt, ">", 24, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                var le = Get<LayoutElement>(chev.gameObject);
                // The chevron is held at a fixed 16 units and does not grow, so long titles cannot
                // squeeze it away.
                le.minWidth = le.preferredWidth = 16f;
                le.flexibleWidth = 0f;
            }

            var btn = Get<Button>(rt.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                ColorBlock cb = btn.colors;
                // Unity multiplies state tints by colorMultiplier, so 1.12 × 1.4 ≈ 1.57 brightens
                // the card on hover, and the multiplier scales every other state tint as well.
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.4f;
                cb.fadeDuration = 0.15f;
                btn.colors = cb;
                // Navigation is turned off so keyboard or gamepad moves do not jump selection
                // between these cards.
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(rt.gameObject);
            var tc = new TabCard
            {
                bg = bg, stroke = stroke, glow = glow, tagBg = tg,
                title = titleT, tag = tagT, sub = subT, chevron = chev,
            };
            // New cards start in the idle look, so only SetTabOn(tc, true) makes one look
            // selected.
            SetTabOn(tc, false);
            return tc;
        }

        /// <summary>
        /// Switches a tab card between its idle and active palettes. A null handle or a missing
        /// background exits early, and each other part is checked on its own, so handles with
        /// destroyed pieces still partly update.
        /// </summary>
        private static void SetTabOn(TabCard c, bool on)
        {
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // The tag background goes from a faint white wash (alpha 0.06) to the accent at 18%
            // opacity.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1, 1, 1, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        /// Small rounded tag (e.g. "Active" / "0 of 3") next to a list title.
        private RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            // Makes a rounded label badge with no raycast hits, so clicks fall through to the card
            // it sits on.
            var rt = UiRect("Tag", parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / 10f;
                img.color = bg;
                img.raycastTarget = false;
                var tagHl = Get<HorizontalLayoutGroup>(rt.gameObject);
                tagHl.childAlignment = TextAnchor.MiddleCenter;
                tagHl.padding = new RectOffset(9, 9, 2, 2);
                tagHl.childControlWidth = tagHl.childControlHeight = true;
                tagHl.childForceExpandWidth = tagHl.childForceExpandHeight = false;
                var tagLe = Get<LayoutElement>(rt.gameObject);
                tagLe.flexibleWidth = 0f;
                // The 26-unit height is the 22-unit text height plus 2 units of top padding and 2
                // of bottom padding.
                tagLe.preferredHeight = tagLe.minHeight = 26f;
            }

            var tx = Txt(rt, text, 14, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                tx.textWrappingMode = TextWrappingModes.NoWrap;
                tx.lineSpacing = 0f;
                var le = Get<LayoutElement>(tx.gameObject);
                le.preferredHeight = le.minHeight = 22f;
            }

            return rt;
        }

        /// Horizontal row of mode pills that share the width equally.
        private RectTransform ModeRow(Transform parent)
        {
            var rt = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                var hl = rt.GetComponent<HorizontalLayoutGroup>();
                // Forcing expansion spreads the pills over equal shares of the row's width and
                // fills its height.
                hl.childForceExpandWidth = true;
                hl.childForceExpandHeight = true;
            }

            return rt;
        }

        /// Step / Zoomed mode as a large icon + label card (no number).
        private Pill ModeCard(Transform parent, string text, int icon, UnityEngine.Events.UnityAction onClick)
        {
            // Makes a mode-selection card with an optional icon above a centred label. It returns
            // a Pill with style 3, so SetPillOn uses the card palette (CardIdle or CardActive) for
            // it.
            var rt = UiRect("Mode Card", parent, true);
            bool fresh = _fresh;
            var fill = Get<Image>(rt.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                // Flex weight 1 lets each mode card take an equal share of a ModeRow.
                Flex(rt.gameObject, 1f);
                var vl = Get<VerticalLayoutGroup>(rt.gameObject);
                vl.padding = new RectOffset(8, 8, 12, 12);
                vl.spacing = 6f;
                vl.childAlignment = TextAnchor.MiddleCenter;
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = true;
                vl.childForceExpandHeight = false;
                Depth(fill, 1);
            }

            var stroke = StrokeChild(rt, CRim, 12f);
            // A negative icon index skips the icon, leaving a label-only card.
            if (icon >= 0)
            {
                var iRT = UiRect("Icon", rt, true);
                bool fi = _fresh;
                var iImg = Get<Image>(iRT.gameObject);
                if (fi)
                {
                    var ile = Get<LayoutElement>(iRT.gameObject);
                    ile.preferredHeight = ile.minHeight = 34f;
                    iImg.sprite = IconSprite(icon);
                    iImg.preserveAspect = true;
                    iImg.raycastTarget = false;
                }
            }

            var label = Txt(rt, text, 17, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            var button = Get<Button>(rt.gameObject);
            if (fresh)
            {
                button.targetGraphic = fill;
                ColorBlock cb = button.colors;
                cb.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
                cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.3f;
                cb.fadeDuration = 0.15f;
                button.colors = cb;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            button.onClick.AddListener(onClick);
            Get<AtomicCardFX>(rt.gameObject);
            var pc = new Pill
            {
                button = button, fill = fill, stroke = stroke, label = label,
                group = Get<CanvasGroup>(rt.gameObject), style = 3,
            };
            SetPillOn(pc, false);
            return pc;
        }

        private Pill MakePill(Transform parent, string text, int style, UnityEngine.Events.UnityAction onClick, float size)
        {
            var rt = UiRect("Button", parent, true);
            bool fresh = _fresh;
            var fill = Get<Image>(rt.gameObject);
            // Style 0 uses a radius of half the pill height, estimated as size × 1.25 + 18. For
            // example, size 18 gives (22.5 + 18) × 0.5 = 20.25, so the multiplier is 32 / 20.25 ≈
            // 1.58. Every other style uses a fixed 10.
            float rad = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / rad;
                // Only style 1 gets the subtle badge-style depth.
                if (style == 1)
                {
                    Depth(fill, 2);
                }
            }

            var stroke = StrokeChild(rt, CLine, rad);
            if (fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(rt.gameObject);
                hl.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }

            var label = Txt(rt, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (fresh)
            {
                label.textWrappingMode = TextWrappingModes.NoWrap;
            }

            var button = Get<Button>(rt.gameObject);
            if (fresh)
            {
                button.targetGraphic = fill;
                ColorBlock cb = button.colors;
                cb.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                cb.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // The disabled tint is white so the button does not darken itself; SetPillDisabled
                // dims it through the CanvasGroup alpha instead.
                cb.disabledColor = Color.white;
                cb.fadeDuration = 0.08f;
                button.colors = cb;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // A null callback gives a pill with no click action.
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }

            Get<AtomicCardFX>(rt.gameObject);
            var pill = new Pill
            {
                button = button, fill = fill, stroke = stroke, label = label,
                group = Get<CanvasGroup>(rt.gameObject), style = style,
            };
            SetPillOn(pill, false);
            return pill;
        }

        /// <summary>
        /// Recolours a pill by style: style 0 uses the CCard and CLine pair, style 1 uses
        /// CPanelCard and CRim, and every other style (such as 3 from ModeCard) uses CardIdle,
        /// CardActive and CRim. In all styles the accent colour marks the on state.
        /// </summary>
        private static void SetPillOn(Pill p, bool on)
        {
            if (p == null || !p.fill) return;
            if (p.style == 0)
            {
                p.fill.color = on ? CAccent : CCard;
                p.stroke.color = on ? CAccent : CLine;
                p.label.color = on ? Color.white : CInk;
            }
            else if (p.style == 1)
            {
                p.fill.color = on ? CAccent : CPanelCard;
                p.stroke.color = on ? CAccent : CRim;
                p.label.color = on ? Color.white : CStageInk;
            }
            else
            {
                p.fill.color = on ? CardActive : CardIdle;
                p.stroke.color = on ? CAccent : CRim;
                p.label.color = on ? Color.white : CInk;
            }
        }

        private static void SetPillText(Pill p, string text)
        {
            // A null handle or a missing label is ignored.
            if (p == null || !p.label)
            {
                return;
            }

            p.label.text = P(text);
        }

        private static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button)
            {
                return;
            }

            // The button stops responding, and the whole pill fades to 40% alpha through its
            // CanvasGroup.
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        private void Pause(Transform parent)
        {
            // Builds a pause/resume button with an icon and a label. The icon sprite is not set
            // here; it is filled in by UpdatePauseUI.
            var rt = UiRect("Pause Button", parent, true);
            bool fresh = _fresh;
            var fill = Get<Image>(rt.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                fill.color = CPause;
                var hl = Get<HorizontalLayoutGroup>(rt.gameObject);
                hl.padding = new RectOffset(14, 14, 11, 11);
                hl.spacing = 10f;
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(fill, 1);
            }

            StrokeChild(rt, CRim, 12f);
            var iconRT = UiRect("Icon", rt, true);
            bool fi = _fresh;
            var iconImg = Get<Image>(iconRT.gameObject);
            if (fi)
            {
                var ile = Get<LayoutElement>(iconRT.gameObject);
                // The icon is fixed at a 20 × 20 box so swapping between the pause and play
                // sprites does not shift the layout.
                ile.minWidth = ile.preferredWidth = ile.preferredHeight = ile.minHeight = 20f;
                iconImg.preserveAspect = true;
                iconImg.raycastTarget = false;
            }

            var label = Txt(rt, "থামান", 19, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh)
            {
                label.textWrappingMode = TextWrappingModes.NoWrap;
            }

            var button = Get<Button>(rt.gameObject);
            if (fresh)
            {
                button.targetGraphic = fill;
                ColorBlock cb = button.colors;
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.colorMultiplier = 1.3f;
                cb.fadeDuration = 0.12f;
                button.colors = cb;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // Every pause button calls the same TogglePause, so any one of them flips the shared
            // state.
            button.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(rt.gameObject);
            // Each call adds another entry, so UpdatePauseUI refreshes every pause button that was
            // built.
            _pauseBtns.Add(new PauseButton { icon = iconImg, label = label });
        }

        /// <summary>
        /// Flips the shared pause flag and then redraws all registered pause buttons so they agree.
        /// </summary>
        private void TogglePause()
        {
            _paused = !_paused;
            UpdatePauseUI();
        }

        private void UpdatePauseUI()
        {
            // Both sprites are fetched on each refresh through PersistSprite under fixed keys,
            // with a RadioactiveIcons painter passed as a delegate.
            Sprite pauseSp = PersistSprite("sprite_icon_pause", () => RadioactiveIcons.Paint(10, Color.white, 96), 0f);
            Sprite playSp = PersistSprite("sprite_icon_play", () => RadioactiveIcons.Paint(11, Color.white, 96), 0f);
            foreach (var p in _pauseBtns)
            {
                // Entries whose icon or label has been destroyed are skipped and do not stop the
                // other entries from updating.
                if (p.icon)
                {
                    // While paused, the button shows the play sprite and the matching label,
                    // offering to resume.
                    p.icon.sprite = _paused ? playSp : pauseSp;
                }

                if (p.label)
                {
                    p.label.text = P(_paused ? "চালান" : "থামান");
                }
            }
        }
    }
}
