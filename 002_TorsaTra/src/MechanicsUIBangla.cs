/*
 * Puts fixed Bangla captions on the predicted acceleration, measured acceleration, net force and
 * mass labels. It also sets the TEXDraw formula for the given mode from MechanicsFormulaLibrary.
 */
using UnityEngine;
using TMPro;
using TexDrawLib;

public class MechanicsUIBangla : MonoBehaviour
{
    [Header("Labels (TMP)")]
    public TMP_Text predictedAccelLabel;
    public TMP_Text measuredAccelLabel;
    public TMP_Text netForceLabel;
    public TMP_Text massLabel;

    [Header("Formula (TEXDraw)")]
    public TEXDraw formula;

    public void ApplyBanglaStaticLabels()
    {
        if (predictedAccelLabel) predictedAccelLabel.text = "পূর্বানুমানিত ত্বরণ:";
        if (measuredAccelLabel) measuredAccelLabel.text = "পর্যবেক্ষিত ত্বরণ:";
        if (netForceLabel) netForceLabel.text = "নিট বল:";
        if (massLabel) massLabel.text = "ভর:";
    }

    public void ApplyMode(MechanicsMode mode)
    {
        // Captions are re-applied on every mode change, and any unassigned label or formula
        // reference is skipped.
        ApplyBanglaStaticLabels();

        if (formula != null)
            formula.text = MechanicsFormulaLibrary.GetFormula(mode);
    }
}
