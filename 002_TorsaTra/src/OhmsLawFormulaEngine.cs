/*
 * Solves one of V = IR, R = V/I or I = V/R for the given OhmsLawFormula, using a table of
 * FormulaContract delegates that the static constructor fills once. Each delegate reads two
 * positional inputs in the order OhmsLawFormulaUI.Get adds its sliders. It returns the float
 * result with a substituted LaTeX formula and a LaTeX result with its unit.
 */
using System.Collections.Generic;

public static class OhmsLawFormulaEngine
{
    private static readonly Dictionary<OhmsLawFormula, FormulaContract> formulas
        = new Dictionary<OhmsLawFormula, FormulaContract>();

    static OhmsLawFormulaEngine()
    {
        Register();
    }

    private static void Register()
    {
        // V = I * R
        formulas[OhmsLawFormula.Voltage] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float I = input.Get(0);
                float R = input.Get(1);

                // The defaults I 0.5 A and R 50 ohm give 25 V.
                float result = I * R;

                string symbolic =
                    $"V = {f.Format(I)} \\times {f.Format(R)}";

                string unit =
                    $"V = {f.Format(result)}\\,V";

                return new FormulaResult(result, symbolic, unit);
            }
        };

        // R = V / I
        formulas[OhmsLawFormula.Resistance] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float V = input.Get(0);
                float I = input.Get(1);

                // The defaults give 10 / 1 = 10 ohm. The 0.01 current minimum caps the quotient at
                // 2000 ohm for the largest 20 V input.
                float result = V / I;

                string symbolic =
                    $"R = \\frac{{{f.Format(V)}}}{{{f.Format(I)}}}";

                string unit =
                    $"R = {f.Format(result)}\\,\\Omega";

                return new FormulaResult(result, symbolic, unit);
            }
        };

        // I = V / R
        formulas[OhmsLawFormula.Current] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float V = input.Get(0);
                float R = input.Get(1);

                float result = V / R;

                string symbolic =
                    $"I = \\frac{{{f.Format(V)}}}{{{f.Format(R)}}}";

                string unit =
                    $"I = {f.Format(result * 1000f)}\\,mA";

                return new FormulaResult(result, symbolic, unit);
            }
        };
    }

    public static FormulaResult Calculate(
        OhmsLawFormula type,
        FormulaInput input,
        IFormatter formatter)
    {
        // Throws KeyNotFoundException for a formula type that was never registered.
        return formulas[type].Execute(input, formatter);
    }
}
