/*
 * Each Hit only stamps a start time, a signed strength and a unit direction into the property
 * block of each soft-body renderer. Nothing is animated from C#, so a new hit simply overwrites
 * the previous one. The renderers come from the serialized list, which is filled with the child
 * renderers, inactive ones included, when the component is reset in the editor.
 */
using UnityEngine;

namespace SoftBodyFX
{
    // Kicks the Soft Body shader with a decaying, underdamped wiggle on hit.

    [DisallowMultipleComponent]
    [AddComponentMenu("Soft Body/Soft Body Impulse")]
    public sealed class SoftBodyImpulse : MonoBehaviour
    {
        [Tooltip("Signed stretch along the hit direction used when Hit() is called without a strength. Positive stretches first, negative squashes first.")]
        [SerializeField, Range(-0.6f, 0.6f)] private float _defaultStrength = -0.25f;

        [SerializeField] private Renderer[] _renderers;

        private const float NoImpulseTime = -1000f;

        private MaterialPropertyBlock _block;

        private void Reset()
        {
            _renderers = GetComponentsInChildren<Renderer>(true);
        }

        private void OnDisable()
        {
            // Settle back to rest instead of freezing mid-wiggle.
            ApplyToAll(Vector3.up, 0f, NoImpulseTime);
        }

        public void Hit(Vector3 worldDirection)
        {
            Hit(worldDirection, _defaultStrength);
        }

        public void Hit(Vector3 worldDirection, float strength)
        {
            // A near-zero vector cannot be normalized, so the object's up axis is used in its
            // place.
            if (worldDirection.sqrMagnitude < 1e-6f)
            {
                worldDirection = transform.up;
            }
            ApplyToAll(worldDirection.normalized, strength, Time.timeSinceLevelLoad);
        }

        private void ApplyToAll(Vector3 worldDirection, float strength, float impulseTime)
        {
            if (_renderers == null)
            {
                return;
            }
            // One block is created on first use and reused for every renderer and every hit.
            if (_block == null)
            {
                _block = new MaterialPropertyBlock();
            }
            foreach (Renderer renderer in _renderers)
            {
                if (renderer == null)
                {
                    continue;
                }
                Material material = renderer.sharedMaterial;
                // Only sharedMaterial is checked; renderers using another shader are left
                // untouched.
                if (!SoftBodyMaterialUtility.IsSoftBody(material))
                {
                    continue;
                }
                // The directional field lives in the mesh's own frame by default.
                Vector3 dir = material.GetFloat(SoftBodyIds.FieldSpace) < 0.5f
                    ? renderer.transform.InverseTransformDirection(worldDirection)
                    : worldDirection;

                // Reading the existing block first keeps other per-renderer overrides instead of
                // wiping them.
                renderer.GetPropertyBlock(_block);
                _block.SetFloat(SoftBodyIds.ImpulseTime, impulseTime);
                _block.SetFloat(SoftBodyIds.ImpulseStrength, strength);
                _block.SetVector(SoftBodyIds.ImpulseDir, dir);
                renderer.SetPropertyBlock(_block);
            }
        }
    }
}
