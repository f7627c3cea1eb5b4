/*
 * Produces a water velocity for any point and time: a constant current plus a divergence-free
 * turbulent term, and optionally wakes from nearby fish. The constructor draws nine random plane
 * waves from a seed, three for each potential component. Curl sums the analytic gradients of those
 * waves into a curl. The first Sample adds scaled turbulence to the current. The fish overload
 * builds on it and adds each close fish's velocity, weighted by a Gaussian of its distance.
 */
using UnityEngine;

namespace BIO_CHA_2.Spawning
{
    public sealed class WaterFlowField
    {
        /// <summary>
        /// Waves per potential component; each array holds three blocks of this size, for A, B and
        /// C in that order.
        /// </summary>
        private const int Waves = 3;

        public WaterFlowSettings Settings;

        private readonly Vector3[] _k = new Vector3[Waves * 3];
        private readonly float[] _omega = new float[Waves * 3];
        private readonly float[] _phase = new float[Waves * 3];
        private readonly float[] _cos = new float[Waves * 3];

        public WaterFlowField(int seed, WaterFlowSettings settings)
        {
            Settings = settings;
            System.Random rng = new System.Random(seed);
            // Nominal wavenumber 2π/eddySize: an eddySize of 1 gives about 6.28, and each wave
            // then gets 0.7 to 1.5 times that, about 4.4 to 9.4.
            float ambientLength = 2f * Mathf.PI / Mathf.Max(settings.eddySize, 0.05f);

            for (int i = 0; i < _k.Length; i++)
            {
                // Normalized Gaussian triples give directions spread evenly over the sphere.
                Vector3 direction = new Vector3(Gauss(rng), Gauss(rng), Gauss(rng)).normalized;
                _k[i] = direction * ambientLength * Mathf.Lerp(0.7f, 1.5f, (float)rng.NextDouble());
                _omega[i] = (float)(rng.NextDouble() * 2.0 - 1.0);
                _phase[i] = (float)(rng.NextDouble() * Mathf.PI * 2.0);
            }
        }

        public Vector3 Sample(Vector3 p, float time)
        {
            Vector3 result = Settings.current;
            if (Settings.turbulence > 0f)
            {
                result += Settings.turbulence * Curl(p, time);
            }
            return result;
        }

        public Vector3 Sample(Vector3 p, float time, FlowDisturbance[] fish, int fishCount)
        {
            Vector3 result = Sample(p, time);
            float falloff = 1f / (Settings.wakeRadius * Settings.wakeRadius);
            for (int i = 0; i < fishCount; i++)
            {
                Vector3 delta = p - fish[i].Position;
                // Gaussian weight: with wakeRadius 2 the falloff is 0.25, and a fish 2 units away
                // weighs e^-1, about 0.37; beyond about 2.15 radii the weight falls under 0.01 and
                // the fish is skipped.
                float near = Mathf.Exp(-delta.sqrMagnitude * falloff);
                if (near < 0.01f)
                {
                    continue;
                }
                result += fish[i].Velocity * (Settings.wakeStrength * near);
            }
            return result;
        }

        private Vector3 Curl(Vector3 p, float time)
        {
            float t = Settings.evolution;

            for (int w = 0; w < _cos.Length; w++)
            {
                _cos[w] = Mathf.Cos(Vector3.Dot(_k[w], p) + _omega[w] * t * time + _phase[w]);
            }

            float aX = 0f, aY = 0f, aZ = 0f;
            float bX = 0f, bY = 0f, bZ = 0f;
            float cX = 0f, cY = 0f, cZ = 0f;

            for (int w = 0; w < Waves; w++)
            {
                Vector3 kx = _k[w];
                Vector3 ky = _k[Waves + w];
                Vector3 kz = _k[Waves * 2 + w];
                float cx = _cos[w];
                float cy = _cos[Waves + w];
                float cz = _cos[Waves * 2 + w];

                aX += kx.x * cx;
                aY += kx.y * cx;
                aZ += kx.z * cx;

                bX += ky.x * cy;
                bY += ky.y * cy;
                bZ += ky.z * cy;

                cX += kz.x * cz;
                cY += kz.y * cz;
                cZ += kz.z * cz;
            }

            // curl(A,B,C) = (dC/dy - dB/dz, dA/dz - dC/dx, dB/dx - dA/dy), each wave's gradient
            // taken analytically instead of by differencing samples.
            float scale = Settings.eddySize / (2f * Mathf.PI * Mathf.Sqrt(3f));
            return new Vector3(
                cY - bZ,
                aZ - cX,
                bX - aY) * scale;
        }

        private static float Gauss(System.Random rng)
        {
            // 1 - NextDouble lies in (0, 1], so the logarithm never receives zero.
            double u1 = 1.0 - rng.NextDouble();
            double u2 = rng.NextDouble();
            return (float)(System.Math.Sqrt(-2.0 * System.Math.Log(u1)) * System.Math.Cos(2.0 * System.Math.PI * u2));
        }
    }
}
