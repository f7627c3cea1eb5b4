/*
 * Groups one environment's settings into a single asset by referencing six sub-profiles:
 * background, lighting, atmosphere, context objects, particles and audio. Each sub-profile is its
 * own asset, so several EnvironmentProfile assets can share one.
 */
using UnityEngine;

namespace EnvironmentSystem
{
    [CreateAssetMenu(menuName = "Environment/Environment Profile", fileName = "NewEnvironmentProfile")]
    public class EnvironmentProfile : ScriptableObject
    {
        [Tooltip("Skybox and optional backdrop/ground prop.")]
        public BackgroundProfile background;
        [Tooltip("Sun and ambient light mood.")]
        public LightingProfile lighting;
        [Tooltip("Fog / URP Volume atmosphere.")]
        public AtmosphereProfile atmosphere;
        [Tooltip("Decorative props scattered around the subject.")]
        public ContextObjectProfile contextObjects;
        [Tooltip("Ambient particle systems (dust, bubbles, spores).")]
        public ParticleProfile particles;
        [Tooltip("Looping ambient soundscape.")]
        public AudioProfile audio;
    }
}
