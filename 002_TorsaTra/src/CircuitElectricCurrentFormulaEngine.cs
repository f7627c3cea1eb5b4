/*
 * Maps each circuit-current formula type to a delegate that reads its inputs by index, computes
 * one float and returns it with two LaTeX-style strings: the rule with the inputs filled in, and
 * the solution with a unit. Register runs once from the static constructor to fill the table.
 * Calculate only looks up the type and runs its delegate. The index order matches the order in
 * which CircuitElectricCurrentFormulaUI adds the sliders for each type.
 */
using System.Collections.Generic;

public static class CircuitElectricCurrentFormulaEngine
{
    /// <summary>
    /// Filled by indexer assignment, so registering the same type twice keeps the later delegate.
    /// </summary>
    private static readonly Dictionary<CircuitElectricCurrentFormula, FormulaContract> formulas
        = new Dictionary<CircuitElectricCurrentFormula, FormulaContract>();

    /// <summary>
    /// Runs before any static member is first used, so Calculate always finds the table populated.
    /// </summary>
    static CircuitElectricCurrentFormulaEngine()
    {
        Register();
    }

    private static void Register()
    {
        formulas[CircuitElectricCurrentFormula.Current] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float E = input.Get(0);
                float R = input.Get(1);
                float r = input.Get(2);

                // With the UI defaults E = 12, R = 10, r = 1, this gives 12 / 11 ≈ 1.09 A. The R
                // slider minimum of 0.1 keeps R + r above zero even when r is 0.
                float result = E / (R + r);

                string rule = "I = \\frac{" + formatter.Format(E) + "}{" + formatter.Format(R) + " + " + formatter.Format(r) + "}";
                string solution = "I = " + formatter.Format(result) + "\\,A";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[CircuitElectricCurrentFormula.EMF] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float I = input.Get(0);
                float R = input.Get(1);
                float r = input.Get(2);

                // Example: I = 1, R = 10, r = 1 gives 11 V.
                float result = I * (R + r);

                string rule = "E = " + formatter.Format(I) + "(" + formatter.Format(R) + " + " + formatter.Format(r) + ")";
                string solution = "E = " + formatter.Format(result) + "\\,V";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[CircuitElectricCurrentFormula.Resistance] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float E = input.Get(0);
                float I = input.Get(1);
                float r = input.Get(2);

                float result = (E / I) - r;

                string rule = "R = \\frac{" + formatter.Format(E) + "}{" + formatter.Format(I) + "} - " + formatter.Format(r);
                string solution = "R = " + formatter.Format(result) + "\\,\\Omega";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[CircuitElectricCurrentFormula.InternalResistance] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float E = input.Get(0);
                float I = input.Get(1);
                float R = input.Get(2);

                float result = (E / I) - R;

                string rule = "r = \\frac{" + formatter.Format(E) + "}{" + formatter.Format(I) + "} - " + formatter.Format(R);
                string solution = "r = " + formatter.Format(result) + "\\,\\Omega";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[CircuitElectricCurrentFormula.Voltage] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float I = input.Get(0);
                float R = input.Get(1);

                float result = I * R;

                string rule = "V = " + formatter.Format(I) + " \\times " + formatter.Format(R);
                string solution = "V = " + formatter.Format(result) + "\\,V";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[CircuitElectricCurrentFormula.InternalVoltage] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float I = input.Get(0);
                float r = input.Get(1);

                // Drop across r alone. The r slider allows 0, which gives 0 V.
                float result = I * r;

                string rule = "V' = " + formatter.Format(I) + " \\times " + formatter.Format(r);
                string solution = "V' = " + formatter.Format(result) + "\\,V";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[CircuitElectricCurrentFormula.EqualResistanceSeries] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float R1 = input.Get(0);
                float R2 = input.Get(1);

                // Example: the defaults 10 and 10 give 20 Ω.
                float result = R1 + R2;

                string rule = "R_{S} = " + formatter.Format(R1) + " + " + formatter.Format(R2);
                string solution = "R_{S} = " + formatter.Format(result) + "\\,\\Omega";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[CircuitElectricCurrentFormula.EqualResistanceParallel] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float R1 = input.Get(0);
                float R2 = input.Get(1);

                // Product over sum. The defaults 10 and 10 give 100 / 20 = 5 Ω. If R1 + R2 is 0,
                // the result is NaN or infinity, which the 0.1 slider minimums rule out.
                float result = (R1 * R2) / (R1 + R2);

                // Each resistance appears twice, once in the numerator and once in the
                // denominator.
                string rule = "R_{P} = \\frac{" + formatter.Format(R1) + " \\times " + formatter.Format(R2) + "}{" +
                                  formatter.Format(R1) + " + " + formatter.Format(R2) + "}";
                string solution = "R_{P} = " + formatter.Format(result) + "\\,\\Omega";

                return new FormulaResult(result, rule, solution);
            }
        };
    }

    /// <summary>
    /// Throws KeyNotFoundException for a type that was never registered.
    /// </summary>
    public static FormulaResult Calculate(CircuitElectricCurrentFormula type, FormulaInput input, IFormatter formatter)
    {
        return formulas[type].Execute(input, formatter);
    }
}
