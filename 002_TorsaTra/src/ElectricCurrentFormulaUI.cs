using UnityEngine;

public static class ElectricCurrentFormulaUI
{
    private static readonly string ChargeLabel = "Avavb";
    private static readonly string TimeLabel = "mgq";
    private static readonly string CurrentLabel = "we`y¨r cÖevn";
    private static readonly string ElectronCountLabel = "B‡j±ªb msL¨v";

    public static FormulaUIRequest Get(ElectricCurrent type)
    {
        var req = new FormulaUIRequest();

        switch (type)
        {
            case ElectricCurrent.Current:
                req.Inputs.Add(Slider("Q", ChargeLabel, "C", 0.1f, 2000f, 100f));
                req.Inputs.Add(Slider("t", TimeLabel, "s", 0.1f, 300f, 30f));
                break;

            case ElectricCurrent.Charge:
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 5f));
                req.Inputs.Add(Slider("t", TimeLabel, "s", 0.1f, 300f, 30f));
                break;

            case ElectricCurrent.Time:
                req.Inputs.Add(Slider("Q", ChargeLabel, "C", 0.1f, 2000f, 100f));
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 5f));
                break;

            case ElectricCurrent.Charge_Electron:
                // The unit string marks the value as a multiple of 10^20, matching the scale the
                // engine applies. The range 1 to 100 maps to 16 C up to 1600 C.
                req.Inputs.Add(Slider(
                    "n",
                    ElectronCountLabel,
                    "×10^{20}",
                    1f, 100f, 50f));
                break;
        }

        return req;
    }

    /// <summary>
    /// Every item this helper builds is a slider. The argument order is id, label, unit, min, max,
    /// default.
    /// </summary>
    private static UIRequestItem Slider(
        string id,
        string label,
        string unit,
        float min,
        float max,
        float def)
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
