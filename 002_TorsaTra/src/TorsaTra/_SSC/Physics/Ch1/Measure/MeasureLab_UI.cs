/*
 * Builds and restyles the measurement lab's interface parts: pill buttons, a pause button, switch
 * rows, information rows, headers, point and example cards, a flow container and text labels. Each
 * builder asks UiRect for a child object and reads the shared _fresh flag straight away. Layout,
 * sprites and colours are applied only when that flag is set, while button listeners are refreshed
 * on every call, so running a builder again over existing objects rewires callbacks without
 * restyling them. Nested UiRect and Txt calls overwrite _fresh, which is why builders copy it into
 * locals before going deeper. The static setters later change what the builders returned, and
 * TogglePause with UpdatePauseUI keeps every registered pause button in step with _paused.
 */
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    // UI builders, paint and text setters.
    public partial class MeasureLab
    {
        // ═══════════ local helpers ═══════════
        Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size) {
            RectTransform go = UiRect("Button", parent);
            // Copied now because Txt below calls UiRect and overwrites _fresh, so each later 'if
            // (fresh)' still refers to this button object.
            bool fresh = _fresh;
            Image fill = Get<Image>(go.gameObject);
            // For style 0 this is half of an estimated pill height of size*1.25+18. For example,
            // size 18 gives (22.5+18)*0.5 = 20.25. Other styles use ActionGap. The same value
            // feeds the corner scaling and the stroke child, so the fill and stroke corners match.
            float thick = style == 0 ? (size * 1.25f + 18f) * 0.5f : ActionGap;
            if (fresh) {
                fill.sprite = Round; fill.type = Image.Type.Sliced;
                // A sliced sprite's corners shrink as pixelsPerUnitMultiplier grows, so 32/thick
                // ties the corner size to thick: about 1.58 for the size-18 tab above.
                fill.pixelsPerUnitMultiplier = 32f / thick;
                // The action buttons read as raised tiles, not flat chips:
                // the mirrored bottom-weighted shadow lifts them off the
                // page. The tabs and the small icon buttons keep the flat
                // look on purpose.
                if (style == 1) Depth(fill, 2);
            }
            // Two concentric fills = an inner stroke.
            Image stroke = StrokeChild(go, CLine, thick);
            if (fresh) {
                HorizontalLayoutGroup box = Get<HorizontalLayoutGroup>(go.gameObject);
                box.padding = style == 0
                    ? new RectOffset(16, 16, 9, 10)   // tabs / scenario
                    : new RectOffset(12, 12, 8, 9);   // graph / reset / mark
                box.childAlignment = TextAnchor.MiddleCenter;
                // The label is sized by the layout group at its preferred size rather than
                // stretched to fill the button.
                box.childControlWidth = box.childControlHeight = true;
                box.childForceExpandWidth = box.childForceExpandHeight = false;
            }
            // The label starts in CInk, but SetPillOn at the end repaints it in the colour for the
            // pill's style.
            TextMeshProUGUI label = Txt(go, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            Button button = Get<Button>(go.gameObject);
            if (fresh) {
                // ColorBlock tints multiply the target graphic's colour, so hover and press darken
                // whichever fill SetPillOn chose. Disabled is white (no tint) because
                // SetPillDisabled dims through the CanvasGroup alpha instead.
                button.targetGraphic = fill;
                ColorBlock colors = button.colors;
                colors.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                colors.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                colors.disabledColor = Color.white;
                colors.fadeDuration = 0.08f;
                button.colors = colors;
                // Navigation off keeps the pill out of keyboard and gamepad navigation.
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Earlier runtime listeners are cleared first, so a reused object keeps only the
            // current callback.
            button.onClick.RemoveAllListeners();
            // A null callback is accepted and leaves the button with no listener after the clear
            // above.
            if (onClick != null) button.onClick.AddListener(onClick);
            Get<AtomicCardFX>(go.gameObject);

            // The CanvasGroup fetched here is what SetPillDisabled later fades.
            Pill p = new Pill { button = button, fill = fill, stroke = stroke,
                                label = label, group = Get<CanvasGroup>(go.gameObject),
                                style = style };
            // Every pill starts in the off colours of its style, and callers switch it on later
            // through SetPillOn.
            SetPillOn(p, false);
            return p;
        }

        /// <summary>
        /// Three palettes are keyed by style. Styles 0 (tabs and scenario) and 1 (action buttons)
        /// fill with CAccent and use COnAccent ink when on. Any other style uses
        /// CardActive/CardIdle with white ink when on. Only the fill is checked for a destroyed
        /// object; the stroke and label are not checked separately.
        /// </summary>
        static void SetPillOn(Pill p, bool on) {
            if (p == null || !p.fill) return;
            Color fillColor, strokeColor, inkColor;
            switch (p.style) {
                case 0: fillColor = on ? CAccent : CCard;
                        strokeColor = on ? CAccent : CLine;
                        inkColor = on ? COnAccent : CInk; break;
                case 1: fillColor = on ? CAccent : CPanelCard;
                        strokeColor = on ? CAccent : CRim;
                        inkColor = on ? COnAccent : CStageInk; break;
                default: fillColor = on ? CardActive : CardIdle;
                        strokeColor = on ? CAccent : CRim;
                        inkColor = on ? Color.white : CInk; break;
            }
            p.fill.color = fillColor;
            p.stroke.color = strokeColor;
            p.label.color = inkColor;
        }

        static void SetPillText(Pill p, string text) {
            if (p == null || !p.label) return;
            // The text is passed through P before assignment, like the labels built by Txt. A null
            // pill or a destroyed label is ignored.
            p.label.text = P(text);
        }

        /// <summary>
        /// Disabling blocks clicks and fades the whole pill (fill, stroke and label) to 40% through
        /// the CanvasGroup. The button's own disabled tint is white, so this alpha is the only
        /// visual cue.
        /// </summary>
        static void SetPillDisabled(Pill p, bool disabled) {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        /// <summary>
        /// Builds a pause/resume button and adds it to _pauseBtns so TogglePause can update every
        /// copy. No sprite is given to the icon here, so the icon shows only once UpdatePauseUI has
        /// run.
        /// </summary>
        void Pause(Transform parent) {
            // Icon + label, centred.
            RectTransform go = UiRect("Pause Button", parent);
            bool fresh = _fresh;
            Image fill = Get<Image>(go.gameObject);
            if (fresh) {
                fill.sprite = Round; fill.type = Image.Type.Sliced;
                // 32/12 gives a fixed corner scale of about 2.67, the same one the switch rows and
                // point cards use.
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                fill.color = CPause;
                HorizontalLayoutGroup box = Get<HorizontalLayoutGroup>(go.gameObject);
                box.padding = new RectOffset(14, 14, 11, 11);
                box.spacing = 10; box.childAlignment = TextAnchor.MiddleCenter;
                box.childControlWidth = box.childControlHeight = true;
                box.childForceExpandWidth = box.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(go, CRim, 12f);
            RectTransform iconGo = UiRect("Icon", go);
            // fresh2 tracks the icon object. The later 'if (_fresh)' on the label reads the flag
            // that Txt has just set.
            bool fresh2 = _fresh;
            Image icon = Get<Image>(iconGo.gameObject);
            if (fresh2) {
                LayoutElement le = Get<LayoutElement>(iconGo.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 20f;
                icon.preserveAspect = true; icon.raycastTarget = false;
            }
            // The label starts with the same word UpdatePauseUI shows while not paused.
            TextMeshProUGUI label = Txt(go, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            Button button = Get<Button>(go.gameObject);
            if (fresh) {
                button.targetGraphic = fill;
                ColorBlock colors = button.colors;
                // colorMultiplier 1.3 scales the tint of every state, so even the normal state is
                // lifted above CPause, and hover (1.12 × 1.3 ≈ 1.46) lifts it further instead of
                // darkening it as the pills do.
                colors.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                colors.colorMultiplier = 1.3f;
                colors.fadeDuration = 0.12f;
                button.colors = colors;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Removing TogglePause before adding it keeps a single copy of this listener when the
            // button is rebuilt over an existing object, without touching other listeners.
            button.onClick.RemoveListener(TogglePause);
            button.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(go.gameObject);
            bool known = false;
            // Entries are matched by their icon Image, so rebuilding the same object does not
            // register it twice. Buttons built on different objects each get their own entry.
            foreach (PauseButton b in _pauseBtns) if (b.icon == icon) known = true;
            if (!known) _pauseBtns.Add(new PauseButton { icon = icon, label = label });
        }

        void TogglePause() {
            _paused = !_paused;
            UpdatePauseUI();
        }

        void UpdatePauseUI() {
            // Both sprites are requested on each call through PersistSprite, keyed by name, with a
            // callback that paints the matching RadioactiveIcons shape in white.
            Sprite pauseIcon = PersistSprite("sprite_icon_pause",
                () => RadioactiveIcons.Paint(RadioactiveIcons.Pause, Color.white));
            Sprite playIcon = PersistSprite("sprite_icon_play",
                () => RadioactiveIcons.Paint(RadioactiveIcons.Play, Color.white));
            foreach (PauseButton b in _pauseBtns) {
                // While paused, the button offers play, otherwise pause. Entries whose objects
                // were destroyed fail Unity's null check and are skipped, not removed.
                if (b.icon) b.icon.sprite = _paused ? playIcon : pauseIcon;
                if (b.label) b.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        static void ShowRow(SwitchRow row, bool on) {
            // SwitchRow keeps no reference to its row object, so the row is reached as the track's
            // parent, because Track is created directly under Switch Row. Deactivating the row
            // also takes it out of its layout.
            if (row == null || !row.track || !row.track.transform.parent) return;
            row.track.transform.parent.gameObject.SetActive(on);
        }

        /// <summary>
        /// Builds a tappable row with a label, a state word and a sliding-knob track, and returns
        /// it in the off state. The click only runs onClick and never moves the knob, so the caller
        /// keeps the SwitchRow and calls SetSwitch whenever the value changes.
        /// </summary>
        SwitchRow Switch(Transform parent, string text, UnityAction onClick) {
            RectTransform go = UiRect("Switch Row", parent);
            bool fresh = _fresh;
            Image fill = Get<Image>(go.gameObject);
            if (fresh) {
                fill.sprite = Round; fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                fill.color = CPanelCard;
                HorizontalLayoutGroup box = Get<HorizontalLayoutGroup>(go.gameObject);
                box.padding = new RectOffset(14, 12, 10, 10);
                box.spacing = 10; box.childAlignment = TextAnchor.MiddleLeft;
                box.childControlWidth = box.childControlHeight = true;
                box.childForceExpandWidth = box.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(go, CRim, 12f);
            TextMeshProUGUI label = Txt(go, text, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(label.gameObject);
            // The state text starts with the same word SetSwitch shows for off.
            TextMeshProUGUI state = Txt(go, "বন্ধ", 15f, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;
            RectTransform trackGo = UiRect("Track", go);
            bool fresh2 = _fresh;
            Image track = Get<Image>(trackGo.gameObject);
            if (fresh2) {
                LayoutElement le = Get<LayoutElement>(trackGo.gameObject);
                le.preferredWidth = le.minWidth = 46f;
                le.preferredHeight = le.minHeight = 26f;
                track.sprite = Round; track.type = Image.Type.Sliced;
                track.pixelsPerUnitMultiplier = 32f / 13f;
                track.raycastTarget = false;
            }
            RectTransform knobGo = UiRect("Knob", trackGo);
            bool fresh3 = _fresh;
            Image knob = Get<Image>(knobGo.gameObject);
            if (fresh3) {
                // The knob is anchored to the left-middle of the track, so anchoredPosition.x is
                // the knob centre measured from the track's left edge. SetSwitch sets it to 13 or
                // 33.
                knobGo.anchorMin = knobGo.anchorMax = new Vector2(0f, 0.5f);
                knobGo.pivot = new Vector2(0.5f, 0.5f);
                knobGo.sizeDelta = new Vector2(20f, 20f);
                knob.sprite = Round;
                knob.color = Color.white; knob.raycastTarget = false;
            }
            Button button = Get<Button>(go.gameObject);
            if (fresh) {
                // The whole row is one tap target.
                button.targetGraphic = fill;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            button.onClick.RemoveAllListeners();
            // Listeners are replaced rather than added, so a rebuilt row runs only the latest
            // callback.
            button.onClick.AddListener(onClick);
            SwitchRow r = new SwitchRow { track = track, knob = knobGo, state = state };
            SetSwitch(r, false);
            return r;
        }

        /// <summary>
        /// With the 46×26 track and the 20×20 knob, x = 13 places the knob over 3..23 and x = 33
        /// over 23..43. That leaves a 3-pixel margin at each end and 3 pixels above and below. The
        /// on state shares one Hex colour between track and state text; off uses a darker track and
        /// CMuted text.
        /// </summary>
        static void SetSwitch(SwitchRow s, bool on) {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71") : Hex("3a3f55");
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (!s.state) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71") : CMuted;
        }

        // ═══════════ information panel ═══════════

        // A label + right-aligned value row. Returns the value text.
        TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor) {
            RectTransform go = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            RectTransform dotGo = UiRect("Dot", go);
            bool fresh = _fresh;
            Image dotImage = Get<Image>(dotGo.gameObject);
            if (fresh) {
                LayoutElement le = Get<LayoutElement>(dotGo.gameObject);
                // A fully transparent dot colour gives the dot zero size, so the row effectively
                // starts with the label. The 8-pixel HBox spacing is still applied after the empty
                // dot.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0f ? 12f : 0f;
                dotImage.sprite = Round;
                dotImage.color = dot; dotImage.raycastTarget = false;
            }
            TextMeshProUGUI l = Txt(go, label, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject);
            TextMeshProUGUI v = Txt(go, value, 18f, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;
            // Only the value text is returned, so the caller can update it later, for instance
            // through SetText, while the label stays fixed.
            return v;
        }

        // Eyebrow above a small-tag chip, then a bold title. The eyebrow and
        // its tag chip show only when showInfoExtras is on.
        void InfoHeader(Transform parent, string eyebrow, string tag, string title) {
            RectTransform go = UiRect("Info Header", parent);
            if (_fresh) {
                VerticalLayoutGroup box = VLayout(go, 6f, new RectOffset(4, 4, 6, 2));
                box.childAlignment = TextAnchor.UpperLeft;
            }
            TextMeshProUGUI ey = Txt(go, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) ey.lineSpacing = 0f;
            RectTransform top = HBox(go, 8f, TextAnchor.MiddleLeft, "Top");
            SmallTag(top, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));
            // The extras are hidden only when the header is first built, so changing
            // showInfoExtras later does not show or hide an existing header.
            if (_fresh && !showInfoExtras) {
                ey.gameObject.SetActive(false);
                top.gameObject.SetActive(false);
            }
            TextMeshProUGUI l = Txt(go, title, 24f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            // A larger line spacing than the Txt default keeps a wrapped title readable.
            if (_fresh) l.lineSpacing = 18f;
        }

        // Numbered point cards.
        void PointCards(Transform parent, string[] items) {
            for (int i = 0; i < items.Length; i++) {
                RectTransform card = UiRect("Point Card", parent);
                bool fresh = _fresh;
                Image fill = Get<Image>(card.gameObject);
                if (fresh) {
                    fill.sprite = Round; fill.type = Image.Type.Sliced;
                    fill.pixelsPerUnitMultiplier = 32f / 12f;
                    fill.color = CInfoCard;
                    HorizontalLayoutGroup box = Get<HorizontalLayoutGroup>(card.gameObject);
                    box.padding = new RectOffset(12, 14, 12, 12);
                    box.spacing = 12f; box.childAlignment = TextAnchor.UpperLeft;
                    box.childControlWidth = box.childControlHeight = true;
                    box.childForceExpandWidth = box.childForceExpandHeight = false;
                    Depth(fill, 1);
                }
                StrokeChild(card, CRim, 12f);
                RectTransform badge = UiRect("Number", card);
                bool fresh2 = _fresh;
                Image badgeFill = Get<Image>(badge.gameObject);
                if (fresh2) {
                    LayoutElement le = Get<LayoutElement>(badge.gameObject);
                    le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 30f;
                    badgeFill.sprite = Round;
                    badgeFill.color = CTeal; badgeFill.raycastTarget = false;
                    Depth(badgeFill, 2);
                }
                // Numbering starts at 1: the item at index 0 shows MeasureContent.Bn(1). The dark
                // ink contrasts with the CTeal badge fill.
                TextMeshProUGUI n = Txt(badge, MeasureContent.Bn(i + 1), 17f, Hex("08201a"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (fresh2) {
                    // Stretch onto the badge.
                    Stretch(n.rectTransform, 0, 0, 0, 0);
                    n.textWrappingMode = TextWrappingModes.NoWrap;
                }
                TextMeshProUGUI l = Txt(card, items[i], 19f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                if (_fresh) {
                    Flex(l.gameObject);
                    l.lineSpacing = 18f;
                }
            }
        }

        // Worked examples — banded rows: a fixed icon lane, the text column,
        // a small tag chip. The header carries the bulb icon + count.
        void ExampleCards(Transform parent, MeasureContent.Example[] list) {
            // The header and the cards are all placed directly in parent as siblings. The count
            // comes from list.Length, so an empty array still produces the header with a zero
            // count and no cards.
            RectTransform head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh) head.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);
            RectTransform bulbGo = UiRect("Bulb", head);
            bool fresh = _fresh;
            Image bulbImage = Get<Image>(bulbGo.gameObject);
            if (fresh) {
                LayoutElement le = Get<LayoutElement>(bulbGo.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 26f;
                bulbImage.sprite = IconSprite(RadioactiveIcons.Bulb);
                bulbImage.preserveAspect = true; bulbImage.raycastTarget = false;
            }
            TextMeshProUGUI ht = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(ht.gameObject);
            Txt(head, MeasureContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");
            foreach (MeasureContent.Example ex in list) {
                RectTransform row = UiRect("Example Card", parent);
                bool fresh2 = _fresh;
                Image fill = Get<Image>(row.gameObject);
                if (fresh2) {
                    fill.sprite = Round; fill.type = Image.Type.Sliced;
                    fill.pixelsPerUnitMultiplier = 32f / 14f;
                    fill.color = CInfoCard;
                    HorizontalLayoutGroup box = Get<HorizontalLayoutGroup>(row.gameObject);
                    box.padding = new RectOffset(14, 14, 14, 14);
                    box.spacing = 12f; box.childAlignment = TextAnchor.UpperLeft;
                    box.childControlWidth = box.childControlHeight = true;
                    box.childForceExpandWidth = box.childForceExpandHeight = false;
                    Depth(fill, 1);
                }
                StrokeChild(row, CRim, 14f);
                RectTransform iconGo = UiRect("Icon", row);
                bool fresh3 = _fresh;
                Image icon = Get<Image>(iconGo.gameObject);
                if (fresh3) {
                    LayoutElement le = Get<LayoutElement>(iconGo.gameObject);
                    le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 48f;
                    // flexibleWidth 0 keeps the 48-pixel icon lane fixed while the flexed text
                    // column takes the rest of the row.
                    le.flexibleWidth = 0f;
                    // The icon is set only when the icon object is first created, so a reused row
                    // keeps the sprite it already had.
                    icon.sprite = IconSprite(ex.icon);
                    icon.preserveAspect = true; icon.raycastTarget = false;
                }
                RectTransform col = VBox(row, 6f, "Text Column"); if (_fresh) Flex(col.gameObject);
                RectTransform titleRow = HBox(col, 8f, TextAnchor.MiddleLeft, "Title Row");
                TextMeshProUGUI t = Txt(titleRow, ex.title, 20f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh) { Flex(t.gameObject); t.lineSpacing = 14f; }
                // The tag chip sits beside the title in the same row, tinted with a faded CTeal
                // background behind CTeal text.
                SmallTag(titleRow, ex.tag, CTeal, Fade(CTeal, 0.14f));
                TextMeshProUGUI bodyt = Txt(col, ex.body, 17f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) bodyt.lineSpacing = 16f;
            }
        }

        // A body text block.
        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text") {
            TextMeshProUGUI t = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }

        // A small eyebrow label row (accent) + an optional right note (muted).
        void SectionHeader(Transform parent, string title, string right) {
            RectTransform go = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            TextMeshProUGUI l = Txt(go, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(l.gameObject);
            // A null or empty note adds no Right text, leaving the title alone in the row.
            if (!string.IsNullOrEmpty(right))
                Txt(go, right, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }

        // A wrapping flow container for the pills.
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons") {
            RectTransform go = UiRect(objName, parent);
            bool fresh = _fresh;
            AtomicFlowLayout flow = Get<AtomicFlowLayout>(go.gameObject);
            // Spacing and the zero padding are applied only on creation, so passing new sx/sy to
            // an existing container has no effect.
            if (fresh) {
                flow.spacingX = sx;
                flow.spacingY = sy;
                flow.padding = new RectOffset(0, 0, 0, 0);
            }
            return go;
        }

        // ═══════════ text ═══════════
        static void SetText(TMP_Text t, string s) {
            // Returns early for a missing or destroyed text and when SameText reports no change.
            // Otherwise the string is run through Shaped and assigned only if it differs from what
            // is shown, so equal values never reassign TMP text.
            if (!t || SameText(t, s)) return;
            string v = Shaped(t, s);
            if (t.text != v) t.text = v;
        }

        /// <summary>
        /// Creates or reuses a text child. On a reused object it returns the component as it is,
        /// without applying the font, size, colour or the new string, so changing an existing
        /// label's text goes through SetText.
        /// </summary>
        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
                     FontStyles style = FontStyles.Normal,
                     TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
                     string objName = "Text")
        {
            RectTransform go = UiRect(objName, parent);
            bool fresh = _fresh;
            TextMeshProUGUI t = Get<TextMeshProUGUI>(go.gameObject);
            if (!fresh) return t;

            if (banglaFont) t.font = banglaFont;
            // The real size comes from Ch3Layout.TextSize, given the requested size and the
            // parent, rather than from size directly.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c; t.fontStyle = style; t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow;
            // raycastTarget off lets taps pass through labels to the buttons and rows beneath
            // them.
            t.richText = true; t.raycastTarget = false;
            // 8 is only the default: the body and card builders above override it with 14, 16 or
            // 18 for multi-line text.
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }
    }
}
