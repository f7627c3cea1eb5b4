/*
 * Carries formula data between callers and engines. FormulaInput wraps positional float arguments
 * that are read by index, and FormulaResult pairs a number with its calculation text and result
 * text. FormulaContract holds an executable delegate that maps an input and a formatter to a
 * result.
 */
using System;
using UnityEngine;

// =========================
// DATA
// =========================

public class FormulaContract
{
    public Func<FormulaInput, IFormatter, FormulaResult> Execute;
}
public struct FormulaInput
{
    public float[] Values;

    public FormulaInput(params float[] values)
    {
        Values = values;
    }

    /// <summary>
    /// No bounds check is made, so an index past the end of Values throws.
    /// </summary>
    public float Get(int index) => Values[index];
}

public struct FormulaResult
{
    public float Value;
    public string CalculationText;
    public string ResultText;

    public FormulaResult(float value, string calc, string result)
    {
        Value = value;
        CalculationText = calc;
        ResultText = result;
    }
}
