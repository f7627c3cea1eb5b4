/*
 * Solves second-law problems on top of BaseCar1: seven PhysicsProperty inputs feed the val_*
 * fields, and every edit reruns the solver registered for the selected problem mode. Mode 0
 * computes F = m·a, mode 1 the force needed to stop, and mode 2 the time to stop. SetupUIForMode
 * locks the unknown field, plus the final velocity in the stop modes. Solvers write results back
 * through SafeSetCalculated, where _suppressLive keeps those writes from re-entering the live
 * recalculation.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    public class SecondLawSim : BaseCar1
    {
        [Header("--- Inputs (2nd Law: F = ma) ---")]
        [SerializeField] public PhysicsProperty propM;
        [SerializeField] public PhysicsProperty propU; // Initial Velocity
        [SerializeField] public PhysicsProperty propV; // Final Velocity
        [SerializeField] public PhysicsProperty propA; // Acceleration
        [SerializeField] public PhysicsProperty propS; // Displacement
        [SerializeField] public PhysicsProperty propT; // Time
        [SerializeField] public PhysicsProperty propF; // Force

        // Prevent recursion when updating UI values programmatically
        private bool _suppressLive;

        /// <summary>
        /// Each callback stores the new value and reruns the active solver. The first argument of
        /// each call matches the value ResetDefaults restores.
        /// </summary>
        protected override void InitializeProperties()
        {
            // Setup Mass, Velocities...
            propM.Initialize(10f, 0.1f, 200f, (v) => { val_m = v; RecalculateLive(); });
            propU.Initialize(10f, -50f, 50f, (v) => { val_u = v; RecalculateLive(); });
            propV.Initialize(0f, -50f, 50f, (v) => { val_v = v; RecalculateLive(); });
            
            // Setup Kinematics
            propA.Initialize(-2f, -30f, 30f, (v) => { val_a = v; RecalculateLive(); });
            propS.Initialize(20f, 0f, 500f, (v) => { val_s = v; RecalculateLive(); });
            propT.Initialize(5f, 0.1f, 60f, (v) => { val_t = v; RecalculateLive(); });

            // Setup Force
            propF.Initialize(0f, -5000f, 5000f, (v) => { val_F = v; RecalculateLive(); });
        }

        protected override void ResetDefaults()
        {
            val_m = 10; val_u = 10; val_v = 0; val_a = -2; val_t = 5; val_s = 20; val_F = 0;
            propM.ResetTo(val_m); propU.ResetTo(val_u); propV.ResetTo(val_v);
            propA.ResetTo(val_a); propT.ResetTo(val_t); propS.ResetTo(val_s); propF.ResetTo(val_F);
        }

        protected override void SetupUIForMode(int mode)
        {
            // Clear locks from ALL input fields before applying mode logic
            propM.SetInteractable(true);
            propU.SetInteractable(true);
            propV.SetInteractable(true);
            propA.SetInteractable(true);
            propS.SetInteractable(true);
            propT.SetInteractable(true);
            propF.SetInteractable(true);

            // A mode outside 0–2 leaves every field editable and activates no equation.
            // RecalculateLive then finds no solver and does nothing.
            switch (mode)
            {
                case 0: // Find F (Using F = ma)
                    propF.SetInteractable(false, "?");
                    ActivateEquation(0);
                    break;

                case 1: // Force to Stop
                    LockStopFinalVelocity();
                    propF.SetInteractable(false, "?");
                    ActivateEquation(1);
                    break;

                case 2: // Time to Stop
                    LockStopFinalVelocity();
                    propT.SetInteractable(false, "?");
                    ActivateEquation(2);
                    break;
            }
            // Recomputes right away so the unknown shows a value as soon as the mode changes.
            RecalculateLive();
        }

        private void LockStopFinalVelocity()
        {
            val_v = 0;
            propV.SetInteractable(false, "0");
            // Goes through SafeSetCalculated so displaying 0 does not start a solve in the middle
            // of mode setup.
            SafeSetCalculated(propV, 0f);   // show 0 visibly
        }

        // 3.1 Register Solvers
        protected override void RegisterSolvers()
        {
            // Keys are the mode numbers that RecalculateLive looks up from problemMode.value.
            // Clearing first lets this run again without duplicate keys.
            _solvers.Clear();
            _solvers.Add(0, SolveFindAppliedForce);
            _solvers.Add(1, SolveForceToStop);
            _solvers.Add(2, SolveTimeToStop);
        }

        // =========================================================
        // SOLVERS
        // =========================================================
        private void SolveFindAppliedForce()
        {
            // F = ma
            val_F = val_m * val_a;
            // With the defaults m = 10 and a = -2, this shows -20.00 N.
            feedbackText.text = $"Applied Force F: {val_F:F2} N";
            SafeSetCalculated(propF, val_F);
        }

        private void SolveForceToStop()
        {
            // F = m a, with a from kinematics:
            // a = (v^2 - u^2) / (2 s)  OR  a = (v - u) / t
            float u = val_u; // m/s
            float v = 0f;    // stop
            float t = val_t; // s
            float s = val_s; // m

            // The tolerances treat a near-zero a, and a non-positive t or s, as unset.
            bool hasA = Mathf.Abs(val_a) > 1e-6f;
            bool hasT = t > 1e-4f;
            bool hasS = s > 1e-4f;

            float a;

            // Priority is a given a, then t, then s. For example, u = 10, a = 0 and t = 5 give a =
            // -2. If t is unset, s = 20 gives a = (0 - 100) / 40 = -2.5.
            if (hasA) a = val_a;
            else if (hasT) a = (v - u) / t;
            else if (hasS) a = (v * v - u * u) / (2f * s);
            else
            {
                feedbackText.text = "Set a or t or s to compute stopping force";
                return;
            }

            // Must deceleration oppose current motion
            if (u > 0 && a >= 0) { feedbackText.text = "To stop, use negative a (opposes motion)"; return; }
            // With u = 0 neither check applies, and F is just m·a.
            if (u < 0 && a <= 0) { feedbackText.text = "To stop, use positive a (opposes motion)"; return; }

            val_F = val_m * a;
            feedbackText.text = $"Stopping Force F: {val_F:F2} N";
            SafeSetCalculated(propF, val_F);
        }

        private void SolveTimeToStop()
        {
            // t = (v - u)/a, go stop => v = 0
            // t = (0 - u)/a  = -u/a
            float u = val_u;
            float v = 0f;

            // If user set a (from F), it might be zero or wrong sign; fallback to F/m
            float a = val_a;
            // A zero a falls back to F / m, which needs a nonzero mass.
            if (Mathf.Abs(a) < 1e-6f)
            {
                if (Mathf.Abs(val_m) < 1e-6f) { feedbackText.text = "No solution: m ≈ 0"; return; }
                a = val_F / val_m;
            }

            // If a is still ~0 => no stop
            if (Mathf.Abs(a) < 1e-6f)
            {
                feedbackText.text = "No solution: a ≈ 0";
                return;
            }

            // For example, u = 10 and a = -2 give t = 5 s. u = 10 and a = +2 give -5, which is
            // rejected below. u = 0 gives 0.
            float t = (v - u) / a;

            // If t NaN/Inf or negative, then it never stops / wrong direction
            if (float.IsNaN(t) || float.IsInfinity(t) || t < 0f)
            {
                feedbackText.text = "No stop: a (or F) must oppose motion";
                return;
            }

            val_t = t;
            feedbackText.text = $"Time to stop t: {val_t:F2} s";
            SafeSetCalculated(propT, val_t);
        }

        // =========================================================
        // 5. LIVE SOLVERS
        // =========================================================
        private void RecalculateLive()
        {
            // Any property callback fired while a solver runs returns here instead of solving
            // again.
            if (_suppressLive) return;
            _suppressLive = true;

            // Falls back to mode 0 when no problemMode is assigned.
            int mode = (problemMode != null) ? problemMode.value : 0;

            if (_solvers.TryGetValue(mode, out var solver))
            {
                solver.Invoke();
            }

            _suppressLive = false;
        }

        // =========================================================
        // HELPERS
        // =========================================================
        private void SafeSetCalculated(PhysicsProperty prop, float value)
        {
            if (prop == null) return;
            // Restores the saved flag, so a call made from inside RecalculateLive leaves its guard
            // raised until RecalculateLive clears it.
            bool old = _suppressLive;
            _suppressLive = true;
            prop.SetCalculatedValue(value);
            _suppressLive = old;
        }
    }
}
