/*
 * Holds one FormulaContract per registered ElectricPowerControllerType, covering work, power,
 * current, resistance, and the series or parallel combination of two resistors. Each Execute
 * delegate reads two or three positional inputs and computes a float. It returns that value with a
 * substituted LaTeX expression and a LaTeX result that carries the unit. The static constructor
 * registers everything once before first use, and Calculate only looks up the contract and runs
 * it. Input indices match the slider order ElectricPowerFormulaUI.Get adds for the same type, so
 * the two classes have to change together.
 */
using System.Collections.Generic;

public static class ElectricPowerFormulaEngine
{
    /// <summary>
    /// Filled once by Register. Assigning a key a second time would silently replace the earlier
    /// contract, because the indexer setter overwrites.
    /// </summary>
    private static readonly Dictionary<ElectricPowerControllerType, FormulaContract> formulas
        = new Dictionary<ElectricPowerControllerType, FormulaContract>();

    static ElectricPowerFormulaEngine()
    {
        Register();
    }

    private static void Register()
    {
        // কাজ
        formulas[ElectricPowerControllerType.WorkDone] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float V = input.Get(0);
                float Q = input.Get(1);

                // W = VQ; with the defaults V 12 and Q 100 the result is 1200 J.
                float result = V * Q;

                return new FormulaResult(
                    result,
                    $"W = {f.Format(V)} \\times {f.Format(Q)}",
                    $"W = {f.Format(result)}\\,J"
                );
            }
        };

        // কাজ (I)
        formulas[ElectricPowerControllerType.WorkeDoneCurrent] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float V = input.Get(0);
                float I = input.Get(1);
                float t = input.Get(2);

                // The default sliders V 12, I 1 and t 10 give 120 J.
                float result = V * I * t;

                return new FormulaResult(
                    result,
                    $"W = {f.Format(V)} \\times {f.Format(I)} \\times {f.Format(t)}",
                    $"W = {f.Format(result)}\\,J"
                );
            }
        };

        // কাজ (R)
        formulas[ElectricPowerControllerType.WorkDoneResistance] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float I = input.Get(0);
                float R = input.Get(1);
                float t = input.Get(2);

                // Current is squared by multiplying it by itself; the defaults I 1, R 10 and t 10
                // give 100 J.
                float result = I * I * R * t;

                // The ^{{2}} in the interpolated string comes out as the LaTeX exponent ^{2}.
                return new FormulaResult(
                    result,
                    $"W = {f.Format(I)}^{{2}} \\times {f.Format(R)} \\times {f.Format(t)}",
                    $"W = {f.Format(result)}\\,J"
                );
            }
        };

        // কাজ (V)
        formulas[ElectricPowerControllerType.WorkeDoneVoltage] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float V = input.Get(0);
                float t = input.Get(1);
                float R = input.Get(2);

                // Reads V, t and R in that order, so R is index 2 here even though it is index 1
                // in WorkDoneResistance. The defaults give 144 * 10 / 10 = 144 J.
                float result = (V * V * t) / R;

                return new FormulaResult(
                    result,
                    $"W = \\frac{{{f.Format(V)}^{{2}} \\times {f.Format(t)}}}{{{f.Format(R)}}}",
                    $"W = {f.Format(result)}\\,J"
                );
            }
        };

        // কাজ (P)
        formulas[ElectricPowerControllerType.WorkDonePower] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float P = input.Get(0);
                float t = input.Get(1);

                // The defaults P 100 and t 10 give 1000 J.
                float result = P * t;

                return new FormulaResult(
                    result,
                    $"W = {f.Format(P)} \\times {f.Format(t)}",
                    $"W = {f.Format(result)}\\,J"
                );
            }
        };

        // ক্ষমতা
        formulas[ElectricPowerControllerType.Power] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float W = input.Get(0);
                float t = input.Get(1);

                // This is float division by t. The time slider's 0.1 minimum keeps t nonzero; a
                // zero arriving from elsewhere would give infinity rather than an exception. The
                // defaults give 1000 / 10 = 100 W.
                float result = W / t;

                return new FormulaResult(
                    result,
                    $"P = \\frac{{{f.Format(W)}}}{{{f.Format(t)}}}",
                    $"P = {f.Format(result)}\\,W"
                );
            }
        };

        // পাওয়ার (Q)
        formulas[ElectricPowerControllerType.PowerCharge] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float V = input.Get(0);
                float Q = input.Get(1);
                float t = input.Get(2);

                // The defaults give 12 * 100 / 10 = 120 W. This is the Power formula with W
                // replaced by VQ.
                float result = (V * Q) / t;

                return new FormulaResult(
                    result,
                    $"P = \\frac{{{f.Format(V)} \\times {f.Format(Q)}}}{{{f.Format(t)}}}",
                    $"P = {f.Format(result)}\\,W"
                );
            }
        };

        // পাওয়ার (I)
        formulas[ElectricPowerControllerType.PowerCurrent] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float I = input.Get(0);
                float V = input.Get(1);

                // Current comes first at index 0 and voltage second, the reverse of the Current
                // formula's P, V pair. The defaults give 12 W.
                float result = I * V;

                return new FormulaResult(
                    result,
                    $"P = {f.Format(I)} \\times {f.Format(V)}",
                    $"P = {f.Format(result)}\\,W"
                );
            }
        };

        // পাওয়ার (R)
        formulas[ElectricPowerControllerType.PowerResistance] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float I = input.Get(0);
                float R = input.Get(1);

                // The defaults I 1 and R 10 give 10 W.
                float result = I * I * R;

                return new FormulaResult(
                    result,
                    $"P = {f.Format(I)}^{{2}} \\times {f.Format(R)}",
                    $"P = {f.Format(result)}\\,W"
                );
            }
        };

        // পাওয়ার (V)
        formulas[ElectricPowerControllerType.PowerVoltage] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float V = input.Get(0);
                float R = input.Get(1);

                // The defaults give 144 / 10 = 14.4 W.
                float result = (V * V) / R;

                return new FormulaResult(
                    result,
                    $"P = \\frac{{{f.Format(V)}^{{2}}}}{{{f.Format(R)}}}",
                    $"P = {f.Format(result)}\\,W"
                );
            }
        };

        // কারেন্ট
        formulas[ElectricPowerControllerType.Current] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float P = input.Get(0);
                float V = input.Get(1);

                // The defaults give 100 / 12 ≈ 8.33 A.
                float result = P / V;

                return new FormulaResult(
                    result,
                    $"I = \\frac{{{f.Format(P)}}}{{{f.Format(V)}}}",
                    $"I = {f.Format(result)}\\,A"
                );
            }
        };

        // রেজিস্ট্যান্স
        formulas[ElectricPowerControllerType.Resistance] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float V = input.Get(0);
                float P = input.Get(1);

                // Squared voltage divided by power; the defaults give 144 / 100 = 1.44 ohm.
                float result = (V * V) / P;

                return new FormulaResult(
                    result,
                    $"R = \\frac{{{f.Format(V)}^{{2}}}}{{{f.Format(P)}}}",
                    $"R = {f.Format(result)}\\,\\Omega"
                );
            }
        };

        // সিরিজ
        formulas[ElectricPowerControllerType.ResistanceSeries] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float R1 = input.Get(0);
                float R2 = input.Get(1);

                // The series total is the plain sum, so the defaults give 20 ohm.
                float result = R1 + R2;

                return new FormulaResult(
                    result,
                    $"R_{{S}} = {f.Format(R1)} + {f.Format(R2)}",
                    $"R_{{S}} = {f.Format(result)}\\,\\Omega"
                );
            }
        };

        // প্যারালালেল
        formulas[ElectricPowerControllerType.ResistanceParallel] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float R1 = input.Get(0);
                float R2 = input.Get(1);

                // Product over sum is the two-resistor form of the reciprocal rule. Two equal 10
                // ohm resistors give 100 / 20 = 5 ohm, half of either one. With both sliders at
                // 0.1 or more, the sum never reaches zero.
                float result = (R1 * R2) / (R1 + R2);

                return new FormulaResult(
                    result,
                    $"R_{{P}} = \\frac{{{f.Format(R1)} \\times {f.Format(R2)}}}{{{f.Format(R1)} + {f.Format(R2)}}}",
                    $"R_{{P}} = {f.Format(result)}\\,\\Omega"
                );
            }
        };
    }

    public static FormulaResult Calculate(
        ElectricPowerControllerType type,
        FormulaInput input,
        IFormatter formatter)
    {
        // Throws KeyNotFoundException for any type that Register never added.
        return formulas[type].Execute(input, formatter);
    }
}
