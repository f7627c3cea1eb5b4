/*
 * Drives a split-screen view with one half per train, and each half has an internal and an
 * external camera; only the cameras of the current mode are enabled. Start finds both trains by
 * scene name, assigns the viewport halves and enables one pair. Each frame the external cameras
 * ease toward a fixed world offset from their train and aim at it, while the internal cameras are
 * left as they are. SetViewMode switches which pair is enabled.
 */
using UnityEngine;

public class CameraControllers2 : MonoBehaviour
{
    [Header("Camera Settings")]
    public Camera leftInternalCamera;
    public Camera leftExternalCamera;
    public Camera rightInternalCamera;
    public Camera rightExternalCamera;
    public enum ViewMode { Internal, External }
    [Header("View Settings")]
    public ViewMode currentViewMode = ViewMode.External;
    public float cameraDistance = 10f;
    public float cameraHeight = 5f;
    public float cameraAngle = 30f;

    [Header("Follow Settings")]
    public float followSmoothness = 5f;

    private Transform leftTrain;
    private Transform rightTrain;

    void Start()
    {
        // The scene must contain GameObjects named exactly "LeftTrain" and "RightTrain" when Start
        // runs, or reading .transform fails.
        leftTrain = GameObject.Find("LeftTrain").transform;
        rightTrain = GameObject.Find("RightTrain").transform;

        // Split screen: left train on the left half, right train on the right half
        leftInternalCamera.rect = new Rect(0f, 0f, 0.5f, 1f);
        leftExternalCamera.rect = new Rect(0f, 0f, 0.5f, 1f);
        rightInternalCamera.rect = new Rect(0.5f, 0f, 0.5f, 1f);
        rightExternalCamera.rect = new Rect(0.5f, 0f, 0.5f, 1f);

        UpdateCameras();
    }

    void Update()
    {
        UpdateCameraPositions();
    }

    void UpdateCameraPositions()
    {
        // With the defaults (30°, 10, 5), tilting (0,0,-10) by 30° about X gives (0,5,-8.66), and
        // adding the height puts the camera at (0,10,-8.66) from the train in world axes, so it
        // does not turn with the train.
        Vector3 offset = Quaternion.Euler(cameraAngle, 0f, 0f) * Vector3.back * cameraDistance + Vector3.up * cameraHeight;
        
        if (currentViewMode == ViewMode.External)
        {
            // Update left camera
            Vector3 leftTargetPos = leftTrain.position + offset;
            // The Lerp factor is followSmoothness times deltaTime, so 5 × 0.02 = 0.1 closes a
            // tenth of the gap each frame; Lerp clamps any factor above 1, which snaps the camera
            // to the target.
            leftExternalCamera.transform.position = Vector3.Lerp(leftExternalCamera.transform.position, leftTargetPos, followSmoothness * Time.deltaTime);
            leftExternalCamera.transform.LookAt(leftTrain);

            // Update right camera
            Vector3 rightTargetPos = rightTrain.position + offset;
            rightExternalCamera.transform.position = Vector3.Lerp(rightExternalCamera.transform.position, rightTargetPos, followSmoothness * Time.deltaTime);
            rightExternalCamera.transform.LookAt(rightTrain);
        }
    }

    public void SetViewMode(ViewMode mode)
    {
        currentViewMode = mode;
        UpdateCameras();
    }

    void UpdateCameras()
    {
        leftInternalCamera.gameObject.SetActive(currentViewMode == ViewMode.Internal);
        leftExternalCamera.gameObject.SetActive(currentViewMode == ViewMode.External);
        rightInternalCamera.gameObject.SetActive(currentViewMode == ViewMode.Internal);
        rightExternalCamera.gameObject.SetActive(currentViewMode == ViewMode.External);
    }
}
