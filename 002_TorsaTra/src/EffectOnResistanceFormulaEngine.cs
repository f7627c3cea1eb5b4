/*
 * Maps each registered EffectOnResistance value to a FormulaContract whose Execute delegate reads
 * three positional inputs, computes one quantity of the wire relation R = ρL/A and returns it with
 * two LaTeX strings: the substituted formula and the result with its unit. The static constructor
 * fills the table once before first use, and callers only go through Calculate. Input positions
 * match the slider order EffectOnResistanceFormulaUI.Get builds for the same value, so reordering
 * one side means reordering the other.
 */
using System;
using System.Collections.Generic;

public static class EffectOnResistanceFormulaEngine
{
    /// <summary>
    /// Keyed by the quantity being solved. Register fills it and Calculate reads it, so it is never
    /// written after type initialisation.
    /// </summary>
    private static readonly Dictionary<EffectOnResistance, FormulaContract> formulas
        = new Dictionary<EffectOnResistance, FormulaContract>();

    static EffectOnResistanceFormulaEngine()
    {
        // A static constructor runs before any static member is first used, so the table is
        // complete whenever Calculate looks a key up.
        Register();
    }

    private static void Register()
    {
        // 🔵 Resistance
        formulas[EffectOnResistance.Resistance] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float rho = input.Get(0);
                float length = input.Get(1);
                float area = input.Get(2);

                // With the UI defaults rho 5, L 0.5 and A 0.5 this gives 5 * 0.5 / 0.5 = 5 ohm.
                // The area slider's minimum of 0.2 keeps the divisor above zero.
                float result = rho * length / area;

                // Doubled braces in the interpolated string become single literal braces, which
                // produces LaTeX \frac{a \times b}{c} with the formatted operands.
                string symbolic =
                    $"R = \\frac{{{f.Format(rho)} \\times {f.Format(length)}}}{{{f.Format(area)}}}";

                string unit =
                    $"R = {f.Format(result)}\\,\\Omega";

                return new FormulaResult(result, symbolic, unit);
            }
        };

        // 🔵 ResistanceRadius
        formulas[EffectOnResistance.ResistanceRadius] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float rho = input.Get(0);
                float length = input.Get(1);
                float radius = input.Get(2);

                // Area is derived from the radius as πr², computed in double and narrowed to
                // float. With the default r of 0.2 that is about 0.1257 m², so R = 2.5 / 0.1257 ≈
                // 19.9 ohm.
                float area = (float)(Math.PI * radius * radius);
                float result = rho * length / area;

                string symbolic =
                    $"R = \\frac{{{f.Format(rho)} \\times {f.Format(length)}}}{{\\pi \\times {f.Format(radius)}^2}}";

                string unit =
                    $"R = {f.Format(result)}\\,\\Omega";

                return new FormulaResult(result, symbolic, unit);
            }
        };
        // 🔵 Area
        formulas[EffectOnResistance.Area] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float rho = input.Get(0);
                float length = input.Get(1);
                float resistance = input.Get(2);

               float result = rho * length / resistance;

                string symbolic =
                    $"A = \\frac{{{f.Format(rho)} \\times {f.Format(length)}}}{{{f.Format(resistance)}}}";

                string unit =
                    $"A = {f.Format(result)}\\,m^2";

                return new FormulaResult(result, symbolic, unit);
            }
        };
        // 🔵 Radius
        formulas[EffectOnResistance.Radius] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float rho = input.Get(0);
                float length = input.Get(1);
                float resistance = input.Get(2);

               // Inverts R = ρL/(πr²). With rho 5, L 0.5 and R 5 the quotient is 2.5 / 15.708 ≈
               // 0.159, so r ≈ 0.399 m. Math.Sqrt works in double, so the result is cast back to
               // float.
               float result = (float)Math.Sqrt(rho * length / (Math.PI * resistance));

                string symbolic =
                    $"r = \\sqrt{{\\frac{{{f.Format(rho)} \\times {f.Format(length)}}}{{\\pi \\times {f.Format(resistance)}}}}}";

                string unit =
                    $"r = {f.Format(result)}\\,m";

                return new FormulaResult(result, symbolic, unit);
            }
        };
        // 🔵 Length
        formulas[EffectOnResistance.Length] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                // Resistance comes first and resistivity last here, unlike the other entries, to
                // match the Length slider order R, A, rho.
                float resistance = input.Get(0);
                float area = input.Get(1);
                float rho = input.Get(2);

                float result = resistance * area / rho;

                string symbolic =
                    $"L = \\frac{{{f.Format(resistance)} \\times {f.Format(area)}}}{{{f.Format(rho)}}}";

                string unit =
                    $"L = {f.Format(result)}\\,m";

                return new FormulaResult(result, symbolic, unit);
            }
        };
        // 🔵 Resistivity
        formulas[EffectOnResistance.Resistivity] = new FormulaContract
        {
            Execute = (input, f) =>
            {
                float resistance = input.Get(0);
                float area = input.Get(1);
                float length = input.Get(2);

                float result = resistance * area / length;

                string symbolic =
                    $"\\rho = \\frac{{{f.Format(resistance)} \\times {f.Format(area)}}}{{{f.Format(length)}}}";

                string unit =
                    $"\\rho = {f.Format(result)}\\,\\Omega m";

                return new FormulaResult(result, symbolic, unit);
            }
        };
    }
    public static FormulaResult Calculate(
        EffectOnResistance type,
        FormulaInput input,
        IFormatter formatter)
    {
        // If the key was never registered, the dictionary indexer throws KeyNotFoundException
        // rather than returning a default result.
        return formulas[type].Execute(input, formatter);
    }
}
