/*
 * Stores atmosphere settings in an editor-created asset: a URP Volume Profile and a simple fog set
 * that the tooltip treats as the fallback when no profile is assigned. Nothing here applies them.
 */
using UnityEngine;

namespace EnvironmentSystem
{
    [CreateAssetMenu(menuName = "Environment/Atmosphere Profile", fileName = "NewAtmosphereProfile")]
    public class AtmosphereProfile : ScriptableObject
    {
        [Tooltip("Preferred path — a URP Volume Profile authored with Fog/Color Adjustments/Vignette overrides. Applied as an additional global Volume, layered alongside any Volume the scene already has.")]
        public UnityEngine.Rendering.VolumeProfile urpVolumeProfile;

        [Tooltip("Fallback simple fog, used only if no URP Volume Profile is assigned above.")]
        public bool enableSimpleFog;
        public FogMode simpleFogMode = FogMode.ExponentialSquared;
        public Color simpleFogColor = Color.gray;
        /// <summary>
        /// Under Unity's FogMode, density affects only the exponential modes, and start and end
        /// affect only Linear.
        /// </summary>
        public float simpleFogDensity = 0.02f;
        public float simpleFogStart;
        public float simpleFogEnd = 50f;
    }
}
