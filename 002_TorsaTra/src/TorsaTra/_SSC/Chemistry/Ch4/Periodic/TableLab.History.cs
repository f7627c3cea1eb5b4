/*
 * Runs two parts of the periodic-table lab: a pulsing highlight that outlines chosen UI controls,
 * and a history stage of five boards, one per _hsMode value 0–4, each a small interactive demo
 * built from element tiles. AddTarget registers controls, and StepGuide animates them every frame,
 * scrolling them into view through ScrollTargetsIntoView when they sit inside a scroll list.
 * ResetHs indexes the tile lists that BuildHsStage fills and the pills that BuildHsControls
 * creates, restores every board and selects board 0 through HsChoose. Clicks and action buttons
 * change board state, and almost every change ends in HsUI, which refreshes buttons and guidance,
 * while UpdateHs animates only the active board's tiles and advances note playback.
 */
using TorsaTra._SSC.Chemistry.Ch4.Periodic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab
    {
        /// <summary>
        /// Registers a control for the guide and gives it a halo, made once per control and cached
        /// in _gHalos. During play the control is also lifted above the page, unless it sits inside
        /// a ScrollRect; in that case it is scrolled into view instead.
        /// </summary>
        void AddTarget(RectTransform t)
        {
            _gTargets.Add(t);
            // The second test catches a halo that is still in the dictionary but whose Unity
            // object has been destroyed, so a new one is built in its place.
            if (!_gHalos.TryGetValue(t, out var halo) || !halo)
            {
                var rt = UiRect("Guide Halo", t, false);
                halo = Get<Image>(rt.gameObject);
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.pivot = new Vector2(0.5f, 0.5f);
                // With full-stretch anchors, these offsets make the halo overhang the target by 8
                // units on every side.
                rt.offsetMin = new Vector2(-8f, -8f);
                rt.offsetMax = new Vector2(8f, 8f);
                // Ignoring layout keeps a layout group on the target from moving or resizing the
                // halo. Turning off raycastTarget lets clicks pass through to the control.
                Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(8f);
                halo.type = Image.Type.Sliced;
                halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo;
                halo.raycastTarget = false;
                _gHalos[t] = halo;
            }
            halo.gameObject.SetActive(true);
            // Moving the halo to the last sibling draws it above the target's other children.
            halo.transform.SetAsLastSibling();
            // In edit mode only the halo is shown, and no Canvas or raycaster components are
            // added.
            if (!Application.isPlaying) return;
            // Controls inside a scroll view get no sorting canvas. Instead, the next four
            // StepGuide calls each run ScrollTargetsIntoView.
            if (t.GetComponentInParent<ScrollRect>()) { _gScrollFrames = 4; return; }
            var canvas = t.GetComponent<Canvas>();
            if (!canvas)
            {
                // A nested Canvas needs its own GraphicRaycaster for its graphics to keep
                // receiving pointer events, so the two are added together.
                canvas = t.gameObject.AddComponent<Canvas>();
                t.gameObject.AddComponent<GraphicRaycaster>();
            }
            canvas.overrideSorting = true;
            // Override sorting lifts the guided control above the normal canvas order by 36,
            // so it shows above any dimming layer drawn under that order.
            canvas.sortingOrder = canvasSortingOrder + 36;
        }

        /// <summary>
        /// Finds the vertical span of all active targets in viewport space, then moves the scroll
        /// content so that span sits inside the viewport with a 26-unit margin.
        /// </summary>
        void ScrollTargetsIntoView()
        {
            ScrollRect scroll = null;
            RectTransform view = null;
            float lo = float.MaxValue, hi = float.MinValue;
            foreach (var t in _gTargets)
            {
                if (!t || !t.gameObject.activeInHierarchy) continue;
                var s = t.GetComponentInParent<ScrollRect>();
                if (!s || !s.content || !s.viewport) continue;
                // Only targets under the first ScrollRect found are measured. Targets under other
                // scroll views are skipped.
                if (scroll && s != scroll) continue;
                scroll = s;
                view = s.viewport;
                t.GetWorldCorners(GCorners);
                for (int i = 0; i < 4; i++)
                {
                    float y = view.InverseTransformPoint(GCorners[i]).y;
                    lo = Mathf.Min(lo, y);
                    hi = Mathf.Max(hi, y);
                }
            }
            if (!scroll) return;
            var rect = view.rect;
            float shift = 0f;
            // If the top is clipped, the content moves down. If the bottom is clipped, it moves
            // up, but never so far that the top gets clipped. Example: the viewport runs from yMin
            // -300 to yMax 0 and the targets span -340 to -300. Then lo-26 = -366, and shift =
            // min(66, 274) = 66.
            if (hi + 26f > rect.yMax) shift = -(hi + 26f - rect.yMax);
            else if (lo - 26f < rect.yMin) shift = Mathf.Min(rect.yMin - (lo - 26f), rect.yMax - (hi + 26f));
            // Shifts under half a unit are ignored, so the content is not moved by tiny amounts.
            if (Mathf.Abs(shift) < 0.5f) return;
            var content = scroll.content;
            // anchoredPosition.y is clamped between 0 and the height by which the content
            // overflows the viewport. Zeroing the velocity afterwards stops scroll inertia from
            // carrying the content away.
            float max = Mathf.Max(0f, content.rect.height - rect.height);
            var pos = content.anchoredPosition;
            pos.y = Mathf.Clamp(pos.y + shift, 0f, max);
            content.anchoredPosition = pos;
            scroll.velocity = Vector2.zero;
        }

        /// <summary>
        /// Per-frame guide animation. It re-points pending targets, counts down the scroll frames,
        /// and pulses halos and guided buttons with one shared wave.
        /// </summary>
        void StepGuide()
        {
            if (_gPending) PointAll(_gPendDock, _gPendPanel);
            if (_gScrollFrames > 0) { _gScrollFrames--; ScrollTargetsIntoView(); }
            // The wave runs from 0 to 1 on unscaled time, so it keeps moving even when timeScale
            // is zero. Halo alpha swings between 0.75 and 1, and button scale between 1 and 1.05.
            float wave = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5.5f);
            foreach (var t in _gTargets)
                if (t && _gHalos.TryGetValue(t, out var halo) && halo)
                    halo.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.75f + 0.25f * wave);
            foreach (var p in _gOn)
                if (p != null && p.button) p.button.transform.localScale = Vector3.one * (1f + 0.05f * wave);
            // The tag follows _gTagTargets. It is hidden as soon as its first target is missing or
            // inactive.
            if (!_gTag || !_gTag.gameObject.activeSelf) return;
            if (_gTagTargets.Count == 0 || !_gTagTargets[0] || !_gTagTargets[0].gameObject.activeInHierarchy)
            {
                _gTag.gameObject.SetActive(false);
                return;
            }
            var first = _gTagTargets[0];
            first.GetWorldCorners(GCorners);
            // A destroyed last target falls back to the first one. Corner 1 is top-left and corner
            // 2 is top-right, so the tag centres horizontally over the whole row of targets.
            var last = _gTagTargets[_gTagTargets.Count - 1] ? _gTagTargets[_gTagTargets.Count - 1] : first;
            last.GetWorldCorners(GCorners2);
            var top = new Vector3((GCorners[1].x + GCorners2[2].x) * 0.5f, GCorners[1].y, 0f);
            // The 6–11 unit bob is in UI units. Multiplying by the root's lossy scale turns it
            // into a world-space distance.
            float scale = _uiRoot ? _uiRoot.lossyScale.y : 1f;
            _gTag.position = top + Vector3.up * ((6f + 5f * wave) * scale);
        }

        void ClearHsRefs()
        {
            // Empties every tile list and drops every UI reference of the history stage, including
            // all five quiz slots.
            _hsLav.Clear(); _hsTri.Clear(); _hsNew.Clear(); _hsMen.Clear(); _hsMos.Clear();
            _hsPills = null; _hsAsk = null;
            _hsCheck = _hsShuffle = _hsPlayBtn = _hsByMass = _hsByZ = null;
            for (int i = 0; i < 5; i++) _hsQ[i] = null;
        }

        // --- the stage ---
        void BuildHsStage()
        {
            // The stage root sits at HsOff inside _view. Later effects add HsOff to a tile's home
            // position to place bursts in the same frame.
            _hsRoot = Node("History Model", _view).transform;
            _hsRoot.localPosition = HsOff;
            var r = _hsRoot;
            TableBoard(r, new Vector3(0f, 0.2f, 0f), 12.4f, 7.2f);
            // One child board per mode. HsChoose activates only the board whose index matches the
            // chosen mode.
            for (int i = 0; i < 5; i++) _hsBoards[i] = Node("Board " + i, r).transform;

            // 1. Lavoisier's cabinet
            var a = _hsBoards[0];
            AxisLabel(a, "ল্যাভয়সিয়ের ৭টি মৌল: ধাতু না অধাতু?", Hex("f1f3f5", 1f), 3.4f, new Vector3(0, 3.25f, 0));
            // Seven tiles 1.25 apart, centred on x=0 (from -3.75 to 3.75). HsLavSlot returns the
            // same position for unsorted tiles, so the two formulas must match.
            for (int i = 0; i < 7; i++)
                _hsLav.Add(MakeTile(a, "Lavoisier " + TableContent.Sym[HsLavZ[i] - 1], HsLavZ[i],
                    new Vector3((i - 3f) * 1.25f, 1.9f, 0f), Hex("dee2e6", 1f), 2, 1.1f));
            // These are the tray centres for metals (left) and non-metals (right). HsLavSlot
            // places sorted tiles relative to them.
            _hsMetalAt = new Vector3(-2.9f, -1.45f, -0.1f);
            _hsNonAt = new Vector3(2.9f, -1.45f, -0.1f);
            foreach (var b in new (Vector3 at, string label, string hex)[] {
                (_hsMetalAt, "ধাতু", "ffc078"), (_hsNonAt, "অধাতু", "aed581") })
            {
                Box(a, "Tray Base", Wood, b.at + new Vector3(0f, -1.2f, 0f), new Vector3(5f, 0.14f, 0.9f));
                Box(a, "Tray Lip", Wood, b.at + new Vector3(0f, -1f, -0.42f), new Vector3(5f, 0.36f, 0.08f));
                Box(a, "Tray Back", Lit("tray_felt_" + b.hex, Hex(b.hex, 1f), 0.1f, 0f, Color.black),
                    b.at + new Vector3(0f, 0.1f, 0.12f), new Vector3(5f, 2.4f, 0.04f));
                AxisLabel(a, b.label, TileInk, 3.6f, b.at + new Vector3(0f, 0.95f, 0.05f));
            }

            // 2. Dobereiner's triads
            var b2 = _hsBoards[1];
            AxisLabel(b2, "ত্রয়ী: মাঝের ভর কি দুই পাশের গড়?", Hex("f1f3f5", 1f), 3.4f, new Vector3(0, 3.25f, 0));
            // Three rows of three tiles, added row by row. The middle tile of row t therefore sits
            // at index t*3+1, which is what ResetHs and HsTriad use.
            for (int t = 0; t < 3; t++)
            {
                for (int i = 0; i < 3; i++)
                {
                    int z = HsTriads[t][i];
                    var tile = MakeTile(b2, "Triad " + TableContent.Sym[z - 1], z,
                        new Vector3(-3.6f + i * 1.5f, 1.8f - t * 1.75f, 0f), CatColor(z), 2, 1.15f);
                    // The middle element's mass shows "?" until HsTriad reveals it.
                    SetLabel(tile.mass, i == 1 ? "?" : TableContent.B1(HsTriadM[t][i]), TileInk);
                    _hsTri.Add(tile);
                }
                // Each row has an equation label on its right. It stays empty until HsTriad fills
                // it.
                _hsTriEq[t] = Flat(Label(b2, "", Hex("ffe066", 1f), 2.6f, "Triad Sum"));
                _hsTriEq[t].transform.localPosition = new Vector3(2.6f, 1.8f - t * 1.75f, -0.1f);
            }

            // 3. Newlands' octaves
            var b3 = _hsBoards[2];
            AxisLabel(b3, "সা রে গা মা পা ধা নি · সা", Hex("f1f3f5", 1f), 3.4f, new Vector3(0, 3.25f, 0));
            // Seven tiles per row. The column picks both the note name and the colour, so tiles
            // seven places apart share a colour, which HsNote relies on.
            for (int i = 0; i < HsNewZ.Length; i++)
            {
                int row = i / 7, col = i % 7, z = HsNewZ[i];
                var at = new Vector3((col - 3f) * 1.3f, 1.8f - row * 1.85f, 0f);
                _hsNew.Add(MakeTile(b3, "Octave " + TableContent.Sym[z - 1], z, at,
                    Hex(HsNoteHex[col], 1f), 2, 1.1f));
                AxisLabel(b3, HsNotes[col], Hex(HsNoteHex[col], 1f), 2.6f, at + new Vector3(0, -0.82f, -0.05f));
            }

            // 4. Mendeleev's gaps
            var b4 = _hsBoards[3];
            AxisLabel(b4, "মেন্ডেলিফের ফাঁকা ঘর", Hex("f1f3f5", 1f), 3.4f, new Vector3(0, 3.25f, 0));
            // Two columns of three atomic numbers. Each column's middle tile (index b*3+1) is
            // drawn grey as the gap, and HsReveal later fills it in.
            int[][] en = { new[] { 13, 31, 49 }, new[] { 14, 32, 50 } };
            string[] pred = { "একা-অ্যালুমিনিয়াম", "একা-সিলিকন" };
            for (int b = 0; b < 2; b++)
            {
                AxisLabel(b4, b == 0 ? "গ্রুপ III" : "গ্রুপ IV", Hex("74c0fc", 1f), 2.8f, new Vector3(-1.6f + b * 3.2f, 2.45f, -0.05f));
                for (int i = 0; i < 3; i++)
                {
                    int z = en[b][i];
                    var tile = MakeTile(b4, "Mendeleev " + TableContent.Sym[z - 1], z,
                        new Vector3(-1.6f + b * 3.2f, 1.35f - i * 1.6f, 0f),
                        i == 1 ? Hex("adb5bd", 1f) : CatColor(z), 2, 1.25f);
                    _hsMen.Add(tile);
                }
                // The predicted-name label goes 2.2 units left of the first column and 2.2 units
                // right of the second, outside both columns.
                AxisLabel(b4, pred[b], Hex("ffe066", 1f), 2.3f, new Vector3(-1.6f + b * 3.2f + (b == 0 ? -2.2f : 2.2f), -0.25f, -0.05f));
            }

            // 5. Moseley's number
            var b5 = _hsBoards[4];
            AxisLabel(b5, "ভর না পারমাণবিক সংখ্যা?", Hex("f1f3f5", 1f), 3.4f, new Vector3(0, 3.25f, 0));
            string[] cat = { "গ্রুপ ১৭\nহ্যালোজেন", "গ্রুপ ১৮\nনিষ্ক্রিয় গ্যাস", "গ্রুপ ১\nক্ষার ধাতু", "গ্রুপ ২\nমৃৎক্ষার ধাতু" };
            for (int i = 0; i < 4; i++)
            {
                // Wrapping is turned off so each two-line header breaks only at its explicit
                // newline.
                AxisLabel(b5, cat[i], Hex("74c0fc", 1f), 2.3f, new Vector3(-3.3f + i * 2.2f, 1.9f, -0.05f))
                    .textWrappingMode = TextWrappingModes.NoWrap;
                // Tiles are laid out in HsMosZ order, one per group header. HsArrange and
                // HsArrangeQuiet move them by their index in _hsMos.
                int z = HsMosZ[i];
                _hsMos.Add(MakeTile(b5, "Moseley " + TableContent.Sym[z - 1], z,
                    new Vector3(-3.3f + i * 2.2f, 0.2f, 0f), CatColor(z), 2, 1.5f));
            }
            Realize(r);
        }

        /// <summary>
        /// Routes a click to the active board. Board 0 sorts the tile, board 2 plays its note, and
        /// boards 1, 3 and 4 only pop the tile and show its element card.
        /// </summary>
        void HsClick(Vector2 pos)
        {
            switch (_hsMode)
            {
                case 0:
                    int li = Pick(pos, Roots(_hsLav)); if (li >= 0) HsSort(li); break;
                case 2:
                    int ni = Pick(pos, Roots(_hsNew)); if (ni >= 0) HsNote(ni); break;
                case 1:
                case 3:
                case 4:
                    var list = _hsMode == 1 ? _hsTri : _hsMode == 3 ? _hsMen : _hsMos;
                    int k = Pick(pos, Roots(list));
                    if (k >= 0) { list[k].pop = 1f; Note(_hsMsg, ElementCard(list[k].z)); }
                    break;
            }
        }

        /// <summary>
        /// _hsLavIn holds 0 for unsorted, 1 for metal tray and 2 for non-metal tray. A sorted
        /// tile's column is the number of lower-indexed tiles already in the same tray. Example:
        /// with state {2,1,2,…}, tile 2 gets col 1, which gives _hsNonAt + (-0.85, -0.45, -0.05) =
        /// (2.05, -1.9, -0.15).
        /// </summary>
        Vector3 HsLavSlot(int i)
        {
            int s = _hsLavIn[i];
            if (s == 0) return new Vector3((i - 3f) * 1.25f, 1.9f, 0f);
            Vector3 at = s == 1 ? _hsMetalAt : _hsNonAt;
            int col = 0;
            for (int j = 0; j < i; j++) if (_hsLavIn[j] == s) col++;
            return at + new Vector3(-1.9f + col * 1.05f, -0.45f, -0.05f);
        }

        void HsSort(int i)
        {
            // An unsorted tile goes to the non-metal tray first. After that, each click swaps
            // trays, and a tile never returns to unsorted.
            _hsLavIn[i] = _hsLavIn[i] == 2 ? 1 : 2;
            // Moving one tile changes the column of later tiles in both trays, so every home
            // position is recomputed.
            for (int j = 0; j < 7; j++) _hsLav[j].home = HsLavSlot(j);
            _hsLav[i].pop = 0.6f;
            bool all = true;
            // all is true only when no tile is left unsorted. In that case the message adds the
            // hint to press the check button.
            foreach (int s in _hsLavIn) all &= s != 0;
            Note(_hsMsg, TableContent.Name[HsLavZ[i] - 1] + " গেল " + (_hsLavIn[i] == 1 ? "ধাতু" : "অধাতু")
                + " ঝুড়িতে। আবার চাপ দিলে অন্য ঝুড়িতে যাবে।" + (all ? " সব সাজানো হলে \"মিলিয়ে দেখুন\" চাপুন।" : ""));
            HsUI();
        }

        void HsLavCheck()
        {
            int bad = 0;
            bool empty = false;
            for (int i = 0; i < 7; i++)
            {
                if (_hsLavIn[i] == 0) { empty = true; continue; }
                // Only atomic numbers 80 and 30 count as metals. Correctly placed tiles take their
                // tray's colour, and misplaced ones shake. This happens before the empty check, so
                // it also applies when some tiles are still unsorted.
                bool isMetal = HsLavZ[i] == 80 || HsLavZ[i] == 30;
                if ((_hsLavIn[i] == 1) == isMetal)
                    TileLook(_hsLav[i], isMetal ? Hex("ffc078", 1f) : Hex("aed581", 1f));
                else
                {
                    bad++;
                    _hsLav[i].shake = 0.6f;
                }
            }
            if (empty) { ShowResult("আগে ৭টি টাইলই কোনো একটি ঝুড়িতে দিন।", 2); return; }
            if (bad == 0)
            {
                _hsLavOk = true;
                Note(_hsMsg, "<b>সব ঠিক!</b> মার্কারি (Hg) আর জিংক (Zn) ধাতু; বাকি ৫টি অধাতু। তবে এই দুই ভাগে সব মৌলকে আলাদা করা যায় না, যেমন অপধাতু।", 1);
                Celebrate(HsOff + new Vector3(0f, 0.5f, -0.5f));
            }
            else Note(_hsMsg, TableContent.Bn(bad) + "টি টাইল ভুল ঝুড়িতে (কাঁপছে)। ওগুলোতে চাপ দিয়ে ঝুড়ি বদলান।", 2);
            HsUI();
        }

        /// <summary>
        /// Puts every tile back in the unsorted row in its original order and restores its grey
        /// colour. No random order is applied.
        /// </summary>
        void HsLavShuffle()
        {
            for (int i = 0; i < 7; i++) { _hsLavIn[i] = 0; TileLook(_hsLav[i], Hex("dee2e6", 1f)); }
            for (int i = 0; i < 7; i++) _hsLav[i].home = HsLavSlot(i);
            _hsLavOk = false;
        }

        void HsNote(int i)
        {
            _hsNew[i].pop = 1f;
            int z = HsNewZ[i];
            // The note name comes from the column (i % 7). Second-row tiles also name the element
            // seven places earlier, which shares their colour.
            string msg = TableContent.Name[z - 1] + " (" + TableContent.Sym[z - 1] + "): সুর \"" + HsNotes[i % 7] + "\"। ";
            msg += i >= 7 ? "এর ধর্ম " + TableContent.Name[HsNewZ[i - 7] - 1] + "-এর মতো, ঠিক ৭ ঘর আগের (অষ্টম) মৌল।"
                          : "নিচের সারিতে একই রঙের মৌলটা এর অষ্টম মৌল।";
            // Reaching index 7, the first second-row tile, counts as having heard the pattern.
            if (i == 7) _hsPlayed = true;
            Note(_hsMsg, msg);
            HsUI();
        }

        void HsArrange(bool byMass)
        {
            _hsMassOrder = byMass;
            _hsMosOrder++;
            // Ordering by mass swaps the tiles at slots 1 and 2. Those two tiles turn red and
            // shake. _hsMosOrder counts presses, so HsUI shows a button as pressed only after one
            // has been used.
            int[] order = byMass ? new[] { 0, 2, 1, 3 } : new[] { 0, 1, 2, 3 };
            for (int p = 0; p < 4; p++)
            {
                var t = _hsMos[order[p]];
                t.home = new Vector3(-3.3f + p * 2.2f, 0.2f, 0f);
                t.pop = 0.5f;
                bool flip = byMass && (order[p] == 1 || order[p] == 2);
                TileLook(t, flip ? Hex("ff6b6b", 1f) : CatColor(t.z));
                if (flip) t.shake = 0.6f;
            }
            Note(_hsMsg, byMass
                ? "ভর অনুযায়ী: K (৩৯) আগে, Ar (৪০) পরে। ফলে সক্রিয় ধাতু K পড়ল নিষ্ক্রিয় গ্যাসের ঘরে আর নিষ্ক্রিয় Ar পড়ল ক্ষার ধাতুর ঘরে: ভুল!"
                : "পারমাণবিক সংখ্যা অনুযায়ী: Ar (১৮) আগে, K (১৯) পরে। এখন প্রত্যেকে নিজের গ্রুপে, ধর্মও মিলে গেল। মোসলের এই নিয়মেই আধুনিক সারণি।", byMass ? 2 : 1);
            HsUI();
        }

        /// <summary>
        /// m must be 0–4, matching the five boards, body texts, quizzes and tips. Only board m
        /// stays active.
        /// </summary>
        void HsChoose(int m)
        {
            _hsMode = m;
            MarkChoice(_hsPills, m);
            for (int i = 0; i < 5; i++) if (_hsBoards[i]) _hsBoards[i].gameObject.SetActive(i == m);
            SetText(_hsBody, TableContent.HsBody[m]);
            QShow(_hsQ[m]);
            string[] tip = { "প্রতিটি টাইলে চাপ দিন: সেটা অধাতু বা ধাতু ঝুড়িতে যাবে। সব সাজিয়ে \"মিলিয়ে দেখুন\" চাপুন।",
                             "প্রতিটি সারিতে তিনটি একই রকম মৌল। মাঝেরটার ভর লুকানো: আগে অনুমান করুন।",
                             "টাইলে চাপ দিন বা \"পরপর বাজান\" চাপুন। একই রঙের দুটি টাইলের ধর্ম একই।",
                             "ধূসর ঘর দুটি ফাঁকা: মেন্ডেলিফ এদের ধর্ম আগেই বলে দিয়েছিলেন।",
                             "নিচের দুই বোতামে একবার ভর আর একবার পারমাণবিক সংখ্যা অনুযায়ী সাজান।" };
            Note(_hsMsg, tip[m]);
            HsUI();
        }

        void ResetHs()
        {
            HsLavShuffle();
            // -1 means no playback is running.
            _hsPlay = -1;
            _hsPlayed = false;
            _hsMosOrder = 0;
            for (int t = 0; t < 3; t++)
            {
                // These indices rely on the row-major tile order from BuildHsStage: t*3+1 is the
                // middle of each triad, and b*3+1 is each gap tile.
                var tile = _hsTri[t * 3 + 1];
                SetLabel(tile.mass, "?", TileInk);
                SetLabel(_hsTriEq[t], "", Hex("ffe066", 1f));
            }
            for (int b = 0; b < 2; b++)
            {
                var tile = _hsMen[b * 3 + 1];
                TileLook(tile, Hex("adb5bd", 1f));
                SetLabel(tile.sym, "?", TileInk);
                SetLabel(tile.num, "", TileInk);
                SetLabel(tile.mass, "", TileInk);
                SetLabel(tile.name, "", TileInk);
            }
            // Returns the Moseley tiles to index order without a message. Because _hsMosOrder is
            // zeroed above, neither order button shows as pressed.
            HsArrangeQuiet();
            foreach (var q in _hsQ) QRestart(q);
            HsChoose(0);
            SetExtents(6.6f, 4.3f);
            SetTitle(TableContent.PartLabels[0], Color.white);
            HsUI();
        }

        void HsArrangeQuiet()
        {
            for (int p = 0; p < 4; p++)
            {
                _hsMos[p].home = new Vector3(-3.3f + p * 2.2f, 0.2f, 0f);
                TileLook(_hsMos[p], CatColor(_hsMos[p].z));
            }
        }

        /// <summary>
        /// c picks the column (0 or 1). Its gap tile gets its category colour and the element's
        /// symbol, number, mass and name, followed by a particle burst just in front of it.
        /// </summary>
        void HsReveal(int c)
        {
            var t = _hsMen[c * 3 + 1];
            int z = t.z;
            TileLook(t, CatColor(z));
            SetLabel(t.sym, TableContent.Sym[z - 1], TileInk);
            SetLabel(t.num, TableContent.Bn(z), TileInk);
            SetLabel(t.mass, TableContent.B1(TableContent.Mass[z - 1]), TileInk);
            SetLabel(t.name, TableContent.Name[z - 1], TileInk);
            t.pop = 1f;
            Burst(HsOff + t.home + new Vector3(0f, 0f, -0.5f), Hex("ffe066", 1f), 24, 1.4f);
        }

        void HsTriad(int r)
        {
            float[] m = HsTriadM[r];
            var t = _hsTri[r * 3 + 1];
            SetLabel(t.mass, TableContent.B1(m[1]), TileInk);
            t.pop = 1f;
            // The shown average is (m[0] + m[2]) / 2. For example, outer masses 7 and 39 give 23,
            // which sits next to the revealed middle mass.
            SetLabel(_hsTriEq[r], "(" + TableContent.B1(m[0]) + " + " + TableContent.B1(m[2]) + ") / ২ = "
                     + TableContent.B1((m[0] + m[2]) * 0.5f), Hex("ffe066", 1f));
            Burst(HsOff + t.home + new Vector3(0f, 0f, -0.5f), Hex("ffe066", 1f), 20, 1.4f);
        }

        void UpdateHs(float dt)
        {
            if (!_hsRoot) return;
            QTick(_hsQ[_hsMode], dt);
            // Only the active board's tiles are stepped, so tiles on hidden boards stay as they
            // are.
            var list = _hsMode == 0 ? _hsLav : _hsMode == 1 ? _hsTri : _hsMode == 2 ? _hsNew
                     : _hsMode == 3 ? _hsMen : _hsMos;
            StepTiles(list, dt);
            // Playback plays one note every 0.45 s. The play button sets the timer to 0, so the
            // first note plays on the next update. After the last tile, _hsPlay returns to -1 and
            // a closing message is shown.
            if (_hsPlay >= 0)
            {
                _hsPlayT -= dt;
                if (_hsPlayT <= 0f)
                {
                    HsNote(_hsPlay);
                    _hsPlay++;
                    _hsPlayT = 0.45f;
                    if (_hsPlay >= _hsNew.Count)
                    {
                        _hsPlay = -1;
                        _hsPlayed = true;
                        Note(_hsMsg, "সুর ঘুরে ফিরে আসে: Li-এর অষ্টম Na, Na-এর অষ্টম K। এরা সবাই একই রকম ক্ষার ধাতু। কিন্তু Ca-এর পরের ভারী মৌলে এই নিয়ম আর মেলেনি।", 1);
                        HsUI();
                    }
                }
            }
        }

        void HsUI()
        {
            // Each board shows only its own action buttons: check and shuffle on board 0, play on
            // board 2, the two order buttons on board 4.
            ShowActions(_hsMode == 0 ? _hsCheck : null, _hsMode == 0 ? _hsShuffle : null,
                        _hsMode == 2 ? _hsPlayBtn : null, _hsMode == 4 ? _hsByMass : null, _hsMode == 4 ? _hsByZ : null);
            ButtonState(_hsByMass, _hsMosOrder > 0 && _hsMassOrder, false);
            ButtonState(_hsByZ, _hsMosOrder > 0 && !_hsMassOrder, false);
            ButtonState(_hsPlayBtn, _hsPlay >= 0, _hsPlay >= 0);
            // An unfinished quiz drives the guide. Otherwise a fixed three-step guide is shown at
            // step 1 and all pointers are cleared.
            if (_hsQ[_hsMode] != null && !_hsQ[_hsMode].Over) QGuide(_hsQ[_hsMode]);
            else
            {
                Guide(new[] { "বাঁয়ে বিজ্ঞানী বেছে নিন", "টাইলে চাপ দিন বা নিচের বোতাম চাপুন", "ফলাফল পড়ুন" }, 1);
                PointAll(null);
            }
            UpdateBadge();
        }

        string HsBadge() => HsModes[_hsMode];

        void BuildHsControls(Transform content)
        {
            var stack = VBox(content, 10f, "History Panel");
            // Choosing a pill calls HsChoose with its index, and the ask widget forwards picks to
            // the active board's quiz.
            _hsPills = Choices(stack, "বিজ্ঞানী বেছে নিন", HsModes, 15f, HsChoose, out _);
            _hsAsk = MakeAsk(stack, "History Ask", 3, k => QPick(_hsQ[_hsMode], k));
            NoteCard(stack, out _hsMsg);
            Pause(stack);
            _hsCheck = ActionButton("মিলিয়ে দেখুন", HsLavCheck);
            _hsShuffle = ActionButton("আবার এলোমেলো করুন", () => { HsLavShuffle(); Note(_hsMsg, "সব টাইল আবার ওপরের সারিতে।"); HsUI(); });
            // Starting playback only resets the index and timer. UpdateHs then plays the notes.
            _hsPlayBtn = ActionButton("পরপর বাজান", () => { _hsPlay = 0; _hsPlayT = 0f; HsUI(); });
            _hsByMass = ActionButton("ভর অনুযায়ী সাজান", () => HsArrange(true));
            _hsByZ = ActionButton("পারমাণবিক সংখ্যা অনুযায়ী সাজান", () => HsArrange(false));
            // Slot 0 of _ctrlRoots holds this panel's root.
            _ctrlRoots[0] = stack.gameObject;
        }
    }
}
