/// <summary>
/// Turns an ElectricPowerControllerType into a FormulaUIRequest that lists the sliders the matching
/// ElectricPowerFormulaEngine formula reads, added in the same order as its input.Get indices. Each
/// quantity keeps one range and default across all cases, for example voltage from 0.1 to 240 with
/// default 12 and time from 0.1 to 300 with default 10. As a result, the defaults produce the
/// example values the engine formulas compute. Label text lives in the fields at the top, and the
/// Slider helper only packs arguments into a UIRequestItem.
/// </summary>
public static class ElectricPowerFormulaUI
{
    /// <summary>
    /// These labels are shared across cases, so each quantity shows the same label wherever it
    /// appears.
    /// </summary>
    private const string TimeLabel = "mgq";
    private static readonly string VoltageLabel = "wefe cv_©K¨";
    private static readonly string CurrentLabel = "we`y¨r cÖevn";
    private static readonly string ResistanceLabel = "we‡ivagvZ";
    private static readonly string ChargeLabel = "Avavb";

    private const string PowerLabel = "we`yr ‡gZv";
    private const string WorkDoneLabel = "KvR";
    private const string Resistance1Label = "†iva 1";
    private const string Resistance2Label = "†iva 2";

    public static FormulaUIRequest Get(ElectricPowerControllerType type)
    {
        var req = new FormulaUIRequest();

        // A type missing from the switch falls through with no sliders added.
        switch (type)
        {
            case ElectricPowerControllerType.WorkDone:
                // Index 0 is V and index 1 is Q, matching the WorkDone formula; the defaults give
                // 1200 J.
                req.Inputs.Add(Slider("V", VoltageLabel, "V", 0.1f, 240f, 12f));
                req.Inputs.Add(Slider("Q", ChargeLabel, "C", 0.1f, 2000f, 100f));
                break;

            case ElectricPowerControllerType.WorkeDoneCurrent:
                req.Inputs.Add(Slider("V", VoltageLabel, "V", 0.1f, 240f, 12f));
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 1f));
                req.Inputs.Add(Slider("t", TimeLabel, "s", 0.1f, 300f, 10f));
                break;

            case ElectricPowerControllerType.WorkDoneResistance:
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 1f));
                // Every resistance slider in this method uses a range of 0.1 to 100 with a default
                // of 10.
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.1f, 100f, 10f));
                req.Inputs.Add(Slider("t", TimeLabel, "s", 0.1f, 300f, 10f));
                break;

            case ElectricPowerControllerType.WorkeDoneVoltage:
                // The V, t, R order is required because the WorkeDoneVoltage formula reads R at
                // index 2.
                req.Inputs.Add(Slider("V", VoltageLabel, "V", 0.1f, 240f, 12f));
                req.Inputs.Add(Slider("t", TimeLabel, "s", 0.1f, 300f, 10f));
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.1f, 100f, 10f));
                break;

            case ElectricPowerControllerType.WorkDonePower:
                req.Inputs.Add(Slider("P", PowerLabel, "W", 0.1f, 5000f, 100f));
                req.Inputs.Add(Slider("t", TimeLabel, "s", 0.1f, 300f, 10f));
                break;

            case ElectricPowerControllerType.Power:
                // The work slider goes up to 10000 J, the largest upper bound in this method, and
                // its default of 1000 with t at 10 gives 100 W.
                req.Inputs.Add(Slider("W", WorkDoneLabel, "J", 0.1f, 10000f, 1000f));
                req.Inputs.Add(Slider("t", TimeLabel, "s", 0.1f, 300f, 10f));
                break;

            case ElectricPowerControllerType.PowerCharge:
                req.Inputs.Add(Slider("V", VoltageLabel, "V", 0.1f, 240f, 12f));
                req.Inputs.Add(Slider("Q", ChargeLabel, "C", 0.1f, 2000f, 100f));
                req.Inputs.Add(Slider("t", TimeLabel, "s", 0.1f, 300f, 10f));
                break;

            case ElectricPowerControllerType.PowerCurrent:
                // Current comes before voltage here, and voltage comes before power in the Current
                // and Resistance cases. Each order mirrors the indices its formula reads.
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 1f));
                req.Inputs.Add(Slider("V", VoltageLabel, "V", 0.1f, 240f, 12f));
                break;

            case ElectricPowerControllerType.PowerResistance:
                req.Inputs.Add(Slider("I", CurrentLabel, "A", 0.1f, 20f, 1f));
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.1f, 100f, 10f));
                break;

            case ElectricPowerControllerType.PowerVoltage:
                req.Inputs.Add(Slider("V", VoltageLabel, "V", 0.1f, 240f, 12f));
                req.Inputs.Add(Slider("R", ResistanceLabel, "Ω", 0.1f, 100f, 10f));
                break;

            case ElectricPowerControllerType.Current:
                req.Inputs.Add(Slider("P", PowerLabel, "W", 0.1f, 5000f, 100f));
                req.Inputs.Add(Slider("V", VoltageLabel, "V", 0.1f, 240f, 12f));
                break;

            case ElectricPowerControllerType.Resistance:
                req.Inputs.Add(Slider("V", VoltageLabel, "V", 0.1f, 240f, 12f));
                req.Inputs.Add(Slider("P", PowerLabel, "W", 0.1f, 5000f, 100f));
                break;

            case ElectricPowerControllerType.ResistanceSeries:
                // Series and parallel use identical slider lists; only the engine formula differs.
                req.Inputs.Add(Slider("R1", Resistance1Label, "Ω", 0.1f, 100f, 10f));
                req.Inputs.Add(Slider("R2", Resistance2Label, "Ω", 0.1f, 100f, 10f));
                break;

            case ElectricPowerControllerType.ResistanceParallel:
                req.Inputs.Add(Slider("R1", Resistance1Label, "Ω", 0.1f, 100f, 10f));
                req.Inputs.Add(Slider("R2", Resistance2Label, "Ω", 0.1f, 100f, 10f));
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
