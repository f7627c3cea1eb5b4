/*
 * Builds the right-hand info panel for the atomic-model lab and runs its first-use guide, both
 * driven by the current page index Part. BuildInfoPanes chooses one of four pane builders, and
 * each builder composes headers, numbered point cards, info blocks and example cards, then stores
 * its root in _panes by page index. Styling on each created object is applied only when _fresh is
 * set right after it is made, while text, borders and listeners are added on every build. Guide
 * steps find their highlight targets through small lookups that return null when a pill's button
 * is gone. Generated textures go through Own, which marks them DontSave and records them in
 * _owned.
 */
using System;
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry.Ch3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    public partial class AtomicModelLab
    {
        // ─── Info panel content ────────────────────────────────
        TextMeshProUGUI InfoStack(Transform parent, string label, string value, Color valueColor)
        {
            // Label and value share one vertical box with 2-unit spacing; only the value text is
            // returned so the caller can update it later.
            var item = VBox(parent, 2f, "Info Item");
            Txt(item, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            return Txt(item, value, 17f, valueColor, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
        }

        TextMeshProUGUI InfoNote(Transform parent, string text)
        {
            return Txt(parent, text, 16f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Note");
        }

        /* The first-use guide: it highlights one control at a time. It is created once the UI root exists. */
        void GuideTick()
        {
            // Outside play mode or before the UI root exists, nothing runs and no guide is made;
            // once made, the guide keeps the steps for the Part that was current at that moment.
            if (!Application.isPlaying || !_uiRoot) return;
            if (_guide == null)
                _guide = new Ch3Guide("AtomicModel", Part, _uiRoot, _mid, banglaFont, P, canvasSortingOrder, GuideSteps());
            // Tick runs on every call, so the guide advances only while GuideTick keeps being
            // called.
            _guide.Tick();
        }

        void DropGuide()
        {
            // Disposing and clearing the field lets the next GuideTick build a fresh guide, for
            // example with the steps of another page.
            _guide?.Dispose();
            _guide = null;
        }

        /* The guide's steps for the current page, in order. */
        Ch3Guide.Step[] GuideSteps()
        {
            // Targets are passed as lambdas rather than resolved now, so each step looks up the
            // pills as they exist when it is shown, even if they were rebuilt in the meantime.
            switch (Part)
            {
                case 0: return new[]
                {
                    Ch3Guide.Model("আঙুল দিয়ে পরমাণুর মডেলটি ঘুরিয়ে দেখুন"),
                    Ch3Guide.Ui("পরমাণুকে সৌরজগতের সাথে তুলনা করুন", () => T(GB(_rSolar))),
                    Ch3Guide.Ui("আবার পরমাণুতে ফিরে যান", () => T(GB(_rAtom))),
                };
                // The release step also takes a check on _fallRunning or _fallDone, and the next
                // model step takes a check on _fallDone.
                case 1: return new[]
                {
                    Ch3Guide.Ui("ইলেকট্রন ছেড়ে দিন, দেখুন কী হয়", () => T(GB(_fRun)), () => _fallRunning || _fallDone),
                    Ch3Guide.Model("দেখুন: আলো ছাড়তে ছাড়তে ইলেকট্রন নিউক্লিয়াসে পড়ে যায়", () => _fallDone),
                    Ch3Guide.Ui("আবার শুরু করে দেখুন", () => T(Ch3Guide.Sibling(GB(_fRun), 1))),
                };
                // Both level steps highlight the whole row that holds _levelBtns rather than a
                // single button.
                case 2: return new[]
                {
                    Ch3Guide.Ui("একটি শক্তিস্তরে ইলেকট্রন পাঠান", () => T(GFlow(_levelBtns))),
                    Ch3Guide.Ui("অন্য শক্তিস্তরে পাঠিয়ে আলো শোষণ ও নিঃসরণ দেখুন", () => T(GFlow(_levelBtns))),
                    Ch3Guide.Ui("\"নিজে নিজে চলুক\" চালু করে দেখুন", () => T(GSwitch(_tAuto))),
                };
                // Every Part other than 0, 1 and 2 gets the view-choice steps, matching the
                // default branch in BuildInfoPanes.
                default:
                    return new[]
                    {
                        Ch3Guide.Ui("একটি দৃশ্য বেছে নিন", () => GFlows(_dBtns)),
                        Ch3Guide.Ui("অন্য দৃশ্যগুলোও দেখুন", () => GFlows(_dBtns)),
                        Ch3Guide.Model("আঙুল দিয়ে মডেলটি ঘুরিয়ে দেখুন"),
                    };
            }
        }

        /// <summary>
        /// Lets a single target be passed where the step expects an array, for example
        /// T(GB(_rSolar)) gives a one-element array.
        /// </summary>
        static RectTransform[] T(params RectTransform[] r) { return r; }

        /// <summary>A Pill's button, or null while the object is gone.</summary>
        static RectTransform GB(Pill p)
        {
            // Unity's overloaded bool test treats a destroyed button as false, so the result is
            // null both for a missing pill and for one whose button was destroyed.
            return p != null && p.button ? (RectTransform)p.button.transform : null;
        }

        static RectTransform GParent(Pill p)
        {
            // Returns the button's parent only when that parent is a RectTransform; otherwise the
            // cast gives null.
            return p != null && p.button ? p.button.transform.parent as RectTransform : null;
        }

        /// <summary>The flow a row of pills lives in, so the highlight covers the group, not one pill.</summary>
        static RectTransform GFlow(List<Pill> l)
        {
            // Only the first pill is checked, so this assumes all pills in the list share one
            // parent; an empty or null list gives null.
            return l != null && l.Count > 0 ? GParent(l[0]) : null;
        }

        static RectTransform[] GFlows(List<Pill> l)
        {
            // Collects each distinct parent once, in the order the pills appear; pills that sit in
            // several rows yield one rectangle per row.
            var list = new List<RectTransform>();
            if (l != null)
                foreach (var p in l)
                {
                    var f = GParent(p);
                    // Destroyed or missing parents fail the bool test and are skipped, so a null
                    // list gives an empty array rather than null.
                    if (f && !list.Contains(f)) list.Add(f);
                }
            return list.ToArray();
        }

        static RectTransform GSwitch(SwitchRow s)
        {
            // Walks up from the switch track to an ancestor named by the given string, so the
            // whole switch row is highlighted rather than the track alone.
            return s != null && s.track ? Ch3Guide.Up(s.track.transform, "Switch Row") : null;
        }


        void BuildInfoPanes(Transform content)
        {
            // Part 3 and any other value beyond 2 fall through to the limits pane.
            switch (Part)
            {
                case 0: RuthPane(content); break;
                case 1: FallPane(content); break;
                case 2: BohrPane(content); break;
                default: LimitPane(content); break;
            }
        }

        void RuthPane(Transform content)
        {
            var pane = VBox(content, 12f, "Rutherford Info");
            InfoHeader(pane, "১৯১১ · বিজ্ঞানী রাদারফোর্ড", "নিউক্লিয়ার মডেল", "সৌর মডেল বা নিউক্লিয়ার মডেল");
            PointCards(pane, AtomicModelContent.RuthPoints);
            // Index 0 makes only the first example card carry the action line, which turns on the
            // solar-system comparison.
            ExampleCards(pane, AtomicModelContent.RuthExamples, RuthTags, 0, "সৌরজগৎ তুলনা চালু করুন", () => SetSolar(true));
            _panes[0] = pane.gameObject;
        }

        void FallPane(Transform content)
        {
            var pane = VBox(content, 12f, "Collapse Info");
            InfoHeader(pane, "রাদারফোর্ড মডেলের সীমাবদ্ধতা", "সীমাবদ্ধতা", "কেন এই মডেল পুরোপুরি ঠিক নয়");
            PointCards(pane, AtomicModelContent.FallPoints);
            // An action index of -1 never matches a card index, so no example card here gets an
            // action.
            ExampleCards(pane, AtomicModelContent.FallExamples, FallTags, -1, null, null);
            _panes[1] = pane.gameObject;
        }

        void BohrPane(Transform content)
        {
            var pane = VBox(content, 12f, "Bohr Info");
            InfoHeader(pane, "১৯১৩ · বিজ্ঞানী নীলস্ বোর · হাইড্রোজেন পরমাণু", "শক্তিস্তর", "বোরের পরমাণু মডেল");
            PointCards(pane, AtomicModelContent.BohrPoints);

            var formula = InfoBlock(pane, "Formula Card");
            Txt(formula, "<i>E = hν = hc/λ</i>", 28f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Formula");
            // The jump-result text is kept in _bJump so its placeholder can be replaced with the
            // calculation after an electron jumps.
            _bJump = Txt(formula, "একটি শক্তিস্তরের বোতাম চাপো, ইলেকট্রন লাফ দেবে, আর এখানে হিসাব দেখাবে।", 17f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Jump Result");
            // Read right after Txt, so the line spacing is set only when that text object was just
            // created.
            if (_fresh) _bJump.lineSpacing = 16f;

            // Ladder card — drawn at its natural proportions, preferred height follows the width.
            var lad = InfoBlock(pane, "Ladder Card");
            SectionHeader(lad, "শক্তির সিঁড়ি (স্কেল মেনে আঁকা)", "স্কেল");
            _ladder = UiRect("Ladder", lad, true);
            // Captured before the following Get calls so the sizing block follows the ladder's own
            // creation state.
            bool ladFirst = _fresh;
            var le = Get<LayoutElement>(_ladder.gameObject);
            if (ladFirst)
            {
                // The 32 matches InfoBlock's 16 left and 16 right padding; for a rightPanelWidth
                // of 400, lw is 356.
                float lw = rightPanelWidth - 12f - 32f;
                // Scaling by LadH/LadW keeps the ladder's aspect ratio, so the height is lw times
                // LadH/LadW.
                float lh = LadH * lw / LadW;
                le.preferredHeight = lh;
                // Setting minHeight as well stops the layout from squeezing the ladder below its
                // proportional height.
                le.minHeight = lh;
            }
            InfoText(lad, "সিঁড়ির ধাপে ক্লিক করলেও ইলেকট্রন লাফাবে।"
                         + " ওপরের ধাপগুলো কাছাকাছি, নিচের ধাপে অনেক বড় ফাঁক।", 16f, CMuted);

            var spec = InfoBlock(pane, "Spectrum Card");
            SectionHeader(spec, "পারমাণবিক বর্ণালি (atomic spectra)", "বর্ণালি");
            BuildSpectrum(spec);

            ExampleCards(pane, AtomicModelContent.BohrExamples, BohrTags, -1, null, null);

            var act = InfoBlock(pane, "Activity Card");
            SectionHeader(act, "হাতে-কলমে · খরচ প্রায় শূন্য", "হাতে-কলমে");
            InfoText(act, "<b>পুরোনো CD দিয়ে বর্ণালি দেখো</b>", 19f, CInk);
            PointCards(act, AtomicModelContent.CdSteps);
            InfoText(act, "তুলনা করে শিক্ষার্থীরা নিজের চোখে দেখবে, পরমাণু থেকে আসা আলো কেন রেখায় রেখায় আসে।", 16f, CMuted);
            _panes[2] = pane.gameObject;
        }

        void LimitPane(Transform content)
        {
            var pane = VBox(content, 12f, "Bohr Limits Info");
            // Kept in its own field as well as in _panes[3], so later code can reach the limits
            // pane directly.
            _limitPane = pane.gameObject;
            InfoHeader(pane, "বোরের পরমাণু মডেলের সাফল্য", "সাফল্য", "রাদারফোর্ড যা পারেননি, বোর যা পারলেন");
            // SuccessRows is a two-dimensional table: GetLength(0) counts rows, column 0 is the
            // heading, column 1 the Rutherford result and column 2 the Bohr result.
            for (int i = 0; i < AtomicModelContent.SuccessRows.GetLength(0); i++)
            {
                var row = InfoBlock(pane, "Success Card");
                InfoText(row, "<b>" + AtomicModelContent.SuccessRows[i, 0] + "</b>", 18f, CInk);
                // The colour is turned into a six-digit RGB hex string inside a rich-text colour
                // tag, so only that part of the line is tinted by CBad.
                InfoText(row, "রাদারফোর্ড মডেল: <color=#" + ColorUtility.ToHtmlStringRGB(CBad) + ">"
                              + AtomicModelContent.SuccessRows[i, 1] + "</color>", 16f, CMuted);
                InfoText(row, "বোর মডেল: <color=#" + ColorUtility.ToHtmlStringRGB(CGood) + ">"
                              + AtomicModelContent.SuccessRows[i, 2] + "</color>", 16f, CInk);
            }

            InfoHeader(pane, "বোরের পরমাণু মডেলের সীমাবদ্ধতা", "সীমাবদ্ধতা", "বোর মডেলও যেখানে আটকে যায়");
            PointCards(pane, AtomicModelContent.BohrLimitPoints);
            var dl = Flow(pane, 8f, 8f);
            // These pills switch the 3D view to 1 and 2 through SetDView.
            MakePill(dl, "(a) 3D-তে দেখো", 1, () => SetDView(1), 15f);
            MakePill(dl, "(c) 3D-তে দেখো", 1, () => SetDView(2), 15f);

            var fs = InfoBlock(pane, "Fine Spectrum Card");
            SectionHeader(fs, "হাতে-কলমে · সীমাবদ্ধতা (b)", "যন্ত্র");
            InfoText(fs, "<b>যন্ত্রের ক্ষমতা বাড়িয়ে লাল রেখাটা দেখো</b>", 19f, CInk);
            BuildFineSpectrum(fs);

            ExampleCards(pane, AtomicModelContent.LimitExamples, LimitTags, -1, null, null);
            _panes[3] = _limitPane;
        }

        void BuildFineSpectrum(Transform b)
        {
            // The RawImage created here shows the procedurally drawn fine-spectrum texture.
            _fsRt = UiRect("Fine Spectrum", b, true);
            // Captured right after UiRect so the fixed 76-unit height and the disabled raycast
            // apply only to a newly created strip.
            bool first = _fresh;
            var le = Get<LayoutElement>(_fsRt.gameObject);
            var raw = Get<RawImage>(_fsRt.gameObject);
            if (first)
            {
                le.preferredHeight = 76f;
                le.minHeight = 76f;
                raw.raycastTarget = false;
            }
            // Made on every call with no mipmaps, clamped edges and bilinear filtering; Own flags
            // it DontSave and records it in _owned.
            _fsTex = Own(new Texture2D(680, FsH, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "AtomFineSpectrum" });
            // The colour array is the pixel buffer that the drawing code fills before writing to
            // _fsTex.
            _fsPx = new Color[102000];
            raw.texture = _fsTex;
            var ax = HBox(b, 0f, TextAnchor.UpperLeft, "Axis");
            // Force-expanded width with equal flex of 1 on each label gives the low, range and
            // high labels one third of the row each.
            if (_fresh) ax.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
            // The axis labels start empty and are kept in fields so their text can be filled in
            // later.
            _fsLo = Txt(ax, "", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Low");
            if (_fresh) Flex(_fsLo.gameObject, 1f);
            _fsMid = Txt(ax, "", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.Top, "Range");
            if (_fresh) Flex(_fsMid.gameObject, 1f);
            _fsHi = Txt(ax, "", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopRight, "High");
            if (_fresh) Flex(_fsHi.gameObject, 1f);
            var ends = HBox(b, 0f, TextAnchor.UpperLeft, "Ends");
            if (_fresh) ends.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
            var lo = Txt(ends, "সাধারণ যন্ত্র", 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Low");
            if (_fresh) Flex(lo.gameObject, 1f);
            var hi = Txt(ends, "শক্তিশালী যন্ত্র", 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopRight, "High");
            if (_fresh) Flex(hi.gameObject, 1f);
            _fsSlider = MakeSlider(b);
            // Each slider change redraws the fine spectrum; the discarded parameter is the new
            // slider value.
            _fsSlider.onValueChanged.AddListener(_ => DrawFS());
            // The status line starts on the first FsStats entry.
            _fsStat = Txt(b, AtomicModelContent.FsStats[0], 17f, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Status");
            InfoText(b, "স্লাইডার ডানে টানলে হাইড্রোজেনের লাল রেখার (৬৫৬.২৮ nm) চারপাশ বড় হয়ে দেখা যায়।"
                        + " এখানকার ক্ষুদ্র রেখাগুলোর মধ্যে ফাঁক মাত্র প্রায় ০.০১৪ nm।" +
                        " ছোট রেখাগুলোর অবস্থান ও উজ্জ্বলতা বোঝানোর জন্য আনুমানিক।", 16f, CMuted);
        }

        /// <summary>A rounded dark info block with an inner border, used for cards inside the info panel.</summary>
        RectTransform InfoBlock(Transform parent, string objName)
        {
            var t = UiRect(objName, parent, true);
            bool first = _fresh;
            // Captured before the layout and border calls so the background setup follows the
            // block's own creation state.
            var base_ = Get<Image>(t.gameObject);
            if (first)
            {
                base_.sprite = Round;
                base_.type = Image.Type.Sliced;
                base_.pixelsPerUnitMultiplier = 2.2857144f;
                base_.color = CInfoCard;
                // The 16/16/14/16 padding and 8-unit spacing set the inner margins that the ladder
                // width calculation relies on.
                var lay = VLayout(t, 8f, new RectOffset(16, 16, 14, 16));
                lay.childAlignment = TextAnchor.UpperLeft;
            }
            // The faint white border is added on every build, outside the first-time block.
            StrokeChild(t, new Color(1f, 1f, 1f, 0.06f), 14f);
            return t;
        }

        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c)
        {
            var txt = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            // Line spacing is set only on a newly created text, so reused texts keep the spacing
            // they already have.
            if (_fresh) txt.lineSpacing = 16f;
            return txt;
        }

        /// <summary>A rounded tag that sizes itself to the tag text and centers it.</summary>
        RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            var t = UiRect("Tag", parent, true);
            // Captured before Txt, because the second block needs the tag's creation state, not
            // whatever _fresh holds after the label is made.
            bool first = _fresh;
            var bg_ = Get<Image>(t.gameObject);
            if (first)
            {
                // Pill shape.
                bg_.sprite = Round;
                bg_.type = Image.Type.Sliced;
                bg_.pixelsPerUnitMultiplier = 3.2f;
                bg_.color = bg;
                bg_.raycastTarget = false;
                var hg = Get<HorizontalLayoutGroup>(t.gameObject);
                // With child control on, the tag's width comes from the label's preferred width,
                // so longer tag text makes a wider tag.
                hg.childControlWidth = hg.childControlHeight = true;   // let the label's own width count
                hg.childForceExpandWidth = hg.childForceExpandHeight = false;
            }
            var lb = Txt(t, text, 13f, fg, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (first)
            {
                // The label colour is set again here on first creation, after FixTag has adjusted
                // the tag and its label.
                FixTag(t, lb);
                lb.color = fg;
            }
            return t;
        }

        /* ─── Info-panel blocks ──────────────────────────────── */
        void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var row = UiRect("Info Header", parent, true);
            // The vertical layout is added only to a new header row, so reused rows keep their
            // existing layout.
            if (_fresh) VLayout(row, 6f, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;
            var top = HBox(row, 8f, TextAnchor.MiddleLeft, "Top");
            var eb = Txt(top, eyebrow, 15f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) Flex(eb.gameObject, 1f);
            // The tag is a neutral pill with white fill at 7% alpha and muted text.
            SmallTag(top, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));
            var ty = Txt(row, title, 26f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) ty.lineSpacing = 18f;
        }

        void PointCards(Transform parent, string[] items)
        {
            // One card per item; an empty array adds no cards.
            for (int i = 0; i < items.Length; i++)
            {
                var card = UiRect("Point Card", parent, true);
                bool cFirst = _fresh;
                var cb = Get<Image>(card.gameObject);
                if (cFirst)
                {
                    cb.sprite = Round;
                    cb.type = Image.Type.Sliced;
                    // The sliced-sprite multiplier is applied once per new card, with the same
                    // first-time rule as the other card backgrounds.
                    cb.pixelsPerUnitMultiplier = 15f / 5.625f;
                    cb.color = CInfoCard;
                    var h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(12, 14, 12, 12);
                    h.spacing = 12f;
                    h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true;
                    h.childForceExpandWidth = h.childForceExpandHeight = false;
                }
                StrokeChild(card, new Color(1f, 1f, 1f, 0.06f), 12f);
                var num = UiRect("Number", card, true);
                bool nFirst = _fresh;
                var nb = Get<Image>(num.gameObject);
                if (nFirst)
                {
                    var le = Get<LayoutElement>(num.gameObject);
                    // One value sets preferred and minimum width and height, so the number badge
                    // stays a fixed 30-unit square.
                    le.preferredWidth = le.preferredHeight = le.minHeight = le.minWidth = 30f;
                    nb.sprite = Round;
                    nb.color = CTeal;
                    nb.raycastTarget = false;
                }
                // Numbers start at one, so the first item shows Bn(1).
                var nn = Txt(num, Bn(i + 1), 16f, Hex("08201a"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (nFirst)
                {
                    // The number text fills the badge and does not wrap, so multi-digit numbers
                    // stay on one line inside the circle.
                    Stretch(nn.rectTransform, 0f, 0f, 0f, 0f);
                    nn.textWrappingMode = TextWrappingModes.NoWrap;
                }
                var lb = Txt(card, items[i], 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                if (_fresh)
                {
                    // Flex of 1 makes the item text take the width left over after the badge and
                    // spacing.
                    Flex(lb.gameObject, 1f);
                    lb.lineSpacing = 18f;
                }
            }
        }
        void SectionHeader(Transform parent, string title, string right)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            var t = Txt(row, title, 15f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(t.gameObject, 1f);
            // The right-hand label has no flex, so it keeps its own width while the title takes
            // the rest of the row.
            Txt(row, right, 13f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }

        /// <summary>The example list, for both the left column and the right pane (each gets its own instance).</summary>
        void ExampleCards(Transform parent, AtomicModelContent.Example[] list,
            string[] tags, int actionIndex, string actionText, UnityEngine.Events.UnityAction action)
        {
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh) head.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);
            var icon = UiRect("Bulb", head, true);
            bool bulbFirst = _fresh;
            var bulbImg = Get<Image>(icon.gameObject);
            if (bulbFirst)
            {
                var le = Get<LayoutElement>(icon.gameObject);
                le.preferredWidth = le.preferredHeight = le.minHeight = le.minWidth = 24f;
                // Bulb glyph in the ink color.
                bulbImg.sprite = PersistSprite("sprite_icon_29", () => AtomicModelIcons.Paint(29, CInk, 96), 0f);
                bulbImg.preserveAspect = true;
                bulbImg.raycastTarget = false;
            }
            var h1 = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখো", 17f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(h1.gameObject, 1f);
            // The count label follows the length of list, so adding examples updates it without
            // other changes.
            Txt(head, Bn(list.Length) + "টি উদাহরণ", 13f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");

            for (int e = 0; e < list.Length; e++)
            {
                var ex = list[e];
                var card = UiRect("Example Card", parent, true);
                bool cardFirst = _fresh;
                var cb = Get<Image>(card.gameObject);
                if (cardFirst)
                {
                    cb.sprite = Round;
                    cb.type = Image.Type.Sliced;
                    cb.pixelsPerUnitMultiplier = 2.2857144f;
                    cb.color = CInfoCard;
                    var h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(14, 14, 14, 14);
                    h.spacing = 12f;
                    h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true;
                    h.childForceExpandWidth = h.childForceExpandHeight = false;
                }
                StrokeChild(card, new Color(1f, 1f, 1f, 0.06f), 14f);
                Icon(card, ex.icon);
                var col = VBox(card, 6f, "Text Column");
                if (_fresh) Flex(col.gameObject, 1f);
                var rows = HBox(col, 8f, TextAnchor.MiddleLeft, "Title Row");
                var tt = Txt(rows, ex.title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh)
                {
                    Flex(tt.gameObject, 1f);
                    tt.lineSpacing = 14f;
                }
                // Tags are matched by index; if tags is shorter than list, the remaining cards
                // have no tag.
                if (e < tags.Length)
                    SmallTag(rows, tags[e], CTeal, Fade(CTeal, 0.14f));
                var body = Txt(col, ex.body, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) body.lineSpacing = 16f;
                // The action is added only on the card whose index equals actionIndex and only
                // when an action exists, so -1 or a null action adds nothing.
                if (e == actionIndex && action != null)
                {
                    var act = Txt(col, actionText + "  >", 16f, CYellow, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Action");
                    // The text must accept raycasts for the Button on it to receive clicks.
                    if (_fresh) act.raycastTarget = true;
                    var b = Get<Button>(act.gameObject);
                    // Transition None keeps the text's look unchanged on hover or press.
                    b.transition = Selectable.Transition.None;
                    b.onClick.AddListener(action);
                }
            }
        }

        // ─── Utilities ─────────────────────────────────────────

        /// <summary>DontSave, so generated objects are never saved; they are tracked for cleanup.</summary>
        T Own<T>(T obj) where T : UnityEngine.Object
        {
            // A null or destroyed object fails the bool test, so it is returned without flags and
            // is not tracked.
            if (obj)
            {
                obj.hideFlags = HideFlags.DontSave;
                _owned.Add(obj);
            }
            return obj;
        }



        static Color Hex(string h, float a = 1f)
        {
            // A '#' is prefixed before parsing, so callers pass bare hex such as "08201a".
            ColorUtility.TryParseHtmlString("#" + h, out var c);
            // The alpha is always replaced by the argument, even if the hex string had an alpha
            // value.
            c.a = a;
            return c;
        }

        static Color Fade(Color c, float a)
        {
            // Scales the existing alpha instead of replacing it: alpha 0.5 faded by 0.14 gives
            // 0.07.
            c.a *= a;
            return c;
        }

        /// <summary>RGBA cache key for a color.</summary>
        static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);

        /// <summary>Formal notation converted, then run through the multi-language text pass.</summary>
        static string P(string s) => Utilities.TextRenderSystem.MultiLangText.Process(AtomicModelContent.Formal(s));

        void BuildKit()
        {
            // The object's layer is stored so that objects generated later can be put on the same
            // layer.
            _layer = gameObject.layer;
            // Both colour property IDs are cached, _BaseColor as used by URP shaders and _Color by
            // legacy shaders, so colour can be set on either without looking up the string each
            // time.
            _colorId = Shader.PropertyToID("_BaseColor");
            _legacyColorId = Shader.PropertyToID("_Color");
        }
    }
}
