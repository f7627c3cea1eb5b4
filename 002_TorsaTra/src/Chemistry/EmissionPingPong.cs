using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Oscillates emission intensity between min and max on a per-instance material copy.
    /// </summary>
    [RequireComponent(typeof(Renderer))] // Ensure the object has a Renderer
    public class EmissionPingPong : MonoBehaviour
    {
        public Color emissionColor = Color.white;
        public float minIntensity = 0.5f; // Min emission intensity
        public float maxIntensity = 2f; // Max emission intensity
        public float speed = 1f; // Ping-pong speed

        private Material mat;
        private float intensityRange;

        void Start()
        {
            Renderer rend = GetComponent<Renderer>();
            // Reading .material creates an instance, so only this renderer changes.
            mat = rend.material;

            // Ensure the emission property is enabled
            mat.EnableKeyword("_EMISSION");

            // Calculate intensity range
            intensityRange = maxIntensity - minIntensity;
        }

        void Update()
        {
            // Calculate emission intensity with ping-pong effect
            float emission = Mathf.PingPong(Time.time * speed, 1f);
            // With the defaults at speed 1: intensity goes 0.5 to 2 over one second, then back.
            float finalIntensity = minIntensity + (emission * intensityRange);

            // Update the emission color
            Color finalColor = emissionColor * finalIntensity;
            mat.SetColor("_EmissionColor", finalColor);
        }
    }
}
