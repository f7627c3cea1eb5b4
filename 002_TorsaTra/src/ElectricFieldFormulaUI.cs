/// <summary>
/// Builds the list of sliders shown for each electric-field problem type. Get sets up its label and
/// unit strings once, then a switch appends UIRequestItems in the order ElectricFieldFormulaEngine
/// reads them by position. Charge sliders start at 0.1, and distance, mass, field and Y sliders
/// start at 1, so the single-value divisors q, E, m, d and Y cannot reach zero. A type with no case
/// returns the request with no inputs added.
/// </summary>
public static class ElectricFieldFormulaUI
{
    public static FormulaUIRequest Get(ElectricFieldSolveType type)
    {
        var req = new FormulaUIRequest();
        // The ratio sliders, the resultant sliders and the x slider use literal labels instead of
        // these locals.
        string forceLabel = "ej";
        string chargeLabel = "Avavb";
        string massLabel = "fi";
        string distanceLabel = "`~iZ¡";
        string dynamicChargeLabel = "Avavb1";
        string semiDynamicalChargeLabel = "Avavb2";
        string electricFieldLabel = "we`y¨r †ÿÎ";
        string constK = "aªæeK";
        string gravityLabel = "gvnvK¬kY";
        string forceUnit = "N";
        string chargeUnit = "C";
        string distanceUnit = "m";
        string constKUnit = "N·m^{2}/C^{2}";
        string electricFieldUnit = "N/C";
        string massUnit = "kg";
        string gravityUnit = "m/s^{2}";

        switch (type)
        {
            case ElectricFieldSolveType.ElecField_ElectricField:
            {
                // E = F / q
                req.Inputs.Add(new UIRequestItem { Id = "F", Type = UIRequestType.Slider, Label = forceLabel, Unit = forceUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                // q starts at 0.1, which keeps F / q finite; with the defaults the engine returns
                // 1 N/C.
                req.Inputs.Add(new UIRequestItem { Id = "q", Type = UIRequestType.Slider, Label = chargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 10f, DefaultValue = 1f });
                break;
            }
            case ElectricFieldSolveType.ElecField_ElectricForce:
            {
                // F = E × q
                req.Inputs.Add(new UIRequestItem { Id = "E", Type = UIRequestType.Slider, Label = electricFieldLabel, Unit = electricFieldUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "q", Type = UIRequestType.Slider, Label = chargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 10f, DefaultValue = 1f });
                break;
            }
            case ElectricFieldSolveType.ElecField_Charge:
            {
                // q = mg / E
                req.Inputs.Add(new UIRequestItem { Id = "m", Type = UIRequestType.Slider, Label = massLabel, Unit = massUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                // g defaults to 9.8 within a 1 to 20 range, so with m = 1 and E = 1 the engine
                // returns q = 9.8 C.
                req.Inputs.Add(new UIRequestItem { Id = "g", Type = UIRequestType.Slider, Label = gravityLabel, Unit = gravityUnit, Min = 1f, Max = 20f, DefaultValue = 9.8f });
                // E goes up to 100 here, ten times the maximum used in ElecField_ElectricForce.
                req.Inputs.Add(new UIRequestItem { Id = "E", Type = UIRequestType.Slider, Label = electricFieldLabel, Unit = electricFieldUnit, Min = 1f, Max = 100f, DefaultValue = 1f });
                break;
            }
            case ElectricFieldSolveType.ElecField_Acceleration:
            {
                // a = (E × q) / m
                req.Inputs.Add(new UIRequestItem { Id = "E", Type = UIRequestType.Slider, Label = electricFieldLabel, Unit = electricFieldUnit, Min = 1f, Max = 100f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "q", Type = UIRequestType.Slider, Label = chargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 10f, DefaultValue = 1f });
                // m is the divisor in a = Eq / m and starts at 1.
                req.Inputs.Add(new UIRequestItem { Id = "m", Type = UIRequestType.Slider, Label = massLabel, Unit = massUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                break;
            }
            case ElectricFieldSolveType.ElecField_Ratio:
            {
                // Ratio = X / Y
                req.Inputs.Add(new UIRequestItem { Id = "X", Type = UIRequestType.Slider, Label = "X", Unit = "", Min = 1f, Max = 100f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "Y", Type = UIRequestType.Slider, Label = "Y", Unit = "", Min = 1f, Max = 100f, DefaultValue = 1f });
                break;
            }
            case ElectricFieldSolveType.ElecField_WithMass:
            {
                // E = (m × g) / q
                req.Inputs.Add(new UIRequestItem { Id = "m", Type = UIRequestType.Slider, Label = massLabel, Unit = massUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                // This case uses the same m and g sliders as ElecField_Charge, but the third input
                // is q instead of E.
                req.Inputs.Add(new UIRequestItem { Id = "g", Type = UIRequestType.Slider, Label = gravityLabel, Unit = gravityUnit, Min = 1f, Max = 20f, DefaultValue = 9.8f });
                req.Inputs.Add(new UIRequestItem { Id = "q", Type = UIRequestType.Slider, Label = chargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 10f, DefaultValue = 1f });
                break;
            }
            case ElectricFieldSolveType.ElecField_ForceTwoCharges:
            {
                // x = (a√q1) / (√q1 + √q2)
                req.Inputs.Add(new UIRequestItem { Id = "d", Type = UIRequestType.Slider, Label = distanceLabel, Unit = distanceUnit, Min = 1f, Max = 100f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "q1", Type = UIRequestType.Slider, Label = dynamicChargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 100f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "q2", Type = UIRequestType.Slider, Label = semiDynamicalChargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 100f, DefaultValue = 1f });
                break;
            }
            case ElectricFieldSolveType.ElecField_ForceTwoChargesRatio:
            {
                // q1 / (x²) = q2 / ((d-x)²)
                req.Inputs.Add(new UIRequestItem { Id = "q1", Type = UIRequestType.Slider, Label = dynamicChargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 100f, DefaultValue = 1f });
                // x and d share a maximum of 100, but x starts at 0.1 and d at 1. Moving x onto d
                // makes the engine's (d − x)² zero.
                req.Inputs.Add(new UIRequestItem { Id = "x", Type = UIRequestType.Slider, Label = "x", Unit = distanceUnit, Min = 0.1f, Max = 100f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "q2", Type = UIRequestType.Slider, Label = semiDynamicalChargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 100f, DefaultValue = 1f });
                // d defaults to 2 while x defaults to 1, so (d − x) starts at 1 and both sides of
                // the balance read 1 with the default charges.
                req.Inputs.Add(new UIRequestItem { Id = "d", Type = UIRequestType.Slider, Label = distanceLabel, Unit = distanceUnit, Min = 1f, Max = 100f, DefaultValue = 2f });
                break;
            }
            case ElectricFieldSolveType.ElecField_AtAPoint:
            {
                // E = (K × q) / d²
                req.Inputs.Add(new UIRequestItem { Id = "K", Type = UIRequestType.Slider, Label = constK, Unit = constKUnit, Min = 1f, Max = 100f, DefaultValue = 9f });
                req.Inputs.Add(new UIRequestItem { Id = "q", Type = UIRequestType.Slider, Label = chargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 100f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "d", Type = UIRequestType.Slider, Label = distanceLabel, Unit = distanceUnit, Min = 1f, Max = 100f, DefaultValue = 1f });
                break;
            }
            case ElectricFieldSolveType.ElecField_ResultantOppo:
            {
                // Both fields range from 1 to 100 and default to 1, so the difference starts at 0
                // and turns negative when E2 is larger than E1.
                req.Inputs.Add(new UIRequestItem { Id = "E1", Type = UIRequestType.Slider, Label = "E₁", Unit = electricFieldUnit, Min = 1f, Max = 100f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "E2", Type = UIRequestType.Slider, Label = "E₂", Unit = electricFieldUnit, Min = 1f, Max = 100f, DefaultValue = 1f });
                break;
            }
            case ElectricFieldSolveType.ElecField_ResultantSame:
            {
                // These sliders are identical to the opposite case; only the operator the engine
                // applies differs.
                req.Inputs.Add(new UIRequestItem { Id = "E1", Type = UIRequestType.Slider, Label = "E₁", Unit = electricFieldUnit, Min = 1f, Max = 100f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "E2", Type = UIRequestType.Slider, Label = "E₂", Unit = electricFieldUnit, Min = 1f, Max = 100f, DefaultValue = 1f });
                break;
            }
            case ElectricFieldSolveType.ElecField_ForceOpposite:
            {
                // x = (a√q1) / (√q2 - √q1)
                req.Inputs.Add(new UIRequestItem { Id = "d", Type = UIRequestType.Slider, Label = distanceLabel, Unit = distanceUnit, Min = 1f, Max = 100f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "q1", Type = UIRequestType.Slider, Label = dynamicChargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 100f, DefaultValue = 1f });
                // q2 starts at 4, not at q1's 1: equal charges have no neutral point, and the denominator would be zero.
                req.Inputs.Add(new UIRequestItem { Id = "q2", Type = UIRequestType.Slider, Label = semiDynamicalChargeLabel, Unit = chargeUnit, Min = 0.1f, Max = 100f, DefaultValue = 4f });
                break;
            }
        }

        return req;
    }
}
