/*
 * While the left button is held, vertical mouse movement grows or shrinks a clamped target scale.
 * The object eases toward that target every frame, and scale.x * scaleFactor / 2 is reported
 * through OnRChange.
 */
using UnityEngine;

public class RScaler : MonoBehaviour
{
    public float scaleSpeed = 0.1f;

    public Vector3 minScale = new Vector3(0.1f, 0.1f, 0.1f);
    public Vector3 maxScale = new Vector3(3.5f, 3.5f, 3.5f);

    public float scaleFactor = 10f;

    protected Vector3 initMousePosition;

    public event System.Action<float> OnRChange;

    private Vector3 targetScale;

    /// <summary>
    /// Resetting the target to the current scale on enable prevents a jump. The report here reaches
    /// only subscribers added before enable. For example, scale 1 with factor 10 reports 5.
    /// </summary>
    private void OnEnable()
    {
        targetScale = transform.localScale;
        OnRChange?.Invoke(transform.localScale.x * scaleFactor / 2f);
    }

    private void Update()
    {
        if (Input.GetMouseButton(0))
        {
            // Get mouse Y delta
            float delta = Input.GetAxis("Mouse Y") * scaleSpeed;

            // Apply scale based on delta
            targetScale += Vector3.one * delta;

            targetScale.x = Mathf.Clamp(targetScale.x, minScale.x, maxScale.x);
            targetScale.y = Mathf.Clamp(transform.localScale.y, minScale.y, maxScale.y);
            targetScale.z = Mathf.Clamp(targetScale.z, minScale.z, maxScale.z);

            // The reported value uses the current scale, not the target, so it trails the easing.
            OnRChange?.Invoke(transform.localScale.x * scaleFactor / 2f);
        }

        // This runs even with the button released, so the scale keeps settling toward the target.
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.deltaTime * 5f); // Smooth transition
    }

}
