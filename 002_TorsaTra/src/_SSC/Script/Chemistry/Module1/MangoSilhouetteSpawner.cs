/*
 * Produces targetAtomCount random world-space points on a mesh's surface, weighting each triangle
 * by its area. CalculateSpawnPoints first builds running totals of triangle areas. For each point
 * it then picks a random value within the total area, finds the triangle holding that value, and
 * takes a uniform point inside the triangle, pushed out along the face normal. cumulativeAreas and
 * totalArea are rebuilt on every call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _SSC.Script.Chemistry.Module1
{
    public class MangoSilhouetteSpawner : MonoBehaviour
    {
        [Header("--- Mesh Reference ---")]
        public MeshFilter mangoMeshFilter;

        [Header("--- Spawning Settings ---")]
        [Tooltip("কতগুলো অণু দিয়ে আমের সিলুয়েট তৈরি হবে?")]
        public int targetAtomCount = 60;

        [Tooltip("অণুগুলো আমের গা থেকে কতটা বাইরে ভাসবে?")]
        public float surfaceOffset = 0.05f;

        private float[] cumulativeAreas;
        private float totalArea;

        public List<Vector3> CalculateSpawnPoints()
        {
            List<Vector3> spawnPoints = new List<Vector3>();

            if (mangoMeshFilter == null || mangoMeshFilter.sharedMesh == null)
            {
                Debug.LogError("Mango Mesh Filter is missing!");
                return spawnPoints;
            }

            Mesh mesh = mangoMeshFilter.sharedMesh;
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;

            int triangleCount = triangles.Length / 3;
            cumulativeAreas = new float[triangleCount];
            totalArea = 0f;

            for (int i = 0; i < triangleCount; i++)
            {
                Vector3 v0 = vertices[triangles[i * 3 + 0]];
                Vector3 v1 = vertices[triangles[i * 3 + 1]];
                Vector3 v2 = vertices[triangles[i * 3 + 2]];

                float area = Vector3.Cross(v1 - v0, v2 - v0).magnitude * 0.5f;
                totalArea += area;
                cumulativeAreas[i] = totalArea;
            }

            for (int a = 0; a < targetAtomCount; a++)
            {
                float areaPick = Random.value * totalArea;
                int selectedTri = 0;

                // Finds the first running total at or above the pick. For example, areas 1 and 3
                // give totals [1, 4], so a pick of 2.5 selects triangle 1, which happens with
                // probability 3/4.
                for (int i = 0; i < cumulativeAreas.Length; i++)
                {
                    if (areaPick <= cumulativeAreas[i])
                    {
                        selectedTri = i;
                        break;
                    }
                }

                Vector3 p0 = vertices[triangles[selectedTri * 3 + 0]];
                Vector3 p1 = vertices[triangles[selectedTri * 3 + 1]];
                Vector3 p2 = vertices[triangles[selectedTri * 3 + 2]];

                float r1 = Random.value;
                float r2 = Random.value;
                // Points past the triangle's diagonal are folded back inside: r1 = 0.7 and r2 =
                // 0.6 become 0.3 and 0.4, which leaves r0 = 0.3.
                if (r1 + r2 >= 1f)
                {
                    r1 = 1f - r1;
                    r2 = 1f - r2;
                }
                float r0 = 1f - r1 - r2;

                Vector3 localPoint = (r0 * p0) + (r1 * p1) + (r2 * p2);

                // The normal follows the triangle's winding order. The offset is in mesh space, so
                // the object's scale also scales it.
                Vector3 normal = Vector3.Cross(p1 - p0, p2 - p0).normalized;
                localPoint += normal * surfaceOffset;

                Vector3 worldPoint = mangoMeshFilter.transform.TransformPoint(localPoint);
                spawnPoints.Add(worldPoint);
            }

            return spawnPoints;
        }
    }
}
