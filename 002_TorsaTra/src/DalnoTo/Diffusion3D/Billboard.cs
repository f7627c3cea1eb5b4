/*
 * Each LateUpdate turns this object to point along the main camera's forward direction, or its
 * reverse when flip is set, and looks the camera up again while none is found.
 */
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    public class Billboard : MonoBehaviour
    {
        [Tooltip("Flip if the quad faces away from the camera.")]
        [SerializeField] private bool flip;

        private Camera _cam;

        private void OnEnable() => _cam = Camera.main;

        private void LateUpdate()
        {
            if (_cam == null)
            {
                _cam = Camera.main;
                if (_cam == null) return;
            }
            var f = _cam.transform.forward;
            transform.forward = flip ? -f : f;
        }
    }
}
