/*
 * Adds a TrailRenderer to this object once, in Start, and sets it up from the inspector fields.
 * The setup covers the material, the lifetime, a linear width taper from startWidth to endWidth,
 * no shadows and rounded end caps.
 */
using UnityEngine;

namespace Chemistry
{
    public class AddTrailRenderer : MonoBehaviour
    {
        public Material trailMaterial;
        [Header("Trail Settings")]
        public float trailTime = 1.5f;
        public float startWidth = 0.5f;
        public float endWidth = 0.05f;

        private TrailRenderer trail;

        void Start()
        {
            AddTrail();
        }

        void AddTrail()
        {
            trail = gameObject.AddComponent<TrailRenderer>();

            if (trailMaterial != null)
            {
                trail.material = trailMaterial;
            }
            else
            {
                // With no material assigned, a new one is built from the built-in Sprites/Default
                // shader so the trail still has something to draw with.
                trail.material = new Material(Shader.Find("Sprites/Default"));
            }

            trail.time = trailTime;
            // Keyframe times 0 and 1 span the trail from head to tail, so with the defaults the
            // width falls from 0.5 to 0.05.
            trail.widthCurve = new AnimationCurve(
                new Keyframe(0, startWidth),
                new Keyframe(1, endWidth));

            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows = false;
            trail.numCapVertices = 4;
        }
    }

}
