/*
 * Switches between three demonstration scenes by activating one of three GameObjects and
 * deactivating the other two. Each Show method is a separate entry point. The class also holds
 * Inspector-set controller references and definition strings.
 */
using UnityEngine;

public class ConservationLawOfEnergy : MonoBehaviour
{
    public GameObject projectObjectGO;
    public GameObject simpleHarmoniMotionGO;
    public GameObject simplePendulumGO;

    public ProjectedObjectController projectedObjectController;

    public SimpleHarmonicMotion simpleHarmonicMotion;

    public SingleHorizontalSpring singleHorizontalSpring;

    public SimplePendulumController simplePendulumController;

    public string statement;
    public string projectedObjectDefinition;
    public string harmoniMotionDefinition;
    public string pendulumMotionDefinition;

    /// <summary>
    /// The other two scenes are deactivated before this one is activated, so only one scene is
    /// active after each call. All three GameObject fields must be assigned.
    /// </summary>
    public void ShowProjectedObject()
    {
        simpleHarmoniMotionGO.SetActive(false);
        simplePendulumGO.SetActive(false);
        projectObjectGO.SetActive(true);
    }

    public void ShowSimpleHarmoni()
    {
        projectObjectGO.SetActive(false);
        simplePendulumGO.SetActive(false);
        simpleHarmoniMotionGO.SetActive(true);
    }

    public void ShowSimplePendulum()
    {
        projectObjectGO.SetActive(false);
        simpleHarmoniMotionGO.SetActive(false);
        simplePendulumGO.SetActive(true);
    }
}
