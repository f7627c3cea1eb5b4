using System;
using System.Linq;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Friction on a horizontal surface: four presets, each solving for one unknown.
//
// The friction limit is f_lim = u*m*g. Whether the box moves is settled by
// comparing F with that limit:
//   F <= f_lim : it cannot budge         -> a = 0,  friction balances F
//   F >  f_lim : it moves                -> a = (F - f_lim)/m

namespace FrictionLab
{
    [System.Serializable]
    public class FrictionPreset
    {
        public string name;
        public FrictionMethod method;
        public float m, F, mu, a;
        public string question;

        public FrictionPreset(string name, FrictionMethod method, float m, float F, float mu, float a, string question)
        {
            this.name = name; this.method = method;
            this.m = m; this.F = F; this.mu = mu; this.a = a; this.question = question;
        }
    }

    public class FrictionCore
    {
        public const float G = 9.8f;
        /// <summary>
        /// Digit width in em for the mspace tag used by FmtFix.
        /// </summary>
        public const float MONO_EM = 0.55f;
        public int cur;

        // Fixed-point, left-padded with \u00A0 (a space the shaper cannot collapse)
        // up to intDigits integer digits. The <mspace> keeps every digit of a
        // readout at the same width.
        public static string FmtFix(float x, int dec = 1, int intDigits = 3)
        {
            if (float.IsNaN(x) || float.IsInfinity(x)) x = 0f;
            // Uses the invariant culture so the decimal point is always '.', which the
            // IndexOf('.') below depends on.
            string s = x.ToString("F" + dec, System.Globalization.CultureInfo.InvariantCulture);
            int dot = s.IndexOf('.');
            // intLen counts a leading minus sign as a digit. For example, -2.5 with intDigits 3 is
            // padded by one space, not two.
            int intLen = dot < 0 ? s.Length : dot;
            if (intLen < intDigits)
                s = new string('\u00A0', intDigits - intLen) + s;
            return "<nobr><mspace=" + MONO_EM.ToString(System.Globalization.CultureInfo.InvariantCulture) + "em>" + s + "</mspace></nobr>";
        }

        public readonly FrictionPreset[] presets = new FrictionPreset[]
        {
            // 0 — a = (F - umg)/m
            new FrictionPreset("ত্বরণ বের করো", FrictionMethod.Accel,
                60f, 450f, 0.50f, 2.6f,
                "{m} kg ভরের একটি বাক্সকে {F} N অনুভূমিক বলে টানা হচ্ছে। বাক্স ও মেঝের ঘর্ষণ সহগ {u} হলে বাক্সের ত্বরণ কত?"),
            
            // F = m(a + ug), m=70, u=0.5, a=2.24
            new FrictionPreset("প্রযুক্ত বল বের করো", FrictionMethod.Force,
                70f, 500f, 0.50f, 2.24f,
                "{m} kg ভরের একটি বাক্স {u} ঘর্ষণ সহগযুক্ত মেঝেতে {a} ms<sup>-2</sup> ত্বরণে চলছে। বাক্সের উপর কত বল প্রয়োগ করা হয়েছিল?"),
            
            // u = (F - ma)/(mg),     F=500, m=50, a=5.1 -> u=0.5
            new FrictionPreset("ঘর্ষণ সহগ বের করো", FrictionMethod.Mu,
                50f, 500f, 0.50f, 5.10f,
                "{m} kg ভরের কাঠের একটি ব্লককে {F} N অনুভূমিক বলে মেঝের উপর টানা হচ্ছে। ব্লকটির ত্বরণ {a} ms<sup>-2</sup> হলে ব্লক ও মেঝের ঘর্ষণ সহগ কত?"),
            
            // F = m(a+ug)  ->  m = F/(a+ug),  F=400, u=0.5, a=2.4  =>  m≈55
            new FrictionPreset("ভর ও ঘর্ষণ বল", FrictionMethod.Mass,
                55f, 400f, 0.50f, 2.40f,
                "একটি বস্তুর উপর {F} N বল প্রয়োগ করা হলো। বস্তুটি {u} ঘর্ষণ সহগযুক্ত মেঝেতে {a} ms<sup>-2</sup> ত্বরণে চললে (ক) বস্তুর ভর কত? (খ) গতি ঘর্ষণ বল কত?"),
        };
        
        public float m = 60f;
        public float F = 450f;
        public float mu = 0.5f;
        public float a = 2.6f;

        public FrictionCore()
        {
            // The fields start from preset 0, so the initializers above are overwritten at once.
            LoadPreset(0);
        }

        public FrictionMethod Method => presets[cur].method;

        static float Clamp(float x, float lo, float hi)
        {
            if (x < lo) return lo;
            return x > hi ? hi : x;
        }

        // One model, four numbers in it: the method decides which three are inputs
        // and which one is the output.

        // Mass   : m = F / (a + u*g), the Newton-II form FormulaText shows.
        public float MassOut
        {
            get
            {
                // Outside Mass mode the stored m is an input and is returned unchanged; each *Out
                // property follows this same pattern.
                if (Method != FrictionMethod.Mass) return m;
                float denom = a + mu * G;
                // When the denominator is zero, the mass shown becomes 0, and the other outputs
                // that use MassOut follow it.
                return denom > 1e-6f ? F / denom : 0f; // 0 stays loud
            }
        }

        // Mu     : u = (F - m*a)/(m*g), clamped to >= 0.
        public float MuOut
        {
            get
            {
                if (Method != FrictionMethod.Mu) return mu;
                float n = m * G;
                // A result below zero (m·a > F) is shown as μ = 0 instead of a negative
                // coefficient.
                return n > 1e-6f ? Math.Max((F - m * a) / n, 0f) : 0f;
            }
        }

        /// <summary>
        /// Built from MuOut and MassOut, so it matches the value the current method solves for, not
        /// only the raw fields.
        /// </summary>
        float Limit => MuOut * MassOut * G; // f_lim = mu*m*g

        // Force  : F = m*(a + u*g).
        public float ForceOut => Method == FrictionMethod.Force ? MassOut * (a + MuOut * G) : F;

        // Accel  : a = (F - u*m*g)/m, 0 while F does not exceed the limit.
        public float AccelOut
        {
            get
            {
                if (Method != FrictionMethod.Accel) return a;
                float mass = MassOut;
                // In Accel mode, Limit reads mu and m directly, because MuOut and MassOut are
                // pass-throughs there.
                if (F > Limit && mass > 1e-6f) return (F - Limit) / mass;
                return 0f;
            }
        }

        public float FrictionOut => IsMoving
            ? Limit // kinetic friction  fₖ=uₖmg
            : System.Math.Min(ForceOut, Limit); // static friction

        public float Normal => MassOut * G; // N = m*g on a horizontal plane

        // Accel method: does F overcome the limit? Other methods (a is an input):
        // is there any acceleration?
        public bool IsMoving
        {
            get
            {
                if (Method == FrictionMethod.Accel) return ForceOut > Limit;
                // In Force, Mu and Mass modes a is an input, so any a above zero counts as moving.
                return AccelOut > 1e-6f;
            }
        }

        public float AAt(float tau) => AccelOut;
        /// <summary>
        /// Motion starts from rest with constant acceleration: v = a·t and s = ½·a·t². For example,
        /// a = 2 and t = 3 give v = 6 and s = 9.
        /// </summary>
        public float VAt(float tau) => AccelOut * tau;
        public float SAt(float tau) => 0.5f * AccelOut * tau * tau;

        // Which inputs the current method reads.
        string[] ActiveInputs()
        {
            switch (Method)
            {
                case FrictionMethod.Accel:
                    return new[] {"m", "F", "u"};
                case FrictionMethod.Force:
                    return new[] {"m", "u", "a"};
                case FrictionMethod.Mu:
                    return new[] {"m", "F", "a"};
                case FrictionMethod.Mass:
                    return new[] {"F", "u", "a"};
            }

            // Reached only for a method value not listed above; it makes every row inactive.
            return new string[0];
        }

        public bool IsActive(string id) => ActiveInputs().Any(k => k == id);

        public void LoadPreset(int i)
        {
            cur = i;
            // There is no bounds check; an i outside 0–3 throws IndexOutOfRangeException.
            var p = presets[i];
            m = p.m;
            F = p.F;
            mu = p.mu;
            a = p.a;
        }

        public void SetQty(string id, float val)
        {
            switch (id)
            {
                case "m":
                    // The lower limit of 1 also keeps the divisions by m in Accel and Mu modes
                    // away from zero.
                    m = Clamp(val, 1f, 200f);
                    break;
                case "F":
                    F = Clamp(val, 0f, 2000f);
                    break;
                case "u":
                    // Capped just below 1.
                    mu = Clamp(val, 0f, 0.99f);
                    break;
                case "a":
                    a = Clamp(val, 0f, 20f);
                    break;
            }
        }

        public string ProblemText()
        {
            return presets[cur].question
                .Replace("{m}", FmtFix(MassOut, 0, 3))
                .Replace("{F}", FmtFix(ForceOut, 0, 3))
                .Replace("{u}", FmtFix(MuOut, 2, 1))
                .Replace("{a}", FmtFix(AccelOut, 2, 1));
        }
        
        // Answer names WHAT was solved for, right now, using the values shown
        // in the boxes — so changing a number updates the line too.
        public string AnswerText()
        {
            // This case is handled first because in Accel mode a stationary box gets a separate
            // explanation rather than a = 0.
            if (!IsMoving && Method == FrictionMethod.Accel)
                return "F ≤ μmg,  a = 0  (বাক্স স্থির)";

            switch (Method)
            {
                case FrictionMethod.Accel: return "বাক্সের ত্বরণ a = " + Fmt(AccelOut, 2) + " ms<sup>-2</sup>";
                case FrictionMethod.Force: return "F = " + Fmt(ForceOut, 0) + " N বল প্রয়োগ করা হয়েছিল";
                case FrictionMethod.Mu: return "ব্লক ও মেঝের ঘর্ষণ সহগ μ = " + Fmt(MuOut, 2);
                default: return "বস্তুর ভর m = " + Fmt(MassOut, 2) + " kg ,ঘর্ষণ বল  f = " + Fmt(FrictionOut, 2) + " N";
            }
            
        }
        
        // Working line, TeX, produced from the numbers in the boxes right now.
        public string FormulaText()
        {
            switch (Method)
            {
                case FrictionMethod.Accel:
                    string f =
                        "f = \\mu m g \\\\ \\Rightarrow f = " + Fmt(MuOut,2) + " \\times " + Fmt(MassOut,0) + " \\times 9.8 \\\\ \\therefore f = " + Fmt(Limit,0) + "\\ N \\\\ \\\\ ";
                    
                    if (!IsMoving)
                        return f + "F \\le \\mu m g \\\\ \\Rightarrow " + Fmt(ForceOut,0) + " \\le " + Fmt(Limit,0)
                               + " \\\\ \\therefore a = \\mathbf{0\\ ms^{-2}}";

                    return f + "F - \\mu m g = m a \\\\ \\therefore a = \\frac{F - \\mu m g}{m} \\\\ \\Rightarrow a = \\frac{" + Fmt(ForceOut,0)
                           + " - " + Fmt(Limit,0) + "}{" + Fmt(MassOut,0) + "} \\\\ \\therefore a = \\mathbf{"
                           + Fmt(AccelOut,2) + "\\ ms^{-2}}";
                    
                case FrictionMethod.Force: 
                    return
                        "f = \\mu m g \\\\ \\Rightarrow f = " + Fmt(MuOut,2) + " \\times " + Fmt(MassOut,0) + " \\times 9.8 = " + Fmt(Limit,0) + "\\ N \\\\ \\\\ F - \\mu m g = m a \\\\ \\therefore F = m (a + \\mu g) \\\\ \\Rightarrow F = "
                        + Fmt(MassOut,0) + " (" + Fmt(AccelOut,2) + " + " + Fmt(MuOut,2) + " \\times 9.8) \\\\ \\therefore F = \\mathbf{" + Fmt(ForceOut,0) + "\\ N}";
                
                case FrictionMethod.Mu:
                    return "F - \\mu m g = m a \\\\ \\therefore \\mu = \\frac{F - m a}{m g} \\\\ \\Rightarrow \\mu = \\frac{"
                           + Fmt(ForceOut,0) + " - " + Fmt(MassOut,0) + " \\times " + Fmt(AccelOut,2) + "}{" + Fmt(MassOut,0)
                           + " \\times 9.8} \\\\ \\Rightarrow \\mu = \\frac{" + Fmt(ForceOut - MassOut*AccelOut,1) + "}{" + Fmt(Normal,1)
                           + "} \\\\ \\therefore \\mu = \\mathbf{" + Fmt(MuOut,2) + "}";
                
                case FrictionMethod.Mass:
                     return
                         "F - \\mu m g = m a \\\\ \\Rightarrow F = m (a + \\mu g) \\\\ \\therefore m = \\frac{F}{a + \\mu g} \\\\ \\Rightarrow m = \\frac{" + Fmt(ForceOut,0) + "}{" 
                         + Fmt(AccelOut,2) + " + " + Fmt(MuOut,2) + " \\times 9.8} \\\\ \\therefore m = \\mathbf{" + Fmt(MassOut,2)
                         + "\\ kg} \\\\ \\\\ f_k = \\mu m g \\\\ \\Rightarrow f_k = " + Fmt(MuOut,2) + " \\times " + Fmt(MassOut,2)
                         + " \\times 9.8 \\\\ \\therefore f_k = \\mathbf{" + Fmt(FrictionOut,2) + "\\ N}";
            }

            return "";
        }

        public static string Fmt(float x, int d = 1)
        {
            if (float.IsNaN(x) || float.IsInfinity(x))
                return "0";
            // Whole numbers are rendered "0" not "0.0".
            int dd = Math.Abs(x) >= 100f ? 2 : d;
            float r = (float) Math.Round(x, dd);
            if (Math.Abs(r - Math.Round(r)) < 1e-9)
                return ((long) Math.Round(r)).ToString();
            // The format strings trim trailing zeros and use the current culture for the decimal
            // point.
            return r.ToString(dd >= 2 ? "0.##" : "0.#");
        }
    }
}
