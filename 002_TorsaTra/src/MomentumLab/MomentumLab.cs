/*
 * Models a car's momentum for a set of textbook problems, either finding momentum P from a given
 * mass or mass from a given momentum. Each Preset chooses a kinematic method that sets which of u,
 * a, dur and s are inputs and which one is derived. LoadPreset and SetQty both run the same
 * sequence: they set or clamp the raw values, ApplyDerive fills in the dependent kinematic
 * quantity, and SyncMP reconciles m with Pgiven using the final velocity u + a·dur. The text
 * methods then read this shared state to build the question, the LaTeX-style formula steps and the
 * answer line.
 */
using PhysicsSim;
using PhysicsSim.Perf;
using TexDrawLib;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utilities.UI;

namespace MomentumLab
{
    [Serializable]
    public class Preset
    {
        /// <summary>
        /// kind decides whether the answer is momentum or mass; m is read only for P presets and
        /// givenP only for M presets, and method picks the kinematic relation.
        /// </summary>
        public string name; public SolveMode kind; public float m, u, a, dur, givenP; public Method method;
        public string tag, question;
        public Preset(string name, SolveMode kind, float m, float u, float a, float dur, float givenP, Method method, string tag, string question)
        { this.name = name; this.kind = kind; this.m = m; this.u = u; this.a = a; this.dur = dur; this.givenP = givenP; this.method = method; this.tag = tag; this.question = question; }
    }

    // pure model: momentum presets, derived quantities and display text
    public class MomentumCore
    {
        public const float MONO_EM = 0.55f;
        public static string FmtFix(float x, int dec = 1, int intDigits = 3)
        {
            if (float.IsNaN(x) || float.IsInfinity(x)) x = 0f;
            string s = x.ToString("F" + dec, CultureInfo.InvariantCulture);
            int dot = s.IndexOf('.');
            int intLen = dot < 0 ? s.Length : dot;
            // Pads the integer part with non-breaking spaces to intDigits characters, so FmtFix(5,
            // 1, 3) gives two pads before "5.0" and numbers line up in the monospace span.
            if (intLen < intDigits) s = new string('\u00A0', intDigits - intLen) + s; // pad with non-breaking spaces
            return "<nobr><mspace=" + MONO_EM.ToString(CultureInfo.InvariantCulture) + "em>" + s + "</mspace></nobr>";
        }
        const float AMAX = 10f;

        public int cur;
        /// <summary>
        /// These starting values are replaced as soon as the constructor calls LoadPreset(0).
        /// </summary>
        public float u = 10f, a = 2f, dur = AMAX, s = 150f, m = 5f, Pgiven = 600f;
        public SolveMode mode;
        public readonly Preset[] presets;

        public MomentumCore()
        {
            // cur indexes this array; each question holds {m}, {u}, {a}, {t}, {s} or {P}
            // placeholders that ProblemText fills from the current state.
            presets = new[]
            {
                new Preset("fi‡eM Ñ Z¡iY I mgq", SolveMode.P, 5, AMAX, AMAX/5,  AMAX, 0, Method.At, "",
                           "{m} kg ভরের একটি গাড়ি {u} ms<sup>-1</sup> বেগে চলতে শুরু করে| {a} ms<sup>-2</sup> ত্বরণে চললে {t} s পরে এর ভরবেগ কত??"),
                new Preset("fi‡eM Ñ w¯’i †_‡K",         SolveMode.P, 5, 0,    AMAX/5,  AMAX, 0, Method.At, "",
                           "{m} kg ভরের গাড়ীটি স্থির অবস্থা থেকে যাত্রা শুরু করলে {a} ms<sup>-2</sup> সুষম ত্বরণে গতিশীল হলে {t} s পর এর বেগ কত?"),
                new Preset("fi‡eM Ñ `~iZ¡ I mgq",      SolveMode.P,100, AMAX, AMAX/5,  AMAX, 0, Method.Avg, "",
                           "{m}  kg ভরের একটি গাড়ি {u} ms<sup>-1</sup> বেগ যাত্রা শুরু করে সুষম ত্বরণে {t} s এ {s} m দূরত্ব অতিক্রম করলে গাড়িটির ভরবেগ কত হবে?"),
                new Preset("fi‡eM Ñ w¯’i †_‡K, `~iZ¡-mgq", SolveMode.P,100,0,    AMAX*2/5,AMAX, 0, Method.Avg, "",
                           "{m} kg ভরের গাড়ি স্থির অবস্থা থেকে যাত্রা শুরু করে সুষম ত্বরণে চলে {t} s এ {s} m দূরত্ব অতিক্রম করলে গাড়িটির ভরবেগ কত হবে?"),
                new Preset("fi‡eM Ñ Z¡iY I `~iZ¡",      SolveMode.P,100, AMAX, AMAX*3/10,AMAX*38159/100000, 0,Method.V2,"",
                           "{m} kg ভরের একটি গাড়ি {u} ms<sup>-1</sup> বেগে যাত্রা শুরু করে {a} ms<sup>-2</sup> সুষম ত্বরণে চলে {s} m যাওয়ার পর ভরবেগ কত হবে?"),
                new Preset("fi‡eM Ñ w¯’i †_‡K, Z¡iY-`~iZ¡", SolveMode.P,100,0,    AMAX*3/10,AMAX*63246/100000, 0,Method.V2,"",
                           "{m} kg ভরের একটি গাড়ি স্থির অবস্থা থেকে যাত্রা শুরু করে {a} ms<sup>-2</sup> সুষম ত্বরণে চলে {s} m দূরত্ব অতিক্রম করলে ভরবেগ কত?"),
                new Preset("fi‡eM Ñ mg‡e‡M",           SolveMode.P,AMAX, AMAX*8/10,0,    AMAX/2, 0, Method.Uniform, "",
                           "{m} N ওজনের, একটি গাড়ি সমবেগে গতিশীল অবস্থায়  {t} s এ {s} m দূরত্ব অতিক্রম করলে গাড়িটির ভরবেগ কত?"),
                new Preset("fi Ñ Z¡iY I mgq",      SolveMode.M, 0,  AMAX, AMAX/2, AMAX,   600, Method.At,  "fi wbY©q",
                           " একটি গাড়ি {u} ms<sup>-1</sup> বেগে যাত্রা শুরু করে {a} ms<sup>-2</sup> সুষম ত্বরণে চলে {t} s পর গাড়িটি {P} kgms<sup>-1</sup> ভরবেগ প্রাপ্ত হলে গাড়িটির ভর কত?"),
                new Preset("fi Ñ `~iZ¡ I mgq",      SolveMode.M, 0,  AMAX, AMAX/5, AMAX,   800, Method.Avg, "",
                           "একটি গাড়ি {u} ms<sup>-1</sup> বেগে যাত্রা শুরু করে {t} s এ {s} m দূরত্ব অতিক্রম করার পর, ভরবেগ {P} kgms<sup>-1</sup> হলে গাড়িটির ভর কত?"),
                new Preset("fi Ñ Z¡iY I `~iZ¡",      SolveMode.M, 0,  5,   AMAX/2,  5.4031f, 1000, Method.V2, "",
                           "একটি গাড়ি {u} ms<sup>-1</sup> বেগে {a} ms<sup>-2</sup> সুষম ত্বরণে যাত্রা শুরু করে {s} m দূরত্ব অতিক্রম করার পর এর ভরবেগ {P} kgms<sup>-1</sup> হলে গাড়ির ভর কত?"),
            };
            LoadPreset(0);
        }

        /// <summary>
        /// Constant-acceleration kinematics starting from u at t = 0.
        /// </summary>
        public float VAt(float t) => u + a * t;
        public float SAt(float t) => u * t + 0.5f * a * t * t;
        public float Vfin() => u + a * dur;
        public float CurrentP(float t) => m * VAt(t);
        public float FinalP() => m * Vfin();               // P = m · v

        static float Clamp(float x, float lo, float hi)
            => x < lo ? lo : (x > hi ? hi : x);
        
        /// <summary>
        /// Lists the given quantity first, which is m in P mode and P in M mode, followed by the
        /// method's kinematic inputs; for V2 in M mode it returns P, u, a and s.
        /// </summary>
        private string[] ActiveInputs()
        {

            string[] kin;
            switch (presets[cur].method)
            {
                case Method.At: kin = new[] { "u", "a", "dur" }; break;
                case Method.Avg: kin = new[] { "u", "dur", "s" }; break;
                case Method.V2: kin = new[] { "u", "a", "s" }; break;
                default: kin = new[] { "dur", "s" }; break; // uniform
            }
            string answerKey = mode == SolveMode.P ? "m" : "P";
            var list = new System.Collections.Generic.List<string>();
            list.Add(answerKey);
            list.AddRange(kin);
            return list.ToArray();
        }
        
        public bool IsActive(string id) => System.Linq.Enumerable.Any(ActiveInputs(), v => v == id);
        
        void ApplyDerive()
        {
            switch (presets[cur].method)
            {
                // At: the distance follows from u, a and dur, capped at 3000.
                case Method.At: s = Clamp(SAt(dur), 0, 3000); break;
                // Avg: a is solved from s = ut + ½at² and clamped to 0..AMAX, then s is recomputed
                // so it agrees with the clamped a; s = 150, u = 10, dur = 10 gives a = 1.
                case Method.Avg: a = Clamp(2f * (s - u * dur) / (dur * dur), 0, AMAX); s = SAt(dur); break;
                // V2: dur is the positive root of ½a·t² + u·t − s = 0, or s/u when a is about
                // zero; when both are about zero the old dur stays. With u = 10, a = 3, s = 60 it
                // gives dur ≈ 3.8159, then clamps dur to 0.2..40 and recomputes s.
                case Method.V2: if (a > 1e-6f) { float d = u * u + 2f * a * s; if (d > 0) dur = (-u + (float)System.Math.Sqrt(d)) / a; } else if (u > 1e-6f) dur = s / u; dur = Clamp(dur, .2f, 40); s = SAt(dur); break;
                // Uniform: the speed is the distance over the time and the acceleration is forced
                // to zero.
                case Method.Uniform: a = 0; u = dur > 1e-6f ? s / dur : 0; break;
                default: throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// In M mode a final velocity of 1e-6 or less gives m = 0 rather than a division by zero; u
        /// = 10, a = 5, dur = 10 gives v = 60, so P = 600 yields m = 10.
        /// </summary>
        void SyncMP() { float fv = Vfin(); if (mode == SolveMode.P) Pgiven = m * fv; else m = fv > 1e-6f ? Pgiven / fv : 0; }

        public void LoadPreset(int i)
        {
            cur = i; var pr = presets[i]; mode = pr.kind;
            // s is seeded from the preset's u, a and dur before ApplyDerive, because Avg and V2
            // read s as an input.
            u = pr.u; a = pr.a; dur = pr.dur; s = u * dur + .5f * a * dur * dur;
            // Only the given side is loaded; SyncMP computes the other from the final velocity.
            if (mode == SolveMode.P) m = pr.m; else Pgiven = pr.givenP;
            ApplyDerive(); SyncMP();
        }

        public void SetMode(SolveMode newMode)
        {
            if (newMode == mode) return;
            // On switching to M mode, Pgiven is captured from the current mass so the derived mass
            // starts out unchanged.
            if (newMode == SolveMode.M) Pgiven = m * Vfin();
            mode = newMode; SyncMP();
        }
        
        /// <summary>
        /// Each value is clamped to its own range; m and P skip ApplyDerive because the kinematics
        /// do not depend on them, and an unknown id changes nothing.
        /// </summary>
        public void SetQty(string which, float val)
        {
            switch (which)
            {
                case "m": m = Clamp(val, .5f, 200); SyncMP(); break;
                case "u": u = Clamp(val, 0, 30); ApplyDerive(); SyncMP(); break;
                case "a": a = Clamp(val, 0, AMAX); ApplyDerive(); SyncMP(); break;
                case "dur": dur = Clamp(val, 1, 20); ApplyDerive(); SyncMP(); break;
                case "s": s = Clamp(val, 0, 3000); ApplyDerive(); SyncMP(); break;
                case "P": Pgiven = Math.Max(0, val); SyncMP(); break;
            }
        }
        
        public string AnswerText()
        {
            return mode == SolveMode.P ? "ভরবেগ P = " + Fmt(FinalP(), 1) + " kg ms<sup>-1</sup>" : "ভর m = " + Fmt(m, 2) + " kg";
        }

        public string FormulaText()
        {
            float fv = Vfin();
            string rawFormula;
            switch (presets[cur].method)
            {
                case Method.At:
                    rawFormula = $@"v = u + at \\
                        \Rightarrow v = {Fmt(u, 1)} + {Fmt(a, 1)} \times {Fmt(dur, 1)} \\
                        \therefore v = {Fmt(fv, 1)}\ \text{{ms}}^{{-1}}\\";
                    break;
                case Method.Avg:
                    rawFormula = $@"s = \frac{{u+v}}{{2}} \times t \\
                         \Rightarrow (v+u) t = 2s\\
                         \Rightarrow v+u = \frac{{2s}}{{t}}\\
                         \Rightarrow v = \frac{{2s}}{{t}} - u \\
                         \Rightarrow v = \frac{{2 \times {Fmt(s, 0)}}}{{{Fmt(dur, 1)}}} - {Fmt(u, 1)} \\
                         \therefore v = {Fmt(fv, 1)}\ \text{{ms}}^{{-1}} \\";
                    break;
                case Method.V2:
                    rawFormula = $@"v^2 = u^2 + 2as \\
                        \Rightarrow v = \sqrt{{u^2 + 2as}} \\
                        \Rightarrow v = \sqrt{{{Fmt(u, 1)}^2 + 2 \times {Fmt(a, 1)} \times {Fmt(s, 0)}}} \\
                        \therefore v = {Fmt(fv, 1)}\ \text{{ms}}^{{-1}}\\";
                    break;
                default:
                    rawFormula = $@"s = vt \\
                \Rightarrow v = \frac{{s}}{{t}} \\
                \Rightarrow v = \frac{{{Fmt(s, 0)}}}{{{Fmt(dur, 1)}}} \\
                \therefore v = {Fmt(fv, 1)}\ \text{{ms}}^{{-1}} \quad (a = 0)\\";
                    break;
            }
            
            return " " + rawFormula + " ";
        }

        public string FormulaPText()
        {
            float fv = Vfin();
            if (mode == SolveMode.P)
                return $@"P = mv \\
           \Rightarrow P = {Fmt(m, 1)} \times {Fmt(fv, 1)} \\
           \therefore P = {Fmt(FinalP(), 1)}\ \text{{kg ms}}^{{-1}}";
            
            // In M mode the steps show the given momentum over the final velocity, with the mass
            // rounded to two places.
            return $@"P = mv \\
           \Rightarrow m = \frac{{P}}{{v}} \\
           \Rightarrow m = \frac{{{Fmt(Pgiven, 0)}}}{{{Fmt(fv, 1)}}} \\
           \therefore m = {Fmt(m, 2)}\ \text{{kg}}";
        }
        
        
        public string ProblemText()
        {
            // Each placeholder gets its own decimals and padding width; placeholders absent from
            // the question are left alone.
            return presets[cur].question
                .Replace("{m}", FmtFix(m, 2, 3))
                .Replace("{u}", FmtFix(u, 2, 2))
                .Replace("{a}", FmtFix(a, 2, 2))
                .Replace("{t}", FmtFix(dur, 2, 2))
                .Replace("{s}", FmtFix(s, 0, 4))
                .Replace("{P}", FmtFix(Pgiven, 0, 4));
        }

        public static string Fmt(float x, int d = 1)
        {
            if (float.IsNaN(x) || float.IsInfinity(x)) return "0";
            // Magnitudes of 100 or more always get up to two decimals, so Fmt(123.456, 1) gives
            // "123.46" while Fmt(12.34, 1) gives "12.3".
            int dec = System.Math.Abs(x) >= 100 ? 2 : d;
            float r = (float)System.Math.Round(x, dec);
            // Values that round to a whole number are printed without a decimal point, so 600.0
            // becomes "600".
            if (System.Math.Abs(r - System.Math.Round(r)) < 1e-9) return ((long)System.Math.Round(r)).ToString();
            return r.ToString(dec >= 2 ? "0.##" : "0.#");
        }
    }
}
