/*
 * Builds and runs two parts of the electron-configuration lab. The first is the table pane's UI:
 * element card, mystery game, practice grid, shell capacity bars and an orbital chart. The second
 * is a 3D scene that compares the rule-predicted and real configurations of chromium (Z = 24) and
 * copper (Z = 29). Builders create objects through helpers and set most styling inside _fresh
 * checks, while stored references and click listeners are set on every build. In the scene, SetExZ
 * picks the element, ExMove starts or toggles the 4s-to-3d move, and UpdateExcept animates it each
 * frame. LayoutExcept and RenderExcept then derive every ball and text from _exZ and _exMoved.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static TorsaTra._SSC.Chemistry.Ch3.ElectronConfig.ElectronConfigContent;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    public partial class ElectronConfigLab
    {
        /// <summary>
        /// Fills the table tab's vertical column from top to bottom and stores the UI references
        /// that other methods later write into. These include _elName, _mysMsg, _bars, _orbRows,
        /// _cfg and _note. It finishes by registering the column as the Table pane.
        /// </summary>
        void BuildAtomInfo(Transform content)
        {
            RectTransform col = VBox(content, 12, "Table Info");
            InfoHeader(col, "টেবিল 3.06 · H(1) থেকে Zn(30)", "বিন্যাস", "পরমাণুর শক্তিস্তরে ইলেকট্রন বিন্যাস");

            // Featured element card
            RectTransform featured = Card(col, "Element Card", CInfoCard, 14, new RectOffset(14, 14, 14, 14), 8);
            _elCard = featured.gameObject;
            RectTransform top = HBox(featured, 14, TextAnchor.MiddleLeft, "Top");
            RectTransform symBox = UiRect("Symbol Box", top, true);
            var symImg = Get<Image>(symBox.gameObject);
            if (_fresh)
            {
                symImg.sprite = Round; symImg.type = Image.Type.Sliced; symImg.pixelsPerUnitMultiplier = 8f / 3f;
                symImg.color = CAccentSoft; symImg.raycastTarget = false;
                var symLe = Get<LayoutElement>(symBox.gameObject);
                // The chained assignment sets min and preferred height to 82, then reuses that
                // value for both widths. This keeps the symbol box an 82 by 82 square that never
                // grows sideways.
                float symSz = symLe.minHeight = symLe.preferredHeight = 82; symLe.minWidth = symLe.preferredWidth = symSz; symLe.flexibleWidth = 0;
                VLayout(symBox, 0, new RectOffset(4, 4, 6, 6)).childAlignment = TextAnchor.MiddleCenter;
            }
            StrokeChild(symBox, CAccent, 12);
            _elZ = Txt(symBox, "১", 16, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Number");
            _elSym = Txt(symBox, "H", 38, Color.white, FontStyles.Bold, TextAlignmentOptions.Center, "Symbol");
            RectTransform nameCol = VBox(top, 4, "Name Column");
            if (_fresh) Flex(nameCol.gameObject);
            _elName = Txt(nameCol, "", 26, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Name");
            _elUse = InfoText(featured, "", 18, CMuted, "Use");

            // Mystery element game
            RectTransform mys = Card(col, "Mystery Card", CInfoCard, 14, new RectOffset(16, 16, 14, 16), 9);
            _mysCard = mys.gameObject;
            SectionHeader(mys, "রহস্য মৌল খেলা", "খেলা");
            InfoText(mys, "3D মডেলের ইলেকট্রনগুলো গুনে বলুন এটি কোন মৌল। মোট ইলেকট্রন = পারমাণবিক সংখ্যা। উত্তর দিতে বাম পাশের সারি থেকে মৌলটিতে চাপুন।", 18, CInk, "Text");
            _mysMsg = InfoText(mys, "", 18, CGood, "Message");
            RectTransform mysBar = HBox(mys, 10, TextAnchor.MiddleLeft, "Actions");
            // The mystery pill is created already switched on and calls NewMystery on each press.
            SetPillOn(MakePill(mysBar, "পরের রহস্য মৌল", 0, NewMystery, 17), true);
            // The score text is flexed so it takes the rest of the action row and right-aligns
            // against the far edge.
            _mysScore = Txt(mysBar, "", 16, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Score");
            if (_fresh) Flex(_mysScore.gameObject);

            // Practice: build any element yourself in the right order
            BuildPracticeCard(col);

            // Principal shells 1-4, capacity 2n²
            RectTransform shells = InfoBlock(col, "Shell Card");
            _shellCard = shells.gameObject;
            SectionHeader(shells, "প্রধান শক্তিস্তর · ধারণ ক্ষমতা 2n²", "");
            // One bar per principal shell, n = 1 to 4. Each bar is stored at _bars[n], so index 0
            // is left unused and _bars must hold at least five entries.
            for (int n = 1; n <= 4; n++)
            {
                RectTransform row = HBox(shells, 10, TextAnchor.MiddleLeft, "Shell Row");
                TextMeshProUGUI lab = Txt(row, Shell[n] + " (n = " + n + ")", 17, CInk, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
                // The fixed 92-unit label width with no wrapping keeps every track starting at the
                // same x, so the four bars line up.
                if (_fresh) { float lw = Get<LayoutElement>(lab.gameObject).preferredWidth = Get<LayoutElement>(lab.gameObject).minWidth = 92; lab.textWrappingMode = TextWrappingModes.NoWrap; }
                Image track = Plain(row, "Track", new Color(1, 1, 1, 0.08f), 0, 14, 7);
                if (_fresh) Flex(track.gameObject);
                var bar = new ShellBar();
                // Only three segments are made per shell, using the first three letters of "spdf"
                // (s, p, d) coloured by LCol[0..2]. No f segment exists even for n = 4.
                for (int k = 0; k < 3; k++)
                {
                    RectTransform seg = UiRect("Seg " + "spdf"[k], track.rectTransform, true);
                    var si = Get<Image>(seg.gameObject);
                    if (_fresh) { si.sprite = Round; si.type = Image.Type.Sliced; si.pixelsPerUnitMultiplier = 32f / 7f; si.color = LCol[k]; si.raycastTarget = false; }
                    bar.seg[k] = seg;
                }
                bar.count = Txt(row, "", 17, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Count");
                // The count column is pinned to 64 units so the track's flexible width is the same
                // on every row.
                if (_fresh) { float wd = Get<LayoutElement>(bar.count.gameObject).preferredWidth = Get<LayoutElement>(bar.count.gameObject).minWidth = 64; bar.count.textWrappingMode = TextWrappingModes.NoWrap; }
                _bars[n] = bar;
            }

            // Subshell chart, filled bottom-up by Aufbau
            RectTransform chart = InfoBlock(col, "Orbital Card");
            _orbCard = chart.gameObject;
            SectionHeader(chart, "উপশক্তিস্তর বা অরবিটাল", "প্রতি ঘরে ২টি");
            InfoText(chart, "অরবিটালে চাপুন: 3D-তে তার ইলেকট্রন জ্বলবে", 16, CMuted, "Hint");
            Txt(chart, "↑ শক্তি বেশি", 15, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "High");
            _orbRows.Clear();
            // Rows are added to _orbRows in display order, top first. So _orbRows[0] is the last
            // entry of Order, not the first.
            for (int i = Order.GetLength(0) - 1; i >= 0; i--) // reversed: highest energy first
            {
                int n = Order[i, 0], l = Order[i, 1];
                RectTransform row = UiRect("Orbital Row", chart, true);
                var rowImg = Get<Image>(row.gameObject);
                if (_fresh)
                {
                    rowImg.sprite = Round; rowImg.type = Image.Type.Sliced; rowImg.pixelsPerUnitMultiplier = 16f / 5f;
                    rowImg.color = new Color(1, 1, 1, 0.03f);
                    HorizontalLayoutGroup hg = Get<HorizontalLayoutGroup>(row.gameObject);
                    hg.padding = new RectOffset(10, 10, 6, 6); hg.spacing = 10; hg.childAlignment = TextAnchor.MiddleLeft;
                    hg.childControlWidth = hg.childControlHeight = true; hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                }
                Image stroke = StrokeChild(row, new Color(1, 1, 1, 0.06f), 10);
                // The label joins n with the letter at index l, so n = 3 and l = 2 gives "3d" in
                // the d colour LCol[2].
                TextMeshProUGUI label = Txt(row, n.ToString() + "spdf"[l], 19, LCol[l], FontStyles.Bold, TextAlignmentOptions.Left, "Label");
                if (_fresh) { float lw = Get<LayoutElement>(label.gameObject).preferredWidth = Get<LayoutElement>(label.gameObject).minWidth = 52; label.textWrappingMode = TextWrappingModes.NoWrap; }
                RectTransform boxes = HBox(row, 0, TextAnchor.MiddleLeft, "Boxes");
                OrbRow o = new OrbRow { go = row.gameObject, bg = rowImg, stroke = stroke, label = label, n = n, l = l };
                // A subshell gets 2l + 1 boxes, one per orbital: s gets 1, p gets 3, d gets 5.
                for (int q = 0; q < 2 * l + 1; q++)
                {
                    Image box = Plain(boxes, "Box", Fade(LCol[l], 0.75f), 32, 34, 2);
                    Image bstroke = StrokeChild(box.rectTransform, Color.white, 3);
                    // The box outline starts fully transparent, so no box looks highlighted when
                    // it is built.
                    if (_fresh) bstroke.color = new Color(1, 1, 1, 0);
                    TextMeshProUGUI arr = Txt(box.rectTransform, "", 19, Color.white, FontStyles.Bold, TextAlignmentOptions.Center, "Arrows");
                    if (_fresh)
                    {
                        Stretch(arr.rectTransform, 0, 0, 0, 0);
                        arr.textWrappingMode = TextWrappingModes.NoWrap;
                        // The arrow text ignores layout and is stretched over the box. The arrows
                        // therefore draw on top of the box without changing the box's 32 by 34
                        // size.
                        Get<LayoutElement>(arr.gameObject).ignoreLayout = true;
                    }
                    o.boxes.Add(arr);
                    o.boxImgs.Add(box);
                }
                TextMeshProUGUI shell = Txt(row, Shell[n] + " স্তর", 15, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Shell");
                if (_fresh) { Flex(shell.gameObject); shell.textWrappingMode = TextWrappingModes.NoWrap; }
                Button ob = Get<Button>(row.gameObject);
                if (_fresh)
                {
                    ob.targetGraphic = rowImg;
                    ob.navigation = new Navigation { mode = Navigation.Mode.None };
                    // The row background must accept raycasts, or the Button on the row would
                    // never get clicks.
                    rowImg.raycastTarget = true;
                }
                int oN = n, oL = l;
                // The click passes this row's own n and l. OrbRowClick therefore knows which
                // subshell was tapped, however the rows are ordered.
                ob.onClick.AddListener(() => OrbRowClick(oN, oL));
                _orbRows.Add(o);
            }
            Txt(chart, "↓ শক্তি কম", 15, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Low");
            Rule(chart, new Color(1, 1, 1, 0.08f));
            _cfg = InfoText(chart, "", 21, CInk, "Configuration");
            _order = InfoText(chart, "", 16, CMuted, "Order");

            RectTransform noteCard = Card(col, "Note Card", CAccentSoft, 12, new RectOffset(14, 14, 12, 14), 6);
            _noteCard = noteCard.gameObject;
            _note = InfoText(noteCard, "", 18, CInk, "Note");

            PointCards(col, TablePoints);
            ExampleCards(col, TableExamples);

            _panes[(int)Tab.Table] = col.gameObject;
        }
        /// <summary>
        /// Builds the practice grid with one group per entry of Order, in Order's sequence. The
        /// nested lists _prBoxImgs[si][q] and _prBoxTxt[si][q] line up with the subshell index si
        /// and the box index q inside it.
        /// </summary>
        void BuildPracticeCard(Transform pane)
        {
            RectTransform card = Card(pane, "Practice Card", CInfoCard, 14, new RectOffset(16, 16, 14, 16), 9);
            _prCard = card.gameObject;
            SectionHeader(card, "হাতে-কলমে · নিজে ইলেকট্রন বসান", "");
            _prTitle = InfoText(card, "", 20, CInk, "Target");
            InfoText(card, "বাম পাশের সারি থেকে যেকোনো মৌল বেছে নিন। ঘরগুলো শক্তির ক্রমে সাজানো: আগে কম শক্তি।", 16, CMuted, "Help");
            _prCount = Txt(card, "", 17, CYellow, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Count");

            RectTransform boxes = Flow(card, 12, 10, "Boxes");
            _prBoxImgs.Clear(); _prBoxTxt.Clear();
            for (int si = 0; si < Order.GetLength(0); si++)
            {
                int n = Order[si, 0], l = Order[si, 1];
                RectTransform sub = VBox(boxes, 3, "Group " + n + "spdf"[l]);
                RectTransform row = HBox(sub, 0, TextAnchor.MiddleLeft, "Row");
                List<Image> imgs = new List<Image>();
                List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
                for (int q = 0; q < 2 * l + 1; q++)
                {
                    Image box = Plain(row, "Box", Fade(LCol[l], 0.8f), 36, 40, 2);
                    // Practice boxes are themselves the click targets, so raycasting has to be on
                    // for their Buttons to work.
                    if (_fresh) box.raycastTarget = true;
                    TextMeshProUGUI arr = Txt(box.rectTransform, "", 21, Color.white, FontStyles.Bold, TextAlignmentOptions.Center, "Arrows");
                    if (_fresh)
                    {
                        Stretch(arr.rectTransform, 0, 0, 0, 0);
                        arr.textWrappingMode = TextWrappingModes.NoWrap;
                        Get<LayoutElement>(arr.gameObject).ignoreLayout = true;
                    }
                    Button b = Get<Button>(box.gameObject);
                    b.targetGraphic = box;
                    b.navigation = new Navigation { mode = Navigation.Mode.None };
                    // Despite their names, pN holds the subshell's index into Order and pL holds
                    // the box position within that subshell. For example, the third 2p box, if 2p
                    // sits at Order index 2, sends PracticeTap(2, 2).
                    int pN = si, pL = q;
                    b.onClick.AddListener(() => PracticeTap(pN, pL));
                    imgs.Add(box); texts.Add(arr);
                }
                Txt(sub, n.ToString() + "spdf"[l], 17, LCol[l], FontStyles.Bold, TextAlignmentOptions.Center, "Label");
                _prBoxImgs.Add(imgs); _prBoxTxt.Add(texts);
            }
            RectTransform actions = Flow(card, 8, 8, "Actions");
            SetPillOn(MakePill(actions, "মিলিয়ে দেখুন", 0, PracticeCheck, 17), true);
            MakePill(actions, "একটি সাহায্য দিন", 1, PracticeHint, 16);
            // Clearing calls PracticeSet with the current element, which restarts the same target
            // from empty.
            MakePill(actions, "সব মুছুন", 1, () => PracticeSet(_prZ), 16);
            MakePill(actions, "অন্য একটি মৌল দিন", 1, () =>
            {
                // Random.Range(0, 29) on ints yields 0 to 28, so z runs from 2 (He) to 30 (Zn) and
                // H is never picked. The loop redraws until z differs from the current _prZ, so
                // this button always changes the element.
                int z; do { z = 2 + UnityEngine.Random.Range(0, 29); } while (z == _prZ);
                PracticeSet(z);
            }, 16);
            _prMsg = InfoText(card, "", 18, CInk, "Message");
            _prScore = Txt(card, "", 16, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Score");
        }

        // ===== Exceptions tab: Cr/Cu 3D chart =====
        static Vector3 DPos(int i) { return new Vector3(-1.75f + i * DGap, 1f, 0f); }
        /// <summary>
        /// Builds the exceptions scene once. The result is six translucent boxes (indices 0 to 4
        /// for 3d, index 5 for 4s), axis decorations, and pools of 10 3d and 2 4s electron balls.
        /// LayoutExcept later shows or hides the balls as needed.
        /// </summary>
        void BuildExcept()
        {
            _exRoot = Node("Exceptions", _view, true).transform;
            _exTitle = Label(_exRoot, "", Hex("ffd6e2"), 5.6f, "Title");
            if (_fresh) _exTitle.transform.localPosition = new Vector3(0, 3.3f, 0);
            _exCore = Label(_exRoot, "", Hex("c9d6ff"), 4.2f, "Core");
            if (_fresh) _exCore.transform.localPosition = new Vector3(0, 2.45f, 0);

            Material boxM = Glass("box_d", Fade(LCol[2], 0.16f), 0.95f, LCol[2] * 0.08f);
            Material boxS = Glass("box_s", Fade(LCol[0], 0.16f), 0.95f, LCol[0] * 0.08f);
            // The order of _exBoxes matters: UpdateExcept tints only entries 0 to 4 as the 3d
            // boxes, so the 4s box must stay last.
            _exBoxes.Clear();
            for (int i = 0; i < 5; i++)
            {
                MeshRenderer mr = MeshObj(_exRoot, "3d Box " + (i + 1), BoxMesh, boxM, new Vector3(1.3f, 1.5f, 1.1f));
                if (_fresh) mr.transform.localPosition = DPos(i);
                _exBoxes.Add(mr);
            }
            MeshRenderer bs = MeshObj(_exRoot, "4s Box", BoxMesh, boxS, new Vector3(1.3f, 1.5f, 1.1f));
            if (_fresh) bs.transform.localPosition = S4Pos;
            _exBoxes.Add(bs);

            TextMeshPro l3 = Label(_exRoot, "3d", LCol[2], 5.2f, "3d Label");
            if (_fresh) l3.transform.localPosition = DPos(2) + new Vector3(0, -1.25f, 0);
            TextMeshPro l4 = Label(_exRoot, "4s", LCol[0], 5.2f, "4s Label");
            if (_fresh) l4.transform.localPosition = S4Pos + new Vector3(0, -1.25f, 0);

            LineRenderer axis = Line(_exRoot, "Energy Axis", new Color(0.79f, 0.84f, 1, 0.5f), 0.04f);
            axis.positionCount = 2;
            axis.SetPosition(0, new Vector3(-5.6f, -2.2f, 0));
            axis.SetPosition(1, new Vector3(-5.6f, 2f, 0));
            MeshRenderer head = MeshObj(_exRoot, "Axis Head", ConeMesh, Lit("arrow_head", Hex("c9d6ff"), 0.6f, 0f, Hex("c9d6ff") * 0.3f), new Vector3(0.22f, 0.32f, 0.22f));
            if (_fresh) head.transform.localPosition = new Vector3(-5.6f, 2f, 0);
            TextMeshPro ax = Label(_exRoot, "শক্তি", Hex("c9d6ff"), 4f, "Energy Label");
            if (_fresh) ax.transform.localPosition = new Vector3(-5.6f, 2.55f, 0);

            _exD.Clear(); _exS.Clear();
            // The first five 3d balls get true and the last five false. This matches LayoutExcept,
            // which treats i < 5 as spin-up and i >= 5 as spin-down for the same box i % 5.
            for (int i = 0; i < 10; i++) _exD.Add(SpinElectron(_exRoot, "3d Electron " + (i + 1), i < 5));
            for (int i = 0; i < 2; i++) _exS.Add(SpinElectron(_exRoot, "4s Electron " + (i + 1), i == 0));
            foreach (Ball3 b in _exD) b.root.localScale = Vector3.one * 2f;
            foreach (Ball3 b in _exS) b.root.localScale = Vector3.one * 2f;
        }

        /// <summary>
        /// Puts a spin-up electron to the upper-left of a box centre and a spin-down electron to
        /// the lower-right, both nudged 0.1 toward negative z. For example, a box at (0, 1, 0)
        /// gives an up slot of (-0.28, 1.1, -0.1) and a down slot of (0.28, 0.9, -0.1).
        /// </summary>
        static Vector3 Slot(Vector3 box, bool up)
        {
            return box + new Vector3(up ? -0.28f : 0.28f, up ? 0.1f : -0.1f, -0.1f);
        }
        void SetExZ(int z)
        {
            _exZ = z; _exMoved = false; _exMoving = false; _exGlow = 0;
            // The first pill counts as Cr (24) and any other pill as Cu (29). Only the pill
            // matching z is switched on.
            for (int i = 0; i < _exBtns.Count; i++) SetPillOn(_exBtns[i], (i == 0 ? 24 : 29) == z);
            LayoutExcept();
            RenderExcept();
            if (_tab == Tab.Except) UpdateBadge();
        }
        /// <summary>
        /// Sets up the balls from n3, the number of 3d electrons, filled Hund-style: all spin-up
        /// boxes first, then pairing. For Cu before the move, n3 = 9, so all five up balls show and
        /// down balls show in boxes 0 to 3, leaving box 4 single. For Cr, n3 = 4, so n3 - 5 is -1
        /// and no down ball shows.
        /// </summary>
        void LayoutExcept()
        {
            bool cr = _exZ == 24;
            int n3 = cr ? (_exMoved ? 5 : 4) : (_exMoved ? 10 : 9);
            int n4 = _exMoved ? 1 : 2;
            for (int i = 0; i < 10; i++)
            {
                Ball3 b = _exD[i];
                int bx = i % 5;
                bool up = i < 5;
                bool on = up ? bx < Mathf.Min(n3, 5) : bx < n3 - 5;
                b.root.gameObject.SetActive(on);
                // Positions and colours are reset on every call, even for hidden balls. This
                // restores the slot, colour and scale that the move animation changed.
                b.root.localPosition = Slot(DPos(bx), up);
                ColorBall(b, up ? Hex("74c0fc") : Hex("ffa8a8"), 1f);
            }
            for (int i = 0; i < 2; i++)
            {
                Ball3 b = _exS[i];
                // With n4 = 1 after the move, the animated second 4s ball is hidden. A 3d ball
                // takes its place at the same slot in box 4.
                b.root.gameObject.SetActive(i < n4);
                b.root.localPosition = Slot(S4Pos, i == 0);
                Transform sp = b.root.Find("Spin");
                if (sp)
                {
                    // The second 4s ball's Spin child is set back to flipped and lowered. This
                    // undoes the down-to-up flip that the Cr animation applies.
                    sp.localRotation = i == 0 ? Quaternion.identity : Quaternion.Euler(180f, 0f, 0f);
                    sp.localPosition = new Vector3(0f, i == 0 ? 0.2f : -0.2f, 0f);
                }
                ColorBall(b, i == 0 ? Hex("74c0fc") : Hex("ffa8a8"), 1f);
            }
            SetLabel(_exTitle, (cr ? "ক্রোমিয়াম" : "কপার") + " " + Sym[_exZ] + " (" + _exZ + ")", Hex("ffd6e2"));
            SetLabel(_exCore, "ভেতরের অংশ: 1s² 2s² 2p⁶ 3s² 3p⁶", Hex("c9d6ff"));
        }
        /// <summary>
        /// Fills the side texts from _exZ and _exMoved only: the rule-predicted and real
        /// configurations, the explanation, the move button's label and the 3d/4s counters. Before
        /// the move, the rule text is emphasised and the real one is dimmed to 0.55; after it, the
        /// rule is struck through and dimmed to 0.6.
        /// </summary>
        void RenderExcept()
        {
            bool cr = _exZ == 24;
            string rule = "1s² 2s² 2p⁶ 3s² 3p⁶ " + (cr ? "3d⁴ 4s²" : "3d⁹ 4s²");
            string real = "1s² 2s² 2p⁶ 3s² 3p⁶ " + (cr ? "3d⁵ 4s¹" : "3d¹⁰ 4s¹");
            SetText(_exRule, "<b>নিয়ম অনুযায়ী</b>\n" + (_exMoved ? "<s><color=#8890A8>" + rule + "</color></s>" : "<color=#FF8A80>" + rule + "</color>"));
            SetText(_exReal, "<b>আসলে</b>\n<color=#5FD394>" + real + "</color>");
            if (_exReal) _exReal.alpha = _exMoved ? 1f : 0.55f;
            if (_exRule) _exRule.alpha = _exMoved ? 0.6f : 1f;
            SetText(_exMsg, _exMoved
                ? (cr ? "এখন 3d-এর পাঁচটি ঘরের প্রতিটিতে একটি করে ইলেকট্রন: অর্ধপূর্ণ 3d⁵, তাই বেশি সুস্থিত।" : "এখন 3d-এর পাঁচটি ঘরই পূর্ণ: সম্পূর্ণ পূর্ণ 3d¹⁰, তাই বেশি সুস্থিত।")
                : (cr ? "নিয়ম মানলে 3d-তে ৪টি ইলেকট্রন, একটি ঘর খালি। 4s-এ দুটি।" : "নিয়ম মানলে 3d-তে ৯টি, একটি ঘরে মাত্র একটি ইলেকট্রন। পূর্ণ হতে একটি কম।"));
            SetPillText(_exMoveBtn, _exMoved ? "আগের অবস্থায় ফেরান" : "ইলেকট্রনটি সরিয়ে দেখান");
            // This repeats LayoutExcept's n3 formula, so the counter text matches the number of 3d
            // balls shown.
            int n3 = cr ? (_exMoved ? 5 : 4) : (_exMoved ? 10 : 9);
            SetText(_cD, Bn(n3) + "টি");
            SetText(_cS, Bn(_exMoved ? 1 : 2) + "টি");
            SetText(_cState, _exMoved ? (cr ? "অর্ধপূর্ণ · সুস্থিত" : "পূর্ণ · সুস্থিত") : "নিয়ম অনুযায়ী");
        }
        /// <summary>
        /// Moving back, or any toggle outside play mode, is applied at once. Only a forward move in
        /// play mode is animated, and presses during an animation are ignored.
        /// </summary>
        void ExMove()
        {
            if (_exMoving) return;
            if (_exMoved || !Application.isPlaying)
            {
                _exMoved = !_exMoved;
                _exGlow = _exMoved ? 1f : 0f;
                LayoutExcept(); RenderExcept();
                return;
            }
            _exMoving = true; _exT = 0;
            bool cr = _exZ == 24;
            _exFrom = Slot(S4Pos, false);
            // The target is box 4's up slot for Cr, where it completes a half-filled set, and its
            // down slot for Cu, where it completes a pair. _exMoved stays false until UpdateExcept
            // finishes, so the texts keep showing the rule during the flight.
            _exTo = Slot(DPos(4), cr);
            TrailRenderer tr = _exS[1].root.GetComponent<TrailRenderer>();
            // The trail is cleared so that no streak is drawn from wherever the ball sat before
            // the flight.
            if (tr) tr.Clear();
        }
        void UpdateExcept(float dt)
        {
            if (_exMoving)
            {
                // Dividing by 1.1 makes the flight last 1.1 seconds of play time.
                _exT += dt / 1.1f;
                float t = Mathf.Clamp01(_exT);
                // Quadratic ease-in-out: t = 0.25 gives e = 0.125, t = 0.5 gives 0.5, and t = 0.75
                // gives 1 - 0.5²/2 = 0.875.
                float e = t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
                Vector3 mid = (_exFrom + _exTo) * 0.5f + new Vector3(0f, 2.4f, -1.4f);
                // This is a quadratic Bézier curve whose control point is 2.4 above and 1.4 toward
                // negative z from the midpoint, so the ball arcs up and forward instead of sliding
                // straight.
                Vector3 p = (1 - e) * (1 - e) * _exFrom + 2 * (1 - e) * e * mid + e * e * _exTo;
                Ball3 mv = _exS[1];
                mv.root.localPosition = p;
                // The scale swells from 2 to 2.6 at the midpoint and returns to 2 at the end.
                // Meanwhile the ball is drawn yellow at double intensity.
                mv.root.localScale = Vector3.one * (2f + 0.6f * Mathf.Sin(t * Mathf.PI));
                ColorBall(mv, Hex("ffd43b"), 2f);
                if (_exZ == 24)
                {
                    Transform sp = mv.root.Find("Spin");
                    if (sp)
                    {
                        // For Cr only, the spin flips from 180 to 0 degrees between t = 0.3 and t
                        // = 0.7. The child's height follows 0.2·cos, moving from -0.2 to 0.2 so it
                        // matches the spin-up look.
                        float ax = Mathf.Lerp(180f, 0f, Mathf.Clamp01((t - 0.3f) / 0.4f));
                        sp.localRotation = Quaternion.Euler(ax, 0f, 0f);
                        sp.localPosition = new Vector3(0, 0.2f * Mathf.Cos(ax * Mathf.Deg2Rad), 0);
                    }
                }
                if (t >= 1f)
                {
                    // When the flight ends, the glow is set to 1.6 and the whole scene is rebuilt
                    // from the moved state.
                    _exMoving = false; _exMoved = true; _exGlow = 1.6f;
                    mv.root.localScale = Vector3.one * 2f;
                    LayoutExcept(); RenderExcept();
                }
            }
            float now = Time.time;
            for (int i = 0; i < 5; i++)
            {
                // The 3d boxes pulse only after the move. A glow of 1.6 adds 0.4 to g, and the
                // decay below removes that extra within about two seconds.
                float g = _exMoved ? (0.12f + 0.1f * Mathf.Sin(now * 3f) + 0.25f * _exGlow) : 0f;
                Tint(_exBoxes[i], Fade(LCol[2], 0.12f + g * 0.25f), LCol[2] * (0.03f + g * 0.45f));
            }
            // Once moved, the glow decays at 0.8 per second to a floor of 0.0001 rather than 0.
            if (_exGlow > 0f) _exGlow = Mathf.Max(_exMoved ? 0.0001f : 0f, _exGlow - dt * 0.8f);
            foreach (Ball3 b in _exD)
            {
                if (!b.root.gameObject.activeSelf) continue;
                // The bob is added to the current position each frame, with each ball's sibling
                // index offsetting its phase. LayoutExcept sets the exact slot positions again.
                b.root.localPosition = b.root.localPosition + new Vector3(0f, Mathf.Sin(now * 2f + b.root.GetSiblingIndex()) * 0.0015f, 0f);
            }
        }
        /// <summary>
        /// Hides the answer object and returns the scene to chromium in its rule-predicted state.
        /// </summary>
        void ResetExcept()
        {
            if (_exAnsGo) _exAnsGo.SetActive(false);
            SetExZ(24);
        }
    }
}
