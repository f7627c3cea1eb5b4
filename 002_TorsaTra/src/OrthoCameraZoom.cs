/*
 * Maps a UI slider to the camera's orthographic size by interpolating linearly between minSize and
 * maxSize.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrthoCameraZoom : MonoBehaviour
{
    [Header("References")]
    public Camera orthoCamera; 
    public Slider zoomSlider; 

    [Header("Zoom Range")]
    public float minSize = 5f;
    public float maxSize = 20f;

    void Start()
    {
        orthoCamera.orthographic = true;
        // Applies the slider's current value once before listening, so the camera matches the
        // slider from the first frame.
        UpdateCameraSize(zoomSlider.value);

        zoomSlider.onValueChanged.AddListener(UpdateCameraSize);
    }

    void UpdateCameraSize(float sliderValue)
    {
        // Mathf.Lerp clamps its input to 0..1; with the defaults, a slider value of 0.5 gives a
        // size of 12.5.
        orthoCamera.orthographicSize = Mathf.Lerp(minSize, maxSize, sliderValue);
    }
}
