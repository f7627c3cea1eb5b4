/*
 * Scrolls a material's texture offset every frame. The target is a private copy of an overlay
 * material appended to the renderer's materials or, when there is no overlay, the renderer's first
 * material. InitializeMaterials picks that target, and SetMaterial reruns it for a new overlay.
 * Update wraps and applies the offset, plus the tiling from SetTilingValue when IsTiling has
 * switched it on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Phys.HSC_Part2.CH10
{
    [RequireComponent(typeof(Renderer))]
    public class TextureScrolling : MonoBehaviour
    {
        [Header("Scroll Settings")]
        public float scrollSpeedX = 0.5f;
        public float scrollSpeedY;
        [HideInInspector] 
        public float waveAmplitudeX = 0f; 

        [Header("Overlay Material")]
        public Material overlayMaterial;

        private Renderer _rend;
        private Material _scrollingInstance; 
        private Vector2 _currentOffset;
        private bool _overlayAdded;
        [SerializeField]
        private Vector2 currentTiling;
        public bool isTitlingAvailable;
        
        private void Start()
        {
            InitializeMaterials();
        }

        private void InitializeMaterials()
        {
            _rend = GetComponent<Renderer>();
            // Reading materials gives this renderer its own instances, so changes here do not
            // reach other objects that share the assets.
            Material[] originalMaterials = _rend.materials;
            
            if (_overlayAdded)
            {
                List<Material> matList = new List<Material>(originalMaterials);
                // Drops the overlay appended by the previous call before a new one is added; it
                // sits at index 1 when the renderer started with one material.
                matList.RemoveAt(1); 
                originalMaterials = matList.ToArray();
            }

            if (overlayMaterial != null)
            {
                _scrollingInstance = new Material(overlayMaterial);
                Material[] newSharedMats = new Material[originalMaterials.Length + 1];
                
                for (int i = 0; i < originalMaterials.Length; i++)
                    newSharedMats[i] = originalMaterials[i];
                
                newSharedMats[newSharedMats.Length - 1] = _scrollingInstance;
                _rend.materials = newSharedMats;
                _overlayAdded = true;
            }
            else
            {
                _scrollingInstance = originalMaterials[0];
            }
            
            _currentOffset = _scrollingInstance.mainTextureOffset;
        }

        private void Update()
        {
            _currentOffset.x += scrollSpeedX * Time.deltaTime;
            _currentOffset.y += scrollSpeedY * Time.deltaTime;
            // Wrapping keeps the offset in [0, 1): 0.98 plus a step of 0.05 becomes 0.03, so the
            // value never grows without bound.
            _currentOffset.x = Mathf.Repeat(_currentOffset.x, 1f);
            _currentOffset.y = Mathf.Repeat(_currentOffset.y, 1f);
            Vector2 finalOffset = _currentOffset;
            // This extra shift is added after wrapping, so it is not itself wrapped.
            finalOffset.x += waveAmplitudeX; 
            _scrollingInstance.mainTextureOffset = finalOffset;

            if (isTitlingAvailable)
            {
                _scrollingInstance.mainTextureScale = currentTiling;
            }
        }

        public void SetMaterial(Material currentScrollMaterial)
        {
            overlayMaterial = currentScrollMaterial;
            InitializeMaterials(); 
        }
        public void SetTilingValue(float resistivity)
        {
            // A resistivity of 2 gives tiling (2, 4), so the texture repeats twice as often on Y
            // as on X.
            currentTiling = new Vector2(resistivity, resistivity * 2f);
        }
        
        public void IsTiling()
        {
            isTitlingAvailable = !isTitlingAvailable;
        }
    }
}
