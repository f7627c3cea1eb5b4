using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Chemistry
{
    /// <summary>
    /// Ping-pongs a float material property between min and max heights.
    /// </summary>
    public class HeightOscillator : MonoBehaviour
    {
        [Header("Target Material & Property")]
        public Renderer targetRenderer; // Assign in Inspector
        public string propertyName = "_Height"; // Material property to modify

        [Header("Oscillation Settings")]
        public float minHeight = 0f; // Minimum height value
        public float maxHeight = 1f; // Maximum height value
        public float speed = 1f; // Oscillation speed

        public Material targetMaterial;
        
        public float currentHeight;

        void Start()
        {
            // Ensure the object has a renderer
            if (targetRenderer == null)
            {
                Debug.LogError("No target Renderer assigned.");
                // Disabling stops Update from reaching a null material.
                enabled = false;
                return;
            }

            targetMaterial = targetRenderer.material;
        }

        void Update()
        {
            // Calculate oscillating height using PingPong
            float heightRange = maxHeight - minHeight;
            // PingPong with length heightRange; if max is below min, the range is negative and the
            // result is not meaningful.
            currentHeight = minHeight + Mathf.PingPong(Time.time * speed, heightRange);

            // Update the material property
            if (targetMaterial.HasProperty(propertyName))
            {
                targetMaterial.SetFloat(propertyName, currentHeight);
            }
            else
            {
                // This warning repeats every frame while the property is missing.
                Debug.LogWarning($"Material does not have a property called '{propertyName}'");
            }
        }
    }
}
