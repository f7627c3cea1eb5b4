/*
 * Each frame, reads the direction of a ray from the first two points of an input line, raycasts
 * along it and draws a second line from the hit point. In ideal-lens mode with a focal point set,
 * that line aims at the focal point. Otherwise Refract bends the ray by Snell's law using the two
 * refractive indices. The line is hidden on total internal reflection or when nothing is hit.
 * RealLandInvertedConvex switches useIdealLensMode off when its lens result is infinite or
 * undefined.
 */
namespace _SSC.Script.Physic.Chapter9
{
    using UnityEngine;
    
    public class RefractionControllers : MonoBehaviour
    {
        [Header("Lens Settings")] 
        public bool useIdealLensMode = true;
        public float fromRefractiveIndex = 1f; // From air to convex lens
        [Tooltip("Denser medium has higher value, farer medium has lower value")]
        public float toRefractiveIndex = 1.5f; // Refractive index of convex lens
        
        public LineRenderer inputLineRenderer;
        public Transform focalPoint;
        
        public LineRenderer refractedLineRenderer;
        [Header("Refraction")]
        public float maxRefractLength = 20f;
        
        public bool isReflective = true;
        
        private void Update()
        {
            // At least two points are needed to derive a direction; without them the refracted
            // line is left as it was.
            if (!inputLineRenderer || inputLineRenderer.positionCount < 2)
            {
                return;
            }
            
            var rayStart = inputLineRenderer.GetPosition(0);
            var rayDir = (inputLineRenderer.GetPosition(1) - rayStart).normalized;
            
            // --- Detect hit on the lens ---
            if (Physics.Raycast(rayStart, rayDir, out var hit, Mathf.Infinity))
            {
                // Ensure input is always defined (used by both ideal and physical modes)
                if (!isReflective && inputLineRenderer && inputLineRenderer.positionCount >= 2)
                {
                    // When not reflective, the input line is cut to end at the hit. Its second
                    // point stays on the same ray, so next frame's direction is unchanged.
                    inputLineRenderer.positionCount = 2;
                    inputLineRenderer.SetPosition(0, rayStart);
                    inputLineRenderer.SetPosition(1, hit.point);
                }

                // 1. Hit Position
                var hitPoint = hit.point;
                var normal = hit.normal;
                
                // 2. Show/update the surface hit indicator
                if (!refractedLineRenderer.gameObject.activeInHierarchy)
                {
                    // The indicator object is placed only when it is first activated. Its drawn
                    // points come from DrawRefractedLine on every frame with a hit.
                    refractedLineRenderer.gameObject.SetActive(true);
                    refractedLineRenderer.transform.localPosition = hitPoint;
                }
                
                if (useIdealLensMode && focalPoint)
                {
                    // --- Ideal Convex Lens Rule ---
                    // Refracted ray always points toward the focal point
                    var targetDir = (focalPoint.position - hitPoint).normalized;
                    DrawRefractedLine(hitPoint, targetDir);
                }
                else
                {
                    // --- Physical Refraction (Snell's Law) ---
                    // 3. Compute Refracted Ray using Snell's Law
                    if (Refract(rayDir, normal, fromRefractiveIndex, toRefractiveIndex, out var refractedDir))
                    {
                        DrawRefractedLine(hitPoint, refractedDir);
                    }
                    else
                    {
                        // Total internal reflection: hide the refracted line
                        refractedLineRenderer.positionCount = 0;
                    }
                }
            }
            else
            {
                refractedLineRenderer.positionCount = 0;
            }
        }
        
        private void DrawRefractedLine(Vector3 startPoint, Vector3 direction)
        {
            refractedLineRenderer.positionCount = 2;
            refractedLineRenderer.SetPosition(0, startPoint);
            // The line extends maxRefractLength along direction, which both callers pass
            // normalized.
            refractedLineRenderer.SetPosition(1, startPoint + direction * maxRefractLength);
        }
        
        // --- Snell's Law to compute refraction direction ---
        private static bool Refract(Vector3 incident, Vector3 normal, float n1, float n2, out Vector3 refracted)
        {
            // Uses the vector form of Snell's law with eta = n1/n2. cosI is positive when the
            // normal faces back toward the ray, as raycast normals do. For n1 = 1 and n2 = 1.5 at
            // 30°, sinT2 ≈ 0.444 × 0.25 ≈ 0.111, a refraction angle of about 19.47°. For n1 = 1.5
            // and n2 = 1 at 60°, sinT2 = 1.6875 > 1, so false is returned.
            incident = incident.normalized;
            normal = normal.normalized;
            var eta = n1 / n2;
            var cosI = -Vector3.Dot(normal, incident);
            var sinT2 = eta * eta * (1f - cosI * cosI);
            if (sinT2 > 1f)
            {
                refracted = Vector3.zero;
                return false; // Total Internal Reflection
            }
            // Adds the incident scaled by eta to a normal term that sets the transmitted angle,
            // which gives a unit vector because both inputs are normalized.
            refracted = eta * incident + (eta * cosI - Mathf.Sqrt(1f - sinT2)) * normal;
            return true;
        }
    }
}
