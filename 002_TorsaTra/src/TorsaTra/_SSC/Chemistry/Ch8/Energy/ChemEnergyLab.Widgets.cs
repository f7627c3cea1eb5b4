/*
 * Builds the lab's panel widgets in code: a toggle row, info rows and headers, numbered point
 * cards, example cards, scroll areas, and the layout and text factories beneath them. Each factory
 * gets its object through UiRect, reads the shared _fresh flag straight away, and applies sprite,
 * colour and layout only when it is true, so a repeat pass over an existing hierarchy leaves alone
 * whatever callers changed since. Callers also test _fresh right after a factory returns to finish
 * the object, which is why VBox, HBox and Plain write back the value they read. Filled shapes use
 * the Round sprite with a 32/radius pixelsPerUnitMultiplier, and StrokeChild rings use the same
 * scale so fill and outline meet at one corner radius. RoundTexture draws the white rounded-square
 * alpha texture, filled or as a ring, that Images tint.
 */
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    public partial class ChemEnergyLab : MonoBehaviour
    {
        // ─────────────────────────── switch row ───────────────────────────
        private SwitchRow Switch(Transform parent, string text, UnityEngine.Events.UnityAction onClick)
        {
            // Builds a clickable card with a label, an on/off state word and a knob-on-track
            // toggle, and returns a SwitchRow that SetSwitch later uses to show the state; the
            // handler is passed in, so the caller owns the on/off logic.
            var row = UiRect("Switch Row", parent);
            // n keeps the row's own freshness for the Button set-up further down, since each later
            // child (label, state, track, knob) comes with its own freshness check.
            bool n = _fresh;
            var bg = Get<Image>(row.gameObject);
            if (n)
            {
                // In the 32/radius scale that Plain and StrokeChild use, 128/48 ≈ 2.667 equals
                // radius 12, the radius of the StrokeChild ring below, so fill and outline corners
                // line up.
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 128f / 48f;
                bg.color = CPanelCard;
                var h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(14, 12, 10, 10); h.spacing = 10; h.childAlignment = TextAnchor.MiddleLeft;
                // Children are sized by the group but not stretched; the label's Flex is what
                // takes the slack, so the state word and track stay at their preferred widths on
                // the right.
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            // Called on every pass; StrokeChild does its own freshness check and returns the
            // existing ring untouched on a reused row.
            StrokeChild(row, CRim, 12f);

            var label = Txt(row, text, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(label.gameObject, 1); // the label takes whatever the state text leaves over

            // Starts with the same off word that SetSwitch(s, false) writes below, so a fresh row
            // reads correctly before the first toggle.
            var state = Txt(row, "বন্ধ", 15, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            // NoWrap keeps the state word on one line so its width does not collapse when the
            // label takes the remaining space.
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            // Track.
            var trackR = UiRect("Track", row);
            bool fresh = _fresh;
            var track = Get<Image>(trackR.gameObject);
            if (fresh)
            {
                var le = Get<LayoutElement>(trackR.gameObject);
                // The 20px knob sits 3px inside each end of the 46x26 track.
                le.preferredWidth = le.minWidth = 46f; le.preferredHeight = le.minHeight = 26f;
                // 128/52 is 32/13, a radius of 13, which is half the 26px track height, so the
                // track's ends are fully round.
                track.sprite = Round; track.type = Image.Type.Sliced; track.pixelsPerUnitMultiplier = 128f / 52f;
                track.raycastTarget = false;
            }
            var knobR = UiRect("Knob", trackR);
            bool fk = _fresh;
            var knob = Get<Image>(knobR.gameObject);
            if (fk)
            {
                // Anchored to the track's left-middle with a centred pivot, so anchoredPosition.x
                // is the distance from the track's left edge to the knob's centre.
                knobR.anchorMin = knobR.anchorMax = new Vector2(0f, 0.5f); knobR.pivot = new Vector2(0.5f, 0.5f);
                knobR.sizeDelta = new Vector2(20f, 20f);
                knob.sprite = Round; knob.color = Color.white; knob.raycastTarget = false;
            }

            var btn = Get<Button>(row.gameObject);
            // The background image is the button's target graphic, so press tints show on the
            // whole card; keyboard or gamepad navigation is switched off for the row.
            if (n) { btn.targetGraphic = bg; btn.navigation = new Navigation { mode = Navigation.Mode.None }; }
            // Earlier runtime listeners are cleared first, so a reused row holds only this call's
            // handler.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);

            var s = new SwitchRow { track = track, knob = knobR, state = state };
            // A new or rebuilt row always starts in the off state; the caller calls SetSwitch
            // again if its own state is on.
            SetSwitch(s, false);
            return s;
        }

        private static void SetSwitch(SwitchRow s, bool on)
        {
            // A null handle or a missing or destroyed track makes this a no-op; the knob and state
            // label are each optional after that.
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            // Worked numbers: off puts the 20px knob's centre at 13, spanning 3 to 23; on puts it
            // at 33, spanning 23 to 43, 3px short of the 46px track's right end.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (!s.state) return;
            // The on/off words pass through P, the same processing Txt and SetText apply, so the
            // label matches text built elsewhere.
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        // ─────────────────────────── info row ───────────────────────────
        // One dot, one label, one readout.
        // `dot` with alpha 0 hides the dot and lets the label run flush left.
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            // Returns the value label so the caller can update the readout later, for example
            // through SetText, without looking the row up again.
            var row = HBox(parent, 8, TextAnchor.MiddleLeft, "Info Row");

            var mark = UiRect("Dot", row);
            bool fm = _fresh;
            var dotImage = Get<Image>(mark.gameObject);
            if (fm)
            {
                var le = Get<LayoutElement>(mark.gameObject);
                // One value sets all four sizes: 12px for a visible dot, 0 when the given colour's
                // alpha is 0.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0f ? 12f : 0f;
                dotImage.sprite = Round; dotImage.color = dot; dotImage.raycastTarget = false;
            }

            var l = Txt(row, label, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject, 1); // the label takes whatever the value leaves over

            var v = Txt(row, value, 18, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            // NoWrap keeps the readout on one line; with the label flexed, the readout keeps its
            // natural width and long labels wrap instead.
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;
            return v;
        }

        // ─────────────────────────── info header ───────────────────────────
        // eyebrow strip · muted tag chip · wrapping title.
        private void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var head = UiRect("Info Header", parent);
            // A 6px-spaced vertical stack with a thin inset; the layout is only added when the
            // header is new.
            if (_fresh) VLayout(head, 6, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;

            // Eyebrow — its own full-width row, so it can never share a line with the tag.
            var un = Txt(head, eyebrow, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) un.lineSpacing = 0;

            // Tag — its own chip row under the eyebrow.
            var meta = HBox(head, 8, TextAnchor.MiddleLeft, "Top");
            // The chip sits in its own row, drawn with muted text on a 7% white fill.
            SmallTag(meta, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));

            var ti = Txt(head, title, 27, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            // A looser line spacing than Txt's default of 8 keeps a multi-line title readable.
            if (_fresh) ti.lineSpacing = 18f;
        }

        // ─────────────────────────── point cards ───────────────────────────
        // A vertical stack of cards, each led by a numbered teal disc — the activity's
        // "what to watch" steps.
        private void PointCards(Transform parent, string[] items)
        {
            // One card per item in array order; an empty array adds nothing, and a null array
            // throws on items.Length.
            for (int i = 0; i < items.Length; i++)
            {
                var card = UiRect("Point Card", parent);
                // The card and its disc each capture their own freshness, because the flag is read
                // again after each UiRect.
                bool fresh = _fresh;
                var cardImg = Get<Image>(card.gameObject);
                if (fresh)
                {
                    cardImg.sprite = Round; cardImg.type = Image.Type.Sliced; cardImg.pixelsPerUnitMultiplier = 128f / 48f;
                    cardImg.color = CInfoCard;
                    var h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(12, 14, 12, 12); h.spacing = 12; h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                    Depth(cardImg, 1);
                }
                StrokeChild(card, CRim, 12f);

                var num = UiRect("Number", card);
                bool fn = _fresh;
                var numImg = Get<Image>(num.gameObject);
                if (fn)
                {
                    var le = Get<LayoutElement>(num.gameObject);
                    le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 30f;
                    numImg.sprite = Round; numImg.color = CTeal; numImg.raycastTarget = false;
                    Depth(numImg, 2);
                }
                // Numbers are 1-based, so the first item shows Bn(1); the dark text colour is set
                // for contrast on the teal disc.
                var n = Txt(num, EnergyContent.Bn(i + 1), 17, Hex("08201a", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                // The text is stretched over the whole 30px disc so Center alignment puts the
                // digit in the disc's middle.
                if (fn) { Stretch(n.rectTransform, 0f, 0f, 0f, 0f); n.textWrappingMode = TextWrappingModes.NoWrap; }

                var t = Txt(card, items[i], 19, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                // The text takes the card's width beside the disc; UpperLeft card alignment keeps
                // the disc level with the first line when the text wraps.
                if (_fresh) { Flex(t.gameObject, 1); t.lineSpacing = 18f; }
            }
        }

        // ─────────────────────────── example cards ───────────────────────────
        // Photo-free examples. Each card: a 48px icon well, a Bold title beside a
        // teal pill, then the body.
        private void ExampleCards(Transform parent, EnergyContent.Example[] list)
        {
            // The header row and every card are added straight to parent, so the cards are
            // siblings of the header rather than its children.
            var head = HBox(parent, 8, TextAnchor.MiddleLeft, "Examples Header");
            // HBox has already added the HorizontalLayoutGroup, so GetComponent finds it here to
            // add the padding.
            if (_fresh) head.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);

            var bulb = UiRect("Bulb", head);
            bool fb = _fresh;
            var bulbImg = Get<Image>(bulb.gameObject);
            if (fb)
            {
                var le = Get<LayoutElement>(bulb.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 26f;
                // preserveAspect keeps the icon from stretching to fill the 26px square.
                bulbImg.sprite = IconSprite(9); bulbImg.preserveAspect = true; bulbImg.raycastTarget = false;
            }
            var t = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(t.gameObject, 1);
            // The count is built from list.Length, so it always matches the number of cards added
            // below.
            Txt(head, EnergyContent.Bn(list.Length) + "টি উদাহরণ", 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");

            foreach (var e in list)
            {
                var card = UiRect("Example Card", parent);
                bool fc = _fresh;
                var cardImg = Get<Image>(card.gameObject);
                if (fc)
                {
                    // 128/56 is 32/14, the same radius 14 passed to StrokeChild for this card's
                    // ring.
                    cardImg.sprite = Round; cardImg.type = Image.Type.Sliced; cardImg.pixelsPerUnitMultiplier = 128f / 56f;
                    cardImg.color = CInfoCard;
                    var h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(14, 14, 14, 14); h.spacing = 12; h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                    Depth(cardImg, 1);
                }
                StrokeChild(card, CRim, 14f);

                var iconR = UiRect("Icon", card);
                bool fi = _fresh;
                var iconImg = Get<Image>(iconR.gameObject);
                if (fi)
                {
                    var le = Get<LayoutElement>(iconR.gameObject);
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 48f;
                    // flexibleWidth 0 keeps the icon well at exactly 48px, so all spare width goes
                    // to the flexed text column.
                    le.flexibleWidth = 0;
                    iconImg.sprite = IconSprite(e.icon); iconImg.preserveAspect = true; iconImg.raycastTarget = false;
                }

                var text = VBox(card, 6, "Text Column");
                // This check works because VBox writes back the freshness it read, so _fresh here
                // still describes the text column.
                if (_fresh) Flex(text.gameObject, 1);
                var titleRow = HBox(text, 8, TextAnchor.MiddleLeft, "Title Row");
                var ti = Txt(titleRow, e.title, 20, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh) { Flex(ti.gameObject, 1); ti.lineSpacing = 14f; } // the pill keeps its width
                // Teal, not the switch-track green.
                SmallTag(titleRow, e.tag, CTeal, Fade(CTeal, 0.14f));

                var d = Txt(text, e.body, 17, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) d.lineSpacing = 16f;
            }
        }

        // ─────────────────────────── small helpers ───────────────────────────
        private TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            // A thin Txt wrapper for body copy: top-left, normal style, and 16 line spacing on new
            // objects.
            var t = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }

        // a section header — an accent title with an optional muted note on the right.
        private void SectionHeader(Transform parent, string title, string right)
        {
            var row = HBox(parent, 8, TextAnchor.MiddleLeft, "Section Header");
            var t = Txt(row, title, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(t.gameObject, 1); // the title takes the rest of the row
            // With a null or empty note no Right text is created, and the flexed title spans the
            // whole row.
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }

        // an AtomicFlowLayout wrap strip with zero padding.
        private RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            // Spacing and the zeroed padding are only set when the strip is new; a reused strip
            // keeps its values.
            var r = UiRect(objName, parent);
            bool fresh = _fresh;
            var f = Get<AtomicFlowLayout>(r.gameObject);
            if (fresh) { f.spacingX = sx; f.spacingY = sy; f.padding = new RectOffset(0, 0, 0, 0); }
            return r;
        }

        private static void SetText(TMP_Text t, string s)
        {
            // Ignores a null or destroyed text component; writes only when the processed string
            // differs, so repeated calls with unchanged text leave the component alone.
            if (!t) return;
            var v = P(s); if (t.text != v) t.text = v;
        }

        // ─────────────────────────── theme factories ───────────────────────────
        private TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
            string objName = "Text")
        {
            // Central text factory: on a new object it sets font, size, colour, style, alignment,
            // wrapping and text; on a reused one it returns the component with nothing changed,
            // text included.
            var r = UiRect(objName, parent);
            bool n = _fresh;
            var t = Get<TextMeshProUGUI>(r.gameObject);
            if (!n) return t; // fresh-only: never reset size/colour a caller has animated/recoloured
            if (banglaFont) t.font = banglaFont;
            // The requested size is passed through Ch3Layout.TextSize together with the parent
            // rather than used directly.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c; t.fontStyle = style; t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow; // never Ellipsis
            t.richText = true;
            t.raycastTarget = false;
            // A base spacing that callers such as InfoText, InfoHeader and the card builders
            // override on new objects.
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }

        // A stroke ring painted INSIDE a filled parent.
        private Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            // Makes a full-size outline child inside a filled parent; the fill and the ring come
            // from two separate Images.
            var ring = UiRect("Stroke", parent);
            bool fresh = _fresh; // the open-state pass must neither reposition nor recolour.
            var img = Get<Image>(ring.gameObject);
            if (!fresh) return img;
            Stretch(ring, 0f, 0f, 0f, 0f);
            // ignoreLayout keeps the ring out of the parent's layout group, so it neither takes a
            // cell nor shifts the real children.
            Get<LayoutElement>(ring.gameObject).ignoreLayout = true;
            // Nested concentric shapes must share one radius.
            float r = 32f / radius;
            // Worked number: radius 12 gives r = 32/12 ≈ 2.667, the same multiplier as a fill
            // drawn at 128/48.
            img.sprite = StrokeSprite(r); img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = r;
            img.color = c; img.raycastTarget = false;
            return img;
        }

        // A plain horizontal rule of the given height.
        private void Rule(Transform parent, Color c, float height)
        {
            Component r = UiRect("Rule", parent);
            bool fresh = _fresh;
            // Both components are fetched before the freshness check, so a reused rule still has
            // them even though its height and colour are left as they are.
            var le = Get<LayoutElement>(r.gameObject);
            var img = Get<Image>(r.gameObject);
            if (!fresh) return;
            le.minHeight = le.preferredHeight = height;
            img.color = c; img.raycastTarget = false;
        }

        // A clipping viewport + vertical content; the host also gets AtomicSmoothScroll.
        private RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // Read before Get adds a ScrollRect, so freshHost is true only on the first call for
            // this host.
            bool freshHost = !host.GetComponent<ScrollRect>();
            // A fully transparent Image gives the host something to hit in raycasts, so drags over
            // empty space reach the ScrollRect.
            if (!host.GetComponent<Graphic>()) host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            sr = Get<ScrollRect>(host.gameObject);

            var vp = UiRect("Viewport", host);
            bool n = _fresh;
            Get<RectMask2D>(vp.gameObject);
            if (n) Stretch(vp, 0f, 0f, 0f, 0f);
            var content = UiRect("Content", vp);
            if (_fresh)
            {
                // Anchored across the top with a top pivot, so the content grows downward from the
                // viewport's top edge as children are added.
                content.anchorMin = new Vector2(0, 1); content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1); content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                VLayout(content, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                // The fitter sets the content's height to the stack's preferred height, which
                // gives the ScrollRect something to scroll.
                Get<ContentSizeFitter>(content.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            // Scroll settings are applied once, on a new host; vertical only, clamped at both
            // ends, with inertia and no scrollbar.
            if (freshHost) { sr.horizontal = false; sr.vertical = true; sr.movementType = ScrollRect.MovementType.Clamped; sr.inertia = true; sr.verticalScrollbar = null; }
            // Viewport and content are linked again on every call, so the ScrollRect always points
            // at the objects just returned.
            sr.viewport = vp; sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        // ─────────────────────────── layout primitives ───────────────────────────
        // Every factory below creates its object through UiRect.
        private RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            // The cast needs Make to return a UI object with a RectTransform, which the true
            // argument passed to Make asks for.
            return (RectTransform)Make(objName, parent, true, keep).transform;
        }

        private static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.pivot = new Vector2(0.5f, 0.5f);
            // Insets are given as positive numbers; the right and top ones are negated because
            // offsetMax is measured from the top-right corner.
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        // an 'LayoutElement.flexibleWidth = w' that also takes preferredWidth back to 0 — the pair
        // every caller that wants a cell to TAKE space must set together.
        private static void Flex(GameObject go, float w)
        {
            // A zero preferred width on the LayoutElement replaces the text's natural width, so
            // the cell's width is just its share of leftover space and long text wraps instead of
            // crowding its neighbours.
            var le = Get<LayoutElement>(go); le.flexibleWidth = w; le.preferredWidth = 0;
        }

        private static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var v = Get<VerticalLayoutGroup>(rt.gameObject);
            v.spacing = spacing; v.padding = pad;
            v.childControlWidth = v.childControlHeight = true;
            // Children fill the column's width; their heights come from their preferred sizes and
            // are never stretched.
            v.childForceExpandWidth = true; v.childForceExpandHeight = false;
            return v;
        }

        private RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var r = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh) VLayout(r, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            // Writes back the freshness read after UiRect, so a caller's check of _fresh right
            // after this returns sees this column's state.
            _fresh = fresh;
            return r;
        }

        private RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            var r = UiRect(objName, parent);
            bool fresh = _fresh;
            var h = Get<HorizontalLayoutGroup>(r.gameObject);
            if (fresh)
            {
                h.spacing = spacing; h.childAlignment = align;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = false; h.childForceExpandHeight = false;
            }
            _fresh = fresh;
            return r;
        }

        // A coloured rectangle the parent layout can read a preferred size off.
        private Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            var r = UiRect(objName, parent);
            bool n = _fresh;
            var img = Get<Image>(r.gameObject);
            if (n)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // Mathf.Max keeps a zero or negative radius from dividing by zero; those values
                // behave as radius 1, giving a multiplier of 32.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                img.color = c; img.raycastTarget = false;
                var le = Get<LayoutElement>(r.gameObject);
                // A width or height of 0 or less leaves that axis to the parent layout.
                if (w > 0) le.minWidth = le.preferredWidth = w;
                if (h > 0) le.minHeight = le.preferredHeight = h;
            }
            _fresh = n;
            return img;
        }

        // ─────────────────────────── theme textures ───────────────────────────
        // A distance field z = distance-from-boundary(+ outside, - inside), then
        // `alpha = clamp(0.5 - z)` and for a stroke `alpha *= clamp(0.5 + z + stroke)`.
        // A 1px linear blend at both edges and the stroke edges.
        static Texture2D RoundTexture(int r, float stroke)
        {
            // Worked number: r = 4 gives a 12x12 texture.
            int size = r * 2 + 4; // a 2px margin on each side
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear;
            tex.name = "IsoRound";
            var px = new Color[size * size];
            // c is r + 2, so c - r is always 2; pixels within 2px of the centre on an axis get a
            // negative dx or dy there.
            float c = size * 0.5f; // the centre of the pixel rect
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Worked number for r = 4 (c = 6): pixel x = 5 gives dx = |5.5 - 6| - 2 =
                    // -1.5; pixel x = 11 gives dx = 5.5 - 2 = 3.5.
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r), dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0))
                            + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    // Alpha is 1 from d ≤ -0.5 inward and 0 from d ≥ 0.5 outward, so the edge
                    // blends across one pixel.
                    float a = Mathf.Clamp01(0.5f - d);
                    // Worked number: with stroke 2 the centre's d = -5.5 gives clamp01(-3) = 0, so
                    // it is clear, while d = -1.25 gives 1; only a band about stroke pixels wide
                    // inside the edge stays opaque.
                    if (stroke > 0f) a *= Mathf.Clamp01(0.5f + d + stroke);
                    px[y * size + x] = new Color(1, 1, 1, a); // white is tinted at the Image
                }
            tex.SetPixels(px);
            // The texture is uploaded without mipmaps and stays readable on the CPU.
            tex.Apply(false, false);
            return tex;
        }
    }
}
