using UnityEngine;

namespace EnvironmentSystem
{
    /// <summary>
    /// Movement hook for MovementBehaviorType.PlantSway. Expects the instance's material to use a
    /// "wind sway" shader that reads these three properties; this component only writes the
    /// per-instance random values via a MaterialPropertyBlock so it doesn't break material batching
    /// across all instances.
    /// </summary>
    public class PlantSwayHook : MonoBehaviour, IEnvironmentMovement
    {
        private static readonly int SwaySpeedId = Shader.PropertyToID("_SwaySpeed");
        private static readonly int SwayAmountId = Shader.PropertyToID("_SwayAmount");
        private static readonly int SwayPhaseId = Shader.PropertyToID("_SwayPhase");

        /// <summary>
        /// Sets the three sway properties on this instance's renderer; the anchor argument is not
        /// used here.
        /// </summary>
        public void Init(MovementProfile profile, Transform anchor, System.Random rng)
        {
            var renderer = GetComponent<Renderer>();
            if (renderer == null) { Debug.LogWarning("[PlantSwayHook] No Renderer found on this instance; sway parameters were not applied.", this); return; }

            var block = new MaterialPropertyBlock();
            // Reads the existing block first so properties set elsewhere on this renderer survive
            // the SetPropertyBlock below.
            renderer.GetPropertyBlock(block);
            block.SetFloat(SwaySpeedId, profile.swaySpeed);
            block.SetFloat(SwayAmountId, profile.swayAmount);
            // Random phase in [0, 2π) so neighbouring plants don't sway in lockstep; consumes one
            // value from the shared rng.
            block.SetFloat(SwayPhaseId, (float)rng.NextDouble() * Mathf.PI * 2f);
            renderer.SetPropertyBlock(block);
        }
    }
}
