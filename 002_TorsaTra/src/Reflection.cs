using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the Z-axis rotation of the arc transform using a UI slider.
/// </summary>
public class Reflection : MonoBehaviour
{
    public string definition;
    public Slider angle;

    [SerializeField] private Transform arcTransform;
    [SerializeField] private ReflectionController reflectionController;

    public ReflectionController ReflectionController => reflectionController;

    /// <summary>
    /// Gets the current euler angles of the arc transform.
    /// </summary>
    /// <returns>The euler angles.</returns>
    public Vector3 GetArcTransform()
    {
        return arcTransform.eulerAngles;
    }

    /// <summary>
    /// Initializes default configurations and range properties.
    /// </summary>
    void Start()
    {
        if (angle != null)
        {
            angle.minValue = 5f;
            angle.maxValue = 80f;
            // Initialize angle with negative slider value
            angle.value = -angle.minValue;
            ReflectionController.SetAngleZ(angle.value);
        }
    }

    /// <summary>
    /// Continuously updates the arc rotation in real-time as the slider value changes.
    /// </summary>
    void Update()
    {
        // Use negative slider value to perfectly align slider movement direction with scene rotation
        SetArcTransform(-angle.value);
    }

    /// <summary>
    /// Sets the Z-axis rotation transform and syncs the Z-angle controller.
    /// </summary>
    /// <param name="rotationValue">The rotation value in degrees to set.</param>
    public void SetArcTransform(float rotationValue)
    {
        // Keep the current X and Y rotation and set Z from the given value
        Vector3 currentEuler = arcTransform.eulerAngles;
        arcTransform.eulerAngles = new Vector3(currentEuler.x, currentEuler.y, -rotationValue);
        
        ReflectionController.SetAngleZ(rotationValue);
    }
}
