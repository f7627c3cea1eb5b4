// Stand-in for Unity's UI package (UnityEngine.UI): Graphic and the drawn elements (Image, RawImage, Text),
// VertexHelper and UIVertex. Nothing is drawn: they keep their values; a mesh a script builds is kept.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        private bool _raycastTarget = true;
        private float _alphaFactor = 1f;

        public static Material defaultGraphicMaterial { get; } = new Material((Shader)null) { name = "Default UI Material" };
        public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => _raycastTarget; set => _raycastTarget = value; }
        public Vector4 raycastPadding { get; set; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        /// <summary>
        /// Always -1 in this stub; Unity reports the canvas renderer's absolute depth.
        /// </summary>
        public int depth => -1;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// Marks the layout even for an inactive graphic, where Unity returns early unless
        /// IsActive().
        /// </summary>
        public virtual void SetLayoutDirty() { if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        /// <summary>
        /// Empty in this stub, so setting color or calling SetAllDirty queues no geometry rebuild;
        /// Unity registers the graphic with the canvas update registry for one.
        /// </summary>
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        public virtual void Rebuild(CanvasUpdate update) { if (update == CanvasUpdate.PreRender) UpdateGeometry(); }
        // The mesh a graphic would draw is still built, so a script's OnPopulateMesh runs as in Unity.
        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { SetLayoutDirty(); base.OnDisable(); }
        // The mesh a graphic would draw is still built, so a script's OnPopulateMesh and mesh effects run as in Unity.
        protected virtual void UpdateGeometry()
        {
            using (var vh = new VertexHelper())
            {
                OnPopulateMesh(vh);
                // Behaviours that are not active and enabled are skipped here; Unity passes the
                // mesh to every IMeshModifier component, and its stock effects check their own
                // state.
                foreach (var c in GetComponents<Component>())
                    if (c is IMeshModifier m && (!(c is Behaviour b) || b.isActiveAndEnabled)) m.ModifyMesh(vh);
            }
        }
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
        /// <summary>
        /// Both overloads set the target color at once, ignoring duration, ignoreTimeScale and
        /// useAlpha; Unity tweens over the duration and keeps the current alpha when useAlpha is
        /// false.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => canvasRenderer.SetColor(targetColor);
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) => canvasRenderer.SetColor(targetColor);
        /// <summary>
        /// Applied at once here; Unity fades the alpha over the duration.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { _alphaFactor = alpha; canvasRenderer.SetAlpha(alpha); }
        /// <summary>
        /// Always false in this stub; Unity returns true for an active graphic unless a raycast
        /// filter on it or on a parent rejects the point.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => false;
        public void GraphicUpdateComplete() { }
        public void LayoutComplete() { }
    }

    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
        public bool isMaskingGraphic { get; set; }
        /// <summary>
        /// Returns the material unchanged; Unity swaps in a stencil material when the graphic sits
        /// under a Mask.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
        /// <summary>
        /// Both recalculations are empty here; Unity updates stencil masking and RectMask2D
        /// clipping in them.
        /// </summary>
        public virtual void RecalculateMasking() { }
        public virtual void RecalculateClipping() { }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }

        [SerializeField] private Sprite m_Sprite;
        private Sprite _override;
        private float _fillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => _override != null ? _override : m_Sprite; set => _override = value; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public bool fillCenter { get; set; } = true;
        public bool preserveAspect { get; set; }
        public bool useSpriteMesh { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public float alphaHitTestMinimumThreshold { get; set; }
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
        /// <summary>
        /// Always false here; Unity gives true when the active sprite has a nonzero border.
        /// </summary>
        public bool hasBorder => false;
        // As a layout element an image prefers its sprite's size.
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => overrideSprite != null ? overrideSprite.rect.width / pixelsPerUnitMultiplier : 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => overrideSprite != null ? overrideSprite.rect.height / pixelsPerUnitMultiplier : 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public override void SetNativeSize()
        {
            if (overrideSprite != null && rectTransform != null) rectTransform.sizeDelta = overrideSprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture => m_Texture;
        public override void SetNativeSize()
        {
            if (m_Texture != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
        }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get => m_Text; set { m_Text = value ?? ""; SetVerticesDirty(); SetLayoutDirty(); } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool alignByGeometry { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public float lineSpacing { get; set; } = 1f;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        // No font is rasterised: sizes are estimated from the character count and font size.
        public virtual float preferredWidth => m_Text.Length * fontSize * 0.5f;
        public virtual float preferredHeight => fontSize * 1.2f * (m_Text.Split('\n').Length);
        public virtual float minWidth => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f), color = Color.white };
    }

    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> _verts = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public VertexHelper() { }
        public int currentVertCount => _verts.Count;
        public int currentIndexCount => _indices.Count;
        public void Clear() { _verts.Clear(); _indices.Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = _verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => _verts[i] = vertex;
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) =>
            _verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f) });
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent) =>
            _verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        public void AddVert(UIVertex v) => _verts.Add(v);
        public void AddTriangle(int idx0, int idx1, int idx2) { _indices.Add(idx0); _indices.Add(idx1); _indices.Add(idx2); }
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = _verts.Count;
            foreach (var v in verts) _verts.Add(v);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }
        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices) { _verts.AddRange(verts); _indices.AddRange(indices); }
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            int start = _verts.Count;
            _verts.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) _indices.Add(start + i);
        }
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var i in _indices) stream.Add(_verts[i]);
        }
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}
