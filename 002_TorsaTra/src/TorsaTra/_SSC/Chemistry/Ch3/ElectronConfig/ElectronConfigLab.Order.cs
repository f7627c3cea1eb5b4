/*
 * Runs two tabs of an electron-configuration lab: the (n + l) filling-order chart and the subshell
 * view for a chosen n. On the order tab, autoplay and the tap game both advance _chI through the
 * shared list _seq. They mark the newest cell with state 2 and earlier ones with state 1, while
 * UpdateOrder ticks the play timer, pulses the newest cell and glides the runner ball. On the
 * shell tab, BuildShells creates four rows of cells once, SetShellN shows, places and relabels
 * them for n, and RenderShellInfo writes the 2n² tally. The panel builders register their roots in
 * _ctrlRoots and _panes by tab index, and BuildUI sets up the canvas and its areas.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    // (n + l) ordering: the chart of Figure 3.04, drawn in 3D. Play the
    // arrows to watch the sequence rise, then rebuild the same sequence by hand.
    //
    // Subshells l = 0 .. n-1 for a chosen n: where the 2n² of Table 3.07 comes from.
    public partial class ElectronConfigLab : MonoBehaviour
    {
        /// <summary>
        /// Joins the first count entries of _seq as n followed by the letter "spdf"[l], with sep
        /// between them; entries (1,0) and (2,0) with " &lt; " give "1s &lt; 2s". l must be 0..3
        /// for the lookup, and a count larger than _seq is capped by the loop test.
        /// </summary>
        string SeqString(int count, string sep)
        {
            System.Text.StringBuilder a = new System.Text.StringBuilder();
            for (int i = 0; i < count && i < _seq.Count; i++)
            {
                if (i > 0) a.Append(sep);
                a.Append(_seq[i].n).Append("spdf"[_seq[i].l]);
            }
            return a.ToString();
        }

        void ChartPlay()
        {
            // already running: ignore, so it is never reset mid-way
            if (_chPlay) return;
            // Keeps the progress from before ChartReset so the next line can decide whether to
            // start over.
            int done = _chI;
            ChartReset();
            // Starts from the beginning when the earlier run had reached the end of _seq or had
            // never begun.
            if (done >= _seq.Count || done == 0) _chI = 0;
            // 10 is far past the 0.75 s step threshold in UpdateOrder, so the first ChartStep
            // fires on the next frame instead of after a pause.
            _chPlay = true; _chT = 10f; // the first electron goes in promptly
            SetText(_seqText, "");
            SetPillOn(_chPlayBtn, true);
            if (_runner != null) _runner.root.gameObject.SetActive(true);
        }

        /// <summary>
        /// One autoplay tick, called from UpdateOrder every 0.75 s while _chPlay is set.
        /// </summary>
        void ChartStep()
        {
            // After the last entry, playback stops and the play button is relabelled as a replay.
            if (_chI >= _seq.Count)
            {
                _chPlay = false; SetPillOn(_chPlayBtn, false); SetPillText(_chPlayBtn, "আবার দেখান"); return;
            }
            // Demotes the previous newest cell to state 1, so at most one cell pulses as state 2.
            foreach (ChartCell x in _cells) if (x.state == 2) x.state = 1;
            ChartCell s = _seq[_chI]; s.state = 2; _chI++;
            SetText(_seqText, SeqString(_chI, " < "));
            // For n = 3, l = 2 this shows "3d: n + l = 3 + 2 = 5".
            SetText(_cellInfo, s.n + "spdf"[s.l].ToString() + ": n + l = " + s.n + " + " + s.l + " = " + (s.n + s.l));
            PaintCells();
        }

        void ChartGame()
        {
            // Game mode starts from a reset chart with an empty sequence line and an instruction
            // to tap the orbitals in filling order.
            ChartReset();
            _chGame = true; SetPillOn(_chGameBtn, true);
            SetText(_seqText, "");
            SetText(_cellInfo, "যে অরবিটালে সবার আগে ইলেকট্রন ঢোকে, 3D ছকে সেটিতে চাপুন। তারপর পরেরটি, এভাবে শেষ পর্যন্ত। (n + l) মনে রাখুন।");
        }

        void ChartTap(ChartCell g)
        {
            // Outside the game a tap only reports the cell's n + l and its 1-based place in _seq;
            // a cell missing from _seq would report 0, since IndexOf gives -1.
            if (!_chGame)
            {
                int rank = _seq.IndexOf(g) + 1;
                SetText(_cellInfo, g.n + "spdf"[g.l].ToString() + ": n + l = " + g.n + " + " + g.l + " = " + (g.n + g.l)
                    + " · ইলেকট্রন ঢোকার ক্রমে " + ElectronConfigContent.Bn(rank) + " নম্বর");
                return;
            }
            // Taps are ignored once the sequence is complete, and on cells already placed (state 1
            // or 2), so a repeat tap counts neither as a hit nor a miss.
            if (_chI >= _seq.Count || g.state != 0) return;
            ChartCell expect = _seq[_chI];
            // Cells are matched by identity, so only the exact object at _seq[_chI] counts.
            if (ReferenceEquals(g, expect))
            {
                foreach (ChartCell x in _cells) if (x.state == 2) x.state = 1;
                g.state = 2; _chI++;
                if (_runner != null) _runner.root.gameObject.SetActive(true);
                SetText(_seqText, SeqString(_chI, " < "));
                // The last correct tap ends the game and reports the orbital count together with
                // the total misses in _gMiss.
                if (_chI >= _seq.Count)
                {
                    SetText(_cellInfo, "দারুণ! " + ElectronConfigContent.Bn(_seq.Count) + "টি অরবিটালের পুরো ক্রম ঠিক করেছেন, ভুল হয়েছে "
                        + ElectronConfigContent.Bn(_gMiss) + " বার।");
                    _chGame = false; SetPillOn(_chGameBtn, false);
                }
                else
                {
                    SetText(_cellInfo, "ঠিক! " + g.n + "spdf"[g.l] + ": n + l = " + g.n + " + " + g.l + " = " + (g.n + g.l) + "। এবার পরেরটি?");
                }
                PaintCells();
                return;
            }

            // A wrong tap counts a miss and starts a 0.70 s flash timer, which UpdateOrder counts
            // down before repainting.
            _gMiss++;
            g.wrong = 0.70f;
            // give a reason instead of just "no": a larger n + l waits its turn,
            // while an equal n + l still loses because its n is larger
            int mine = g.n + g.l, then = expect.n + expect.l;
            // Larger sum: expecting 4s (4 + 0 = 4) and tapping 3d (3 + 2 = 5) gives the "smaller
            // sum still waiting" message. Any sum that is not larger takes the other branch, e.g.
            // expecting 3p (4) and tapping 4s (4), which explains that the smaller n goes first.
            SetText(_cellInfo, mine > then
                ? "হয়নি। " + g.n + "spdf"[g.l] + "-এর n + l = " + mine + "। এর চেয়ে কম n + l-এর একটি অরবিটাল এখনো বাকি আছে।"
                : "হয়নি। " + g.n + "spdf"[g.l] + "-এর n + l = " + mine + ", যে অরবিটালটি এখন আসার কথা তারও " + mine
                + "। n + l সমান হলে যার n কম, সে আগে।");
            PaintCells();
        }

        // a tap picks the 3D cell nearest the finger, within reach
        void OrderClick(Vector2 screen)
        {
            // Without a camera there is no way to project the cells, so the tap is dropped.
            Camera cam = Cam;
            if (!cam) return;

            ChartCell best = null;
            // a fingertip, not a point -- about 40 units of the 1080-high
            // reference, so it scales like the rest of the UI
            float r = 40f * Screen.height / 1080f;
            // Squared distances avoid square roots; starting at r² means only cells within the
            // radius can win, and each closer one shrinks the bound.
            float bd = r * r;
            foreach (ChartCell g in _cells)
            {
                Vector3 s = cam.WorldToScreenPoint(g.root.position);
                // Points behind the camera project with z ≤ 0 and would give mirrored screen
                // positions, so they are skipped.
                if (s.z <= 0f) continue;
                float d = (new Vector2(s.x, s.y) - screen).sqrMagnitude;
                if (d < bd)
                {
                    bd = d;
                    best = g;
                }
            }
            // A tap with no cell within reach does nothing.
            if (best != null) ChartTap(best);
        }

        void UpdateOrder(float dt)
        {
            if (_chPlay)
            {
                _chT += dt;
                // Resetting to 0 rather than subtracting 0.75 gives at most one step per frame,
                // even after a long frame.
                if (_chT >= 0.75f) { _chT = 0f; ChartStep(); }
            }
            bool dirty = false;
            foreach (ChartCell g in _cells)
            {
                // The flash timer runs down by real time; dirty is set only on the frame it
                // reaches zero, so PaintCells runs once to clear the flash colour.
                if (g.wrong > 0f)
                {
                    g.wrong = Mathf.Max(0f, g.wrong - dt);
                    if (g.wrong <= 0f) dirty = true;
                }
                // The newest cell pulses between 1.06 and 1.18 at about one cycle per second,
                // while every other cell is reset to 1 each frame.
                float want = g.state == 2
                    ? 1.12f + 0.06f * Mathf.Sin(Time.time * 6f) // the orbital just filled
                    : 1f;
                g.root.localScale = Vector3.one * want;
            }

            if (dirty) PaintCells();

            // the runner ball glides to the orbital just filled, slightly in front of it,
            // sliding across instead of jumping (Lerp by dt)
            if (_runner != null && _runner.root.gameObject.activeSelf && _chI > 0)
            {
                // The Min keeps the index inside _seq if _chI ever exceeds its count.
                ChartCell fill = _seq[Mathf.Min(_chI, _seq.Count) - 1];
                Vector3 want = fill.root.localPosition + new Vector3(0f, 0f, -0.75f);
                // 1 - exp(-7·dt) makes the easing independent of frame rate: at 60 fps it covers
                // about 11% of the remaining distance per frame.
                _runner.root.localPosition = Vector3.Lerp(_runner.root.localPosition, want, 1f - Mathf.Exp(-dt * 7f));
            }
        }

        void CmpStep(int which, int d)
        {
            int count = Chart.GetLength(0);
            // Adding count before the modulo keeps the index non-negative, so stepping back from 0
            // wraps to count - 1.
            if (which == 0) _cmp1 = (_cmp1 + d + count) % count;
            else _cmp2 = (_cmp2 + d + count) % count;
            RenderCompare();
        }

        void RenderCompare()
        {
            // Each Chart row holds n in column 0 and l in column 1.
            int a1 = Chart[_cmp1, 0], l1 = Chart[_cmp1, 1];
            int a2 = Chart[_cmp2, 0], l2 = Chart[_cmp2, 1];
            string A = a1 + "spdf"[l1].ToString();
            string B = a2 + "spdf"[l2].ToString();
            SetText(_cmpA, A);
            SetText(_cmpB, B);
            int sA = a1 + l1, sB = a2 + l2;   // the driving number
            string s = A + ": n + l = " + a1 + " + " + l1 + " = " + sA + "\n"
                + B + ": n + l = " + a2 + " + " + l2 + " = " + sB + "\n";
            // The same row picked twice gets a prompt to choose another instead of a verdict.
            if (_cmp1 == _cmp2) s += "একই অরবিটাল বেছেছেন, অন্য একটি বেছে নিন।"; // not a true comparison
            else if (sA != sB)
            {
                // a smaller total means that orbital is filled first
                string first = sA < sB ? A : B;
                // E.g. 4s (4 + 0 = 4) against 3d (3 + 2 = 5): 4s is named as filled first.
                s += "(n + l) কম <color=#F06AA8><b>" + first + "</b></color>-এর, তাই এর শক্তি কম, "
                    + "ইলেকট্রন আগে <color=#F06AA8><b>" + first + "</b></color>-এ ঢুকবে।";
            }
            else
            {
                // same n + l: the smaller n goes first
                string first = a1 < a2 ? A : B;
                s += "(n + l) সমান! তখন যার n কম সেটি আগে: ইলেকট্রন আগে <color=#F06AA8><b>" + first + "</b></color>-এ ঢুকবে।";
            }
            SetText(_cmpRes, s);
            // while comparing, light up just those two on the 3D chart
            foreach (ChartCell x in _cells)
            {
                // Labels are matched by n and l, not by index, so only the one or two cells shown
                // in the comparer turn yellow.
                bool pick = (x.n == a1 && x.l == l1) || (x.n == a2 && x.l == l2);
                if (x.label) x.label.color = pick ? CYellow : Color.white;
            }
        }

        // ---------------- reset the current tab back to its default view ----

        void ResetOrder()
        {
            // Puts the comparer back on a fixed starting pair of Chart rows before redrawing it.
            _cmp1 = 8; _cmp2 = 6;
            ChartReset();
            RenderCompare();
        }

        void BuildOrderControls(Transform content)
        {
            RectTransform c = VBox(content, 10f, "Order Panel");

            Section(c, "ছক চালান");
            RectTransform row = ModeRow(c);
            _chPlayBtn = ModeCard(row, "তীর ধরে ক্রম দেখান", 13, () => ChartPlay());
            _chGameBtn = ModeCard(row, "নিজে ক্রম বানান", 14, () => ChartGame());
            MakePill(c, "মুছে ফেলুন", 1, () => ChartReset(), 17f);
            Pause(c);

            RectTransform cmp = InfoCard(c, "দুটি অরবিটাল মিলিয়ে দেখুন");
            for (int i = 0; i < 2; i++)
            {
                // Copied per iteration so each stepper's lambdas capture their own row index
                // rather than the loop variable.
                int which = i;
                RectTransform line = HBox(cmp, 8f, TextAnchor.MiddleCenter, "Stepper");
                // The layout tweaks in this loop are applied only when _fresh is set.
                if (_fresh) line.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = false;
                // label pinned to the left, and a rigid 54px box for the value,
                // so the arrows never drift when the value changes
                Txt(line, i == 0 ? "প্রথম" : "দ্বিতীয়", 17f, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.MidlineLeft, "Label").textWrappingMode = TextWrappingModes.NoWrap;
                // A near-empty text given flexible width pushes the arrows and value to the right
                // of the label.
                TextMeshProUGUI gap = Txt(line, "", 1f, CMuted, FontStyles.Normal, TextAlignmentOptions.Midline, "Space");
                if (_fresh) Flex(gap.gameObject, 1f);
                MakePill(line, "<", 1, () => CmpStep(which, -1), 18f);
                TextMeshProUGUI val = Txt(line, "", 24f, CYellow, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
                if (_fresh)
                {
                    LayoutElement vle = Get<LayoutElement>(val.gameObject);
                    vle.minWidth = vle.preferredWidth = 54f;
                    val.textWrappingMode = TextWrappingModes.NoWrap;
                }
                MakePill(line, ">", 1, () => CmpStep(which, 1), 18f);
                // Row 0 feeds _cmpA and row 1 feeds _cmpB, which RenderCompare fills.
                if (i == 0) _cmpA = val; else _cmpB = val;
            }
            _cmpRes = InfoText(cmp, "", 17f, CInk, "Result");

            // Index 2 is the order tab, matching _panes[2] in BuildOrderInfo.
            _ctrlRoots[2] = c.gameObject;
        }

        void BuildOrderInfo(Transform content)
        {
            RectTransform c = VBox(content, 12f, "Order Info");
            InfoHeader(c, "চিত্র 3.04", "(n + l)", "ইলেকট্রন কোন অরবিটালে আগে ঢোকে? (n + l) নিয়ম");

            RectTransform card = InfoBlock(c, "Sequence Card");
            SectionHeader(card, "ইলেকট্রন ঢোকার ক্রম", "কম → বেশি শক্তি");
            // Filled by ChartStep and ChartTap with the sequence so far.
            _seqText = InfoText(card, "", 20f, CInk, "Sequence");
            if (_fresh) _seqText.lineSpacing = 22f;
            Rule(card, new Color(1f, 1f, 1f, 0.08f), 1f);
            // Shared message line for chart play, the game and per-cell info.
            _cellInfo = InfoText(card, "", 18f, CYellow, "Cell Info");

            PointCards(c, ElectronConfigContent.OrderPoints);
            ExampleCards(c, ElectronConfigContent.OrderExamples);

            _panes[2] = c.gameObject;
        }

        // --- tab 2: subshells l = 0 .. n-1 for a chosen n ----------------------

        void BuildShells()
        {
            _shellRoot = Node("Subshells", _view, true).transform;
            _shellTitle = Label(_shellRoot, "", Hex("ffd6e2"), 5.5f, "Title", true);
            Material glass = Glass("cell_glass2", Hex("9fb3ff", 0.12f), 0.95f, Color.black);

            // One row per l from 0 to 3, holding 2l + 1 cells: 1, 3, 5 and 7.
            for (int l = 0; l < 4; l++)
            {
                OrbRowGroup og = new OrbRowGroup();
                // The row root is named with its letter from "spdf".
                og.root = Node("Row " + "spdf"[l], _shellRoot, true).transform;
                // drawn on the root, which never rotates, so the letter stays legible
                og.label = Label(og.root, "", LCol[l], 4.4f, "Row Label", true);
                og.label.alignment = TextAlignmentOptions.Right;
                og.label.rectTransform.pivot = new Vector2(1f, 0.5f);

                Material lobeP = Glass("lobe_" + "spdf"[l] + "_pos", Fade(LCol[l], 0.82f), 0.85f, LCol[l] * 0.35f);
                Material lobeN = Glass("lobe_" + "spdf"[l] + "_neg", Fade(LNeg[l], 0.82f), 0.85f, LNeg[l] * 0.30f);

                int cells = 2 * l + 1;
                for (int m = 0; m < cells; m++)
                {
                    OrbCell cell = new OrbCell();
                    cell.root = Node("Cell " + (m + 1), og.root, true).transform;
                    // The phase offsets each cell's spin and electron motion in UpdateShells.
                    cell.phase = m * 1.3f + l; // staggered waves

                    int L = l, M = m;
                    // Meshes are cached by l and m, so rebuilding reuses the same orbital mesh.
                    Mesh mesh = Persist("mesh_orbital_" + l + "_" + m, () => OrbitalMesh(L, M));
                    MeshRenderer orb = MeshObj(cell.root, "Orbital", mesh, lobeP, Vector3.one * 1.15f, true);
                    // Two materials colour the positive and negative lobes; they are reassigned
                    // when fresh or when fewer than two are present.
                    if (_fresh || orb.sharedMaterials.Length < 2)
                        orb.sharedMaterials = new[] { lobeP, lobeN };
                    if (_fresh || _upgrade)
                    {
                        // per-subshell scale
                        float subScale = l == 0 ? 0.95f : (l == 1 ? 1.6f : 1.8f);
                        orb.transform.localScale = Vector3.one * subScale;
                    }
                    cell.shape = orb.transform;
                    MeshRenderer box = MeshObj(cell.root, "Glass Box", BoxMesh, glass,
                        new Vector3(1.32f, 1.32f, 1.32f), true);
                    // On upgrade the box is pointed at the current glass material.
                    if (_upgrade) box.sharedMaterial = glass;

                    // every orbital holds two electrons, one of each spin
                    cell.up = SpinElectron(cell.root, "Electron Up", true);
                    cell.down = SpinElectron(cell.root, "Electron Down", false);
                    og.cells.Add(cell);
                }
                _orbGroups[l] = og;
            }
        }

        // A cone on each electron: above it for spin up, flipped below it for spin down,
        // so the two electrons in a cell are plainly opposite spins.
        Ball3 SpinElectron(Transform parent, string objName, bool up)
        {
            // Up electrons are blue and down electrons are red; the cone added below carries the
            // matching tint.
            Ball3 el = Electron(parent, objName, 0.11f, up ? Hex("74c0fc") : Hex("ffa8a8"), true);
            MeshRenderer sp = MeshObj(el.root, "Spin", ConeMesh,
                Lit("spin_" + (up ? "up" : "down"), up ? Hex("e7f5ff") : Hex("fff0f0"), 0.7f, 0f,
                    (up ? Hex("74c0fc") : Hex("ff8787")) * 0.6f),
                new Vector3(0.6f, 1.1f, 0.6f), true);
            // The cone pose is set only when fresh or upgrading, so other builds keep whatever
            // pose the object already has.
            if (_fresh || _upgrade)
            {
                // just above/below the ball, so the two always read as different
                // spins whatever position the pair happens to hold
                sp.transform.localScale = new Vector3(0.13f, 0.22f, 0.13f);
                sp.transform.localPosition = new Vector3(0f, up ? 0.2f : -0.2f, 0f);
                sp.transform.localRotation = up ? Quaternion.identity : Quaternion.Euler(180f, 0f, 0f);
            }
            return el;
        }

        void SetShellN(int n)
        {
            // n is kept to 1..4 because only four rows (s to f) exist.
            _shellN = Mathf.Clamp(n, 1, 4);
            // labels sit just left of the widest row
            float left = -(2 * (_shellN - 1) + 1) * CellGap * 0.5f - 0.45f;

            for (int l = 0; l < 4; l++)
            {
                OrbRowGroup og = _orbGroups[l];
                if (og == null) continue;
                // Rows with l ≥ n are hidden, so n = 2 shows only s and p.
                bool on = l < _shellN;
                og.root.gameObject.SetActive(on);
                if (!on) continue;

                // Rows are centred vertically; for n = 3 they sit at RowGap, 0 and -RowGap, with s
                // on top.
                float y = (_shellN - 1) * RowGap * 0.5f - l * RowGap; // top row = s
                og.root.localPosition = new Vector3(0f, y - 0.35f, 0f);

                int cells = 2 * l + 1;
                for (int m = 0; m < og.cells.Count; m++)
                {
                    OrbCell cell = og.cells[m];
                    // Cells are centred on x; with 5 cells, m = 0 lands at -2 × CellGap.
                    cell.root.localPosition = new Vector3((m - (cells - 1) * 0.5f) * CellGap, 0f, 0f);
                    // A negative pop is a delay: UpdateShells adds 2.2 per second, so l = 1, m = 2
                    // starts at -0.6 and appears after about 0.27 s. Outside play mode, cells show
                    // at full size at once.
                    cell.pop = Application.isPlaying ? -0.12f * (l * 3 + m) : 1f; // nest in, inner first
                    cell.root.localScale = Vector3.one * Mathf.Clamp01(cell.pop);
                }

                // every subshell of the level, named for what it is
                og.label.transform.localPosition = new Vector3(left, 0f, 0f);
                SetLabel(og.label, _shellN + "spdf"[l].ToString() + "  ·  " + ElectronConfigContent.Bn(cells) + "টি ঘর",
                    LCol[l]);
            }

            if (_shellTitle)
            {
                _shellTitle.transform.localPosition = new Vector3(0f, (_shellN - 1) * RowGap * 0.5f + 1.25f, 0f);
                // The title states 2n² electrons, e.g. 18 for n = 3.
                SetLabel(_shellTitle,
                    ElectronConfigContent.Shell[_shellN] + " শক্তিস্তর (n = " + _shellN + ") · মোট "
                    + ElectronConfigContent.Bn(2 * _shellN * _shellN) + "টি ইলেকট্রন",
                    Hex("ffd6e2"));
            }
            // Buttons are in n order, so button i lights when i + 1 equals n.
            for (int i = 0; i < _nBtns.Count; i++) SetPillOn(_nBtns[i], i + 1 == _shellN);
            RenderShellInfo();
            // The badge and refit are refreshed only while the shell tab (index 1) is active.
            if (_tab == 1) { UpdateBadge(); RefitSoon(); }
        }

        void RenderShellInfo()
        {
            int n = _shellN;
            System.Text.StringBuilder rows = new System.Text.StringBuilder();
            System.Text.StringBuilder parts = new System.Text.StringBuilder();
            int cells = 0;
            // For n = 3 this gives 1, 3 and 5 orbitals (9 cells) and the sum "2 + 6 + 10" = 18 = 2
            // × 3².
            for (int l = 0; l < n; l++)
            {
                int orb = 2 * l + 1;
                cells += orb;
                if (l > 0) { rows.Append('\n'); parts.Append(" + "); }
                rows.Append("l = ").Append(l).Append(" → <color=#")
                    .Append(ColorUtility.ToHtmlStringRGB(LCol[l])).Append("><b>")
                    .Append(n).Append("spdf"[l]).Append("</b></color> : ")
                    .Append(ElectronConfigContent.Bn(orb)).Append("টি ঘর × ২ = ")
                    .Append(ElectronConfigContent.Bn(2 * orb));
                parts.Append(2 * orb);
            }
            SetText(_nRows, rows.ToString());
            SetText(_nSum, ElectronConfigContent.Shell[n] + " শক্তিস্তরে মোট: " + parts + " = <color=#F06AA8>"
                + (2 * n * n) + "</color> = 2 × " + n + "²");
            // At n = 4 the note explains why a fifth subshell is not used; below that it states
            // the l range and subshell count.
            SetText(_nNote, n == 4
                ? "n = 5 হলে l = 0 থেকে 4, অর্থাৎ পাঁচটি উপশক্তিস্তর থাকার কথা। "
                  + "কিন্তু 5s, 5p, 5d, 5f, প্রথম চারটিতেই সব ইলেকট্রন জায়গা পেয়ে যায়, তাই পরেরটির দরকার হয় না।"
                : "n = " + n + " হলে l-এর মান 0 থেকে " + (n - 1) + ", তাই উপশক্তিস্তর "
                  + ElectronConfigContent.Bn(n) + "টি।");
            SetText(_cSub, ElectronConfigContent.Bn(n) + "টি");
            SetText(_cBox, ElectronConfigContent.Bn(cells) + "টি");
            SetText(_cMax, ElectronConfigContent.Bn(2 * n * n) + "টি");
        }

        void UpdateShells(float dt)
        {
            _shellT += dt;
            // Only the visible rows, l < _shellN, are animated.
            for (int l = 0; l < _shellN; l++)
            {
                OrbRowGroup og = _orbGroups[l];
                if (og == null) continue;
                foreach (OrbCell cell in og.cells)
                {
                    // Scale is p × (1 + 0.12·sin(πp)), peaking near 0.56 at the midpoint and
                    // ending at exactly 1.
                    if (cell.pop < 1f)   // nest in: grows from 0 with a slight bounce
                    {
                        cell.pop = Mathf.Min(1f, cell.pop + dt * 2.2f);
                        float p = Mathf.Clamp01(cell.pop);
                        float bounce = 1f + 0.12f * Mathf.Sin(p * Mathf.PI);
                        cell.root.localScale = Vector3.one * (p * bounce);
                    }
                    if (cell.shape)
                        cell.shape.localRotation = Quaternion.Euler(14f, _shellT * 22f + cell.phase * 30f, 0f);

                    // The down electron's position is the negation of the up one's, so the pair
                    // always sits on opposite sides of the cell centre.
                    float a = _shellT * 2.2f + cell.phase; // two electrons, opposite sides
                    float r = 0.5f;
                    if (cell.up != null)
                        cell.up.root.localPosition = new Vector3(r * Mathf.Cos(a), 0.15f * Mathf.Sin(a * 0.5f), r * Mathf.Sin(a) * 0.6f);
                    if (cell.down != null)
                        cell.down.root.localPosition = new Vector3(-r * Mathf.Cos(a), -0.15f * Mathf.Sin(a * 0.5f), -r * Mathf.Sin(a) * 0.6f);
                }
            }
        }

        void ResetShells()
        {
            _shellT = 0f;
            // The shell tab defaults to n = 3 with a restarted animation clock.
            SetShellN(3);
        }

        void BuildShellControls(Transform content)
        {
            RectTransform c = VBox(content, 10f, "Subshell Panel");

            Section(c, "শক্তিস্তর বেছে নিন");
            _nBtns.Clear();
            // A 2 × 2 grid of level buttons; row r, column i gives n = 2r + i + 1, so r = 1, i = 0
            // is n = 3.
            for (int r = 0; r < 2; r++)
            {
                RectTransform row = ModeRow(c);
                for (int i = 0; i < 2; i++)
                {
                    int n = r * 2 + i + 1;
                    _nBtns.Add(ModeCard(row,
                        ElectronConfigContent.Shell[n] + " (n = " + n + ")", -1, () => SetShellN(n)));
                }
            }
            Pause(c);

            RectTransform info = InfoCard(c, "শক্তিস্তরের হিসাব");
            _cSub = InfoRow(info, LCol[1], "উপশক্তিস্তর", "", Hex("b6f0c8"));
            _cBox = InfoRow(info, LCol[0], "মোট ঘর (অরবিটাল)", "", Hex("8cc8ff"));
            Rule(info, new Color(1f, 1f, 1f, 0.08f), 1f);
            _cMax = InfoRow(info, Color.clear, "<b>সর্বোচ্চ ইলেকট্রন 2n²</b>", "", CAccent);

            RectTransform look = InfoCard(c, "3D মডেলে যা দেখছেন");
            InfoText(look, "প্রতিটি কাচের ঘর একটি অরবিটাল। ভেতরের আকৃতিটি অরবিটালের আসল আকার: s গোলক, p ডাম্বেল, d চার পাপড়ি।", 17f, CInk, "Text");
            InfoText(look, "প্রতিটি ঘরে ২টি ইলেকট্রন: একটির স্পিন ওপরে (↑), অন্যটির নিচে (↓)।", 17f, CMuted, "Text");

            // Index 1 is the shell tab, matching _panes[1] in BuildShellInfo.
            _ctrlRoots[1] = c.gameObject;
        }

        void BuildShellInfo(Transform content)
        {
            RectTransform c = VBox(content, 12f, "Subshell Info");
            InfoHeader(c, "টেবিল 3.07", "2n²", "2n² কোথা থেকে আসে? উপশক্তিস্তরের ধারণা");

            RectTransform card = InfoBlock(c, "Formula Card");
            SectionHeader(card, "টেবিল 3.07 · হিসাব", "");
            // _nRows, _nSum and _nNote are filled by RenderShellInfo.
            _nRows = InfoText(card, "", 19f, CInk, "Rows");
            if (_fresh) _nRows.lineSpacing = 26f;
            Rule(card, new Color(1f, 1f, 1f, 0.08f), 1f);
            _nSum = Txt(card, "", 21f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Sum");
            _nNote = InfoText(card, "", 16f, CMuted, "Note");

            PointCards(c, ElectronConfigContent.ShellPoints);
            ExampleCards(c, ElectronConfigContent.ShellExamples);

            _panes[1] = c.gameObject;
        }

        // ---------------------------------------------------------------- UI

        Sprite Round
            => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f);

        Sprite Bevel
            => PersistSprite("sprite_bevel", () => BevelTexture(), 34f);

        Sprite CardGlow
            => PersistSprite("sprite_card_glow", () => CardGlowTexture(), 0f);

        Sprite StrokeSprite(float mult)
        {
            // Sprites are cached per multiplier rounded to hundredths, so 1.5 uses key 150; the
            // stroke width 1.5 × mult is capped at 12.
            int key = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + key, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }

        Sprite IconSprite(int id)
            => PersistSprite("sprite_icon_" + id, () => ElectronConfigIcons.Paint(id, CInk, 96), 0f);

        void BuildUI()
        {
            // Snapshotted so the whole build uses one value for the canvas and layout settings.
            bool fresh = _fresh;
            RectTransform ui = UiRect(UiName, transform, true);
            _uiRoot = ui;
            Canvas canvas = Get<Canvas>(ui.gameObject);
            CanvasScaler scaler = Get<CanvasScaler>(ui.gameObject);
            Get<GraphicRaycaster>(ui.gameObject);
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // The 1080-high reference is the same one OrderClick uses to scale its tap radius.
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                // matching width and height equally keeps the panels fitting any window shape
                scaler.matchWidthOrHeight = 0.5f;
            }

            RectTransform area = UiRect("Safe Area", ui, true);
            // Canvas and layout settings are applied only on a fresh build, so an existing layout
            // is left as it is.
            if (fresh) Stretch(area, panelSide, panelBottom, panelSide, panelTop);

            _mid = UiRect("Model Area", area, true);
            // The model area is inset from each side by that side panel's width plus the gap,
            // leaving the centre for the 3D view.
            if (fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);

            // Input, overlay and side panels are built after the areas exist, since they attach to
            // them.
            BuildInput(area);
            BuildOverlay();
            BuildSide(area);
        }
    }
}
