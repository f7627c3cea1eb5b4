using System;
using System.Collections.Generic;
using System.Linq;
using TorsaTra._SSC.Scripts.Physics.Chapter10.New;
using TorsaTra._SSC.Scripts.Physics.Chapter11.New;
using TorsaTra._SSC.Scripts.Physics.StaticElectricity;
using TMPro;
using Utilities.TextRenderSystem;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class ResistivityLab : MonoBehaviour
    {
        /// <summary>
        /// Recomputes every derived field for the current mode from the current values. The text
        /// builders only read these fields, so Solve must run before them, as Refresh does.
        /// </summary>
        void Solve()
        {
            switch (_cur.mode)
            {
                // Works back from resistance to wire length. Example: rmm = 0.1 gives r = 1e-4 m
                // and A ≈ 3.1416e-8 m²; with R = 100 Ω and ρ = 1e-6 Ω·m, L = A·R/ρ ≈ 3.1416 m.
                case "findL":
                {
                    Mat m = MatOf(_mat);
                    double r = Val("rmm") * 0.001;
                    _area = PI * r * r;
                    _len = _area * Val("R") / m.rho;
                    break;
                }
                // When "vol" is positive, the area factor is 1/k, so the volume stays the same;
                // otherwise the "af" slider sets it. Example: R1 = 4, k = 2, af = 0.5 gives R2 =
                // 4·2/0.5 = 16 Ω, and the currents go from 12/14 ≈ 0.857 A to 12/26 ≈ 0.462 A.
                case "stretch":
                    _af = Val("vol") > 0 ? 1.0 / Val("k") : Val("af");
                    _r2 = Val("R1") * Val("k") / _af;
                    _ib = 12.0 / (Val("R1") + 10.0);
                    _ia = 12.0 / (_r2 + 10.0);
                    break;
                case "compare":
                {
                    // The areas are entered as multiples of 1e-4 mm² and 1e-3 mm², and 1 mm² =
                    // 1e-6 m². The factors here therefore match the 1e-10 and 1e-9 used in
                    // StepsTex.
                    double a1 = Val("A1") * 1e-4 * 1e-6, a2 = Val("A2") * 1e-3 * 1e-6;
                    _rho1 = Val("R1") * a1 / Val("L1");
                    _rho2 = Val("R2") * a2 / Val("L2");
                    _sig1 = 1.0 / _rho1;
                    _sig2 = 1.0 / _rho2;
                    _m1 = Nearest(_rho1);
                    _m2 = Nearest(_rho2);
                    break;
                }
                // Uses the diameter, not the radius, so the area is πd²/4. The resistance is then
                // corrected for temperature from a 20° reference.
                case "explore":
                {
                    Mat m = MatOf(_mat);
                    double r = Val("dmm") * 0.001;
                    _area = PI * r * r / 4;
                    _r0 = m.rho * Val("L") / _area;
                    _rf = _r0 * (1 + m.al * (Val("T") - 20));
                    // Folding divides the resistance by 4. Example: _rf = 8 Ω gives _R = 2 Ω, and
                    // I = 2 A then gives V = 4 V and P = 8 W.
                    _R = _fold ? _rf / 4 : _rf;
                    _vd = Val("I") * _R;
                    _pw = Val("I") * Val("I") * _R;
                    _pl = _pw / Val("L");
                    break;
                }
                // The practical mode. The corrected diameter is the mean reading with the wire in,
                // minus the mean zero error. Either mean falls back to 0 while its list is empty.
                default:
                {
                    _hasZ = _z.Count > 0;
                    _hasD = _dd.Count > 0;
                    _z0 = _hasZ ? _z.Average() : 0;
                    _dr = _hasD ? _dd.Average() : 0;
                    _dc = _dr - _z0;
                    _pA = PI * Math.Pow(_dc * 0.001, 2) / 4;
                    _hasFit = _prRows.Count >= 2;
                    if (_hasFit)
                    {
                        // Least-squares fit of R against L, with L converted from cm to m.
                        // Example: rows (50 cm, 2 Ω) and (100 cm, 4 Ω) give sx = 1.5, sy = 6, sxx
                        // = 1.25, sxy = 5, so slope = (10 − 9)/(2.5 − 2.25) = 4 Ω/m and c0 = 0.
                        int n = _prRows.Count;
                        double sx = _prRows.Sum(q => q.L / 100.0), sy = _prRows.Sum(q => q.R),
                               sxx = _prRows.Sum(q => Math.Pow(q.L / 100.0, 2)),
                               sxy = _prRows.Sum(q => q.L / 100.0 * q.R);
                        _slope = (n * sxy - sx * sy) / (n * sxx - sx * sx);
                        _c0 = (sy - _slope * sx) / n;
                    }
                    // ρ is slope × area, and it stays 0 until the fit, the zero-error readings and
                    // the diameter readings all exist. A zero value makes the later text show "?"
                    // and skips the material lookup.
                    _rhoP = _hasFit && _hasZ && _hasD ? _slope * _pA : 0;
                    _near = _rhoP > 0 ? Nearest(_rhoP) : null;
                    break;
                }
            }
        }

        /// <summary>
        /// Clamped smoothstep, 3x² − 2x³. Example: 0.5 maps to 0.5 and 0.25 maps to 0.15625.
        /// </summary>
        static float Smooth(float x) => x <= 0 ? 0 : (x >= 1 ? 1 : x * x * (3 - 2 * x));

        /// <summary>
        /// Playback progress from 0 to 1. The duration is floored at 0.1 s so that a zero duration
        /// cannot divide by zero. When nothing is playing, the progress reads as complete.
        /// </summary>
        float PlayP() =>
            _playing ? Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(_cur.dur, 0.1f)) : 1f;

        void TakeReading()
        {
            PrLive(out _, out double v, out bool bad);
            if (bad)
            {
                _prMsg = "ব্যাটারি মাত্র 3 V: এই দৈর্ঘ্যে এত প্রবাহ দেওয়া যাবে না। রিওস্ট্যাট দিয়ে প্রবাহ কমাও।";
                // Refresh, not Changed, so that the rejected reading only updates the text.
                Refresh();
                return;
            }
            // R is computed here once, as V/I, and stored with the row. The fit in Solve uses that
            // stored R.
            _prRows.Add(new PracRow { L = Val("L"), V = v, I = Val("I"), R = v / Val("I") });
            // Rows are kept in ascending length order, so the step list, which shows only the
            // first five rows, shows the shortest lengths.
            _prRows.Sort((a, b) => a.L.CompareTo(b.L));
            _prMsg = "";
            Changed();
        }

        /// <summary>
        /// Stores one screw-gauge reading, but only once the gap has closed to the contact point,
        /// within a 1e-9 tolerance.
        /// </summary>
        void RecordGauge()
        {
            double sc = SgContact();
            if (Val("gap") > sc + 1e-9)
            {
                _prMsg = "থিম্বল এখনো " + (Val("inw") > 0 ? "তারকে" : "অ্যানভিলকে") + " স্পর্শ করেনি। আগে পুরো বন্ধ করো।";
                Refresh();
                return;
            }
            // Rounds to two decimals, the 0.01 mm count. The "inw" flag then chooses the list: the
            // with-wire readings if set, otherwise the zero-error readings.
            double mm = Math.Round(SgRead() * 100) / 100;
            (Val("inw") > 0 ? _dd : _z).Add(mm);
            _prMsg = "পাঠ = " + N(mm, 3) + " mm রেকর্ড হলো।";
            Changed();
        }

        /// <summary>
        /// Moves to the next entry of Secrets and wraps around. Example: with 3 entries, _wireNo
        /// goes 1 → 2 → 3 → 1, and 0 also becomes 1. All readings are cleared and the reveal flag
        /// is reset, so that measurements from different wires never mix.
        /// </summary>
        void NewWire()
        {
            _wireNo = _wireNo % Secrets.Length + 1;
            object[] w = Secrets[_wireNo - 1];
            _mat = (string)w[0];
            _v["d"] = (double)w[1];
            _v["e0"] = (double)w[2];
            // Opens the gauge again, so a new reading must close it first.
            _v["gap"] = 1.0;
            _z.Clear();
            _dd.Clear();
            _prRows.Clear();
            _reveal = false;
            _prMsg = "নতুন অজানা তার #" + Bn(_wireNo.ToString()) + " লাগানো হলো। আবার শুরু থেকে মাপো।";
            Changed();
        }

        /// <summary>
        /// Loads the preset's values. Element 0 is not read here. Changed runs before StartPlay, so
        /// playback starts from the new values.
        /// </summary>
        void ApplyPreset(int i)
        {
            object[] p = Presets[i];
            SetVal("L", (double)p[1]);
            SetVal("dmm", (double)p[2]);
            _mat = (string)p[3];
            SetVal("I", (double)p[4]);
            SetVal("T", (double)p[5]);
            Changed();
            StartPlay();
        }

        /// <summary>
        /// Marks the start time that PlayP measures from, and hides any open popup or result panel.
        /// </summary>
        void StartPlay()
        {
            _playing = true;
            _playStart = Time.time;
            ClosePop();
            HideResultInstant();
        }

        /// <summary>
        /// Refreshes before showing the result, so the title and value come from freshly solved
        /// fields.
        /// </summary>
        void FinishPlay()
        {
            _playing = false;
            Refresh();
            ResultPanelText.Show(resultPanel, resultLabel, AnswerTitle(), AnswerValue());
            PopResult();
        }

        /// <summary>
        /// Chooses the caption from the mode and the playback progress p. Most modes switch to a
        /// result caption past a threshold that differs by mode.
        /// </summary>
        string PhaseText(float p)
        {
            switch (_cur.mode)
            {
                case "prac": return "পরীক্ষাগারে তার, মিটার স্কেল, অ্যামিটার ও ভোল্টমিটার";
                case "findL": if (p < 0.7f) return "তার স্পুলে পেঁচানো হচ্ছে… দৈর্ঘ্য গোনা হচ্ছে";
                    return "মোট দৈর্ঘ্য " + N(_len, 3) + " m, পেঁচালেও রোধ একই";
                case "stretch":
                    if (p < 0.15f) return "শুরুর তার";
                    if (p < 0.85f) return "তার টেনে লম্বা হচ্ছে, সরু হচ্ছে… রোধ বাড়ছে";
                    return "রোধ " + N(_r2, 3) + " Ω (" + N(Val("k") / _af, 3) + " গুণ)";
                case "compare": if (p < 0.5f) return "দুই তারে ইলেকট্রনের চলাচল তুলনা";
                    return "উপাদান অনুযায়ী বাধা আলাদা: ρ উপাদানের ধর্ম";
                default: if (p < 0.6f) return "প্রবাহ বাড়ছে, তার গরম হচ্ছে";
                    return "স্থির অবস্থা: P = I²R";
            }
        }

        /// <summary>
        /// Replaces each character using MultiLangText.BanglaDigit.
        /// </summary>
        static string Bn(string s) => new string(s.Select(MultiLangText.BanglaDigit).ToArray());

        // ---- number formatting ---------------------------------------------------------
        static string N(double v, int d = 4)
        {
            // Values from 1e-2 up to 1e5 are shown as plain numbers with about d significant
            // digits; all others use scientific notation. Example: 12.3456 with d = 4 has e = 1
            // and is rounded to 2 decimals, giving 12.35. 0.00123 gives "1.23 × 10<sup>-3</sup>".
            if (double.IsNaN(v)) return "-";
            if (double.IsInfinity(v)) return "∞";
            if (Math.Abs(v) < 1e-300) return "0";
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 4) return Math.Round(v, Math.Max(0, d - 1 - e)).ToString("0.#####", Inv);
            double m = v / Math.Pow(10, e);
            m = Math.Round(m, d - 1);
            // Rounding can push the mantissa to 10, so the exponent is bumped. Example: 9.9996e-5
            // rounds to 10.000 and is redone as 1 × 10^-4.
            if (Math.Abs(m) >= 10) { e++; m = Math.Round(v / Math.Pow(10, e), d - 1); }
            return m.ToString("0.###", Inv) + " × 10<sup>" + e + "</sup>";
        }

        /// <summary>
        /// Same rules as N, but the output is TeX markup for the step and result labels.
        /// </summary>
        static string T(double v, int d = 4)
        {
            if (double.IsNaN(v)) return "-";
            if (double.IsInfinity(v)) return "\\infty";
            if (Math.Abs(v) < 1e-300) return "0";
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 4) return Math.Round(v, Math.Max(0, d - 1 - e)).ToString("0.#####", Inv);
            double m = v / Math.Pow(10, e);
            m = Math.Round(m, d - 1);
            if (Math.Abs(m) >= 10) { e++; m = Math.Round(v / Math.Pow(10, e), d - 1); }
            return m.ToString("0.###", Inv) + " \\times 10^{" + e + "}";
        }

        /// <summary>
        /// Wraps a T-formatted number in a TeX color, so that an input value stands out in the
        /// steps.
        /// </summary>
        static string Var(string hex, double v) => "\\color{" + hex + "}{" + T(v) + "}";

        // ---- display --------------------------------------------------------------------
        void Refresh()
        {
            // Solve must come first, because every text built below reads its fields. Each label
            // is optional and is skipped if it is not assigned.
            Solve();
            if (exampleLabel) exampleLabel.text = MultiLangText.Process(Question());
            if (panelInfoTxt) panelInfoTxt.text = MultiLangText.Process(Given());
            if (eq1ExplanationTxt) eq1ExplanationTxt.text = StepsTex();
            if (eq1ResultTxt) eq1ResultTxt.text = ResultTex();
        }

        string Question()
        {
            // Every mode except explore appends this source tag to the question.
            string src = " [" + _cur.src + "]";
            switch (_cur.mode)
            {
                case "findL":
                    return "চিত্রের বর্তনীতে R₁ রোধের তারের ব্যাসার্ধ " + N(Val("rmm"))
                        + " mm এবং আপেক্ষিক রোধ " + N(MatOf(_mat).rho) + " Ω-m হলে এর দৈর্ঘ্য কত হবে? (R₁ = " + N(Val("R")) + " Ω)" + src;
                case "stretch":
                    return "R₁ রোধটির তারের দৈর্ঘ্য "
                        + (Math.Abs(Val("k") - 2.0) < 1e-9 ? "দ্বিগুণ" : N(Val("k")) + " গুণ")
                        + " এবং প্রস্থচ্ছেদের ক্ষেত্রফল " + (Math.Abs(_af - 0.5) < 1e-9 ? "অর্ধেক" : N(_af) + " গুণ")
                        + " হলে পরিশেষে রোধটির মান কত হবে— নির্ণয় কর।" + src;
                case "compare":
                    return "AB তারের রোধ " + N(Val("R1")) + " Ω, দৈর্ঘ্য " + N(Val("L1")) + " m, প্রস্থচ্ছেদ "
                        + N(Val("A1")) + " × 10⁻⁴ mm² এবং CD তারের রোধ " + N(Val("R2")) + " Ω, দৈর্ঘ্য " + N(Val("L2"))
                        + " m, প্রস্থচ্ছেদ " + N(Val("A2")) + " × 10⁻³ mm²। AB ও CD তারের উপাদানের মধ্যে কোনটির পরিবাহকত্ব বেশি?" + src;
                case "explore":
                    return "একটি " + MatOf(_mat).g + " তারের দৈর্ঘ্য " + N(Val("L")) + " m ও ব্যাস " + N(Val("dmm")) + " mm। এর রোধ কত? এতে "
                        + N(Val("I")) + " A প্রবাহ চললে তারে কত তাপ উৎপন্ন হবে এবং কত বিভব পতন হবে?";
                default:
                    return "একটি অজানা তারের আপেক্ষিক রোধ নির্ণয় কর এবং তারটি কোন উপাদানের তা শনাক্ত কর। "
                         + "(স্ক্রু গজে শূন্য ত্রুটি ও ব্যাস মাপো → বিভিন্ন দৈর্ঘ্যে V ও I মাপো → R–L লেখচিত্রের ঢাল থেকে ρ)" + src;
            }
        }

        string Given()
        {
            // Builds the given-data list line by line under a heading line, and returns it joined
            // with newlines.
            List<string> g = new List<string> { "এখানে," };
            switch (_cur.mode)
            {
                case "findL":
                    Mat m = MatOf(_mat);
                    g.Add("রোধ, R₁ = " + N(Val("R")) + " Ω");
                    g.Add("ব্যাসার্ধ, r = " + N(Val("rmm")) + " mm = " + N(Val("rmm") * 0.001) + " m");
                    g.Add("আপেক্ষিক রোধ, ρ = " + N(m.rho) + " Ω·m (" + m.nm + ")");
                    g.Add("দৈর্ঘ্য, L = ?");
                    // The extra note appears only when R is exactly 100 Ω, within 1e-9.
                    if (Math.Abs(Val("R") - 100) < 1e-9)
                        g.Add("বইয়ের চিত্রে 10 Ω, কিন্তু সমাধানে R₁ = 100 Ω ধরা হয়েছে। তারে ক্লিক করে দুটোই দেখো।");
                    break;
                case "stretch":
                    g.Add("শুরুর রোধ, R₁ = " + N(Val("R1")) + " Ω (5 Ω ∥ 20 Ω)");
                    g.Add("L₂ = " + (Math.Abs(Val("k") - 2.0) < 1e-9 ? "2L₁" : N(Val("k")) + " L₁"));
                    g.Add("A₂ = " + (Math.Abs(_af - 0.5) < 1e-9 ? "A₁/2" : N(_af) + " A₁"));
                    g.Add("R₂ = ?");
                    g.Add("বর্তনীর প্রবাহ " + N(_ib, 3) + " → " + N(_ia, 3) + " A");
                    break;
                case "compare":
                    g.Add("L₁ = " + N(Val("L1")) + " m, A₁ = " + N(Val("A1")) + " × 10⁻⁴ mm², R₁ = " + N(Val("R1")) + " Ω");
                    g.Add("L₂ = " + N(Val("L2")) + " m, A₂ = " + N(Val("A2")) + " × 10⁻³ mm², R₂ = " + N(Val("R2")) + " Ω");
                    g.Add("σ<sub>AB</sub>, σ<sub>CD</sub> = ?");
                    g.Add("AB ≈ " + _m1.nm + ", CD ≈ " + _m2.nm);
                    break;
                case "explore":
                    Mat m3 = MatOf(_mat);
                    g.Add("উপাদান = " + m3.nm + ", ρ = " + N(m3.rho) + " Ω·m");
                    g.Add("দৈর্ঘ্য, L = " + N(Val("L")) + " m");
                    g.Add("ব্যাস, d = " + N(Val("dmm")) + " mm");
                    g.Add("প্রবাহ, I = " + N(Val("I")) + " A");
                    g.Add("R, P = I²R = ?");
                    break;
                default:
                    g.Add("লঘিষ্ঠ গণন = 0.01 mm");
                    g.Add("শূন্য ত্রুটি = " + (_hasZ ? N(_z0, 3) + " mm" : "এখনো মাপা হয়নি"));
                    g.Add("গড় পাঠ (তারসহ) = " + (_hasD ? N(_dr, 3) + " mm" : "এখনো মাপা হয়নি"));
                    g.Add("V–I পাঠ = " + Bn(_prRows.Count.ToString()) + " টি");
                    g.Add("ρ = ? (উপাদান কোনটি?)");
                    // Shows the latest reading or warning message, then reveals the true material
                    // only after a ρ has been found.
                    if (_prMsg.Length > 0) g.Add(_prMsg);
                    if (_reveal && _near != null) g.Add("তোমার মাপ: " + _near.nm + ", আসল: " + MatOf(_mat).nm);
                    break;
            }
            return string.Join("\n", g);
        }

        string StepsTex()
        {
            // Each step line gets a \quad indent, and the lines are joined with TeX line breaks.
            List<string> s = new List<string>();
            switch (_cur.mode)
            {
                case "findL":
                    Mat m = MatOf(_mat);
                    double r = Val("rmm") * 0.001;
                    s.Add("A = \\pi r^{2}");
                    s.Add("\\hphantom{A} = 3.1416 \\times (" + T(r) + ")^{2}");
                    s.Add("\\hphantom{A} = " + T(_area) + "\\ \\text{m}^{2}");
                    s.Add("R = \\frac{\\rho L}{A}");
                    s.Add("\\text{or, }L = \\frac{AR_{1}}{\\rho}");
                    s.Add("\\hphantom{\\text{or, }L} = \\frac{" + T(_area) + " \\times " + Var(ColA, Val("R")) + "}{" + Var(ColB, m.rho) + "}");
                    s.Add("\\hphantom{\\text{or, }L} = " + T(_len) + "\\ \\text{m}");
                    break;
                case "stretch":
                    s.Add("R_{1} = \\frac{5 \\times 20}{5 + 20} = 4\\ \\Omega");
                    s.Add("\\frac{R_{2}}{R_{1}} = \\frac{L_{2}}{L_{1}} \\times \\frac{A_{1}}{A_{2}}");
                    s.Add("\\hphantom{\\frac{R_{2}}{R_{1}}} = " + Var(ColA, Val("k")) + " \\times " + Var(ColB, 1 / _af) + " = " + T(Val("k") / _af));
                    s.Add("R_{2} = " + T(Val("k") / _af) + " \\times " + T(Val("R1")) + " = " + T(_r2) + "\\ \\Omega");
                    break;
                case "compare":
                    double a1 = Val("A1") * 1e-10, a2 = Val("A2") * 1e-9;   // 1 mm² = 1e-6 m², exactly
                    s.Add("\\rho_{AB} = \\frac{R_{1}A_{1}}{L_{1}} = \\frac{" + Var(ColA, Val("R1")) + " \\times " + T(a1) + "}{" + T(Val("L1")) + "}");
                    s.Add("\\hphantom{\\rho_{AB}} = " + T(_rho1, 3) + "\\ \\Omega\\,\\text{m}");
                    s.Add("\\sigma_{AB} = \\frac{1}{\\rho_{AB}} = " + T(_sig1, 3));
                    s.Add("\\rho_{CD} = \\frac{R_{2}A_{2}}{L_{2}} = \\frac{" + Var(ColB, Val("R2")) + " \\times " + T(a2) + "}{" + T(Val("L2")) + "}");
                    s.Add("\\hphantom{\\rho_{CD}} = " + T(_rho2, 3) + "\\ \\Omega\\,\\text{m}");
                    s.Add("\\sigma_{CD} = \\frac{1}{\\rho_{CD}} = " + T(_sig2, 3));
                    s.Add(_sig1 > _sig2 ? "\\sigma_{AB} > \\sigma_{CD}"
                          : (_sig2 > _sig1 ? "\\sigma_{CD} > \\sigma_{AB}" : "\\sigma_{AB} = \\sigma_{CD}"));
                    break;
                case "explore":
                    Mat m3 = MatOf(_mat);
                    s.Add("A = \\frac{\\pi d^{2}}{4} = " + T(_area) + "\\ \\text{m}^{2}");
                    s.Add("R = \\frac{\\rho L}{A} = \\frac{" + T(m3.rho) + " \\times " + Var(ColA, Val("L")) + "}{" + T(_area) + "}");
                    s.Add("\\hphantom{R} = " + (_fold ? T(_rf) : T(_r0)) + "\\ \\Omega");
                    if (Math.Abs(Val("T") - 20) > 1e-9)
                        s.Add("R_{T} = R(1 + \\alpha \\Delta T) = " + T(_rf) + "\\ \\Omega");
                    if (_fold)
                        s.Add("R_{fold} = \\frac{R/2}{2} = " + T(_R) + "\\ \\Omega");
                    s.Add("V = IR = " + Var(ColB, Val("I")) + " \\times " + T(_R) + " = " + T(_vd) + "\\ \\text{V}");
                    s.Add("P = I^{2}R = " + T(_pw) + "\\ \\text{W}");
                    break;
                default:
                    // Without both gauge lists, the diameter and area lines are replaced by a
                    // placeholder.
                    if (_hasZ && _hasD)
                    {
                        s.Add("d = " + T(_dr, 3) + " - (" + T(_z0, 3) + ") = " + T(_dc, 3) + "\\ \\text{mm}");
                        s.Add("A = \\frac{\\pi d^{2}}{4} = " + T(_pA) + "\\ \\text{m}^{2}");
                    }
                    else s.Add("d = ?\\ (\\text{screw gauge})");
                    foreach (PracRow q in _prRows.Take(5))
                        s.Add("L = " + T(q.L) + "\\ \\text{cm}: R = \\frac{" + T(q.V, 3) + "}{" + T(q.I, 3) + "} = " + T(q.R) + "\\ \\Omega");
                    // The slope line appears once at least two rows exist. The ρ line also needs
                    // the gauge readings, through _rhoP.
                    if (_hasFit) s.Add("\\text{slope} = \\frac{R}{L} = " + T(_slope) + "\\ \\Omega/\\text{m}");
                    if (_rhoP > 0) s.Add("\\rho = \\text{slope} \\times A = " + T(_rhoP, 3) + "\\ \\Omega\\,\\text{m}");
                    break;
            }
            return string.Join(" \\\\ ", s.Select(x => "\\quad " + x));
        }

        /// <summary>
        /// The boxed final answer for the current mode. The practical mode shows "?" until ρ is
        /// positive.
        /// </summary>
        string ResultTex()
        {
            switch (_cur.mode)
            {
                case "findL": return "\\quad \\therefore \\boxed{L = " + T(_len) + "\\ \\text{m}}";
                case "stretch": return "\\quad \\therefore \\boxed{R_{2} = " + T(_r2) + "\\ \\Omega}";
                case "compare": return "\\quad \\therefore \\boxed{" + (_sig1 >= _sig2 ? "\\sigma_{AB} > \\sigma_{CD}" : "\\sigma_{CD} > \\sigma_{AB}") + "}";
                case "explore": return "\\quad \\therefore \\boxed{R = " + T(_R) + "\\ \\Omega,\\ P = " + T(_pw) + "\\ \\text{W}}";
                default:        return _rhoP > 0 ? "\\quad \\therefore \\boxed{\\rho = " + T(_rhoP, 3) + "\\ \\Omega\\,\\text{m}}" : "\\quad \\rho = ?";
            }
        }

        /// <summary>
        /// Title for the result panel. In compare mode, equal conductivities get their own wording.
        /// </summary>
        string AnswerTitle()
        {
            switch (_cur.mode)
            {
                case "findL": return "R₁ রোধের তারের দৈর্ঘ্য";
                case "stretch": return "পরিশেষে রোধ R₂";
                case "compare": return (_sig1 > _sig2 ? "AB" : (_sig2 > _sig1 ? "CD" : "দুটি")) + " তারের পরিবাহকত্ব বেশি";
                case "explore": return "তারের রোধ";
                default: return _near != null ? "আপেক্ষিক রোধ (" + _near.nm + ")" : "আপেক্ষিক রোধ";
            }
        }

        /// <summary>
        /// Plain-text value for the result panel, formatted with N to match the title.
        /// </summary>
        string AnswerValue()
        {
            switch (_cur.mode)
            {
                case "findL": return N(_len) + " m";
                case "stretch": return N(_r2) + " Ω";
                case "compare": return N(_sig1, 3) + " ও " + N(_sig2, 3);
                case "explore": return N(_R) + " Ω";
                default: return _rhoP > 0 ? N(_rhoP, 3) + " Ω·m" : "-";
            }
        }

        /// <summary>
        /// Replaces a ForceDistanceGraph found among the children, including inactive ones, with a
        /// new CurrentGraph. The old component is disabled, and its marker and in-scene label
        /// prefab are hidden.
        /// </summary>
        void SetupGraph()
        {
            ForceDistanceGraph old = GetComponentInChildren<ForceDistanceGraph>(true);
            if (!old) return;
            old.enabled = false;
            if (old.markerDot) old.markerDot.gameObject.SetActive(false);
            // The scene check hides the label prefab only when it is a scene object. A prefab
            // asset has no valid scene.
            if (old.axisLabelPrefab && old.axisLabelPrefab.scene.IsValid()) old.axisLabelPrefab.SetActive(false);
            GameObject go = new GameObject("CurrentGraph", typeof(RectTransform));
            go.layer = old.gameObject.layer;
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(old.transform, false);
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMin = rt.offsetMax = Vector2.zero;
            // The new object is already a child, so the index becomes 1, or 0 when it is the only
            // child.
            rt.SetSiblingIndex(Mathf.Min(1, old.transform.childCount - 1));
            _graph = go.AddComponent<CurrentGraph>();
            _graph.raycastTarget = false;
            _graph.marginLeft = 64; _graph.marginBottom = 62; _graph.marginTop = 30; _graph.marginRight = 24;
            _graph.xAxisTitle = old.xAxisTitle; _graph.yAxisTitle = old.yAxisTitle;
            _graph.labelPrefab = old.xAxisTitle;
            if (old.xAxisTitle) _graph.labelFontSize = Mathf.Max(14, old.xAxisTitle.fontSize * .9f);
            // Without an x-axis title there is nothing to clone, so the graph gets no title.
            if (!old.xAxisTitle) return;
            // The title is a copy of the x-axis title, anchored at the top and centred. Its font
            // is 1.2 times the graph's label size.
            TMP_Text gameTitle = Instantiate(old.xAxisTitle, old.transform);
            gameTitle.name = "Graph Title";
            RectTransform trt = gameTitle.rectTransform;
            trt.anchorMin = new Vector2(0, 1); trt.anchorMax = new Vector2(1, 1); trt.pivot = new Vector2(.5f, 1);
            trt.localRotation = Quaternion.identity; trt.anchoredPosition = new Vector2(0, -2); trt.sizeDelta = new Vector2(-20, 26);
            gameTitle.alignment = TextAlignmentOptions.Center; gameTitle.enableAutoSizing = false; gameTitle.textWrappingMode = TextWrappingModes.NoWrap;
            gameTitle.fontSize = _graph.labelFontSize * 1.2f; _graph.titleText = gameTitle;
        }

        /// <summary>
        /// Shorthand constructor for one bar entry of CurrentGraph.
        /// </summary>
        static CurrentGraph.BarItem Bar(string label, string sub, double value, Color color, bool dim = false) =>
            new CurrentGraph.BarItem { label = label, sub = sub, value = value, color = color, dim = dim };
    }
}
