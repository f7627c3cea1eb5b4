/*
 * Builds a surface of revolution by sweeping a 2D profile, with x as radius and y as height,
 * around the Y axis. Each profile point becomes a ring of segs + 1 vertices. The last vertex
 * repeats the first position with u = 1, so the texture wraps without a seam. Neighbouring rings
 * are joined by two triangles per segment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// একটা 2D half-profile (x = radius, y = height) নেয় আর সেটাকে Y অক্ষের চারপাশে ঘুরিয়ে (lathe) একটা
    /// সম্পূর্ণ 3D revoluted mesh বানায়।
    /// </summary>
    public static class LatheMeshBuilder
    {
        /// <param name="profile">half-profile points, monotonically increasing Y, X = radius at that height (X >= 0).</param>
        /// <param name="radialSegments">full-circle subdivisions (higher = smoother).</param>
        public static Mesh Build(Vector2[] profile, int radialSegments = 24)
        {
            int rings = profile.Length;
            // At least three segments, so each ring encloses an area.
            int segs = Mathf.Max(3, radialSegments);

            var verts = new Vector3[rings * (segs + 1)];
            var uvs = new Vector2[verts.Length];
            for (int r = 0; r < rings; r++)
            {
                // v runs from 0 to 1 along the profile; this divides by rings − 1, so the profile
                // needs two or more points.
                float ringT = (float)r / (rings - 1);
                for (int s = 0; s <= segs; s++)
                {
                    float segT = (float)s / segs;
                    float angle = segT * Mathf.PI * 2f;
                    float x = Mathf.Cos(angle) * profile[r].x;
                    float z = Mathf.Sin(angle) * profile[r].x;
                    int idx = r * (segs + 1) + s;
                    verts[idx] = new Vector3(x, profile[r].y, z);
                    uvs[idx] = new Vector2(segT, ringT);
                }
            }

            // Example: 3 profile points and 24 segments give 75 vertices and 2 × 24 × 2 = 96
            // triangles.
            var tris = new List<int>((rings - 1) * segs * 6);
            for (int r = 0; r < rings - 1; r++)
            {
                for (int s = 0; s < segs; s++)
                {
                    int i0 = r * (segs + 1) + s;
                    int i1 = i0 + 1;
                    int i2 = i0 + (segs + 1);
                    int i3 = i2 + 1;
                    // Both triangles of each quad use the same winding, which, with
                    // RecalculateNormals, decides which side the surface faces.
                    tris.Add(i0); tris.Add(i2); tris.Add(i1);
                    tris.Add(i1); tris.Add(i2); tris.Add(i3);
                }
            }

            var mesh = new Mesh
            {
                name = "LatheMesh",
                vertices = verts,
                uv = uvs,
                triangles = tris.ToArray(),
            };
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
