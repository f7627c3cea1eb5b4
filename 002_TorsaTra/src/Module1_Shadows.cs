using UnityEngine;

/// <summary>
/// Module 1: Light Propagation and Shadows
/// Uses straight ray vectors to visualize the geometric blockage of light source emission.
/// </summary>
public class Module1_Shadows : MonoBehaviour
{
    public Transform lightSource; // The light source point, e.g., (0, 0)
    public Transform obstacle;    // The obstacle AB with a dot matrix pattern
    public Transform screenWall;  // The wall where the shadow is projected

    public LineRenderer rayTop;   // Line renderer for light source emitting tangentially to top corner
    public LineRenderer rayBottom;// Line renderer for light source emitting tangentially to bottom corner

    [Header("--- Shadow Visual ---")]
    public Transform shadowSprite;
    /// <summary>
    /// Recomputed every frame so dragging the torch, obstacle or wall updates the shadow at once.
    /// </summary>
    void Update()
    {
        Vector3 S = lightSource.position;
        Vector3 center = obstacle.position;

        // 1. Calculate the top and bottom of obstacle AB.
        float halfHeight = obstacle.localScale.y / 2f;
        Vector3 pointA = center + Vector3.up * halfHeight;   // Top
        Vector3 pointB = center - Vector3.up * halfHeight;   // Bottom

        // 2. TRACING: Find shadow
        // Extend paths in a straight line from S, tangent to A and B. These extended lines form the shadow boundaries on the shadow plane.
        float wallX = screenWall.position.x; // Get the x-coordinate of screenWall
        // A ray with no horizontal travel makes dir.x zero in ProjectRay and gives infinity or
        // NaN.
        Vector3 hitTop = ProjectRay(S, pointA, wallX);
        
        // Update Top Ray (S -> A -> Wall): Draw ray path from the light source S through A at the obstacle top, extending to the screen wall.
        rayTop.SetPosition(0, S);
        rayTop.SetPosition(1, pointA);
        rayTop.SetPosition(2, hitTop);

        // same as above, but a line through the bottom edge
        Vector3 hitBottom = ProjectRay(S, pointB, wallX);
        rayBottom.SetPosition(0, S);
        rayBottom.SetPosition(1, pointB);
        rayBottom.SetPosition(2, hitBottom);

        // 3. Size and place the shadow between the two hit points on the wall.
        float shadowHeight = Mathf.Abs(hitTop.y - hitBottom.y);
        // Sits 0.05 units in front of the wall plane so the shadow is not hidden by the wall;
        // uniform scale keeps the sprite square.
        shadowSprite.position = new Vector3(wallX - 0.05f, (hitTop.y + hitBottom.y) / 2f, 0);
        shadowSprite.localScale = new Vector3(shadowHeight, shadowHeight, 1);
    }

    // Ray Projection: Extend the line segment from start through the given point to the target X coordinate.
    Vector3 ProjectRay(Vector3 start, Vector3 through, float targetX)
    {
        Vector3 dir = (through - start).normalized;
        // t is the distance along the unit direction that reaches targetX; e.g. start x 0, wall x
        // 6 and dir.x 0.6 give t = 10.
        float t = (targetX - start.x) / dir.x;
        return start + dir * t;
    }
}
