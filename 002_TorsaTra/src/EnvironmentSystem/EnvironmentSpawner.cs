/*
 * Places copies of each context-object entry's prefab at random points inside box volumes. Any
 * point that lands in an exclusion box or breaks the entry's distance band around the anchor is
 * re-rolled. Spawn clears the previous batch first, then draws every random value (volume pick,
 * point, rotation, scale, movement setup) from one System.Random seeded by the profile. The same
 * profile, volume list and transforms therefore give the same layout. Instances are tracked in a
 * private list, which Clear destroys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EnvironmentSystem
{
    /// <summary>
    /// Scatters ContextObjectProfile entries across SpawnVolumes, honoring ExclusionVolumes and
    /// min/max distance rules against an optional anchor (the scene's subject transform).
    /// Placement is seeded from the profile's randomSeed, so it is deterministic given the same
    /// profile + volume layout.
    /// </summary>
    [DisallowMultipleComponent]
    public class EnvironmentSpawner : MonoBehaviour
    {
        [Tooltip("Used for min/max distance rules. Leave empty to skip distance checks entirely.")]
        [SerializeField] private EnvironmentAnchor subjectAnchor;
        [Tooltip("Candidate placement regions. A point is sampled from a randomly chosen volume in this list.")]
        [SerializeField] private List<SpawnVolume> spawnVolumes = new List<SpawnVolume>();
        [Tooltip("No-spawn regions — a candidate point inside any of these is rejected and re-rolled.")]
        [SerializeField] private List<ExclusionVolume> exclusionVolumes = new List<ExclusionVolume>();

        /// <summary>
        /// Every instance made by SpawnInstance. Clear destroys them whatever parent they were
        /// placed under.
        /// </summary>
        private readonly List<GameObject> _spawned = new List<GameObject>();

        public void Spawn(ContextObjectProfile profile, Transform parent)
        {
            // Clearing first makes a repeated Spawn replace the previous layout rather than add to
            // it.
            Clear();
            if (profile == null || spawnVolumes.Count == 0) return;

            // One generator serves the whole pass. Its draws depend on entry order, counts and
            // rejected attempts, so changing any of these shifts every later placement.
            System.Random rng = new System.Random(profile.randomSeed);

            foreach (var entry in profile.entries)
            {
                if (entry.prefab == null) continue;
                // A failed instance is logged and skipped while the rest are still placed, so
                // fewer than count may appear.
                for (int i = 0; i < entry.count; i++)
                {
                    if (TryFindValidPoint(entry, rng, profile.maxPlacementAttempts, out Vector3 point))
                    {
                        SpawnInstance(entry, point, rng, parent);
                    }
                    else
                    {
                        Debug.LogWarning($"[EnvironmentSpawner] Could not find a valid point for '{entry.prefab.name}' instance {i} after {profile.maxPlacementAttempts} attempts.", this);
                    }
                }
            }
        }

        private bool TryFindValidPoint(ContextObjectEntry entry, System.Random rng, int maxAttempts, out Vector3 point)
        {
            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                // Volumes are picked uniformly by index, not weighted by size, so a small volume
                // receives as many points as a large one.
                var volume = spawnVolumes[rng.Next(spawnVolumes.Count)];
                // A null slot in the list still uses up one attempt.
                if (volume == null) continue;
                Vector3 candidate = volume.GetRandomPoint(rng);
                if (IsExcluded(candidate)) continue;
                if (!IsWithinAnchorDistance(entry, candidate)) continue;
                point = candidate;
                return true;
            }
            // When maxAttempts is zero or less, the loop never runs and placement fails at once.
            point = default;
            return false;
        }

        private bool IsExcluded(Vector3 worldPoint)
        {
            foreach (var exclusion in exclusionVolumes)
            {
                if (exclusion != null && exclusion.Contains(worldPoint)) return true;
            }
            return false;
        }

        private bool IsWithinAnchorDistance(ContextObjectEntry entry, Vector3 worldPoint)
        {
            if (subjectAnchor == null) return true;
            float dist = Vector3.Distance(subjectAnchor.transform.position, worldPoint);
            // A bound of zero or less is switched off. For example, min 0 and max 15 accept any
            // point within 15 units, while min 5 and max 0 accept anything at least 5 away.
            if (entry.minDistanceFromAnchor > 0f && dist < entry.minDistanceFromAnchor) return false;
            if (entry.maxDistanceFromAnchor > 0f && dist > entry.maxDistanceFromAnchor) return false;
            return true;
        }

        private void SpawnInstance(ContextObjectEntry entry, Vector3 position, System.Random rng, Transform parent)
        {
            var instance = UnityEngine.Object.Instantiate(entry.prefab, position, Quaternion.identity, parent);

            if (entry.randomizeYRotation)
            {
                // Spins around the world up axis by a uniform angle in [0, 360).
                instance.transform.Rotate(Vector3.up, (float)rng.NextDouble() * 360f, Space.World);
            }

            // Multiplies the prefab's own scale. For example, scaleRange (0.8, 1.2) with a draw of
            // 0.5 gives 1.0.
            float scale = EnvironmentRandom.Range(rng, entry.scaleRange.x, entry.scaleRange.y);
            instance.transform.localScale *= scale;

            if (entry.movementProfile != null && entry.movementProfile.behaviorType != MovementBehaviorType.None)
            {
                AttachMovement(instance, entry.movementProfile, rng);
            }

            _spawned.Add(instance);
        }

        private void AttachMovement(GameObject instance, MovementProfile profile, System.Random rng)
        {
            // PlantSway is attached only when the instance root has a Renderer; otherwise no
            // movement component is added.
            IEnvironmentMovement movement = profile.behaviorType switch
            {
                MovementBehaviorType.Floating => instance.AddComponent<FloatingMovement>(),
                MovementBehaviorType.Drift => instance.AddComponent<DriftMovement>(),
                MovementBehaviorType.Orbit => instance.AddComponent<OrbitMovement>(),
                MovementBehaviorType.PlantSway when instance.GetComponent<Renderer>() != null => instance.AddComponent<PlantSwayHook>() as IEnvironmentMovement,
                _ => null,
            };

            // Movement is centered on the subject anchor when one is set, otherwise on this
            // spawner's transform.
            movement?.Init(profile, subjectAnchor != null ? subjectAnchor.transform : transform, rng);
        }

        public void Clear()
        {
            foreach (var go in _spawned)
            {
                if (go != null) Destroy(go);
            }
            _spawned.Clear();
        }
    }

    /// <summary>
    /// Maps NextDouble's [0, 1) draw linearly onto the range. For example, min 2, max 6 and a draw
    /// of 0.25 give 3.
    /// </summary>
    public static class EnvironmentRandom
    {
        // Thin wrapper so placement code doesn't repeat the same double-to-float lerp everywhere.
        public static float Range(System.Random rng, float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }
}
