/*
 * Runs the five formula sub-modes of the element lab: a molecule viewer, a counting exercise, a
 * two-view composition puzzle, a molecule builder with a collection, and a hydrogen bonding
 * sequence. SetFMode is the one switch for all of them. It shows or hides each mode's pills, boxes
 * and model groups, then loads that mode's content. PuzzleLoad and HRender call SetFMode first
 * when the lab is in another mode, and SetFMode calls back into them. Each mode fills its own atom
 * pool with PoolSet, then sets the count, the links and the style. UpdateFormula animates only the
 * active mode's pool each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    public partial class ElementsLab : MonoBehaviour
    {
        /// <summary>
        /// Any call, even to the mode already shown, resets flash and confetti and reloads that
        /// mode's content from the shared state (_mi, _ci, _bCenter/_bAtt, _hMode).
        /// </summary>
        void SetFMode(int md)
        {
            // Out-of-range values are pinned, so 7 selects mode 4 (history) and -1 selects mode 0.
            _fMode = Mathf.Clamp(md, 0, 4);
            for (int i = 0; i < _fModes.Count; i++) SetPillOn(_fModes[i], i == _fMode);
            for (int i = 0; i < _fBoxes.Length; i++) if (_fBoxes[i]) _fBoxes[i].SetActive(i == _fMode);
            // Modes 0 and 1 share one molecule model and label, so both stay visible for either
            // mode.
            if (_molG) _molG.gameObject.SetActive(_fMode <= 1);
            if (_fLabel) _fLabel.gameObject.SetActive(_fMode <= 1);
            if (_cmpG) _cmpG.gameObject.SetActive(_fMode == 2);
            if (_bldG) _bldG.gameObject.SetActive(_fMode == 3);
            if (_hG) _hG.gameObject.SetActive(_fMode == 4);
            if (_readCard) _readCard.SetActive(_fMode == 0);
            if (_collCard) _collCard.SetActive(_fMode == 3);
            // The message panel is hidden only in mode 0, which shows the read card instead.
            if (_fmsg) _fmsg.transform.parent.gameObject.SetActive(_fMode != 0);
            HideFlash(); ClearConfetti();
            switch (_fMode)
            {
                case 0: _mHL = null; MolLoad(); break;
                // In play mode a random molecule is drawn; outside play mode index 5 is used.
                case 1: _mi = Application.isPlaying ? Random.Range(0, ElementsContent.Mols.Length) : 5;
                        // Clears every entered count so the new molecule starts from zero.
                        for (int i = 0; i < _wv.Length; i++) _wv[i] = 0;
                        _mHL = null; MolLoad();
                        SetText(_fmsg, "3D অণুর পরমাণুগুলো রং দেখে গুনুন, তারপর প্রতিটি মৌলের সংখ্যা বসান।"); ToneNote(_fmsg, 0); WRender(false); break;
                case 2: PuzzleLoad(_ci); break;
                case 3: BRebuild(true); BRender(null); break;
                default: HRender(_hMode); break;
            }
            // Runs after the content is loaded so the refit sees the newly active objects.
            RefitSoon();
            if (_tab == 3) UpdateBadge();
        }

        // ===== F1 model =========================================================
        ElementsContent.Mol CurMol => ElementsContent.Mols[_mi];

        /// <summary>
        /// Switching into mode 0 already loads the old molecule; the lines below then replace it
        /// with the chosen one.
        /// </summary>
        void SetMol(int i)
        {
            if (_fMode != 0) SetFMode(0);
            // Clamped to the Mols array, so any int is accepted.
            _mi = Mathf.Clamp(i, 0, ElementsContent.Mols.Length - 1);
            _mHL = null; MolLoad();
        }

        /// <summary>
        /// Reads the parallel arrays of the current molecule: a (element per atom), p (positions),
        /// b (bond index pairs), fs/fc (formula symbols and their counts).
        /// </summary>
        void MolLoad()
        {
            var m = CurMol;
            // Labels are shown only in mode 0, so in mode 1 the atoms have to be counted by
            // colour.
            _fPool.labelsOn = _fMode == 0;
            for (int i = 0; i < m.a.Length; i++) PoolSet(_fPool, i, m.a[i], m.p[i], Rad(m.a[i]), true);
            PoolCount(_fPool, m.a.Length); PoolLinks(_fPool, m.b); ApplyStyle(_fPool, true);
            // atoms bloom in as the model is shown, and again when the next molecule replaces it
            for (int i = 0; i < m.a.Length; i++) PoolPop(_fPool, i, m.p[i] * 0.3f);
            // Reapplies the current highlight; a null _mHL clears it.
            PoolHighlight(_fPool, _mHL);
            // Mode 1 hides the answer behind a yellow "?" until WRender confirms it.
            SetLabel(_fLabel, _fMode == 1 ? "?" : ElementsContent.Formula(m), _fMode == 1 ? Hex("ffd43b", 1f) : Hex("ffd6e2", 1f));

            // Chips and table rows light up only in mode 0, for the row whose key equals _mi.
            for (int i = 0; i < _molChips.Count; i++) SetPillOn(_molChips[i], i == _mi && _fMode == 0);
            foreach (var r in _t304)
            {
                bool on = r.key == _mi && _fMode == 0;
                if (r.bg)     r.bg.color     = on ? CAccentSoft : new Color(1f, 1f, 1f, 0.03f);
                if (r.stroke) r.stroke.color = on ? CAccent : new Color(1f, 1f, 1f, 0.06f);
            }
            for (int i = 0; i < _tokens.Count; i++)
            {
                // Tokens beyond the molecule's formula length are hidden. A subscript is added
                // only when the count is above 1, so for H2O the tokens read "H₂" and "O".
                bool inMol = i < m.fs.Length;
                _tokens[i].button.gameObject.SetActive(inMol);
                if (inMol) { SetPillText(_tokens[i], m.fs[i] + (m.fc[i] > 1 ? ElementsContent.Sub(m.fc[i]) : "")); SetPillOn(_tokens[i], _mHL == m.fs[i]); }
            }
            SetText(_mForm, ElementsContent.Formula(m));
            var parts = new List<string>();
            for (int i = 0; i < m.fs.Length; i++) parts.Add("<b>" + ElementsContent.Bn(m.fc[i]) + "টি " + ElementsContent.Eln[m.fs[i]] + " (" + m.fs[i] + ")</b>");
            // Three parts join as "A, B এবং C". Two parts join as "A এবং B". A single part is used
            // as it is.
            string composition = parts.Count > 1
                ? string.Join(", ", parts.GetRange(0, parts.Count - 1).ToArray()) + " এবং " + parts[parts.Count - 1]
                : parts[0];
            SetText(_mRead, ElementsContent.Gen(m.bn) + " একটি অণুতে " + composition + " পরমাণু আছে।");
            SetText(_mReal, "<color=#A7B4D6>কোথায় দেখি:</color> " + m.real);
            if (_tab == 3) UpdateBadge();
        }

        /// <summary>
        /// Toggles the highlight on the i-th formula symbol: picking the same symbol twice clears
        /// it.
        /// </summary>
        void Highlight(int i)
        {
            var m = CurMol;
            // Indices outside the formula are ignored, so stale token clicks do nothing.
            if (i < 0 || i >= m.fs.Length) return;
            _mHL = _mHL == m.fs[i] ? null : m.fs[i];
            PoolHighlight(_fPool, _mHL);
            // Stops at the shorter list, so hidden extra tokens are never touched.
            for (int t = 0; t < _tokens.Count && t < m.fs.Length; t++) SetPillOn(_tokens[t], _mHL == m.fs[t]);
        }

        // ===== F2 write =========================================================
        void WStep(int row, int d) { _wv[row] = Mathf.Clamp(_wv[row] + d, 0, 9); WRender(false); }

        /// <summary>
        /// Each row r stands for ElementsContent.WriteEls[r]. With check false, only values and
        /// neutral colours are repainted.
        /// </summary>
        void WRender(bool check)
        {
            var m = CurMol;
            bool allRight = true;
            var wrong = new List<string>();
            for (int r = 0; r < _wRows.Count; r++)
            {
                var w = _wRows[r];
                SetText(w.value, ElementsContent.Bn(_wv[r]));
                int truth = 0;
                // Truth stays 0 when the element is absent from the molecule, so a row for an
                // unused element is right only when left at 0.
                for (int k = 0; k < m.fs.Length; k++) if (m.fs[k] == ElementsContent.WriteEls[r]) truth = m.fc[k];
                int st = 0;
                // States are 0 neutral, 1 right, 2 wrong. A correct zero stays neutral instead of
                // green. For H2O, entering H=1 gives truth 2 and state 2, and H is added to the
                // wrong list.
                if (check) { if (_wv[r] == truth) st = truth > 0 ? 1 : 0; else { st = 2; allRight = false; wrong.Add(ElementsContent.WriteEls[r]); } }
                if (w.bg)     w.bg.color     = st == 2 ? Hex("3a1c1c", 1f) : st == 1 ? Hex("17301f", 1f) : CPanelCard;
                if (w.stroke) w.stroke.color = st == 2 ? CBad          : st == 1 ? CGood          : CRim;
            }
            // Without a check, no message, badge or celebration is produced.
            if (!check) return;
            if (allRight)
            {
                SetText(_fmsg, "<b>ঠিক! সংকেত " + ElementsContent.Formula(m) + "</b> · এটা " + m.bn + "। " + m.real);
                ToneNote(_fmsg, 1);
                SetLabel(_fLabel, ElementsContent.Formula(m), Hex("5fd394", 1f));
                Celebrate(new Vector3(0f, 1.2f, 0f));
                // The flash appears only in play mode; the message, label and celebration run
                // either way.
                if (Application.isPlaying) ShowFlash("ঠিক! " + ElementsContent.Formula(m), m.bn, 2.6f);
            }
            else
            {
                SetText(_fmsg, string.Join(", ", wrong.ToArray()) + "-এর সংখ্যা মেলেনি। 3D মডেল ঘুরিয়ে রং দেখে আবার গুনুন। সাদা = H, কালো = C, নীল = N, লাল = O, হলুদ = S, সবুজ = Cl।");
                ToneNote(_fmsg, 2);
            }
            if (_tab == 3) UpdateBadge();
        }

        /// <summary>
        /// Draws a molecule different from the current one for the next counting round.
        /// </summary>
        void WNext()
        {
            int n = _mi;
            // Rerolls until the index changes. With a single molecule, the loop is skipped because
            // it could never end.
            if (ElementsContent.Mols.Length > 1) while (n == _mi) n = Random.Range(0, ElementsContent.Mols.Length);
            _mi = n;
            for (int i = 0; i < _wv.Length; i++) _wv[i] = 0;
            MolLoad();
            SetText(_fmsg, "3D অণুর পরমাণুগুলো রং দেখে গুনুন, তারপর প্রতিটি মৌলের সংখ্যা বসান।"); ToneNote(_fmsg, 0);
            WRender(false);
        }

        // ===== F3 composition ===================================================
        void PuzzleLoad(int i)
        {
            // From another mode, only the index is stored. SetFMode(2) then calls PuzzleLoad again
            // with the mode already at 2.
            if (_fMode != 2) { _ci = Mathf.Clamp(i, 0, ElementsContent.Puzzles.Length - 1); SetFMode(2); return; }
            _ci = Mathf.Clamp(i, 0, ElementsContent.Puzzles.Length - 1);
            // -1 means no answer yet, which lets PuzzleAnswer accept a pick.
            _pzPicked = -1;
            var c = ElementsContent.Puzzles[_ci];
            // off is the running slot in _cPool across all molecules of the puzzle.
            int n = c.ids.Length, off = 0;
            var links = new List<int[]>();
            for (int j = 0; j < n; j++)
            {
                var m = ElementsContent.FindMol(c.ids[j]);
                // Exactly two molecules are placed side by side at x = ±2.3. One molecule, or
                // three or more, stay at the origin.
                Vector3 shift = new Vector3(n == 2 ? (j == 1 ? 2.3f : -2.3f) : 0f, 0f, 0f);
                int start = off;
                for (int k = 0; k < m.a.Length; k++) PoolSet(_cPool, off++, m.a[k], m.p[k] + shift, Rad(m.a[k]), true);
                // Bond indices are offset by the molecule's first slot. If the second molecule
                // starts at slot 3, its bond {0,1} becomes {3,4} in the combined pool.
                foreach (var l in m.b) links.Add(new[] { start + l[0], start + l[1] });
                if (j < _cLabels.Count)
                {
                    _cLabels[j].gameObject.SetActive(true);
                    _cLabels[j].transform.localPosition = shift + new Vector3(0f, -2.2f, 0f);
                    SetLabel(_cLabels[j], ElementsContent.Formula(m), Hex("ffd6e2", 1f));
                }
            }
            // Hides labels left over from a puzzle with more molecules.
            for (int j = n; j < _cLabels.Count; j++) _cLabels[j].gameObject.SetActive(false);
            PoolCount(_cPool, off); PoolLinks(_cPool, links.ToArray()); ApplyStyle(_cPool, true);
            // Sets the top view both as the goal and as the current rotation, so a new puzzle
            // appears top-down at once.
            _cmpGoal = Quaternion.Euler(-90f, 0f, 0f);
            if (_cmpSpin) _cmpSpin.localRotation = _cmpGoal;

            SetText(_pzQ, c.q);
            SetText(_pzNum, "ধাঁধা " + ElementsContent.Bn(_ci + 1) + " / " + ElementsContent.Bn(ElementsContent.Puzzles.Length));
            // Option pills beyond the puzzle's options are hidden; the rest are reset to neutral
            // and enabled.
            for (int k = 0; k < _pzOpts.Count; k++)
            {
                bool has = k < c.o.Length;
                _pzOpts[k].button.gameObject.SetActive(has);
                if (has) { SetPillText(_pzOpts[k], c.o[k]); ColorPill(_pzOpts[k], 0); SetPillDisabled(_pzOpts[k], false); }
            }
            SetText(_fmsg, "এখন অণুটি ওপর থেকে দেখা যাচ্ছে। উত্তর বাছলে মডেল ঘুরে পাশ থেকে দেখাবে।"); ToneNote(_fmsg, 0);
            HideResult();
            if (_tab == 3) UpdateBadge();
        }

        /// <summary>
        /// Accepts one answer per puzzle load; _pzPicked blocks any further picks.
        /// </summary>
        void PuzzleAnswer(int j)
        {
            if (_fMode != 2 || _pzPicked >= 0) return;
            var c = ElementsContent.Puzzles[_ci];
            if (j < 0 || j >= c.o.Length) return;
            _pzPicked = j;
            bool right = j == c.a;
            // The correct option turns green (1), a wrong pick turns red (2), and the others stay
            // neutral.
            for (int i = 0; i < _pzOpts.Count && i < c.o.Length; i++) ColorPill(_pzOpts[i], i == c.a ? 1 : i == j ? 2 : 0);
            SetText(_fmsg, (right ? "<b>উত্তরটি সঠিক হয়েছে!</b> " : "<b>উত্তরটি সঠিক হয়নি।</b> ") + c.w); ToneNote(_fmsg, right ? 1 : 2);
            ShowResult((right ? "<b>উত্তরটি সঠিক হয়েছে!</b> " : "<b>উত্তরটি সঠিক হয়নি।</b> ") + c.w, right ? 1 : 2);
            // Only the goal changes here; UpdateFormula eases the model toward the side view over
            // the next frames.
            _cmpGoal = Quaternion.Euler(c.side.x, c.side.y, c.side.z);
            if (right) Celebrate(new Vector3(0f, 1.2f, 0f));
            if (_tab == 3) UpdateBadge();
        }

        /// <summary>
        /// Returns to the top view without clearing the answer, so FormulaBadge still reports the
        /// side view.
        /// </summary>
        void PuzzleTop() { _cmpGoal = Quaternion.Euler(-90f, 0f, 0f); if (_tab == 3) UpdateBadge(); }

        // ===== F4 build/collect ===================================================
        static Vector3[] DirsFor(string c, int k)
        {
            float S3 = Mathf.Sqrt(3f);   // bond directions point to the corners of a tetrahedron, the way real bonds do
            // k is the number of attached atoms, so the i-th attachment uses direction i.
            switch (k)
            {
                // A single attachment lies along +x.
                case 1: return new[] { new Vector3(1f, 0f, 0f) };
                case 2:
                    // For O or N, the two bonds bend downward 0.912 rad each side of straight
                    // down, about 104.5° apart. Any other centre gets a straight line.
                    if (c == "O" || c == "N") { float half = 0.912f; return new[] { new Vector3(Mathf.Sin(half), -Mathf.Cos(half), 0f), new Vector3(-Mathf.Sin(half), -Mathf.Cos(half), 0f) }; }
                    return new[] { new Vector3(1f, 0f, 0f), new Vector3(-1f, 0f, 0f) };
                // Three bonds sit below the centre, spread around the y axis.
                case 3: return new[] { new Vector3(0.94f, -0.33f, 0f), new Vector3(-0.47f, -0.33f, 0.82f), new Vector3(-0.47f, -0.33f, -0.82f) };
                default: return new[] { new Vector3(1f, 1f, 1f) / S3, new Vector3(-1f, -1f, 1f) / S3, new Vector3(-1f, 1f, -1f) / S3, new Vector3(1f, -1f, -1f) / S3 };
            }
        }

        /// <summary>
        /// Counts the hands taken by all attached atoms, using each attached element's own hand
        /// count.
        /// </summary>
        int Used() { int n = 0; foreach (var h in _bAtt) n += ElementsContent.Hands[h]; return n; }

        /// <summary>
        /// Builds a key that ignores attach order. A C centre with H, O, H, H gives "C|H,H,H,O".
        /// </summary>
        string BKey()
        {
            var a = new List<string>(_bAtt); a.Sort(string.CompareOrdinal);
            string k = _bCenter + "|" + string.Join(",", a.ToArray());
            // HCl built around Cl is mapped to the key of HCl built around H, so both match one
            // collection entry.
            if (k == "Cl|H") return "H|Cl";
            return k;
        }

        /// <summary>
        /// Slot 0 is the centre and slots 1.. are the attachments in _bAtt order. snap true places
        /// the atoms without animation.
        /// </summary>
        void BRebuild(bool snap)
        {
            PoolSet(_bPool, 0, _bCenter, Vector3.zero, Rad(_bCenter), snap);
            var dirs = DirsFor(_bCenter, _bAtt.Count);
            var links = new List<int[]>();
            for (int i = 0; i < _bAtt.Count; i++)
            {
                string a = _bAtt[i];
                // Bond length is the sum of both bonding radii times 1.9.
                float dist = (ElementsContent.RB[_bCenter] + ElementsContent.RB[a]) * 1.9f;
                // Read before PoolSet, which activates the slot, so only newly used slots pop in.
                bool wasOff = !_bPool.atoms[i + 1].gameObject.activeSelf;
                PoolSet(_bPool, i + 1, a, dirs[i] * dist, Rad(a), snap);
                // a newly attached atom pops in along its bond direction
                if (wasOff && !snap) PoolPop(_bPool, i + 1, dirs[i].normalized * 8f);
                links.Add(new[] { 0, i + 1 });
            }
            // The count includes the centre, so removed attachments beyond it are dropped.
            PoolCount(_bPool, _bAtt.Count + 1); PoolLinks(_bPool, links.ToArray()); ApplyStyle(_bPool, true);
        }

        /// <summary>
        /// An empty string is passed so BRender treats it as no message and falls through to the
        /// normal status.
        /// </summary>
        void BCenter(int i) { _bCenter = ElementsContent.Centers[Mathf.Clamp(i, 0, ElementsContent.Centers.Length - 1)]; _bAtt.Clear(); BRebuild(true); BRender(""); }

        void BAdd(string e)
        {
            if (_fMode != 3) return;
            // free can be 0, which selects the all-hands-full message below.
            int free = ElementsContent.Hands[_bCenter] - Used();
            if (ElementsContent.Hands[e] > free)
            {
                // With no free hands, the message suggests undo or reset. Otherwise it states how
                // many hands the element needs and how many are left.
                BRender(free == 0 ? ElementsContent.Gen(ElementsContent.Eln[_bCenter]) + " সব হাত ভরা, আর কাউকে ধরতে পারবেন না। \"↶ ফেরান\" চাপুন বা নতুন করে শুরু করুন।" : ElementsContent.Eln[e] + " ধরতে " + ElementsContent.Bn(ElementsContent.Hands[e]) + "টা হাত লাগে, কিন্তু খালি আছে মাত্র " + ElementsContent.Bn(free) + "টা।");
                return;
            }
            _bAtt.Add(e); BRebuild(false); BRender(null);
        }

        /// <summary>
        /// Rebuilds even when nothing was removed, which just repaints the lone centre.
        /// </summary>
        void BUndo() { if (_bAtt.Count > 0) _bAtt.RemoveAt(_bAtt.Count - 1); BRebuild(false); BRender(""); }
        void BReset() { _bAtt.Clear(); BRebuild(false); BRender(""); }

        /// <summary>
        /// Message precedence runs: explicit message, then a collection match, then a bare centre,
        /// then hands still free, then full but unknown.
        /// </summary>
        void BRender(string msg)
        {
            for (int i = 0; i < _centerPills.Count; i++) SetPillOn(_centerPills[i], ElementsContent.Centers[i] == _bCenter);
            int hands = ElementsContent.Hands[_bCenter], used = Used();
            SetText(_handsTxt, ElementsContent.Gen(ElementsContent.Eln[_bCenter]) + " হাত:");
            // Shows one pip per hand of the centre and lights the first `used` ones.
            for (int i = 0; i < _hands.Count; i++) { _hands[i].gameObject.SetActive(i < hands); _hands[i].color = i < used ? CAccent : new Color(1f, 1f, 1f, 0.08f); }

            // If several entries share the key, the last one wins.
            string key = BKey(); int hit = -1;
            for (int i = 0; i < ElementsContent.Collection.Length; i++) if (ElementsContent.Collection[i].k == key) hit = i;
            if (!string.IsNullOrEmpty(msg)) { SetText(_fmsg, msg); ToneNote(_fmsg, 2); }
            else if (hit >= 0 && _bAtt.Count > 0)
            {
                var f = ElementsContent.Collection[hit];
                // Add reports whether the key was new, so celebration and the flash happen only on
                // the first build of each molecule.
                bool fresh = _got.Add(key);
                SetText(_fmsg, "<b>আপনি বানিয়েছেন " + f.n + " (" + f.f + ")!</b> " + (fresh ? "নতুন অণু সংগ্রহে জমা হলো।" : "এটা আগেই সংগ্রহে আছে।"));
                ToneNote(_fmsg, 1);
                // When every collection entry has been made, the flash shows the completion title
                // instead of the molecule.
                if (fresh && Application.isPlaying) { Celebrate(new Vector3(0f, 1f, 0f)); ShowFlash(_got.Count == ElementsContent.Collection.Length ? "সব ৯টি অণু বানিয়ে ফেলেছেন!" : "নতুন অণু: " + f.f, _got.Count == ElementsContent.Collection.Length ? "অণু কারখানার ওস্তাদ" : f.n, 2.6f); }
            }
            else if (_bAtt.Count == 0) { SetText(_fmsg, "মাঝে একটা " + ElementsContent.Eln[_bCenter] + " পরমাণু আছে। এবার \"জোড়া দিন\" থেকে পরমাণু যোগ করুন।"); ToneNote(_fmsg, 0); }
            else if (used < hands) { SetText(_fmsg, "এখনো " + ElementsContent.Bn(hands - used) + "টা হাত খালি। আরও পরমাণু জোড়া দিন।"); ToneNote(_fmsg, 0); }
            else { SetText(_fmsg, "সব হাত ভরা, কিন্তু এটা আমাদের সংগ্রহের কোনো অণু নয়। \"↶ ফেরান\" চেপে অন্যভাবে চেষ্টা করুন।"); ToneNote(_fmsg, 2); }

            SetText(_collCount, "সংগ্রহ · ৯টির মধ্যে " + ElementsContent.Bn(_got.Count) + "টি বানিয়েছেন");
            for (int i = 0; i < _coll.Count; i++)
            {
                // Entries not yet built show their clue; entries already built show their formula
                // and name.
                var f = ElementsContent.Collection[i]; bool got = _got.Contains(f.k);
                SetText(_coll[i].text, got ? "<size=130%><b>" + f.f + "</b></size>\n" + f.n : "<size=130%><b>?</b></size>\nধাঁধা: " + f.c);
                if (_coll[i].bg) _coll[i].bg.color = got ? Hex("17301f", 1f) : CInfoCard;
                if (_coll[i].stroke) _coll[i].stroke.color = got ? CGood : CRim;
            }
            if (_tab == 3) UpdateBadge();
        }

        // ===== F5 history ===========================================================
        void HRender(int i)
        {
            // From another mode, the choice is stored and SetFMode(4) calls back with the mode
            // already at 4.
            if (_fMode != 4) { _hMode = Mathf.Clamp(i, 0, 3); SetFMode(4); return; }
            _hMode = Mathf.Clamp(i, 0, 3);
            for (int j = 0; j < _hPills.Count; j++) SetPillOn(_hPills[j], j == _hMode);
            var atoms = new List<string>(); var pos = new List<Vector3>(); var links = new List<int[]>();
            var caps = new List<Vector3>();
            // The four states are 0 two separate H atoms, 1 a bonded H2 with one cap at its
            // centre, 2 two H2 pairs with a cap each, and otherwise water from the content data.
            switch (_hMode)
            {
                case 0: atoms.AddRange(new[]{"H","H"}); pos.AddRange(new[]{new Vector3(-1.7f,0,0), new Vector3(1.7f,0,0)}); break;
                case 1: atoms.AddRange(new[]{"H","H"}); pos.AddRange(new[]{new Vector3(-0.42f,0,0), new Vector3(0.42f,0,0)}); links.Add(new[]{0,1}); caps.Add(Vector3.zero); break;
                case 2: atoms.AddRange(new[]{"H","H","H","H"}); pos.AddRange(new[]{new Vector3(-2.32f,0,0), new Vector3(-1.48f,0,0), new Vector3(1.48f,0,0), new Vector3(2.32f,0,0)}); links.Add(new[]{0,1}); links.Add(new[]{2,3}); caps.Add(new Vector3(-1.9f,0,0)); caps.Add(new Vector3(1.9f,0,0)); break;
                default:
                    var w = ElementsContent.FindMol("H2O");
                    atoms.AddRange(w.a); pos.AddRange(w.p); links.Add(new[]{0,1}); links.Add(new[]{0,2});
                    break;
            }
            for (int j = 0; j < atoms.Count; j++)
            {
                // Newly activated atoms are moved straight to their target. Atoms already visible
                // animate there because snap is false.
                bool wasOff = !_hPool.atoms[j].gameObject.activeSelf;
                PoolSet(_hPool, j, atoms[j], pos[j], Rad(atoms[j]), false);
                if (wasOff) _hPool.atoms[j].localPosition = pos[j];
            }
            PoolCount(_hPool, atoms.Count); PoolLinks(_hPool, links.ToArray()); ApplyStyle(_hPool, true);
            // Only as many caps as the current state lists are shown, each at its given position.
            for (int j = 0; j < _caps.Count; j++) { bool on = j < caps.Count; _caps[j].gameObject.SetActive(on); if (on) _caps[j].localPosition = caps[j]; }

            SetLabel(_hLabel, ElementsContent.HModes[_hMode], Hex("ffd6e2", 1f));
            SetText(_fmsg, ElementsContent.HText[_hMode]); ToneNote(_fmsg, 0);
            if (_tab == 3) UpdateBadge();
        }

        // re-applies the ball style to every pool that exists
        void RestyleFormula()
        {
            if (_fPool != null) ApplyStyle(_fPool, true);
            if (_cPool != null) ApplyStyle(_cPool, true);
            if (_bPool != null) ApplyStyle(_bPool, true);
            if (_hPool != null) ApplyStyle(_hPool, true);
        }

        // ===== frame work ===========================================================
        string FormulaBadge() => _fMode == 0 ? CurMol.bn + " · " + ElementsContent.Formula(CurMol)
            : _fMode == 1 ? "অণুটি চেনেন · ?"
            : _fMode == 2 ? (_pzPicked < 0 ? "ওপর থেকে দেখা" : "পাশ থেকে দেখা")
            : _fMode == 3 ? "অণু কারখানা · " + ElementsContent.Bn(_got.Count) + "/৯"
            : ElementsContent.HModes[_hMode] + " · মোট " + ElementsContent.Bn(_hPool != null ? _hPool.count : 0) + "টি পরমাণু";

        // spin the model, ease the puzzle toward its goal view, sway the history model
        void UpdateFormula(float dt, float raw)
        {
            // Converts the per-frame spin from radians to degrees for Transform.Rotate.
            float spin = dt * spinSpeed * Mathf.Rad2Deg;
            switch (_fMode)
            {
                case 0: case 1: PoolStep(_fPool, raw, Time.time); if (_molG) _molG.Rotate(0f, spin, 0f, Space.Self); break;
                // The factor 1 − e^(−raw·2.2) keeps easing independent of frame rate. At raw =
                // 1/60 it moves about 3.6% of the remaining angle per frame.
                case 2: PoolStep(_cPool, raw, Time.time); if (_cmpSpin) _cmpSpin.localRotation = Quaternion.Slerp(_cmpSpin.localRotation, _cmpGoal, 1f - Mathf.Exp(-raw * 2.2f)); break;
                case 3: PoolStep(_bPool, raw, Time.time); if (_bldG) _bldG.Rotate(0f, spin * 0.7f, 0f, Space.Self); break;
                // Sways ±25° around y. When dt is 0 the target is straight ahead, and raw still
                // eases the model back to it.
                default: PoolStep(_hPool, raw, Time.time); if (_hG) _hG.localRotation = Quaternion.Slerp(_hG.localRotation,
                            Quaternion.Euler(0f, Mathf.Sin(Time.time * spinSpeed) * 25f * (dt > 0f ? 1f : 0f), 0f), 1f - Mathf.Exp(-raw * 2f)); break;
            }
        }

        /// <summary>
        /// Restores default molecule, puzzle, history state and builder centre, then SetFMode(0)
        /// reloads the viewer from them.
        /// </summary>
        void ResetFormula()
        {
            _mi = 5; _ci = 0; _hMode = 1; _bCenter = "O"; _bAtt.Clear();
            if (_molG) _molG.localRotation = Quaternion.identity;
            if (_bldG) _bldG.localRotation = Quaternion.identity;
            if (_hG)   _hG.localRotation   = Quaternion.identity;
            SetFMode(0);
        }
    }
}
