/*
 * Hides the object's MeshRenderer and draws every triangle edge of its mesh as white GL lines
 * after rendering, multiplied by localToWorldMatrix so the lines follow the transform. The line
 * material is created on first draw and destroyed along with the component.
 */
using UnityEngine;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter
{
    public class CubeWireframe : MonoBehaviour
    {
        [SerializeField] private MeshFilter meshFilter;

        private Color lineColor = Color.white;

        private Material lineMaterial;

        private void Start()
        {
            // Replaces any filter assigned in the inspector with the one on this object.
            meshFilter = GetComponent<MeshFilter>();
            GetComponent<MeshRenderer>().enabled = false;
        }

        private void OnRenderObject()
        {
            //สร้า้ง material ขึ้นมาเพื่อวาดด้วย GL
            if (lineMaterial == null)
                lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            lineMaterial.SetPass(0);
            GL.PushMatrix();
            GL.MultMatrix(transform.localToWorldMatrix);
            GL.Begin(GL.LINES);
            GL.Color(lineColor);
            Vector3[] vertices = meshFilter.mesh.vertices;
            int[] triangle = meshFilter.mesh.triangles;
            // Each triangle emits its three edges as vertex pairs, so an edge shared by two
            // triangles is drawn twice.
            for (var i = 0; i < triangle.Length; i += 3)
            {
                GL.Vertex(vertices[triangle[i]]);
                GL.Vertex(vertices[triangle[i + 1]]);
                GL.Vertex(vertices[triangle[i + 1]]);
                GL.Vertex(vertices[triangle[i + 2]]);
                GL.Vertex(vertices[triangle[i + 2]]);
                GL.Vertex(vertices[triangle[i]]);
            }

            GL.End();
            GL.PopMatrix();
        }

        private void OnDestroy()
        {
            if (lineMaterial != null)
                Destroy(lineMaterial);
        }
    }
}
