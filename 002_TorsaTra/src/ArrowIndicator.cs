/*
 * Draws a two-point line from startPoint to endPoint and keeps an optional arrowhead at the end,
 * pointing along the line. Both are scaled so they hold a steady on-screen size as the main camera
 * moves away. The arrowhead's material alpha fades as this object turns away from the camera.
 * Start caches the main camera, the LineRenderer, and the arrowhead's starting x scale and
 * material. Update then repositions, resizes and fades, in that order, each frame. If the
 * Cinemachine camera field or the main camera is missing, Start returns before caching, and Update
 * does nothing.
 */
using UnityEngine;
using Unity.Cinemachine;

public class ArrowIndicator : MonoBehaviour
{
    public CinemachineCamera cinemachineCamera;
    public Transform startPoint; // Start of the arrow
    public Transform endPoint;   // End of the arrow
    public Transform arrowHead;  // Optional arrowhead object
    public float sizeMultiplier = 0.1f;
    public float fadeAngle = 90f;  // Angle of maximum fade
    public float fadeSpeed = 5f;   // Speed of fade transition

    private LineRenderer lineRenderer;
    public float width = 0.1f;
    private Material arrowMaterial;
    /// <summary>
    /// The arrowhead's x scale as read in Start. Each frame the arrowhead is set to desiredSize
    /// times this value on all three axes, so its original y and z proportions are not kept.
    /// </summary>
    private float initialArrowScale;
    private Camera activeCamera;

    void Start()
    {
        if (!cinemachineCamera)
        {
            Debug.LogError("Cinemachine Virtual Camera is not assigned.");
            return;
        }

        activeCamera = Camera.main;

        if (!activeCamera)
        {
            Debug.LogError("Main Camera is not found in the scene.");
            return;
        }

        // The LineRenderer is expected on this same GameObject, because the update methods use it
        // without checking.
        lineRenderer = GetComponent<LineRenderer>();

        if (arrowHead)
        {
            initialArrowScale = arrowHead.localScale.x;
            // Reading Renderer.material gives this renderer its own material instance, so the
            // alpha fade changes only this arrowhead.
            arrowMaterial = arrowHead.GetComponent<Renderer>().material;
            UpdateArrowHeadRotation();
        }
    }

    void Update()
    {
        if (!activeCamera) return;

        UpdateLineRendererPositions();
        UpdateSizeBasedOnDistance();
        UpdateVisibilityBasedOnRotation();
    }

    void UpdateLineRendererPositions()
    {
        if (startPoint && endPoint)
        {
            lineRenderer.SetPosition(0, startPoint.position);
            lineRenderer.SetPosition(1, endPoint.position);

            if (arrowHead)
            {
                arrowHead.position = endPoint.position;
                UpdateArrowHeadRotation();
            }
        }
    }

    void UpdateArrowHeadRotation()
    {
        if (startPoint && endPoint && arrowHead)
        {
            Vector3 direction = (endPoint.position - startPoint.position).normalized;
            arrowHead.rotation = Quaternion.LookRotation(direction);
            // LookRotation aims local z along the line. The extra 90 degree turn about local x
            // then moves local y onto that direction, so the head's y axis points from start to
            // end.
            arrowHead.rotation *= Quaternion.Euler(90, 0, 0); // Adjust to point correctly
        }
    }

    void UpdateSizeBasedOnDistance()
    {
        if (startPoint)
        {
            // Example: a 60 degree field of view gives tan(30°) ≈ 0.577. At distance 10 with
            // sizeMultiplier 0.1, desiredSize is 10 × 0.577 × 0.1 = 0.577, growing linearly with
            // distance.
            float tanFov = Mathf.Tan(activeCamera.fieldOfView * Mathf.Deg2Rad * 0.5f);
            float desiredSize = Vector3.Distance(activeCamera.transform.position, startPoint.position) * tanFov * sizeMultiplier;

            // width is a multiplier; 0.577 * 0.1 gives 0.0577.
            lineRenderer.startWidth = desiredSize * width;
            lineRenderer.endWidth = desiredSize * width;

            if (arrowHead)
            {
                float arrowSize = desiredSize * initialArrowScale;
                arrowHead.localScale = new Vector3(arrowSize, arrowSize, arrowSize);
            }
        }
        else
        {
            // With no startPoint the whole GameObject is deactivated, which also stops Update
            // until something re-enables it.
            gameObject.SetActive(false);
        }
    }

    void UpdateVisibilityBasedOnRotation()
    {
        Vector3 directionToCamera = (activeCamera.transform.position - transform.position).normalized;
        float angle = Vector3.Angle(transform.forward, directionToCamera);

        // Example with fadeAngle 90: an angle of 0 gives alpha 1, 45 gives 0.5, and 90 or more
        // gives 0.
        float targetAlpha = Mathf.Clamp01((fadeAngle - angle) / fadeAngle); // Fades to 0 when nearing fadeAngle

        if (arrowMaterial)
        {
            Color color = arrowMaterial.color;
            // Each frame moves alpha a fraction deltaTime × fadeSpeed of the remaining gap. At 60
            // fps with fadeSpeed 5, that is about 8% per frame.
            color.a = Mathf.Lerp(color.a, targetAlpha, Time.deltaTime * fadeSpeed); // Smooth fade transition
            arrowMaterial.color = color;
        }
    }
}
