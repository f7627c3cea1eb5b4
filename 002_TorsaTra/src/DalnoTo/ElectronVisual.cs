/*
 * Pulses an electron's scale and an optional light's intensity on a sine wave every frame, and
 * lets callers clear or pause its trail. Scale and light share one wave value, so the sphere is
 * brightest when it is largest.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// Sci-fi energy sphere.
    /// কম্পোনেন্ট: Trail (TrailRenderer) + Glow (Light) — Inspector-এ সংযুক্ত করো।
    /// </summary>
    public class ElectronVisual : MonoBehaviour
    {
        [Header("Assign in Inspector (কোড দিয়ে বানানো হবে না)")]
        [Tooltip("লেজ / Trail — prefab-এ যোগ করে এখানে ড্র্যাগ করুন")]
        [SerializeField] private TrailRenderer trail;
        [Tooltip("গ্লো লাইট বা গ্লো Image (ঐচ্ছিক)")]
        [SerializeField] private Light glow;
        [Tooltip("যে Transform-টি pulse করবে (খালি রাখলে this.transform)")]
        [SerializeField] private Transform pulseTarget;

        [Header("Glow Pulse")]
        [SerializeField] private float basePulseScale = 1f;
        [SerializeField] private float pulseAmount = 0.12f;
        [SerializeField] private float pulseSpeed = 3f;
        [SerializeField] private float minLightIntensity = 1.2f;
        [SerializeField] private float maxLightIntensity = 2.4f;

        private float _seed;

        private void Awake()
        {
            if (pulseTarget == null)
            {
                // Falling back to the component's own transform means Update never has to
                // null-check the pulse target.
                pulseTarget = transform;
            }

            // ইলেকট্রনগুলো যেন একই সাথে না pulse করে
            _seed = UnityEngine.Random.value * 10f;
        }

        private void Update()
        {
            // Sine pulse, 0..1
            float wave = (Mathf.Sin((Time.time + _seed) * pulseSpeed) + 1f) * 0.5f;
            // Subtracting 0.5 gives a range of -0.5 to 0.5, and doubling gives -1 to 1. With the
            // default values the scale swings between 0.88 and 1.12.
            float scale = basePulseScale + (wave - 0.5f) * 2f * pulseAmount;
            pulseTarget.localScale = new Vector3(scale, scale, scale);

            if (glow != null)
            {
                // With the default values the intensity runs from 1.2 at the bottom of the wave to
                // 2.4 at its peak.
                glow.intensity = Mathf.Lerp(minLightIntensity, maxLightIntensity, wave);
            }
        }

        /// <summary>নতুন shell-এ আসার সময় trail পরিষ্কার করুন।</summary>
        public void ClearTrail()
        {
            if (trail != null)
            {
                trail.Clear();
            }
        }

        /// <summary>Tween শেষে trail বন্ধ রাখতে (optional)।</summary>
        public void SetTrailEnabled(bool on)
        {
            if (trail != null)
            {
                // Turning off emitting stops new trail points, but existing points still fade out.
                // ClearTrail, by contrast, removes them at once.
                trail.emitting = on;
            }
        }
    }
}
