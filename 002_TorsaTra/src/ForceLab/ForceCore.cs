/*
 * Models a constant-force motion problem for a body of mass m and turns it into question, answer
 * and worked-formula strings. The current preset fixes one of four methods, and Accel derives the
 * acceleration from the inputs that method uses. Duration, the time-based kinematics, the force
 * and every text builder are recomputed from the public fields on each call, so nothing cached
 * goes stale. LoadPreset overwrites all inputs at once, and SetQty changes one input within a
 * clamped range. Question text uses rich-text tags, and formulas use LaTeX-style markup.
 */
using System;
using System.Globalization;

namespace ForceLab
{
    /// <summary>
    /// Holds one problem template: the solving method, its starting inputs, and a question with
    /// {name} placeholders that ProblemText fills in.
    /// </summary>
    [Serializable]
    public class ForcePreset
    {
        public string name;
        public ForceMethod method;
        /// <summary>
        /// Inputs the method does not use are stored as 0, e.g. the V2S presets carry t = 0.
        /// </summary>
        public float m, u, v, t, t2, s, F;
        public string question;
        public ForcePreset(string name, ForceMethod method, float m, float u, float v, float t, float t2, float s, float F, string question)
        { this.name = name; this.method = method; this.m = m; this.u = u; this.v = v; this.t = t; this.t2 = t2; this.s = s; this.F = F; this.question = question; }
    }

    public class ForceCore
    {
        /// <summary>
        /// Character width in em for the mspace tag, so every digit takes the same width and a
        /// number does not shift as its value changes.
        /// </summary>
        public const float MONO_EM = 0.55f;

        /// <summary>
        /// Fixed-decimal formatting with '.' as separator, left-padded with non-breaking spaces to
        /// intDigits integer characters. Example: FmtFix(7, 1, 3) gives "7.0", which has one
        /// integer character, so two spaces are prefixed. A minus sign counts as an integer
        /// character, and longer integers are never cut.
        /// </summary>
        public static string FmtFix(float x, int dec = 1, int intDigits = 3)
        {
            // NaN and infinity display as zero instead of their symbols.
            if (float.IsNaN(x) || float.IsInfinity(x))
            {
                x = 0f;
            }
            string s = x.ToString("F" + dec, CultureInfo.InvariantCulture);
            int dot = s.IndexOf('.');
            // With dec = 0 there is no dot, so the whole string is the integer part.
            int intLen = (dot < 0 ? s.Length : dot);
            if (intLen < intDigits)
            {
                s = new string('\u00A0', intDigits - intLen) + s;
            }
            // nobr keeps the padded number on one line inside the question text.
            return "<nobr><mspace=" + MONO_EM.ToString(CultureInfo.InvariantCulture) + "em>" + s + "</mspace></nobr>";
        }

        /// <summary>
        /// Index into presets; Method is read from it, so SetQty can never change the method.
        /// </summary>
        public int cur;
        /// <summary>
        /// These starting values are replaced by LoadPreset(0) in the constructor.
        /// </summary>
        public float m = 100f, u = 15f, v = 45f, t = 5f, t2 = 5f, s = 125f, F = 100f;
        public readonly ForcePreset[] presets;

        public ForceCore()
        {
            // Ten templates: three At, four V2S, one TwoPhase and two ST.
            presets = new[]
            {
        new ForcePreset("ej, †eM I mgq",  ForceMethod.At, 100,  15, 45, 5, 0, 0,   0,
            "{m} kg ভরের একটি গাড়ি {u} ms<sup>-1</sup> বেগে যাত্রা শুরু করে, {t} s পর {v} ms<sup>-1</sup> বেগ প্রাপ্ত হলে গাড়িটির উপর কত বল প্রয়োগ করা হয়েছিল?"),
        new ForcePreset("ej w¯’i †_‡K (mgq)",ForceMethod.At, 100,   0, 45, 5, 0, 0,   0,
            "{m} kg ভরের গাড়িটি স্থির অবস্থা থেকে যাত্রা শুরু করে {t} s পর {v} ms<sup>-1</sup> বেগ প্রাপ্ত হলে গাড়িটির উপর কত বল প্রয়োগ করা হয়েছিল?"),
        new ForcePreset("evav`vbKvix ej †_‡g hvq (mgq)",ForceMethod.At, 100,  15,  0, 5, 0, 0,   0,
            "{m} kg ভরের গাড়িটি {u} ms<sup>-1</sup> বেগে যাত্রা শুরু প্রযুক্ত বল প্রয়োগের পর {t} s এ থেমে গেলে গাড়িটিতে কত বল প্রয়োগ করা হয়েছিল?"),
        new ForcePreset("ej  †eM I `~iZ¡",ForceMethod.V2S, 100,  15, 60, 0, 0, 125,   0,
            "{m} kg ভরের একটি গাড়ি {u} ms<sup>-1</sup> বেগে যাত্রা শুরু করে, সুষম ত্বরণে চলে {s} m যাওয়ার পর বেগের মান {v} ms<sup>-1</sup> হলে গাড়িটির উপর কত বল প্রয়োগ করা হয়েছিল?"),
        new ForcePreset("ej w¯’i †_‡K (`~iZ¡)",ForceMethod.V2S, 100,   0, 60, 0, 0, 125,   0,
            "{m} kg ভরের গাড়িটি স্থির অবস্থা থেকে যাত্রা শুরু করে, সুষম ত্বরণে চলে {s} m দূরত্ব অতিক্রম করলে বেগের মান {v} ms<sup>-1</sup> হলে প্রযুক্ত বলের মান কত?"),
        new ForcePreset("evav`vbKvix ej †_‡g hvq",ForceMethod.V2S, 100,  15,  0, 0, 0, 125,   0,
            "{m} kg ভরের গাড়ীটি {u} ms<sup>-1</sup> গতিশীল অবস্থায় বাহ্যিক বল প্রয়োগে {s} m দূরত্বে থামানোর জন্য কত বল প্রয়োগ করতে হবে?"),
        new ForcePreset("evav`vbKvix ej + mgq",ForceMethod.V2S, 100,  30, 15, 0, 0,  50,   0,
            "{m} kg ভরের গাড়ি {u} ms<sup>-1</sup> বেগে গতিশীল অবস্থায় {s} m যাওয়ার পর বেগের মান অর্ধেক হয়ে গেলে (ক) বাধাদানকারী বল কত? (খ) গাড়িটি থামাতে কত সময় লাগবে?"),
        new ForcePreset("ej mwi‡q †bIqv", ForceMethod.TwoPhase, 10, 0, 0, 5, 5, 0, 100,
            "{F} N বল {m} kg ভরের একটি স্থির বস্তুর উপর ক্রিয়া করে। যদি {t} s পর, বলের ক্রিয়া বন্ধ হয়ে যায় তাহলে প্রথম থেকে {tt} s এ বস্তুটি কত দূরত্ব যাবে?"),
        new ForcePreset("ej `~iZ¡ I mgq",ForceMethod.ST, 100,  10,  0, 10,  0, 150,   0,
            "{m} kg ভরের একটি গাড়ি {u} ms<sup>-1</sup> বেগে যাত্রা শুরু করে {t} s এ {s} m দূরত্ব অতিক্রম করতে কত বল প্রয়োগ করতে হবে?"),
        new ForcePreset("ej  w¯’i †_‡K (`~iZ¡ I mgq))",ForceMethod.ST, 100,   0,  0, 10,  0, 150,   0,
            "{m} kg ভরের গাড়িটি স্থির অবস্থা থেকে যাত্রা শুরু করে {t} s এ {s} m দূরত্ব অতিক্রম করলে প্রযুক্ত বল কত?"),
    };
            // Makes the input fields match the first template from construction onward.
            LoadPreset(0);
        }

        public ForceMethod Method { get { return presets[cur].method; } }

        static float Clamp(float x, float lo, float hi) { return x < lo ? lo : (x > hi ? hi : x); }

        /// <summary>
        /// At: (v-u)/t; V2S: (v²-u²)/(2s); ST: 2(s-ut)/t²; TwoPhase: F/m. A divisor near zero
        /// yields 0 rather than infinity. Examples from the presets: 15→45 in 5 s gives 6; 15→60
        /// over 125 m gives (3600-225)/250 = 13.5; 150 m in 10 s from 10 gives 1; 100 N on 10 kg
        /// gives 10.
        /// </summary>
        float Accel()
        {
            switch (Method)
            {
                case ForceMethod.At: return (t > 1e-6f) ? (v - u) / t : 0f;
                case ForceMethod.V2S: return (s > 1e-6f) ? (v * v - u * u) / (2f * s) : 0f;
                case ForceMethod.ST: return (t > 1e-6f) ? 2f * (s - u * t) / (t * t) : 0f;
                case ForceMethod.TwoPhase: return (m > 1e-6f) ? F / m : 0f;
            }
            return 0f;
        }

        /// <summary>
        /// Total time of motion, which fixes the end point used by TotalS and VEnd.
        /// </summary>
        public float Duration()
        {
            switch (Method)
            {
                case ForceMethod.At: return t;
                case ForceMethod.ST: return t;
                case ForceMethod.V2S:
                    {
                        float a = Accel();
                        // For V2S the time comes from the known velocities, e.g. (60-15)/13.5 ≈
                        // 3.33 s. With zero acceleration it falls back to s/u, or to 1 if u is
                        // also zero.
                        if (Math.Abs(a) > 1e-6f) return (v - u) / a;
                        return u > 1e-6f ? s / u : 1f;
                    }
                case ForceMethod.TwoPhase: return t + t2;
            }
            return 1f;
        }

        // পর্যায় ১ (t = 0 থেকে t) - এই অংশে বল প্রযুক্ত হয় বা ত্বরণ থাকে
        public float AAt(float tau)
        {
            // In TwoPhase the force stops after t, so the acceleration is zero from then on. Every
            // other method keeps it constant.
            if (Method == ForceMethod.TwoPhase) return tau <= t ? Accel() : 0f;
            return Accel();
        }

        /// <summary>
        /// TwoPhase velocity freezes at its end-of-phase-1 value after t.
        /// </summary>
        public float VAt(float tau)
        {
            float a = Accel();
            if (Method == ForceMethod.TwoPhase)
                return tau <= t ? (u + a * tau) : (u + a * t);
            return u + a * tau;
        }

        /// <summary>
        /// TwoPhase preset: u=0, a=10, t=5 gives s1=125 and v1=50, so SAt(10) = 125 + 50·5 = 375.
        /// </summary>
        public float SAt(float tau)
        {
            float a = Accel();
            if (Method == ForceMethod.TwoPhase)
            {
                if (tau <= t) return u * tau + 0.5f * a * tau * tau;
                // পর্যায় ১ এর দূরত্ব (s₁)
                float s1 = u * t + 0.5f * a * t * t;
                // পর্যায় ১ এর শেষে বেগ
                float v1 = u + a * t;
                // পর্যায় ২ (t to t+t₂) : সমবেগে গতি
                return s1 + v1 * (tau - t);
            }
            // Plain uniform-acceleration distance; at tau = Duration it reproduces s for V2S and
            // ST.
            return u * tau + 0.5f * a * tau * tau;
        }

        /// <summary>
        /// Both evaluate the motion at its end time as given by Duration.
        /// </summary>
        public float TotalS() { return SAt(Duration()); }
        public float VEnd() { return VAt(Duration()); }

        /// <summary>
        /// Negative when decelerating. AnswerText reports the magnitude, while FormulaTextB shows
        /// the signed value.
        /// </summary>
        float ForceSigned() { return m * Accel(); }
        float ForceMag() { return Math.Abs(ForceSigned()); }
        bool IsResistive() { return Accel() < -1e-6f; }
        /// <summary>
        /// Force at a moment, which drops to zero after t in TwoPhase.
        /// </summary>
        public float ForceAt(float tau) { return m * AAt(tau); }

        float StopTime()
        {
            // Preset u=30, v=15, s=50: a = (225-900)/100 = -6.75, which is braking, so the stop
            // time is (0-30)/-6.75 ≈ 4.44 s.
            float a = Accel();
            // While braking this is the time for the speed to fall from u to zero, else the time to
            // reach v. With a = 0 it returns 0, not infinity.
            return Math.Abs(a) > 1e-6f ? ((IsResistive() ? 0f : v) - u) / a : 0f;
        }

        /// <summary>
        /// Ids of the inputs that matter for the current method, spelled exactly like the cases in
        /// SetQty.
        /// </summary>
        string[] ActiveInputs()
        {
            switch (Method)
            {
                case ForceMethod.At: return new[] { "m", "u", "v", "t" };
                case ForceMethod.V2S: return new[] { "m", "u", "v", "s" };
                case ForceMethod.ST: return new[] { "m", "u", "t", "s" };
                case ForceMethod.TwoPhase: return new[] { "m", "F", "u", "t", "t2" };
            }
            return new string[0];
        }

        /// <summary>
        /// Linear, case-sensitive search over ActiveInputs.
        /// </summary>
        public bool IsActive(string id)
        {
            foreach (var a in ActiveInputs()) if (a == id) return true;
            return false;
        }

        /// <summary>
        /// i must be a valid index into presets. All seven inputs are overwritten, including those
        /// the method ignores.
        /// </summary>
        public void LoadPreset(int i)
        {
            cur = i;
            var p = presets[i];
            m = p.m; u = p.u; v = p.v; t = p.t; t2 = p.t2; s = p.s; F = p.F;
        }

        /// <summary>
        /// Each input is clamped to its own range; an unknown id changes nothing. The minimum t of
        /// 1 and s of 1 keep Accel's divisors away from zero for values set here.
        /// </summary>
        public void SetQty(string id, float val)
        {
            switch (id)
            {
                case "m":
                    m = Clamp(val, 1f, 200f);
                    break;
                case "u":
                    u = Clamp(val, 0f, 50f);
                    break;
                case "v":
                    v = Clamp(val, 0f, 100f);
                    break;
                case "t":
                    t = Clamp(val, 1f, 20f);
                    break;
                case "t2":
                    t2 = Clamp(val, 0f, 20f);
                    break; 
                case "s":
                    s = Clamp(val, 1f, 500f);
                    break;
                case "F":
                    F = Clamp(val, 0f, 2000f);
                    break;
            }
        }

        /// <summary>
        /// {tt} shows the total time t + t2 with no decimals, e.g. 5 + 5 gives "10". Placeholders
        /// absent from a question are left as they are.
        /// </summary>
        public string ProblemText()
        {
            return presets[cur].question
                .Replace("{m}", FmtFix(m, 0, 3))
                .Replace("{u}", FmtFix(u, 1, 2))
                .Replace("{v}", FmtFix(v, 1, 2))
                .Replace("{t2}", FmtFix(t2, 1, 2))
                .Replace("{tt}", FmtFix(t + t2, 0, 2))
                .Replace("{t}", FmtFix(t, 1, 2))
                .Replace("{s}", FmtFix(s, 0, 3))
                .Replace("{F}", FmtFix(F, 0, 4));
        }

        /// <summary>
        /// TwoPhase asks for a distance, so it reports s. A decelerating V2S problem also asks for
        /// the stopping time, so StopTime is appended.
        /// </summary>
        public string AnswerText()
        {
            if (Method == ForceMethod.TwoPhase) return "s = " + Fmt(TotalS(), 0) + " m";
            if (IsResistive())
            {
                string line = "F = " + Fmt(ForceMag(), 0) + " N ";
                if (Method == ForceMethod.V2S) line += ",  t = " + Fmt(StopTime(), 2) + " s";
                return line;
            }
            return "F = " + Fmt(ForceMag(), 0) + " N";
        }

        /// <summary>
        /// First worked step, deriving a. Verbatim strings keep \\ as the LaTeX line break, while
        /// regular strings need "\\times" to emit \times.
        /// </summary>
        public string FormulaTextA()
        {
            ForceMethod a = Method;
            switch (a)
            {
                // Substitutes the actual v, u and t; the ST and V2S cases stay symbolic.
                case ForceMethod.At: return @"v = u + at \\ ∴ a = \frac{v - u}{t} \\ \Rightarrow a = \frac{" + Fmt(v, 1) + " - " + Fmt(u, 1) + "}{" + Fmt(t, 1) + "}";
                case ForceMethod.ST: return @"s = ut + \frac{1}{2}at^2 \\∴ a = \frac{2(s - ut)}{t^2}";
                case ForceMethod.V2S: return @"v^2 = u^2 + 2as \\ ∴ a = \frac{v^2 - u^2}{2s}";
                case ForceMethod.TwoPhase: return @"F = ma \\ \Rightarrow a = \frac{F}{m} = \frac{" + Fmt(F, 0) + "}{" + Fmt(m, 0) + "} = " + Fmt(Accel(), 1) + "\\ ms^{-2}";
            }
            return "";
        }

        public string FormulaTextB()
        {
            ForceMethod a = Method;
            switch (a)
            {
                // Prints the signed force, so a braking At problem shows a negative value.
                case ForceMethod.At: return @"F = ma \\\Rightarrow F = m \cdot \frac{v - u}{t} \\\Rightarrow F = " + Fmt(m, 0) + " \\times \\frac{" + Fmt(v, 1) + " - " + Fmt(u, 1) + "}{" + Fmt(t, 1) + @"} \\\therefore F = \mathbf{" + Fmt(ForceSigned(), 0) + "\\ N}";
                // When u is about 0, the ut term is dropped from both the symbolic and the
                // substituted form.
                case ForceMethod.ST: return ((u < 1e-6f) ? @"F = ma = m \cdot \frac{2s}{t^2} \\ F = " + Fmt(m, 0) + @" \times \frac{2 \times " + Fmt(s, 0) + "}{" + Fmt(t, 1) + "^2}" : @"F = ma = m \cdot \frac{2(s - ut)}{t^2} \\ F = " + Fmt(m, 0) + @" \times \frac{2(" + Fmt(s, 0) + " - " + Fmt(u, 1) + " \\times " + Fmt(t, 1) + ")}{" + Fmt(t, 1) + "^2}") + @" \\ F = \mathbf{" + Fmt(ForceSigned(), 0) + "\\ N}";
                case ForceMethod.V2S: return @"F = ma \\ \Rightarrow F = m \cdot \frac{v^2 - u^2}{2s} \\ \Rightarrow F = " + Fmt(m, 0) + " \\times \\frac{" + Fmt(v, 1) + "^2 - " + Fmt(u, 1) + "^2}{2 \\times " + Fmt(s, 0) + @"} \\ ∴ F = \mathbf{" + Fmt(ForceSigned(), 0) + "\\ N}";
                case ForceMethod.TwoPhase:
                    {
                        // Repeats the phase-1 arithmetic of SAt and VAt so the printed numbers
                        // match the simulated motion.
                        float ac = Accel();
                        float s1_val = u * t + 0.5f * ac * t * t;
                        float v1_val = u + ac * t;
                        return @"s_1 = u \cdot t_1 + \frac{1}{2} \cdot a \cdot t_1^2 \\"
                             + "= " + Fmt(u, 1) + " \\times " + Fmt(t, 1) + " + \\frac{1}{2} \\times " + Fmt(ac, 1) + " \\times " + Fmt(t, 1) + "^2 = " + Fmt(s1_val, 0) + @"\ m \\ \\"
                             + "v = u + a \\cdot t_1 = " + Fmt(u, 1) + " + " + Fmt(ac, 1) + " \\times " + Fmt(t, 1) + " = " + Fmt(v1_val, 1) + @"\ ms^{-1}";
                    }
            }
            return "";
        }

        /// <summary>
        /// A third step exists only for V2S (time to stop or to reach v) and TwoPhase (coasting
        /// distance); other methods get "".
        /// </summary>
        public string FormulaTextC()
        {
            ForceMethod a = Method;
            switch (a)
            {
                case ForceMethod.V2S:
                    {
                        float acc = Accel();
                        // Uses 0 as the final speed when braking, matching the numerator inside
                        // StopTime.
                        return @"t = \frac{v - u}{a} \\\Rightarrow t = \frac{" + Fmt(IsResistive() ? 0f : v, 1) + " - " + Fmt(u, 1) + "}{" + Fmt(acc, 2) + @"} \\∴ t = \mathbf{" + Fmt(StopTime(), 2) + "\\ s}";
                    }
                case ForceMethod.TwoPhase:
                    {
                        float ac = Accel();
                        float v1_val = u + ac * t;
                        float s1_val = u * t + 0.5f * ac * t * t;
                        // Coasting distance at constant v1, e.g. 50 · 5 = 250, giving a total of
                        // 125 + 250 = 375 as in SAt.
                        float s2_val = v1_val * t2;
                        return "s_2 = v \\cdot t_2 = " + Fmt(v1_val, 1) + " \\times " + Fmt(t2, 1) + " = " + Fmt(s2_val, 0) + "\\ m \\\\ \\\\" +
                               @"\therefore s = s_1 + s_2 \\\Rightarrow s = " + Fmt(s1_val, 0) + " + " + Fmt(s2_val, 0) + "\\" +
                               @"\ \therefore s = \mathbf{" + Fmt(s1_val + s2_val, 0) + "\\ m}";
                    }
            }
            return "";
        }

        /// <summary>
        /// Rounds to d decimals, but any |x| ≥ 100 keeps 2. A result that is a whole number prints
        /// with no decimals. Examples: Fmt(600, 0) gives "600", Fmt(4.444f, 2) gives "4.44", and
        /// Fmt(123.456f, 0) gives "123.46".
        /// </summary>
        public static string Fmt(float x, int d = 1)
        {
            // NaN and infinity print as "0".
            if (float.IsNaN(x) || float.IsInfinity(x)) return "0";
            int decimals = Math.Abs(x) >= 100f ? 2 : d;
            float r = (float)Math.Round(x, decimals);
            if (Math.Abs(r - Math.Round(r)) < 1e-9) return ((long)Math.Round(r)).ToString();
            return r.ToString(decimals >= 2 ? "0.##" : "0.#");
        }
    }
}
