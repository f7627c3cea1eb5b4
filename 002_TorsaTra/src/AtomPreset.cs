/*
 * Exposes parameterless methods that forward to an Atom3DController. Six of them load a preset
 * element by atomic number, name and symbol, and four pass through the ion and reset actions. The
 * atom field must be assigned, because no method checks it for null.
 */
using UnityEngine;

public class AtomPreset : MonoBehaviour
{
    public Atom3DController atom;

    public void Lithium()
    {
        atom.SetElement(3, "Lithium", "Li");
    }

    public void Oxygen()
    {
        atom.SetElement(8, "Oxygen", "O");
    }

    public void Sodium()
    {
        atom.SetElement(11, "Sodium", "Na");
    }

    public void Magnesium()
    {
        atom.SetElement(12, "Magnesium", "Mg");
    }

    public void Chlorine()
    {
        atom.SetElement(17, "Chlorine", "Cl");
    }

    public void Calcium()
    {
        atom.SetElement(20, "Calcium", "Ca");
    }

    public void FormIon()
    {
        atom.FormCommonIon();
    }
    public void LoseElectron()
    {
        atom.LoseElectron();
    }

    public void GainElectron()
    {
        atom.GainElectron();
    }

    public void ResetAtom()
    {
        atom.ResetNeutralAtom();
    }
}
