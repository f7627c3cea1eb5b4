/*
 * Describes a seeded prop scatter around an anchor. A ContextObjectProfile holds the seed, a retry
 * limit and a list of ContextObjectEntry items. Each entry names one prefab with its count,
 * distance band from the anchor, scale range, rotation flag and optional MovementProfile. These
 * types hold data only, and no placement runs in them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EnvironmentSystem
{
    [Serializable]
    public class ContextObjectEntry
    {
        [Tooltip("Prop to scatter — a rock, coral, fish, tree, jar, etc.")]
        public GameObject prefab;
        [Tooltip("How many instances of this prop to place.")]
        public int count = 5;
        /// <summary>
        /// Both distance bounds use 0 to mean no limit, so a band from 0 to 0 leaves the prop
        /// unconstrained.
        /// </summary>
        [Tooltip("Never place this prop closer than this to the EnvironmentAnchor (protects the subject). 0 = no minimum.")]
        public float minDistanceFromAnchor;
        [Tooltip("Never place this prop farther than this from the EnvironmentAnchor. 0 = no maximum.")]
        public float maxDistanceFromAnchor;
        /// <summary>
        /// Read as a min–max pair. With the default values, each instance gets a uniform scale
        /// between 0.9 and 1.1 times the prefab's size.
        /// </summary>
        [Tooltip("Each instance gets a random uniform scale within this range.")]
        public Vector2 scaleRange = new Vector2(0.9f, 1.1f);
        [Tooltip("Randomize each instance's Y rotation.")]
        public bool randomizeYRotation = true;
        [Tooltip("Optional — attaches a reusable movement behavior to each instance. Leave empty for a static prop.")]
        public MovementProfile movementProfile;
    }

    [CreateAssetMenu(menuName = "Environment/Context Object Profile", fileName = "NewContextObjectProfile")]
    public class ContextObjectProfile : ScriptableObject
    {
        [Tooltip("Same seed always produces the same layout — change it to reshuffle, keep it fixed to lock a composition in.")]
        public int randomSeed = 12345;
        [Tooltip("How many times the spawner retries a rejected point before giving up on one instance.")]
        public int maxPlacementAttempts = 30;
        public List<ContextObjectEntry> entries = new List<ContextObjectEntry>();
    }
}
