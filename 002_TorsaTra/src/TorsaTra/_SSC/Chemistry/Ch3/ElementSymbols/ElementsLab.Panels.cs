/*
 * Builds two parts of the element lab: the particle panel made of UI cards, and the 3D symbol
 * stage. BuildParticleInfo stacks the particle cards, an atom builder whose text, fact and meter
 * handles go into fields, the clickable Table 3.05 rows made by Row305, and a task grid whose plus
 * and minus pills call TaskStep with a flat cell index. Sizes and styles are set only when _fresh
 * is true, but field references, lists and click listeners are filled on every build.
 * BuildSymbolStage creates the glass tile, the atom and a hidden pool of letter cubes that
 * SymRender later places.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    public partial class ElementsLab
    {
        // ═══════════════════════════════════════════════════════════════════════
        // মৌলের তিন কণা
        // ═══════════════════════════════════════════════════════════════════════
        void BuildParticleInfo(Transform content)
        {
            // Every section below is a child of this vertical stack, which is registered as the
            // Particle pane at the end.
            RectTransform stack = VBox(content, 12f, "Particle Info");

            InfoHeader(stack, "The fundamental particles of an atom",
                "পরমাণুর কণা", "পরমাণুর তিন কণা");

            // Each entry in ElementsContent.Particles gets one card: a coloured ball with its
            // letter, the name, and four label-value rows.
            foreach (ElementsContent.Particle x in ElementsContent.Particles)
            {
                RectTransform card = InfoBlock(stack, "Particle Card");
                RectTransform head = HBox(card, 10f, TextAnchor.MiddleLeft, "Head");

                Image ball = Plain(head, "Ball", Hex(x.col), 40f, 40f, 20f);
                TextMeshProUGUI letter = Txt(ball.transform, x.letter, 20f, Color.white,
                    FontStyles.Bold, TextAlignmentOptions.Center, "Letter");
                // Only when _fresh, the letter leaves the layout and is stretched over the ball,
                // so it sits on the circle instead of being placed by the row's layout group.
                if (_fresh)
                {
                    Stretch(letter.rectTransform, 0f, 0f, 0f, 2f);
                    Get<LayoutElement>(letter.gameObject).ignoreLayout = true;
                }
                Txt(head, x.name, 21f, CInk, FontStyles.Bold, TextAlignmentOptions.Left, "Name");

                InfoRow(card, Color.clear, "চার্জ", x.charge, CInk);
                InfoRow(card, Color.clear, "ভর", x.mass, CInk);
                InfoRow(card, Color.clear, "আপেক্ষিক চার্জ · ভর", x.rel, CAccent);
                InfoRow(card, Color.clear, "থাকে", x.where, CMuted);
            }

            // ── একটি মৌলের গঠন তৈরি করুন ─────────────────────────────────
            SectionHeader(stack, "Atomic Number · Mass Number");
            InfoText(stack, "প্রোটন, নিউট্রন, ইলেকট্রন দিয়ে পরমাণু বানান", 20f, CInk, "Builder Title");

            RectTransform atom = InfoBlock(stack, "Atom Card");
            RectTransform atomRow = HBox(atom, 14f, TextAnchor.MiddleLeft, "Top");

            // The symbol box is a fixed 104 × 90 rounded tile that does not grow with the row. Its
            // notation text is kept in _aNota.
            RectTransform sym = UiRect("Symbol Box", atomRow);
            bool sb = _fresh;
            Image sbg = Get<Image>(sym.gameObject);
            if (sb)
            {
                sbg.sprite = Round;
                sbg.type = Image.Type.Sliced;
                sbg.pixelsPerUnitMultiplier = 20f / 7.5f;
                sbg.color = CAccentSoft;
                sbg.raycastTarget = false;
                LayoutElement l = Get<LayoutElement>(sym.gameObject);
                l.minWidth = l.preferredWidth = 104f;
                l.minHeight = l.preferredHeight = 90f;
                l.flexibleWidth = 0f;
                VLayout(sym, 0f, new RectOffset(4, 4, 4, 4)).childAlignment = TextAnchor.MiddleCenter;
                sym.GetComponent<VerticalLayoutGroup>().childForceExpandWidth = false;
            }
            StrokeChild(sym, CAccent, 12f);
            _aNota = MakeNotation(sym, 50f);

            // Flex makes the name column take the rest of the row's width. _aName and _aSub start
            // empty.
            RectTransform nameCol = VBox(atomRow, 4f, "Name Column");
            if (_fresh) Flex(nameCol.gameObject, 1f);
            _aName = Txt(nameCol, "", 24f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Name");
            _aSub = Txt(nameCol, "", 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Sub");

            // There are two rows of two facts each. Forcing child height keeps the two fact boxes
            // in a row the same height.
            RectTransform facts = HBox(atom, 8f, TextAnchor.UpperLeft, "Facts 1");
            if (_fresh) facts.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;
            _faZ = MakeFact(facts, "পারমাণবিক সংখ্যা Z", CProton, 25f);
            _faA = MakeFact(facts, "ভরসংখ্যা A = p + n", CAccent, 20f);

            RectTransform facts2 = HBox(atom, 8f, TextAnchor.UpperLeft, "Facts 2");
            if (_fresh) facts2.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;
            _faN = MakeFact(facts2, "নিউট্রন A − Z", Hex("c3cad8"), 20f);
            _faC = MakeFact(facts2, "মোট চার্জ p − e", Color.white, 25f);

            // The charge meter is a 12-unit-tall translucent bar with a thin green line anchored
            // at its horizontal centre as the neutral point.
            Image bar = Plain(atom, "Charge Meter", new Color(1f, 1f, 1f, .12f), 0f, 12f, 6f);
            RectTransform mid = UiRect("Neutral", bar.transform);
            Image midImg = Get<Image>(mid.gameObject);
            if (_fresh)
            {
                mid.anchorMin = new Vector2(.5f, 0f);
                mid.anchorMax = new Vector2(.5f, 1f);
                mid.sizeDelta = new Vector2(2f, 4f);
                midImg.color = CGood;
                midImg.raycastTarget = false;
            }
            // The marker starts at the centre of the bar. It is 5 wide and 22 tall, so it
            // overhangs the 12-unit bar. Its handle is kept in _meterMark.
            _meterMark = UiRect("Marker", bar.transform);
            Image mk = Get<Image>(_meterMark.gameObject);
            if (_fresh)
            {
                _meterMark.anchorMin = _meterMark.anchorMax = new Vector2(.5f, .5f);
                _meterMark.sizeDelta = new Vector2(5f, 22f);
                mk.sprite = Round;
                mk.type = Image.Type.Sliced;
                mk.pixelsPerUnitMultiplier = 16f;
                mk.color = Color.white;
                mk.raycastTarget = false;
            }
            // Forced width expansion spreads three labels across the meter, with the middle one
            // coloured to match the green neutral line.
            RectTransform meterLab = HBox(atom, 4f, TextAnchor.MiddleLeft, "Meter Labels");
            if (_fresh) meterLab.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
            Txt(meterLab, "ঋণাত্মক", 13f, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Left");
            Txt(meterLab, "নিরপেক্ষ", 13f, CGood, FontStyles.Normal, TextAlignmentOptions.Center, "Mid");
            Txt(meterLab, "ধনাত্মক", 13f, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Right");

            NoteCard(stack, out _amsg);

            // ── টেবিল 3.05 ────────────────────────────────────────────────
            RectTransform tabCard = InfoBlock(stack, "Table 3.05");
            SectionHeader(tabCard, "টেবিল 3.05 · মৌলের সংক্ষিপ্ত প্রকাশ (সারিতে চাপুন)");
            // _t305 is cleared first so its order matches the table index that each row receives
            // as its key. The header row uses key -1 and is never added.
            _t305.Clear();
            Row305(tabCard, new[] { "প্রতীক", "Z", "A", "e", "A − Z", "প্রকাশ" }, true, -1);
            // Each Table305 entry holds Z and the neutron count. A is derived as Z + n, and the
            // electron column repeats Z. For example, Z = 6 with 6 neutrons gives the cells 6, 12,
            // 6, 6, and a notation with 12 as superscript and 6 as subscript.
            for (int i = 0; i < ElementsContent.Table305.Length; i++)
            {
                int z = ElementsContent.Table305[i][0];
                int nn = ElementsContent.Table305[i][1];
                int aa = z + nn;
                Row305(tabCard, new[]
                {
                    ElementsContent.AEL[z], z.ToString(), aa.ToString(), z.ToString(), nn.ToString(),
                    ElementsContent.Sup(aa) + ElementsContent.Sub(z) + ElementsContent.AEL[z],
                }, false, i);
            }

            RectTransform taskCard = InfoBlock(stack, "Task Card");
            SectionHeader(taskCard, "একক কাজ · নিজে গণনা করুন");
            InfoText(taskCard, "নিচের মৌল দুটির ভরসংখ্যা, প্রোটন সংখ্যা, ইলেকট্রন সংখ্যা আর নিউট্রন সংখ্যা লিখুন।", 16f, CInk, "Body");
            // _task is cleared so its entries line up with the flat index that TaskStep receives.
            _task.Clear();
            for (int t = 0; t < ElementsContent.Tasks.Length; t++)
            {
                var td = ElementsContent.Tasks[t];
                // Each task heading is a large notation built from the task's mass number, atomic
                // number and symbol.
                Txt(taskCard, ElementsContent.Sup(td.a) + ElementsContent.Sub(td.z) + td.s, 30f, Color.white,
                    FontStyles.Bold, TextAlignmentOptions.TopLeft, "Element");

                RectTransform cells = UiRect("Cells", taskCard);
                bool cg = _fresh;
                GridLayoutGroup g = Get<GridLayoutGroup>(cells.gameObject);
                if (cg)
                {
                    // The grid has two fixed columns. Each cell is half of the right panel width
                    // minus 28 + 32 + 8. With rightPanelWidth 420, a cell is (420 − 68) / 2 = 176
                    // wide.
                    g.cellSize = new Vector2((rightPanelWidth - 28f - 32f - 8f) / 2f, 50f);
                    g.spacing = new Vector2(8f, 8f);
                    g.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    g.constraintCount = 2;
                }
                // Each task has four cells, one per TaskCols label. idx = t * 4 + c flattens them:
                // the second task's third cell is 1 * 4 + 2 = 6, which is also its position in
                // _task.
                for (int c = 0; c < 4; c++)
                {
                    int idx = t * 4 + c;
                    RectTransform cell = UiRect("Cell", cells);
                    bool cd = _fresh;
                    Image cbg = Get<Image>(cell.gameObject);
                    if (cd)
                    {
                        cbg.sprite = Round;
                        cbg.type = Image.Type.Sliced;
                        cbg.pixelsPerUnitMultiplier = 3.2f;
                        cbg.color = CPanelCard;
                        HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(cell.gameObject);
                        h.padding = new RectOffset(8, 5, 4, 4);
                        h.spacing = 4f;
                        h.childAlignment = TextAnchor.MiddleCenter;
                        h.childControlWidth = h.childControlHeight = true;
                        h.childForceExpandWidth = h.childForceExpandHeight = false;
                    }
                    Image cs = StrokeChild(cell, CRim, 10f);

                    TextMeshProUGUI lab = Txt(cell, ElementsContent.TaskCols[c], 13f, CMuted,
                        FontStyles.Normal, TextAlignmentOptions.Left, "Label");
                    if (_fresh) Flex(lab.gameObject, 1f);

                    // The pills capture idx, a new local on each pass, rather than the loop
                    // variable c. This way each lambda steps its own cell by −1 or +1.
                    Pill em = MakePill(cell, "−", 1, () => TaskStep(idx, -1), 18f);
                    SizeButton(em, 30f, 36f);
                    // The value starts at zero and has a fixed width of 28 with no wrapping, so
                    // the pills on either side do not move as the number changes.
                    TextMeshProUGUI val = Txt(cell, "০", 20f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
                    if (_fresh)
                    {
                        LayoutElement le = Get<LayoutElement>(val.gameObject);
                        le.minWidth = le.preferredWidth = 28f;
                        val.textWrappingMode = TextWrappingModes.NoWrap;
                    }
                    Pill ep = MakePill(cell, "+", 1, () => TaskStep(idx, 1), 18f);
                    SizeButton(ep, 30f, 36f);

                    // The TaskCell at position idx keeps this cell's value text, background and
                    // stroke.
                    _task.Add(new TaskCell { value = val, bg = cbg, stroke = cs });
                }
            }
            RectTransform bar2 = HBox(taskCard, 8f, TextAnchor.MiddleLeft, "Actions");
            // The check pill is shown in its on state from the start. The second pill calls
            // TaskShow.
            SetPillOn(MakePill(bar2, "মিলিয়ে দেখুন", 0, TaskCheck, 17f), true);
            MakePill(bar2, "উত্তর দেখান", 1, TaskShow, 17f);
            NoteCard(taskCard, out _tmsg);

            ExampleCards(stack, ElementsContent.ParticleExamples);

            // The stack is registered in _panes at the Particle tab's index.
            _panes[(int)Tab.Particle] = stack.gameObject;
        }

        /// <summary>টেবিল 3.05-এর এক সারি।</summary>
        void Row305(Transform parent, string[] cells, bool header, int key)
        {
            // The header row gets a transparent background, no stroke and no button. Data rows get
            // a faint fill, a stroke and a click handler.
            RectTransform row = UiRect(header ? "Header" : "Row", parent);
            bool fresh = _fresh;
            Image rimg = Get<Image>(row.gameObject);
            if (fresh)
            {
                rimg.sprite = Round;
                rimg.type = Image.Type.Sliced;
                rimg.pixelsPerUnitMultiplier = 32f / 9f;
                rimg.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, .03f);
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(8, 8, 6, 6);
                h.spacing = 4f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }

            Image stroke = header ? null : StrokeChild(row, new Color(1f, 1f, 1f, .06f), 9f);

            // শেষ ঘর (প্রকাশ) বাকি জায়গা নিজে নেয়
            float[] mins = { 46f, 34f, 34f, 34f, 50f, 0f };
            // Header cells use size 13, muted and bold. In data rows, the symbol (column 0) and
            // the notation (column 5) are 20, white and bold, and the rest are 17 and normal. When
            // _fresh, mins[i] is read, so cells can hold at most six entries. The zero in the last
            // slot makes that column flexible.
            for (int i = 0; i < cells.Length; i++)
            {
                TextMeshProUGUI t = Txt(row, cells[i],
                    header ? 13f : (i == 5 || i == 0) ? 20f : 17f,
                    header ? CMuted : (i == 5 || i == 0) ? Color.white : CInk,
                    header || i == 0 || i == 5 ? FontStyles.Bold : FontStyles.Normal,
                    TextAlignmentOptions.Center, "Cell");
                if (_fresh)
                {
                    t.textWrappingMode = TextWrappingModes.NoWrap;
                    if (mins[i] <= 0f) Flex(t.gameObject, 1f);
                    else { LayoutElement le = Get<LayoutElement>(t.gameObject); le.minWidth = le.preferredWidth = mins[i]; }
                }
            }

            // The header returns here, so it is neither clickable nor added to _t305.
            if (header) return;
            Button b = Get<Button>(row.gameObject);
            // Navigation is turned off, so the row responds only to clicks and is skipped by
            // keyboard or controller focus moves.
            if (fresh)
            {
                b.targetGraphic = rimg;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            int k = key;
            // The listener is added on every build, outside the _fresh check, and passes the row's
            // table index to PickRow305. _t305 keeps that row's background and stroke under the
            // same key.
            b.onClick.AddListener(() => PickRow305(k));
            _t305.Add(new TableRow { bg = rimg, stroke = stroke, key = k });
        }

        // ═══════════════════════════════════════════════════════════════════════
        // প্রতীক
        // ═══════════════════════════════════════════════════════════════════════
        void ClearSymbolRefs()
        {
            // Empties the lists of cubes, letter pills, pick pills with their indices, case rows
            // and flips, so the build code can refill them without old entries.
            _cubes.Clear();
            _letterPills.Clear();
            _symPicks.Clear();
            _symPickIdx.Clear();
            _caseRows.Clear();
            _flips.Clear();
        }

        void BuildSymbolStage()
        {
            // Builds the 3D scene under _view: a glass element tile with a back plate, text labels
            // for the number, symbol and names, a tinted atom ball, and the pool of letter cubes.
            _symRoot = Node("Symbol Model", _view).transform;
            _tile = Node("Element Tile", _symRoot).transform;
            if (_fresh) _tile.localPosition = new Vector3(-.6f, -.9f, 0f);
            _tileR = MeshObj(_tile, "Glass Tile", BoxMesh,
                Glass("glass_tile", Hex("ffffff", .16f), .96f, Hex("f06aa8") * .12f),
                new Vector3(3.6f, 4.2f, .55f));
            Transform back = MeshObj(_tile, "Back Plate", BoxMesh,
                Lit("tile_back", Hex("1a2650"), .7f, .2f, Hex("0d1b3e") * .4f),
                new Vector3(3.3f, 3.9f, .12f)).transform;
            // The back plate is offset to +0.2 in z and the labels to −0.35, which puts them on
            // opposite sides of the glass.
            back.localPosition = new Vector3(0f, 0f, .2f);

            // All tile labels start empty except the symbol, which shows "?". SymRender fills them
            // in.
            _tZ = Label(_tile, "", Hex("c9d6ff"), 4.2f, "Atomic Number");
            if (_fresh) _tZ.transform.localPosition = new Vector3(-1.05f, 1.55f, -.35f);
            _tSym = Label(_tile, "?", Color.white, 15f, "Symbol");
            if (_fresh) _tSym.transform.localPosition = new Vector3(0f, .25f, -.35f);
            _tName = Label(_tile, "", Hex("ffd6e2"), 4.6f, "Name");
            if (_fresh) _tName.transform.localPosition = new Vector3(0f, -1.15f, -.35f);
            _tEn = Label(_tile, "", Hex("a7b4d6"), 3.4f, "English");
            if (_fresh) _tEn.transform.localPosition = new Vector3(0f, -1.65f, -.35f);

            _symAtom = Node("Atom", _symRoot).transform;
            if (_fresh) _symAtom.localPosition = new Vector3(3.3f, -.3f, .4f);
            // The ball gets its material from AtomMat("Cl") at build time. SymRender later retints
            // it by the current symbol.
            _symAtomR = Ball(_symAtom, "Body", .85f, () => AtomMat("Cl"));
            Glow(_symAtom, Hex("ffffff", .35f), 3.6f);
            Ring(_symAtom, "Orbit", 1.55f, .02f, Hex("9fb3ff", .6f));

            // নামের অক্ষরগুলোর জন্য আগেই বানানো cube pool
            Transform poolRoot = Node("Letters", _symRoot).transform;
            // LetterPool cubes are made up front, hidden, and named Letter 01, Letter 02 and so
            // on. SymRender shows only as many cubes as the current name has letters, so a name
            // longer than the pool shows only its first LetterPool letters.
            for (int i = 0; i < LetterPool; i++)
            {
                Cube c = new Cube { t = Node("Letter " + (i + 1).ToString("00"), poolRoot).transform };
                c.r = MeshObj(c.t, "Cube", BoxMesh,
                    Lit("letter_cube", Hex("223a7a"), .85f, .15f, Hex("132554") * .3f),
                    Vector3.one * .82f);
                c.text = Label(c.t, "", Color.white, 6f, "Letter");
                if (_fresh) c.text.transform.localPosition = new Vector3(0f, 0f, -.45f);
                c.t.gameObject.SetActive(false);
                _cubes.Add(c);
            }
        }
    }
}
