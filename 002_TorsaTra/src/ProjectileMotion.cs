/*
 * Base for projectile classes: from launch speed v, angle in degrees, gravity g and time t it
 * gives the velocity parts, the position from launch, the flight angle and the peak height, using
 * the drag-free formulas.
 */
using UnityEngine;

public abstract class ProjectileMotion : MonoBehaviour
{
    protected float t;
    protected float angleInDegrees;
    protected float v;
    protected float g;
    protected float y;

    protected float Vx() => v * Mathf.Cos(Mathf.Deg2Rad * angleInDegrees);

    protected float Vy() => v * Mathf.Sin(Mathf.Deg2Rad * angleInDegrees) - g * t;

    protected float Vxy() {
        var vx = Vx();
        var vy = Vy();
        return Mathf.Sqrt(vx * vx + vy * vy);
    }

    protected float XPosition() => Vx() * t;

    protected float YPosition() => v * Mathf.Sin(Mathf.Deg2Rad * angleInDegrees) * t - .5f * g * t * t;

    protected float Theta() => Mathf.Rad2Deg * Mathf.Atan2(Vy(), Vx());

    protected float GetMaximumHeight()
    {
        float vsin = v * Mathf.Sin(Mathf.Deg2Rad * angleInDegrees);
        // Example: v 10 at 30° gives vsin 5, and with g 9.8 the height is 25 / 19.6 ≈ 1.28.
        float maxHeight = (vsin * vsin) / (2 * g);
        return maxHeight;
    }
}
