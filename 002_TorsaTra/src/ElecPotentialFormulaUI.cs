/// <summary>
/// Describes which sliders to show for each ElecPotentialSolveType by adding two to four
/// UIRequestItem entries per case in a fixed order, each with an id, label, unit, range and
/// default. The order is the only link to whatever reads the values by position, so inserting or
/// reordering a slider shifts every later index. A type without a case gets a request with no
/// sliders added.
/// </summary>
public static class ElecPotentialFormulaUI
{
    public static FormulaUIRequest Get(ElecPotentialSolveType type)
    {
        var req = new FormulaUIRequest();

        switch (type)
        {
            case ElecPotentialSolveType.ElecPotential_Voltage:
                // Most ranges here run from 1 to 100 with a default of 1; charge sliders start at
                // 0.1 instead.
                req.Inputs.Add(Slider("W","KvR","J",1f,100f,1f));
                req.Inputs.Add(Slider("q","Avavb","C",0.1f,100f,1f));
                break;
            case ElecPotentialSolveType.ElecPotential_Charge:
                req.Inputs.Add(Slider("W","KvR","J",1f,100f,1f));
                req.Inputs.Add(Slider("V","wefe cv_©K¨","V",1f,100f,1f));
                break;
            
            case ElecPotentialSolveType.ElecPotential_Work:
                req.Inputs.Add(Slider("V","wefe cv_©K¨","V",1f,100f,1f));
                req.Inputs.Add(Slider("q","Avavb","C",0.1f,100f,1f));
                break;
            case ElecPotentialSolveType.ElecPotential_ElecField_Voltage:
                req.Inputs.Add(Slider("V","wefe cv_©K¨","V",1f,100f,1f));
                req.Inputs.Add(Slider("d","`~iZ¡","m",1f,100f,1f));
                break;
            case ElecPotentialSolveType.ElecPotential_ElecField_Mass:
                req.Inputs.Add(Slider("m","fi","kg",1f,100f,1f));
                // Unlike the other sliders in this method, this one has a narrower 1 to 20 range
                // and a default that is not its minimum.
                req.Inputs.Add(Slider("g","gvnvK¬kY","m/s^{2}",1f,20f,9.8f));
                req.Inputs.Add(Slider("q","Avavb","C",0.1f,100f,1f));
                break;
            case ElecPotentialSolveType.ElecPotential_Voltage_distance:
                req.Inputs.Add(Slider("E","we`y¨r †ÿÎ","N/C",1f,100f,1f));
                req.Inputs.Add(Slider("d","`~iZ¡","m",1f,100f,1f));
                break;
            case ElecPotentialSolveType.ElecPotential_Gravity:
                // This case has four inputs, in the order G, the two masses, then r.
                req.Inputs.Add(Slider("G","gvnvK¬kY","N·m^{2}/kg^{2}",1f,100f,1f));
                req.Inputs.Add(Slider("m1","fi1","kg",1f,100f,1f));
                req.Inputs.Add(Slider("m2","fi2","kg",1f,100f,1f));
                req.Inputs.Add(Slider("r","`~iZ¡","m",1f,100f,1f));
                break;
            case ElecPotentialSolveType.ElecPotential_Gravity_Coulomb:
                req.Inputs.Add(Slider("FG","gvnvK¬kYxq †ÿÎ","N",1f,100f,1f));
                req.Inputs.Add(Slider("r","`~iZ¡","m",1f,100f,1f));
                req.Inputs.Add(Slider("K","aªæeK","N·m^{2}/C^{2}",1f,100f,9f));
                break;
            case ElecPotentialSolveType.ElecPotential_numberofElectrons:
                req.Inputs.Add(Slider("q","Avavb","C",0.1f,100f,1f));
                // The range of 0.0001 to 1 and the default of 0.00016 are far smaller than those
                // of every other slider in this method, so the default sits near the low end.
                req.Inputs.Add(Slider("e","B‡j‡±ªvY","C",0.0001f,1f,0.00016f));
                break;

        }

        return req;
    }

    /// <summary>
    /// Only packs the arguments into a Slider-typed UIRequestItem. Nothing checks that min &lt;=
    /// def &lt;= max, so each caller has to keep its default inside the range.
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
