using UnityEngine;
using UnityEngine.UI;


public class ArrowAligners : MonoBehaviour
{
    public GameObject arrow;

    // Method to make the arrow face a target transform's position
    public void LookAt(Transform targetTransform)
    {
        if (arrow == null || targetTransform == null)
        {
            Debug.LogWarning("Arrow GameObject or target Transform is not assigned.");
            return;
        }

        // Only the arrow's rotation changes, turning its forward axis toward the target's world
        // position.
        arrow.transform.LookAt(targetTransform.position);
    }
}
