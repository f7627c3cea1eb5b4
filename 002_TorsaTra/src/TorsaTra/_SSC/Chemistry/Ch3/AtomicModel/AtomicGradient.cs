/*
 * Shades a UI graphic with a vertical gradient: each ModifyMesh pass reads the triangle vertex
 * stream, finds its height range, darkens vertex colors toward the bottom and lightens them toward
 * the top, then rebuilds the mesh from the edited list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    [RequireComponent(typeof(Graphic))]
    public class AtomicGradient : BaseMeshEffect
    {
        /// <summary>
        /// Shared by all instances and cleared at the start of each pass, so it holds only the mesh
        /// being edited.
        /// </summary>
        private static readonly List<UIVertex> Verts = new List<UIVertex>();
        [Range(0f, 1f)] public float topLight  = 0.16f;
        [Range(0f, 1f)] public float bottomDark = 0.32f;
        
        public override void ModifyMesh(VertexHelper vh)
        {     
            if (!IsActive() || vh.currentVertCount == 0)
                return;
            Verts.Clear();
            vh.GetUIVertexStream(Verts);
            float minY = float.MaxValue, maxY = float.MinValue;
            for (int i = 0; i < Verts.Count; i++)
            {
                float y = Verts[i].position.y;
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;
            }
            // The floor stops a division by zero when every vertex sits at one height, as in a
            // zero-height graphic.
            float range = Mathf.Max(0.001f, maxY - minY);
            for (int i = 0; i < Verts.Count; i++)
            {
                UIVertex v = Verts[i];
                float t = (v.position.y - minY) / range;   // 0 at bottom, 1 at top
                Color baseCol = v.color;

                Color lit = Color.Lerp(baseCol, Color.white, topLight);
                // With the defaults, t = 0 gives the base color times 0.68 and t = 1 gives the
                // base moved 16% toward white; SmoothStep eases the blend between them.
                Color dk  = Color.Lerp(baseCol * (1f - bottomDark), lit, Mathf.SmoothStep(0f, 1f, t));
                // Multiplying the color also scaled alpha, so the vertex keeps its original
                // transparency.
                dk.a = baseCol.a;
                v.color = dk;
                Verts[i] = v;
            }
            vh.Clear();
            vh.AddUIVertexTriangleStream(Verts);     
        }
    }
}
