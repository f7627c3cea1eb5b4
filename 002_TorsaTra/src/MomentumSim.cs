/*
 * Solves momentum and uniform-acceleration problems on top of BaseCar, with one unknown per
 * problem mode: 0 momentum p, 1 mass m, 2 displacement s, 3 time t. Each input property stores its
 * value in a val_ field and calls RecalculateLive, which runs the solver registered for the
 * selected mode. So the unknown is recomputed on every slider change. SetupUIForMode locks the
 * unknown's property and shows its equation before that first recalculation.
 */
using UnityEngine;
using TMPro;
using _SSC.Script.Physic.Chapter2Motion;
using _TALTANOR.Script.Physic.Chapter2Motion;

public class MomentumSim : BaseCar
{
    [Header("--- Inputs (Momentum Chapter) ---")]
    public PhysicsProperty propM;
    public PhysicsProperty propU;
    public PhysicsProperty propA;
    public PhysicsProperty propS;
    public PhysicsProperty propT;
    public PhysicsProperty propP; // Momentum

    private bool _suppressLive;

    protected override void InitializeProperties()
    {
        // The first argument of each Initialize matches the value ResetDefaults uses for m, u, a
        // and t.
        propM.Initialize(10f, 0.1f, 200f, v => { val_m = v; RecalculateLive(); });
        propU.Initialize(0f, -50f, 50f, v => { val_u = v; RecalculateLive(); });
        propA.Initialize(2f, -20f, 20f, v => { val_a = v; RecalculateLive(); });
        propS.Initialize(20f, -500f, 500f, v => { val_s = v; RecalculateLive(); });
        propT.Initialize(5f, 0f, 60f, v => { val_t = v; RecalculateLive(); });
        propP.Initialize(0f, -5000f, 5000f, v => { val_p = v; RecalculateLive(); });
    }

    protected override void ResetDefaults()
    {
        val_m = 10f;
        val_u = 0f;
        val_a = 2f;
        val_t = 5f;

        // Derived values are computed from the defaults so all six agree: v = 0+2·5 = 10 m/s, s =
        // 0·5+½·2·5² = 25 m, p = 10·10 = 100 kg·m/s.
        val_v = val_u + val_a * val_t;
        val_s = val_u * val_t + 0.5f * val_a * val_t * val_t;
        val_p = val_m * val_v;

        propM.ResetTo(val_m);
        propU.ResetTo(val_u);
        propA.ResetTo(val_a);
        propT.ResetTo(val_t);
        propS.ResetTo(val_s);
        propP.ResetTo(val_p);
    }

    protected override void SetupUIForMode(int mode)
    {
        // Every property is unlocked first so a lock from the previous mode does not stay. A mode
        // outside 0–3 leaves everything editable and activates no equation.
        propM.SetInteractable(true);
        propU.SetInteractable(true);
        propA.SetInteractable(true);
        propS.SetInteractable(true);
        propT.SetInteractable(true);
        propP.SetInteractable(true);

        switch (mode)
        {
            case 0:
                propP.SetInteractable(false, "?");
                ActivateEquation(0);
                break;
            case 1:
                propM.SetInteractable(false, "?");
                ActivateEquation(1);
                break;
            case 2:
                propS.SetInteractable(false, "?");
                ActivateEquation(2);
                break;
            case 3:
                propT.SetInteractable(false, "?");
                ActivateEquation(3);
                break;
        }

        RecalculateLive();
    }

    protected override void RegisterSolvers()
    {
        // Cleared first so registering again does not add the same keys twice.
        _solvers.Clear();
        _solvers.Add(0, SolveForMomentumP);
        _solvers.Add(1, SolveForMassM);
        _solvers.Add(2, SolveForDisplacementS);
        _solvers.Add(3, SolveForTimeT);
    }

    protected override void UpdateLiveUI(float time, float currentVel)
    {
        // In TextMeshPro's SetText, {0:1} means one decimal place.
        if (liveStatsText)
            liveStatsText.SetText("Time t: {0:1}s", time);

        // Live momentum uses the current animated velocity, not the solved val_v.
        float p = val_m * currentVel;
        if (velocityLiveStatsText)
            velocityLiveStatsText.SetText("v: {0:1} m/s | p: {1:1} kg·m/s", currentVel, p);
    }

    // =====================
    // Momentum Formulas (using given inputs)
    // p = m·v, v = u + at, s = ut + ½at²
    // =====================
    private void SolveForMomentumP()
    {
        val_v = val_u + val_a * val_t;
        val_p = val_m * val_v;
        feedbackText.text = "Momentum p: " + val_p.ToString("F2") + " kg·m/s";
        propP.SetCalculatedValue(val_p);
    }

    private void SolveForMassM()
    {
        // Velocity comes from u, a and t, then m = p/v. With the defaults, v=10 and p=100 give
        // m=10. When v is zero there is no solution and m is left unchanged.
        val_v = val_u + val_a * val_t;
        if (Mathf.Abs(val_v) < 1e-6f)
        {
            feedbackText.text = "No solution: v = 0";
            return;
        }
        val_m = val_p / val_v;
        feedbackText.text = "Mass m: " + val_m.ToString("F2") + " kg";
        propM.SetCalculatedValue(val_m);
    }

    private void SolveForDisplacementS()
    {
        val_s = val_u * val_t + 0.5f * val_a * val_t * val_t;
        feedbackText.text = "Displacement s: " + val_s.ToString("F2") + " m";
        propS.SetCalculatedValue(val_s);
    }

    private void SolveForTimeT()
    {
        if (!TrySolveTimeFromS(val_u, val_a, val_s, out float tSolve))
        {
            feedbackText.text = "No real time solution";
            return;
        }
        // Once t is known, v and p are updated from it so the stored values stay consistent.
        val_t = tSolve;
        val_v = val_u + val_a * val_t;
        val_p = val_m * val_v;
        feedbackText.text = "Time t: " + val_t.ToString("F2") + " s";
        propT.SetCalculatedValue(val_t);
    }

    // =====================
    // Recalculate Live (instant when slider changes)
    // =====================
    private void RecalculateLive()
    {
        // Guards against re-entry: if a solver's SetCalculatedValue leads back into a property
        // callback, the nested call returns instead of solving again.
        if (_suppressLive) return;
        _suppressLive = true;

        // With no problem-mode dropdown assigned, mode 0 (momentum) is solved.
        int mode = problemMode != null ? problemMode.value : 0;

        if (_solvers.ContainsKey(mode))
            _solvers[mode]();

        _suppressLive = false;
    }

    private static bool TrySolveTimeFromS(float u, float a, float s, out float t)
    {
        t = 0f;

        // With no acceleration, s = u·t. If u is also zero, only s≈0 has a solution, giving t=0. A
        // negative s/u would be a time before the start, so it is rejected.
        if (Mathf.Abs(a) < 1e-6f)
        {
            // Linear motion: s = u·t → t = s/u
            if (Mathf.Abs(u) < 1e-6f)
            {
                if (Mathf.Abs(s) < 1e-6f)
                {
                    t = 0f;
                    return true;
                }
                return false;
            }
            float tt = s / u;
            if (tt < 0f) return false;
            t = tt;
            return true;
        }

        // Quadratic: (1/2)a t² + u t - s = 0
        float A = 0.5f * a;
        float B = u;
        float C = -s;
        float D = B * B - 4f * A * C;
        if (D < 0f) return false;

        float sqrtD = Mathf.Sqrt(D);
        float t1 = (-B + sqrtD) / (2f * A);
        float t2 = (-B - sqrtD) / (2f * A);

        bool t1Ok = t1 >= 0f && !float.IsNaN(t1) && !float.IsInfinity(t1);
        bool t2Ok = t2 >= 0f && !float.IsNaN(t2) && !float.IsInfinity(t2);

        // When both roots are non-negative, the smaller is the first time s is reached: u=10,
        // a=-2, s=16 gives roots 2 and 8, so t=2. With u=0, a=2, s=25 the roots are 5 and -5, and
        // only 5 is kept.
        if (t1Ok && t2Ok) { t = Mathf.Min(t1, t2); return true; }
        if (t1Ok) { t = t1; return true; }
        if (t2Ok) { t = t2; return true; }
        return false;
    }
}
