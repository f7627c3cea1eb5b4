/// <summary>
/// Simulates a 2D cluster of particles that behaves as a solid, liquid or gas depending on Temp.
/// Each Step derives phase parameters from Temp through PhysicsFor, then applies pairwise forces
/// between particles within Bond distance, gravity, random thermal kicks, damping and a speed cap,
/// and finally moves the particles and bounces them off a padded box. Positions, velocities and
/// speeds are parallel arrays of length N that every method shares. The constructor calls Build,
/// and spd changes only in Build and Step, so AvgSpeed and ParticleHeat report the last step.
/// </summary>
public class ParticleSim
{
    public enum State
    {
        Solid,
        Liquid,
        Gas
    }

    public struct Phase
    {
        public float thermal;
        public float cohesion;
        public float gravity;
    }

    public const float W = 380f;
    public const float H = 430f;
    public const float Pad = 16f;
    public const float Rest = 17f;
    public const float Bond = 30f;
    public const float RVis = 6f;
    public const float VmaxColour = 2.8f;

    private const float kRep = 0.55f;
    private const float kAtt = 0.022f;
    private const float Damping = 0.9f;
    private const float MaxSpeed = 9f;

    public int N;
    public float[] x, y, vx, vy, spd;
    private float[] fx, fy;
    public float Temp = -15f;

    public ParticleSim(int n = 96)
    {
        N = n;
        x = new float[N]; y = new float[N]; vx = new float[N]; vy = new float[N];
        spd = new float[N]; fx = new float[N]; fy = new float[N];
        Build();
    }

    public void Build()
    {
        int cols = 12;
        float spacing = Rest;
        // Centres the 12-column rows: 190 - 102 + 8.5 = 96.5.
        float left = (W / 2f) - (cols * spacing * 0.5f) + spacing * 0.5f;
        float bottom = H - 24f;
        for (int i = 0; i < N; i++)
        {
            int c = i % cols, r = i / cols;
            // Odd rows shift by half a spacing, and rows sit 17 * 0.9 = 15.3 apart, giving a
            // packed, lattice-like start.
            float off = (r % 2 == 1) ? spacing * 0.5f : 0f;
            x[i] = left + c * spacing + off + (UnityEngine.Random.value - 0.5f);
            y[i] = bottom - r * spacing * Damping + (UnityEngine.Random.value - 0.5f);
            vx[i] = vy[i] = spd[i] = 0f;
        }
    }

    private static float Clamp01(float v) => v < 0f ? 0f : (v > 1f ? 1f : v);
    private static float Lerp(float a, float b, float t) => a + (b - a) * t;

    public static float Smooth(float e0, float e1, float v)
    {
        // Cubic easing of v between e0 and e1, clamped to 0..1; for example, Smooth(-25, 125, 50)
        // = 0.5.
        float x = Clamp01((v - e0) / (e1 - e0));
        return x * x * (3f - 2f * x);
    }

    public static Phase PhysicsFor(float temp)
    {
        var p = new Phase();
        p.thermal = Lerp(0.04f, 1.05f, Smooth(-25f, 125f, temp));
        float t;
        // Cohesion is full at or below zero and eases from 0.55 toward 0.34 across 0..100; at 50
        // it is 0.445 before the fade to zero between 98 and 108.
        if (temp <= 0f) t = 1f;
        else if (temp < 100f) t = Lerp(kRep, 0.34f, Smooth(0f, 100f, temp));
        else t = 0f;
        t *= 1f - Smooth(98f, 108f, temp);
        p.cohesion = UnityEngine.Mathf.Clamp01(t);
        // Positive gravity pushes y upward in value, toward the bottom wall.
        p.gravity = Lerp(0.05f, 0f, Smooth(96f, 112f, temp));
        return p;
    }

    public void Step()
    {
        var ph = PhysicsFor(Temp);

        for (int i = 0; i < N; i++) { fx[i] = 0f; fy[i] = ph.gravity; }

        for (int a = 0; a < N; a++)
        {
            for (int b = a + 1; b < N; b++)
            {
                float dx = x[b] - x[a], dy = y[b] - y[a];
                float d2 = dx * dx + dy * dy;
                // Skips pairs beyond Bond and near-coincident pairs, which keeps d away from zero
                // in the division.
                if (d2 > Bond * Bond || d2 < 0.01f) continue;
                float d = UnityEngine.Mathf.Sqrt(d2);
                float nx = dx / d, ny = dy / d;

                // Closer than Rest, f is negative and pushes the pair apart; farther than Rest,
                // cohesion pulls them together.
                float f = d < Rest
                          ? -kRep * (Rest - d)
                          : ph.cohesion * kAtt * (d - Rest);

                // Equal and opposite forces are applied, so each pair is visited only once.
                fx[a] += nx * f; fy[a] += ny * f;
                fx[b] -= nx * f; fy[b] -= ny * f;
            }
        }

        float left = Pad, top = Pad, right = W - Pad, bottom = H - 16f;
        for (int i = 0; i < N; i++)
        {
            vx[i] += fx[i]; vy[i] += fy[i];
            vx[i] += (UnityEngine.Random.value - 0.5f) * ph.thermal;
            vy[i] += (UnityEngine.Random.value - 0.5f) * ph.thermal;
            vx[i] *= Damping; vy[i] *= Damping;

            float s = UnityEngine.Mathf.Sqrt(vx[i] * vx[i] + vy[i] * vy[i]);
            if (s > MaxSpeed) { vx[i] *= MaxSpeed / s; vy[i] *= MaxSpeed / s; }

            x[i] += vx[i]; y[i] += vy[i];
            // Each wall clamps the position and reflects velocity inward, keeping 70% of its size.
            if (x[i] < left) { x[i] = left; vx[i] = UnityEngine.Mathf.Abs(vx[i]) * 0.7f; }
            if (x[i] > right) { x[i] = right; vx[i] = -UnityEngine.Mathf.Abs(vx[i]) * 0.7f; }
            if (y[i] < top) { y[i] = top; vy[i] = UnityEngine.Mathf.Abs(vy[i]) * 0.7f; }
            if (y[i] > bottom) { y[i] = bottom; vy[i] = -UnityEngine.Mathf.Abs(vy[i]) * 0.7f; }

            spd[i] = UnityEngine.Mathf.Sqrt(vx[i] * vx[i] + vy[i] * vy[i]);
        }
    }

    public float AvgSpeed()
    {
        float sum = 0f;
        for (int i = 0; i < N; i++) sum += spd[i];
        // With N equal to 0, this is 0/0 and returns NaN.
        return sum / N;
    }

    public State CurrentState()
    {
        if (Temp < 0f) return State.Solid;
        if (Temp < 100f) return State.Liquid;
        return State.Gas;
    }

    public float ParticleHeat(int i)
    {
        float tNorm = Smooth(-25f, 125f, Temp);
        // Weights temperature by 42% and relative speed by 58%; at Temp 50 with spd 1.4, this
        // gives 0.21 + 0.29 = 0.5.
        return Clamp01(0.42f * tNorm + 0.58f * Clamp01(spd[i] / VmaxColour));
    }
}
