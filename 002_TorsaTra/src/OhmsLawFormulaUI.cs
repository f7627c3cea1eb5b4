/// <summary>
/// Lists the two sliders each OhmsLawFormula case needs, in the order OhmsLawFormulaEngine reads
/// them by index. It uses the label fields declared below the method and the local Slider helper.
/// </summary>
public static class OhmsLawFormulaUI
{
    public static FormulaUIRequest Get(OhmsLawFormula type)
    {
        var req = new FormulaUIRequest();

        switch (type)
        {
            case OhmsLawFormula.Voltage:
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.01f, 2f, 0.5f));
                // Resistance starts at 10 ohm, so this slider can never give the Current formula a
                // zero divisor.
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 10f, 1000f, 50f));
                break;

            case OhmsLawFormula.Resistance:
                req.Inputs.Add(Slider("V", VoltageLabel, "V", 0.1f, 20f, 10f));
                // The current default here is 1 A, unlike the 0.5 A default in the Voltage case,
                // so the resistance example comes out at 10 ohm.
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.01f, 2f, 1f));
                break;

            case OhmsLawFormula.Current:
                req.Inputs.Add(Slider("V", VoltageLabel, "V", 0.1f, 20f, 10f));
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 10f, 1000f, 50f));
                break;
        }

        return req;
    }

    private static readonly string CurrentLabel = "we`y¨r cÖevn";
    private static readonly string VoltageLabel = "wefe cv_©K¨";
    private static readonly string ResistanceLabel = "we‡ivagvZ";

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
