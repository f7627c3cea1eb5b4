/// <summary>
/// Builds the slider inputs shown for each capacitance solve type, each with an id, a label
/// constant, a unit, a range and a default. In every case, items are added in the same order that
/// CapacitanceFormulaEngine reads them by index, for example C then V for the first type.
/// Reordering a case without changing the engine would therefore swap the values. The minimums keep
/// divisors positive: r starts at 1 and C at 0.1. A type value with no case returns a request with
/// no inputs.
/// </summary>
public static class CapacitanceFormulaUI
{
    const string ConstantEnarji = "aªæeK";
    const string CapacitanceKevlotaLabel = "aviKZ¡";
    const string VoltageLabel = "wefe cv_©K¨";
    const string ChargeQLable = "Avavb";
    const string DistanceLabel = "e¨vmva©";

    const string UnitCapacitanceKeModulus = "N·m^{2}/C^{2}";
    const string UnitCapacitance = "F";
    const string UnitVoltage = "V";
    const string UnitCharge = "C";
    const string UnitDistance = "m";



    public static FormulaUIRequest Get(CapacitanceSolveType type)
    {
        var req = new FormulaUIRequest();

        switch (type)
        {
            case CapacitanceSolveType.Capacitance_Capacitance:
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "C",
                    Type = UIRequestType.Slider,
                    Label = CapacitanceKevlotaLabel,
                    Unit = UnitCapacitance,
                    Min = 0.1f,
                    Max = 100f,
                    DefaultValue = 1f
                });
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "V",
                    Type = UIRequestType.Slider,
                    Label = VoltageLabel,
                    Unit = UnitVoltage,
                    Min = 1f,
                    Max = 100f,
                    DefaultValue = 1f
                });
                break;

            case CapacitanceSolveType.Capacitance_Voltage:
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "K",
                    Type = UIRequestType.Slider,
                    Label = ConstantEnarji,
                    Unit = UnitCapacitanceKeModulus,
                    Min = 1f,
                    Max = 100f,
                    DefaultValue = 9f
                });
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "q",
                    Type = UIRequestType.Slider,
                    Label = ChargeQLable,
                    Unit = UnitCharge,
                    Min = 0.1f,
                    Max = 100f,
                    DefaultValue = 1f
                });
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "r",
                    Type = UIRequestType.Slider,
                    Label = DistanceLabel,
                    Unit = UnitDistance,
                    Min = 1f,
                    Max = 100f,
                    DefaultValue = 1f
                });
                break;

            case CapacitanceSolveType.Capacitance_StoreEnergy:
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "C",
                    Type = UIRequestType.Slider,
                    Label = CapacitanceKevlotaLabel,
                    Unit = UnitCapacitance,
                    Min = 0.1f,
                    Max = 100f,
                    DefaultValue = 1f
                });
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "V",
                    Type = UIRequestType.Slider,
                    Label = VoltageLabel,
                    Unit = UnitVoltage,
                    Min = 1f,
                    Max = 100f,
                    DefaultValue = 1f
                });
                break;


            case CapacitanceSolveType.Capacitance_StoreEnergy_ChVol:
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "V",
                    Type = UIRequestType.Slider,
                    Label = VoltageLabel,
                    Unit = UnitVoltage,
                    Min = 1f,
                    Max = 100f,
                    DefaultValue = 1f
                });
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "Q",
                    Type = UIRequestType.Slider,
                    Label = ChargeQLable,
                    Unit = UnitCharge,
                    Min = 0.1f,
                    Max = 100f,
                    DefaultValue = 1f
                });
                break;

            case CapacitanceSolveType.Capacitance_StoreEnergy_ChCap:
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "Q",
                    Type = UIRequestType.Slider,
                    Label = ChargeQLable,
                    Unit = UnitCharge,
                    Min = 0.1f,
                    Max = 100f,
                    DefaultValue = 1f
                });
                req.Inputs.Add(new UIRequestItem
                {
                    Id = "C",
                    Type = UIRequestType.Slider,
                    Label = CapacitanceKevlotaLabel,
                    Unit = UnitCapacitance,
                    Min = 0.1f,
                    Max = 100f,
                    DefaultValue = 1f
                });
                break;

        }

        return req;
    }
}
