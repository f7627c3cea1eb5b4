/*
 * Each frame, a ray is cast along the first segment of the input line, and a second line is drawn
 * from the hit point, either straight to the focal point in ideal lens mode or along a direction
 * from Snell's law. The refracted line is cleared when the ray misses or when total internal
 * reflection occurs. Update drives everything and calls Refract and DrawRefractedLine, using only
 * the inspector fields as shared state.
 */
using TMPro;
using UnityEngine;

namespace _SSC.Script.Physic.Chapter9
{
    public class ConcaveRefractionControllers : MonoBehaviour
    {
        public LineRenderer inputLineRenderer;
        public Transform focalPoint;
        public LineRenderer refractedLineRenderer;

        [Header("Lens Settings")]
        public bool useIdealLensMode = true;
        public float fromRefractiveIndex = 1.0f;
        [Tooltip("Denser medium has higher value, farer medium has lower value")]
        public float toRefractiveIndex = 1.5f;
        [Header("Refraction")]
        public float maxRefractLength = 20f;
        public bool isReflective = true;

        // Update is called once per frame
        void Update()
        {
            // Two points are needed to define the ray direction.
            if (inputLineRenderer == null || inputLineRenderer.positionCount < 2) return;

            Vector3 startPoint = inputLineRenderer.GetPosition(0);
            Vector3 direction = (inputLineRenderer.GetPosition(1) - startPoint).normalized;

            if (Physics.Raycast(startPoint, direction, out RaycastHit hit, Mathf.Infinity))
            {
                // When the surface is not reflective, the input line is cut to two points ending
                // exactly at the hit.
                if (isReflective == false && inputLineRenderer != null && inputLineRenderer.positionCount >= 2)
                {
                   
                    inputLineRenderer.positionCount = 2;
                    inputLineRenderer.SetPosition(0, startPoint);
                    inputLineRenderer.SetPosition(1, hit.point);
                }
                Vector3 incidentPoint = hit.point;
                Vector3 normal = hit.normal;

                // The object is moved to the incident point only when it is first activated, not
                // on every later frame.
                if (!refractedLineRenderer.gameObject.activeInHierarchy)
                {
                    refractedLineRenderer.gameObject.SetActive(true);
                    refractedLineRenderer.transform.position = incidentPoint;
                }
                if (useIdealLensMode && focalPoint != null)
                {
                    Vector3 desiredRefractedDir = (focalPoint.position - incidentPoint).normalized;
                    DrawRefractedLine(incidentPoint, desiredRefractedDir);
                }
                else if (Refract(direction, normal, fromRefractiveIndex, toRefractiveIndex, out Vector3 refractDir))
                {
                    DrawRefractedLine(incidentPoint, refractDir);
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

        void DrawRefractedLine(Vector3 startPoint, Vector3 direction)
        {

             refractedLineRenderer.positionCount = 2;
             refractedLineRenderer.SetPosition(0, startPoint);
             // In ideal mode the end is the focal point itself, so the direction argument and
             // maxRefractLength have no effect.
             refractedLineRenderer.SetPosition(1, useIdealLensMode && focalPoint != null ? focalPoint.position : startPoint + direction * maxRefractLength);
        }

        static bool Refract(Vector3 incident, Vector3 normal, float n1, float n2, out Vector3 refracted)
        {
            incident = incident.normalized;
            normal = normal.normalized;

            // Here k is eta squared times sin squared of the incidence angle. For example, n1 =
            // 1.5, n2 = 1.0 and cosTheta = 0.5 give k = 2.25 × 0.75 = 1.6875, which is above 1, so
            // total internal reflection occurs and the method returns false.
            float eta = n1 / n2;

            float cosTheta = -Vector3.Dot(normal, incident);
            float k = eta * eta * (1.0f - cosTheta * cosTheta);

            if (k > 1f)
            {
                refracted = Vector3.zero;
                return false;
            }
                refracted = eta * incident + (eta * cosTheta - Mathf.Sqrt(1.0f - k)) * normal;
            return true;
        }

    }

}
