/*
 * Builds the slider list shown for each circuit-current formula type, giving each input an id,
 * label, unit, range and default. Sliders are added in the index order the matching engine
 * delegate reads. A type value without a case returns a request with no inputs.
 */
using System;
using UnityEngine;

public static class CircuitElectricCurrentFormulaUI
{
    static readonly string CurrentLabel = "we`y¨r cÖevn";
    static readonly string VoltageLabel = "wefe cv_©K¨";
    static readonly string ResistanceLabel = "we‡ivagvZ";

    const string EMFLabel = "ZwoPvjK kw³";
    const string InternalResLabel = "Af¨šÍixY †iva";
    const string Resistance1Label = "†iva 1";
    const string Resistance2Label = "†iva 2";

    public static FormulaUIRequest Get(CircuitElectricCurrentFormula type)
    {
        var req = new FormulaUIRequest();

        switch (type)
        {
            case CircuitElectricCurrentFormula.Current:
                // Internal resistance may be 0 here, but R starts at 0.1, so the R + r divisor in
                // the engine stays positive.
                req.Inputs.Add(Slider("E", EMFLabel, "V", 0.1f, 240f, 12f));
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.1f, 100f, 10f));
                req.Inputs.Add(Slider("r", InternalResLabel, "Ω", 0f, 100f, 1f));
                break;

            case CircuitElectricCurrentFormula.EMF:
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 1f));
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.1f, 100f, 10f));
                req.Inputs.Add(Slider("r", InternalResLabel, "Ω", 0f, 100f, 1f));
                break;

            case CircuitElectricCurrentFormula.Resistance:
                req.Inputs.Add(Slider("E", EMFLabel, "V", 0.1f, 240f, 12f));
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 1f));
                req.Inputs.Add(Slider("r", InternalResLabel, "Ω", 0f, 100f, 1f));
                break;

            case CircuitElectricCurrentFormula.InternalResistance:
                req.Inputs.Add(Slider("E", EMFLabel, "V", 0.1f, 240f, 12f));
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 1f));
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.1f, 100f, 10f));
                break;

            case CircuitElectricCurrentFormula.Voltage:
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 1f));
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.1f, 100f, 10f));
                break;

            case CircuitElectricCurrentFormula.InternalVoltage:
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 1f));
                req.Inputs.Add(Slider("r", InternalResLabel, "Ω", 0f, 100f, 1f));
                break;

            case CircuitElectricCurrentFormula.EqualResistanceSeries:
                req.Inputs.Add(Slider("R1", Resistance1Label, "Ω", 0.1f, 100f, 10f));
                req.Inputs.Add(Slider("R2", Resistance2Label, "Ω", 0.1f, 100f, 10f));
                break;

            case CircuitElectricCurrentFormula.EqualResistanceParallel:
                // Same sliders as the series case; only the engine formula differs, and the
                // defaults give 5 Ω.
                req.Inputs.Add(Slider("R1", Resistance1Label, "Ω", 0.1f, 100f, 10f));
                req.Inputs.Add(Slider("R2", Resistance2Label, "Ω", 0.1f, 100f, 10f));
                break;
        }

        return req;
    }

    /// <summary>
    /// Every item is a slider. The values are copied as given, with no check that min ≤ def ≤ max.
    /// </summary>
    private static UIRequestItem Slider(string id, string label, string unit, float min, float max, float def)
    {
        return new UIRequestItem
        {
            Id = id,
            Type = UIRequestType.Slider,
            Label = label,
            Unit = unit,
            Min = min,
            Max = max,
            DefaultValue = def
        };
    }
}
