/*
 * Writes mass and center into the spacetime material's _Mass and _Center every frame, so a SetMass
 * call takes effect on the next frame.
 */
using UnityEngine;

public class GridWarpController : MonoBehaviour
{
    public Renderer spacetimeRenderer;
    public float mass = 1f;
    public Vector3 centerPosition;

    void Update()
    {
        spacetimeRenderer.material.SetFloat("_Mass", mass);
        spacetimeRenderer.material.SetVector("_Center", centerPosition);
    }

    public void SetMass(float val)
    {
        mass = val;
    }
}
