using UnityEngine;

namespace PhysicsLab.Pulley
{
    /// <summary>
    /// All the data a pulley setup needs.
    /// Plain serialisable struct so the Inspector can edit it and the
    /// solver can read it without any allocation.
    /// </summary>
    [System.Serializable]
    public struct SystemParams
    {
        [Min(0f)] public float m0;  // mass on the table
        [Min(0f)] public float m1;  // mass hanging on the LEFT
        [Min(0f)] public float m2;  // mass hanging on the RIGHT
        [Min(0f)] public float mu;  // kinetic friction on the table
        [Min(0f)] public float g;   // gravitational acceleration

        public static SystemParams Default => new SystemParams
        {
            m0 = 1f, m1 = 20f, m2 = 40f, mu = 0.2f, g = 9.8f,
        };
    }

    /// <summary>
    /// Result of one solve step. Immutable, so any subscriber can keep a
    /// reference without worrying about it changing under them.
    /// </summary>
    public readonly struct Solution
    {
        /// <summary>
        /// Magnitude of the acceleration of the whole system.
        /// 0 when friction holds the block still.
        /// </summary>
        public readonly float A;

        /// <summary>
        /// Tension on the LEFT rope (where m1 hangs).
        /// </summary>
        public readonly float T1;

        /// <summary>
        /// Tension on the RIGHT rope (where m2 hangs).
        /// </summary>
        public readonly float T2;

        /// <summary>
        /// Friction from the table on the block.
        /// Always inside 0 to FrictionMax.
        /// </summary>
        public readonly float Friction;

        /// <summary>
        /// Upper limit of Friction. The block slides once the ropes pull
        /// harder than this. Equals mu * m0 * g.
        /// </summary>
        public readonly float FrictionMax;

        /// <summary>
        /// Bare drive (m2 - m1) * g, before friction has been applied.
        /// Positive means the right side can win, negative means the left side can.
        /// </summary>
        public readonly float Drive;

        /// <summary>
        /// -1, 0 or +1. Lets consumers branch on motion without comparing floats.
        /// +1 when the right side wins, -1 when the left side wins, 0 when static.
        /// </summary>
        public readonly int Dir;

        public bool IsStatic => Dir == 0;

        public Solution(
            float a, float t1, float t2,
            float f, float fMax, float drive, int dir)
        {
            A = a;
            T1 = t1;
            T2 = t2;
            Friction = f;
            FrictionMax = fMax;
            Drive = drive;
            Dir = dir;
        }
    }

    /// <summary>
    /// Stateless math for the two-block one-pulley system.
    ///
    /// The math is exact and closed-form.
    /// The table friction is capped at mu * m0 * g,
    /// so when the ropes pull less than that the block stays still.
    /// </summary>
    public static class PulleySolver
    {
        const float Epsilon = 1e-6f;

        /// <summary>
        /// Solves the one-pulley two-mass system.
        ///
        /// The math is:
        ///   drive = (m2 - m1) * g
        ///   cap = mu * m0 * g
        ///   if |drive| &lt;= cap   static
        ///                A = 0, Friction = |drive|, Dir = 0
        ///   else            sliding
        ///                sign = sign(drive)
        ///                A = (|drive| - cap) / (m0 + m1 + m2)
        ///                Friction = cap
        ///   hanging forces
        ///                if sign &gt; 0   T1 = m1 (g + A), T2 = m2 (g - A)
        ///                if sign &lt; 0   T1 = m1 (g - A), T2 = m2 (g + A)
        ///                else            T1 = m1 g,        T2 = m2 g
        ///
        /// Invariants that hold for every result:
        ///   A = 0 implies T1 = m1 * g and T2 = m2 * g
        ///   A != 0 implies F = mu * m0 * g
        ///   0 &lt;= Friction &lt;= FrictionMax
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static Solution Solve(in SystemParams p)
        {
            // Positive drive means m2 outweighs m1. With the defaults drive = (40 - 20) * 9.8 =
            // 196 and cap = 0.2 * 1 * 9.8 = 1.96.
            float drive = (p.m2 - p.m1) * p.g;
            float cap = p.mu * p.m0 * p.g;
            float abs = Mathf.Abs(drive);

            int dir = 0;
            float a = 0f;
            float f;

            // Epsilon keeps a drive that only just equals the cap in the static branch, so float
            // noise cannot start a tiny slide.
            if (abs > cap + Epsilon)
            {
                dir = drive > 0f ? 1 : -1;
                float totalMass = p.m0 + p.m1 + p.m2;
                // When all three masses are zero or near zero, A stays 0 instead of dividing by
                // almost nothing. Dir is still set, so the result reads as moving with no
                // acceleration.
                a = totalMass > Epsilon ? (abs - cap) / totalMass : 0f;
                f = cap;
            }
            else
            {
                // The static branch can still see abs a hair above cap, inside Epsilon, so the
                // value is clamped to keep Friction within FrictionMax.
                f = abs > cap ? cap : abs;
            }

            float t1, t2;
            if (dir > 0)
            {
                // The side that rises pulls harder than its weight and the side that falls pulls
                // less. With the defaults A = 194.04 / 61 = 3.18098, which gives T1 = 20 * 12.98 =
                // 259.62 and T2 = 40 * 6.62 = 264.76.
                t1 = p.m1 * (p.g + a);
                t2 = p.m2 * (p.g - a);
            }
            else if (dir < 0)
            {
                t1 = p.m1 * (p.g - a);
                t2 = p.m2 * (p.g + a);
            }
            else
            {
                // At rest each rope carries exactly the weight hanging on it.
                t1 = p.m1 * p.g;
                t2 = p.m2 * p.g;
            }

            // The cap is passed through as FrictionMax even when the block is static.
            return new Solution(a, t1, t2, f, cap, drive, dir);
        }
    }

    /// <summary>
    /// One ready-made case: a label, the full parameter set and a note
    /// with the expected results.
    /// </summary>
    public readonly struct Preset
    {
        public readonly string Label;
        public readonly SystemParams Params;
        public readonly string Note;

        public Preset(string label, float m0, float m1, float m2, float mu, float g, string note)
        {
            Label = label;
            // No clamping happens here, so values go to the solver exactly as written.
            Params = new SystemParams { m0 = m0, m1 = m1, m2 = m2, mu = mu, g = g };
            Note = note;
        }

        /// <summary>
        /// Lookup index 0 is the first case. The UI dropdown offsets this by one because its option
        /// 0 is a placeholder.
        /// </summary>
        public static readonly Preset[] All =
        {
            new Preset("1", 1f, 20f, 40f, 0.2f, 9.8f,
                "Original system, friction on the table.  a = 3.18098, T1 = 259.62 N, T2 = 264.76 N"),
            new Preset("2", 1f, 20f, 40f, 0f, 9.8f,
                "Frictionless table.  a = 3.2131, T1 = 260.262 N, T2 = 263.476 N"),
            new Preset("3", 0f, 20f, 40f, 0.2f, 9.8f,
                "No block on the table, so T1 = T2.  a = 3.2666, T = 261.33 N"),
            new Preset("4", 1f, 0f, 40f, 0.2f, 9.8f,
                "Nothing hangs on the left, friction still acts.  a = 9.51317, T1 = 0, T2 = 11.4732 N"),
            new Preset("5", 1f, 0f, 40f, 0f, 9.8f,
                "No left mass and no friction.  a = 9.56097, T1 = 0, T2 = 9.56 N"),
        };
    }
}
