/*
 * Switches between the vorkendro and varkendro panels, deactivating one before activating the
 * other so exactly one is active after either call; ResetVorkendro hands off to the centre of mass
 * controller.
 */
using PhysicsSubject;
using UnityEngine;

public class CentreOfGravityController : MonoBehaviour
{
    public GameObject vorkendroGO;
    public GameObject varkendroGO;
    public CenterOfMassController centerOfMassController;
    
    public string centreOfGravityDefinition;
    public string vorkendroDefinition;

    public void ShowVorkendroContents()
    {
        varkendroGO.SetActive(false);
        vorkendroGO.SetActive(true);
    }

    public void ShowVarkendroContents()
    {
        vorkendroGO.SetActive(false);
        varkendroGO.SetActive(true);
    }

    public void ResetVorkendro()
    {
        centerOfMassController.ResetPosition();
    }
}
