/*
 * Builds the lab panel's UI widgets out of child RectTransforms: a pause/play button, on/off
 * switch rows, info rows and headers, numbered point cards, example cards, scroll areas and small
 * layout helpers. Each widget starts with a UiRect call, and the _fresh value read after it
 * decides whether styling and layout settings are applied; click listeners and list registrations
 * are added either way. Pause buttons are recorded in _pauseBtns so that TogglePause and
 * UpdatePauseUI can swap every button's icon and label together. Switch returns a SwitchRow that
 * SetSwitch repaints. Display strings go through P before they reach a text component.
 */
using System;
using DG.Tweening;
using RectTransform = UnityEngine.RectTransform;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    public partial class RadioactiveLab : MonoBehaviour
    {
        /// <summary>থামান/চালান বোতাম — আইকন ও লেবেলসহ।</summary>
        private void Pause(Transform parent)
        {
            var btn = UiRect("Pause Button", parent);
            // The button's own _fresh value is copied here so the later blocks for the button
            // still use it, whatever the Icon and label calls leave in _fresh.
            bool fresh = _fresh;
            var bi = Get<Image>(btn.gameObject);
            if (fresh) { bi.sprite = Round; bi.type = Image.Type.Sliced;
                // 2.6666667 equals 32/12, the multiplier StrokeChild computes for the 12-radius
                // rim added below, so the fill and the rim are sliced at the same scale.
                bi.pixelsPerUnitMultiplier = 2.6666667f; bi.color = CPause;
                var h = Get<HorizontalLayoutGroup>(btn.gameObject);
                h.padding = new RectOffset(14, 14, 11, 11); h.spacing = 10; h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(bi, 1); }
            StrokeChild(btn, CRim, 12f);
            var iconRt = UiRect("Icon", btn);
            var ii = Get<Image>(iconRt.gameObject);
            // Icon and label read _fresh again after their own UiRect or Txt call, so each child
            // is styled according to its own flag.
            if (_fresh) { var li = Get<LayoutElement>(iconRt.gameObject); li.preferredWidth = li.minWidth = li.preferredHeight = li.minHeight = 20;
                ii.preserveAspect = true; ii.raycastTarget = false; }
            var lbl = Txt(btn, "থামান", 19, CInk, FontStyles.Bold, TextAlignmentOptions.Midline);
            if (_fresh) { lbl.textWrappingMode = TextWrappingModes.NoWrap; }
            var b = Get<Button>(btn.gameObject);
            if (fresh) {
                // ColorBlock tints multiply the graphic colour, so channels above 1 together with
                // a 1.3 multiplier make the hover state brighter than CPause.
                b.targetGraphic = bi; var c = b.colors; c.highlightedColor = new UnityEngine.Color(1.12f, 1.12f, 1.15f); c.colorMultiplier = 1.30f;
                c.fadeDuration = 0.12f; b.colors = c;
                // Navigation is turned off, so arrow keys or a gamepad never move selection onto
                // this button.
                b.navigation = new Navigation { mode = Navigation.Mode.None }; }
            // The listener is added outside the fresh check. Pause leaves the icon sprite unset,
            // and UpdatePauseUI assigns it.
            b.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(btn.gameObject);
            _pauseBtns.Add(new PauseButton { icon = ii, label = lbl });
        }

        /// <summary>
        /// Flips _paused and repaints every registered pause button to match, so all copies always
        /// show the same state.
        /// </summary>
        private void TogglePause()
        {
            _paused = !_paused;
            UpdatePauseUI();
        }

        private void UpdatePauseUI()
        {
            // Both sprites are fetched by key from PersistSprite and drawn with
            // RadioactiveIcons.Paint at 96, in white.
            var pauseIcon = PersistSprite("sprite_icon_pause",
                () => RadioactiveIcons.Paint(10, Color.white, 96), 0f);
            var playIcon = PersistSprite("sprite_icon_play",
                () => RadioactiveIcons.Paint(11, Color.white, 96), 0f);
            foreach (var p in _pauseBtns)
            {
                // Unity's bool check skips entries whose icon or label was destroyed, so stale
                // entries in _pauseBtns do no harm.
                if (p.icon)
                {
                    // The icon shows the action a click will perform: play while paused, pause
                    // while running.
                    p.icon.sprite = _paused ? playIcon : pauseIcon;
                }
                if (p.label)
                {
                    p.label.text = P(_paused ? "চালান" : "থামান");
                }
            }
        }

        /// <summary>চালু/বন্ধ সুইচের সারি — লেবেল, অবস্থা-লেখা ও ট্র্যাকের উপর নব।</summary>
        private SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            var row = UiRect("Switch Row", parent);
            // The row's flag is kept in a local because the Label, State, Track and Knob calls
            // that follow read _fresh for their own objects.
            bool fresh = _fresh;
            var bg = Get<Image>(row.gameObject);
            if (fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2.6666667f; bg.color = CPanelCard;
                var h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(14, 12, 10, 10); h.spacing = 10; h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            StrokeChild(row, CRim, 12f);

            var lbl = Txt(row, text, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh)
            {
                // Flex lets the label take the row's leftover width, pushing the state text and
                // the track to the right edge.
                Flex(lbl.gameObject, 1f);
            }
            var state = Txt(row, "বন্ধ", 15, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh)
            {
                state.textWrappingMode = TextWrappingModes.NoWrap;
            }
            var tr = UiRect("Track", row);
            var track = Get<Image>(tr.gameObject);
            if (_fresh)
            {
                var le = Get<LayoutElement>(tr.gameObject);
                // The track is 46×26 and the knob is 20×20, which leaves a 3-unit margin above and
                // below the knob. SetSwitch's knob positions are based on these sizes.
                le.preferredWidth = le.minWidth = 46;
                le.preferredHeight = le.minHeight = 26;
                track.sprite = Round; track.type = Image.Type.Sliced;
                track.pixelsPerUnitMultiplier = 2.4615386f; track.raycastTarget = false;
            }
            var kn = UiRect("Knob", tr);
            var knob = Get<Image>(kn.gameObject);
            if (_fresh)
            {
                // The knob is anchored to the track's left-middle point, so its anchoredPosition.x
                // is measured from the track's left edge.
                kn.anchorMin = kn.anchorMax = new UnityEngine.Vector2(0f, 0.5f);
                kn.pivot = new UnityEngine.Vector2(0.5f, 0.5f);
                kn.sizeDelta = new UnityEngine.Vector2(20f, 20f);
                knob.sprite = Round;
                knob.color = UnityEngine.Color.white;
                knob.raycastTarget = false;
            }
            var b = Get<Button>(row.gameObject);
            if (fresh)
            {
                b.targetGraphic = bg;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The caller's onClick only receives the click. It is expected to flip its own state
            // and call SetSwitch.
            b.onClick.AddListener(onClick);
            var s = new SwitchRow { track = track, knob = kn, state = state };
            // New rows start in the off look, whatever state the caller will hold later.
            SetSwitch(s, false);
            return s;
        }

        private static void SetSwitch(SwitchRow s, bool on)
        {
            // Returns early when the row or its track is missing or destroyed. If only the state
            // text is missing, the track and knob are still updated.
            if (s == null || !s.track) { return; }
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            // With a 20-wide knob centred at x, off (13) covers 3–23 and on (33) covers 23–43,
            // leaving 3 units to each end of the 46-wide track.
            if (s.knob) { s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f); }
            if (!s.state) { return; }
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        /// <summary>
        /// Builds one dot, label and value line and returns the value text, so the caller can
        /// update the number later without rebuilding the row.
        /// </summary>
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            var row = HBox(parent, 8, TextAnchor.MiddleLeft, "Info Row");
            var d = UiRect("Dot", row);
            var di = Get<Image>(d.gameObject);
            if (_fresh)
            {
                var le = Get<LayoutElement>(d.gameObject);
                // A fully transparent dot colour gives the dot a size of 0, so it disappears, but
                // the row's 8-unit spacing before the label stays.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0f ? 12f : 0f;
                di.sprite = Round; di.color = dot; di.raycastTarget = false;
            }
            var lbl = Txt(row, label, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh)
            {
                Flex(lbl.gameObject, 1f);
            }
            var v = Txt(row, value, 18, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh)
            {
                v.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return v;
        }

        private void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var head = UiRect("Info Header", parent);
            if (_fresh)
            {
                // The vertical layout stacks the eyebrow/tag row above the title, with extra top
                // padding (6) separating it from the content above.
                VLayout(head, 6, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;
            }
            var top = HBox(head, 8, TextAnchor.MiddleLeft, "Top");
            var c = Txt(top, eyebrow, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) { Flex(c.gameObject, 1f); }
            SmallTag(top, tag, CMuted, new UnityEngine.Color(1f, 1f, 1f, 0.07f));
            var rt = Txt(head, title, 27, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) { rt.lineSpacing = 18; }
        }

        private void PointCards(Transform parent, string[] items)
        {
            // An empty array creates nothing. Each item becomes its own card directly under
            // parent.
            for (int i = 0; i < items.Length; i++)
            {
                var row = UiRect("Point Card", parent);
                var ri = Get<Image>(row.gameObject);
                if (_fresh)
                {
                    ri.sprite = Round; ri.type = Image.Type.Sliced; ri.pixelsPerUnitMultiplier = 2.6666667f;
                    ri.color = CInfoCard;
                    var h = Get<HorizontalLayoutGroup>(row.gameObject);
                    h.padding = new RectOffset(12, 14, 12, 12); h.spacing = 12; h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true;
                    h.childForceExpandWidth = h.childForceExpandHeight = false;
                    Depth(ri, 1);
                }
                StrokeChild(row, CRim, 12f);

                var num = UiRect("Number", row);
                // The Number badge's flag is kept because the Txt call inside it reads and may
                // change _fresh before the second check.
                bool numFresh = _fresh;
                var niImg = Get<Image>(num.gameObject);
                if (numFresh)
                {
                    var le = Get<LayoutElement>(num.gameObject);
                    le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 30;
                    niImg.sprite = Round; niImg.color = CTeal; niImg.raycastTarget = false;
                    Depth(niImg, 2);
                }
                // Numbering is 1-based: the first item's badge shows Bn(1).
                var num2 = Txt(num, RadioactiveContent.Bn(i + 1), 17, Hex("08201a", 1f), FontStyles.Bold, TextAlignmentOptions.Center);
                if (numFresh)
                {
                    // Stretching the text over the 30×30 badge with NoWrap keeps a two-character
                    // number centred on one line.
                    Stretch(num2.rectTransform, 0f, 0f, 0f, 0f);
                    num2.textWrappingMode = TextWrappingModes.NoWrap;
                }
                var t = Txt(row, items[i], 19, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft);
                if (_fresh)
                {
                    Flex(t.gameObject, 1f);
                    t.lineSpacing = 18;
                }
            }
        }

        private void ExampleCards(Transform parent, RadioactiveContent.Example[] list)
        {
            var head = HBox(parent, 8, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh)
            {
                // HBox is expected to have added a HorizontalLayoutGroup here. Its padding is
                // changed only on fresh headers.
                var hv = head.GetComponent<HorizontalLayoutGroup>();
                hv.padding = new RectOffset(4, 4, 8, 0);
            }

            var bulb = UiRect("Bulb", head);
            var bi = Get<Image>(bulb.gameObject);
            if (_fresh)
            {
                var le = Get<LayoutElement>(bulb.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 26;
                bi.sprite = IconSprite(9);
                bi.preserveAspect = true; bi.raycastTarget = false;
            }
            var bl = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh)
            {
                Flex(bl.gameObject, 1f);
            }
            // The count shows list.Length, so an empty list still builds the header, reading
            // Bn(0), but no cards.
            Txt(head, RadioactiveContent.Bn(list.Length) + "টি উদাহরণ", 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");

            foreach (var ex in list)
            {
                var card = UiRect("Example Card", parent);
                var ci = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    // 2.2857144 equals 32/14, matching the 14-radius rim StrokeChild adds to each
                    // example card.
                    ci.sprite = Round; ci.type = Image.Type.Sliced; ci.pixelsPerUnitMultiplier = 2.2857144f;
                    ci.color = CInfoCard;
                    var h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(14, 14, 14, 14); h.spacing = 12; h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true;
                    h.childForceExpandWidth = h.childForceExpandHeight = false;
                    Depth(ci, 1);
                }
                StrokeChild(card, CRim, 14f);

                var icon = UiRect("Icon", card);
                var ii = Get<Image>(icon.gameObject);
                if (_fresh)
                {
                    var le = Get<LayoutElement>(icon.gameObject);
                    le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 48;
                    // flexibleWidth 0 keeps the icon at 48 wide, while the text column flexes to
                    // fill the rest of the card.
                    le.flexibleWidth = 0f;
                    ii.sprite = IconSprite(ex.icon); ii.preserveAspect = true; ii.raycastTarget = false;
                }
                var col = VBox(card, 6, "Text Column");
                if (_fresh) { Flex(col.gameObject, 1f); }
                var tr = HBox(col, 8, TextAnchor.MiddleLeft, "Title Row");
                var et = Txt(tr, ex.title, 20, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh)
                {
                    Flex(et.gameObject, 1f); et.lineSpacing = 14;
                }
                SmallTag(tr, ex.tag, CTeal, Fade(CTeal, 0.14f));
                var body = Txt(col, ex.body, 17, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) { body.lineSpacing = 16; }
            }
        }

        private TextMeshProUGUI InfoText(Transform parent, string text, float size, UnityEngine.Color c, string objName = "Text")
        {
            var n = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) { n.lineSpacing = 16; }
            return n;
        }

        private void SectionHeader(Transform parent, string title, string right)
        {
            var head = HBox(parent, 8, TextAnchor.MiddleLeft, "Section Header");
            var c = Txt(head, title, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) { Flex(c.gameObject, 1f); }
            // The right-hand caption is created only when right is neither null nor empty, so the
            // title then has the row to itself.
            if (!string.IsNullOrEmpty(right)) { Txt(head, right, 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right"); }
        }

        private RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            var btn = UiRect(objName, parent);
            var fl = Get<AtomicFlowLayout>(btn.gameObject);
            if (_fresh)
            {
                // Spacing and the zero padding are set only on fresh objects. An existing layout
                // keeps whatever spacing it already has.
                fl.spacingX = sx; fl.spacingY = sy;
                fl.padding = new RectOffset(0, 0, 0, 0);
            }
            return btn;
        }

        // ── Generic helpers ──

        private static void SetText(TMP_Text t, string s) { if (t != null) t.text = P(s); }

        TextMeshProUGUI Txt(Transform parent, string s, float size, UnityEngine.Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string objName = "Text")
        {
            var btn = UiRect(objName, parent);
            var t = Get<TextMeshProUGUI>(btn.gameObject);
            // A text object that is not fresh is returned untouched, text included. Changing an
            // existing label's text needs SetText.
            if (!_fresh) { return t; }
            if (banglaFont) { t.font = banglaFont; }
            // The requested size goes through Ch3Layout.TextSize together with the parent.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c; t.fontStyle = style; t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal; t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true; t.raycastTarget = false;
            // 8 is the default line spacing, and several callers overwrite it with 14–18 on fresh
            // objects.
            t.lineSpacing = 8;

            t.text = P(s);
            return t;
        }

        UnityEngine.UI.Image StrokeChild(RectTransform parent, UnityEngine.Color c, float radius)
        {
            var btn = UiRect("Stroke", parent);
            var im = Get<UnityEngine.UI.Image>(btn.gameObject);
            if (!_fresh) { return im; }
            // The stroke covers the whole parent. ignoreLayout stops the parent's layout group
            // from placing it as another child.
            Stretch(btn, 0, 0, 0, 0);
            Get<LayoutElement>(btn.gameObject).ignoreLayout = true;
            // The multiplier shrinks as the radius grows: radius 12 gives 2.6666667 and radius 14
            // gives 2.2857144. The same value goes to StrokeSprite and to pixelsPerUnitMultiplier.
            var ppu = 32f / radius;
            im.sprite = StrokeSprite(ppu);
            im.type = Image.Type.Sliced; im.pixelsPerUnitMultiplier = ppu;
            im.color = c; im.raycastTarget = false;
            return im;
        }

        void Rule(Transform parent, UnityEngine.Color c, float height)
        {
            var btn = UiRect("Rule", parent);
            var le = Get<LayoutElement>(btn.gameObject);
            var im = Get<Image>(btn.gameObject);
            if (!_fresh) { return; }
            // Only the height is fixed. The width comes from whatever layout group holds the rule.
            le.minHeight = le.preferredHeight = height;
            im.color = c; im.raycastTarget = false;
        }

        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // This is checked before Get<ScrollRect> runs, so the scroll behaviour defaults below
            // are set only when the host had no ScrollRect yet.
            bool created = !host.GetComponent<ScrollRect>();
            // If the host has no Graphic, a fully transparent Image is added, so drags on empty
            // areas still reach the ScrollRect through raycasts.
            if (!host.GetComponent<Graphic>()) { host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0); }
            sr = Get<ScrollRect>(host.gameObject);
            var view = UiRect("Viewport", host);
            // RectMask2D clips the content to the viewport's rectangle.
            Get<RectMask2D>(view.gameObject);
            if (_fresh)
            {
                Stretch(view, 0, 0, 0, 0);
            }
            var content = UiRect("Content", view);
            if (_fresh)
            {
                // Content is anchored to the top edge and stretched across the width, with its
                // pivot at the top. The ContentSizeFitter below then grows its height downward to
                // the stacked children's preferred height.
                content.anchorMin = new Vector2(0, 1); content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1); content.sizeDelta = Vector2.zero; content.anchoredPosition = Vector2.zero;
                var vg = VLayout(content, spacing, pad); vg.childAlignment = TextAnchor.UpperLeft;
                var fitter = Get<ContentSizeFitter>(content.gameObject);
                fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            if (created)
            {
                sr.horizontal = false; sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped; sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            // viewport and content are reassigned on every call, so the ScrollRect always points
            // at the current Viewport and Content children.
            sr.viewport = view; sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            // Callers add their widgets to the returned content, not to the host.
            return content;
        }

        RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            // Make receives true and the keep flag. The GameObject it returns is cast to
            // RectTransform, which assumes Make gave it one.
            var g = Make(objName, parent, true, keep);
            return (RectTransform)g.transform;
        }

        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.pivot = new Vector2(0.5f, 0.5f);
            // offsetMax is negated, so all four arguments are insets from the parent's edges.
            // Stretch(rt, 0, 0, 0, 0) fills the parent exactly.
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        static void Flex(GameObject go, float w)
        {
            var le = Get<LayoutElement>(go);
            // preferredWidth 0 makes the width come from the flexible share rather than the text's
            // own length, so long labels wrap instead of pushing sibling elements out of the row.
            le.flexibleWidth = w; le.preferredWidth = 0;
        }

        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var v = Get<VerticalLayoutGroup>(rt.gameObject);
            v.spacing = spacing; v.padding = pad;
            // Children are sized by the group: they fill the width but keep their preferred
            // heights.
            v.childControlWidth = v.childControlHeight = true;
            v.childForceExpandWidth = true; v.childForceExpandHeight = false;
            return v;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var btn = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh)
            {
                VLayout(btn, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            }
            // _fresh is set back to the column's own flag, so a caller that checks _fresh right
            // after VBox, as ExampleCards does, gets the column's value.
            _fresh = fresh;
            return btn;
        }
    }
}
