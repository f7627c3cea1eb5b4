/*
 * Holds the definition, power-plant and reactor texts that the chapter UI manager shows. It
 * toggles between the power-plant and reactor models and, when an orbit camera controller sits on
 * the same GameObject, retargets it at the shown model.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class NuclearReactorController : MonoBehaviour
{
    public string definition;
    public string nuclearPowerPlant;
    public string nuclearReactor;

    [SerializeField] private Transform neuclearReactor;
    [SerializeField] private Transform neuclearPowerPlant;

    /// <summary>
    /// Stays null if no orbit controller sits on this GameObject, or if SetNuclearObjectTransform
    /// runs before Start. In that case the model still toggles but the camera is left alone.
    /// </summary>
    private PhysicsCameraOrbitController physicsCameraOrbitController;

    private void Start()
    {
        physicsCameraOrbitController = GetComponent<PhysicsCameraOrbitController>();
    }

    /// <summary>
    /// An id of 0 shows the power plant with a camera distance argument of 50. Any other id shows
    /// the reactor with 10.
    /// </summary>
    public void SetNuclearObjectTransform(int id)
    {
        if (id == 0)
        {
            neuclearPowerPlant.gameObject.SetActive(true);
            neuclearReactor.gameObject.SetActive(false);
            if (physicsCameraOrbitController != null)
            {
                physicsCameraOrbitController.SetCameraTargetDistance(neuclearPowerPlant, 50);
            }
            
        }
        else 
        {
            neuclearReactor.gameObject.SetActive(true);
            neuclearPowerPlant.gameObject.SetActive(false);
            if (physicsCameraOrbitController != null)
            {
                physicsCameraOrbitController.SetCameraTargetDistance(neuclearReactor, 10);
            }
        }
    }
}
