/*
 * Makes five colored line arrows as children at startup, then draws gravity, normal, friction,
 * applied and net forces from a shared origin when UpdateVisuals is called. Vectors are scaled by
 * 0.2 per newton, so 49 N draws about 9.8 units long. UpdateVisuals depends on Start having made
 * the arrows first.
 */
using UnityEngine;

public class ForceVisualizer : MonoBehaviour
{
    [Header("UI References")]
    public LineRenderer arrowPrefab;
    
    // We will cache the line renderers after we create them
    private LineRenderer lrGravity;
    private LineRenderer lrNormal;
    private LineRenderer lrFriction;
    private LineRenderer lrApplied;
    private LineRenderer lrNet;

    void Start()
    {
        // Instantiate Prefabs
        lrGravity = InstantiateArrow("Gravity", Color.blue);
        lrNormal = InstantiateArrow("Normal", Color.green);
        lrFriction = InstantiateArrow("Friction", Color.red);
        lrApplied = InstantiateArrow("Applied", Color.magenta);
        lrNet = InstantiateArrow("Net", Color.yellow);
    }

    LineRenderer InstantiateArrow(string name, Color color)
    {
        var obj = Instantiate(arrowPrefab, transform);
        obj.name = "Arrow_" + name;
        obj.startWidth = 0.05f;
        obj.endWidth = 0.15f;
        // Each arrow gets its own new material instance, so setting its color doesn't affect the
        // prefab or the other arrows.
        obj.material = new Material(Shader.Find("Sprites/Default"));
        obj.startColor = color;
        obj.endColor = color;
        return obj;
    }

    public void UpdateVisuals(Vector3 origin, PhysicsSolver solver, PhysicsParams p)
    {
        // Scale for visibility (N * scale = meters visible)
        float visualScale = 0.2f; 

        // Gravity (Down)
        DrawArrow(lrGravity, origin, solver.ForceGravity * visualScale);
        
        // Normal (Up)
        DrawArrow(lrNormal, origin, solver.ForceNormal * visualScale);
        
        // Friction (Left/Right)
        DrawArrow(lrFriction, origin, solver.ForceFriction * visualScale);
        
        // Applied (Angled)
        DrawArrow(lrApplied, origin, p.appliedForce * visualScale);
        
        // Net (Slightly behind for clarity)
        DrawArrow(lrNet, origin + (Vector3.back * 0.1f), solver.ForceNet * visualScale);
    }

    void DrawArrow(LineRenderer lr, Vector3 start, Vector3 vector)
    {
        // The threshold applies after scaling, so forces under 0.05 N are hidden.
        if (vector.magnitude < 0.01f)
        {
            lr.positionCount = 0; // Hide if zero
            return;
        }
        
        lr.positionCount = 2;
        lr.SetPosition(0, start);
        lr.SetPosition(1, start + vector);
    }
}
