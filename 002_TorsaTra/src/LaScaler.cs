/*
 * Lets the player stretch the object's depth by dragging with the left mouse button held, easing
 * the scale toward a clamped target and reporting the resulting length.
 */
using System;
using UnityEngine;

public class LaScaler : MonoBehaviour
{
    public float scaleSpeed = 0.1f; // Speed of scaling
    public Vector3 minScale = new Vector3(0.1f, 0.1f, 0.1f); // Minimum scale
    public Vector3 maxScale = new Vector3(5f, 5f, 5f); // Maximum scale
    public event System.Action<float> OnLaChange;
    public float scaleFactor = 10f;
    protected Vector3 initMousePosition;
    private Vector3 targetScale;

    void OnEnable()
    {
        targetScale = transform.localScale;
        // Reports half the z scale times scaleFactor: a z scale of 2 with the default factor of 10
        // gives 10.
        OnLaChange?.Invoke(transform.localScale.z*scaleFactor/2);
    }

    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            // Horizontal mouse movement drives the change, but only targetScale.z keeps it; x and
            // y are reset each frame to the current scale within bounds.
            float mouseDeltaY = Input.GetAxis("Mouse X") * scaleSpeed;
            targetScale += Vector3.one * mouseDeltaY;
            targetScale.x = Mathf.Clamp(transform.localScale.x, minScale.x, maxScale.x);
            targetScale.y = Mathf.Clamp(transform.localScale.y, minScale.y, maxScale.y);
            targetScale.z = Mathf.Clamp(targetScale.z, minScale.z, maxScale.z);
            OnLaChange?.Invoke(transform.localScale.z * scaleFactor/2);
        }
        // Runs every frame even without input, so the scale keeps easing toward the target after
        // the button is released.
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.deltaTime * 5);
    }
}
