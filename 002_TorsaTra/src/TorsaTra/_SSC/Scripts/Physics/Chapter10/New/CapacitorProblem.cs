/*
 * Drives a capacitor scene for several worked problems and a build-your-own lab, chosen by mode.
 * OnEnable binds slider rows to the private mode variables, and each slider change calls Refresh.
 * Refresh gets capacitance, voltage, charge and energy from Compute and pushes the question, given
 * data, LaTeX working and answer text to the UI. Update runs every frame: after Play it animates a
 * charge or discharge curve over playDuration and feeds the same Compute results to the capacitor
 * view and the Q–V graph. The answer text appears when the animation ends, and Reset calls
 * SetBookValues and then OnEnable again.
 */
using System;
using UnityEngine;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// Chapter 10 — ধারকত্ব ও ধারকের শক্তি. Capacitance, Q = CV,
    /// W = ½CV², and the parallel-plate formula; shows the Q–V graph live. Modes:
    /// capacitance from Q and V, energy from C and V, energy supplied from C and Q,
    /// energy stored by a battery, and the Lab (build your own parallel-plate capacitor).
    /// Uses the capacitor scene.
    /// </summary>
    public class CapacitorProblem : MonoBehaviour
    {
        /// <summary>
        /// Mode picks both the inputs shown and the formulas. Only P124_EnergySupply animates a
        /// discharge, and only P122_Capacitance and the lab show the Q/V slope.
        /// </summary>
        public enum Mode { P122_Capacitance, P123_StoredEnergy, P124_EnergySupply, P127_BatteryEnergy, Lab_BuildCapacitor }

        public CapacitorLabUI ui;
        public Mode mode;
        /// <summary>
        /// Update treats any duration below 0.1 s as 0.1 s.
        /// </summary>
        [Tooltip("On-screen play duration in seconds.")] public float playDuration = 7f;

        /// <summary>
        /// Permittivity of free space in F/m, used in the lab formula C = κε₀A/d.
        /// </summary>
        private const double E0 = 8.85e-12;
        /// <summary>
        /// The lab defaults A = 100 cm², d = 1 mm and air give 1 × 8.85e-12 × 0.01 / 0.001 =
        /// 8.85e-11 F, which equals this value, so the starting ratio c / CRef is 1.
        /// </summary>
        private const double CRef = 8.85e-11;            // capacitance of the start scene
        /// <summary>
        /// Kappa and MediumName are indexed together by _medium, which the medium callback clamps
        /// to 0..2 to match their three entries.
        /// </summary>
        private static readonly float[] Kappa = { 1f, 3.5f, 6f };
        private static readonly string[] MediumName = { "বায়ু", "কাগজ", "কাচ" };

        /// <summary>
        /// Holds the Time.time when Play was pressed, or −1 when not playing. A negative value
        /// makes Refresh show the answer and makes Update draw the finished state.
        /// </summary>
        private float _playStart = -1f;

        /// <summary>
        /// Their meaning depends on mode. P122 uses V and Q, P123 and P127 use C and V, and P124
        /// uses C and Q. The lab uses A in cm², d in mm and the battery V in _c. Compute converts
        /// all of them to SI.
        /// </summary>
        private float _a, _b, _c;                        // mode variables (book units by mode)
        private int _medium;

        private bool Discharge => mode == Mode.P124_EnergySupply;
        private bool IsLab => mode == Mode.Lab_BuildCapacitor;
        private bool AskC => mode == Mode.P122_Capacitance || IsLab;

        private void SetBookValues()
        {
            switch (mode)
            {
                case Mode.P122_Capacitance:     _a = 200f; _b = 5f; break;   // V volts, Q coulombs
                case Mode.P123_StoredEnergy:    _a = 20f; _b = 10f; break;   // C µF, V volts
                case Mode.P124_EnergySupply:    _a = 2f; _b = 10f; break;    // C mF, Q C
                case Mode.P127_BatteryEnergy:   _a = 4f; _b = 9f; break;     // C·10⁻⁶ F, battery V
                // Only the lab uses _c and _medium, so only this branch sets them.
                default:                        _a = 100f; _b = 1f; _c = 12f; _medium = 0; break; // lab
            }
        }

        /// <summary>
        /// The book values must be set before OnEnable passes them to the sliders as starting
        /// values.
        /// </summary>
        private void Awake() { SetBookValues(); }

        private void OnEnable()
        {
            // Falls back to a UI on a parent. Without a wired UI the component disables itself, so
            // Update never runs against missing references.
            if (!ui) ui = GetComponentInParent<CapacitorLabUI>();
            if (!ui || !ui.IsWired) { enabled = false; return; }
            ui.UseCapacitorScene();
            // Hides the medium selector and the third row, which only the lab branch turns back
            // on.
            ui.HideMedium();
            ui.HideRow(2);

            switch (mode)
            {
                case Mode.P122_Capacitance:
                    // Each row takes a label, min, max, step, starting value and a callback that
                    // stores the value and refreshes the text.
                    ui.SetRow(0, "প্রদত্ত বিভব, V [V]", 10, 500, 10f, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "জমাকৃত চার্জ, Q [C]", 0.5f, 20, 0.5f, _b, v => { _b = v; Refresh(); });
                    break;
                case Mode.P123_StoredEnergy:
                    ui.SetRow(0, "ধারকত্ব, C [µF]", 1, 100, 1f, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "প্রদত্ত বিভব, V [V]", 1, 50, 1f, _b, v => { _b = v; Refresh(); });
                    break;
                case Mode.P124_EnergySupply:
                    ui.SetRow(0, "ধারকত্ব, C [mF]", 0.5f, 10f, 0.5f, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "জমা চার্জ, Q [C]", 1, 20, 1f, _b, v => { _b = v; Refresh(); });
                    break;
                case Mode.P127_BatteryEnergy:
                    ui.SetRow(0, "ধারকত্ব, C [× 10<sup>-6</sup> F]", 1, 20, 0.5f, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "ব্যাটারির বিভব, V [V]", 1, 24, 0.5f, _b, v => { _b = v; Refresh(); });
                    break;
                default:
                    ui.SetRow(0, "পাতের ক্ষেত্রফল, A [cm²]", 25, 400, 5f, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "পাত দুটির দূরত্ব, d [mm]", 0.5f, 5, 0.1f, _b, v => { _b = v; Refresh(); });
                    ui.SetRow(2, "ব্যাটারির বিভব, V [V]", 1, 24, 1f, _c, v => { _c = v; Refresh(); });
                    ui.ShowMedium("দুই পাতের মাঝের মাধ্যম", _medium, i => { _medium = Mathf.Clamp(i, 0, 2); Refresh(); });
                    break;
            }

            // Play clears the answer. Refresh and Update keep it empty until the animation ends.
            ui.onPlay = () => { _playStart = Time.time; ui.SetResult(""); };
            // Reset reloads the book values, then reruns OnEnable so the sliders are rebuilt at
            // those values.
            ui.onReset = () => { SetBookValues(); OnEnable(); };
            _playStart = -1f;
            Refresh();
        }

        /// <summary>
        /// Derives the quantity the mode leaves out, then the energy from W = ½CV². For example,
        /// P122 with book values V = 200 and Q = 5 gives C = 5/200 = 0.025 F and W = 0.5 × 0.025 ×
        /// 200² = 500 J.
        /// </summary>
        private void Compute(out double c, out double v, out double q, out double w)
        {
            switch (mode)
            {
                case Mode.P122_Capacitance:
                    v = _a; q = _b; c = q / v;
                    break;
                case Mode.P123_StoredEnergy:
                    c = _a * 1e-6; v = _b; q = c * v;
                    break;
                case Mode.P124_EnergySupply:
                    // With P124 book values, C = 2 mF = 0.002 F and Q = 10 C, so V = 5000 V and W
                    // = 0.5 × 0.002 × 5000² = 25000 J.
                    c = _a * 1e-3; q = _b; v = q / c;
                    break;
                case Mode.P127_BatteryEnergy:
                    c = _a * 1e-6; v = _b; q = c * v;
                    break;
                default: // lab: C = κε₀A/d
                    // A is converted from cm² (×1e-4) and d from mm (×1e-3) to SI units before
                    // dividing.
                    c = Kappa[_medium] * E0 * (_a * 1e-4) / (_b * 1e-3);
                    v = _c; q = c * v;
                    break;
            }
            w = 0.5 * c * v * v;
        }

        /// <summary>
        /// Appends a millijoule form only when 0.001 ≤ W &lt; 1 J. P123 book values give 0.5 ×
        /// 20e-6 × 10² = 0.001 J, which gets the mJ form. P127 gives 0.5 × 4e-6 × 81 = 1.62e-4 J,
        /// which does not.
        /// </summary>
        private static string Joule(double w)
        {
            string s = N(w) + " J";
            if (w >= 0.001 && w < 1) s += " = " + N(w * 1000) + " mJ";
            return s;
        }

        /// <summary>
        /// Follows the same rule as Joule, but formats the numbers for the LaTeX working through T.
        /// </summary>
        private static string JouleTex(double w)
        {
            string s = T(w) + "\\ \\text{J}";
            if (w >= 0.001 && w < 1) s += " = " + T(w * 1000) + "\\ \\text{mJ}";
            return s;
        }

        /// <summary>
        /// Recomputes from the current slider values and builds the plain result sentence shown at
        /// rest or at the end of the animation.
        /// </summary>
        private string Answer()
        {
            Compute(out double c, out double v, out double q, out double w);
            switch (mode)
            {
                case Mode.P122_Capacitance:
                    return "ধারকটির ধারকত্ব C = " + N(c) + " F। এতে সঞ্চিত শক্তি ½QV = " + N(w) + " J।";
                case Mode.P123_StoredEnergy:
                    return "জমাকৃত শক্তি W = " + Joule(w) + "। W ∝ V²: বিভব দ্বিগুণ হলে শক্তি চারগুণ।";
                case Mode.P124_EnergySupply:
                    return "ধারকটি " + Joule(w) + " শক্তি সরবরাহ করতে পারবে। ধারকের বিভব V = Q/C = " + N(v) + " V।";
                case Mode.P127_BatteryEnergy:
                    return "ধারকে শক্তি জমা হবে " + Joule(w) + "। ব্যাটারি মোট QV = " + N(q * v) + " J কাজ করে, তার অর্ধেক জমা থাকে।";
                default:
                    // c × 1e12 gives picofarads, and c / CRef compares the result against the
                    // default lab capacitor.
                    return "তোমার ধারকের ধারকত্ব " + N(c) + " F = " + N(c * 1e12) + " pF, যা শুরুর ধারকের " + N(c / CRef)
                        + " গুণ। বড় পাত, কাছাকাছি পাত আর ভালো মাধ্যম মানে বেশি ধারকত্ব।";
            }
        }

        /// <summary>
        /// Rebuilds all four text blocks on each slider change. It shows the answer only when not
        /// playing, so a running animation does not reveal the result early.
        /// </summary>
        private void Refresh()
        {
            Compute(out double c, out double v, out double q, out double w);
            string q1, q2, q3, ans;
            switch (mode)
            {
                case Mode.P122_Capacitance:
                    q1 = "একটি ধারককে " + N(v) + "V এ চার্জ করার ফলে " + N(q) + " কুলম্ব চার্জ জমা হলো। ধারকটির ধারকত্ব কত?";
                    q2 = "এখানে,\nপ্রদত্ত বিভব, V = " + N(v) + " V\nচার্জের পরিমাণ, Q = " + N(q) + " C\nধারকত্ব, C = ?";
                    q3 = "\\text{আমরা জানি, } V = \\frac{Q}{C} \\\\ \\text{বা, } C = \\frac{Q}{V} = \\frac{" + T(q)
                        + "}{" + T(v) + "}\\ \\text{F} \\\\ = " + T(c) + "\\ \\text{F}";
                    ans = "\\therefore C = " + T(c) + "\\ \\text{F}";
                    break;
                case Mode.P123_StoredEnergy:
                    // The P123 and P124 text shows _a in slider units next to the SI value c.
                    q1 = "একটা " + N(_a) + "µF ক্যাপাসিটরে " + N(v) + " V বৈদ্যুতিক পটেনশিয়াল দেওয়া হয় তাহলে সেখানে কী পরিমাণ শক্তি সঞ্চিত থাকবে?";
                    q2 = "এখানে,\nধারকত্ব, C = " + N(_a) + " µF = " + N(c) + " F\nপ্রদত্ত বিভব, V = " + N(v) + " V\nশক্তি, W = ?";
                    q3 = "\\text{আমরা জানি, } W = \\frac{1}{2}CV^2 \\\\ = \\frac{1}{2} \\times " + T(c)
                        + " \\times (" + T(v) + ")^2\\ \\text{J} \\\\ = " + JouleTex(w);
                    ans = "\\therefore W = " + JouleTex(w);
                    break;
                case Mode.P124_EnergySupply:
                    q1 = "একটি " + N(_a) + "mF এর ধারকে " + N(q) + " C চার্জ জমা আছে। ধারকটি কী পরিমাণ শক্তি সরবরাহ করতে পারবে?";
                    q2 = "এখানে,\nধারকত্ব, C = " + N(_a) + " mF = " + N(c) + " F\nচার্জ, Q = " + N(q) + " C\nশক্তি, W = ?";
                    q3 = "\\text{আমরা জানি, } W = \\frac{1}{2}CV^2 \\\\ = \\frac{1}{2}C(\\frac{Q}{C})^2 = \\frac{Q^2}{2C} \\\\ = \\frac{(" + T(q)
                        + ")^2}{2 \\times " + T(c) + "}\\ \\text{J} \\\\ = " + JouleTex(w);
                    ans = "\\therefore W = " + JouleTex(w);
                    break;
                case Mode.P127_BatteryEnergy:
                    q1 = N(c) + " F এর একটি ধারককে " + N(v) + " V ব্যাটারি দিয়ে চার্জিত করলে কি পরিমাণ শক্তি জমা হবে?";
                    q2 = "এখানে,\nধারকত্ব, C = " + N(c) + " F\nবিভব, V = " + N(v) + " V\nজমাকৃত শক্তি, W = ?";
                    q3 = "\\text{আমরা জানি, } W = \\frac{1}{2}CV^2 \\\\ = \\frac{1}{2} \\times " + T(c)
                        + "\\ \\text{F} \\times (" + T(v) + "\\ \\text{V})^2 \\\\ = " + JouleTex(w);
                    ans = "\\therefore W = " + JouleTex(w);
                    break;
                default:
                    // Repeats the conversions from Compute so the SI values can be printed in the
                    // given data.
                    double areaM2 = _a * 1e-4, dM = _b * 1e-3;
                    float kap = Kappa[_medium];
                    q1 = "নিজে একটি সমান্তরাল পাত ধারক বানাও: পাতের ক্ষেত্রফল " + N(_a) + " cm², পাত দুটির দূরত্ব "
                        + N(_b) + " mm, মাঝে " + MediumName[_medium] + "। একে " + N(v) + " V ব্যাটারিতে যুক্ত করলে ধারকত্ব, চার্জ ও শক্তি কত হবে?";
                    // Air (index 0) is printed with "=" because its κ is exactly 1, and the other
                    // media with "≈".
                    q2 = "এখানে,\nA = " + N(_a) + " cm² = " + N(areaM2) + " m²\nd = " + N(_b) + " mm = " + N(dM)
                        + " m\nমাধ্যম = " + MediumName[_medium] + ", κ " + (_medium == 0 ? "= " : "≈ ") + N(kap)
                        + "\nε₀ = 8.85 × 10<sup>-12</sup> C²N⁻¹m⁻²\nV = " + N(v) + " V\nC, Q, W = ?";
                    q3 = "C = \\frac{\\kappa \\epsilon_0 A}{d} = \\frac{" + T(kap) + " \\times 8.85 \\times 10^{-12} \\times "
                        + T(areaM2) + "}{" + T(dM) + "}\\ \\text{F} \\\\ = " + T(c) + "\\ \\text{F} \\\\ Q = CV = " + T(c)
                        + " \\times " + T(v) + " = " + T(q) + "\\ \\text{C} \\\\ W = \\frac{1}{2}CV^2 = " + T(w) + "\\ \\text{J}";
                    ans = "\\therefore C = " + T(c) + "\\ \\text{F}\\ \\text{(শুরুর ধারকের } " + T(c / CRef) + "\\ \\text{গুণ)}";
                    break;
            }
            ui.SetTexts(q1, q2, q3, ans);
            ui.SetResult(_playStart < 0f ? Answer() : "");
        }

        /// <summary>
        /// Progress p runs from 0 to 1 over playDuration and stays at 1 when not playing. The first
        /// 12% animates the switch, and u then maps p from 0.12..0.92 onto 0..1.
        /// </summary>
        private void Update()
        {
            bool playing = _playStart >= 0f;
            float p = playing ? Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(0.1f, playDuration)) : 1f;
            float u = Mathf.Clamp01((p - 0.12f) / 0.8f);
            // f is the exponential rise 1 − e^(−5u) divided by its value at u = 1, so f runs
            // exactly from 0 to 1. At u = 0.2 it is 0.632 / 0.993 ≈ 0.64.
            float f = (1f - Mathf.Exp(-5f * u)) / (1f - Mathf.Exp(-5f));
            // At rest, the charging modes show a full capacitor and the discharge mode shows an
            // empty one. During play, discharge runs the same curve downwards.
            float charge = Discharge ? (playing ? 1f - f : 0f) : (playing ? f : 1f);
            // Current follows e^(−5u): it is 1 at switch-on and falls to about 0.007. Outside the
            // flow window it is zero.
            float current = (playing && p > 0.12f && p < 0.92f) ? Mathf.Exp(-5f * u) : 0f;
            // The fraction of charge transferred so far, in either direction.
            float moved = Discharge ? 1f - charge : charge;

            Compute(out double c, out double v, out double q, out double w);
            // In the lab, plate size grows with √A; A = 100 cm² gives 1.2 × 0.5 = 0.6. The gap
            // scales with d/2 and is never below 0.2.
            ui.ShowCapacitor(new CapacitorLabUI.CapacitorView {
                charge = charge, current = current, moved = moved,
                switchOn = playing ? CapacitorLabUI.Smooth(p / 0.12f) : 1f, discharge = Discharge,
                showRatio = AskC,
                plateSize = IsLab ? 1.2f * Mathf.Sqrt(_a / 400f) : 1f,
                gapScale = IsLab ? Mathf.Max(0.2f, _b / 2) : 1f,
                medium = IsLab ? _medium : 0,
                mediumName = IsLab ? MediumName[_medium] + " (κ ≈ " + N(Kappa[_medium]) + ")" : "",
                C = c, V = v, Q = q, W = w
            });

            // The graph is optional, and the capacitor view is drawn either way.
            if (ui.graph)
            {
                // vNow = v × charge moves the current point along the line. In the lab, yNeed also
                // covers the starting capacitor's line. refC is 0, so no reference line is drawn,
                // while c is within 0.1% of CRef.
                ui.graph.ShowQV(new CapacitorGraph.QV {
                    title = Discharge ? "Q–V লেখচিত্র: সরবরাহকৃত শক্তি = ক্ষেত্রফল" : "Q–V লেখচিত্র: ঢাল = C, নিচের ক্ষেত্রফল = W",
                    yTitle = "Q (C)", qScale = 1,
                    c = c, vFinal = v, vNow = v * charge,
                    xNeed = v, yNeed = IsLab ? Math.Max(q, CRef * v) : q,
                    discharge = Discharge, showArea = true,
                    showSlope = AskC && !playing,
                    refC = (IsLab && Math.Abs(c / CRef - 1) > 0.001) ? CRef : 0,
                    refLabel = "শুরুর ধারক", lineLabel = ""
                });
            }

            ui.SetText(ui.stateText, playing ? Phase(p) : "");
            // Resetting _playStart to −1 ends play, so the answer is set only once.
            if (playing && p >= 1f) { _playStart = -1f; ui.SetResult(Answer()); }
        }

        /// <summary>
        /// Each threshold is an upper bound on progress. Phase returns the text of the first entry
        /// whose threshold exceeds p, and 1.01 catches p = 1.
        /// </summary>
        private static readonly (float t, string s)[] ChargePhases =
        {
            (0.12f, "সুইচ অন করা হচ্ছে"),
            (0.5f, "ইলেকট্রন + পাত থেকে ব্যাটারি হয়ে − পাতে যাচ্ছে"),
            (0.92f, "চার্জ বাড়ছে, প্রবাহ কমছে"),
            (1.01f, "ধারকের বিভব = ব্যাটারির বিভব: চার্জ জমা শেষ")
        };

        private static readonly (float t, string s)[] DischargePhases =
        {
            (0.12f, "সুইচ অন: ধারক বাল্বের সাথে যুক্ত"),
            (0.55f, "ধারক শক্তি সরবরাহ করছে, বাল্ব জ্বলছে"),
            (0.92f, "চার্জ ও বিভব কমছে, আলো ম্লান"),
            (1.01f, "ধারক খালি: পুরো শক্তি সরবরাহ শেষ")
        };

        private string Phase(float p)
        {
            var ph = Discharge ? DischargePhases : ChargePhases;
            foreach (var x in ph) if (p < x.t) return x.s;
            return ph[ph.Length - 1].s;
        }

        /// <summary>
        /// N formats numbers for plain text and T formats them for LaTeX, both through
        /// CapacitorLabUI.
        /// </summary>
        private static string N(double v) { return CapacitorLabUI.Num(v); }
        private static string T(double v) { return CapacitorLabUI.Tex(v); }
    }
}
