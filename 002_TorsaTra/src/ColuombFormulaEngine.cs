/*
 * Maps each Coulomb's-law solve type to a delegate that reads its inputs by index, computes one
 * float and returns it with a LaTeX-style rule and solution string. The static constructor
 * registers all delegates once, and Calculate looks up the type and runs its delegate with the
 * caller's formatter. The UnityEngine import supplies Mathf.Sqrt for the two square-root cases.
 */
using System.Collections.Generic;
using UnityEngine;
public static class ColuombFormulaEngine
{
    /// <summary>
    /// Indexer assignment means a duplicate registration replaces the earlier delegate.
    /// </summary>
    private static readonly Dictionary<ColuombsLawSolveType, FormulaContract> formulas
     = new Dictionary<ColuombsLawSolveType, FormulaContract>();

    /// <summary>
    /// Guarantees the table is filled before Calculate's first lookup.
    /// </summary>
    static ColuombFormulaEngine()
    {
        Register();
    }

    private static void Register()
    {
        formulas[ColuombsLawSolveType.Coulomb_Force] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float K = input.Get(0);
                float Q1 = input.Get(1);
                float Q2 = input.Get(2);
                float r = input.Get(3);

                // Example: K = 9, Q1 = 2, Q2 = 3, r = 3 gives 9 × 6 / 9 = 6 N. An r of 0 yields
                // infinity or NaN.
                float result = (K * Q1 * Q2) / (r * r);

                string rule = "F = \\frac{" + formatter.Format(K) + " \\times " + formatter.Format(Q1) +
                                  " \\times " + formatter.Format(Q2) + "}{" + formatter.Format(r) + "^2}";
                string solution = "F = " + formatter.Format(result) + "\\,N";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[ColuombsLawSolveType.Coulomb_Distance] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float K = input.Get(0);
                float Q1 = input.Get(1);
                float Q2 = input.Get(2);
                float F = input.Get(3);

                // F is the divisor, so F = 0 gives infinity. A negative quotient, such as from
                // charges of opposite sign, makes Mathf.Sqrt return NaN.
                float result = Mathf.Sqrt((K * Q1 * Q2) / F);

                string rule = "d = \\sqrt{\\frac{" + formatter.Format(K) + " \\times " + formatter.Format(Q1) +
                                  " \\times " + formatter.Format(Q2) + "}{" + formatter.Format(F) + "}}";
                string solution = "d = " + formatter.Format(result) + "\\,m";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[ColuombsLawSolveType.Coulomb_SimilarChargeForce] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float K = input.Get(0);
                float Q = input.Get(1);
                float r = input.Get(2);

                // One charge value is used for both bodies, so it is squared. Example: K = 9, Q =
                // 2, r = 2 gives 36 / 4 = 9 N.
                float result = (K * Q * Q) / (r * r);

                string rule = "F = \\frac{" + formatter.Format(K) + " \\times " + formatter.Format(Q) +
                                  "^2}{" + formatter.Format(r) + "^2}";
                string solution = "F = " + formatter.Format(result) + "\\,N";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[ColuombsLawSolveType.Coulomb_SimilarCharge] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float K = input.Get(0);
                float F = input.Get(1);
                float r = input.Get(2);

                float result = Mathf.Sqrt((K * F * F) / r);

                string rule = "q = \\sqrt{\\frac{" + formatter.Format(K) + " \\times " + formatter.Format(F) +
                                  "^2}{" + formatter.Format(r) + "}}";
                string solution = "q = " + formatter.Format(result) + "\\,C";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[ColuombsLawSolveType.Coulomb_ConstantK] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float F = input.Get(0);
                float Q1 = input.Get(1);
                float r = input.Get(2);
                float Q2 = input.Get(3);

                float result = (F * Q1 * Q1) / (r * Q2);

                string rule = "K = \\frac{" + formatter.Format(F) + " \\times " + formatter.Format(Q1) +
                                  "^2}{" + formatter.Format(r) + " \\times " + formatter.Format(Q2) + "}";
                string solution = "K = " + formatter.Format(result);

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[ColuombsLawSolveType.Coulomb_ChargeWhenOtherGiven] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                float F = input.Get(0);
                float Q = input.Get(1);
                float r = input.Get(2);
                float K = input.Get(3);

                float result = (F * Q * Q) / (r * K); 

                string rule = "q = \\frac{" + formatter.Format(F) + " \\times " + formatter.Format(Q) +
                                  "^2}{" + formatter.Format(r) + " \\times " + formatter.Format(K) + "}";
                string solution = "q = " + formatter.Format(result) + "\\,C";

                return new FormulaResult(result, rule, solution);
            }
        };

        formulas[ColuombsLawSolveType.Coulomb_RatioOfForces] = new FormulaContract
        {
            Execute = (input, formatter) =>
            {
                // Only index 0 is read; any further inputs are ignored.
                float F = input.Get(0);

                // The rule text is fixed and does not include F. The solution prints F as a
                // multiple of F'.
                string rule = "\\frac{F}{F'} = n";
                string solution = "F = " + formatter.Format(F) + "F'";

                return new FormulaResult(0, rule, solution); // no numeric result
            }
        };


    }

    /// <summary>
    /// Throws KeyNotFoundException when the type has no registered delegate.
    /// </summary>
    public static FormulaResult Calculate(ColuombsLawSolveType type, FormulaInput input, IFormatter formatter)
    {
        return formulas[type].Execute(input, formatter);
    }
}
