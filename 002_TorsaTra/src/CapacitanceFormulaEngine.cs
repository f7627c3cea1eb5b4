/*
 * Maps each capacitance solve type to a delegate that reads numbers from a FormulaInput by
 * position, computes a float and builds two LaTeX-style strings: the rule with the inputs filled
 * in, and the solution with a unit. The static constructor fills the table once, and Calculate
 * then only looks up the type and runs its delegate with the caller's formatter.
 */
using System.Collections.Generic;
public static class CapacitanceFormulaEngine
{
    /// <summary>
    /// The indexer assignments in Register replace an existing entry rather than throwing, so a
    /// type registered twice keeps the later delegate.
    /// </summary>
    private static readonly Dictionary<CapacitanceSolveType, FormulaContract> formulas
     = new Dictionary<CapacitanceSolveType, FormulaContract>();

    /// <summary>
    /// Runs before the first use of any static member, so Calculate never sees an empty table.
    /// </summary>
    static CapacitanceFormulaEngine()
    {
        Register();
    }

    private static void Register()
    {
        formulas[CapacitanceSolveType.Capacitance_Capacitance] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float c = input.Get(0);
                float v = input.Get(1);

                // Example: c = 2, v = 3 gives 6. The UI request for this type lists C then V,
                // which matches indexes 0 and 1.
                float result = c * v; 

                string rule = "Q = " + formatter.Format(c) + " \\times " + formatter.Format(v);
                string solution = "Q = " + formatter.Format(result) + "\\,C";

                return new FormulaResult(result, rule, solution);
            }
        };
        formulas[CapacitanceSolveType.Capacitance_Voltage] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float k = input.Get(0);
                float q = input.Get(1);
                float r = input.Get(2);

                // With the UI defaults (9, 1, 1) this gives 9. The r slider starts at 1, so input
                // from that UI never divides by zero.
                float result = k * q / r; 

                string rule = "V = \\frac{" + formatter.Format(k) + " \\times " + formatter.Format(q) + "}{" + formatter.Format(r) + "}";
                string solution = "V = " + formatter.Format(result) + "\\,V";

                return new FormulaResult(result, rule, solution);
            }
        };
        formulas[CapacitanceSolveType.Capacitance_StoreEnergy] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float C = input.Get(0);
                float V = input.Get(1);

                // Only V is squared before halving. Example: C = 2, V = 3 gives 2 × 9 / 2 = 9 J.
                float result = (C * V * V) / 2f; 

                string rule = "U = \\frac{" + formatter.Format(C) + " \\times " + formatter.Format(V) + "^2}{2}";
                string solution = "U = " + formatter.Format(result) + "\\,J";

                return new FormulaResult(result, rule, solution);
            }
        };
        formulas[CapacitanceSolveType.Capacitance_StoreEnergy_ChVol] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float V = input.Get(0);
                float Q = input.Get(1);

                float result = (V * Q) / 2f;

                string rule = "U = \\frac{" + formatter.Format(V) + " \\times " + formatter.Format(Q) + "}{2}";
                string solution = "U = " + formatter.Format(result) + "\\,J";

                return new FormulaResult(result, rule, solution);
            }
        };
        formulas[CapacitanceSolveType.Capacitance_StoreEnergy_ChCap] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float Q = input.Get(0);
                float C = input.Get(1);

                // Example: Q = 4, C = 2 gives 16 / 4 = 4 J. A C of zero gives infinity or NaN
                // under float rules.
                float result = (Q * Q) / (2f * C);

                string rule = "U = \\frac{" + formatter.Format(Q) + "^2}{2 \\times " + formatter.Format(C) + "}";
                string solution = "U = " + formatter.Format(result) + "\\,J";

                return new FormulaResult(result, rule, solution);
            }
        };
    }

    /// <summary>
    /// Throws KeyNotFoundException for a type with no registered delegate.
    /// </summary>
    public static FormulaResult Calculate(CapacitanceSolveType type, FormulaInput input, IFormatter formatter)
    {
        return formulas[type].Execute(input, formatter);
    }
}
