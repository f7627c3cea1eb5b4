/*
 * Reads the incoming ray from another LineRenderer's first two points, casts it into the scene,
 * and draws a refracted ray from the hit point using Snell's law. When isReflective is false it
 * also trims the incoming line to end at the hit. If nothing is hit, or the angle gives total
 * internal reflection, the refracted line is emptied. Index changes through
 * SetMediumRefractionIndexValue take effect on the next Update.
 */
using UnityEngine;

public class RefractionController : MonoBehaviour
{
    [Header("Input Source")]

    public LineRenderer inputLineRenderer;        // The other LineRenderer (incoming ray)

    [Header("Medium Indices Index Value")]

    [Tooltip("Denser medium has higher value, farer medium has lower value")]
    public float fromRefractiveIndex = 1.0f;
    [Tooltip("Denser medium has higher value, farer medium has lower value")]
    public float toRefractiveIndex = 1.5f;

    public LineRenderer refractedLineRenderer;
    [Header("Refraction")]
    public float maxRefractLength = 20f;
    public bool isReflective = true;

    [SerializeField]
    private Transform tangentBar;


    void Update()
    {
        // A start and a second point are needed to get a direction.
        if (inputLineRenderer == null || inputLineRenderer.positionCount < 2)
            return;

        Vector3 origin = inputLineRenderer.GetPosition(0);
        Vector3 direction = (inputLineRenderer.GetPosition(1) - origin).normalized;

        // Unlimited range, so the surface is found whatever the incoming line's length.
        if (Physics.Raycast(origin, direction, out RaycastHit hit, Mathf.Infinity))
        {

            if (!isReflective)
            {
                if (inputLineRenderer != null && inputLineRenderer.positionCount >= 2)
                {
                    // Cuts off any later bounce points so the incoming line stops at the surface.
                    inputLineRenderer.positionCount = 2;
                    inputLineRenderer.SetPosition(0, origin);
                    inputLineRenderer.SetPosition(1, hit.point);
                }
            }

            if (tangentBar != null)
            {
                tangentBar.transform.position = hit.point;
            }
            
            Vector3 hitPoint = hit.point;
            Vector3 normal = hit.normal;

            if (!refractedLineRenderer.gameObject.activeInHierarchy)
            {
                refractedLineRenderer.gameObject.SetActive(true);
                // For Visual Purpose
                refractedLineRenderer.transform.localPosition = hitPoint;
            }

            // ---- Refraction logic ----
            if (Refract(direction, normal, fromRefractiveIndex, toRefractiveIndex, out Vector3 refractedDir))
            {
                refractedLineRenderer.positionCount = 2;
                refractedLineRenderer.SetPosition(0, hitPoint);
                refractedLineRenderer.SetPosition(1, hitPoint + refractedDir * maxRefractLength);
            }
            else
            {
                refractedLineRenderer.positionCount = 0;
            }
        }
        else
        {
            refractedLineRenderer.positionCount = 0;
        }
    }

    /// <summary>
    /// Vector form of Snell's law; cosI assumes the normal faces against the incident ray, and k is
    /// the squared sine of the refracted angle, so k above 1 means total internal reflection.
    /// Example: from 1.0 into 1.5 at 30° incidence gives eta 0.667, k 0.111 and about 19.5°
    /// refraction; from 1.5 into 1.0 at 60° gives k 1.69, so it returns false.
    /// </summary>
    bool Refract(Vector3 incident, Vector3 normal, float n1, float n2, out Vector3 refracted)
    {
        incident = incident.normalized;
        normal = normal.normalized;
        float eta = n1 / n2;

        float cosI = -Vector3.Dot(normal, incident);
        float k = eta * eta * (1f - cosI * cosI);

        if (k > 1f)
        {
            refracted = Vector3.zero;
            return false;
        }

        refracted = eta * incident + (eta * cosI - Mathf.Sqrt(1f - k)) * normal;
        return true;
    }

    public void SetMediumRefractionIndexValue(float fromMediumIndex, float toMediumIndex)
    {
        fromRefractiveIndex = fromMediumIndex;
        toRefractiveIndex = toMediumIndex;
    }
}
