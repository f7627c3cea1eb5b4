/// <summary>
/// Builds the slider descriptions for each EffectOnResistance case by adding three slider items in
/// the exact order the matching formula in EffectOnResistanceFormulaEngine reads with input.Get(0),
/// Get(1) and Get(2). Labels are the stored constants, while ranges and defaults are literals
/// written per case. The Slider helper only fills a UIRequestItem. A value with no case gets no
/// sliders added.
/// </summary>
public static class EffectOnResistanceFormulaUI
{
    private const string ResistivityLabel = "Av‡cwÿK †iva";
    private const string LengthLabel = "ˆ`N¨©";
    private const string AreaLabel = "†ÿÎdj";
    private const string ResistanceLabel = "†iva";
    private const string RadiusLabel = "e¨vmva©";
    public static FormulaUIRequest Get(EffectOnResistance type)
    {
        var req = new FormulaUIRequest();

        switch (type)
        {
            case EffectOnResistance.Resistance:
                // Order matters: rho, L and A become indices 0, 1 and 2 of the Resistance formula,
                // and the defaults give R = 5 ohm.
                req.Inputs.Add(Slider("rho", ResistivityLabel, "Ω·m", 2f, 10f, 5f));
                req.Inputs.Add(Slider("L", LengthLabel, "m", 0.1f, 1f, 0.5f));
                req.Inputs.Add(Slider("A", AreaLabel, "m^{2}", 0.2f, 1f, 0.5f));
                break;

            case EffectOnResistance.ResistanceRadius:
                req.Inputs.Add(Slider("rho", ResistivityLabel, "Ω·m", 2f, 10f, 5f));
                req.Inputs.Add(Slider("L", LengthLabel, "m", 0.1f, 1f, 0.5f));
                // Radius takes the place of area here. Its minimum of 0.05 keeps πr² above zero in
                // the formula.
                req.Inputs.Add(Slider("r", RadiusLabel, "m", 0.05f, 1f, 0.2f));
                break;

            case EffectOnResistance.Area:
                req.Inputs.Add(Slider("rho", ResistivityLabel, "Ω·m", 2f, 10f, 5f));
                req.Inputs.Add(Slider("L", LengthLabel, "m", 0.1f, 1f, 0.5f));
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.2f, 20f, 5f));
                break;
            case EffectOnResistance.Radius:
                req.Inputs.Add(Slider("rho", ResistivityLabel, "Ω·m", 2f, 10f, 5f));
                req.Inputs.Add(Slider("L", LengthLabel, "m", 0.1f, 1f, 0.5f));
                // These are the same three sliders as in the Area case; only the formula that
                // reads them differs.
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.2f, 20f, 5f));
                break;
            case EffectOnResistance.Length:
                // Resistance comes first in this case and the next because the Length and
                // Resistivity formulas read R at index 0.
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.2f, 20f, 5f));
                req.Inputs.Add(Slider("A", AreaLabel, "m^{2}", 0.2f, 1f, 0.5f));
                req.Inputs.Add(Slider("rho", ResistivityLabel, "Ω·m", 2f, 10f, 5f));
                break;
            case EffectOnResistance.Resistivity:
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.2f, 20f, 5f));
                req.Inputs.Add(Slider("A", AreaLabel, "m^{2}", 0.2f, 1f, 0.5f));
                req.Inputs.Add(Slider("L", LengthLabel, "m", 0.1f, 1f, 0.5f));
                break;
        }

        return req;
    }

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
