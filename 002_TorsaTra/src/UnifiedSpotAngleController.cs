using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller script for dynamically managing the spot angle of a light source via a UI slider.
/// </summary>
public class UnifiedSpotAngleController : MonoBehaviour
{
    [Header("Target Light")]
    public Light spotLight; // The light whose spot angle will be controlled
    
    [Header("UI Control")]
    public Slider sizeSlider; // The UI slider used for controlling the spot angle
    /// <summary>
    /// Inner cone angle is kept this many degrees narrower than the outer one.
    /// </summary>
    private float _angleDifference = 10f; // The difference between the outer and inner spot angles

    /// <summary>
    /// Initializes the scene configuration, setting the light and slider values.
    /// </summary>
    void Start()
    {
        // Ensure the light reference is set
        if (spotLight == null)
        {
            // Falls back to a Light on the same object; if that is also missing, line 429 throws.
            spotLight = GetComponent<Light>();
        }

        // Configure the slider if it is present
        if (sizeSlider != null)
        {
            // The minimum of 11 keeps outer minus 10 positive, so the Max clamp below never
            // engages through the slider.
            sizeSlider.minValue = _angleDifference + 1f;
            sizeSlider.maxValue = 100f;
            // Setting value before AddListener keeps this first assignment from firing
            // OnSizeChanged.
            sizeSlider.value = spotLight.spotAngle;

            // Add a listener to trigger angle changes when the slider value is modified
            sizeSlider.onValueChanged.AddListener((val) => OnSizeChanged(val));
        }
    }

    /// <summary>
    /// Update function called when the slider value changes.
    /// Adjusts the light's outer and inner spot angles.
    /// </summary>
    /// <param name="outerVal">The new outer spot angle from the slider.</param>
    public void OnSizeChanged(float outerVal)
    {
        spotLight.spotAngle = outerVal;
        // Ensure inner angle cannot go below zero
        spotLight.innerSpotAngle = Mathf.Max(0, outerVal - _angleDifference);
    }
}
