/*
 * Builds the formula chapter's left-hand controls and right-hand info pane, supplies the scene
 * guide's steps and their target rectangles, and runs the atom-joining model. BuildFormulaControls
 * makes one row of mode pills and five control boxes, stored in _fBoxes[0] to _fBoxes[4].
 * BuildFormulaInfo fills the reading card, the collection grid and the table rows, and all of
 * these buttons call back into methods such as SetMol, WStep or PuzzleAnswer. Sizes, sprites and
 * layout settings are only written when _fresh is true, but the lists that track controls are
 * cleared and refilled on every call. The guide is created lazily by GuideTick and rebuilt after
 * DropGuide, and SetJoined(true) does nothing until JGuess has recorded a guess for the model
 * loaded by JLoad.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    public partial class ElementsLab : MonoBehaviour
    {
        // ---------- সংকেত : পড়া · লেখা · ধাঁধা · কারখানা · হাইড্রোজেন ----------
        void BuildFormulaControls(Transform content)
        {
            // The outer box holds the mode pills and then five sibling boxes, one per mode, stored
            // in _fBoxes in the order read, write, puzzle, factory, hydrogen.
            var f = VBox(content, 10, "Formula Panel");
            Section(f, "কী করবেন");
            // Tracking lists are cleared before refilling so a rebuild does not keep pills from an
            // earlier build next to the new ones.
            _fModes.Clear();
            var modes = PillFlow(f, "Modes", ElementsContent.FormulaModes.Length, 1, 16, SetFMode);
            // Pills are labelled in FormulaModes order, so pill i stands for mode i.
            for (int i = 0; i < modes.Count; i++) { SetPillText(modes[i], ElementsContent.FormulaModes[i]); _fModes.Add(modes[i]); }

            var read = VBox(f, 10, "Read Controls"); _fBoxes[0] = read.gameObject;
            Section(read, "অণু বাছুন");
            _molChips.Clear();
            var mols = PillFlow(read, "Molecules", ElementsContent.Mols.Length, 0, 19, SetMol);
            // Chip i shows the formula of Mols[i]; the table rows built in BuildFormulaInfo also
            // pass a Mols index to SetMol, so both controls share one index space.
            for (int i = 0; i < mols.Count; i++) { SetPillText(mols[i], ElementsContent.Formula(ElementsContent.Mols[i])); _molChips.Add(mols[i]); }
            Section(read, "সংকেতের অংশে চাপুন");
            // Only three token pills are made here, and their text is not set in this method.
            _tokens.Clear(); _tokens.AddRange(PillFlow(read, "Tokens", 3, 1, 30, Highlight));
            InfoText(read, "সংকেতের যেকোনো অংশে চাপুন, 3D-তে সেই পরমাণুগুলো জ্বলবে।", 15, CMuted, "Hint");

            var write = VBox(f, 8, "Write Controls"); _fBoxes[1] = write.gameObject;
            Section(write, "প্রতিটি মৌলের সংখ্যা বসান");
            _wRows.Clear();
            var grid = UiRect("Count Grid", write, true);
            var g = Get<GridLayoutGroup>(grid.gameObject);
            // Two fixed columns: the cell width splits what is left after subtracting 32 and the
            // 8-pixel gap, so a leftPanelWidth of 400 gives cells (400 - 40) / 2 = 180 wide and 52
            // tall.
            if (_fresh) { g.cellSize = new Vector2((leftPanelWidth - 32 - 8) / 2f, 52); g.spacing = new Vector2(8, 8); g.constraint = GridLayoutGroup.Constraint.FixedColumnCount; g.constraintCount = 2; }
            for (int i = 0; i < ElementsContent.WriteEls.Length; i++)
            {
                // The index is copied so each button's lambda keeps its own element index;
                // capturing i itself would give every lambda the loop variable's final value.
                int p = i;
                var row = UiRect("Cell " + ElementsContent.WriteEls[i], grid, true);
                var img = Get<Image>(row.gameObject);
                if (_fresh)
                {
                    img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 3.2f; img.color = CPanelCard;
                    var hl = Get<HorizontalLayoutGroup>(row.gameObject); hl.padding = new RectOffset(8, 6, 5, 5); hl.spacing = 5; hl.childAlignment = TextAnchor.MiddleCenter; hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                }
                var stroke = StrokeChild(row, CRim, 10f);
                // Hydrogen uses the muted colour and carbon a fixed grey, while every other symbol
                // uses BaseColor for its element.
                var sym = Txt(row, ElementsContent.WriteEls[i], 22, ElementsContent.WriteEls[i] == "H" ? CMuted : (ElementsContent.WriteEls[i] == "C" ? Hex("adb5bd", 1f) : BaseColor(ElementsContent.WriteEls[i])), FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
                if (_fresh) { var le = Get<LayoutElement>(sym.gameObject); le.minWidth = le.preferredWidth = 30; sym.textWrappingMode = TextWrappingModes.NoWrap; }
                var minus = MakePill(row, "−", 1, () => WStep(p, -1), 20); SizeButton(minus, 34, 38);
                // The count label starts at the Bengali digit zero.
                var val = Txt(row, "০", 22, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Value");
                if (_fresh) { Flex(val.gameObject); val.textWrappingMode = TextWrappingModes.NoWrap; }
                var plus = MakePill(row, "+", 1, () => WStep(p, 1), 20); SizeButton(plus, 34, 38);
                // Rows are kept in WriteEls order, so _wRows[p] matches the p passed to WStep.
                _wRows.Add(new WriteRow { bg = img, stroke = stroke, value = val });
            }
            var wActs = HBox(write, 8, TextAnchor.MiddleLeft, "Actions");
            // The check button is drawn in its on state and calls WRender(true).
            SetPillOn(MakePill(wActs, "মিলিয়ে দেখুন", 0, () => WRender(true), 18), true);
            MakePill(wActs, "অন্য একটা অণু", 1, WNext, 17);
            // ---- ৩ : ধাঁধা (০৯-১ ধাপ ২০-২২) ----
            var puzzle = VBox(f, 10, "Puzzle Controls"); _fBoxes[2] = puzzle.gameObject;
            _pzQ = InfoText(puzzle, "", 17, CInk, "Question");
            _pzOpts.Clear();
            // Three answer pills start with empty text; the copied index p is what PuzzleAnswer
            // receives.
            for (int i = 0; i < 3; i++) { int p = i; _pzOpts.Add(MakePill(puzzle, "", 1, () => PuzzleAnswer(p), 17)); }
            var pzActs = HBox(puzzle, 8, TextAnchor.MiddleLeft, "Actions");
            // _ci is read at click time, and the modulo wraps past the last puzzle: with 5 puzzles
            // and _ci at 4, the next index is 0.
            SetPillOn(MakePill(pzActs, "পরের ধাঁধা", 0, () => PuzzleLoad((_ci + 1) % ElementsContent.Puzzles.Length), 17), true);
            MakePill(pzActs, "আবার ওপর থেকে দেখুন", 1, PuzzleTop, 15);
            _pzNum = Txt(puzzle, "", 15, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Number");

            // ---- ৪ : কারখানা (০৯-১ ধাপ ২৩-২৭) ----
            var factory = VBox(f, 10, "Factory Controls"); _fBoxes[3] = factory.gameObject;
            InfoText(factory, "মাঝের পরমাণু বাছুন, তারপর অন্য পরমাণু জোড়া দিন। চেনা অণু হলেই সেটা সংগ্রহে জমা হবে!", 16, CInk, "Help");
            Section(factory, "মাঝের পরমাণু");
            _centerPills.Clear();
            var cs = PillFlow(factory, "Centers", ElementsContent.Centers.Length, 1, 19, BCenter);
            for (int i = 0; i < cs.Count; i++) { SetPillText(cs[i], ElementsContent.Centers[i]); _centerPills.Add(cs[i]); }
            Section(factory, "জোড়া দিন");
            var adds = PillFlow(factory, "Adds", ElementsContent.Adds.Length, 0, 19, i => BAdd(ElementsContent.Adds[i]));
            for (int i = 0; i < adds.Count; i++) SetPillText(adds[i], "+ " + ElementsContent.Adds[i]);
            var hands = HBox(factory, 6, TextAnchor.MiddleLeft, "Hands");
            _handsTxt = Txt(hands, "", 16, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) _handsTxt.textWrappingMode = TextWrappingModes.NoWrap;
            _hands.Clear();
            // Four hand dots are made, matching carbon's four hands, the largest count in the rule
            // text below.
            for (int i = 0; i < 4; i++) _hands.Add(Plain(hands, "Hand", Color.white, 18, 18, 9));
            InfoText(factory, "(H ধরে ১ হাতে, O ২ হাতে, N ৩ হাতে, C ৪ হাতে)", 14, CMuted, "Hand Rule");
            var fActs = HBox(factory, 8, TextAnchor.MiddleLeft, "Actions");
            MakePill(fActs, "↶ ফেরান", 1, BUndo, 17); MakePill(fActs, "নতুন করে শুরু", 1, BReset, 17);

            // ---- ৫ : হাইড্রোজেন (০৯-১ ধাপ ২৮-৩২) ----
            var hBox = VBox(f, 10, "Hydrogen Controls"); _fBoxes[4] = hBox.gameObject;
            Section(hBox, "সাবধান: 2H, H₂ আর 2H₂ এক জিনিস নয়");
            _hPills.Clear();
            // Pill i carries HModes[i] and reports that index to HRender.
            var hm = PillFlow(hBox, "Hydrogen Buttons", ElementsContent.HModes.Length, 0, 22, HRender);
            for (int i = 0; i < hm.Count; i++) { SetPillText(hm[i], ElementsContent.HModes[i]); _hPills.Add(hm[i]); }

            StyleRow(f);
            Pause(f);
            // This registers the panel in slot 3, the same slot BuildFormulaInfo uses in _panes,
            // and Part 3's guide steps point at these molecule chips, tokens and mode pills.
            _ctrlRoots[3] = f.gameObject;
        }

        void BuildFormulaInfo(Transform content)
        {
            var f = VBox(content, 12, "Formula Info");
            InfoHeader(f, "Formula", "সংকেত", "3D অণু: পড়ুন, লিখুন, আকৃতি খুঁজুন, বানান");
            var read = InfoBlock(f, "Read Card"); _readCard = read.gameObject;
            SectionHeader(read, "সংকেত পড়ুন");
            _mForm = Txt(read, "", 46, Color.white, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Formula");
            if (_fresh) _mForm.lineSpacing = 0;
            _mRead = InfoText(read, "", 18, CInk, "Reading");
            _mReal = InfoText(read, "", 16, CInk, "Real");
            NoteCard(f, out _fmsg);
            var coll = InfoBlock(f, "Collection Card"); _collCard = coll.gameObject;
            _collCount = Txt(coll, "", 16, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Count");
            var cg = UiRect("Collection Grid", coll, true);
            var g = Get<GridLayoutGroup>(cg.gameObject);
            // Three columns with 6-pixel gaps: width is (rightPanelWidth - 28 - 32 - 12) / 3, so a
            // width of 400 gives 328 / 3 ≈ 109.3 per slot, each 84 tall.
            if (_fresh) { g.cellSize = new Vector2((rightPanelWidth - 28 - 32 - 12) / 3f, 84); g.spacing = new Vector2(6, 6); g.constraint = GridLayoutGroup.Constraint.FixedColumnCount; g.constraintCount = 3; }
            _coll.Clear();
            for (int i = 0; i < ElementsContent.Collection.Length; i++)
            {
                var slot = UiRect("Molecule Slot", cg, true);
                var img = Get<Image>(slot.gameObject);
                // Slot backgrounds have raycastTarget off so they do not catch pointer input.
                if (_fresh) { img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 3.2f; img.color = CInfoCard; img.raycastTarget = false; }
                var s = StrokeChild(slot, CRim, 10f);
                var t = Txt(slot, "", 13, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                // The text is stretched over the slot with small insets and ignored by the layout,
                // so its length cannot change the fixed grid cell.
                if (_fresh) { Stretch(t.rectTransform, 8, 4, 6, 6); t.lineSpacing = 0; var le = Get<LayoutElement>(t.gameObject); le.ignoreLayout = true; }
                // One empty card is made per Collection entry, in Collection order.
                _coll.Add(new CollCard { bg = img, stroke = s, text = t });
            }
            // টেবিল 3.04
            var tbl = InfoBlock(f, "Table 3.04");
            SectionHeader(tbl, "টেবিল 3.04 · অণুর সংকেত (সারিতে চাপুন)");
            _t304.Clear();
            // The header row gets key -1, and Row304 returns before giving a header a button.
            Row304(tbl, "অণুর নাম", "সংকেত", true, -1);
            for (int i = 0; i < ElementsContent.Mols.Length; i++)
                if (ElementsContent.Mols[i].table) Row304(tbl, ElementsContent.Mols[i].bn, ElementsContent.Formula(ElementsContent.Mols[i]), false, i);
            ExampleCards(f, ElementsContent.FormulaExamples);
            _panes[3] = f.gameObject;
        }

        /// <summary>
        /// Each row shows a flexing name on the left and an unwrapped formula on the right.
        /// Non-header rows become buttons calling SetMol(key) and are recorded in _t304 with their
        /// background, rim and key. Header rows are neither clickable nor recorded, and their
        /// stroke is null.
        /// </summary>
        void Row304(Transform parent, string a, string b, bool header, int key)
        {
            var row = UiRect(header ? "Header" : "Row", parent, true);
            var bg = Get<Image>(row.gameObject);
            if (_fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 3.5555556f;
                // The header background is fully transparent, while data rows get a faint white
                // tint.
                bg.color = header ? new Color(0, 0, 0, 0) : new Color(1, 1, 1, 0.03f);
                var hl = Get<HorizontalLayoutGroup>(row.gameObject); hl.padding = new RectOffset(10, 10, 7, 7); hl.spacing = 8; hl.childAlignment = TextAnchor.MiddleLeft; hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }
            var stroke = header ? null : StrokeChild(row, new Color(1, 1, 1, 0.06f), 9f);
            var c1 = Txt(row, a, header ? 14 : 17, header ? CMuted : CInk, header ? FontStyles.Bold : FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Name");
            if (_fresh) Flex(c1.gameObject);
            var c2 = Txt(row, b, header ? 14 : 21, header ? CMuted : Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Formula");
            if (_fresh) c2.textWrappingMode = TextWrappingModes.NoWrap;
            if (header) return;
            var btn = Get<Button>(row.gameObject);
            // The button tints the row background, and navigation is off so keyboard or pad focus
            // does not move between rows.
            if (_fresh) { btn.targetGraphic = bg; btn.navigation = new Navigation { mode = Navigation.Mode.None }; }
            int k = key; btn.onClick.AddListener(() => SetMol(k));
            _t304.Add(new TableRow { bg = bg, stroke = stroke, key = key });
        }

        // ---------- গাইড (action progression shared with the scene guide) ----------
        void GuideTick()
        {
            // Does nothing outside play mode or before the UI root exists.
            if (!Application.isPlaying || !_uiRoot) return;
            // The guide is built once, with the step list for the Part current at that moment.
            // After DropGuide clears it, the next tick builds a new one with the steps for the
            // current Part.
            if (_guide == null) _guide = new Ch3Guide("Elements", Part, _uiRoot, _mid, banglaFont, P, canvasSortingOrder, GuideSteps());
            _guide.Tick();
        }

        /// <summary>
        /// Disposes the guide if there is one and nulls the field so GuideTick recreates it.
        /// </summary>
        void DropGuide() { _guide?.Dispose(); _guide = null; }

        /// <summary>
        /// Each Ui step pairs an instruction with a function returning the rectangles to point at,
        /// while Model steps take only text. Parts 0 to 3 have their own lists, and any other Part
        /// value falls to the default list.
        /// </summary>
        Ch3Guide.Step[] GuideSteps()
        {
            switch (Part)
            {
                case 0: return new[] {
                        Ch3Guide.Ui("একটি পদার্থ বেছে নিন", () => T(GFlow(_subPills))),
                        Ch3Guide.Ui("অনুমান করুন: মৌলিক না যৌগিক?", () => T(GParent(_gEl))),
                        Ch3Guide.Ui("পদার্থটি ভেঙে ভেতরের পরমাণু দেখুন", () => T(GB(_bGo))),
                        Ch3Guide.Ui("আবার জোড়া দিয়ে দেখুন", () => T(GB(_bBack))),
                        Ch3Guide.Model("আঙুল দিয়ে মডেলটি ঘুরিয়ে দেখুন"),
                    };
                // The sort-mode step targets null when _aModes holds fewer than two pills, instead
                // of indexing out of range.
                case 1: return new[] {
                        Ch3Guide.Ui("কোন পরমাণুগুলো জোড়া লাগাবেন বেছে নিন", () => T(GFlow(_jChips))),
                        Ch3Guide.Ui("অনুমান করুন: মৌলের অণু না যৌগের অণু?", () => T(GParent(_jgEl))),
                        Ch3Guide.Ui("পরমাণুগুলো জোড়া লাগান", () => T(GB(_jGo))),
                        Ch3Guide.Ui("এবার বাছাই খেলাটি খেলুন", () => T(GB(_aModes.Count > 1 ? _aModes[1] : null))),
                        Ch3Guide.Ui("3D-তে যেটা ঘুরছে, সেটা কী? বেছে নিন", () => T(GFlow(_sOpts))),
                        Ch3Guide.Ui("পরেরটায় যান", () => T(GB(_sNext))),
                    };
                // The element picks use GFlows, so every distinct parent holding them is pointed
                // at. The check step targets the first button in the row that holds the Latin-name
                // button.
                case 2: return new[] {
                        Ch3Guide.Ui("একটি মৌল বেছে নিন", () => GFlows(_symPicks)),
                        Ch3Guide.Ui("অক্ষরে চেপে মৌলের প্রতীক লিখুন", () => T(GFlow(_letterPills))),
                        Ch3Guide.Ui("\"মিলিয়ে দেখুন\" চেপে উত্তর যাচাই করুন", () => T(FirstButton(GParent(_sLatin)))),
                        Ch3Guide.Ui("মৌলের ল্যাটিন নামও দেখে নিন", () => T(GB(_sLatin))),
                    };
                // Part 3 targets controls from BuildFormulaControls: molecule chips, then token
                // pills, then the mode pills.
                case 3: return new[] {
                        Ch3Guide.Ui("একটি অণু বেছে নিন", () => T(GFlow(_molChips))),
                        Ch3Guide.Ui("সংকেতের যেকোনো অংশে চাপুন, 3D-তে সেই পরমাণু জ্বলবে", () => T(GFlow(_tokens))),
                        Ch3Guide.Ui("এবার অন্য কাজগুলোও করে দেখুন", () => T(GFlow(_fModes))),
                    };
                default: return new[] {
                        Ch3Guide.Ui("+ চেপে প্রোটন যোগ করুন", () => T(GRow(_spP))),
                        Ch3Guide.Ui("+ চেপে নিউট্রন যোগ করুন", () => T(GRow(_spN))),
                        Ch3Guide.Ui("+ চেপে ইলেকট্রন যোগ করুন", () => T(GRow(_spE))),
                        Ch3Guide.Ui("এবার কণাগুলোর ভরের তুলনা দেখুন", () => T(GB(_pModes.Count > 1 ? _pModes[1] : null))),
                        Ch3Guide.Model("আঙুল দিয়ে মডেলটি ঘুরিয়ে দেখুন"),
                    };
            }
        }

        /// <summary>
        /// Packs any number of rectangles into an array for a step's target function.
        /// </summary>
        static RectTransform[] T(params RectTransform[] r) => r;
        /// <summary>
        /// These helpers return null instead of throwing when a pill or its button is missing, so a
        /// step can target nothing.
        /// </summary>
        static RectTransform GB(Pill p) => p == null || p.button == null ? null : (RectTransform)p.button.transform;
        static RectTransform GParent(Pill p) => p == null || p.button == null ? null : p.button.transform.parent as RectTransform;
        /// <summary>
        /// The parent of the first pill stands for the whole flow; a null or empty list gives null.
        /// </summary>
        static RectTransform GFlow(List<Pill> l) => l == null || l.Count <= 0 ? null : GParent(l[0]);

        static RectTransform[] GFlows(List<Pill> l)
        {
            var list = new List<RectTransform>();
            // Each distinct parent is added once, and null parents are skipped.
            if (l != null) foreach (var p in l) { var r = GParent(p); if (r != null && !list.Contains(r)) list.Add(r); }
            return list.ToArray();
        }

        /// <summary>
        /// A stepper's row is found through its minus button's parent.
        /// </summary>
        static RectTransform GRow(Stepper s) => s == null ? null : GParent(s.minus);

        static RectTransform FirstButton(RectTransform row)
        {
            if (row == null) return null;
            // GetComponentInChildren searches the row's hierarchy and returns the first active
            // Button it finds.
            var b = row.GetComponentInChildren<Button>();
            return b == null ? null : (RectTransform)b.transform;
        }

        // ---------- join-group model (গঠন + বাছাই games) ----------
        void ClearJoinRefs() { _jChips.Clear(); _aModes.Clear(); _sOpts.Clear(); _stylePills.Clear(); _defs.Clear(); }

        /// <summary>
        /// Looks up the radius per element symbol in the fill table when _fill is set, otherwise in
        /// the ball table; unknown symbols fall back to 0.45.
        /// </summary>
        float Rad(string e) => (_fill ? ElementsContent.RF : ElementsContent.RB).TryGetValue(e, out var r) ? r : 0.45f;

        void ApplyStyle(Pool p, bool bonds)
        {
            if (p == null) return;
            // Sizes are diameters, so the fallback radius of 0.45 gives a size of 0.9.
            for (int i = 0; i < p.count; i++) p.size[i] = Rad(p.sym[i]) * 2f;
            // Bonds are drawn only when requested and the model is not in fill mode.
            p.bondsOn = bonds && !_fill;
        }

        void BuildJoinStage()
        {
            _joinRoot = Node("Join Model", _view, true).transform;
            _jGroup = Node("Join", _joinRoot, true).transform;
            _jPool = MakePool(_jGroup, "Atoms Pool", 4, 4); _jPool.gate = 0.15f; _jPool.speed = 3.2f;
            _jFormula = Label(_jGroup, "", Hex("f8a5c8", 1f), 7f, "Formula", true);
            // The formula label sits above the join group at y 2.2.
            if (_fresh) _jFormula.transform.localPosition = new Vector3(0, 2.2f, 0);
            _sGroup = Node("Sort", _joinRoot, true).transform;
            _sPool = MakePool(_sGroup, "Atoms Pool", 5, 4);
            _sLabel = Label(_joinRoot, "?", Hex("ffd43b", 1f), 8f, "Question", true);
            // The question label sits at y 2.3 and is parented to the join root, not to either
            // group.
            if (_fresh) _sLabel.transform.localPosition = new Vector3(0, 2.3f, 0);
        }

        void JLoad(int i)
        {
            // Out-of-range indices are clamped to the first or last join rather than wrapped.
            _ji = Mathf.Clamp(i, 0, ElementsContent.Joins.Length - 1);
            // Resets the round to not joined, no guess and not asked; SetJoined(true) refuses to
            // act until JGuess sets the asked flag.
            _jJoined = false; _jGuess = -1; _jAsked = false;
            var m = ElementsContent.FindMol(ElementsContent.Joins[_ji].id);
            int n = m.a.Length;
            var order = new List<int>();
            for (int i2 = 0; i2 < n; i2++) order.Add(i2);
            // Orders atom indices by symbol using ordinal comparison and breaks ties by index, so
            // equal symbols keep their original order.
            order.Sort((x, y) => string.CompareOrdinal(m.a[x], m.a[y]) != 0 ? string.CompareOrdinal(m.a[x], m.a[y]) : x.CompareTo(y));
            _jApart = new Vector3[n]; _jJoin = new Vector3[n];
            for (int k = 0; k < n; k++)
            {
                // The slot is atom k's rank in that order. For atoms H, O, H the order is 0, 2, 1,
                // so atom 0 takes slot 0, atom 1 slot 2 and atom 2 slot 1, putting both hydrogens
                // side by side.
                int slot = order.IndexOf(k);
                // Slots are centred on x = 0: with n = 3 and spacing 2.1 the x values are -2.1, 0
                // and 2.1, and more than three atoms use the tighter 1.7 spacing.
                _jApart[k] = new Vector3((slot - (n - 1) * 0.5f) * (n > 3 ? 1.7f : 2.1f), 0f, 0f);
                // Each atom's joined position comes straight from the molecule's stored positions.
                _jJoin[k] = m.p[k];
                PoolSet(_jPool, k, m.a[k], _jApart[k], Rad(m.a[k]));
            }
            // Sets the atom count and links from the molecule's bond data, then styles the atoms
            // apart with bonds off.
            PoolCount(_jPool, n); PoolLinks(_jPool, m.b); ApplyStyle(_jPool, false);
            SetLabel(_jFormula, ElementsContent.Formula(m), Hex("f8a5c8", 1f));
            // The formula label starts fully transparent.
            if (_jFormula != null) _jFormula.alpha = 0f;
            if (_jGroup != null) _jGroup.localRotation = Quaternion.identity;
            JRender();
        }

        /// <summary>
        /// Records the guess index and sets the asked flag that SetJoined checks.
        /// </summary>
        void JGuess(int g) { _jGuess = g; _jAsked = true; JRender(); }

        void SetJoined(bool v)
        {
            // Joining is ignored before a guess or when already joined, and separating is ignored
            // when not joined, so repeated calls do nothing.
            if (v && (!_jAsked || _jJoined)) return;
            if (!v && !_jJoined) return;
            _jJoined = v;
            // Sets each atom's goal to either its joined position or its apart position from
            // JLoad.
            for (int i = 0; i < _jJoin.Length; i++) _jPool.goal[i] = v ? _jJoin[i] : _jApart[i];
            ApplyStyle(_jPool, v);
            JRender();
            // Celebrates only on joining, and only when the guess's kind equals the current join's
            // kind; the lookup is one place on in SortKinds, so guess 0 reads SortKinds[1].
            if (v && _jGuess >= 0 && ElementsContent.SortKinds[_jGuess + 1] == ElementsContent.Joins[_ji].kind)
                Celebrate(new Vector3(0f, 0.8f, 0f));
        }
    }
}
