using UnityEngine;

namespace Censor
{
    /// <summary>
    /// Marks a thin black band for <see cref="CensorSystem"/>. The band stays in the
    /// scene (it is not parented to the UI object) - it just renders only while the
    /// censor is on.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class CensorBand : MonoBehaviour
    {
        private MeshRenderer _renderer;

        /// <summary>
        /// Only the renderer is switched, so a hidden band keeps its place and its registration.
        /// </summary>
        internal void Apply(bool on)
        {
            if (_renderer != null) _renderer.enabled = on;
        }

        private void Awake()
        {
            TryGetComponent(out _renderer);

            // Bands live as children of the object they cover, so they move with it;
            // copying the parent's layer keeps them on the same render layer.
            if (transform.parent != null)
                gameObject.layer = transform.parent.gameObject.layer;
        }

        private void OnEnable()
        {
            CensorSystem.Register(this);
            // The band takes the current state when it is enabled, so one enabled after a switch
            // matches the others.
            Apply(CensorSystem.IsOn);
        }

        private void OnDisable() => CensorSystem.Unregister(this);
    }
}
