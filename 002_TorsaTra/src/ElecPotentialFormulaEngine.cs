/*
 * Maps each electric-potential problem type to a FormulaContract. Its Execute delegate reads the
 * inputs by position, evaluates one formula in float arithmetic, and builds two LaTeX-style
 * strings: the substituted expression and the final value with its unit. The static constructor
 * fills the dictionary once, before Calculate is first used. Calculate looks up the type and runs
 * its delegate with the caller's input and formatter. Inputs are used as given, so zero or
 * negative values reach the arithmetic unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ElecPotentialFormulaEngine
{
    /// <summary>
    /// Holds one contract per solve type, filled by Register; assigning the same key again would
    /// replace the earlier contract.
    /// </summary>
    private static readonly Dictionary<ElecPotentialSolveType, FormulaContract> formulas
        = new Dictionary<ElecPotentialSolveType, FormulaContract>();

    /// <summary>
    /// A static constructor runs once, before the class is first accessed, so the dictionary is
    /// already full when Calculate runs.
    /// </summary>
    static ElecPotentialFormulaEngine()
    {
        Register();
    }

    private static void Register()
    {
        // V = W / q
        formulas[ElecPotentialSolveType.ElecPotential_Voltage] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    // Inputs are positional: Get(0) is W and Get(1) is q, so the caller must
                    // supply the values in that order.
                    float W = input.Get(0);
                    float q = input.Get(1);

                    // This is float division, so q = 0 gives Infinity (or NaN when W is also 0)
                    // instead of throwing. Example: W = 12, q = 3 gives 4 V.
                    float result = W / q;

                    // The tripled braces in the interpolated string emit a literal brace around
                    // each formatted value, giving \frac{…}{…} with W and q as the formatter
                    // renders them. \, adds a thin space before the unit.
                    string steps =
                        $"V = \\frac{{{formatter.Format(W)}}}{{{formatter.Format(q)}}}";

                    string final =
                        $"V = {formatter.Format(result)}\\,V";

                    return new FormulaResult(result, steps, final);
                }
            };

        // q = W / V
        formulas[ElecPotentialSolveType.ElecPotential_Charge] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float W = input.Get(0);
                    float V = input.Get(1);

                    // Example: W = 12, V = 4 gives q = 3 C. V = 0 yields Infinity, or NaN when W
                    // is also 0.
                    float result = W / V;

                    string steps =
                        $"q = \\frac{{{formatter.Format(W)}}}{{{formatter.Format(V)}}}";

                    string final =
                        $"q = {formatter.Format(result)}\\,C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // W = q × V
        formulas[ElecPotentialSolveType.ElecPotential_Work] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float q = input.Get(0);
                    float V = input.Get(1);

                    // Example: q = 2, V = 5 gives 10 J.
                    float result = q * V;

                    string steps =
                        $"W = {formatter.Format(q)} \\times {formatter.Format(V)}";

                    string final =
                        $"W = {formatter.Format(result)}\\,J";

                    return new FormulaResult(result, steps, final);
                }
            };

        // E = V / d
        formulas[ElecPotentialSolveType.ElecPotential_ElecField_Voltage] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float V = input.Get(0);
                    float d = input.Get(1);

                    // Example: V = 100, d = 0.5 gives 200 N/C.
                    float result = V / d;

                    string steps =
                        $"E = \\frac{{{formatter.Format(V)}}}{{{formatter.Format(d)}}}";

                    string final =
                        $"E = {formatter.Format(result)}\\,N/C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // E = (m × g) / q
        formulas[ElecPotentialSolveType.ElecPotential_ElecField_Mass] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    // This case takes three positional inputs: mass, g and charge. Example: m = 1,
                    // g = 9.8, q = 2 gives 4.9 N/C.
                    float m = input.Get(0);
                    float g = input.Get(1);
                    float q = input.Get(2);

                    float result = (m * g) / q;

                    string steps =
                        $"E = \\frac{{{formatter.Format(m)} \\times {formatter.Format(g)}}}{{{formatter.Format(q)}}}";

                    string final =
                        $"E = {formatter.Format(result)}\\,N/C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // V = V * d
        formulas[ElecPotentialSolveType.ElecPotential_Voltage_distance] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float V = input.Get(0);
                    float d = input.Get(1);

                    // The product of the two inputs is shown and reported with the unit V.
                    // Example: V = 10, d = 3 gives 30.
                    float result = V * d;

                    string steps =
                        $"V = {formatter.Format(V)} \\times {formatter.Format(d)}";

                    string final =
                        $"V = {formatter.Format(result)}\\,V";

                    return new FormulaResult(result, steps, final);
                }
            };

        // F_G = (m1 × m2 × g) / r²
        formulas[ElecPotentialSolveType.ElecPotential_Gravity] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    // This case takes four inputs in the order m1, m2, g, r, and r is squared as r
                    // * r. Example: m1 = 2, m2 = 3, g = 9.8, r = 2 gives 58.8 / 4 = 14.7 N.
                    float m1 = input.Get(0);
                    float m2 = input.Get(1);
                    float g = input.Get(2);
                    float r = input.Get(3);

                    float result = (m1 * m2 * g) / (r * r);

                    string steps =
                        $"F_G = \\frac{{{formatter.Format(m1)} \\times {formatter.Format(m2)} \\times {formatter.Format(g)}}}{{{formatter.Format(r)}^2}}";

                    string final =
                        $"F_G = {formatter.Format(result)}\\,N";

                    return new FormulaResult(result, steps, final);
                }
            };

        // q = √((m × g²) / m2)
        formulas[ElecPotentialSolveType.ElecPotential_Gravity_Coulomb] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float m = input.Get(0);
                    float g = input.Get(1);
                    float m2 = input.Get(2);

                    // Mathf.Sqrt returns NaN when the fraction is negative. Example: m = 1, g = 2,
                    // m2 = 4 gives 1 × 4 / 4 = 1, so q = 1 C.
                    float result = Mathf.Sqrt((m * g * g) / m2);

                    // The closing braces pile up because \sqrt{…} wraps the whole \frac{…}{…},
                    // whose numerator also carries ^2.
                    string steps =
                        $"q = \\sqrt{{\\frac{{{formatter.Format(m)} \\times {formatter.Format(g)}^2}}{{{formatter.Format(m2)}}}}}";

                    string final =
                        $"q = {formatter.Format(result)}\\,C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // n = q / e
        formulas[ElecPotentialSolveType.ElecPotential_numberofElectrons] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float q = input.Get(0);
                    // The elementary charge is read from the input rather than fixed here, and the
                    // result is not rounded to a whole count. Example: q = 3.2e-19, e = 1.6e-19
                    // gives 2.
                    float e = input.Get(1);

                    float result = q / e;

                    string steps =
                        $"n = \\frac{{{formatter.Format(q)}}}{{{formatter.Format(e)}}}";

                    string final =
                        $"n = {formatter.Format(result)}";

                    return new FormulaResult(result, steps, final);
                }
            };
    }

    public static FormulaResult Calculate(
        ElecPotentialSolveType type,
        FormulaInput input,
        IFormatter formatter)
    {
        // The dictionary indexer throws KeyNotFoundException for a type that Register never added.
        return formulas[type].Execute(input, formatter);
    }
}
