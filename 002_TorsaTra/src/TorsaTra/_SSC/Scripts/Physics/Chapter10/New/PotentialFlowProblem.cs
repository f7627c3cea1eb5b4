/*
 * Drives three textbook electric-potential exercises on a shared lab UI. Each mode gives five
 * generic float slots its own meaning, binds editable rows that write back into those slots, and
 * rebuilds the question, given data, LaTeX working and final answer on every change. Compute is
 * the single place that turns the slots into the two bodies' potentials, charges and names;
 * Refresh, Answer and Update all call it, so their output stays consistent. Play records a start
 * time, Update advances a normalised animation time each frame, and the answer stays hidden until
 * that time reaches 1.
 */
using UnityEngine;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// Problem mode for three worked potential problems. Attach alongside a
    /// <see cref="PotentialLabUI"/>: the editable inputs update the question, the given data
    /// and the solution; Play animates the charge flow between the two bodies and then shows the answer.
    /// </summary>
    public class PotentialFlowProblem : MonoBehaviour
    {
        /// <summary>
        /// Selects which slot meanings, UI rows and formulas are used; SetBookValues, OnEnable,
        /// Compute and Refresh each switch on it, and the last member falls into their default
        /// branch.
        /// </summary>
        public enum Mode
        {
            P116_WorkBetweenBodies,
            P117_WorkFromInfinity,
            P118_ForceToPotential,
        }

        public PotentialLabUI ui;
        public Mode mode = Mode.P116_WorkBetweenBodies;
        [Tooltip("বিশ্লেষণ অ্যানিমেশনের স্থায়িত্ব (সেকেন্ড)")]
        public float playDuration = 6f;

        /// <summary>
        /// Coulomb's constant in N m²/C², used only by the force-to-potential mode; the displayed
        /// working writes 9×10⁹ as literal text, so changing this value does not change what is
        /// shown.
        /// </summary>
        private const double K = 9e9;

        // editable inputs (start at the values from the book)
        private float _a, _b, _c, _d, _e;
        /// <summary>
        /// -1 marks idle; any non-negative value is the Time.time when Play was pressed, and both
        /// Refresh and Update read its sign to decide whether the answer is visible.
        /// </summary>
        private float _playStart = -1f;

        /// <summary>
        /// Slot meanings: for P116, _a and _b are W₁ and W₂, and _c and _d are q₁ and q₂. For P117,
        /// _a and _b are the works, _c is the test charge, and _d and _e are the body charges.
        /// Otherwise _a is q_A, _b is the distance and _c is the force. Slots a mode does not
        /// assign keep their previous values.
        /// </summary>
        private void SetBookValues()
        {
            switch (mode)
            {
                case Mode.P116_WorkBetweenBodies:
                    _a = 25f;
                    _b = 15f;
                    _c = 30f;
                    _d = 40f;
                    break;
                case Mode.P117_WorkFromInfinity:
                    _a = 200f;
                    _b = 300f;
                    _c = 5f;
                    _d = 200f;
                    _e = 400f;
                    break;
                default:
                    _a = 50f;
                    _b = 5f;
                    _c = 3.6e11f;
                    break;
            }
        }

        /// <summary>
        /// Unity calls Awake before the first OnEnable, so the first rows start from the book
        /// values; a later re-enable keeps whatever the user last entered.
        /// </summary>
        private void Awake()
        {
            SetBookValues();
        }

        private void OnEnable()
        {
            if (!ui) ui = GetComponentInParent<PotentialLabUI>();
            // With no wired UI the component disables itself, which also stops Update from calling
            // into it.
            if (!ui || !ui.IsWired) { enabled = false; return; }

            switch (mode)
            {
                case Mode.P116_WorkBetweenBodies:
                    // Each row callback writes its slot and rebuilds every text at once.
                    ui.SetRow(0, "q₁ কে q₂-এর ক্ষেত্রে আনতে কাজ, W₁ [J]", 0, 100, 1, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "q₂ কে q₁-এর ক্ষেত্রে আনতে কাজ, W₂ [J]", 0, 100, 1, _b, v => { _b = v; Refresh(); });
                    ui.SetRow(2, "q₁ বস্তুর চার্জ [C]", 1, 100, 1, _c, v => { _c = v; Refresh(); });
                    break;
                case Mode.P117_WorkFromInfinity:
                    ui.SetRow(0, "১ম বস্তুর ক্ষেত্রে আনতে কাজ, W₁ [J]", 0, 600, 10, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "২য় বস্তুর ক্ষেত্রে আনতে কাজ, W₂ [J]", 0, 600, 10, _b, v => { _b = v; Refresh(); });
                    ui.SetRow(2, "অসীম থেকে আনা চার্জ, q [C]", 1, 20, 1, _c, v => { _c = v; Refresh(); });
                    break;
                default:
                    ui.SetRow(0, "A বস্তুর চার্জ, q<sub>A</sub> [C]", 1, 100, 1, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "মধ্যবর্তী দূরত্ব, r [m]", 1, 20, 0.5f, _b, v => { _b = v; Refresh(); });
                    ui.SetRow(2, "মধ্যবর্তী বল, F [N]", 1e10f, 1e12f, 1e10f, _c, v => { _c = v; Refresh(); });
                    break;
            }

            // Clearing the result hides the answer while the animation runs; Update puts it back
            // when play finishes.
            ui.onPlay = () => { _playStart = Time.time; ui.SetResult(""); };
            // Restores the book values, then re-runs OnEnable so the rows are rebuilt with them
            // and the play state returns to idle.
            ui.onReset = () => { SetBookValues(); OnEnable(); };
            _playStart = -1f;
            Refresh();
        }

        /// <summary>
        /// With book values, P116 gives va = 15/40 = 0.375 V and vb = 25/30 ≈ 0.833 V. P117 gives
        /// va = 200/5 = 40 V and vb = 300/5 = 60 V.
        /// </summary>
        private void Compute(out double va, out double vb, out string nameA, out string nameB,
                             out double qa, out double qb)
        {
            switch (mode)
            {
                case Mode.P116_WorkBetweenBodies:
                    // V_{q₂} = W_1 / q_1 ; V_{q₁} = W_2 / q_2
                    va = _b / _d;
                    vb = _a / _c;
                    nameA = "q₁";
                    nameB = "q₂";
                    qa = _c;
                    qb = _d;
                    break;
                case Mode.P117_WorkFromInfinity:
                    va = _a / _c;
                    vb = _b / _c;
                    nameA = "১ম বস্তু";
                    nameB = "২য় বস্তু";
                    qa = _d;
                    qb = _e;
                    break;
                default:
                    qa = _a;
                    // The cast makes the product evaluate in double, not float. With book values
                    // this is 3.6e11×5×5/(9e9×50) = 20 C, so va = 9e10 V and vb = 3.6e10 V.
                    qb = (double)_c * _b * _b / (K * _a);   // F r^2 / (C q_A)
                    va = K * qa / _b;
                    vb = K * qb / _b;
                    nameA = "A";
                    nameB = "B";
                    break;
            }
        }

        private string Answer()
        {
            Compute(out double va, out double vb, out string na, out string nb, out double qa, out double qb);
            string s = PotentialLabUI.FlowAnswer(va, vb, na, nb);
            // Only the force mode appends the charge each body holds after joining, which is the
            // mean of the two charges: with book values (50+20)/2 = 35 C.
            if (mode == Mode.P118_ForceToPotential)
            {
                s += " যুক্ত করার পর প্রতিটিতে " + PotentialLabUI.Num((qa + qb) / 2.0) + " C।";
            }
            return s;
        }

        /// <summary>
        /// Builds the Bengali question and given-data text plus LaTeX working, where doubled
        /// backslashes produce LaTeX commands and \\\\ produces a line break.
        /// </summary>
        private void Refresh()
        {
            Compute(out double va, out double vb, out string na, out string nb, out double qa, out double qb);

            string q, khata, ans;
            switch (mode)
            {
                case Mode.P116_WorkBetweenBodies:
                    q = "q₁ (" + N(_c) + "C) ও q₂ (" + N(_d) + "C) ধনাত্মকভাবে আহিত দুটো বস্তুকে পরস্পর হতে 20m দূরত্বে স্থাপন করা হলো। q₁ বস্তুকে q₂ এর তড়িৎক্ষেত্রে এবং q₂ বস্তুকে q₁ এর তড়িৎক্ষেত্রে আনতে যথাক্রমে "
                        + N(_a) + "J এবং " + N(_b) + "J কাজ সম্পন্ন করতে হয়। q₁ ও q₂ কে পরিবাহী তার দ্বারা সংযুক্ত করলে ইলেকট্রনের প্রবাহ কেমন হবে?";
                    khata = "এখানে,\nW₁ = " + N(_a) + " J\nW₂ = " + N(_b) + " J\nq₁ = " + N(_c) + " C\nq₂ = " + N(_d) + " C\nবিভব = ?";
                    ans = "\\text{আমরা জানি, } V = \\frac{W}{q} \\\\ V_{q_2} = \\frac{W_1}{q_1} = \\frac{" + T(_a) + "}{" + T(_c) + "} = " + T(vb) + "\\ \\text{V} \\\\ V_{q_1} = \\frac{W_2}{q_2} = \\frac{" + T(_b) + "}{" + T(_d) + "} = " + T(va) + "\\ \\text{V}";
                    break;
                case Mode.P117_WorkFromInfinity:
                    q = N(_d) + "C ও " + N(_e) + "C আধানের দুটি বস্তুকে পরস্পর হতে 10m দূরত্বে স্থাপন করা হলো। অসীম হতে +" + N(_c) + "C আধানকে প্রথম ও দ্বিতীয় বস্তুর তড়িৎক্ষেত্রে আনতে কৃতকাজ যথাক্রমে "
                        + N(_a) + "J ও " + N(_b) + "J। বস্তুদ্বয়কে পরিবাহী তার দ্বারা যুক্ত করলে ইলেকট্রন প্রবাহের দিক কেমন হবে?";
                    khata = "এখানে,\nআধান, q = +" + N(_c) + " C\nকাজ, W₁ = " + N(_a) + " J\nকাজ, W₂ = " + N(_b) + " J\nV₁ = ?, V₂ = ?";
                    ans = "V_1 = \\frac{W_1}{q} = \\frac{" + T(_a) + "}{" + T(_c) + "} = " + T(va)
                        + "\\ \\text{V} \\\\ V_2 = \\frac{W_2}{q} = \\frac{" + T(_b) + "}{" + T(_c) + "} = " + T(vb) + "\\ \\text{V}";
                    break;
                default:
                    q = "A ও B বস্তুদ্বয় একই আকৃতির এবং একই উপাদান দ্বারা গঠিত। A-এর চার্জ +" + N(_a)
                        + " C, দূরত্ব " + N(_b) + " m, F = " + N(_c) + " N। 'A' ও 'B' বস্তুকে পরিবাহী তার দ্বারা "
                        + "যুক্ত করলে ইলেকট্রনের প্রবাহ কোন দিকে যাবে বিশ্লেষণ কর।";
                    khata = "এখানে,\nC = 9×10<sup>9</sup> Nm²C⁻²\nq<sub>A</sub> = +" + N(_a) + " C\nr = " + N(_b)
                        + " m\nF = " + N(_c) + " N\nV<sub>A</sub>, q<sub>B</sub>, V<sub>B</sub> = ?";
                    ans = "V_A = C\\frac{q_A}{r} = 9 \\times 10^{9} \\times \\frac{" + T(_a) + "}{" + T(_b) + "} = " + T(va)
                        + "\\ \\text{V} \\\\ q_B = \\frac{F r^2}{C q_A} = \\frac{" + T(_c) + " \\times " + T(_b) + "^2}{9 \\times 10^{9} \\times " + T(_a) + "} = " + T(qb)
                        + "\\ \\text{C} \\\\ V_B = C\\frac{q_B}{r} = " + T(vb) + "\\ \\text{V}";
                    break;
            }

            ui.SetTexts(q, khata, ans, "\\text{" + PotentialLabUI.FlowAnswer(va, vb, na, nb) + "}");
            ui.SetText(ui.labelA, na + "\n" + N(qa) + " C");
            ui.SetText(ui.labelB, nb + "\n" + N(qb) + " C");
            ui.Tint(ui.sphereA, ui.positiveColor);   // both bodies are positive
            ui.Tint(ui.sphereB, ui.positiveColor);

            // While play is in progress the result stays blank, so editing inputs mid-animation
            // does not reveal the answer early.
            ui.SetResult(_playStart < 0f ? Answer() : "");
        }

        private void Update()
        {
            bool playing = _playStart >= 0f;
            // Idle frames pass t = 1 with playing false, so the flow view shows its finished
            // state. During play, t grows from 0 and may overshoot 1 on the final frame.
            float t = playing ? (Time.time - _playStart) / playDuration : 1f;

            Compute(out double va, out double vb, out string na, out string nb, out double qa, out double qb);
            ui.ShowFlow(va, vb, t, playing, na, nb);

            // Resetting the sentinel ends play, so the answer is written only on the frame that
            // first reaches t ≥ 1.
            if (playing && t >= 1f)
            {
                _playStart = -1f;
                ui.SetResult(Answer());
            }
        }

        /// <summary>
        /// N formats numbers for plain text and T formats them for LaTeX, both through the UI's
        /// formatters.
        /// </summary>
        private static string N(double v) { return PotentialLabUI.Num(v); }
        private static string T(double v) { return PotentialLabUI.Tex(v); }
    }
}
