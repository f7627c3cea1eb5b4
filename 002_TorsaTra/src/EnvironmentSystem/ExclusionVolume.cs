using UnityEngine;

namespace EnvironmentSystem
{
    /// <summary>
    /// Box-shaped no-spawn region in this object's local space (e.g. around the boat's deck, or a
    /// path clear of foliage). A spawn candidate whose position falls inside any ExclusionVolume on
    /// the spawner is rejected and re-rolled — see EnvironmentSpawner.IsExcluded.
    /// </summary>
    public class ExclusionVolume : MonoBehaviour
    {
        [Tooltip("Local-space box size.")]
        public Vector3 size = new Vector3(2f, 2f, 2f);

        public bool Contains(Vector3 worldPoint)
        {
            // Working in local space makes the test follow the object's rotation and scale: size
            // (2,2,2) at scale 3 covers 6 m per side.
            Vector3 local = transform.InverseTransformPoint(worldPoint);
            Vector3 half = size * 0.5f;
            // Points exactly on a face count as inside.
            return Mathf.Abs(local.x) <= half.x
                && Mathf.Abs(local.y) <= half.y
                && Mathf.Abs(local.z) <= half.z;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(1f, 0.2f, 0.2f, 0.6f);
            // Draws in local space so the box matches Contains; the old matrix is put back so
            // other gizmos are not affected.
            var old = Gizmos.matrix;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(Vector3.zero, size);
            Gizmos.matrix = old;
        }
    }
}
