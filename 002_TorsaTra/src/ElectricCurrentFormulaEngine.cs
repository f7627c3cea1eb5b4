/*
 * Holds the current, charge and time formulas plus a charge-from-electron-count formula, each
 * stored as a FormulaContract. The dictionary is filled once by the static constructor, and
 * Calculate looks up the type and runs its delegate. Inputs are read by position, in the same
 * order that ElectricCurrentFormulaUI adds its sliders.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ElectricCurrentFormulaEngine
{
    private static readonly Dictionary<ElectricCurrent, FormulaContract> formulas
        = new Dictionary<ElectricCurrent, FormulaContract>();

    /// <summary>
    /// ElectronScale turns the slider's count, entered in units of 10^20, into an actual number of
    /// electrons before it is multiplied by ElectronCharge.
    /// </summary>
    private const float ElectronCharge = 1.6e-19f;
    private const float ElectronScale = 1e20f;

    static ElectricCurrentFormulaEngine()
    {
        Register();
    }

    private static void Register()
    {
        // I = Q / t
        formulas[ElectricCurrent.Current] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float Q = input.Get(0);
                    float t = input.Get(1);

                    // With the UI defaults Q = 100 and t = 30, this gives about 3.33 A. The t
                    // slider's minimum of 0.1 keeps the divisor above zero.
                    float result = Q / t;

                    string steps =
                        $"I = \\frac{{{formatter.Format(Q)}}}{{{formatter.Format(t)}}}";

                    string final =
                        $"I = {formatter.Format(result)}\\,A";

                    return new FormulaResult(result, steps, final);
                }
            };

        // Q = I × t
        formulas[ElectricCurrent.Charge] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float I = input.Get(0);
                    float t = input.Get(1);

                    // With the defaults I = 5 and t = 30, this gives 150 C.
                    float result = I * t;

                    string steps =
                        $"Q = {formatter.Format(I)} \\times {formatter.Format(t)}";

                    string final =
                        $"Q = {formatter.Format(result)}\\,C";

                    return new FormulaResult(result, steps, final);
                }
            };

        // t = Q / I
        formulas[ElectricCurrent.Time] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float Q = input.Get(0);
                    float I = input.Get(1);

                    // With the defaults Q = 100 and I = 5, this gives 20 s.
                    float result = Q / I;

                    string steps =
                        $"t = \\frac{{{formatter.Format(Q)}}}{{{formatter.Format(I)}}}";

                    string final =
                        $"t = {formatter.Format(result)}\\,s";

                    return new FormulaResult(result, steps, final);
                }
            };

        // Q = 1.6e-19 × (n × 10^20)
        formulas[ElectricCurrent.Charge_Electron] =
            new FormulaContract
            {
                Execute = (input, formatter) =>
                {
                    float n = input.Get(0); // Slider

                    // Example: n = 50 gives 50 × 10^20 = 5 × 10^21 electrons, and multiplying by
                    // 1.6 × 10^-19 gives 800 C.
                    float actualCount = n * ElectronScale;
                    float result = ElectronCharge * actualCount;

                    // Both constants are written literally in this text, so changing
                    // ElectronCharge or ElectronScale means changing this string as well.
                    string steps =
                        $"Q = (1.6 \\times 10^{{-19}}) \\times ({formatter.Format(n)} \\times 10^{{20}})";

                    string final =
                        $"Q = {formatter.Format(result)}\\,C";

                    return new FormulaResult(result, steps, final);
                }
            };
    }

    public static FormulaResult Calculate(
        ElectricCurrent type,
        FormulaInput input,
        IFormatter formatter)
    {
        // The dictionary indexer throws KeyNotFoundException for an unregistered type.
        return formulas[type].Execute(input, formatter);
    }
}
