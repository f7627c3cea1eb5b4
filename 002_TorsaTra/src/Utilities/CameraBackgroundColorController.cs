/*
 * While enabled, the main camera clears to a solid configured color. The previous background color
 * is restored when the component is disabled.
 */
using UnityEngine;

namespace Utilities
{
    public class CameraBackgroundColorController : MonoBehaviour
    {
        [Header("Camera Background Settings")]
        [SerializeField] private Color backgroundColor = Color.black;

        private Camera runtimeCamera;
        private Color  originalBackgroundColor;

        private void OnEnable()
        {
            // Camera.main is looked up on each enable, and OnDisable restores the camera found
            // then.
            runtimeCamera = Camera.main;

            if (runtimeCamera != null)
            {
                originalBackgroundColor = runtimeCamera.backgroundColor;

                runtimeCamera.clearFlags = CameraClearFlags.SolidColor;

                runtimeCamera.backgroundColor = backgroundColor;
            }
        }

        private void OnDisable()
        {
            if (runtimeCamera != null)
            {
                runtimeCamera.backgroundColor = originalBackgroundColor;
            }
        }
    }
}
