/*
 * Lists ambient particle prefabs in an editor-created asset. Each entry pairs a prefab with a cap
 * on its maximum particle count, where 0 keeps the prefab's own limit. The coverage area comes
 * from each prefab's Shape module.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EnvironmentSystem
{
    [Serializable]
    public class ParticleEntry
    {
        [Tooltip("Ambient particle prefab — dust motes, bubbles, spores, etc. Its own Shape module defines the coverage area.")]
        public GameObject prefab;
        [Tooltip("Caps this particle system's max particle count for mobile performance. 0 = leave the prefab's own setting.")]
        public int maxParticlesOverride;
    }

    [CreateAssetMenu(menuName = "Environment/Particle Profile", fileName = "NewParticleProfile")]
    public class ParticleProfile : ScriptableObject
    {
        public List<ParticleEntry> entries = new List<ParticleEntry>();
    }
}
