using UnityEngine;

namespace EnvironmentSystem
{
    /// <summary>
    /// Marks the scene's subject element — the anchor point background objects, decorators, and
    /// particles are positioned relative to. Assigned by reference in the inspector.
    /// </summary>
    public class EnvironmentAnchor : MonoBehaviour
    {
        [Tooltip("Gizmo-only radius, purely for authoring reference in the Scene view.")]
        public float gizmoRadius = 0.5f;

        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(1f, 0.85f, 0.1f, 0.9f);
            Gizmos.DrawWireSphere(transform.position, gizmoRadius);
        }
    }
}
