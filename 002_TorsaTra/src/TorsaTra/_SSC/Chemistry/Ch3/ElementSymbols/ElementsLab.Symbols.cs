/*
 * Runs the symbol exercise: the learner picks up to two letters from the current element's English
 * or Latin name, and CheckSym compares the result with that element's symbol. The state is held in
 * _yi, _picked, _usedIdx, _showLa, _symState and _solved. Each action changes this state and then
 * calls SymRender, which redraws the tile, letter cubes, pills and badge from it. _symState is 0
 * while editing, 1 after a correct check and 2 after a wrong one, and it decides colours and what
 * the tile reveals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    public partial class ElementsLab
    {
        ElementsContent.Sym CurSym => ElementsContent.Symbols[_yi];

        /// <summary>ইংরেজি নাম ডিফল্ট; ল্যাটিন নাম দেখানো হলে সেটি।</summary>
        string CurName()
        {
            ElementsContent.Sym s = CurSym;
            return _showLa && !string.IsNullOrEmpty(s.la) ? s.la : s.en;
        }

        /// <summary>
        /// Joins the picked letters with the first one in upper case and the rest in lower case, so
        /// picking C then L gives "Cl".
        /// </summary>
        string SymStr()
        {
            string r = "";
            for (int i = 0; i < _picked.Count; i++)
                r += (i == 0 ? char.ToUpperInvariant(_picked[i]) : char.ToLowerInvariant(_picked[i])).ToString();
            return r;
        }

        void LoadSym(int i)
        {
            // Clamps the index, then resets the picks, the Latin view and the check state.
            _yi = Mathf.Clamp(i, 0, ElementsContent.Symbols.Length - 1);
            _picked.Clear();
            _usedIdx.Clear();
            _showLa = false;
            _symState = 0;
            SetText(_smsg, "নামের অক্ষর থেকে প্রতীক বানান।");
            ToneNote(_smsg, 0);
            SymRender();
        }

        void AddLetter(int i)
        {
            // Ignores the pick once two letters are held, when the index is out of range, or when
            // that position is already used. Positions are tracked rather than letters, so the
            // same letter at another position can still be picked.
            if (_picked.Count >= 2 || i < 0 || i >= _nameUp.Length || _usedIdx.Contains(i)) return;
            _picked.Add(_nameUp[i]);
            _usedIdx.Add(i);
            _symState = 0;
            SymRender();
        }

        void ClearLetters()
        {
            _picked.Clear();
            _usedIdx.Clear();
            _symState = 0;
            SymRender();
        }

        void ShowLatin()
        {
            // The picks are cleared because SymRender rebuilds _nameUp from the Latin name, and
            // the old positions would then point at different letters.
            if (string.IsNullOrEmpty(CurSym.la)) return;
            _showLa = true;
            _picked.Clear();
            _usedIdx.Clear();
            _symState = 0;
            SymRender();
            SetText(_smsg,
                "ল্যাটিন নাম " + CurSym.la + "। এবার এর অক্ষর থেকে প্রতীক বানান।");
            ToneNote(_smsg, 0);
        }

        void NextSym()
        {
            // Picks at random among unsolved elements other than the current one. When none are
            // left, it moves to the next index and wraps, so with five elements and _yi = 4 it
            // loads 0.
            var pool = new List<int>();
            for (int i = 0; i < ElementsContent.Symbols.Length; i++)
                if (!_solved.Contains(i) && i != _yi) pool.Add(i);
            LoadSym(pool.Count > 0 ? pool[UnityEngine.Random.Range(0, pool.Count)]
                : (_yi + 1) % ElementsContent.Symbols.Length);
        }

        void CheckSym()
        {
            ElementsContent.Sym s = CurSym;
            string got = SymStr();
            if (got.Length == 0)
            {
                SetText(_smsg, "আগে অক্ষরে চেপে প্রতীক বানান।");
                ToneNote(_smsg, 0);
                return;
            }
            // The comparison is exact, but SymStr has already fixed the letter case, so only the
            // choice of letters decides it.
            if (got == s.s)
            {
                _solved.Add(_yi);
                _symState = 1;
                // The explanation depends on the rule code r: "a", "b", or anything else, which is
                // treated as the Latin-name rule.
                string why = s.r == "a" ? "নিয়ম (a): ইংরেজি নামের প্রথম অক্ষর, বড় হাতের।"
                    : s.r == "b" ? "নিয়ম (b): C দিয়ে আরও মৌল আছে, তাই প্রথম অক্ষর বড় হাতের আর নামের আরেকটি অক্ষর ছোট হাতের।"
                    : "নিয়ম (c): প্রতীক এসেছে ল্যাটিন নাম " + s.la + " থেকে। কোথায় দেখি: " + s.use + "।";
                SetText(_smsg, "<b>ঠিক! " + s.b + " = " + s.s + "</b> · " + why);
                ToneNote(_smsg, 1);
                SymRender();
                // The celebration falls back to the origin when there is no tile. The flash runs
                // only in play mode.
                Celebrate(_tile ? _tile.localPosition + new Vector3(0f, 1.6f, -.5f) : Vector3.zero);
                if (Application.isPlaying) ShowFlash(s.b + " = " + s.s, "প্রতীক মিলে গেছে!", 2.4f);
                return;
            }
            _symState = 2;
            // On a miss, looks for another element that already owns the picked symbol; if several
            // do, the last one found wins. The messages are tried in this order: symbol already
            // taken, Latin name needed but not shown, rule b with a single letter, first letter
            // right, then a general hint.
            ElementsContent.Sym owner = null;
            foreach (ElementsContent.Sym o in ElementsContent.Symbols)
                if (o.s == got && !ReferenceEquals(o, s)) owner = o;
            string msg;
            if (owner != null)
                msg = "<b>" + got + "</b> প্রতীকটা আগেই " + ElementsContent.Gen(owner.b) + "! একই প্রতীক দুই মৌলের হতে পারে না। "
                    + (s.r == "b" ? "নামের আরেকটি অক্ষর যোগ করুন।" : "");
            else if (!string.IsNullOrEmpty(s.la) && !_showLa)
                msg = "হয়নি। " + ElementsContent.Gen(s.b) + " প্রতীক ইংরেজি নাম " + s.en
                    + " থেকে আসেনি, এসেছে ল্যাটিন নাম থেকে। \"ল্যাটিন নাম দেখান\" চাপুন।";
            else if (s.r == "b" && got.Length == 1)
                msg = got + " একা যথেষ্ট নয়, কারণ C আগেই কার্বনের। নামের আরেকটি অক্ষর যোগ করুন।";
            else if (got[0] == s.s[0])
                msg = "প্রথম অক্ষর ঠিক আছে। দ্বিতীয় অক্ষরটা মেলেনি, নামের অন্য একটা অক্ষর চেষ্টা করুন।";
            else msg = "হয়নি। প্রতীক সাধারণত নামের প্রথম অক্ষর দিয়ে শুরু হয়।";
            SetText(_smsg, msg);
            ToneNote(_smsg, 2);
            SymRender();
        }

        void SymRender()
        {
            ElementsContent.Sym s = CurSym;
            // _nameUp is rebuilt from the current name on every render. AddLetter, the cubes and
            // the letter pills all index into it.
            _nameUp = CurName().ToUpperInvariant();
            // The true symbol is shown only after a correct check; otherwise the tile shows the
            // picks or "?". Z is likewise revealed only when the symbol is solved.
            string shown = _symState == 1 ? s.s : (_picked.Count > 0 ? SymStr() : "?");
            Color symCol = _symState == 1 ? CGood : _symState == 2 ? CBad : Color.white;

            SetText(_tnm, s.b);
            SetText(_ten, _showLa && !string.IsNullOrEmpty(s.la) ? s.en + " · ল্যাটিন: <color=#F06AA8><b>" + s.la + "</b></color>" : s.en);
            SetText(_symBoxText, shown);
            if (_symBoxText) _symBoxText.color = symCol;
            if (_symBoxStroke)
                _symBoxStroke.color = _symState == 1 ? CGood : _symState == 2 ? CBad : CAccent;
            SetLabel(_tSym, shown, symCol);
            SetLabel(_tZ, _symState == 1 ? ElementsContent.SymZ[_yi].ToString() : "", Hex("c9d6ff"));
            SetLabel(_tName, s.b, Hex("ffd6e2"));
            SetLabel(_tEn, CurName(), Hex("a7b4d6"));
            Color tc = _symState == 1 ? Hex("5fd394", .22f) : _symState == 2 ? Hex("ff8a80", .22f) : Hex("ffffff", .14f);
            Tint(_tileR, tc, (_symState == 1 ? CGood : _symState == 2 ? CBad : CAccent) * .18f);

            // The atom colour is looked up in SymColor by symbol, with a grey fallback when the
            // symbol has no entry.
            Color ac = Hex(ElementsContent.SymColor.TryGetValue(s.s, out string sc) ? sc : "adb5bd");
            if (_symAtomR) Tint(_symAtomR, ac, ac * .15f);

            int n = _nameUp.Length;
            for (int i = 0; i < _cubes.Count; i++)
            {
                var c = _cubes[i];
                bool on = i < n;
                c.t.gameObject.SetActive(on);
                if (!on) continue;
                // The cubes are centred on x = 0 with 0.96 spacing. With five letters, x runs from
                // (0 − 2) × 0.96 = −1.92 to 1.92, and each cube is raised by its own lift.
                c.t.localPosition = new Vector3((i - (n - 1) * .5f) * .96f, 2.75f + c.lift, 0f);
                SetLabel(c.text, _nameUp[i].ToString(), Color.white);
                bool used = _usedIdx.Contains(i);
                Tint(c.r, used ? Hex("8a2a5c") : Hex("223a7a"), used ? CAccent * .4f : Hex("132554") * .3f);
            }

            for (int i = 0; i < _letterPills.Count; i++)
            {
                bool on = i < n;
                _letterPills[i].button.gameObject.SetActive(on);
                if (!on) continue;
                SetPillText(_letterPills[i], _nameUp[i].ToString());
                bool used = _usedIdx.Contains(i);
                SetPillOn(_letterPills[i], used);
                // An unused letter pill is disabled once two letters are picked, matching the
                // limit in AddLetter.
                SetPillDisabled(_letterPills[i], !used && _picked.Count >= 2);
            }
            if (_sLatin != null)
            {
                _sLatin.button.gameObject.SetActive(!string.IsNullOrEmpty(s.la));
                SetPillDisabled(_sLatin, _showLa);
            }
            for (int p = 0; p < _symPicks.Count; p++)
            {
                int idx = _symPickIdx[p];
                SetPillOn(_symPicks[p], idx == _yi);
                SetPillText(_symPicks[p], ElementsContent.Symbols[idx].b + (_solved.Contains(idx) ? " ✓" : ""));
            }
            // The badge is refreshed only while the Symbols tab is active.
            if (_tab == (int)Tab.Symbols) UpdateBadge();
        }

        string SymbolBadge() =>
            CurSym.b + " · প্রতীক " + (_symState == 1 ? CurSym.s : "?") + " · মিলেছে "
            + ElementsContent.Bn(_solved.Count) + "/" + ElementsContent.Bn(ElementsContent.Symbols.Length);

        /// <summary>স্ক্রিনে ক্লিকের সবচেয়ে কাছের অক্ষর-cube বেছে নেয়।</summary>
        void SymbolClick(Vector2 screen)
        {
            // Cubes behind the camera are skipped. A cube's reach is 1.1 times its on-screen
            // half-width, with a minimum of 14 pixels. The cube index chosen is also the letter
            // position, because cube i shows _nameUp[i].
            Camera cam = Cam;
            if (cam == null) return;
            int best = -1;
            float bestD = float.MaxValue;
            for (int i = 0; i < _cubes.Count; i++)
            {
                var c = _cubes[i];
                if (!c.t.gameObject.activeInHierarchy) continue;
                Vector3 sp = cam.WorldToScreenPoint(c.t.position);
                if (sp.z <= 0f) continue;
                Vector3 edge = cam.WorldToScreenPoint(c.t.position + cam.transform.right * c.t.lossyScale.x * .5f);
                float reach = Mathf.Max(14f, ((Vector2)edge - (Vector2)sp).magnitude * 1.1f);
                float d = ((Vector2)sp - screen).magnitude;
                if (d <= reach && d < bestD) { bestD = d; best = i; }
            }
            if (best >= 0) AddLetter(best);
        }
    }
}
