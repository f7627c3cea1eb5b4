using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Allows a wall object to be positioned along the X-axis using a UI slider.
/// </summary>
public class SliderControlledWall : MonoBehaviour
{
    [Header("Depth Settings")]
    public float minZ = 5f;
    public float maxZ = 20f;

    [Header("UI Reference")]
    public Slider depthSlider;

    /// <summary>
    /// Initializes the slider configuration and listeners.
    /// </summary>
    void Start()
    {
        // Initialize slider parameters if present
        if (depthSlider != null)
        {
            depthSlider.minValue = minZ;
            depthSlider.maxValue = maxZ;
            
            // Set initial value based on the wall's current X position
            depthSlider.value = -transform.position.x;

            // Add listener to react to slider value changes
            depthSlider.onValueChanged.AddListener(OnSliderChanged);
        }
    }

    /// <summary>
    /// Callback function triggered when the slider value changes.
    /// Updates the wall's X position while keeping Y and Z coordinates unchanged.
    /// </summary>
    /// <param name="val">The new slider value.</param>
    public void OnSliderChanged(float val)
    {
        Vector3 pos = transform.position;
        // Negated again to match the mapping used at startup.
        transform.position = new Vector3(-val, pos.y, pos.z);
    }
}
