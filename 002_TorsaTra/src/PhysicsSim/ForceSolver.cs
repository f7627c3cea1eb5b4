/*
 * Solves constant-force motion problems: ForceSolver.Solve clamps the inputs, derives
 * acceleration, time, distance or final velocity from the givens that the SolveMode selects, and
 * computes force as mass times acceleration. The resulting ForceSolution then answers time-based
 * queries that stop motion once a decelerating body halts, so velocity never goes negative.
 */
using UnityEngine;

namespace PhysicsSim
{
    /// <summary>
    /// Result of one Solve call; VelocityAt and DistanceAt assume Acceleration and InitialVelocity
    /// already hold solved values.
    /// </summary>
    public struct ForceSolution
    {
        public const float Epsilon = 0.0001f;
        public SolveMode Mode;
        public float Mass;
        public float InitialVelocity;
        public float FinalVelocity;
        public float Time;
        public float Distance;
        public float Acceleration;
        public float Force;
        public bool IsBraking => Force < -0.001f;
        /// <summary>
        /// Moment a decelerating body reaches zero speed, e.g. u=30 and a=-5 give 6 s; infinite
        /// when not braking.
        /// </summary>
        float StopTime => (Acceleration < -Epsilon && InitialVelocity > 0) ? InitialVelocity / -Acceleration : float.PositiveInfinity;
        public float Duration => Mathf.Min(Time, StopTime);
        public float VelocityAt(float t)
        {
            // Time is clamped to Duration, so after a stop both velocity and distance stay frozen
            // at their stop values.
            float s = Mathf.Clamp(t, 0, Duration);
            return Mathf.Max(0, InitialVelocity + Acceleration * s);
        }
        public float DistanceAt(float t)
        {
            float s = Mathf.Clamp(t, 0, Duration);
            return InitialVelocity * s + 0.5f * Acceleration * s * s;
        }

        public override string ToString() =>
            $"{Mode}: a={Acceleration:0.###} m/s², F={Force:0.###} N, t={Time:0.##} s, s={Distance:0.##} m";
    }

    /// <summary>Pure kinematics/Newtonian mechanics. No Unity state is changed here.</summary>
    public static class ForceSolver
    {
        const float MinMass = 0.001f, MinTime = 0.01f, MinDistance = 0.01f;
        /// <summary>
        /// Inputs are floored first (mass 0.001, time and distance 0.01, velocities 0), which keeps
        /// every later division away from zero.
        /// </summary>
        public static ForceSolution Solve(SolveMode mode, float mass, float initialVelocity, float finalVelocity, float time, float distance)
        {
            var s = new ForceSolution
            {
                Mode = mode,
                Mass = Mathf.Max(MinMass, mass),
                InitialVelocity = Mathf.Max(0, initialVelocity),
                FinalVelocity = Mathf.Max(0, finalVelocity),
                Time = Mathf.Max(MinTime, time),
                Distance = Mathf.Max(MinDistance, distance)
            };

            switch (mode)
            {
                // Example m=10, u=0, v=30, t=5: a=6, so F=60 N and the distance is 75 m.
                case SolveMode.FromTime:
                    s.Acceleration = (s.FinalVelocity - s.InitialVelocity) / s.Time;
                    s.Distance = TravelledDistance(s.InitialVelocity, s.Acceleration, s.Time);
                    break;
                // Constant acceleration from rest gives s = ½at², so s=75 and t=5 give a=6 and
                // v=30.
                case SolveMode.FromRest:
                    s.InitialVelocity = 0;
                    s.Acceleration = 2f * s.Distance / (s.Time * s.Time);
                    s.FinalVelocity = s.Acceleration * s.Time;
                    break;
                // From v² = u² + 2as: u=30, v=0, s=75 give a=-6, and then t=(0-30)/-6=5 s.
                case SolveMode.FromDistance:
                default:
                    s.Acceleration = (s.FinalVelocity * s.FinalVelocity - s.InitialVelocity * s.InitialVelocity) / (2f * s.Distance);
                    // With no acceleration the motion is uniform, so t = s/u, or 1 s when the body
                    // is also at rest.
                    s.Time = Mathf.Abs(s.Acceleration) < ForceSolution.Epsilon ? (s.InitialVelocity > ForceSolution.Epsilon ? s.Distance / s.InitialVelocity : 1f) : (s.FinalVelocity - s.InitialVelocity) / s.Acceleration;
                    break;
            }
            // Replaces any NaN or infinite result so callers never get non-finite values.
            if (!IsFinite(s.Acceleration)) s.Acceleration = 0;
            if (!IsFinite(s.Time) || s.Time <= 0) s.Time = MinTime;
            if (!IsFinite(s.Distance) || s.Distance < 0) s.Distance = 0;
            s.Force = s.Mass * s.Acceleration;
            return s;
        }
        /// <summary>
        /// Stops at the braking time like StopTime: u=30, a=-4 over 5 s gives 150-50=100 m, while
        /// over 10 s the body halts at 7.5 s, giving 112.5 m.
        /// </summary>
        static float TravelledDistance(float u, float a, float time)
        {
            float brakeTime = a < -ForceSolution.Epsilon && u > 0 ? u / -a : float.PositiveInfinity;
            float t = Mathf.Min(time, brakeTime);
            return u * t + 0.5f * a * t * t;
        }
        static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
    }
}
