/*
 * Toggles between the kinetic and potential energy displays and records the shown one in
 * currentState.
 */
using UnityEngine;

public class EnergyController : MonoBehaviour
{
    public enum State
    {
        KINETIC_ENERGY,
        POTENTIAL_ENERGY
    };

    public GameObject kineticEnergyGO;
    public GameObject potentialEnergyGO;
    public GameObject graph;

    public KineticEnergyController kineticEnergyController;
    public PotentialEnergyController potentialEnergyController;

    public string energyDefinition;
    public string kineticEnergyDefinition;
    public string potentialEnergyDefinition;

    /// <summary>
    /// The default state only labels the starting view. The GameObjects' active flags change only
    /// inside the Show methods, so the initial visibility comes from the scene.
    /// </summary>
    public State currentState = State.KINETIC_ENERGY;

    public void ShowKineticEnergy()
    {
        currentState = State.KINETIC_ENERGY;
        potentialEnergyGO.SetActive(false);
        kineticEnergyGO.SetActive(true);
    }

    public void ShowPotentialEnergy()
    {
        currentState = State.POTENTIAL_ENERGY;
        kineticEnergyGO.SetActive(false);
        potentialEnergyGO.SetActive(true);
    }
}
