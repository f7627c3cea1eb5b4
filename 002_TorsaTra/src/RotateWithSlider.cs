using UnityEngine;
using UnityEngine.UI;

public class RotateWithSlider : MonoBehaviour
{
    public Slider rotationSlider; // Reference to the UI slider
    public Transform target;      // The object you want to rotate

    private void Start()
    {
        // Listen for changes to the slider value
        rotationSlider.onValueChanged.AddListener(RotateObject);
    }

    /// <summary>
    /// The rotation is absolute about local X, not cumulative: a slider value of 0.5 gives 50
    /// degrees.
    /// </summary>
    private void RotateObject(float value)
    {
        // Set the rotation of the object based on the slider value
        target.localRotation = Quaternion.AngleAxis(value * 100, Vector3.right); // Rotate along the X-axis
    }
}
