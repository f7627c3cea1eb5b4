/*
 * Runs one of three electrostatics textbook problems in a PotentialLabUI, chosen by mode:
 * potential-to-charge force balance at a midpoint, the force between two spheres before and after
 * touching, and the shift of the neutral point after touching. The three fields _a, _b and _c hold
 * the current inputs, and what they mean depends on mode. OnEnable binds three UI rows to those
 * fields, and every change calls Refresh, which rewrites the problem text, the working and the
 * result. Update animates the selected problem from the moment Play sets _playStart, over Duration
 * seconds, and shows Answer when it ends. While idle, it draws the final frame.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    public class PotentialChargeProblem : MonoBehaviour
    {
        /// <summary>
        /// Each switch sends any value other than the first two to the P121 branch through default.
        /// </summary>
        public enum Mode { P119_MidpointEquilibrium, P120_TouchForce, P121_NeutralPoint }

        public PotentialLabUI ui;
        public Mode mode;

        [Header("১১৯ (স্থির মান)")]
        public float radiusA = 0.15f;   // m
        public float radiusB = 0.5f;    // m
        public float centerDistance = 4f;   // m

        [Header("১২০ (স্থির মান)")]
        public float radius1Cm = 3f;
        public float radius2Cm = 4f;

        [Header("Animation")]
        public float maxArrowLength = 2.5f;
        public float driftDistance = 0.6f;

        /// <summary>
        /// Coulomb constant k in N·m²/C², shared by all three problems.
        /// </summary>
        private const double K = 9e9;

        // input values per mode
        private float _a, _b, _c;
        /// <summary>
        /// A negative value means idle. Play stores Time.time here, and Update sets it back to -1
        /// once the animation completes.
        /// </summary>
        private float _playStart = -1f;

        /// <summary>
        /// Seconds used to turn elapsed time into the normalized progress t, where 0 is the start
        /// and 1 is the end.
        /// </summary>
        private float Duration => mode == Mode.P119_MidpointEquilibrium ? 5f : 6.5f;

        /// <summary>
        /// Loads the textbook inputs for the current mode. For P119 they are V_A, V_B (volts) and
        /// Q_C (coulombs); for P120, q1, q2 and the surface-to-surface gap in metres; for P121, qP,
        /// qQ and the centre distance in metres.
        /// </summary>
        private void SetBookValues()
        {
            switch (mode)
            {
                case Mode.P119_MidpointEquilibrium: _a = 12f; _b = 18f; _c = 5f; break;
                case Mode.P120_TouchForce: _a = -10f; _b = 31f; _c = 4f; break;
                default: _a = 70f; _b = -30f; _c = 1f; break;
            }
        }

        private void Awake()
        {
            SetBookValues();
        }

        private void OnEnable()
        {
            // Falls back to a PotentialLabUI on a parent object when none was assigned in the
            // inspector.
            if (!ui)
            {
                ui = GetComponentInParent<PotentialLabUI>();
            }

            // Disabling the component stops Unity from calling Update, so nothing draws against a
            // missing or unwired UI.
            if (!ui || !ui.IsWired)
            {
                enabled = false;
                return;
            }

            switch (mode)
            {
                case Mode.P119_MidpointEquilibrium:
                    // Each row gets a label, numeric bounds, a step and a starting value. Its
                    // callback writes the field and recomputes everything straight away.
                    ui.SetRow(0, "A গোলকের বিভব, V<sub>A</sub> [V]", 1f, 50f, 1f, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "B গোলকের বিভব, V<sub>B</sub> [V]", 1f, 50f, 1f, _b, v => { _b = v; Refresh(); });
                    ui.SetRow(2, "মধ্যবিন্দুর চার্জ, Q<sub>C</sub> [C]", 1f, 20f, 1f, _c, v => { _c = v; Refresh(); });
                    // Sphere sizes are scaled to the larger radius. The bigger sphere gets 1.2,
                    // and with the defaults A gets 0.5 + 0.7·0.15/0.5 = 0.71.
                    float rMax = Mathf.Max(radiusA, radiusB);
                    ui.PlaceSphere(ui.sphereA, ui.HomeA, 0.5f + 0.7f * radiusA / rMax, 1);
                    ui.PlaceSphere(ui.sphereB, ui.HomeB, 0.5f + 0.7f * radiusB / rMax, 1);
                    break;
                case Mode.P120_TouchForce:
                    ui.SetRow(0, "A গোলকের চার্জ, q₁ [C]", -50f, 50f, 1f, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "B গোলকের চার্জ, q₂ [C]", -50f, 50f, 1f, _b, v => { _b = v; Refresh(); });
                    ui.SetRow(2, "পৃষ্ঠ থেকে পৃষ্ঠের দূরত্ব [m]", 1f, 10f, 0.5f, _c, v => { _c = v; Refresh(); });
                    break;
                default:
                    ui.SetRow(0, "P গোলকের চার্জ, q<sub>P</sub> [C]", -100f, 100f, 1f, _a, v => { _a = v; Refresh(); });
                    ui.SetRow(1, "Q গোলকের চার্জ, q<sub>Q</sub> [C]", -100f, 100f, 1f, _b, v => { _b = v; Refresh(); });
                    ui.SetRow(2, "কেন্দ্রদ্বয়ের দূরত্ব [m]", 0.5f, 5f, 0.1f, _c, v => { _c = v; Refresh(); });
                    break;
            }

            // Clearing the result on Play keeps the answer hidden until Update reveals it at the
            // end.
            ui.onPlay = () => { _playStart = Time.time; ui.SetResult(""); };
            // Reset restores the book values and re-runs OnEnable, so the rows are rebuilt with
            // those values and the callbacks are registered again.
            ui.onReset = () => { SetBookValues(); OnEnable(); };
            // Starts idle, so the first frame shows the finished state together with its answer.
            _playStart = -1f;
            Refresh();
        }

        private void Refresh()
        {
            switch (mode)
            {
                case Mode.P119_MidpointEquilibrium: Refresh119(); break;
                case Mode.P120_TouchForce: Refresh120(); break;
                default: Refresh121(); break;
            }
        }

        private void Update()
        {
            bool playing = _playStart >= 0f;
            // When idle, t is fixed at 1, so each frame redraws the final state of the animation.
            float t = playing ? (Time.time - _playStart) / Duration : 1f;
            switch (mode)
            {
                case Mode.P119_MidpointEquilibrium: Animate119(t); break;
                case Mode.P120_TouchForce: Animate120(t, playing); break;
                default: Animate121(t, playing); break;
            }

            // The run ends on the first frame where t reaches 1, which then publishes the answer.
            if (playing && t >= 1f)
            {
                _playStart = -1f;
                ui.SetResult(Answer());
            }
        }

        private string Answer()
        {
            switch (mode)
            {
                case Mode.P119_MidpointEquilibrium:
                    return Balanced
                        ? "মধ্যবিন্দুতে চার্জটি সাম্যাবস্থায় থাকবে।"
                        : "মধ্যবিন্দুতে চার্জটি সাম্যাবস্থায় থাকবে না।";
                case Mode.P120_TouchForce:
                    return "স্পর্শের আগে " + N(Math.Abs(ForceBefore)) + " N " + Kind(ForceBefore)
                        + "; পরে " + N(Math.Abs(ForceAfter)) + " N " + Kind(ForceAfter) + "।";
                default:
                    return Shift == null
                        ? "এই মানে নিরপেক্ষ বিন্দুর সরণ নির্ণয় করা যায় না।"
                        : "নিরপেক্ষ বিন্দু " + N(Shift.Value) + " m সরে দুই গোলকের মধ্যবিন্দুতে আসবে।";
            }
        }

        // ---------------- problem 119 ----------------

        private double QA => _a * radiusA / K;
        /// <summary>
        /// A sphere's potential is V = kQ/r, so Q = V·r/k. With the defaults, Q_A = 12·0.15/9e9 =
        /// 2e-10 C and Q_B = 18·0.5/9e9 = 1e-9 C.
        /// </summary>
        private double QB => _b * radiusB / K;
        private double Half => centerDistance / 2;
        /// <summary>
        /// Both forces act over half the centre distance. With the defaults, d = 2 m, F_AC =
        /// 9e9·2e-10·5/4 = 2.25 N and F_BC = 11.25 N, so Net = 9 N.
        /// </summary>
        private double FAC => K * QA * _c / (Half * Half);
        private double FBC => K * QB * _c / (Half * Half);
        private double Net => FBC - FAC;
        /// <summary>
        /// Uses a relative tolerance of the larger force. Because the radii are fixed, balance
        /// requires V_A·r_A = V_B·r_B; for example V_A = 50 with V_B = 15 at the default radii.
        /// </summary>
        private bool Balanced => Math.Abs(Net) < 1e-6 * Math.Max(FAC, FBC);

        /// <summary>
        /// SetTexts receives four parts in order: the problem statement, the given data, the LaTeX
        /// working and the boxed conclusion.
        /// </summary>
        private void Refresh119()
        {
            ui.SetTexts(
                N(radiusA) + "m ও " + N(radiusB) + "m ব্যাসার্ধের দুইটি চার্জিত গোলকের বিভব " + N(_a) + "V ও " + N(_b)
                + "V। এদের কেন্দ্রের মধ্যবর্তী দূরত্ব " + N(centerDistance) + "m। গোলকদ্বয়ের কেন্দ্র সংযোজক রেখার মধ্যবিন্দুতে "
                + N(_c) + "C আধান স্থাপন করলে সেটি সাম্যাবস্থায় থাকবে কি?",
                "এখানে,\nr<sub>A</sub> = " + N(radiusA) + " m, V<sub>A</sub> = " + N(_a) + " V"
                + "\nr<sub>B</sub> = " + N(radiusB) + " m, V<sub>B</sub> = " + N(_b) + " V\nQ<sub>C</sub> = " + N(_c)
                + " C\nd = " + N(centerDistance) + "/2 = " + N(Half) + " m",
                "Q_A = \\frac{V_A r_A}{k} = " + T(QA) + "\\ \\text{C}, \\quad "
                + "Q_B = \\frac{V_B r_B}{k} = " + T(QB) + "\\ \\text{C} \\\\ "
                + "F_{AC} = k\\frac{Q_A Q_C}{d^2} = " + T(FAC) + "\\ \\text{N} \\\\ "
                + "F_{BC} = k\\frac{Q_B Q_C}{d^2} = " + T(FBC) + "\\ \\text{N}",
                (Balanced ? "F_{AC} = F_{BC}" : "F_{AC} \\neq F_{BC}") + " \\Rightarrow \\text{" + Answer() + "}");
            ui.SetText(ui.labelA, "A\n" + N(QA) + " C");
            ui.SetText(ui.labelB, "B\n" + N(QB) + " C");
            ui.SetText(ui.labelC, "C · " + N(_c) + " C");
            // The answer appears at once when idle, but stays blank during playback so it does not
            // spoil the animation.
            ui.SetResult(_playStart < 0f ? Answer() : "");
        }

        private void Animate119(float t)
        {
            // The phases run over windows of t: C drops in from 1.5 units above the line (0–0.25),
            // the two force arrows grow (0.25–0.6), the net arrow appears (0.6–0.8), and C drifts
            // (0.8–1).
            float show = PotentialLabUI.Smooth(t / 0.25f);
            float slide = PotentialLabUI.Smooth((t - 0.25f) / 0.35f);
            float forcesIn = PotentialLabUI.Smooth((t - 0.6f) / 0.2f);
            float drift = PotentialLabUI.Smooth((t - 0.8f) / 0.2f);
            Vector3 axis = ui.Axis;
            // A positive Net means F_BC dominates, and F_BC points along -axis toward A, so C
            // drifts that way.
            float dir = Net > 0 ? -1f : 1f;
            Vector3 c = ui.OnLine(0.5f) + Vector3.up * (1 - show) * 1.5f
                        + axis * (Balanced ? 0f : dir * drift * driftDistance);
            ui.PlaceSphere(ui.sphereC, c, 1f, _c);
            // Arrows are sized against the larger force, so the longest one equals maxArrowLength.
            // With the defaults, the F_AC arrow is 2.5·2.25/11.25 = 0.5 units.
            float max = (float)Math.Max(FAC, FBC);
            Vector3 lift = Vector3.up * 0.5f;
            ui.PointArrow(ui.arrow1, c + lift, axis, maxArrowLength * (float)FAC / max * slide, ui.forceColor);
            ui.PointArrow(ui.arrow2, c + lift, -axis, maxArrowLength * (float)FBC / max * slide, ui.fieldColor);
            ui.PointArrow(ui.arrow3, c + lift * 2.4f, axis * dir,
                Balanced ? 0f : maxArrowLength * (float)Math.Abs(Net) / max * forcesIn, Color.white);
            ui.ShowGauges(_a, _b, ui.positiveColor, ui.positiveColor, N(_a) + " V", N(_b) + " V");
            ui.SetText(ui.stateText,
                "F<sub>AC</sub> = " + N(FAC * slide) + " N (হলুদ, B-এর দিকে) · F<sub>BC</sub> = " + N(FBC * slide)
                + " N (সবুজ, A-এর দিকে)"
                + (forcesIn > 0f && !Balanced ? " · লব্ধি = " + N(Math.Abs(Net)) + " N" : ""));
            if (ui.graph)
            {
                ui.graph.ShowBars("মধ্যবিন্দু C-তে বল", new[] { "F<sub>AC</sub>", "F<sub>BC</sub>", "লব্ধি" },
                    new[] { FAC * slide, FBC * slide, Math.Abs(Net) * forcesIn },
                    new[] { ui.forceColor, ui.fieldColor, Color.white }, Math.Max(FAC, FBC), false,
                    "F (N)", double.NaN, null, null, -1);
            }
        }

        // ---------------- problem 120 ----------------

        private double R1 => radius1Cm / 100.0;
        private double R2 => radius2Cm / 100.0;
        /// <summary>
        /// Distance between centres. With the defaults it is 0.03 + 4 + 0.04 = 4.07 m.
        /// </summary>
        private double D => R1 + _c + R2;
        private double Total => _a + _b;
        /// <summary>
        /// After contact the two spheres share one potential, so Q/r is equal and the total charge
        /// splits in proportion to the radii. With the defaults, 21 C splits into 9 C and 12 C.
        /// </summary>
        private double Q1 => Total * R1 / (R1 + R2);
        private double Q2 => Total * R2 / (R1 + R2);
        /// <summary>
        /// The force is kept signed: negative means attraction and positive means repulsion. With
        /// the defaults, the force is attractive before contact (-10·31 &lt; 0) and repulsive after
        /// (9·12 &gt; 0).
        /// </summary>
        private double ForceBefore => K * _a * _b / (D * D);
        private double ForceAfter => K * Q1 * Q2 / (D * D);

        /// <summary>
        /// Turns the sign of a force into the Bengali word for attraction, repulsion, or no force.
        /// </summary>
        private static string Kind(double f)
        {
            return f < 0 ? "আকর্ষণ" : (f > 0 ? "বিকর্ষণ" : "কোনো বল নেই");
        }

        private void Refresh120()
        {
            ui.SetTexts(
                "ব্যাসার্ধ " + N(radius1Cm) + "cm ও " + N(radius2Cm) + "cm এর দুটি গোলক A (" + S(_a) + "C) ও B ("
                + S(_b) + "C), মাঝে " + N(_c) + " m ফাঁকা। A ও B গোলকদ্বয় স্পর্শ করে যথাস্থানে রেখে দিলে এদের "
                + "মধ্যকার বলের কী পরিবর্তন হবে?",
                "এখানে,\nq₁ = " + S(_a) + " C, q₂ = " + S(_b) + " C\nr₁ = " + N(R1) + " m, r₂ = " + N(R2) + " m"
                + "\nd = " + N(R1) + " + " + N(_c) + " + " + N(R2) + " = " + N(D) + " m",
                "\\text{পূর্বে: } F = k\\frac{q_1 q_2}{d^2} = " + T(ForceBefore) + "\\ \\text{N} \\\\ "
                + "\\text{পরে: } Q_1 + Q_2 = " + T(Total) + ",\\ \\frac{Q_1}{r_1} = \\frac{Q_2}{r_2} \\\\ "
                + "Q_1 = " + T(Q1) + "\\ \\text{C},\\ Q_2 = " + T(Q2) + "\\ \\text{C} \\\\ "
                + "F' = k\\frac{Q_1 Q_2}{d^2} = " + T(ForceAfter) + "\\ \\text{N}",
                "\\text{" + Answer() + "}");
            ui.SetResult(_playStart < 0f ? Answer() : "");
        }

        private void Animate120(float t, bool playing)
        {
            // The spheres move together over 0–0.3 and apart over 0.5–0.8. Charge flows between
            // them during 0.3–0.5, while they touch, and the shown force switches to the after
            // value at 0.5.
            float bothIn = PotentialLabUI.Smooth(t / 0.3f) * (1 - PotentialLabUI.Smooth((t - 0.5f) / 0.3f));
            float redistribute = playing ? PotentialLabUI.Smooth((t - 0.3f) / 0.2f) : 1f;
            bool after = !playing || t >= 0.5f;
            Vector3 mid = ui.OnLine(0.5f);
            Vector3 axis = ui.Axis;
            double qa = _a + (Q1 - _a) * redistribute;
            double qb = _b + (Q2 - _b) * redistribute;
            // The visual size grows with the radius in centimetres: 3 cm gives 0.9 and 4 cm gives
            // 1.0.
            ui.PlaceSphere(ui.sphereA, ui.HomeA, 0.6f + 0.1f * radius1Cm, qa);
            ui.PlaceSphere(ui.sphereB, ui.HomeB, 0.6f + 0.1f * radius2Cm, qb);
            float ra = ui.SphereRadius(ui.sphereA);
            float rb = ui.SphereRadius(ui.sphereB);
            // At full bothIn, each centre sits one radius from the midpoint, so the two surfaces
            // meet exactly there.
            ui.sphereA.position = Vector3.Lerp(ui.HomeA, mid - axis * ra, bothIn);
            ui.sphereB.position = Vector3.Lerp(ui.HomeB, mid + axis * rb, bothIn);
            ui.SetText(ui.labelA, "A\n" + S(qa) + " C");
            ui.SetText(ui.labelB, "B\n" + S(qb) + " C");
            double shown = after ? ForceAfter : ForceBefore;
            // Arrows are hidden while the spheres are close together (0.28–0.8 of a run) and
            // whenever the force is exactly zero.
            bool forceArrows = (!playing || t < 0.28f || t > 0.8f) && shown != 0;
            if (forceArrows)
            {
                float max = (float)Math.Max(Math.Abs(ForceBefore), Math.Abs(ForceAfter));
                // The 0.4 base keeps even a small force visible beside the larger one.
                float len = 0.4f + maxArrowLength * (float)Math.Abs(shown) / max;
                bool attract = shown < 0;
                Color tint = attract ? ui.fieldColor : ui.forceColor;
                // For attraction, the arrows start at the inner surfaces and point toward each
                // other. For repulsion, they start at the outer surfaces and point away.
                ui.PointArrow(ui.arrow1, ui.sphereA.position + axis * (attract ? ra : -ra), attract ? axis : -axis, len, tint);
                ui.PointArrow(ui.arrow2, ui.sphereB.position + axis * (attract ? -rb : rb), attract ? -axis : axis, len, tint);
            }
            else
            {
                ui.HideArrows();
            }
            ui.SetText(ui.stateText, (after ? "স্পর্শের পরে · " : "স্পর্শের আগে · ") + Kind(shown) + ": " + N(Math.Abs(shown)) + " N");
            if (ui.graph)
            {
                // The after-contact bar grows only once the spheres start separating, from 0.5 to
                // 0.8.
                float charge = playing ? PotentialLabUI.Smooth((t - 0.5f) / 0.3f) : 1f;
                ui.graph.ShowBars("বল: ঋণাত্মক = আকর্ষণ, ধনাত্মক = বিকর্ষণ",
                    new[] { "স্পর্শের আগে", "স্পর্শের পরে" },
                    new[] { ForceBefore, ForceAfter * charge },
                    new[] { ForceBefore < 0 ? ui.fieldColor : ui.forceColor, ForceAfter < 0 ? ui.fieldColor : ui.forceColor },
                    Math.Max(Math.Abs(ForceBefore), Math.Abs(ForceAfter)), true,
                    "F (N)", double.NaN, null, null, -1);
            }
        }

        // ---------------- problem 121 ----------------

        private double Each => (_a + _b) / 2;
        /// <summary>
        /// Gives the neutral point's position along the line, measured from P toward Q, with Q at
        /// _c. For like charges the point lies between them at d·√|a|/(√|a|+√|b|). For unlike
        /// charges it lies beyond the smaller charge. It is null when either charge is zero, or
        /// when unlike charges have equal magnitude. With the defaults (70, -30, 1 m), x = 1 +
        /// 1/(√70/√30 − 1) ≈ 2.896 m.
        /// </summary>
        private double? Before => _a == 0f || _b == 0f ? (double?)null
            : _a * _b > 0
                ? (double?)(_c * Math.Sqrt(Math.Abs(_a)) / (Math.Sqrt(Math.Abs(_a)) + Math.Sqrt(Math.Abs(_b))))
                : Math.Abs(Math.Sqrt(Math.Abs(_a)) - Math.Sqrt(Math.Abs(_b))) < 1e-9 ? (double?)null
                : (Math.Sqrt(Math.Abs(_a)) > Math.Sqrt(Math.Abs(_b))
                    ? (double?)(_c + _c / (Math.Sqrt(Math.Abs(_a)) / Math.Sqrt(Math.Abs(_b)) - 1))
                    : -(double?)(_c / (Math.Sqrt(Math.Abs(_b)) / Math.Sqrt(Math.Abs(_a)) - 1)));
        /// <summary>
        /// After contact the identical spheres carry equal charges, so the neutral point is the
        /// midpoint. It is null when the shared charge is zero.
        /// </summary>
        private double? After => Each == 0 ? (double?)null : _c / 2;
        /// <summary>
        /// With the defaults, the shift is |2.896 − 0.5| ≈ 2.396 m.
        /// </summary>
        private double? Shift => Before == null || After == null ? (double?)null : Math.Abs(Before.Value - After.Value);

        private void Refresh121()
        {
            double? x = Before;
            // A value above _c is reported as its distance beyond Q, and a negative value as its
            // distance beyond P. The defaults give 1.896 m beyond Q.
            string where = x == null ? "\\text{কোনো নিরপেক্ষ বিন্দু নেই}"
                : x > _c ? "\\text{Q থেকে বাইরে } x = " + T(x.Value - _c) + "\\ \\text{m}"
                : x < 0 ? "\\text{P থেকে বাইরে } x = " + T(-x.Value) + "\\ \\text{m}"
                : "\\text{P থেকে } x = " + T(x.Value) + "\\ \\text{m}";
            ui.SetTexts("P ও Q একই উপাদান দ্বারা গঠিত সমান ব্যাসার্ধের গোলক (" + S(_a) + " C ও " + S(_b) + " C), দূরত্ব "
                        + N(_c) + " m। চার্জদ্বয় স্পর্শ করিয়ে পূর্বের অবস্থায় রেখে দিলে নিরপেক্ষ বিন্দুর অবস্থান কীরূপ পরিবর্তন হবে?",
                "এখানে,\nq<sub>P</sub> = " + S(_a) + " C\nq<sub>Q</sub> = " + S(_b) + " C\nদূরত্ব = " + N(_c)
                + " m\nk = 9 × 10<sup>9</sup> Nm²C⁻²",
                "\\text{পূর্বে: } E_P = E_Q \\Rightarrow " + where + " \\\\ "
                + "\\text{পরে: } Q_P = Q_Q = \\frac{" + T(_a) + " + (" + T(_b) + ")}{2} = " + T(Each)
                + "\\ \\text{C} \\\\ \\text{নিরপেক্ষ বিন্দু মধ্যবিন্দুতে, Q থেকে } " + T(_c / 2) + "\\ \\text{m}",
                Shift == null ? "\\text{—}" : "\\therefore \\boxed{AA' = " + T(Shift.Value) + "\\ \\text{m}}");
            ui.SetResult(_playStart < 0f ? Answer() : "");
        }

        private void Animate121(float t, bool playing)
        {
            double? before = Before;
            double? after = After;
            // The plotted range spans both spheres and both neutral points, plus a margin of 35%
            // of _c. With the defaults, lo = -0.35 and hi ≈ 3.246, and On maps metres onto the
            // fraction along the UI line.
            float lo = Mathf.Min(0f, (float)(before ?? 0), (float)(after ?? 0)) - 0.35f * _c;
            float hi = Mathf.Max(_c, (float)(before ?? _c), (float)(after ?? _c)) + 0.35f * _c;
            Vector3 On(double m) => ui.OnLine((float)((m - lo) / (hi - lo)));

            // Q swings toward P (0.3–0.42) and back (0.42–0.55). Its charges equalise while it is
            // near P (0.38–0.46), then the new marker slides over 0.55–0.9.
            float flip = PotentialLabUI.Smooth((t - 0.3f) / 0.12f) * (1 - PotentialLabUI.Smooth((t - 0.42f) / 0.13f));
            float equalise = playing ? PotentialLabUI.Smooth((t - 0.38f) / 0.08f) : 1f;
            float markers = playing ? PotentialLabUI.Smooth((t - 0.55f) / 0.35f) : 1f;
            // The before-contact view shows only during playback. When idle, the scene jumps
            // straight to the after state.
            bool beforePhase = playing && t < 0.55f;

            double qP = _a + (Each - _a) * equalise;
            double qQ = _b + (Each - _b) * equalise;
            Vector3 p = On(0);
            Vector3 q = Vector3.Lerp(On(_c), p + ui.Axis * 1.2f, flip);
            ui.PlaceSphere(ui.sphereA, p, 0.8f, qP);
            ui.PlaceSphere(ui.sphereB, q, 0.8f, qQ);
            ui.SetText(ui.labelA, "P\n" + S(qP) + " C");
            ui.SetText(ui.labelB, "Q\n" + S(qQ) + " C");

            // The original neutral point stays marked in every phase, whenever it exists.
            ui.SetMarker(ui.markerA, before == null ? Vector3.zero : On(before.Value), before != null);
            if (before != null && beforePhase)
            {
                Vector3 at = On(before.Value);
                ui.PointArrow(ui.arrow1, at + Vector3.up * 0.3f, ui.Axis, 0.8f, ui.positiveColor);
                ui.PointArrow(ui.arrow2, at - Vector3.up * 0.3f, -ui.Axis, 0.8f, ui.negativeColor);
            }
            else
            {
                PotentialLabUI.SetActive(ui.arrow1, false);
                PotentialLabUI.SetActive(ui.arrow2, false);
            }

            if (after != null && !beforePhase)
            {
                // If there was no original point, the new marker appears directly at the midpoint
                // instead of sliding.
                Vector3 start = before != null ? On(before.Value) : On(after.Value);
                ui.SetMarker(ui.markerA2, Vector3.Lerp(start, On(after.Value), markers), true);
            }
            else ui.SetMarker(ui.markerA2, Vector3.zero, false);
            if (Shift != null && !beforePhase && markers >= 1)
            {
                // Shift is non-null only when both Before and After are, so both Values exist
                // here.
                Vector3 from = On(before.Value);
                Vector3 to = On(after.Value);
                ui.PointArrow(ui.arrow3, from - Vector3.up * 0.9f, to - from, Vector3.Distance(from, to), Color.white);
            }
            else PotentialLabUI.SetActive(ui.arrow3, false);

            ui.SetText(ui.stateText, beforePhase
                ? "স্পর্শের আগে · নিরপেক্ষ বিন্দু A (হলুদ): দুই E সমান ও বিপরীত"
                : (Shift == null
                    ? "স্পর্শের পরে"
                    : "স্পর্শের পরে · নতুন নিরপেক্ষ বিন্দু A′ (সবুজ) · সরণ AA′ = " + N(Shift.Value) + " m"));

            if (ui.graph)
            {
                // Signed field along the axis. Each term has magnitude k·q/distance² and takes the
                // sign of the side of the charge that x lies on, so a positive result points
                // toward +x for positive charges.
                double EAt(double x) => K * qP * Math.Sign(x) / (x * x) + K * qQ * Math.Sign(x - _c) / ((x - _c) * (x - _c));
                var markerList = new List<PotentialGraph.Marker>();
                if (before != null && beforePhase)
                {
                    markerList.Add(new PotentialGraph.Marker(before.Value, ui.forceColor, "A"));
                }

                if (after != null && !beforePhase)
                {
                    // Follows the same interpolation as markerA2, from the old neutral point to
                    // the midpoint.
                    markerList.Add(new PotentialGraph.Marker((before ?? after.Value) + (after.Value - (before ?? after.Value)) * markers, ui.fieldColor, "A′"));
                }

                ui.graph.ShowCurve("রেখা বরাবর লব্ধি তড়িৎ প্রাবল্য E(x)", "x (m), P থেকে", "E (N/C)",
                    EAt, lo, hi, K * Math.Max(Math.Abs(_a), Math.Abs(_b)) / ((hi - lo) * (hi - lo)) * 0.01,
                    new[]
                    {
                        new PotentialGraph.Marker(0, qP >= 0 ? ui.positiveColor : ui.negativeColor, "P"),
                        new PotentialGraph.Marker(_c, qQ >= 0 ? ui.positiveColor : ui.negativeColor, "Q")
                    },
                    markerList.ToArray());
            }
        }

        /// <summary>
        /// Number formatting goes through PotentialLabUI: N for plain text, T inside LaTeX strings,
        /// and S for charges shown with their sign.
        /// </summary>
        private static string N(double v) => PotentialLabUI.Num(v);
        private static string T(double v) => PotentialLabUI.Tex(v);
        private static string S(double v) => PotentialLabUI.Signed(v);
    }
}
