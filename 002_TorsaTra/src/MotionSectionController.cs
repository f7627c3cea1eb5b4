/*
 * Each time this object is enabled it hides both motion sub-sections; the camera position and
 * rotation fields are not read here.
 */
using UnityEngine;

public class MotionSectionController : MonoBehaviour
{
    public GameObject nonPeriodicMotionSection;
    public GameObject nonSimpleHarmonicMotionSection;
    public Vector3 mainCameraInitPosition;
    public Vector3 mainCameraInitRotation;

    private void OnEnable()
    {
        nonPeriodicMotionSection.SetActive(false);
        nonSimpleHarmonicMotionSection.SetActive(false);
    }
}
