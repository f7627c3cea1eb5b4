/*
 * Shears a mesh by mouse drag. Each drag step adds the horizontal world-space movement to shearX
 * (scaled by shearSpeed) and to shear (unscaled). It then rebuilds the vertices from the copy
 * saved in OnEnable and reports the values through the two events. Because every rebuild starts
 * from the saved vertices, the shear follows the total drag rather than compounding.
 */
using System;
using UnityEngine;

public class ShearingStrainController : StrainController
{
    private MeshFilter meshFilter;
    [SerializeField] private Mesh originalMesh;
    private Vector3[] originalVertices;
    public float shearSpeed = 0.005f;
    private float shearX = 0;
    private float shear = 0;
    public event Action<float> OnShearXChange;
    public event Action<float> OnShearAngleChange;


    private void OnEnable()
    {
        mainCamera = UnityEngine.Camera.main;
        meshFilter = opaqueGO.GetComponent<MeshFilter>();
        if (meshFilter)
        {
            // Reading meshFilter.mesh gives the object its own mesh instance, so later vertex
            // edits leave the shared asset unchanged.
            originalVertices = meshFilter.mesh.vertices;
        }
    }

    protected override void OnDrag(Vector3 mousePosition)
    {
        Vector3 displacement = mousePosition - initMousePosition;
        shearX += displacement.x * shearSpeed;
        shear += displacement.x;
        // Moving the start point to the current position makes each drag frame add only its own
        // movement.
        initMousePosition = mousePosition;
        ApplyShear();
        OnShearXChange?.Invoke(GetShearX());
        OnShearAngleChange?.Invoke(GetShearAngleInDegrees());
    }

    public void ResetMeshes()
    {
        meshFilter.mesh = originalMesh;
        shearX = 0;
        shear = 0;
    }

    private void ApplyShear()
    {
        Mesh mesh = meshFilter.mesh;
        Vector3[] vertices = (Vector3[])originalVertices.Clone();
        float cylinderHeight = float.MinValue;
        foreach (var vertex in vertices)
        {
            if (vertex.y > cylinderHeight)
            {
                cylinderHeight = vertex.y;
            }
        }

        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 vertex = vertices[i];

            // Only vertices above half the tallest y move, each by shearX scaled by its height.
            // With a top of 1 and shearX 0.1, y = 1 moves 0.1, y = 0.6 moves 0.06 and y = 0.4
            // stays put.
            if (vertex.y > cylinderHeight * 0.5f)
            {
                vertex.x += shearX * (vertex.y / cylinderHeight);
            }

            vertices[i] = vertex;
        }

        mesh.vertices = vertices;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }

    public float GetShearX()
    {
        return shear;
    }

    public float GetShearAngleInDegrees()
    {
        // Angle of the top offset from the vertical, using the transparent object's Y scale as the
        // height; shear 1 over height 1 gives 45°.
        return Mathf.Atan2(shear, transparentGO.transform.localScale.y) * Mathf.Rad2Deg;
    }
}
