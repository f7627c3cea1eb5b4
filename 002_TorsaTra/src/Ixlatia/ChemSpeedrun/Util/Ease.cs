using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Util
{
    /// <summary>
    /// Shared easing curves. The notebook and the bench rigs both reach for these so
    /// that nothing in the experiment feels like it was made by two different people.
    /// </summary>
    public static class Ease
    {
        /// <summary>Decelerate — the default for anything that settles, like a reveal.</summary>
        public static float OutCubic(float t)
        {
            t = Mathf.Clamp01(t);
            float u = 1f - t;
            // Example: t = 0.5 gives 1 − 0.125 = 0.875, so most of the motion happens early.
            return 1f - u * u * u;
        }

        public static float InOutCubic(float t)
        {
            t = Mathf.Clamp01(t);
            // Both halves give 0.5 at t = 0.5, so the curve is continuous there.
            return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
        }

        /// <summary>Slight overshoot — for things that should feel as if the physics reacted.</summary>
        public static float OutBack(float t)
        {
            // This is the common back-easing constant. It overshoots by about 10% before settling
            // at 1.
            const float s = 1.70158f;
            t = Mathf.Clamp01(t);
            float u = t - 1f;
            return 1f + (s + 1f) * u * u * u + s * u * u;
        }

        /// <summary>Damped spring — used where a readout "catches".</summary>
        public static float OutElastic(float t)
        {
            t = Mathf.Clamp01(t);
            // The endpoints are returned exactly so the result lands on 0 and 1 with no
            // floating-point residue.
            if (t == 0f || t == 1f) return t;
            return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
        }

        public static float OutQuad(float t)
        {
            t = Mathf.Clamp01(t);
            return 1f - (1f - t) * (1f - t);
        }

        /// <summary>Frame-rate independent exponential approach toward a target.</summary>
        public static float Damp(float current, float target, float speed, float dt)
        {
            // Each call closes the fraction 1 − e^(−speed·dt) of the gap. Two steps of dt/2 equal
            // one step of dt, so the motion is the same at any frame rate. A speed of 0 never
            // moves.
            return Mathf.Lerp(current, target, 1f - Mathf.Exp(-speed * dt));
        }

        public static Vector3 Damp(Vector3 current, Vector3 target, float speed, float dt)
        {
            return Vector3.Lerp(current, target, 1f - Mathf.Exp(-speed * dt));
        }
    }
}
