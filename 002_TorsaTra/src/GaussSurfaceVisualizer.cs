/*
 * Samples points on this object's mesh and places one arrow at each, then every frame aims and
 * stretches the arrows along the Coulomb field summed from the listed charge transforms. The
 * arrows are children of this transform, and arrow i always follows sampledPoints[i]. The flux
 * applies Gauss's law: a ray-parity test in mesh space finds which charges lie inside the surface,
 * and their sum is divided by epsilon0. The flux is computed once in Start and again only when
 * SetFluxValue is called.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

[RequireComponent(typeof(MeshFilter))]
public class GaussSurfaceVisualizer : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject     arrowPrefab;
    [SerializeField] private Transform[]    charges;
    [SerializeField] private float[]        chargeValues;

    [Header("Arrow Control")]
    [SerializeField] private int   maxArrowCount          = 200;
    [SerializeField] private bool  allowProceduralSampling = true;
    [SerializeField] private float arrowScale             = 0.2f;

    [Header("Field Settings")]
    [SerializeField] private float epsilon0          = 8.854e-12f;
    [SerializeField] private float distanceInfluence  = 3f;

    private Mesh                         surfaceMesh;
    private readonly List<GameObject>    arrows          = new List<GameObject>();
    private readonly List<Vector3>       sampledPoints   = new List<Vector3>();
    private readonly List<Vector3>       sampledNormals  = new List<Vector3>();
    public  float                        fluxValue;
    [SerializeField] private float       enclosedCharge;

    // ─────────────────────────────────────────────────────────────────────────
    void Start()
    {
        surfaceMesh = GetComponent<MeshFilter>().sharedMesh;
        PrepareSamplePoints();
        CreateArrows();
        fluxValue = ComputeGaussFlux();
    }

    private void Update() => UpdateArrows();

    /// <summary>
    /// Passing true lets the lookup find the drag controller even when its object is inactive.
    /// OnEnable omits it.
    /// </summary>
    private void OnDisable() => GetComponentInChildren<ObjectDragController>(true).enabled = false;

    private void OnEnable()  => GetComponentInChildren<ObjectDragController>().enabled = true;

    public void SetFluxValue() => fluxValue = ComputeGaussFlux();

    // ── Sampling ─────────────────────────────────────────────────────────────

    private void PrepareSamplePoints()
    {
        sampledPoints.Clear();
        sampledNormals.Clear();

        Vector3[] verts   = surfaceMesh.vertices;
        Vector3[] normals = surfaceMesh.normals;

        // A dense mesh is thinned by a stride. For example, 515 vertices with a limit of 200 give
        // a step of 2 and stop after 200 points.
        if (verts.Length >= maxArrowCount)
        {
            int step = Mathf.Max(1, verts.Length / maxArrowCount);
            for (int i = 0; i < verts.Length; i += step)
            {
                sampledPoints.Add(verts[i]);
                sampledNormals.Add(normals[i]);
                if (sampledPoints.Count >= maxArrowCount) break;
            }
        }
        else if (allowProceduralSampling)
        {
            int[] tris = surfaceMesh.triangles;
            for (int n = 0; n < maxArrowCount; n++)
            {
                // Picks a random triangle. Its weights r1, r2 and r3 are non-negative and sum to
                // 1, so the point lies on that triangle. The normal is the normalized average of
                // its three vertex normals.
                int idx = Random.Range(0, tris.Length / 3) * 3;
                Vector3 v0 = verts[tris[idx]];
                Vector3 v1 = verts[tris[idx + 1]];
                Vector3 v2 = verts[tris[idx + 2]];
                float r1 = Random.value, r2 = Random.value * (1f - r1), r3 = 1f - r1 - r2;
                Vector3 p = r1 * v0 + r2 * v1 + r3 * v2;
                Vector3 nr = (normals[tris[idx]] + normals[tris[idx + 1]] + normals[tris[idx + 2]]) / 3f;
                sampledPoints.Add(p);
                sampledNormals.Add(nr.normalized);
            }
        }
        else
        {
            // A sparse mesh without procedural sampling takes every vertex, even when there are
            // fewer than maxArrowCount.
            sampledPoints.AddRange(verts);
            sampledNormals.AddRange(normals);
        }
    }

    private void CreateArrows()
    {
        foreach (Vector3 lp in sampledPoints)
        {
            // The sampled points are in mesh-local space and are converted to world space before
            // the arrow is placed.
            Vector3    wp = transform.TransformPoint(lp);
            GameObject a  = Instantiate(arrowPrefab, wp, Quaternion.identity, transform);
            a.transform.localScale = new Vector3(arrowScale, arrowScale, arrowScale);
            arrows.Add(a);
        }
    }

    private void UpdateArrows()
    {
        for (int i = 0; i < arrows.Count; i++)
        {
            // Converting again every frame keeps the arrows on the surface while it moves or
            // rotates.
            Vector3 wp    = transform.TransformPoint(sampledPoints[i]);
            Vector3 field = ComputeElectricField(wp);

            arrows[i].transform.position = wp;
            // A zero field leaves the arrow's previous rotation as it was.
            if (field != Vector3.zero)
                arrows[i].transform.rotation = Quaternion.LookRotation(field.normalized);

            float mag     = field.magnitude;
            float minDist = float.MaxValue;
            foreach (var c in charges)
                minDist = Mathf.Min(minDist, Vector3.Distance(wp, c.position));

            float distFactor = 1f / (1f + minDist * distanceInfluence);
            // Length is log10(1 + E·1e9) / (1 + d·distanceInfluence). For example, 1e-9 C at 1 m
            // gives E ≈ 8.99, log ≈ 9.95, factor 0.25, so the z scale is 0.2 × 2.49 ≈ 0.5. With no
            // charges, d stays at MaxValue and the length falls to 0.
            float lenFactor  = Mathf.Log10(1f + mag * 1e9f) * distFactor;
            arrows[i].transform.localScale = new Vector3(arrowScale, arrowScale, arrowScale * lenFactor);
        }
    }

    private Vector3 ComputeElectricField(Vector3 point)
    {
        Vector3 field = Vector3.zero;
        for (int i = 0; i < charges.Length; i++)
        {
            Vector3 dir  = point - charges[i].position;
            float   dist = dir.magnitude;
            if (dist < 1e-6f) continue;
            // Coulomb's law with dir pointing from the charge to the point, so a positive charge
            // pushes outward. Every charge needs a matching chargeValues entry, and points closer
            // than 1e-6 to a charge skip it.
            Vector3 f = (chargeValues[i] / (4f * Mathf.PI * epsilon0)) * (dir.normalized / (dist * dist));
            field += f;
        }
        return field;
    }

    // ── Gauss flux ────────────────────────────────────────────────────────────

    private float ComputeGaussFlux()
    {
        enclosedCharge = 0f;
        // Only charges with a matching value are counted, up to the shorter of the two arrays.
        foreach (var pair in GetChargePairs())
        {
            if (IsPointInsideMesh(pair.Item1.position))
                enclosedCharge += pair.Item2;
        }
        if (enclosedCharge != 0f)
            return enclosedCharge / epsilon0;
        return 0f;
    }

    /// <summary>Ray-casting test along +X in local space.</summary>
    private bool IsPointInsideMesh(Vector3 worldPoint)
    {
        Vector3 lp   = transform.InverseTransformPoint(worldPoint);
        Vector3[] vs = surfaceMesh.vertices;
        int[]     ts = surfaceMesh.triangles;
        Vector3 dir  = Vector3.right;
        int count    = 0;

        for (int i = 0; i < ts.Length; i += 3)
            if (RayIntersectsTriangle(lp, dir, vs[ts[i]], vs[ts[i + 1]], vs[ts[i + 2]])) count++;

        // An odd number of crossings along the ray means the point is inside a closed mesh.
        return (count % 2) == 1;
    }

    private bool RayIntersectsTriangle(Vector3 origin, Vector3 dir, Vector3 v0, Vector3 v1, Vector3 v2)
    {
        const float eps = 0.000001f;
        Vector3 e1 = v1 - v0, e2 = v2 - v0;
        Vector3 h  = Vector3.Cross(dir, e2);
        float   a  = Vector3.Dot(e1, h);
        // Möller–Trumbore: a near 0 means the ray runs parallel to the triangle's plane.
        if (a > -eps && a < eps) return false;
        float f = 1f / a;
        Vector3 s = origin - v0;
        float u = f * Vector3.Dot(s, h);
        if (u < 0f || u > 1f) return false;
        Vector3 q = Vector3.Cross(s, e1);
        float v = f * Vector3.Dot(dir, q);
        // u and v are barycentric coordinates, and the hit must fall inside the triangle.
        if (v < 0f || u + v > 1f) return false;
        // The hit distance must be positive, so only triangles ahead of the origin count.
        return f * Vector3.Dot(e2, q) > eps;
    }

    private IEnumerable<(Transform, float)> GetChargePairs()
    {
        for (int i = 0; i < charges.Length && i < chargeValues.Length; i++)
            yield return (charges[i], chargeValues[i]);
    }

    /// <summary>
    /// Changes only the first charge. The flux stays stale until SetFluxValue runs.
    /// </summary>
    public void UpdateCharegeValue(float charge) => chargeValues[0] = charge;
}
