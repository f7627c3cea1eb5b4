/*
 * Gives one static entry point per physics topic. Each entry point passes its solve-type enum,
 * positional input and formatter unchanged to the matching formula engine and returns that
 * engine's result. The registry holds no state, so callers need no setup before using it. Which
 * quantity is solved for, and how the positions in FormulaInput are read, is decided by the engine
 * from the enum value passed through.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;


public static class GlobalFormulaRegistry
{
    /// <summary>
    /// The method name keeps its spelling and forwards to ColuombFormulaEngine; renaming either
    /// side means updating every caller.
    /// </summary>
    public static FormulaResult CalculateColumbsLaw(ColuombsLawSolveType type, FormulaInput input, IFormatter formatter)
    {
        return ColuombFormulaEngine.Calculate(type, input, formatter);
    }
    public static FormulaResult CalculateElectricField(ElectricFieldSolveType type, FormulaInput input, IFormatter formatter)
    {
        return ElectricFieldFormulaEngine.Calculate(type, input, formatter);
    }
    public static FormulaResult CalculateElectricPotential(ElecPotentialSolveType type, FormulaInput input, IFormatter formatter)
    {
        return ElecPotentialFormulaEngine.Calculate(type, input, formatter);
    }
    public static FormulaResult CalculateCapacitance(CapacitanceSolveType type, FormulaInput input, IFormatter formatter)
    {
        return CapacitanceFormulaEngine.Calculate(type, input, formatter);
    }

    /// <summary>
    /// This enum is named after the topic itself rather than ending in SolveType, but it is passed
    /// through to the engine the same way.
    /// </summary>
    public static FormulaResult CalculateEffectOnResistance(EffectOnResistance type, FormulaInput input, IFormatter formatter)
    {
        return EffectOnResistanceFormulaEngine.Calculate(type, input, formatter);
    }
    public static FormulaResult CalculateOhmsLaw(OhmsLawFormula type, FormulaInput input, IFormatter formatter)
    {
        return OhmsLawFormulaEngine.Calculate(type, input, formatter);
    }


    public static FormulaResult CalculateElectricCurrent(ElectricCurrent type, FormulaInput input, IFormatter formatter)
    {
        return ElectricCurrentFormulaEngine.Calculate(type, input, formatter);
    }

    public static FormulaResult CalculateCircuitElectricCurrent(CircuitElectricCurrentFormula type, FormulaInput input, IFormatter formatter)
    {
        return CircuitElectricCurrentFormulaEngine.Calculate(type, input, formatter);
    }


    /// <summary>
    /// Takes ElectricPowerControllerType as the selector, so power calculations are chosen by that
    /// enum's values.
    /// </summary>
    public static FormulaResult CalculateElectricPower(ElectricPowerControllerType type, FormulaInput input, IFormatter formatter)
    {
        return ElectricPowerFormulaEngine.Calculate(type, input, formatter);
    }
}
