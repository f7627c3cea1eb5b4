using System;
using System.Collections.Generic;
using UnityEngine;

namespace BulletLab
{
    [Serializable]
    public class BulletPreset
    {
        public string name;
        public BulletMethod method;
        public float u, s, thk, drop;
        public string[] active;
        public string body;
    }

    public class BulletCore
    {
        // Real seconds per track second while the bullet is inside the block.
        const float PenScale = 0.0009f;
        // Real seconds per track second once the bullet has left the block.
        const float ExitScale = 0.012f;
        // The bullet emerges this × block-thickness clear of the far face,
        // constant and independent of speed.
        const float ExitRun = 2.5f;

        public float u, s, thk, drop;
        public int cur;
        public readonly List<BulletPreset> presets;

        BulletMethod Method => presets[cur].method;

        public BulletCore()
        {
            u = 30f; s = 0.02f; thk = 0.065f; drop = 1f / 3f;
            presets = new List<BulletPreset>
            {
                new BulletPreset
                {
                    name = "বুলেট এর ত্বরণ নির্ণয়",
                    method = BulletMethod.Acceleration,
                    u = 30f, s = 0.02f, thk = 0.065f, drop = 1f / 3f,
                    active = new[] { "u", "s" },
                    body = "{0} ms<sup>-1</sup> বেগে একটি বুলেট {1} cm পুরু একটি গাছের ভিতর {2} cm প্রবেশ করার পর বেগ এক-তৃতীয়াংশ হ্রাস পেল। বুলেটটির ত্বরণ নির্ণয় করো।"
                },
                new BulletPreset
                {
                    name = "অতিক্রান্ত দূরত্ব",
                    method = BulletMethod.ExtraDepth,
                    u = 50f, s = 0.04f, thk = 0.3f, drop = 0.5f,
                    active = new[] { "u", "s" },
                    body = "একটি বন্দুকের গুলি {0} ms<sup>-1</sup> বেগে কোনো দেয়ালের মধ্যে {2} cm প্রবেশ করার পর অর্ধেক বেগ হারায়। গুলিটি দেয়ালের মধ্যে আর কত দূর প্রবেশ করতে পারবে?"
                }
            };
        }

        // ──────────────── Preset / values ────────────────
        public void LoadPreset(int i)
        {
            // Out-of-range indices are clamped rather than rejected, so a stale dropdown index
            // falls back to the first or last preset. An empty preset list would leave cur at -1
            // and make the next line throw.
            cur = Mathf.Clamp(i, 0, presets.Count - 1);
            var p = presets[cur];
            // Loading a preset overwrites every edited value, including thk and drop, which have
            // no UI row of their own.
            u = p.u; s = p.s; thk = p.thk; drop = p.drop;
        }

        public bool IsActive(string id)
        {
            foreach (var a in presets[cur].active)
                if (a == id) return true;
            return false;
        }

        public void SetQty(string id, float val)
        {
            switch (id)
            {
                // Lower bounds keep the model finite. u ≥ 1 and s ≥ 0.001 keep A() away from
                // division by zero, and drop stays within 0.05–0.95 so the end speed stays
                // positive and below u.
                case "u":    u = Mathf.Max(1f, val); break;
                case "s":    s = Mathf.Max(0.001f, val); break;
                case "thk":  thk = Mathf.Max(0.005f, val); break;
                case "drop": drop = Mathf.Clamp(val, 0.05f, 0.95f); break;
            }
            // Penetration can never exceed the block thickness. With thk = 0.065, a requested s of
            // 0.1 becomes 0.065. This runs after every id, including unknown ones.
            if (s > thk) s = thk;
        }

        // ──────────────── Model ────────────────
        float VEnd() => u * (1f - drop);

        // Theorem: v² = u² + 2·a·s over the penetration path.
        public float A()
        {
            if (s < 1e-6f) return 0f;
            float vE = VEnd();
            // Default preset gives vE = 20, so a = (400 − 900) / (2 × 0.02) = −12500 m/s².
            return (vE * vE - u * u) / (2f * s);
        }

        // Depth at which the bullet would come to rest: -u² / 2a. For a
        // decelerating bullet this comes out finite; otherwise the stop depth is +∞.
        float StopDepth()
        {
            float a = A();
            // With the default preset the stop depth is 900 / 25000 = 0.036 m. That is more than s
            // = 0.02 and less than thk = 0.065, so the bullet ends up embedded.
            return a < -1e-6f ? u * u / (2f * -a) : float.PositiveInfinity;
        }

        float ExtraDepth() => Mathf.Max(0f, StopDepth() - s);

        public float PenDepth() => Mathf.Min(StopDepth(), thk);

        // Each condition is decisive on the stop depth alone.
        BulletOutcome Outcome()
        {
            float StopsAt = StopDepth();
            // The 2% threshold treats a stop within 0.0013 m of the face of a 0.065 m block as not
            // having penetrated at all.
            if (StopsAt < thk * 0.02f) return BulletOutcome.Blocked;
            if (StopsAt > thk) return BulletOutcome.PassedThrough;
            return BulletOutcome.Embedded;
        }

        bool PassThrough() => Outcome() == BulletOutcome.PassedThrough;

        // Speed at the far face, √(u² + 2a·thk); zero if the bullet does not pass through.
        float VExit() => PassThrough() ? VAtDepth(thk) : 0f;

        // Speed at depth x from v² = u² + 2a·x. Zero once the bullet has stopped.
        public float VAtDepth(float x)
        {
            float v2 = u * u + 2f * A() * x;
            return v2 > 0f ? Mathf.Sqrt(v2) : 0f;
        }

        // Real time to reach depth x. Exact quadratic away from zero; the
        // a → 0 limit is taken directly, without 0/0, when the velocity is
        // constant.
        float TimeToDepth(float x)
        {
            float a = A();
            if (x <= 0f) return 0f;
            // Guards the 0/0 case of the quadratic form when a is near zero. A near-zero speed
            // reports zero time instead of dividing by it.
            if (Mathf.Abs(a) < 1e-6f) return u < 1e-6f ? 0f : x / u;
            float disc = u * u + 2f * a * x;
            // A negative discriminant means depth x is never reached, so the time to stop, u/|a|,
            // is returned instead.
            return disc < 0f
                ? u / -a
                : (-u + Mathf.Sqrt(disc)) / a;
        }

        // Inside the block, real seconds.
        float PenReal() => TimeToDepth(PenDepth());

        // Inside the block, track seconds.
        public float PenDisp() => PenReal() / PenScale;

        float ExitDisp()
        {
            if (!PassThrough()) return 0f;
            float vX = VExit();
            // The exit leg covers ExitRun × thk of track distance at the exit speed. A near-zero
            // exit speed gives no exit leg rather than a huge duration.
            return vX < 1e-4f ? 0f : thk * ExitRun / vX / ExitScale;
        }

        public float Duration() => PenDisp() + ExitDisp();

        // Distance travelled from the front face at track time τ: the
        // penetration path first, then straight flight at the exit speed.
        public float TravelAt(float tau)
        {
            float dPen = PenDisp();
            // Track time is turned back into real seconds before evaluating the kinematics, so
            // both phases share the same clock as Duration().
            if (tau <= dPen) return DepthAtReal(tau * PenScale);
            float tExit = (tau - dPen) * ExitScale;
            return thk + VExit() * tExit;
        }

        // Embedded depth at track time τ: 0 → PenDepth, then constant.
        public float DepthAt(float tau) =>
            Mathf.Min(TravelAt(tau), thk);

        // Track speed at τ: u → VAtDepth inside, then VExit.
        public float VAt(float tau)
        {
            float dPen = PenDisp();
            return tau <= dPen ? VAtDepth(DepthAt(tau)) : VExit();
        }

        float DepthAtReal(float t)
        {
            float a = A();
            // Time is capped at the stop instant, so the parabola cannot turn back and make depth
            // decrease after the bullet halts.
            float tPos = a >= -1e-6f ? t : Mathf.Min(t, u / -a);
            return Mathf.Clamp(u * tPos + 0.5f * a * tPos * tPos, 0f, PenDepth());
        }

        // ──────────────── Text ────────────────
        public string ProblemText() =>
            string.Format(presets[cur].body,
                Fmt(u, 1), Fmt(thk * 100f, 1), Fmt(s * 100f, 1), Fmt(drop * 100f, 0));

        public string FormulaText()
        {
            string uS = Fmt(u, 1), vS = Fmt(VEnd(), 1);
            float a = A();
            if (Method == BulletMethod.ExtraDepth)
            {
                string vsq = Fmt(VEnd() * VEnd(), 1);
                string am  = Fmt(Mathf.Abs(a), 0);
                return "\\Rightarrow\\ a = \\frac{v^2 - u^2}{2s_1}\\\\"
                     + " \\Rightarrow\\ a = \\frac{(" + vS + ")^2 - (" + uS + ")^2}{2 \\times " + Fmt(s, 3) + "}\\\\"
                     + " \\therefore\\ a = " + Fmt(a, 0) + "\\ ms^{-2}\\\\"
                     + " \\Rightarrow\\ s_2 = \\frac{v^2}{2|a|}\\\\"
                     + " \\Rightarrow\\ s_2 = \\frac{" + vsq + "}{2 \\times " + am + "}\\\\"
                     + " \\therefore\\ s_2 = " + Fmt(ExtraDepth(), 4) + "\\ m";
            }
            return "\\\\"
                 + " \\Rightarrow\\ 2as = v^2 - u^2\\\\"
                 + " \\Rightarrow\\ a = \\frac{v^2 - u^2}{2s}\\\\"
                 + " \\Rightarrow\\ a = \\frac{(" + vS + ")^2 - (" + uS + ")^2}{2 \\times " + Fmt(s, 3) + "}\\\\"
                 + " \\Rightarrow\\ a = \\frac{" + Fmt(VEnd() * VEnd(), 1) + " - " + Fmt(u * u, 1) + "}{" + Fmt(2f * s, 3) + "}\\\\"
                 + " \\therefore\\ a = " + Fmt(a, 0) + "\\ ms^{-2}";
        }

        public string OutcomeText()
        {
            switch (Outcome())
            {
                case BulletOutcome.Blocked:
                    return "বুলেট বাধা ভেদ করতে পারেনি মাত্র "
                        + Fmt(StopDepth() * 100f, 3) + " cm ঢুকে আটকে গেছে";
                case BulletOutcome.PassedThrough:
                    return "বুলেট " + Fmt(thk * 100f, 1)
                        + " cm ভেদ করে " + Fmt(VExit(), 2)
                        + " ms<sup>-1</sup> বেগে বেরিয়ে গেছে";
                default:
                    return "মোট প্রবেশ = " + Fmt(StopDepth() * 100f, 2) + " cm ভিতরেই থেমে গেছে";
            }
        }

        public string AnswerText()
        {
            float a = A();
            if (Method == BulletMethod.ExtraDepth)
                return "v = " + Fmt(VEnd(), 2) + " ms<sup>-1</sup>\n  a = " + Fmt(a, 0)
                     + " ms<sup>-2</sup>\nআর প্রবেশ করবে = " + Fmt(ExtraDepth() * 100f, 3) + " cm ";
            return "a = " + Fmt(a, 0) + " ms<sup>-2</sup> (মন্দন)\n" + OutcomeText();
        }

        public static string Fmt(float v, int dec = 2) =>
            float.IsNaN(v) || float.IsInfinity(v) ? "—" : v.ToString("F" + dec);
    }
}
