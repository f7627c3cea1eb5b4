/*
 * Lets the player stretch the object's width by dragging with the left mouse button held, easing
 * the scale toward a clamped target and reporting the resulting length.
 */
using System;
using UnityEngine;

public class LbScaler : MonoBehaviour
{
    public float scaleSpeed = 0.1f; // Speed of scaling
    public Vector3 minScale = new Vector3(0.1f, 0.1f, 0.1f); // Minimum scale
    public Vector3 maxScale = new Vector3(5f, 5f, 5f); // Maximum scale
    public event System.Action<float> OnLbChange;
    public float scaleFactor = 10f;
    protected Vector3 initMousePosition;
    private Vector3 targetScale;

    void OnEnable()
    {
        targetScale = transform.localScale;
        // Reports half the x scale times scaleFactor: an x scale of 1 with the default factor of
        // 10 gives 5.
        OnLbChange?.Invoke(transform.localScale.x * scaleFactor / 2);
    }

    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            // Vertical mouse movement drives the change, but only targetScale.x keeps it; y and z
            // are reset each frame to the current scale within bounds.
            float mouseDeltaY = Input.GetAxis("Mouse Y") * scaleSpeed;
            targetScale += Vector3.one * mouseDeltaY;
            targetScale.x = Mathf.Clamp(targetScale.x, minScale.x, maxScale.x);
            targetScale.y = Mathf.Clamp(transform.localScale.y, minScale.y, maxScale.y);
            targetScale.z = Mathf.Clamp(transform.localScale.z, minScale.z, maxScale.z);
            // The reported value comes from the current scale, which lags the target while the
            // Lerp below catches up.
            OnLbChange?.Invoke(transform.localScale.x * scaleFactor / 2);
        }
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.deltaTime * 5);
    }
}
