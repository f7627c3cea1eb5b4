/*
 * Builds the list of sliders the UI shows for each Coulomb's-law problem type. Get takes a
 * ColuombsLawSolveType, creates an empty FormulaUIRequest and appends one UIRequestItem per
 * quantity the user must supply, in a fixed order for each case. Every item is a slider with a
 * default of 1, and units are written with ^{…} exponent markup. No calculation happens here:
 * whatever reads the request receives the items in the order they were added.
 */
using UnityEngine;

public static class CoulombFormulaUI
{
    /// <summary>
    /// Builds a fresh request on each call, so a caller can change it without affecting later
    /// calls. A type with no case here falls through the switch and comes back with no inputs
    /// added.
    /// </summary>
    public static FormulaUIRequest Get(ColuombsLawSolveType type)
    {
        var req = new FormulaUIRequest();
        // These unit strings are shared by every case below, and their exponent braces stay as
        // markup for whatever renders the unit.
        string constKUnit = "N·m^{2}/C^{2}";
        string forceUnit = "N";
        string distanceUnit = "m";
        string chargeUnit = "C";

        switch (type)
        {
            case ColuombsLawSolveType.Coulomb_Force:
            {
                req.Inputs.Add(new UIRequestItem { Id = "k", Type = UIRequestType.Slider, Label = "aªæeK", Unit = constKUnit, Min = 1f, Max = 10f, DefaultValue = 1f });

                // Only the charge sliders allow 0. The k, force and distance sliders start at 1,
                // so none of those can reach 0 from the slider.
                req.Inputs.Add(new UIRequestItem { Id = "q1", Type = UIRequestType.Slider, Label = "Avavb1", Unit = chargeUnit, Min = 0f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "q2", Type = UIRequestType.Slider, Label = "Avavb2", Unit = chargeUnit, Min = 0f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "d", Type = UIRequestType.Slider, Label = "`~iZ¡", Unit = distanceUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                break;
            }
            case ColuombsLawSolveType.Coulomb_Distance:
            {
                req.Inputs.Add(new UIRequestItem { Id = "k", Type = UIRequestType.Slider, Label = "aªæeK", Unit = constKUnit, Min = 1f, Max = 10f, DefaultValue = 1f });

                req.Inputs.Add(new UIRequestItem { Id = "q1", Type = UIRequestType.Slider, Label = "Avavb1", Unit = chargeUnit, Min = 0f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "q2", Type = UIRequestType.Slider, Label = "Avavb2", Unit = chargeUnit, Min = 0f, Max = 10f, DefaultValue = 1f });
                // F takes the place of d as the fourth input here, while k, q1 and q2 keep the
                // same first three positions as in Coulomb_Force.
                req.Inputs.Add(new UIRequestItem { Id = "F", Type = UIRequestType.Slider, Label = "ej", Unit = forceUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                break;
            }
            case ColuombsLawSolveType.Coulomb_SimilarChargeForce:
            {
                req.Inputs.Add(new UIRequestItem { Id = "k", Type = UIRequestType.Slider, Label = "aªæeK", Unit = constKUnit, Min = 1f, Max = 10f, DefaultValue = 1f });

                // This case has one charge slider, q, instead of q1 and q2, which gives three
                // inputs rather than four.
                req.Inputs.Add(new UIRequestItem { Id = "q", Type = UIRequestType.Slider, Label = "Avavb", Unit = chargeUnit, Min = 0f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "d", Type = UIRequestType.Slider, Label = "`~iZ¡", Unit = distanceUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                break;
            }
            case ColuombsLawSolveType.Coulomb_SimilarCharge:
            {
                // There is no charge slider here, and the order is F, d and then k, unlike the
                // earlier cases that put k first.
                req.Inputs.Add(new UIRequestItem { Id = "F", Type = UIRequestType.Slider, Label = "ej", Unit = forceUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "d", Type = UIRequestType.Slider, Label = "`~iZ¡", Unit = distanceUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "k", Type = UIRequestType.Slider, Label = "aªæeK", Unit = constKUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                break;
            }
            case ColuombsLawSolveType.Coulomb_ConstantK:
            {
                // This case has no k slider, and all four other quantities are supplied: F and d
                // first, then q1 and q2.
                req.Inputs.Add(new UIRequestItem { Id = "F", Type = UIRequestType.Slider, Label = "ej", Unit = forceUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "d", Type = UIRequestType.Slider, Label = "`~iZ¡", Unit = distanceUnit, Min = 1f, Max = 10f, DefaultValue = 1f });

                req.Inputs.Add(new UIRequestItem { Id = "q1", Type = UIRequestType.Slider, Label = "Avavb1", Unit = chargeUnit, Min = 0f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "q2", Type = UIRequestType.Slider, Label = "Avavb2", Unit = chargeUnit, Min = 0f, Max = 10f, DefaultValue = 1f });
                break;
            }
            case ColuombsLawSolveType.Coulomb_ChargeWhenOtherGiven:
            {
                // q1 is left out and q2 is given, alongside F, d and k.
                req.Inputs.Add(new UIRequestItem { Id = "F", Type = UIRequestType.Slider, Label = "ej", Unit = forceUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "d", Type = UIRequestType.Slider, Label = "`~iZ¡", Unit = distanceUnit, Min = 1f, Max = 10f, DefaultValue = 1f });

                req.Inputs.Add(new UIRequestItem { Id = "k", Type = UIRequestType.Slider, Label = "aªæeK", Unit = constKUnit, Min = 1f, Max = 10f, DefaultValue = 1f });
                req.Inputs.Add(new UIRequestItem { Id = "q2", Type = UIRequestType.Slider, Label = "Avavb2", Unit = chargeUnit, Min = 0f, Max = 10f, DefaultValue = 1f });
                break;
            }
            case ColuombsLawSolveType.Coulomb_RatioOfForces:
            {
                // This is the only single-input case: a unitless slider from 1 to 10, which is why
                // an empty Unit string is passed.
                req.Inputs.Add(new UIRequestItem { Id = "ratio", Type = UIRequestType.Slider, Label = "AbycvZ", Unit = "", Min = 1f, Max = 10f, DefaultValue = 1f });
                break;
            }
        }

        return req;
    }
}
