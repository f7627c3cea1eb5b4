/*
 * Switches between the gravitational and the spring potential-energy views, turning one off before
 * the other on, so after either call only the chosen view is active. It also holds each view's
 * controller and definition text.
 */
using PhysicsSubject;
using UnityEngine;

public class PotentialEnergySectionController : MonoBehaviour
{
   public GameObject gravitationPotentialEnergyGO;
   public GameObject potentialEnergyOfSpringGO;

   public FallingObjectController gravitationalPotentialEnergy;
   public WorkByElasticForceController potentialEnergyOfASpring;

   public string gravitationalPotentialEnergyDefinition;
   public string potentialEnergyOfSpringDefinition;
   
   public void ShowGravitationalPotentialEnergy()
   {
      potentialEnergyOfSpringGO.SetActive(false);
      gravitationPotentialEnergyGO.SetActive(true);
   }

   public void ShowPotentialEnergyOfASpring()
   {
      gravitationPotentialEnergyGO.SetActive(false);
      potentialEnergyOfSpringGO.SetActive(true);
   }
}
