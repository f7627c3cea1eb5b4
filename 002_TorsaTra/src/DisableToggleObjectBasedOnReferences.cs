using UnityEngine;

/// <summary>
/// This reacts only to its own GameObject being enabled or disabled. targetObject is hidden while
/// this is active and shown again otherwise.
/// </summary>
public class DisableToggleObjectBasedOnReferences : MonoBehaviour
{
    // Reference to the UI GameObject to toggle
    public GameObject targetObject;

    // When the virtual camera becomes active, toggle the UI GameObject
    private void OnEnable()
    {
        if (targetObject != null)
        {
            targetObject.SetActive(false); // Deactivate the UI element when the camera is active
        }
    }

    // Reset the toggle when the camera is deactivated
    private void OnDisable()
    {
        if (targetObject != null)
        {
            targetObject.SetActive(true); // Reactivate the UI element when the camera is inactive
        }
    }
}
