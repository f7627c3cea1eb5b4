/*
 * Registers the electric-field formulas, keyed by ElectricFieldSolveType, in a dictionary that the
 * static constructor fills once; Calculate looks up the type and runs its delegate. Each delegate
 * reads its inputs by position, in the order ElectricFieldFormulaUI adds its sliders, and
 * evaluates in float. It returns the numeric result together with a LaTeX-style substituted
 * expression and a final line that carries the unit. Every case except the two-charge ratio check
 * returns the quantity it computes; that case returns its left side and only prints the right
 * side.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ElectricFieldFormulaEngine
{
    /// <summary>
    /// Holds one contract per solve type; a key set twice keeps the later contract.
    /// </summary>
    private static readonly Dictionary<ElectricFieldSolveType, FormulaContract> formulas
        = new Dictionary<ElectricFieldSolveType, FormulaContract>();

    static ElectricFieldFormulaEngine()
    {
        Register();
    }

    private static void Register()
    {
        // E = F / q
        formulas[ElectricFieldSolveType.ElecField_ElectricField] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float F = input.Get(0);
                    float q = input.Get(1);

                    // The UI defaults F = 1 and q = 1 give 1 N/C. The q slider's minimum of 0.1
                    // keeps the divisor above zero.
                    float result = F / q;

                    string steps =
                        $"E = \\frac{{{formatter.Format(F)}}}{{{formatter.Format(q)}}}";

                    string final =
                        $"E = {formatter.Format(result)}\\,N/C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // F = E × q
        formulas[ElectricFieldSolveType.ElecField_ElectricForce] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float E = input.Get(0);
                    float q = input.Get(1);

                    // Example: E = 10, q = 0.5 gives 5 N.
                    float result = E * q;

                    string steps =
                        $"F = {formatter.Format(E)} \\times {formatter.Format(q)}";

                    string final =
                        $"F = {formatter.Format(result)}\\,N";

                    return new FormulaResult(result, steps, final);
                }
            };

        // q = mg / E
        formulas[ElectricFieldSolveType.ElecField_Charge] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float m = input.Get(0);
                    float g = input.Get(1);
                    float E = input.Get(2);

                    // The defaults m = 1, g = 9.8, E = 1 give 9.8 C, and a larger E makes q
                    // smaller.
                    float result = (m * g) / E;

                    string steps =
                        $"q = \\frac{{{formatter.Format(m)} \\times {formatter.Format(g)}}}{{{formatter.Format(E)}}}";

                    string final =
                        $"q = {formatter.Format(result)}\\,C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // a = (E × q) / m
        formulas[ElectricFieldSolveType.ElecField_Acceleration] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float E = input.Get(0);
                    float q = input.Get(1);
                    float m = input.Get(2);

                    // Example: E = 20, q = 0.5, m = 2 gives 5 m/s^2.
                    float result = (E * q) / m;

                    string steps =
                        $"a = \\frac{{{formatter.Format(E)} \\times {formatter.Format(q)}}}{{{formatter.Format(m)}}}";

                    string final =
                        $"a = {formatter.Format(result)}\\,m/s^2";

                    return new FormulaResult(result, steps, final);
                }
            };

        // Ratio = X / Y
        formulas[ElectricFieldSolveType.ElecField_Ratio] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float val1 = input.Get(0);
                    float val2 = input.Get(1);

                    // The engine calls the values val1 and val2, while the UI ids are X and Y. The
                    // steps line shows only the fraction, with no left-hand name.
                    float result = val1 / val2;

                    string steps =
                        $"\\frac{{{formatter.Format(val1)}}}{{{formatter.Format(val2)}}}";
                    string final =
                        $"Ratio = {formatter.Format(result)}";

                    return new FormulaResult(result, steps, final);
                }
            };

        // E = (m × g) / q
        formulas[ElectricFieldSolveType.ElecField_WithMass] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float m = input.Get(0);
                    float g = input.Get(1);
                    float q = input.Get(2);

                    // This is the same arithmetic as ElecField_Charge with q and E swapped. The
                    // defaults m = 1, g = 9.8, q = 1 give 9.8 N/C.
                    float result = (m * g) / q;

                    string steps =
                        $"E = \\frac{{{formatter.Format(m)} \\times {formatter.Format(g)}}}{{{formatter.Format(q)}}}";

                    string final =
                        $"E = {formatter.Format(result)}\\,N/C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // x = (a√q1) / (√q1 + √q2)
        formulas[ElectricFieldSolveType.ElecField_ForceTwoCharges] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float d = input.Get(0); // distance
                    float q1 = input.Get(1);
                    float q2 = input.Get(2);

                    // x is d scaled by √q1 over the sum of both roots. Example: d = 3, q1 = 1, q2
                    // = 4 gives 3 × 1 / (1 + 2) = 1 m. Equal charges give d / 2. The 0.1 charge
                    // minimum keeps the sum of roots positive.
                    float result =
                        (d * Mathf.Sqrt(q1)) /
                        (Mathf.Sqrt(q1) + Mathf.Sqrt(q2));

                    // \sqrt{} wraps each formatted charge in the text, mirroring the Mathf.Sqrt
                    // calls.
                    string steps =
                        $"x = \\frac{{{formatter.Format(d)}\\sqrt{{{formatter.Format(q1)}}}}}{{\\sqrt{{{formatter.Format(q1)}}} + \\sqrt{{{formatter.Format(q2)}}}}}";

                    string final =
                        $"x = {formatter.Format(result)}\\,m";

                    return new FormulaResult(result, steps, final);
                }
            };

        // q1 / (x²) = q2 / ((d-x)²)
        formulas[ElectricFieldSolveType.ElecField_ForceTwoChargesRatio] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float q1 = input.Get(0);
                    float x = input.Get(1);
                    float q2 = input.Get(2);
                    float d = input.Get(3);

                    // The two sides are computed separately. x = d makes the right side's divisor
                    // zero and x = 0 makes the left side's zero, giving Infinity for a positive
                    // charge.
                    float lhs = q1 / (x * x);
                    float rhs = q2 / ((d - x) * (d - x));

                    string steps =
                        $"\\frac{{{formatter.Format(q1)}}}{{{formatter.Format(x)}^2}} = \\frac{{{formatter.Format(q2)}}}{{({formatter.Format(d)} - {formatter.Format(x)})^2}}";

                    // The final line prints both sides. The defaults q1 = 1, x = 1, q2 = 1, d = 2
                    // give 1 = 1.
                    string final =
                        $"{formatter.Format(lhs)} = {formatter.Format(rhs)}";

                    // Only lhs is returned as the numeric result; rhs appears only in the final
                    // text.
                    return new FormulaResult(lhs, steps, final);
                }
            };

        // E = (K × q) / d²
        formulas[ElectricFieldSolveType.ElecField_AtAPoint] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float K = input.Get(0);
                    float q = input.Get(1);
                    float d = input.Get(2);

                    // The defaults K = 9, q = 1, d = 1 give 9 N/C, and raising d to 3 drops the
                    // result to 1 N/C.
                    float result = (K * q) / (d * d);

                    string steps =
                        $"E = \\frac{{{formatter.Format(K)} \\times {formatter.Format(q)}}}{{{formatter.Format(d)}^2}}";

                    string final =
                        $"E = {formatter.Format(result)}\\,N/C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // E = E1 - E2
        formulas[ElectricFieldSolveType.ElecField_ResultantOppo] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float e1 = input.Get(0);
                    float e2 = input.Get(1);

                    // The result goes negative when e2 is larger than e1; the defaults 1 and 1
                    // give 0.
                    float result = e1 - e2;

                    string steps =
                        $"E = {formatter.Format(e1)} - {formatter.Format(e2)}";
                    string final =
                        $"E = {formatter.Format(result)}\\,N/C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // E = E1 + E2
        formulas[ElectricFieldSolveType.ElecField_ResultantSame] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float e1 = input.Get(0);
                    float e2 = input.Get(1);

                    // This case takes the same inputs as the opposite case but adds them: 1 + 1 =
                    // 2 N/C.
                    float result = e1 + e2;

                    string steps =
                        $"E = {formatter.Format(e1)} + {formatter.Format(e2)}";
                    string final =
                        $"E = {formatter.Format(result)}\\,N/C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // x = (d * sqrt(q1)) / (sqrt(q2) - sqrt(q1))
        formulas[ElectricFieldSolveType.ElecField_ForceOpposite] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float a = input.Get(0);
                    float q1 = input.Get(1);
                    float q2 = input.Get(2);

                    // mode is set to 1 here, so the first denominator branch and the "+" sign are
                    // the ones used.
                    int mode = 1;

                    float denom = mode == 1
                        ? Mathf.Sqrt(q2) - Mathf.Sqrt(q1)
                        : -Mathf.Sqrt(q2) - Mathf.Sqrt(q1);

                    // The defaults a = 1, q1 = 1, q2 = 4 give 1 × 1 / (2 − 1) = 1 m. When q2 is
                    // smaller than q1, the denominator and x both turn negative.
                    float result = (a * Mathf.Sqrt(q1)) / denom;

                    string sign = mode == 1 ? "+" : "-";

                    // The sign string is placed in front of √q2 in the denominator of the
                    // displayed fraction.
                    string steps =
                        $"x = \\frac{{{formatter.Format(a)}\\sqrt{{{formatter.Format(q1)}}}}}{{{sign}\\sqrt{{{formatter.Format(q2)}}} - \\sqrt{{{formatter.Format(q1)}}}}}";

                    string final =
                        $"x = {formatter.Format(result)}\\,m";

                    return new FormulaResult(result, steps, final);
                }
            };
    }

    public static FormulaResult Calculate(
        ElectricFieldSolveType type,
        FormulaInput input,
        IFormatter formatter)
    {
        // The dictionary indexer throws KeyNotFoundException for an unregistered type.
        return formulas[type].Execute(input, formatter);
    }
}
