/*
 * Moves a short-lived particle under scaled gravity with optional random jitter and drag, leaving
 * a coloured trail. Init sets the motion parameters and adds a TrailRenderer whose material comes
 * from a static cache keyed by quantised colour. Update integrates the motion each frame. It calls
 * Expire once the age reaches the lifetime or, when maxDistance is positive, once the particle
 * strays farther than that from its start. Expire runs the callback, hides the body and destroys
 * the object after the trail has had time to fade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// ballistic গ্যাসীয় কণা: gravity-scaled velocity + optional jitter/drag, পেছনে একটা TrailRenderer।
    /// life শেষ হলে (বা maxDistance পেরোলে) অণু লুকিয়ে যায়, trail মিলিয়ে গেলে destroy হয়।
    /// </summary>
    public class JetMolecule3D : MonoBehaviour
    {
        private Vector3 _velocity;
        private float _gravityScale, _drag, _jitterStrength;
        private float _life, _age;
        private float _maxDistance;
        private Vector3 _origin;
        private Action _onExpire;
        private bool _expired;

        /// <summary>
        /// glowColor = শুধু trail-এর রঙ; trailWidth = trail-এর শুরুর প্রস্থ।
        /// </summary>
        public void Init(Vector3 velocity, float gravityScale, float drag, float jitterStrength, float life, Color glowColor, float trailWidth = 0.05f, float maxDistance = 0f, Action onExpire = null)
        {
            _velocity = velocity;
            _gravityScale = gravityScale;
            _drag = drag;
            _jitterStrength = jitterStrength;
            _life = Mathf.Max(0.05f, life);
            _maxDistance = maxDistance;
            // Start point for the distance check; a maxDistance of zero turns that check off.
            _origin = transform.position;
            _onExpire = onExpire;

            var trail = gameObject.AddComponent<TrailRenderer>();
            // Half the lifetime, kept within 0.12–0.55 s: a 2 s life gives 0.55 and a 0.2 s life
            // gives 0.12.
            trail.time = Mathf.Clamp(_life * 0.5f, 0.12f, 0.55f);
            trail.startWidth = trailWidth;
            trail.endWidth = 0f;
            trail.minVertexDistance = 0.015f;
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows = false;
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0f, 1f) }
            );
            trail.colorGradient = grad;
            trail.material = GetTrailMaterial(glowColor);
        }

        private void Update()
        {
            // After expiry the particle stops moving while it waits to be destroyed.
            if (_expired) return;
            _age += Time.deltaTime;
            _velocity += Vector3.down * (9.8f * _gravityScale) * Time.deltaTime;
            if (_jitterStrength > 0f)
                _velocity += UnityEngine.Random.insideUnitSphere * _jitterStrength * Time.deltaTime;
            if (_drag > 0f)
                _velocity *= Mathf.Clamp01(1f - _drag * Time.deltaTime);
            transform.position += _velocity * Time.deltaTime;
            transform.Rotate(new Vector3(70f, 110f, 40f) * Time.deltaTime, Space.Self);

            bool tooOld = _age >= _life;
            bool tooFar = _maxDistance > 0f && Vector3.Distance(transform.position, _origin) > _maxDistance;
            if (tooOld || tooFar) Expire();
        }

        private void Expire()
        {
            if (_expired) return;
            _expired = true;
            _onExpire?.Invoke();
            // Every renderer except trails is disabled, so the particle vanishes while its trail
            // keeps fading.
            foreach (var r in GetComponentsInChildren<Renderer>())
                if (!(r is TrailRenderer)) r.enabled = false;
            var trail = GetComponent<TrailRenderer>();
            // Destruction waits for the trail time plus 0.1 s, or 0.3 s when no trail is present.
            float destroyIn = trail != null ? trail.time + 0.1f : 0.3f;
            Destroy(gameObject, destroyIn);
        }

        // ---- Shared trail material (রঙ অনুযায়ী cache করা)

        private static Shader _trailShader;
        private static readonly Dictionary<int, Material> TrailMatCache = new Dictionary<int, Material>();
        private const float TrailGlowIntensity = 1.6f;

        private static Material GetTrailMaterial(Color c)
        {
            int key = ColorKey(c);
            // A cached material that was destroyed compares equal to null and is rebuilt.
            if (TrailMatCache.TryGetValue(key, out var cached) && cached != null) return cached;
            if (_trailShader == null) _trailShader = Shader.Find("DalnoTo/URP/CometTrailGlow");
            if (_trailShader == null) return null; // fall back to the renderer's built-in default
            var mat = new Material(_trailShader) { name = "JetTrail_" + key };
            mat.SetColor("_TintColor", c);
            mat.SetFloat("_Intensity", TrailGlowIntensity);
            TrailMatCache[key] = mat;
            return mat;
        }

        private static int ColorKey(Color c)
        {
            // Each channel is rounded to one of 33 steps (0–32) and packed into its own byte, so
            // nearby colours share one material; alpha is ignored.
            return (Mathf.RoundToInt(c.r * 32) << 16) | (Mathf.RoundToInt(c.g * 32) << 8) | Mathf.RoundToInt(c.b * 32);
        }
    }
}
