/*
 * Pushes inspector heat settings into a custom rod shader on the renderer's own material instance.
 * ApplyAll runs once in Start and again every Update, so edits in the inspector show at once.
 */
using UnityEngine;

public class RodHeatController_Legacy_Shader : MonoBehaviour
{
    [Header("References")]
    public Renderer rod;

    [Header("Heat Controls")]
    [Range(0f, 1f)]
    public float heatAmount;
    [Range(0f, 5f)]
    public float glowStrength = 2f;

    public float hotEnd = 0.5f;
    public float coolEnd = -0.5f;

    Material mat;

    void Start()
    {
        mat = rod.material;
        ApplyAll();
    }

    void Update()
    {
        ApplyAll();
    }

    void ApplyAll()
    {
        // A zero direction cannot be normalized, so it falls back to local +X instead of sending a
        // zero vector to the shader.
        Vector3 dir = heatDirection.normalized;
        if (dir == Vector3.zero)
            dir = Vector3.right;

        mat.SetFloat("_HeatAmount", heatAmount);
        mat.SetFloat("_GlowStrength", glowStrength);
        mat.SetFloat("_HotEnd", hotEnd);
        mat.SetFloat("_CoolEnd", coolEnd);
        mat.SetVector("_HeatDirection", dir);

        mat.SetFloat("_DeformAmount", deformAmount);
    }


    [Header("Heat Direction (Local Space)")]
    [Tooltip("Direction along which heat spreads (local space)")]
    public Vector3 heatDirection = Vector3.right;

    [Header("Deform Controls")]
    [Range(0f, 0.2f)]
    public float deformAmount = 0.05f;
}
