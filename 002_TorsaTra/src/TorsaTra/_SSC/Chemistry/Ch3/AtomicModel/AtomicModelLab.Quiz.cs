/*
 * Builds and drives the atomic-model lab's self-check quiz, and supplies the shared UI pieces used
 * around it: drawn lines, dots and labels on the ladder area, content blocks, icon tiles, tab
 * cards and scrollbars. BuildQuiz lays questions into two columns, gives each question a QuizCard
 * holding its option pills and a hidden explanation line, and wires every option to Answer with
 * its question and option index. Answer recolours that card through StyleOption, while ToggleQuiz,
 * OpenQuiz and CloseQuiz show or hide the panel and keep the quiz tab pill in step. Most builders
 * read _fresh right after creating an object and only apply layout and styling when it is set, so
 * rebuilding over existing objects leaves their stored settings alone.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    public partial class AtomicModelLab : MonoBehaviour
    {
        /// <summary>
        /// Draws a straight segment from a to b as a rotated, unclickable Image under _ladder.
        /// Points use top-down coordinates scaled by LadScale, so y is negated to fit UI space.
        /// </summary>
        void ULine(Vector2 a, Vector2 b, float w, Color c)
        {
            float s = LadScale;
            RectTransform r = UiRect("Line", _ladder, false);
            r.anchorMin = r.anchorMax = new Vector2(0f, 1f);
            // The left-middle pivot sits on point a, so the rotation below swings the bar around
            // its start rather than its centre.
            r.pivot = new Vector2(0f, 0.5f);
            r.anchoredPosition = new Vector2(a.x, -a.y) * s;
            // Delta with y flipped; for a=(0,0), b=(30,40) and scale 1 this gives (30,-40), a
            // 50-unit length and an angle of about -53 degrees.
            Vector2 d = new Vector2(b.x - a.x, a.y - b.y) * s;
            // Thickness is floored at 1 so very thin or heavily scaled-down lines stay visible.
            r.sizeDelta = new Vector2(d.magnitude, Mathf.Max(1f, w * s));
            r.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
            var img = r.gameObject.AddComponent<Image>();
            img.color = c;
            img.raycastTarget = false;
        }

        /// <summary>
        /// Places a round dot of radius r centred on p, in the same scaled top-down coordinates as
        /// ULine.
        /// </summary>
        void UDot(Vector2 p, float r, Color c)
        {
            float s = LadScale;
            RectTransform rt = UiRect("Dot", _ladder, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(p.x, -p.y) * s;
            // The rect is a square whose side is the diameter, e.g. r=4 at scale 1.5 gives 12
            // units.
            rt.sizeDelta = Vector2.one * (r * 2f * s);
            var img = rt.gameObject.AddComponent<Image>();
            img.sprite = Round;
            img.color = c;
            img.raycastTarget = false;
        }

        /// <summary>
        /// Places a single-line, unclickable label under _ladder at p. The pivot picks which edge
        /// of the label sits on p and also sets the text alignment.
        /// </summary>
        void UText(string s, float size, Vector2 p, Color c, Vector2 pivot, float rot = 0f)
        {
            float sc = LadScale;
            RectTransform rt = UiRect("Label", _ladder, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = pivot;
            // Shifts the anchor point up by 0.35 of the font size so text reads as centred on p;
            // size 10 at scale 1 raises it by 3.5 units.
            rt.anchoredPosition = new Vector2(p.x, -(p.y - size * 0.35f)) * sc;
            // Fixed 200x22 box; with no wrapping and overflow allowed, longer text simply spills
            // past it.
            rt.sizeDelta = new Vector2(200f, 22f) * sc;
            rt.localRotation = Quaternion.Euler(0f, 0f, rot);
            var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            if (banglaFont) t.font = banglaFont;
            // Font size never drops below 17: size 12 at scale 1 gives 15, which is raised to 17.
            t.fontSize = Mathf.Max(17f, size * sc * 1.25f);
            t.color = c;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.overflowMode = TextOverflowModes.Overflow;
            // Right pivot gives right-aligned text, left pivot left-aligned, anything in between
            // centred.
            t.alignment = pivot.x > 0.9f ? TextAlignmentOptions.MidlineRight
                : pivot.x < 0.1f ? TextAlignmentOptions.MidlineLeft
                : TextAlignmentOptions.Midline;
            t.raycastTarget = false;
            t.text = P(s);
        }

        // ------------------------------------------------------------------
        // Quiz — নিজেকে যাচাই করো
        // ------------------------------------------------------------------

        void BuildQuiz()
        {
            _quiz = UiRect("Quiz", _mid, true);
            // Holds the _fresh value as it stood right after creating the quiz rect, so the checks
            // below keep referring to that object after further UiRect calls.
            bool quizFresh = _fresh;
            var qZ = Get<Image>(_quiz.gameObject);
            if (quizFresh)
            {
                Stretch(_quiz, 0f, 0f, 0f, 0f);
                qZ.sprite = Round;
                qZ.type = Image.Type.Sliced;
                // Sets the slice scale on the rounded sprite, which controls the visible corner
                // radius of the panel.
                qZ.pixelsPerUnitMultiplier = 1.7777778f;
                qZ.color = Hex("13121a", 0.96f);
            }
            RectTransform panel = UiRect("Inner", _quiz, true);
            if (_fresh)
            {
                Stretch(panel, 24f, 20f, 24f, 18f);
            }
            RectTransform head = UiRect("Head", panel, true);
            bool headFresh = _fresh;
            // The header row lets its layout group size children to their preferred sizes without
            // stretching them, so only the flexible title grows.
            var headH = Get<HorizontalLayoutGroup>(head.gameObject);
            if (headFresh)
            {
                head.anchorMin = new Vector2(0f, 1f);
                head.anchorMax = new Vector2(1f, 1f);
                head.pivot = new Vector2(0.5f, 1f);
                head.sizeDelta = new Vector2(0f, 56f);
                headH.childAlignment = TextAnchor.MiddleLeft;
                headH.childControlWidth = headH.childControlHeight = true;
                headH.childForceExpandWidth = headH.childForceExpandHeight = false;
            }
            TextMeshProUGUI qTitle = Txt(head, "নিজেকে যাচাই করো", 30, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh)
            {
                // Title claims all surplus so the pill keeps its natural
                // width: the close button reads as a pill, not a circle.
                Flex(qTitle.gameObject, 1f);
            }
            // The close pill calls CloseQuiz, which hides the panel and also switches the quiz tab
            // pill off.
            MakePill(head, "বন্ধ করো", 0, CloseQuiz, 18f);

            RectTransform body = UiRect("Body", panel, true);
            if (_fresh)
            {
                Stretch(body, 0f, 0f, 0f, 66f);
            }
            // The scroll list gets 10 units of right padding, which leaves room beside the
            // content.
            var list = MakeScroll(body, out _, new RectOffset(0, 10, 0, 0), 12f);
            // The grid forces its columns to share the width; together with each column's flex
            // weight of 1, the two columns come out equal.
            RectTransform grid = HBox(list, 12f, TextAnchor.UpperLeft, "Grid");
            if (_fresh)
            {
                grid.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
            }
            // Two columns; questions alternate between them below.
            RectTransform[] cols = new RectTransform[2];
            for (int c = 0; c < cols.Length; c++)
            {
                cols[c] = VBox(grid, 12f, "Column");
                if (_fresh)
                {
                    Flex(cols[c].gameObject, 1f);
                }
            }
            // Cards go into _quizCards in the same order as AtomicModelContent.Quiz, so a question
            // index can be used directly as a card index in Answer.
            for (int i = 0; i < AtomicModelContent.Quiz.Length; i++)
            {
                AtomicModelContent.Question qq = AtomicModelContent.Quiz[i];
                // i % 2 alternates columns: questions 1, 3, 5 go left and 2, 4, 6 go right.
                RectTransform box = Block(cols[i % 2], false);
                Txt(box, Bn(i + 1) + ". " + qq.q, 18, CInk, FontStyles.Bold,
                    TextAlignmentOptions.TopLeft, "Question");
                // Each question gets its own QuizCard, which keeps its option pills and its
                // explanation text for later restyling.
                var card = new QuizCard();
                RectTransform optionColumn = VBox(box, 6f, "Column");
                for (int j = 0; j < qq.options.Length; j++)
                {
                    // Copies the loop counters, because a for-loop variable is shared across
                    // iterations; without the copies every lambda would see the final values of i
                    // and j.
                    int qi = i, oj = j;
                    card.options.Add(MakeOption(optionColumn, qq.options[j], () => Answer(qi, oj)));
                }
                // The explanation line is created empty and hidden; Answer fills it in and shows
                // it.
                card.why = Txt(box, "", 15, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Why");
                card.why.gameObject.SetActive(false);
                _quizCards.Add(card);
            }
            // The quiz starts hidden until OpenQuiz or ToggleQuiz shows it.
            _quiz.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds an answer option as a pill and, only when _optionFresh is set, changes it to a
        /// left-aligned, wrapping row so long answers fit. An existing option is returned as is.
        /// </summary>
        Pill MakeOption(Transform parent, string text, UnityAction onClick)
        {
            Pill opt = MakePill(parent, text, 2, onClick, 16f);
            if (!_optionFresh)
            {
                return opt;
            }
            // Left-aligned label for answer options (not the tab pills).
            var layout = opt.button.GetComponent<HorizontalLayoutGroup>();
            layout.childAlignment = TextAnchor.MiddleLeft;
            layout.childForceExpandWidth = true;
            opt.label.alignment = TextAlignmentOptions.MidlineLeft;
            opt.label.textWrappingMode = TextWrappingModes.Normal;
            return opt;
        }

        /// <summary>
        /// Handles a click on option j of question qi. It resets every option to neutral, marks the
        /// pick as right or wrong, then always marks the correct option green. With answer 2 and
        /// pick 0, option 0 turns red, option 2 green and the rest stay neutral. Clicking again
        /// simply re-marks the card.
        /// </summary>
        void Answer(int qi, int j)
        {
            AtomicModelContent.Question q = AtomicModelContent.Quiz[qi];
            QuizCard card = _quizCards[qi];
            for (int i = 0; i < card.options.Count; i++)
            {
                StyleOption(card.options[i], 0);
            }
            // This call has to come before the next one. On a wrong pick the pick turns red first,
            // and then the correct option is set green; on a right pick both calls set the same
            // option to the correct state.
            StyleOption(card.options[j], j == q.answer ? 1 : 2);
            StyleOption(card.options[q.answer], 1);
            card.why.gameObject.SetActive(true);
            // The explanation is prefixed with a right or wrong verdict and stays visible after
            // the first answer.
            SetText(card.why, (j == q.answer ? "ঠিক! " : "হয়নি। ") + q.why);
        }

        /// <summary>
        /// Colours the pill outline and label for one of three states. The label uses the outline
        /// colour except in the neutral state, and only the correct state is bold.
        /// </summary>
        static void StyleOption(Pill p, int state)
        {
            // 0 neutral, 1 correct, 2 wrong-pick
            Color rim = state == 1 ? CGood : state == 2 ? CBad : CLine;
            p.stroke.color = rim;
            p.label.color = state == 0 ? CInk : rim;
            p.label.fontStyle = state == 1 ? FontStyles.Bold : FontStyles.Normal;
        }

        /// <summary>
        /// A missing quiz panel counts as closed here, so the call falls through to OpenQuiz, which
        /// returns without changing anything.
        /// </summary>
        void ToggleQuiz()
        {
            if (_quiz && _quiz.gameObject.activeSelf)
            {
                CloseQuiz();
            }
            else
            {
                OpenQuiz();
            }
        }

        void OpenQuiz()
        {
            if (!_quiz)
            {
                return;
            }
            // The panel is shown first and the tab pill is then switched on, so the tab state
            // follows the panel.
            _quiz.gameObject.SetActive(true);
            SetPillOn(_quizTab, true);
        }

        void CloseQuiz()
        {
            if (_quiz)
            {
                _quiz.gameObject.SetActive(false);
            }
            // The tab pill is switched off even when the panel does not exist.
            SetPillOn(_quizTab, false);
        }

        // ------------------------------------------------------------------
        // Content blocks
        // ------------------------------------------------------------------

        RectTransform Block(Transform parent, bool teacher)
        {
            // Teacher blocks get a separate object name, which Teacher looks for when clearing
            // them.
            RectTransform box = UiRect(teacher ? "Teacher" : "Block", parent, true);
            bool blockFresh = _fresh;
            var img = Get<Image>(box.gameObject);
            if (blockFresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 2.6666667f;
                // Teacher blocks use the soft accent fill; normal blocks use the card colour.
                img.color = teacher ? CAccentSoft : CCard;
            }
            if (!teacher)
            {
                // Only normal blocks get an outline; teacher blocks rely on their tinted fill.
                // StrokeChild runs whether or not the block is fresh.
                StrokeChild(box, CLine, 12f);
            }
            // Left-aligned, top-down: a centered stack would push the eyebrow
            // and heading into the top rounded corners.
            if (blockFresh)
            {
                VLayout(box, 7f, new RectOffset(16, 16, 14, 16)).childAlignment = TextAnchor.UpperLeft;
            }
            return box;
        }

        void Eyebrow(Transform parent, string s)
        {
            Txt(parent, s, 13, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
        }

        void H2(Transform parent, string s)
        {
            Txt(parent, s, 23, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Title");
        }

        /// <summary>
        /// Adds one row per item, made of a fixed-width marker and a flexible body text. The marker
        /// is a letter (a., b., ...) when letters is true; otherwise it is built from Bn(i + 1).
        /// </summary>
        void Points(Transform parent, string[] items, bool letters)
        {
            for (int i = 0; i < items.Length; i++)
            {
                RectTransform row = HBox(parent, 6f, TextAnchor.UpperLeft, "Point");
                TextMeshProUGUI mark = Txt(row, letters ? ((char)('a' + i)) + "." : Bn(i + 1) + ".",
                    16, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Marker");
                if (_fresh)
                {
                    LayoutElement me = Get<LayoutElement>(mark.gameObject);
                    // A 24-unit marker column keeps the text of every row starting at the same x,
                    // whatever width the marker glyph has.
                    me.minWidth = me.preferredWidth = 24f;
                    me.flexibleWidth = 0f;
                }
                TextMeshProUGUI body = Txt(row, items[i], 16, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh)
                {
                    Flex(body.gameObject, 1f);
                }
            }
        }

        /// <summary>
        /// Builds one block of worked examples, each shown as an icon beside a bold title and a
        /// muted body text.
        /// </summary>
        void Examples(Transform parent, AtomicModelContent.Example[] list)
        {
            RectTransform box = Block(parent, false);
            Eyebrow(box, "বাস্তব জীবনে মিলিয়ে দেখো");
            for (int i = 0; i < list.Length; i++)
            {
                // The divider goes before every example except the first, so rules only separate
                // neighbouring items.
                if (i > 0)
                {
                    Rule(box, CLine, 1f);
                }
                RectTransform row = HBox(box, 12f, TextAnchor.UpperLeft, "Example");
                if (_fresh)
                {
                    row.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(0, 0, 4, 4);
                }
                Icon(row, list[i].icon);
                RectTransform cell = VBox(row, 2f, "Column");
                if (_fresh)
                {
                    Flex(cell.gameObject, 1f);
                }
                Txt(cell, list[i].title, 17, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
                Txt(cell, list[i].body, 15, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
            }
        }

        /// <summary>
        /// Walks the children from last to first, so destroying one does not shift the indices
        /// still to be visited. Every child named "Teacher" is removed and _sceneChanged is
        /// flagged.
        /// </summary>
        void Teacher(Transform parent, string body)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                if (parent.GetChild(i).name == "Teacher")
                {
                    Zap(parent.GetChild(i).gameObject);
                    _sceneChanged = true;
                }
            }
        }

        /// <summary>
        /// Builds a fixed 46x46 icon tile. Its sprite is painted by AtomicModelIcons and stored
        /// under a per-id key, and text glyphs are laid over it. A tile that is not fresh is left
        /// unchanged, which also keeps its glyphs from being added a second time.
        /// </summary>
        void Icon(Transform parent, int id)
        {
            RectTransform box = UiRect("Icon", parent, true);
            bool iconFresh = _fresh;
            var le = Get<LayoutElement>(box.gameObject);
            var img = Get<Image>(box.gameObject);
            if (!iconFresh)
            {
                return;
            }
            le.minWidth = le.preferredWidth = 46f;
            le.minHeight = le.preferredHeight = 46f;
            le.flexibleWidth = 0f;
            // The sprite is painted at 96 pixels and passed through PersistSprite under
            // "sprite_icon_" plus the id.
            img.sprite = PersistSprite("sprite_icon_" + id, () => AtomicModelIcons.Paint(id, CInk, 96), 0f);
            img.preserveAspect = true;
            img.raycastTarget = false;
            foreach (AtomicModelIcons.IconText t in AtomicModelIcons.Texts(id, CInk))
            {
                RectTransform g = UiRect("Glyph", box, true);
                g.anchorMin = g.anchorMax = new Vector2(0f, 1f);
                g.pivot = new Vector2(0.5f, 0.5f);
                // Glyph positions come in top-down coordinates; y is negated and both axes are
                // scaled by 1.15 to fit the tile.
                g.anchoredPosition = new Vector2(t.pos.x, -t.pos.y) * 1.15f;
                g.sizeDelta = new Vector2(24f, 24f);
                var tmp = Get<TextMeshProUGUI>(g.gameObject);
                if (banglaFont)
                {
                    tmp.font = banglaFont;
                }
                // Font size uses the same 1.15 scale plus another 1.1 factor; a glyph size of 10
                // becomes 12.65.
                tmp.fontSize = t.size * 1.15f * 1.1f;
                tmp.color = t.color;
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.textWrappingMode = TextWrappingModes.NoWrap;
                tmp.overflowMode = TextOverflowModes.Overflow;
                tmp.raycastTarget = false;
                tmp.text = P(t.text);
            }
        }

        /// <summary>
        /// Each read goes through PersistSprite with the same key and the CardGlow texture builder.
        /// </summary>
        Sprite CardGlow => PersistSprite("sprite_card_glow", CardGlowTexture, 0f);

        /// <summary>
        /// Builds a clickable tab card: a rounded background, a glow overlay, an outline, a title
        /// with a tag chip, a subtitle and a chevron. All the parts that change with state are
        /// collected into a TabCard, which SetTabOn later recolours. The card starts in the idle
        /// state.
        /// </summary>
        TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityAction onClick)
        {
            RectTransform card = UiRect("Tab Card", parent, true);
            bool cardFresh = _fresh;
            var bg = Get<Image>(card.gameObject);
            if (cardFresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2.2857144f;
                bg.color = CardIdle;
            }
            RectTransform glow = UiRect("Glow", card, true);
            bool glowFresh = _fresh;
            var glowImg = Get<Image>(glow.gameObject);
            if (glowFresh)
            {
                Stretch(glow, 1f, 1f, 1f, 1f);
                // The glow ignores the card's layout group, so it stays stretched over the whole
                // card instead of being laid out as a row child.
                Get<LayoutElement>(glow.gameObject).ignoreLayout = true;
                glowImg.sprite = CardGlow;
                glowImg.type = Image.Type.Simple;
                glowImg.color = CAccent;
                glowImg.raycastTarget = false;
            }
            // The outline starts with a faint white tint; SetTabOn sets its colour right after.
            Image stroke = StrokeChild(card, new Color(1f, 1f, 1f, 0.08f), 14f);
            if (cardFresh)
            {
                var hLayout = Get<HorizontalLayoutGroup>(card.gameObject);
                hLayout.padding = new RectOffset(14, 12, 11, 12);
                hLayout.spacing = 10f;
                hLayout.childAlignment = TextAnchor.MiddleLeft;
                hLayout.childControlWidth = hLayout.childControlHeight = true;
                hLayout.childForceExpandWidth = hLayout.childForceExpandHeight = false;
            }
            RectTransform textCol = VBox(card, 5f, "Text Column");
            if (_fresh)
            {
                Flex(textCol.gameObject, 1f);
            }
            RectTransform head = HBox(textCol, 8f, TextAnchor.MiddleLeft, "Head");
            TextMeshProUGUI t1 = Txt(head, title, 17, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh)
            {
                t1.lineSpacing = 20f;
            }
            RectTransform tagBox = UiRect("Tag", head, true);
            bool tagFresh = _fresh;
            var tagBg = Get<Image>(tagBox.gameObject);
            if (tagFresh)
            {
                tagBg.sprite = Round;
                tagBg.type = Image.Type.Sliced;
                tagBg.pixelsPerUnitMultiplier = 3.2f;
                tagBg.color = new Color(1f, 1f, 1f, 0.06f);
                tagBg.raycastTarget = false;
                var tagH = Get<HorizontalLayoutGroup>(tagBox.gameObject);
                tagH.padding = new RectOffset(9, 9, 3, 4);
                tagH.childControlWidth = tagH.childControlHeight = true;
                tagH.childForceExpandWidth = tagH.childForceExpandHeight = false;
                Get<LayoutElement>(tagBox.gameObject).flexibleWidth = 0f;
            }
            TextMeshProUGUI ctag = Txt(tagBox, tag, 12, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (tagFresh)
            {
                // FixTag runs after the tag text exists and overrides the padding set above with
                // tighter vertical padding and a fixed height.
                FixTag(tagBox, ctag);
                Get<LayoutElement>(tagBox.gameObject).minWidth = 54f;
            }
            TextMeshProUGUI t2 = Txt(textCol, sub, 15, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");
            TextMeshProUGUI chev = Txt(card, ">", 22, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                LayoutElement ce = Get<LayoutElement>(chev.gameObject);
                ce.minWidth = ce.preferredWidth = 16f;
                ce.flexibleWidth = 0f;
            }
            Button b = Get<Button>(card.gameObject);
            if (cardFresh)
            {
                b.targetGraphic = bg;
                b.transition = Selectable.Transition.ColorTint;
                ColorBlock cb = b.colors;
                cb.normalColor = Color.white;
                // Highlight channels above 1, together with the 1.4 colour multiplier, brighten
                // the white-tinted background on hover; the pressed colour dims it.
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.pressedColor = new Color(0.85f, 0.85f, 0.90f);
                cb.selectedColor = Color.white;
                cb.colorMultiplier = 1.4f;
                cb.fadeDuration = 0.15f;
                b.colors = cb;
                // Keyboard and gamepad navigation is turned off so the card is reached only by
                // pointer.
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added on every call, not just when the card is fresh.
            b.onClick.AddListener(onClick);
            // Makes sure the card has an AtomicCardFX component.
            Get<AtomicCardFX>(card.gameObject);
            var c = new TabCard { bg = bg, stroke = stroke, glow = glowImg, tagBg = tagBg, title = t1, tag = ctag, sub = t2, chevron = chev };
            SetTabOn(c, false);
            return c;
        }

        /// <summary>
        /// Removes a direct child named "Scrollbar" from host, flags the scene as changed and
        /// clears the ScrollRect's vertical scrollbar reference. A null ScrollRect only skips that
        /// last step.
        /// </summary>
        void RemoveScrollbar(RectTransform host, ScrollRect sr)
        {
            Transform old = host.Find("Scrollbar");
            if (old)
            {
                Zap(old.gameObject);
                _sceneChanged = true;
            }
            if (!sr)
            {
                return;
            }
            sr.verticalScrollbar = null;
        }

        /// <summary>
        /// Builds or reuses a thin vertical scrollbar on the host's right edge and hooks it to the
        /// ScrollRect. The bar, sliding area and handle each keep their own freshness flag, so only
        /// newly created parts are styled.
        /// </summary>
        void MakeScrollbar(RectTransform host, ScrollRect sr)
        {
            RectTransform bar = UiRect("Scrollbar", host, true);
            bool barFresh = _fresh;
            var scrollbar = Get<Scrollbar>(bar.gameObject);
            var bg = Get<Image>(bar.gameObject);
            RectTransform area = UiRect("Sliding Area", bar, true);
            bool areaFresh = _fresh;
            RectTransform handle = UiRect("Handle", area, true);
            bool handleFresh = _fresh;
            var hImg = Get<Image>(handle.gameObject);
            if (barFresh)
            {
                bar.anchorMin = new Vector2(1f, 0f);
                bar.anchorMax = new Vector2(1f, 1f);
                bar.pivot = new Vector2(1f, 0.5f);
                // 6 units wide, and 32 units shorter than the host; with the centre pivot this
                // leaves 16 units at the top and bottom, and the bar sits 6 units in from the
                // right edge.
                bar.sizeDelta = new Vector2(6f, -32f);
                bar.anchoredPosition = new Vector2(-6f, 0f);
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 10.666667f;
                bg.color = new Color(1f, 1f, 1f, 0.06f);
                scrollbar.direction = Scrollbar.Direction.BottomToTop;
                scrollbar.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            if (areaFresh)
            {
                Stretch(area, 0f, 0f, 0f, 0f);
            }
            if (handleFresh)
            {
                // Zero offsets make the handle fill the sliding area; the Scrollbar then sets the
                // handle's anchors from the scroll value and size.
                handle.offsetMin = handle.offsetMax = Vector2.zero;
                hImg.sprite = Round;
                hImg.type = Image.Type.Sliced;
                hImg.pixelsPerUnitMultiplier = 10.666667f;
                hImg.color = Fade(CAccent, 0.75f);
            }
            if (barFresh)
            {
                scrollbar.handleRect = handle;
                scrollbar.targetGraphic = hImg;
                ColorBlock rest = scrollbar.colors;
                rest.highlightedColor = new Color(1.15f, 1.15f, 1.15f);
                rest.colorMultiplier = 1.3f;
                scrollbar.colors = rest;
            }
            if (sr)
            {
                // The reference is set even on reused bars, because it is stored on the
                // ScrollRect, not on the bar.
                sr.verticalScrollbar = scrollbar;
                if (barFresh)
                {
                    sr.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
                }
                if (sr.viewport && barFresh)
                {
                    sr.viewport.offsetMin = Vector2.zero;
                    // Pulls the viewport's right edge in by 10 units so content does not run under
                    // the scrollbar.
                    sr.viewport.offsetMax = new Vector2(-10f, 0f);
                }
            }
        }

        /// <summary>
        /// Gives a tag chip a fixed 24-unit height with a centred, non-wrapping 20-unit line. Its
        /// padding and size settings replace whatever the caller set earlier.
        /// </summary>
        static void FixTag(RectTransform box, TextMeshProUGUI t)
        {
            var box0 = Get<HorizontalLayoutGroup>(box.gameObject);
            box0.childAlignment = TextAnchor.MiddleCenter;
            box0.padding = new RectOffset(9, 9, 2, 2);
            var le = Get<LayoutElement>(box.gameObject);
            le.flexibleWidth = 0f;
            le.preferredHeight = le.minHeight = 24f;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.alignment = TextAlignmentOptions.Midline;
            t.lineSpacing = 0f;
            t.margin = Vector4.zero;
            LayoutElement te = Get<LayoutElement>(t.gameObject);
            te.preferredHeight = te.minHeight = 20f;
        }

        /// <summary>
        /// Switches a tab card between active and idle colours. It does nothing for a null card or
        /// one without a background, and it skips each optional part that is missing. The glow is
        /// shown only while the card is active.
        /// </summary>
        static void SetTabOn(TabCard c, bool on)
        {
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
                c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            }
            if (c.title)
            {
                c.title.color = on ? Color.white : CInk;
            }
        }
    }
}
