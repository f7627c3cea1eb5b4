/*
 * Drives the sphere scene for two worked problems on a metal sphere's capacitance C = r/k, each
 * compared against a fixed second sphere. Sliders set the radius and a test charge. Refresh
 * recomputes through Compute and writes the question and working. After Play, Update fills the
 * sphere's charge linearly while the Q–V graph draws this sphere's line beside the comparison
 * line. The answer shows at rest and when the animation finishes, and Reset reloads the book
 * values and reruns OnEnable.
 */
using System;
using UnityEngine;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// Chapter 10 — গোলকের ধারকত্ব: a metal sphere, C = r/k, and comparing spheres
    /// (capacitance ∝ radius). Uses the sphere scene: the sphere charges while the
    /// Q–V graph shows the same Q/V ratio throughout.
    /// </summary>
    public class SphereCapacitanceProblem : MonoBehaviour
    {
        public enum Mode { P125_MetalSphere, P126_LargeSphere }

        public CapacitorLabUI ui;
        public Mode mode;
        /// <summary>
        /// Update treats any duration below 0.1 s as 0.1 s.
        /// </summary>
        [Tooltip("On-screen play duration in seconds.")] public float playDuration = 6.5f;

        /// <summary>
        /// Coulomb's constant k in N m² C⁻².
        /// </summary>
        private const double K = 9e9;

        /// <summary>
        /// The comparison radius is the other mode's book radius: 50 cm for P125 (book value 8 cm)
        /// and 8 cm for P126 (book value 50 cm).
        /// </summary>
        private float CompareCm => mode == Mode.P125_MetalSphere ? 50 : 8;

        /// <summary>
        /// Holds the Time.time when Play was pressed, or −1 at rest, which makes Refresh show the
        /// answer and Update draw a full charge.
        /// </summary>
        private float _playStart = -1f;
        /// <summary>
        /// Radius in cm and test charge in nC, as the sliders show them.
        /// </summary>
        private float _r, _q;

        private void SetBookValues()
        {
            _r = mode == Mode.P125_MetalSphere ? 8 : 50;
            _q = 10f;
        }

        private void Awake() { SetBookValues(); }

        private void OnEnable()
        {
            if (!ui) ui = GetComponentInParent<CapacitorLabUI>();
            if (!ui || !ui.IsWired) { enabled = false; return; }
            ui.UseSphereScene();
            ui.HideMedium();
            ui.HideRow(2);
            ui.SetRow(0, "গোলকের ব্যাসার্ধ, r [cm]", 1, 100, 1f, _r, v => { _r = v; Refresh(); });
            ui.SetRow(1, "পরীক্ষার জন্য দেওয়া চার্জ, Q [nC]", 1, 50, 1f, _q, v => { _q = v; Refresh(); });
            ui.onPlay = () => { _playStart = Time.time; ui.SetResult(""); };
            // Reset reloads the book radius and charge, then rebuilds the sliders through
            // OnEnable.
            ui.onReset = () => { SetBookValues(); OnEnable(); };
            _playStart = -1f;
            Refresh();
        }

        /// <summary>
        /// Converts cm to m and nC to C, then applies C = r/k and V = kQ/r to both spheres. With r
        /// = 8 cm and Q = 10 nC, C ≈ 8.89e-12 F and V = 9e9 × 1e-8 / 0.08 = 1125 V, while the 50 cm
        /// sphere gets V = 180 V. The charge only checks Q/V = C and does not change C.
        /// </summary>
        private void Compute(out double r, out double c, out double q, out double v, out double rc, out double cc, out double vc)
        {
            r = _r / 100.0;
            c = r / K;
            q = _q * 1e-9;
            v = K * q / r;
            rc = CompareCm / 100.0;
            cc = rc / K;
            vc = K * q / rc;
        }

        private string Answer()
        {
            Compute(out double r, out double c, out double q, out double v, out double rc, out double cc, out double vc);
            string s = "গোলকটির ধারকত্ব C = " + N(c) + " F। ";
            if (mode == Mode.P125_MetalSphere)
                return s + "k = 1/(4πε₀), তাই C = 4πε₀r। পৃথিবীর মতো বিশাল গোলকেরও (r ≈ 6.4 × 10<sup>6</sup> m) ধারকত্ব মাত্র ≈ 7.1 × 10<sup>-4</sup> F।";
            // r / rc is the capacitance ratio because both spheres share k. P126 book values give
            // 50 / 8 = 6.25.
            return s + "C ∝ r: " + N(_r) + " cm গোলকের ধারকত্ব " + N(CompareCm) + " cm গোলকের " + N(r / rc) + " গুণ।";
        }

        private void Refresh()
        {
            Compute(out double r, out double c, out double q, out double v, out double rc, out double cc, out double vc);
            string q1 = mode == Mode.P125_MetalSphere
                ? "একটি ধাতব গোলকের ব্যাসার্ধ " + N(_r) + "cm। ধাতব গোলকটির ধারকত্ব নির্ণয় কর। [রা.বো. '২৫ (সৃজনশীল)]"
                : "একটি " + N(_r) + "cm ব্যাসার্ধের গোলকের ধারকত্ব কত?";
            string q2 = "এখানে,\nধাতব গোলকের ব্যাসার্ধ, r = " + N(_r) + " cm = " + N(r) + " m\nকুলম্বের ধ্রুবক, k = 9 × 10<sup>9</sup> Nm²C⁻²\nধারকত্ব, C = ?";
            // The check line prints the slider charge in nC, then divides back to show Q/V equal
            // to C.
            string q3 = "\\text{আমরা জানি, গোলকের ধারকত্ব, } C = \\frac{r}{k} \\\\ \\text{বা, } C = \\frac{" + T(r) + "}{9 \\times 10^{9}}\\ \\text{F} \\\\ \\therefore C = " + T(c) + "\\ \\text{F} \\\\ \\text{যাচাই: } Q = " + T(_q) + "\\ \\text{nC} \\Rightarrow V = \\frac{kQ}{r} = " + T(v) + "\\ \\text{V},\\ \\frac{Q}{V} = " + T(c) + "\\ \\text{F}";
            ui.SetTexts(q1, q2, q3, "\\therefore C = " + T(c) + "\\ \\text{F}");
            ui.SetResult(_playStart < 0f ? Answer() : "");
        }

        private void Update()
        {
            bool playing = _playStart >= 0f;
            float p = playing ? Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(0.1f, playDuration)) : 1f;
            // Charge fills linearly between 10% and 90% of progress and stays full when not
            // playing.
            float charge = playing ? Mathf.Clamp01((p - 0.1f) / 0.8f) : 1f;

            Compute(out double r, out double c, out double q, out double v, out double rc, out double cc, out double vc);
            // vRef divides by the smaller radius, so it is the higher of the two potentials and
            // gives a common scale.
            ui.ShowSphere(new CapacitorLabUI.SphereView { charge = charge, flowing = playing && charge > 0 && charge < 1,
                radiusCm = _r, C = c, Q = q, V = v, vRef = K * q / Math.Min(r, rc) });

            if (ui.graph)
            {
                // qScale 1e9 plots Q in nC. xNeed adds a 5% margin and yNeed a 30% margin so both
                // spheres' lines fit.
                ui.graph.ShowQV(new CapacitorGraph.QV {
                    title = "Q–V লেখচিত্র: ঢাল = C = r/k (বড় গোলকের ঢাল বেশি)",
                    yTitle = "Q (nC)", qScale = 1e9,
                    c = c, vFinal = v, vNow = v * charge,
                    xNeed = Math.Max(v, vc) * 1.05, yNeed = q * 1.3,
                    discharge = false, showArea = false, showSlope = false,
                    refC = cc, refLabel = "তুলনা: r = " + N(CompareCm) + " cm, C = " + N(cc) + " F",
                    lineLabel = "এই গোলক: r = " + N(_r) + " cm, C = " + N(c) + " F"
                });
            }

            ui.SetText(ui.stateText, playing ? Phase(p) : "");
            // Resetting _playStart to −1 ends play, so the answer is set only once.
            if (playing && p >= 1f) { _playStart = -1f; ui.SetResult(Answer()); }
        }

        /// <summary>
        /// Phase returns the text of the first entry whose threshold exceeds p, and 1.01 covers p =
        /// 1.
        /// </summary>
        private static readonly (float t, string s)[] Phases =
        {
            (0.1f, "চার্জ উৎস প্রস্তুত"),
            (0.9f, "চার্জ যত বাড়ে, বিভবও তত বাড়ে (V ∝ Q)"),
            (1.01f, "Q/V সবসময় একই = C = r/k")
        };

        private static string Phase(float p)
        {
            foreach (var x in Phases) if (p < x.t) return x.s;
            return Phases[Phases.Length - 1].s;
        }

        private static string N(double v) { return CapacitorLabUI.Num(v); }
        private static string T(double v) { return CapacitorLabUI.Tex(v); }
    }
}
