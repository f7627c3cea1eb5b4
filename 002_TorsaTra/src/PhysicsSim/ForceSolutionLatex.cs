/*
 * Turns a ForceSolution into two LaTeX text blocks, a list of known values and a step-by-step
 * working, using one of three derivations chosen by the solution's mode. Build dispatches to
 * FromTime, FromRest or FromDistance. Each reads its inputs from the solution, recomputes the
 * intermediate numbers shown on the middle lines, and ends with the solution's own Force value,
 * coloured by ForceHex. No state is kept between calls.
 */
using System.Text;
using UnityEngine;

namespace PhysicsSim
{
    /// <summary>
    /// Builds the student-facing <see cref="LatexSolution"/> (Values + Solution) for
    /// <see cref="ForceCalculator"/>. Every number placed in a block is computed here,
    /// from the same <see cref="ForceSolution"/> the on-screen answer uses.
    /// </summary>
    public static class ForceSolutionLatex
    {
        // Hex colours double as TEXDraw \color tags. The force is green when
        // accelerating and red when braking.
        private const string AccelHex = "#10b981"; // green
        private const string BrakeHex = "#ef4444"; // red
        private const string DimHex = "#94a3b8";   // slate, for a literal zero.

        public static LatexSolution Build(ForceSolution s)
        {
            // Any mode other than FromTime and FromRest falls through to the distance derivation,
            // so a new mode value gets the v² working unless a case is added for it.
            switch (s.Mode)
            {
                case SolveMode.FromTime: return FromTime(s);
                case SolveMode.FromRest: return FromRest(s);
                default: return FromDistance(s);
            }
        }

        // ---- F = m · (v − v0) / t ---------------------------------------------

        private static LatexSolution FromTime(ForceSolution s)
        {
            // Format "0" rounds mass and velocities to whole numbers in the text, while time keeps
            // up to two decimals via "0.##"; the arithmetic on later lines uses the unrounded
            // floats.
            float m = s.Mass, v0 = s.InitialVelocity, v = s.FinalVelocity, t = s.Time;
            string hex = ForceHex(s);

            StringBuilder values = new StringBuilder(256);
            values.Append($@"m = {m:0} \text{{ kg}} \\ ")
                  .Append($@"v_0 = {v0:0} \text{{ ms}}^{{-1}} \\ ")
                  .Append($@"v = {v:0} \text{{ ms}}^{{-1}} \\ ")
                  .Append($@"t = {t:0.##} \text{{ s}} \\ ")
                  .Append($@"F = ? \\ \\ ");

            // Formula block: the general result comes first, so the student sees
            // F = ma and the v−v₀ structure behind it.
            StringBuilder solution = new StringBuilder(320);
            solution.Append(@"F = ma \\ ")
                    .Append(@"F = \frac{{m (v - v_0)}}{{t}}, \quad \therefore a = \frac{{v - v_0}}{{t}} \\ ")
                    .Append($@"F = \frac{{{m:0} \times ({v:0} - {v0:0})}}{{{t:0.##}}} \text{{ N}} \\ ")
                    .Append($@"F = \frac{{{m:0} \times {v - v0:0.##}}}{{{t:0.##}}} \text{{ N}} \\ ")
                    .Append($@"{{\color{{{hex}}} \therefore F = {s.Force:0.00} \text{{ N}} }}");

            return new LatexSolution { Values = values.ToString(), Solution = solution.ToString() };
        }

        // ---- F = 2ms / t² -------------------------------------------------------

        private static LatexSolution FromRest(ForceSolution s)
        {
            // FromRest never reads InitialVelocity; v0 appears as a literal 0 in both blocks.
            float m = s.Mass, t = s.Time, d = s.Distance;
            string hex = ForceHex(s);

            StringBuilder values = new StringBuilder(256);
            values.Append($@"m = {m:0} \text{{ kg}} \\ ")
                  .Append($@"v_0 = 0 \text{{ ms}}^{{-1}} \quad {{\color{{{DimHex}}} }} \\ ")
                  .Append($@"t = {t:0.##} \text{{ s}} \\ ")
                  .Append($@"s = {d:0.##} \text{{ m}} \\ ")
                  .Append($@"F = ? \\ \\ ");

            // From rest, s = ½ a t², so a = 2s/t² and F = ma = 2ms/t².
            StringBuilder solution = new StringBuilder(384);
            solution.Append(@"s = v_0 t + \frac{{1}}{{2}} a t^2 \\ ")
                    .Append(@"s = 0 \times t + \frac{{1}}{{2}} a t^2 \\ ")
                    .Append(@"a t^2 = 2s \quad \Rightarrow \quad a = \frac{{2s}}{{t^2}} \\ ")
                    .Append(@"\therefore F = ma = \frac{{2ms}}{{t^2}} \\ ")
                    .Append($@"F = \frac{{2 \times {m:0} \times {d:0.##}}}{{({t:0.##})^2}} \text{{ N}} \\ ")
                    .Append($@"F = \frac{{{2 * m * d:0.##}}}{{{t * t:0.##}}} \text{{ N}} \\ ")
                    .Append($@"{{\color{{{hex}}} \therefore F = {s.Force:0.00} \text{{ N}} }} \\ ");

            return new LatexSolution { Values = values.ToString(), Solution = solution.ToString() };
        }

        // ---- F = m (v² − v₀²) / (2s) -------------------------------------------

        private static LatexSolution FromDistance(ForceSolution s)
        {
            float m = s.Mass, v0 = s.InitialVelocity, v = s.FinalVelocity, d = s.Distance;
            string hex = ForceHex(s);
            // vDim appends the slate colour tag only when the final velocity is approximately
            // zero, the stopping case.
            string vDim = Mathf.Approximately(v, 0f) ? $@" \quad {{\color{{{DimHex}}} }}" : string.Empty;

            StringBuilder values = new StringBuilder(256);
            values.Append($@"m = {m:0} \text{{ kg}} \\ ")
                  .Append($@"v_0 = {v0:0} \text{{ ms}}^{{-1}} \\ ")
                  .Append($@"v = {v:0} \text{{ ms}}^{{-1}}{vDim} \\ ")
                  .Append($@"s = {d:0.##} \text{{ m}} \\ ")
                  .Append($@"F = ? \\ \\ ");

            StringBuilder solution = new StringBuilder(384);
            solution.Append(@"v^2 = v_0^2 + 2as \\ ")
                    .Append(@"2as = v^2 - v_0^2 \quad \Rightarrow \quad a = \frac{{v^2 - v_0^2}}{{2s}} \\ ")
                    .Append(@"\therefore F = \frac{{m (v^2 - v_0^2)}}{{2s}} \\ ")
                    .Append($@"F = \frac{{{m:0} \times ({v:0}^2 - {v0:0}^2)}}{{2 \times {d:0.##}}} \text{{ N}} \\ ")
                    .Append($@"F = \frac{{{m:0} \times {v * v - v0 * v0:0.##}}}{{{2 * d:0.##}}} \text{{ N}} \\ ")
                    .Append($@"{{\color{{{hex}}} \therefore F = {s.Force:0.00} \text{{ N}} }} \\ ");

            return new LatexSolution { Values = values.ToString(), Solution = solution.ToString() };
        }

        /// <summary>
        /// Only IsBraking picks the colour; the sign of Force is not consulted here.
        /// </summary>
        private static string ForceHex(ForceSolution s) => s.IsBraking ? BrakeHex : AccelHex;
    }
}
