using UnityEngine;

namespace EnvironmentSystem
{
    /// <summary>
    /// Box region, in this object's local space, that decorators scatter within. Multiple
    /// SpawnVolumes on one EnvironmentSpawner define the full eligible area.
    /// </summary>
    public class SpawnVolume : MonoBehaviour
    {
        [Tooltip("Local-space box size.")]
        public Vector3 size = new Vector3(10f, 2f, 10f);

        public Vector3 GetRandomPoint(System.Random rng)
        {
            // The point is uniform in local space; non-uniform transform scale stretches it in
            // world space.
            Vector3 local = new Vector3(
                EnvironmentRandom.Range(rng, -size.x * 0.5f, size.x * 0.5f),
                EnvironmentRandom.Range(rng, -size.y * 0.5f, size.y * 0.5f),
                EnvironmentRandom.Range(rng, -size.z * 0.5f, size.z * 0.5f));
            // A size of (10,2,10) at unit scale gives ±5 m on x and z and ±1 m on y around this
            // object.
            return transform.TransformPoint(local);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(0.2f, 1f, 0.4f, 0.6f);
            var old = Gizmos.matrix;
            // Same local-space drawing as ExclusionVolume so the gizmo matches GetRandomPoint.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(Vector3.zero, size);
            Gizmos.matrix = old;
        }
    }
}
