/*
 * Makes skyboxMaterial the scene skybox and spins it by adding rotationSpeed × frame time to its
 * _Rotation property, wrapped below 360.
 */
using UnityEngine;

namespace Chemistry
{
    public class SkyboxSetter : MonoBehaviour
    {
        public Material skyboxMaterial;
        public float rotationSpeed;

        void Update()
        {
            // Apply the skybox material at runtime
            if (RenderSettings.skybox != skyboxMaterial)
            {
                RenderSettings.skybox = skyboxMaterial;
                // Environment lighting is recomputed from the new skybox only when the material
                // actually changes.
                DynamicGI.UpdateEnvironment();
            }
        }

        void LateUpdate()
        {
            // Ensure the skybox rotation updates dynamically
            if (RenderSettings.skybox.HasProperty("_Rotation"))
            {
                float currentRotation = RenderSettings.skybox.GetFloat("_Rotation");
                currentRotation += rotationSpeed * Time.deltaTime;
                RenderSettings.skybox.SetFloat("_Rotation", currentRotation % 360f);
            }
        }
    }
}
