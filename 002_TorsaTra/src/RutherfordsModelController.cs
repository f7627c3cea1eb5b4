/*
 * Switches one scene between a solar-system view and an atomic-model view, and shows the solar one
 * on every enable. Each switch puts the main camera back at one fixed start pose and changes only
 * the orbit distance and which model is active.
 */
using UnityEngine;

public class RutherfordsModelController : MonoBehaviour
{
    [SerializeField] GameObject solarModelGO;
    [SerializeField] GameObject atomicModelGO;
    [SerializeField] float solarModelCameraDistance = 50f;
    [SerializeField] float atomicModelCameraDistance = 10f;
    [SerializeField] Vector3 initCameraRotation = new Vector3(80f, 0f, 0f);
    [SerializeField] Vector3 initCameraPosition = new Vector3(0f, 0f, -10f);
    [SerializeField] Camera mainCamera;
    [SerializeField] PhysicsCameraOrbitController cameraOrbitController;
    [SerializeField] DrawbacksOfRutherfordModel drawbacksOfRutherfordModel;

    void OnEnable()
    {
        ShowSolarModel();
    }

    /// <summary>
    /// Position and rotation are reset along with distance, so the view does not keep any orbit
    /// left over from the other model; the default distances are 50 here and 10 for the atomic
    /// model.
    /// </summary>
    public void ShowSolarModel()
    {
        cameraOrbitController.distance = solarModelCameraDistance;
        mainCamera.transform.position = initCameraPosition;
        mainCamera.transform.rotation = Quaternion.Euler(initCameraRotation);
        atomicModelGO.SetActive(false);
        solarModelGO.SetActive(true);
    }

    public void ShowAtomicModel()
    {
        cameraOrbitController.distance = atomicModelCameraDistance;
        mainCamera.transform.position = initCameraPosition;
        mainCamera.transform.rotation = Quaternion.Euler(initCameraRotation);
        solarModelGO.SetActive(false);
        atomicModelGO.SetActive(true);
    }

    public void StartRutherfordsModelDrawbackAnimation()
    {
        // Only raises the flag; the animation itself is left to DrawbacksOfRutherfordModel.
        drawbacksOfRutherfordModel.start = true;
    }
}
