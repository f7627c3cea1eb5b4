/*
 * Sends fill level and colours to one renderer's property block on every LateUpdate, in both edit
 * and play mode. It also sends the world-space y of the bottom and top of the mesh bounds.
 * Components such as ColorLerp and Bottom_Middle_Color write the colour fields, and this class
 * passes their values on in the following LateUpdate.
 */
using UnityEngine;

namespace Chemistry
{
    [ExecuteAlways]
    public class LiquidFillController_3 : MonoBehaviour
    {
        [Range(0f, 1f)] public float fillLevel = 0.5f;
        public Renderer targetRenderer;

        public Color bottomColor = new Color(0, 0, 1, 0.8f);
        public Color middleColor = new Color(0, 1, 1, 0.6f);
        public Color topColor = new Color(0, 1, 0, 0.4f);

        // Material property IDs
        private static readonly int FillLevelID = Shader.PropertyToID("_FillLevel");
        private static readonly int BottomColorID = Shader.PropertyToID("_BottomColor");
        private static readonly int MiddleColorID = Shader.PropertyToID("_MiddleColor");
        private static readonly int TopColorID = Shader.PropertyToID("_TopColor");
        private static readonly int FillBottomYID = Shader.PropertyToID("_FillBottomY");
        private static readonly int FillTopYID = Shader.PropertyToID("_FillTopY");

        // Property block for instance-level changes
        private MaterialPropertyBlock _propertyBlock;

        private void UpdateMaterial()
        {
            if (!targetRenderer) return;

            // Create/get the material property block
            if (_propertyBlock == null)
                _propertyBlock = new MaterialPropertyBlock();

            targetRenderer.GetPropertyBlock(_propertyBlock);

            // Calculate vertical bounds
            MeshFilter meshFilter = targetRenderer.GetComponent<MeshFilter>();
            // Without a MeshFilter, the two height values are not written, and the block keeps
            // whatever it held before.
            if (meshFilter)
            {
                // The bounds are in mesh-local space, and only their y extents are used. For an
                // unrotated mesh spanning y -1 to 1, scaled by 2 and placed at y 3, TransformPoint
                // gives 1 and 5.
                Bounds bounds = meshFilter.sharedMesh.bounds;
                Vector3 localBottom = new Vector3(0, bounds.min.y, 0);
                Vector3 localTop = new Vector3(0, bounds.max.y, 0);
                
                // Transform to world space
                Vector3 worldBottom = targetRenderer.transform.TransformPoint(localBottom);
                Vector3 worldTop = targetRenderer.transform.TransformPoint(localTop);
                
                _propertyBlock.SetFloat(FillBottomYID, worldBottom.y);
                _propertyBlock.SetFloat(FillTopYID, worldTop.y);
            }

            // Update other properties
            _propertyBlock.SetFloat(FillLevelID, fillLevel);
            _propertyBlock.SetColor(BottomColorID, bottomColor);
            _propertyBlock.SetColor(MiddleColorID, middleColor);
            _propertyBlock.SetColor(TopColorID, topColor);

            targetRenderer.SetPropertyBlock(_propertyBlock);
        }

        private void LateUpdate()
        {

            UpdateMaterial();
        }

        public void RestFill()
        {
            // 0.3 is below the fixed 0.5 in ColorLerp and the default threshold of
            // Bottom_Middle_Color, so both snap their colours back on their next Update.
            fillLevel = 0.3f;
        }
    }
}
