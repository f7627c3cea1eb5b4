// Stand-in for Unity's UI package (UnityEngine.UI): mesh effects (BaseMeshEffect, Shadow, Outline, PositionAsUV1)
// and RectMask2D. Nothing is drawn: the effects change the mesh a graphic builds, and the mask keeps its settings.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }

    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic => GetComponent<Graphic>();
        public abstract void ModifyMesh(VertexHelper vh);
        protected override void OnEnable() { base.OnEnable(); graphic?.SetVerticesDirty(); }
        protected override void OnDisable() { graphic?.SetVerticesDirty(); base.OnDisable(); }
    }

    // A copy of the mesh, offset by effectDistance and tinted with effectColor, is put under the original.
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; graphic?.SetVerticesDirty(); } }
        public Vector2 effectDistance { get => m_EffectDistance; set { m_EffectDistance = value; graphic?.SetVerticesDirty(); } }
        public bool useGraphicAlpha { get => m_UseGraphicAlpha; set { m_UseGraphicAlpha = value; graphic?.SetVerticesDirty(); } }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                var v = verts[i];
                verts.Add(v);
                v.position += new Vector3(x, y, 0f);
                var c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                verts[i] = v;
            }
        }
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            ApplyShadow(verts, effectColor, 0, verts.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }

    // Four shadows, one at each diagonal of effectDistance.
    public class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            int n = verts.Count;
            var d = effectDistance;
            ApplyShadow(verts, effectColor, 0, n, d.x, d.y);
            ApplyShadow(verts, effectColor, n, 2 * n, d.x, -d.y);
            ApplyShadow(verts, effectColor, 2 * n, 3 * n, -d.x, d.y);
            ApplyShadow(verts, effectColor, 3 * n, 4 * n, -d.x, -d.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }

    // Writes each vertex's position into its second UV channel.
    public class PositionAsUV1 : BaseMeshEffect
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            var v = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                v.uv1 = new Vector2(v.position.x, v.position.y);
                vh.SetUIVertex(v, i);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public Vector4 padding { get; set; }
        public Vector2Int softness { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        public Rect canvasRect => rectTransform != null ? rectTransform.rect : default;
        /// <summary>
        /// This runs even when the mask is disabled; Unity returns true for a mask that is not
        /// active and enabled.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            rectTransform != null && RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
    }
}
