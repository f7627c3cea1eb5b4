/*
 * Solves and displays a resistor lab circuit held in _net, which is a series chain of elements
 * where each element is either a single resistor key or a parallel group of branches. Refresh
 * always runs Analyze first and then rebuilds the question, given data and TeX steps, so every
 * text method reads the _els, _info, _i, _req and _pots values Analyze just wrote. Editing actions
 * change _net or _v and then call StructChanged or Changed. Playback begins at StartPlay. PlayP
 * turns elapsed time into progress, SimState turns progress into switch and stage values, and
 * FinishPlay locks the final stage and shows the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorsaTra._SSC.Scripts.Physics.Chapter10.New;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class ResistorLab : MonoBehaviour
    {
        /// <summary>
        /// Smoothstep clamped to [0,1], computed as 3x² − 2x³. For example, x = 0.5 gives 0.5 and x
        /// = 0.25 gives 0.15625.
        /// </summary>
        private static float Smooth(float x) { if (x <= 0) return 0; if (x >= 1) return 1; return x * x * (3 - 2 * x); }
        /// <summary>
        /// Progress is the fraction of a 9-second run elapsed since _playStart, clamped to 0..1.
        /// When not playing it reports 1, the finished state.
        /// </summary>
        private float PlayP() { return _playing ? Mathf.Clamp01((Time.time - _playStart) / 9f) : 1f; }
        /// <summary>
        /// Maps progress to a stage value from 0 to 2. When HasP is true, stage 0→1 eases over
        /// 0.35–0.62 and stage 1→2 over 0.62–0.88; for example, p = 0.485 gives (0.135/0.27) = 0.5,
        /// which yields stage 0.5. Otherwise a single ease over 0.45–0.85 is scaled to 2, so p =
        /// 0.65 gives 2 × 0.5 = 1.
        /// </summary>
        private float AnimStage(float p)
        {
            if (HasP())
            {
                if (p < 0.35f) return 0;
                if (p < 0.62f) return Smooth((p - 0.35f) / 0.27f);
                if (p < 0.88f) return 1 + Smooth((p - 0.62f) / 0.26f);
                return 2;
            }
            if (p < 0.45f) return 0;
            if (p < 0.85f) return 2 * Smooth((p - 0.45f) / 0.4f);
            return 2;
        }
        private Sim SimState()
        {
            float p = PlayP();
            // The ohmmeter case is always closed. Otherwise the value is 0 while _sw is false;
            // during playback it eases closed over the first 12% of progress, so p = 0.06 gives
            // 0.5.
            float sw = _cur.ohm ? 1f : (_sw ? (_playing ? Smooth(p / 0.12f) : 1f) : 0f);
            float sRaw = _playing ? AnimStage(p) : _stageS;
            float s1, s2;
            // With HasP, s1 takes the first unit of the stage and s2 the second, so a stage of 1.4
            // gives s1 = 1 and s2 = 0.4. Otherwise s1 stays 1 and s2 is half the stage.
            if (HasP()) { s1 = Mathf.Clamp01(sRaw); s2 = Mathf.Clamp01(sRaw - 1f); }
            else { s1 = 1f; s2 = Mathf.Clamp01(sRaw / 2f); }
            if (_cur.house && _playing) { s1 = 0f; s2 = 0f; }
            // The fuse trips once: the _fuseOk check lets this branch run only on the transition,
            // when the switch is nearly closed and current exceeds F. Refresh then rebuilds the
            // texts for the blown state.
            if (_cur.fuse && sw > 0.95f && _i > Val("F") && _fuseOk) { _fuseOk = false; Refresh(); }
            bool on = sw > 0.95f && (!_cur.fuse || _fuseOk);
            return new Sim { p = p, sw = sw, s1 = s1, s2 = s2, on = on, I = on ? _i : 0 };
        }
        private void StartPlay()
        {
            // A pending _swap is cleared with a Refresh before playback starts, so the run begins
            // from freshly analysed values.
            if (_swap) { _swap = false; Refresh(); }
            // Zeroing the stage fields lets AnimStage drive the stage from 0 during the run.
            _playing = true; _playStart = Time.time; _stageStep = 0; _stageS = 0; ClosePop(); HideResultInstant();
        }
        private void FinishPlay()
        {
            // The final stage is fixed at 2 before Refresh, so the static display matches the end
            // of the animation.
            _playing = false; _stageStep = 2; _stageS = 2f; Refresh();
            ResultPanelText.Show(resultPanel, resultLabel, AnswerTitle(), AnswerValue());
            PopResult();
        }
        /// <summary>
        /// Captions switch at the same progress thresholds that SimState and AnimStage use: 0.12
        /// for the switch, then 0.35/0.62/0.88 with HasP or 0.45/0.85 without it.
        /// </summary>
        private string PhaseText(float p)
        {
            if (_cur.house) return "সমান্তরালে প্রতিটি যন্ত্র পুরো বিভব পায়";
            if (HasP())
            {
                if (p < 0.12f) return "সুইচ অন: বর্তনী সম্পূর্ণ";
                if (p < 0.35f) return "সংযোগ বিন্দুতে প্রবাহ ভাগ হচ্ছে: কম রোধের পথে বেশি";
                if (p < 0.62f) return "ধাপ ১: সমান্তরাল অংশটা বাইরে থেকে একটি Rₚ রোধের মতো";
                if (p < 0.88f) return "ধাপ ২: ব্যাটারির কাছে পুরো অংশটা একটি রোধ R";
                return _cur.ohm ? "ওহমমিটার দেখায় তুল্য রোধ" : "I = E/R";
            }
            if (p < 0.12f) return "সুইচ অন: সব রোধে একই প্রবাহ";
            if (p < 0.45f) return "প্রতিটি রোধে বিভব পতন V = IR";
            if (p < 0.85f) return "ব্যাটারির কাছে পুরো অংশটা একটি রোধ R = সব রোধের যোগফল";
            return "I = E/R";
        }
        /// <summary>
        /// Returns the index of the element holding the key, or -1 if no element holds it. For a
        /// plain resistor, branch and pos stay -1; inside a parallel group they give the branch
        /// index and the position within that branch.
        /// </summary>
        private int FindEl(string key, out int branch, out int pos)
        {
            branch = pos = -1;
            for (int bIdx = 0; bIdx < _net.Count; bIdx++)
            {
                Elem el = _net[bIdx];
                if (el.r == key) return bIdx;
                if (el.p != null)
                    for (int p = 0; p < el.p.Count; p++)
                    {
                        int idx = el.p[p].IndexOf(key);
                        if (idx >= 0) { branch = p; pos = idx; return bIdx; }
                    }
            }
            return -1;
        }

        // ------------------------------------------------------------------ actions
        private static string SubDigit(int n) { return string.Concat(n.ToString(Inv).Select(c => "₀₁₂₃₄₅₆₇₈₉"[c - '0'])); }
        /// <summary>
        /// The internal key is "x" plus a counter. The display name uses the first free subscript
        /// starting at the resistor count + 1; for example, with three resistors it tries R₄, and
        /// if R₄ is taken it tries R₅. The new resistance copies baseKey's value, or 10 if baseKey
        /// has none.
        /// </summary>
        private string NewKey(string baseKey)
        {
            _extra++;
            string k = "x" + _extra;
            string all = string.Join(",", KeysAll().Select(NameOf));
            int n = KeysAll().Count + 1;
            while (all.Contains("R" + SubDigit(n))) n++;
            _names[k] = "R" + SubDigit(n);
            _v[k] = _v.TryGetValue(baseKey, out double b) ? b : 10;
            return k;
        }
        /// <summary>
        /// A plain resistor can always become a group. Inside a group, adding is allowed only while
        /// there are fewer than 4 branches and the key's branch holds that single resistor.
        /// </summary>
        private bool CanAdd(string key) { int b, p; int bi = FindEl(key, out b, out p); if (bi < 0) return false; Elem e = _net[bi]; return e.r != null || (e.p.Count < 4 && e.p[b].Count == 1); }
        /// <summary>
        /// A group member is always removable, while a plain resistor is removable only if it is
        /// not the chain's only element.
        /// </summary>
        private bool CanRemove(string key) { int b, p; int bi = FindEl(key, out b, out p); return bi >= 0 && (_net[bi].r == null || _net.Count > 1); }
        private void AddParallel(string key)
        {
            int bi = FindEl(key, out _, out _); if (bi < 0) return;
            string k = NewKey(key); Elem el = _net[bi];
            // A plain resistor becomes a two-branch group holding the original key and the new
            // key. An existing group gains a new branch only while it has fewer than 4.
            if (el.r != null) _net[bi] = new Elem { p = new List<List<string>> { new List<string> { key }, new List<string> { k } } };
            else if (el.p.Count < 4) el.p.Add(new List<string> { k });
            ClosePop(); StructChanged();
        }
        private void RemoveRes(string key)
        {
            int bi = FindEl(key, out int branch, out int pos); if (bi < 0) return;
            Elem el = _net[bi];
            if (el.r != null) { if (_net.Count <= 1) return; _net.RemoveAt(bi); }
            else
            {
                List<string> br = el.p[branch];
                // A branch with several resistors loses just this one and stays in place.
                if (br.Count > 1) br.RemoveAt(pos);
                else
                {
                    // Removing a whole branch shifts the mid entries of later branches down by one
                    // and drops the entry for the removed branch; for example, {0:a, 2:b} without
                    // branch 1 becomes {0:a, 1:b}.
                    el.p.RemoveAt(branch);
                    var mid2 = new Dictionary<int, string>();
                    if (el.mid != null) foreach (var kv in el.mid)
                    {
                        if (kv.Key < branch) mid2[kv.Key] = kv.Value;
                        else if (kv.Key > branch) mid2[kv.Key - 1] = kv.Value;
                    }
                    el.mid = mid2;
                }
                // A group left with one branch of one resistor collapses back into a plain series
                // element. A lone branch with several resistors stays a group.
                if (el.p.Count == 1 && el.p[0].Count == 1) _net[bi] = new Elem { r = el.p[0][0] };
            }
            _v.Remove(key); ClosePop(); StructChanged();
        }
        /// <summary>
        /// Stores 1 in the key's on_ entry when OffK is true for it, and 0 otherwise.
        /// </summary>
        private void ToggleApp(string k) { _v["on_" + k] = OffK(k) ? 1 : 0; ClosePop(); Changed(); }
        private void SetHouseSeries(bool series)
        {
            _hser = series;
            // Series mode turns every key into its own chain element through R. Parallel mode
            // rebuilds from clones of the case's net, so later edits leave _cur.net untouched.
            _net = series ? KeysAll().Select(R).ToList() : _cur.net.Select(e => e.Clone()).ToList();
            ClosePop(); StructChanged();
        }

        // ------------------------------------------------------------------ circuit solver
        private void Analyze()
        {
            // Resistances are found first: an off resistor counts as infinite, and a group is
            // 1/Σ(1/R) over its live branches. For example, branches of 6 Ω and 3 Ω give g = 0.5
            // and R = 2 Ω; a group with every branch off is infinite.
            _els.Clear(); _info.Clear();
            foreach (Elem el in _net)
            {
                if (el.r != null)
                {
                    bool off = OffK(el.r);
                    _els.Add(new ElRes { key = el.r, R = off ? double.PositiveInfinity : Val(el.r), off = off });
                    continue;
                }
                List<Branch> br = el.p.Select(b => new Branch { keys = b, R = b.Sum(Val), off = b.Any(OffK) }).ToList();
                double g = 0; int live = 0;
                foreach (Branch b in br) if (!b.off) { live++; g += 1 / b.R; }
                _els.Add(new ElRes { par = true, br = br, R = live > 0 ? 1 / g : double.PositiveInfinity, mid = el.mid });
            }
            // The chain resistance is the series sum, and the ohmmeter case uses a 1 V source. For
            // example, 12 V over 2 Ω + 4 Ω gives 2 A; an infinite or zero total gives 0 A.
            _req = _els.Sum(e => e.R); _vs = _cur.ohm ? 1 : Val("V");
            _i = !double.IsInfinity(_req) && _req > 0 ? _vs / _req : 0;
            bool deadN = false;
            foreach (ElRes el in _els)
            {
                el.I = _i;
                if (!double.IsInfinity(el.R)) el.V = _i * el.R;
                else { el.V = deadN ? 0 : _vs; deadN = true; }
                if (!el.par) { _info[el.key] = new KeyInfo { I = _i, V = el.off ? 0 : el.V, off = el.off }; continue; }
                foreach (Branch b in el.br)
                {
                    // Each branch carries the group voltage divided by the branch resistance. For
                    // example, 6 V across 6 Ω and 3 Ω branches gives 1 A and 2 A, with shares of
                    // 1/3 and 2/3.
                    b.I = (b.off || double.IsInfinity(el.R)) ? 0 : el.V / b.R;
                    b.share = _i > 0 ? b.I / _i : 0;
                    foreach (string key in b.keys) _info[key] = new KeyInfo { I = b.I, V = b.off ? 0 : b.I * Val(key), off = b.off };
                }
            }
            // The dangling resistor gets a default entry, so it reports no current and no voltage.
            if (_cur.dangling != null) _info[_cur.dangling] = default;
            // Node potentials start at the source voltage and drop across each element in turn,
            // giving _els.Count + 1 nodes; for example, 12 V with drops of 4 V and 8 V gives 12, 8
            // and 0. Residues below 1e-9 are snapped to 0.
            _pots.Clear(); _pots.Add(_vs);
            for (int i = 0; i < _els.Count; i++)
            {
                double q = _pots[i] - _els[i].V;
                _pots.Add(Math.Abs(q) < 1e-9 ? 0 : q);
            }
            // The probes are ordered and clamped to the node range. _rp sums the elements lying
            // between the two nodes, and _vp is the potential difference across them.
            _p1 = Mathf.Clamp(Mathf.Min(_probeA, _probeB), 0, _els.Count);
            _p2 = Mathf.Clamp(Mathf.Max(_probeA, _probeB), 0, _els.Count);
            _rp = 0; for (int i = _p1; i < _p2; i++) _rp += _els[i].R;
            _vp = _pots[_p1] - _pots[_p2];
        }

        // ------------------------------------------------------------------ display
        private static string Bn(string s) { return string.Concat(s.Select(c => c >= '0' && c <= '9' ? "০১২৩৪৫৬৭৮৯"[c - '0'] : c)); }
        /// <summary>
        /// NaN prints "-", infinity "∞" and near-zero values "0". Exponents from -2 to 4 round to
        /// 3−e decimals, so 12.3456 becomes "12.35". Other values use mantissa form, renormalised
        /// when the mantissa rounds to 10; for example, 9.999e6 becomes "1 ×
        /// 10&lt;sup&gt;7&lt;/sup&gt;".
        /// </summary>
        private static string N(double v)
        {
            if (double.IsNaN(v)) return "-";
            if (double.IsInfinity(v)) return "∞";
            if (Math.Abs(v) < 1e-300) return "0";
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 4) return Math.Round(v, Math.Max(0, 3 - e)).ToString("0.#####", Inv);
            double m = v / Math.Pow(10, e);
            if (Math.Abs(Math.Round(m, 2)) >= 10) { e += 1; m = v / Math.Pow(10, e); }
            return m.ToString("0.##", Inv) + " × 10<sup>" + e + "</sup>";
        }
        /// <summary>
        /// Uses the same rounding rules as N but produces TeX output for the equation view.
        /// </summary>
        private static string T(double v)
        {
            if (double.IsNaN(v)) return "-";
            if (double.IsInfinity(v)) return "\\infty";
            if (Math.Abs(v) < 1e-300) return "0";
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 4) return Math.Round(v, Math.Max(0, 3 - e)).ToString("0.#####", Inv);
            double m = v / Math.Pow(10, e);
            if (Math.Abs(Math.Round(m, 2)) >= 10) { e += 1; m = v / Math.Pow(10, e); }
            return m.ToString("0.##", Inv) + " \\times 10^{" + e + "}";
        }
        private static string Var(string hex, double v) { return "\\color{" + hex + "}{" + T(v) + "}"; }
        /// <summary>
        /// Returns 1 when both inputs are 0, so callers never divide by zero.
        /// </summary>
        private static long Gcd(long a, long b) { a = Math.Abs(a); b = Math.Abs(b); while (b != 0) { long t = a % b; a = b; b = t; } return a != 0 ? a : 1; }
        /// <summary>
        /// Adds reciprocals as an exact reduced fraction, using num/den + 1/n = (num·n +
        /// den)/(den·n). For example, 6 then 3 gives 1/6, then 9/18, which reduces to 1/2. It fails
        /// on a non-integer, non-positive or over-5000 resistance, which sends the caller to its
        /// decimal path.
        /// </summary>
        private static bool PFrac(IEnumerable<double> rs, out long num, out long den)
        {
            num = 0; den = 1;
            foreach (double r in rs)
            {
                if (Math.Abs(r - Math.Round(r)) > 1e-9 || r > 5000 || r <= 0) return false;
                long n = (long)Math.Round(r); num = num * n + den; den *= n;
                long g = Gcd(num, den); num /= g; den /= g;
            }
            return true;
        }
        /// <summary>
        /// Converts &lt;sub&gt; tags and runs of Unicode subscript digits into TeX subscripts, so
        /// "R₁₂" becomes "R_{12}". IndexOf yields each digit's value because the subscript string
        /// is in digit order.
        /// </summary>
        private static string TexName(string name)
        {
            var s = name.Replace("<sub>", "_{").Replace("</sub>", "}");
            string o = ""; int i = 0;
            while (i < s.Length)
            {
                if ("₀₁₂₃₄₅₆₇₈₉".IndexOf(s[i]) >= 0)
                {
                    string d = ""; while (i < s.Length && "₀₁₂₃₄₅₆₇₈₉".IndexOf(s[i]) >= 0) { d += "₀₁₂₃₄₅₆₇₈₉".IndexOf(s[i]); i++; }
                    o += "_{" + d + "}";
                }
                else { o += s[i]; i++; }
            }
            return o;
        }
        /// <summary>
        /// The question text is chosen by case id, and any unlisted id falls through to the
        /// household appliance question.
        /// </summary>
        private string Question()
        {
            string src = string.IsNullOrEmpty(_cur.src) ? "" : " [" + _cur.src + "]";
            switch (_cur.id)
            {
                case "20": return "চিত্রে " + string.Join(", ", KeysAll().Select(k => N(Val(k)) + "Ω")) + " রোধ শ্রেণীতে " + N(Val("V")) + " V ব্যাটারির সাথে যুক্ত। বর্তনীর " + ProbeName + " এর মধ্যে বিভব পার্থক্য নির্ণয় কর।" + src;
                case "21": return "চিত্রের ত্রিভুজের AC বাহুতে " + N(Val("ac")) + " Ω, BC বাহুতে " + N(Val("bc")) + " Ω এবং AB বাহুতে " + N(Val("ab")) + " Ω রোধ আছে। A ও B এর মধ্যকার তুল্য রোধ নির্ণয় কর।" + src;
                case "22": return "চিত্রে " + N(Val("V")) + " V ব্যাটারির সাথে AB বাহুতে " + N(Val("ab")) + " Ω ও BC বাহুতে " + N(Val("bc")) + " Ω রোধ শ্রেণীতে যুক্ত, D বিন্দু ভূমিতে সংযুক্ত। " + ProbeName + " বিন্দুর বিভব পার্থক্য নির্ণয় কর।" + src;
                case "23": return "চিত্রে R₁ = " + N(Val("r1")) + " Ω, R₂ = " + N(Val("r2")) + " Ω, R₃ = " + N(Val("r3")) + " Ω, R₄ = " + N(Val("r4")) + " Ω ও R₅ = " + N(Val("r5")) + " Ω রোধ এবং " + N(Val("V")) + " V ব্যাটারি আছে। R₅ এর এক প্রান্ত খোলা। বর্তনীর তুল্যরোধ নির্ণয় কর।" + src;
                case "24": return "চিত্রে " + N(Val("r1")) + " Ω রোধের সাথে শ্রেণীতে " + PList() + " রোধ সমান্তরালে যুক্ত, ব্যাটারি " + N(Val("V")) + " Volt। বর্তনীর তুল্যরোধ নির্ণয় কর।" + src;
                case "25": return "চিত্রে " + PList() + " রোধ সমান্তরালে " + N(Val("V")) + " V উৎসের সাথে যুক্ত। প্রদত্ত বর্তনীর তড়িৎ প্রবাহ নির্ণয় কর।" + src;
                case "26": return "চিত্রে " + N(Val("r1")) + " Ω রোধের সাথে শ্রেণীতে " + PList() + " রোধ সমান্তরালে যুক্ত। ব্যাটারি " + N(Val("V")) + " V, ফিউজ " + N(Val("F")) + " A। বর্তনীটির তুল্যরোধ নির্ণয় কর।" + src;
                case "27": return "চিত্রে " + PList() + " রোধ সমান্তরালে এবং তার সাথে " + N(Val("r3")) + " Ω রোধ শ্রেণীতে যুক্ত, V = " + N(Val("V")) + " Volt। বর্তনীর তুল্য রোধ নির্ণয় কর।" + src;
                case "28": return "চিত্রে " + PList() + " রোধ সমান্তরালে " + N(Val("V")) + " V ব্যাটারি ও একটি ফিউজের সাথে যুক্ত। বর্তনীর তুল্যরোধ কত?" + src;
                default: return "বাসার সব যন্ত্র " + N(Val("V")) + " V লাইনের সাথে সমান্তরালে যুক্ত থাকে। যন্ত্রে ক্লিক করে চালু/বন্ধ করো। কোন কোন যন্ত্র একসাথে চালালে " + N(Val("F")) + " A সার্কিট ব্রেকার (MCB) পড়ে যাবে? আর যন্ত্রগুলো শ্রেণীতে জুড়লে কী হতো?";
            }
        }
        /// <summary>
        /// Lists the branches of the first parallel group, joining the resistors within a branch
        /// with "+".
        /// </summary>
        private string PList()
        {
            ElRes el = _els.FirstOrDefault(e => e.par);
            return el == null ? "" : string.Join(", ", el.br.Select(b => string.Join(" + ", b.keys.Select(k => N(Val(k)) + "Ω"))));
        }
        private string ProbeName { get { return NodeName(_p1) + " ও " + NodeName(_p2); } }
        /// <summary>
        /// Notes are checked in priority order: house, fuse, dangling, ground, ohmmeter. The house
        /// note appears only in parallel mode when the total current exceeds F.
        /// </summary>
        private string Note()
        {
            if (_cur.house)
            {
                if (_hser || !(_i > Val("F"))) return "";
                return "মোট প্রবাহ " + N(_i) + " A, MCB এর সীমা " + N(Val("F")) + " A এর বেশি। তাই MCB পড়ে গেছে! কিছু যন্ত্র বন্ধ করে MCB তে ক্লিক করো।";
            }
            if (_cur.fuse && _i > Val("F")) return "সাবধান: মূল প্রবাহ " + N(_i) + " A, ফিউজের সীমা " + N(Val("F")) + " A। তাই ফিউজ গলে যাবে (ফিউজে ক্লিক করে নতুন লাগাও)।";
            if (_cur.dangling != null) return NameOf(_cur.dangling) + " এর এক প্রান্ত খোলা, তাই এতে প্রবাহ নেই; তুল্য রোধে এটি ধরা হয় না।";
            if (_cur.ground) return "D ভূমিতে, তাই V<sub>D</sub> = 0। " + string.Join(", ", _pots.Select((p, i) => "V<sub>" + NodeName(i) + "</sub> = " + N(p) + " V"));
            if (_cur.ohm) return "ওহমমিটার নিজের ছোট ব্যাটারি দিয়ে A ও B এর মধ্যকার তুল্য রোধ মাপে।";
            return "";
        }
        private string Given()
        {
            var L = new List<string> { "এখানে," };
            if (_cur.house)
            {
                foreach (string k in KeysAll()) L.Add(NameOf(k) + ", R = " + N(Val(k)) + " Ω (" + (OffK(k) ? "বন্ধ" : "চালু") + ")");
                L.Add("লাইনের বিভব = " + N(Val("V")) + " V");
                L.Add("MCB এর সীমা = " + N(Val("F")) + " A");
                L.Add("মোট প্রবাহ, I = ?");
            }
            else
            {
                foreach (string k in KeysAll()) L.Add(NameOf(k) + " = " + N(Val(k)) + " Ω" + (k == _cur.dangling ? " (খোলা)" : ""));
                if (!_cur.ohm) L.Add("তড়িচ্চালক শক্তি, E = " + N(Val("V")) + " V");
                if (_cur.fuse) L.Add("ফিউজের সীমা = " + N(Val("F")) + " A");
                // The unknown shown is I, the voltage between the probe nodes, or otherwise the
                // equivalent resistance.
                L.Add(_cur.ask == "I" ? "তড়িৎ প্রবাহ, I = ?" : _cur.ask == "V" ? "V<sub>" + NodeName(_p1) + NodeName(_p2) + "</sub> = ?" : "তুল্য রোধ, R = ?");
            }
            string note = Note();
            if (note != "") L.Add(note);
            return string.Join("\n", L);
        }
        /// <summary>
        /// Groups are numbered with their element index + 1 when there are several, so groups at
        /// elements 0 and 2 become R_{p1} and R_{p3}.
        /// </summary>
        private string ElTex(ElRes e, int i, bool multiP)
        {
            return e.par ? "R_{p" + (multiP ? (i + 1).ToString(Inv) : "") + "}" : TexName(NameOf(e.key));
        }
        /// <summary>
        /// For each group the steps list the sum of each multi-resistor branch, the reciprocal sum
        /// over live branches, an exact fraction when PFrac succeeds (or a decimal otherwise), and
        /// the group value; they then give the series total, I = E/R, and the probe voltage.
        /// </summary>
        private string StepsTex()
        {
            if (_cur.house) return HouseTex2();
            var L = new List<string>();
            bool multiP = _els.Count(e => e.par) > 1;
            int pIdx = 0;
            for (int i = 0; i < _els.Count; i++)
            {
                ElRes e = _els[i];
                if (!e.par) continue;
                pIdx++;
                string name = ElTex(e, i, multiP);
                foreach (Branch b in e.br)
                    if (b.keys.Count > 1)
                        L.Add(string.Join(" + ", b.keys.Select(k => TexName(NameOf(k)))) + " = " + string.Join(" + ", b.keys.Select(k => Var(ColB, Val(k)))) + " = " + T(b.R) + "\\ \\Omega");
                List<Branch> live = e.br.Where(b => !b.off).ToList();
                L.Add("\\frac{1}{" + name + "} = " + string.Join(" + ", live.Select(b => "\\frac{1}{" + Var(ColA, b.R) + "}")));
                if (PFrac(live.Select(b => b.R), out long num, out long den))
                {
                    L.Add("\\text{or, }\\frac{1}{" + name + "} = \\frac{" + num + "}{" + den + "}");
                    // When the numerator is 1, the resistance equals the denominator and is
                    // printed directly without a second fraction.
                    L.Add("\\therefore " + name + " = " + (num == 1 ? den.ToString(Inv) : "\\frac{" + den + "}{" + num + "} = " + T(e.R)) + "\\ \\Omega");
                }
                else { L.Add("\\text{or, }\\frac{1}{" + name + "} = " + T(1 / e.R)); L.Add("\\therefore " + name + " = " + T(e.R) + "\\ \\Omega"); }
            }
            if (_els.Count > 1)
            {
                string lhs = string.Join(" + ", _els.Select((e, i) => e.par ? ElTex(e, i, multiP) : Var(ColA, e.R)));
                string rhs = pIdx > 0 ? " = " + string.Join(" + ", _els.Select(e => T(e.R))) : "";
                L.Add("R = " + lhs + rhs + " = " + T(_req) + "\\ \\Omega");
            }
            string ends = NodeName(_p1) + NodeName(_p2);
            // The current line is skipped only for an ohmmeter case that asks for resistance.
            if (_cur.ask == "I" || _cur.ask == "V" || !_cur.ohm)
                L.Add("I = \\frac{E}{R} = \\frac{" + Var(ColC, Val("V")) + "}{" + T(_req) + "} = " + T(_i) + "\\ \\text{A}");
            if (_cur.ask == "V")
            {
                // Node i lies before element i, so the probe span covers elements _p1 through _p2
                // − 1.
                List<ElRes> span = _els.Skip(_p1).Take(_p2 - _p1).ToList();
                string spanTex = span.Count > 1 ? "(" + string.Join(" + ", span.Select(e => T(e.R))) + ")" : T(_rp);
                L.Add("V_{" + ends + "} = IR_{" + ends + "} = " + T(_i) + " \\times " + spanTex + " = " + T(_vp) + "\\ \\text{V}");
            }
            return string.Join(" \\\\ ", L.Select(l => "\\quad " + l));
        }

        private void Refresh()
        {
            // Analyze must run first because every text below reads its results. Labels that are
            // not assigned are skipped.
            Analyze();
            if (exampleLabel) exampleLabel.text = MultiLangText.Process(Question());
            if (panelInfoTxt) panelInfoTxt.text = MultiLangText.Process(Given());
            if (eq1ExplanationTxt) eq1ExplanationTxt.text = StepsTex();
            if (eq1ResultTxt) eq1ResultTxt.text = ResultTex();
        }
    }
}
