using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab
    {
        /// <summary>
        /// Maps the category to an index into PxMetalHex and PxMetalName: categories 5, 6 and 7
        /// give 1, category 4 gives 2, and every other category gives 0.
        /// </summary>
        private static int PxMnm(int z) { int c = TableContent.Cat(z); return c == 5 || c == 6 || c == 7 ? 1 : c == 4 ? 2 : 0; }
        private static bool PxIsProp(string key) { return key == "mass" || key == "en" || key == "rad" || key == "ie" || key == "mp" || key == "bp" || key == "den"; }
        /// <summary>
        /// z is 1-based and the data arrays are 0-based. Melting and boiling points go through
        /// PxK2C, so tiles, legend and stats all show °C. An unknown key returns NaN, which callers
        /// treat as "no value".
        /// </summary>
        private static float PxVal(string key, int z) { int i = z - 1; switch (key) { case "mass": return TableContent.Mass[i]; case "en": return TableData.Neg[i]; case "rad": return TableData.Radius[i]; case "ie": return TableData.Ionize[i]; case "mp": return PxK2C(TableData.Melt[i]); case "bp": return PxK2C(TableData.Boil[i]); case "den": return TableData.Density[i]; default: return float.NaN; } }
        private static string PxFmt(string key, float v, int z)
        {
            switch (key)
            {
                case "mass": return PxNum(v);
                case "en": return TableContent.Bn(PxFx(v, 2));
                // An element that is a gas at 298 K gets two decimals and a "*". The density trend
                // note explains that starred values are in g/L. Callers pass z = 0 to skip this
                // branch.
                case "den": return TableContent.Bn(z > 0 && PxState(z, 298f) == 2 ? PxFx(v, 2) + "*" : PxFx(v, v < 1f ? 2 : 1));
                default: return TableContent.Bn(PxFx(v, 0));
            }
        }
        private static string PxUnit(string key) { return key == "rad" ? "pm" : key == "ie" ? "kJ/mol" : key == "mp" || key == "bp" ? "°C" : key == "den" ? "g/cm³" : ""; }
        private static string PxPropName(string key) { return key == "mass" ? "পারমাণবিক ভর" : key == "en" ? "তড়িৎ ঋণাত্মকতা" : key == "rad" ? "পারমাণবিক ব্যাসার্ধ" : key == "ie" ? "১ম আয়নিকরণ শক্তি" : key == "mp" ? "গলনাঙ্ক" : key == "bp" ? "স্ফুটনাঙ্ক" : "ঘনত্ব"; }
        private static string PxTrend(string key)
        {
            switch (key)
            {
                case "mass": return "বাঁ থেকে ডানে, ওপর থেকে নিচে ক্রমশ বাড়ে (কিছু ব্যতিক্রম: Ar > K, Te > I)।";
                case "en": return "পর্যায়ে বাঁ থেকে ডানে বাড়ে, গ্রুপে ওপর থেকে নিচে কমে। F সবচেয়ে বেশি (৩.৯৮)।";
                case "rad": return "পর্যায়ে বাঁ থেকে ডানে কমে, গ্রুপে ওপর থেকে নিচে বাড়ে।";
                case "ie": return "পর্যায়ে বাঁ থেকে ডানে বাড়ে, গ্রুপে ওপর থেকে নিচে কমে। He সবচেয়ে বেশি।";
                case "mp": return "অবস্থান্তর ধাতুর মাঝখানে (W, ৩৪২২°C) সবচেয়ে বেশি; নিষ্ক্রিয় গ্যাসে খুব কম।";
                case "bp": return "যাদের স্ফুটনাঙ্ক ২৫°C-এর কম, তারা ঘরের তাপমাত্রায় গ্যাস।";
                default: return "Os আর Ir সবচেয়ে ভারী। Li, Na, K পানির চেয়ে হালকা। (* গ্যাসের মান g/L)";
            }
        }

        // PAINT: tile colours and values, highlight state, legend, stats and the detail card.
        private static Color PxPalColor(float t) { t = Mathf.Clamp01(t) * (PxPal.Length - 1); int i = Mathf.Min(PxPal.Length - 2, Mathf.FloorToInt(t)); return Color.Lerp(Hex(PxPal[i], 1f), Hex(PxPal[i + 1], 1f), t - i); }
        /// <summary>
        /// Weighted luminance (0.2126, 0.7152, 0.0722). Painting uses it to choose dark or white
        /// ink.
        /// </summary>
        private static float PxLum(Color c) { return 0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b; }
        /// <summary>
        /// "conf" shares the category keys, so legend filtering works the same as in "cat".
        /// Continuous modes return null.
        /// </summary>
        private string PxKey(int z) { switch (PxModeKey[_pxMode]) { case "cat": case "conf": return "c" + TableContent.Cat(z); case "block": return "b" + TableContent.Block(z); case "mnm": return "m" + PxMnm(z); case "state": return "s" + PxState(z, _pxT); default: return null; } }
        /// <summary>
        /// Every active filter must pass: period, group, legend key and search set.
        /// </summary>
        private bool PxLit(int z) { if (_pxHlP > 0 && TableContent.Period(z) != _pxHlP) return false; if (_pxHlG > 0 && TableContent.Group(z) != _pxHlG) return false; if (_pxCat != null && PxKey(z) != _pxCat) return false; if (_pxFound != null && !_pxFound.Contains(z)) return false; return true; }
        private static int PxCount(Func<int, bool> f) { int n = 0; for (int z = 1; z <= 118; z++) if (f(z)) n++; return n; }

        private void PxPaint()
        {
            if (!_px) return;
            string key = PxModeKey[_pxMode]; bool prop = PxIsProp(key);
            float mn = float.MaxValue, mx = float.MinValue;
            // NaN entries are skipped so a missing value cannot become the scale's minimum or
            // maximum.
            if (prop) for (int z = 1; z <= 118; z++) { float v = PxVal(key, z); if (!float.IsNaN(v)) { mn = Mathf.Min(mn, v); mx = Mathf.Max(mx, v); } }
            foreach (var t in _pxTiles)
            {
                if (t == null || !t.rt) continue;
                // Negative z marks a placeholder tile: -1 uses category colour 8, any other
                // negative uses 9. It dims as soon as any period, group or search filter is
                // active.
                if (t.z < 0) { bool lit = _pxCat == null || _pxCat == "c" + (t.z == -1 ? 8 : 9); t.goalAlpha = lit && _pxHlP == 0 && _pxHlG == 0 && _pxFound == null ? 1f : 0.18f; t.goalBg = Hex(PxCatHex[t.z == -1 ? 8 : 9], 1f); t.goalEdge = Fade(Color.black, 0.2f); t.goalInk = t.goalSoft = PxInk; if (t.sel) t.sel.enabled = false; PxQueue(t); continue; }
                int z = t.z, i = z - 1;
                Color bg; string txt; bool clear = false;
                switch (key)
                {
                    case "cat": bg = Hex(PxCatHex[TableContent.Cat(z)], 1f); txt = PxNum(TableContent.Mass[i]); break;
                    case "block": bg = Hex(PxBlockHex[TableContent.Block(z)], 1f); txt = "spdf"[TableContent.Block(z)] + "-ব্লক"; break;
                    case "mnm": bg = Hex(PxMetalHex[PxMnm(z)], 1f); txt = PxMetalName[PxMnm(z)].Split(' ')[0]; break;
                    case "state": { int s = PxState(z, _pxT); bg = Hex(PxStateHex[s], 1f); txt = PxStateName[s]; break; }
                    case "conf": bg = Hex(PxCatHex[TableContent.Cat(z)], 1f); txt = TableContent.Bn(string.Join(",", TableContent.Shells(z))); break;
                    // Elements found after the slider year are drawn clear. Year 0 means known
                    // since antiquity. Other years map across 1600–2010 (a span of 410), so 1805
                    // gives 0.5. Earlier years clamp to the first palette colour.
                    case "year": { int y = TableData.Year[i]; clear = y > _pxYr; bg = clear ? PxClear : y == 0 ? Hex("d4a373", 1f) : PxPalColor((y - 1600f) / 410f); txt = y == 0 ? "প্রাচীন" : TableContent.Bn(y); break; }
                    // The 1e-6 floor stops a division by zero when every value is equal; all tiles
                    // then take the first palette colour.
                    default: { float v = PxVal(key, z); bg = float.IsNaN(v) ? Hex("e9ecef", 1f) : PxPalColor((v - mn) / Mathf.Max(1e-6f, mx - mn)); txt = float.IsNaN(v) ? "—" : PxFmt(key, v, z); break; }
                }
                // Above 0.45 luminance the background is light enough for dark ink.
                t.goalBg = bg; Color ink = PxLum(bg) > 0.45f ? PxInk : Color.white;
                t.goalEdge = clear ? Fade(PxMuted, 0.45f) : Fade(Color.black, 0.2f); t.goalInk = clear ? Fade(PxMuted, 0.4f) : ink; t.goalSoft = clear ? Fade(PxMuted, 0.5f) : ink;
                if (t.val) { SetText(t.val, txt); t.val.fontSizeMax = prop || key == "conf" ? 15f : 14f; }
                t.goalAlpha = PxLit(z) ? 1f : 0.18f; if (t.sel) t.sel.enabled = z == _pxSel;
                PxQueue(t);
            }
            // Header images 0–6 are periods 1–7, and the rest are groups, numbered i − 6.
            for (int i = 0; i < _pxHeads.Count; i++) { bool on = i < 7 ? _pxHlP == i + 1 : _pxHlG == i - 6; var img = _pxHeads[i]; if (!img) continue; img.color = on ? PxPink : PxClear; var tmp = img.GetComponentInChildren<TextMeshProUGUI>(); if (tmp) tmp.color = on ? Color.white : i < 7 ? Hex("e03131", 1f) : Hex("1c7ed6", 1f); }
            _pxWave = false; _pxSnap = false;
            // A hovered element takes priority over the selected one in the detail card.
            PxLegend(key, mn, mx); PxStatLine(key, prop); PxDetail(_pxHov > 0 ? _pxHov : _pxSel);
            if (_pxTempV) SetText(_pxTempV, TableContent.Bn(PxFx(PxK2C(_pxT), 0)) + "°C");
            // The slider's ends read as words rather than years.
            if (_pxYearV) SetText(_pxYearV, _pxYr <= 1650 ? "প্রাচীনকাল" : _pxYr >= 2010 ? "আজ" : TableContent.Bn(_pxYr));
        }
        /// <summary>
        /// Outside play mode, or when a snap is requested, the tile jumps straight to its goal
        /// look.
        /// </summary>
        private void PxQueue(PxTile t) { if (_pxSnap || !Application.isPlaying) { PxEaseTile(t, 1f, true); return; } }
        private void PxLegend(string key, float mn, float mx)
        {
            string[] hex = null, name = null; string pfx = "";
            if (key == "cat" || key == "conf") { hex = PxCatHex; name = TableContent.CatName; pfx = "c"; }
            else if (key == "block") { hex = PxBlockHex; name = PxBlockName; pfx = "b"; }
            else if (key == "mnm") { hex = PxMetalHex; name = PxMetalName; pfx = "m"; }
            else if (key == "state") { hex = PxStateHex; name = new string[4]; for (int s = 0; s < 4; s++) { int ss = s; name[s] = PxStateName[s] + " (" + TableContent.Bn(PxCount(z => PxState(z, _pxT) == ss)) + "টি)"; } pfx = "s"; }
            for (int i = 0; i < _pxLeg.Count; i++)
            {
                var r = _pxLeg[i]; if (r == null || !r.go) continue;
                // Rows beyond the current palette are hidden and their key cleared, so they cannot
                // set a filter.
                bool on = hex != null && i < hex.Length;
                if (r.go.activeSelf != on) r.go.SetActive(on);
                if (!on) { r.key = null; continue; }
                // The key, such as "c3", has the same form PxKey produces, so the row highlights
                // when its filter is active.
                r.key = pfx + i; r.sw.color = Hex(hex[i], 1f); SetText(r.label, name[i]); r.bg.color = _pxCat == r.key ? PxPinkSoft : PxClear;
            }
            // The gradient bar appears only for modes without discrete legend rows (year and the
            // measured properties).
            bool isCont = hex == null; if (_pxGrad && _pxGrad.gameObject.activeSelf != isCont) _pxGrad.gameObject.SetActive(isCont);
            if (!isCont) return;
            bool isYear = key == "year";
            if (_pxGradImg) _pxGradImg.sprite = PxGradSprite(isYear);
            if (isYear) { SetText(_pxGradMin, "প্রাচীন"); SetText(_pxGradMid, "১৬০০"); SetText(_pxGradMax, "২০১০"); }
            else { string u = PxUnit(key); string un = u.Length > 0 ? " " + u : ""; SetText(_pxGradMin, "সর্বনিম্ন " + PxFmt(key, mn, 0) + un); SetText(_pxGradMid, ""); SetText(_pxGradMax, "সর্বোচ্চ " + PxFmt(key, mx, 0) + un); }
            if (_pxGradMid) _pxGradMid.gameObject.SetActive(isYear);
            if (_pxUnknown) _pxUnknown.gameObject.SetActive(!isYear);
            if (_pxUnknownSw) _pxUnknownSw.gameObject.SetActive(!isYear);
        }

        private void PxStatLine(string key, bool prop)
        {
            string t;
            if (_pxHlP > 0 || _pxHlG > 0)
            {
                int n = _pxHlP > 0 ? PxCount(z => TableContent.Period(z) == _pxHlP) : PxCount(z => TableContent.Group(z) == _pxHlG);
                t = (_pxHlP > 0 ? "পর্যায় <b>" + TableContent.Bn(_pxHlP) + "</b>: মোট <b>" + TableContent.Bn(n) + "টি</b> মৌল" + (_pxHlP >= 6 ? " (নিচের সারির ১৫টি সহ)" : "") : "গ্রুপ <b>" + TableContent.Bn(_pxHlG) + "</b>: মোট <b>" + TableContent.Bn(n) + "টি</b> মৌল" + (_pxHlG == 3 ? " (ল্যান্থানাইড আর অ্যাক্টিনাইডের ৩০টি সহ)" : "")) + "  <color=#F06AA8><u>✕ মুছে দাও</u></color>";
            }
            else if (key == "year") { int n = PxCount(z => TableData.Year[z - 1] <= _pxYr); t = (_pxYr >= 2010 ? "আজ" : TableContent.Bn(_pxYr) + " সালে") + " জানা মৌল: <b>" + TableContent.Bn(n) + "টি</b>" + (_pxYr == 1869 ? " · মেন্ডেলিফ এগুলো নিয়েই সারণি বানান, ফাঁকা ঘর রেখে" : _pxYr == 1789 ? " · ল্যাভয়সিয়ে জানা পদার্থগুলোকে ধাতু-অধাতুতে ভাগ করেন" : _pxYr == 1913 ? " · মোসলে পারমাণবিক সংখ্যা দিয়ে সাজান" : ""); }
            else if (key == "state") t = TableContent.Bn(PxFx(PxK2C(_pxT), 0)) + "°C (" + TableContent.Bn(PxFx(_pxT, 0)) + " K)-এ: কঠিন <b>" + TableContent.Bn(PxCount(z => PxState(z, _pxT) == 0)) + "</b>, তরল <b>" + TableContent.Bn(PxCount(z => PxState(z, _pxT) == 1)) + "</b>, গ্যাস <b>" + TableContent.Bn(PxCount(z => PxState(z, _pxT) == 2)) + "টি</b>";
            else if (prop) { string u = PxUnit(key); t = "<b>" + PxPropName(key) + "</b>" + (u.Length > 0 ? " (" + u + ")" : "") + ": " + PxTrend(key); }
            else if (key == "conf") t = "প্রতিটি ঘরে শক্তিস্তরে ইলেকট্রন সংখ্যা। একই গ্রুপে শেষ সংখ্যাটা একই থাকে।";
            else t = "পর্যায় বা গ্রুপের নম্বরে ট্যাপ করলে সেই সারি বা কলামের মৌল গোনা হবে।";
            SetText(_pxStat, t);
        }
        private static string PxBookConf(int z)
        {
            // Sorts the configuration terms by their leading shell digit. This reads only one
            // character, so it holds for shells 1–9.
            var order = new List<string>(TableContent.ConfText(z, null).Split(' ')); return string.Join(" ", order.OrderBy(a => a[0] - '0'));
        }
        // The detail card: big element card, fact rows, shell counts, configuration and the Bohr diagram.
        private void PxDetail(int z)
        {
            if (!_pxDetail) return;
            bool on = z > 0;
            if (_pxDetail.gameObject.activeSelf != on) _pxDetail.gameObject.SetActive(on);
            if (!on) return;
            // The pop animation plays only when switching from one element to another, not on the
            // card's first appearance.
            if (z != _pxShown) { if (_pxShown != 0) _pxPop = 1f; _pxShown = z; }
            int i = z - 1, cat = TableContent.Cat(z);
            float mp = PxK2C(TableData.Melt[i]), bp = PxK2C(TableData.Boil[i]);
            int state = PxState(z, 298f);
            bool wt = z == 6 || z == 33; // C and As sublime at 1 atm
            _pxBig.color = Hex(PxCatHex[cat], 1f);
            SetText(_pxBigNum, TableContent.Bn(z)); SetText(_pxBigSym, TableContent.Sym[i]); SetText(_pxBigBn, TableContent.Name[i]); SetText(_pxBigEn, TableData.EnName[i]); SetText(_pxBigMass, PxNum(TableContent.Mass[i]));
            var rows = new List<KeyValuePair<string, string>>();
            void Row(string a, string p) { rows.Add(new KeyValuePair<string, string>(a, p)); }
            Row("শ্রেণি", TableContent.CatName[cat]);
            Row("পর্যায় · গ্রুপ · ব্লক", TableContent.Bn(TableContent.Period(z)) + " · " + (TableContent.FBlock(z) ? "—" : TableContent.Bn(TableContent.Group(z))) + " · " + "spdf"[TableContent.Block(z)]);
            Row("২৫°C-এ", PxStateName[state]);
            // The extra row appears only when the chosen temperature is more than 1 K away from
            // 298.15 K.
            if (Mathf.Abs(_pxT - 298.15f) > 1f) Row(TableContent.Bn(PxFx(PxK2C(_pxT), 0)) + "°C-এ", PxStateName[PxState(z, _pxT)]);
            // For these elements the boil value is shown as the sublimation point.
            if (wt) { Row("ঊর্ধ্বপাতন", TableContent.Bn(PxFx(bp, 0)) + " °C"); }
            else { Row("গলনাঙ্ক", !float.IsNaN(mp) ? TableContent.Bn(PxFx(mp, 0)) + " °C" : z == 2 ? "চাপ ছাড়া কঠিন হয় না" : "—"); Row("স্ফুটনাঙ্ক", !float.IsNaN(bp) ? TableContent.Bn(PxFx(bp, 0)) + " °C" : "—"); }
            // Gases at 25 °C are shown in g/L. Values below 1 get three decimals.
            Row("ঘনত্ব", !float.IsNaN(TableData.Density[i]) ? TableContent.Bn(PxFx(TableData.Density[i], TableData.Density[i] < 1f ? 3 : 2)) + (state == 2 ? " g/L" : " g/cm³") : "—");
            Row("তড়িৎ ঋণাত্মকতা", !float.IsNaN(TableData.Neg[i]) ? TableContent.Bn(PxFx(TableData.Neg[i], 2)) : "—");
            Row("ব্যাসার্ধ", !float.IsNaN(TableData.Radius[i]) ? TableContent.Bn(PxFx(TableData.Radius[i], 0)) + " pm" : "—");
            Row("১ম আয়নিকরণ শক্তি", !float.IsNaN(TableData.Ionize[i]) ? TableContent.Bn(PxFx(TableData.Ionize[i], 0)) + " kJ/mol" : "—");
            // Years before 1600 are marked as approximate.
            int yr = TableData.Year[i]; Row("আবিষ্কার", yr == 0 ? "প্রাচীনকাল থেকে" : yr < 1600 ? "আনুমানিক " + TableContent.Bn(yr) + " সাল" : TableContent.Bn(yr) + " সাল");
            for (int f = 0; f < _pxFactL.Count; f++)
            {
                bool fill = f < rows.Count;
                // Each fact label's parent is its row box. Boxes beyond the number of rows are
                // hidden.
                var box = _pxFactL[f] ? _pxFactL[f].transform.parent.gameObject : null;
                if (box && box.activeSelf != fill) box.SetActive(fill);
                if (!fill) continue;
                SetText(_pxFactL[f], rows[f].Key); SetText(_pxFactV[f], rows[f].Value);
            }
            int[] sh = TableContent.Shells(z);
            SetText(_pxShells, TableContent.Bn(string.Join(", ", sh)));
            SetText(_pxConf, PxBookConf(z));
            PxBohr(z, sh);
        }
        // The Bohr diagram: one tilted ring per shell, scaled so the outermost shell fits, nucleus sized to match, and the electron dots laid out on their orbits.
        private void PxBohr(int z, int[] sh)
        {
            // Rings are spaced 9 units apart for up to 7 shells, and sh must have no more than 7
            // entries. k scales the outer ring plus 5 to 66 units. With 4 shells, maxR = 46 and k
            // ≈ 1.43, so shell 1's ring is about 40 wide.
            float[] baseR = { 14f, 23f, 32f, 41f, 50f, 59f, 68f }; float maxR = baseR[Mathf.Max(0, sh.Length - 1)] + 5f; float k = 66f / maxR;
            for (int r = 0; r < _pxRings.Count; r++)
            {
                var ring = _pxRings[r]; if (!ring) continue;
                bool on = r < sh.Length;
                if (ring.gameObject.activeSelf != on) ring.gameObject.SetActive(on);
                if (on) { float v = baseR[r] * 2f * k; ring.rectTransform.sizeDelta = new Vector2(v, v * PxTilt); }
            }
            // The nucleus follows the scale but is kept between 14 and 26.
            if (_pxNuc) _pxNuc.rectTransform.sizeDelta = Vector2.one * Mathf.Clamp(16f * k, 14f, 26f);
            if (_pxNucZ) { SetText(_pxNucZ, TableContent.Bn(z)); _pxNucZ.fontSize = Mathf.Clamp(8f * k, 7f, 12f); }
            int d = 0;
            for (int s = 0; s < sh.Length; s++)
            {
                // Crowded shells get smaller dots. The clamp on k stops extreme scales from making
                // dots tiny or huge.
                int e = sh[s]; float sz = (e > 18 ? 3.6f : e > 8 ? 4.6f : 6f) * Mathf.Clamp(k, 0.8f, 1.3f);
                Color col = s == sh.Length - 1 ? Hex("ff6b6b", 1f) : Hex("ffd43b", 1f);
                // Outer shells turn more slowly: shell 0 moves at 1.4 and shell 3 at about 0.6.
                float w = 1.4f / (1f + s * 0.45f);
                // d runs across all shells, so the shared dot pool caps the total number of
                // electrons drawn.
                for (int j = 0; j < e && d < _pxDots.Count; j++, d++)
                {
                    var dot = _pxDots[d]; if (!dot) continue;
                    if (!dot.gameObject.activeSelf) dot.gameObject.SetActive(true);
                    // Packs the orbit as (radius, start angle, angular speed), with the shell's
                    // electrons spaced evenly around the ring.
                    _pxDotOrbit[d] = new Vector3(baseR[s] * k, j / (float)e * Mathf.PI * 2f, w);
                    dot.rectTransform.sizeDelta = Vector2.one * sz;
                    dot.color = col;
                }
            }
            // PxSpin reads the drawn-dot count. Leftover pool dots are hidden.
            _pxDotCount = d; for (; d < _pxDots.Count; d++) if (_pxDots[d] && _pxDots[d].gameObject.activeSelf) _pxDots[d].gameObject.SetActive(false);
            // A zero step places the dots at once without advancing the spin.
            PxSpin(0f);
        }
        // Advances the spin and places each dot on its ellipse, moving it between the back and front planes by depth and scaling/fading it as a depth cue.
        private void PxSpin(float dt)
        {
            if (!_pxPlaneBack || !_pxPlaneFront) return;
            _pxSpin += dt * atomSpin;
            for (int j = 0; j < _pxDotCount && j < _pxDots.Count; j++)
            {
                var dot = _pxDots[j]; if (!dot) continue;
                var o = _pxDotOrbit[j]; float a = o.y + _pxSpin * o.z, cs = Mathf.Sin(a);
                // A negative sine puts the dot on the front plane, so it draws over the rings and
                // nucleus.
                var owner = cs < 0f ? _pxPlaneFront : _pxPlaneBack;
                var rt = dot.rectTransform;
                // Reparent only on a change. Passing false keeps the local layout values.
                if (rt.parent != owner) rt.SetParent(owner, false);
                rt.anchoredPosition = new Vector2(Mathf.Cos(a) * o.x, cs * o.x * PxTilt);
                // Depth runs from −1 to 1, so scale runs 0.78–1.22 and alpha 0.6–1.0.
                float depth = -cs; rt.localScale = Vector3.one * (1f + 0.22f * depth);
                var c = dot.color; c.a = 0.6f + 0.4f * (depth * 0.5f + 0.5f); dot.color = c;
            }
        }

        private Mesh TileMesh => Persist("mesh_element_tile", () => RoundBox(0.9f, 0.9f, 0.16f, 0.07f));
        private Material TileMat => Lit("element_tile", Color.white, 0.3f, 0f, Color.black);
        private Material Slate => LitTex("slate_board_chalk", Hex("2a2f37", 1f), 0.18f, SlateTex, new Vector2(2f, 1f));
        private Material Alu => Lit("brushed_alu", Hex("aab2bd", 1f), 0.55f, 0.9f, Color.black);
        private void ClearTileRefs() { }

        private static Color CatColor(int z) { return Hex(TableContent.CatHex[TableContent.Cat(z)], 1f); }
        private Tile MakeTile(Transform parent, string nm, int z, Vector3 pos, Color c, int detail, float scale = 1f)
        {
            Tile t = new Tile { z = z, col = c, root = Node(nm, parent, false).transform, home = pos, at = pos };
            t.root.localPosition = pos; t.root.localScale = Vector3.one * scale;
            t.body = Solid(t.root, "Body", TileMesh, TileMat, Vector3.zero, Vector3.one, Quaternion.identity, false);
            string s = z > 0 ? TableContent.Sym[z - 1] : "?";
            // Symbols longer than two characters use a smaller font so they fit the tile.
            t.sym = Flat(Label(t.root, s, TileInk, s.Length > 2 ? 3.1f : 3.9f, "Symbol", false)); t.sym.fontStyle = FontStyles.Bold;
            // detail 0 shows the symbol and number, 1 adds the mass, and 2 adds the name. Each
            // level moves the symbol up to make room.
            t.sym.transform.localPosition = new Vector3(0f, detail == 2 ? 0.07f : detail == 1 ? 0.04f : -0.04f, -0.095f);
            t.num = Flat(Label(t.root, z > 0 ? TableContent.Bn(z) : "", TileInk, 1.75f, "Number", false)); t.num.transform.localPosition = new Vector3(detail == 2 ? -0.24f : 0f, 0.3f, -0.095f);
            if (detail >= 1) { t.mass = Flat(Label(t.root, z > 0 ? TableContent.B1(TableContent.Mass[z - 1]) : "", TileInk, 1.45f, "Mass", false)); t.mass.transform.localPosition = detail == 2 ? new Vector3(0.22f, 0.3f, -0.095f) : new Vector3(0f, -0.29f, -0.095f); }
            if (detail == 2) { t.name = Flat(Label(t.root, z > 0 ? TableContent.Name[z - 1] : "", TileInk, 1.3f, "Name", false)); t.name.transform.localPosition = new Vector3(0f, -0.29f, -0.095f); }
            TileLook(t, c, false);
            return t;
        }
        private void TileLook(Tile t, Color c, bool dim = false)
        {
            if (t == null || !t.body) return;
            t.col = c; t.dim = dim;
            TintColor(t.body, dim ? TileDim : c);
            Color ink = dim ? TileDimInk : TileInk;
            // Colours are written only when they change, which avoids needless text updates.
            if (t.sym && t.sym.color != ink) t.sym.color = ink;
            if (t.num && t.num.color != ink) t.num.color = ink;
            if (t.mass && t.mass.color != ink) t.mass.color = ink;
            if (t.name && t.name.color != ink) t.name.color = ink;
        }
    }
}
