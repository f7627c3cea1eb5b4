/*
 * Geometry helpers that build new meshes on each call. Spline evaluates a uniform Catmull-Rom
 * curve through control points, open or closed. TubeAlong samples that curve seg+1 times and
 * places a ring of vertices at each sample. Each ring's orientation comes from the previous ring's
 * side vector, so the tube does not twist, and its radius tapers from r0 to r1. LeafMesh builds a
 * flat strip that narrows toward its tip and bends back, with triangles on both faces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    public partial class FossilLab
    {
        // ==========================================================
        //  Shared geometry builders: the smooth rod
        //  (Catmull-Rom + parallel-transport frames)
        //  and the cantilever leaf.
        // ==========================================================
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            Vector3 P(int k)
            {
                if (!closed)
                {
                    // Open curves clamp indices, so the end segments reuse the endpoint as their
                    // outer control point.
                    return p[Mathf.Clamp(k, 0, n - 1)];
                }
                return p[((k % n) + n) % n]; // wrap the control polygon
            }
            if (n == 0)
            {
                return Vector3.zero;
            }
            if (n == 1)
            {
                return p[0];
            }
            // A closed curve has n segments, the last one joining back to p[0].
            int segs = closed ? n : n - 1;
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float f = u * segs;
            // The Min keeps u = 1 inside the last segment at t = 1. Example: with 4 open points
            // there are 3 segments, and u = 0.5 gives f = 1.5, i = 1, t = 0.5, halfway between
            // p[1] and p[2].
            int i = Mathf.Min(Mathf.FloorToInt(f), segs - 1);
            float t = f - i;
            Vector3 p0 = P(i - 1), p1 = P(i), p2 = P(i + 1), p3 = P(i + 2);
            float t2 = t * t, t3 = t2 * t;
            // This curve passes through p1 at t = 0 and p2 at t = 1, with the tangent set by the
            // neighbouring points.
            return 0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                          (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            var v = new List<Vector3>();
            var nrm = new List<Vector3>();
            var tr = new List<int>();
            Vector3 prev = Vector3.up; // running frame (no 180° flips)
            for (int s = 0; s <= seg; s++)
            {
                float u = s / (float)seg;
                Vector3 pos = Spline(pts, u, closed);
                // Central-difference tangent; falls back to up on coincident knots.
                Vector3 deriv = Spline(pts, Mathf.Min(1f, u + 0.01f), closed) - Spline(pts, Mathf.Max(0f, u - 0.01f), closed);
                // A closed curve recomputes the difference without clamping, so the tangent stays
                // correct across the seam at u = 0 and 1.
                if (closed)
                {
                    deriv = Spline(pts, u + 0.01f, true) - Spline(pts, u - 0.01f, true);
                }
                Vector3 a = deriv.sqrMagnitude > 1e-10f ? deriv.normalized : Vector3.up;
                // a × (prev × a) removes from prev its part along the tangent, so the new side
                // vector stays as close as possible to the previous ring's.
                Vector3 right = Vector3.Cross(a, Vector3.Cross(prev, a));
                // If prev is parallel to the tangent, the projection vanishes, so a fixed world
                // axis is used instead.
                if (right.sqrMagnitude < 1e-6f)
                {
                    right = Vector3.Cross(a, Mathf.Abs(a.y) < 0.9f ? Vector3.up : Vector3.right);
                }
                right.Normalize();
                prev = right;
                Vector3 up = Vector3.Cross(a, right);
                float rr = Mathf.Lerp(r0, r1, u);
                // Each ring has sides+1 vertices, with the first and last at the same place; the
                // index maths below uses that stride.
                for (int e = 0; e <= sides; e++)
                {
                    float ang = e / (float)sides * Mathf.PI * 2f;
                    Vector3 dir = right * Mathf.Cos(ang) + up * Mathf.Sin(ang);
                    v.Add(pos + dir * rr);
                    nrm.Add(dir);
                }
            }
            for (int s = 0; s < seg; s++)
            {
                for (int e = 0; e < sides; e++)
                {
                    // a and a+1 are on ring s, and b and b+1 are the matching vertices on ring
                    // s+1, forming one quad of two triangles.
                    int a = s * (sides + 1) + e, b = a + sides + 1;
                    tr.Add(a);
                    tr.Add(b);
                    tr.Add(a + 1);
                    tr.Add(a + 1);
                    tr.Add(b);
                    tr.Add(b + 1);
                }
            }
            // 32-bit indices allow meshes with more than 65535 vertices, which (seg+1)*(sides+1)
            // can exceed.
            var m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v);
            m.SetNormals(nrm);
            m.SetTriangles(tr, 0);
            m.RecalculateBounds();
            return m;
        }
        // ---- Simple cantilever leaf: straight taper + backward droop ----
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var v = new List<Vector3>();
            var nr = new List<Vector3>();
            var tr = new List<int>();
            for (int s = 0; s <= seg; s++)
            {
                // seg and len must be non-zero; z runs from 0 at the base to len at the tip.
                float z = len * s / seg;
                // Half-width falls with the cube of progress along the leaf. At the midpoint it is
                // 0.4375·width; at the tip it is zero.
                float w = width * 0.5f * (1f - Mathf.Pow(z / len, 3f)); // thins toward tip
                float lift = bend * z * z / len; // backward cantilever droop
                float c = 2f * bend * z / len;   // d/dz of the droop (steepest at tip)
                // (0, -c, 1) is perpendicular to the strip's direction (0, 1, c), so the shading
                // follows the bend.
                Vector3 n = new Vector3(0f, -c, 1f).normalized;
                v.Add(new Vector3(-w, z, lift)); v.Add(new Vector3(w, z, lift));
                nr.Add(n); nr.Add(n);
            }
            for (int s = 0; s < seg; s++)
            {
                int i = s * 2;
                // The first triangle pair faces one way and the second repeats it with reversed
                // winding, so the leaf shows from both sides.
                tr.Add(i); tr.Add(i + 2); tr.Add(i + 1); tr.Add(i + 1); tr.Add(i + 2); tr.Add(i + 3);
                tr.Add(i); tr.Add(i + 1); tr.Add(i + 2); tr.Add(i + 1); tr.Add(i + 3); tr.Add(i + 2);
            }
            var m = new Mesh { name = "RadLeaf" };
            m.SetVertices(v);
            m.SetNormals(nr);
            m.SetTriangles(tr, 0);
            m.RecalculateBounds();
            return m;
        }
    }
}
