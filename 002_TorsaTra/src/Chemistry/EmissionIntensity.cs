using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Drives emission from the base colour, scaled by 2^(intensity - 0.4169).
    /// </summary>
    public class EmissionIntensity : MonoBehaviour
    {
        public Material mat;

        public float intensity;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            Color emmisionColor = mat.GetColor("_Color");
            float multiplier = intensity - 0.4169f;

            // Example: intensity 1.4169 doubles the colour, and 0.4169 leaves it unchanged. This
            // edits the shared material asset, so every user of it is affected.
            emmisionColor *= Mathf.Pow(2.0f, multiplier);
            mat.SetColor("_EmissionColor", emmisionColor);
        }
    }
}
