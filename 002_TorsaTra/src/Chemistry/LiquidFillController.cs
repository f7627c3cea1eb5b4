/*
 * Sends a fill level and three colours to one renderer through a MaterialPropertyBlock, so only
 * this renderer changes and no material instance is created. With ExecuteAlways, OnEnable also
 * sends the values in the editor. LateUpdate refreshes them every frame only in play mode.
 * RestFill sets the level to -0.5, which the next play-mode LateUpdate sends on.
 */
using UnityEngine;

namespace Chemistry
{
    [ExecuteAlways]
    public class LiquidFillController : MonoBehaviour
    {
        [Header("Liquid Settings")]
        [Range(-1f, 1f)] public float fillLevel; // 0 = empty, 1 = full

        [Header("Target Material")]
        public Renderer targetRenderer;          // The object's renderer (Renderer works with particles)

        public Color bottomColor = new Color(0, 0, 1, 0.8f);
        public Color middleColor = new Color(0, 1, 1, 0.6f);
        public Color topColor = new Color(0, 1, 0, 0.4f);

        // Material property ID shortcuts (for performance)
        private static readonly int FillLevelID = Shader.PropertyToID("_FillLevel");
        private static readonly int BottomColorID = Shader.PropertyToID("_BottomColor");
        private static readonly int MiddleColorID = Shader.PropertyToID("_MiddleColor");
        private static readonly int TopColorID = Shader.PropertyToID("_TopColor");

        // Cache for instanced material properties
        private MaterialPropertyBlock _propertyBlock;

        private void OnEnable()
        {
            UpdateMaterial();
        }

        private void Update()
        {
        }

        private void LateUpdate()
        {
            // Update shader properties every frame
            if (Application.isPlaying)
            {
                UpdateMaterial();
            }
        }

        private void UpdateMaterial()
        {
            // Without a target renderer nothing is sent, and the block is not created.
            if (!targetRenderer) return;

            // Create/get the material property block (for instancing)
            if (_propertyBlock == null)
                _propertyBlock = new MaterialPropertyBlock();

            // Reading the renderer's current block first keeps any other properties already stored
            // in it; SetPropertyBlock would otherwise replace them.
            targetRenderer.GetPropertyBlock(_propertyBlock);

            // Update liquid properties
            _propertyBlock.SetFloat(FillLevelID, fillLevel);
            _propertyBlock.SetColor(BottomColorID, bottomColor);
            _propertyBlock.SetColor(MiddleColorID, middleColor);
            _propertyBlock.SetColor(TopColorID, topColor);

            // Apply the updated property block
            targetRenderer.SetPropertyBlock(_propertyBlock);
        }

        public void RestFill()
        {
            fillLevel = -0.5f;
        }
    }
}
