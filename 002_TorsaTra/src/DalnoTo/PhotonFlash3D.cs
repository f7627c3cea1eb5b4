/*
 * Moves a short-lived glowing object in one direction while it grows and fades, then destroys it.
 * Launch sets the direction and color and restarts the lifetime. Update advances the timer, moves
 * and scales the object, lowers the shader intensity toward zero, and destroys the GameObject once
 * lifeSeconds have passed. SetDriftSpeed can replace the default speed, and LaunchStationary uses
 * it to keep the flash in place.
 */
using UnityEngine;

namespace DalnoTo
{
    public class PhotonFlash3D : MonoBehaviour
    {
        [Tooltip("খালি রাখলে GetComponentInChildren দিয়ে অটো-খোঁজা হবে")]
        [SerializeField] private Renderer photonRenderer;

        [SerializeField] private float speed = 3.2f;
        [SerializeField] private float lifeSeconds = 1.1f;
        [SerializeField] private float growTo = 1.6f;
        [SerializeField] private float startIntensity = 1.6f;

        private float _t;
        private Vector3 _dir = Vector3.up;
        private Color _color = Color.white;
        /// <summary>
        /// Captured in Awake. Growth multiplies this base scale rather than the current one, so
        /// scaling does not compound from frame to frame.
        /// </summary>
        private Vector3 _baseScale;
        /// <summary>
        /// Per-renderer overrides give each photon its own color without creating material copies.
        /// </summary>
        private MaterialPropertyBlock _mpb;

        // -1 = default speed মানো; যেকোনো >=0 হলে সেই speed-এই fly করবে
        private float _speedOverride = -1f;

        private static readonly int CoreColorId = Shader.PropertyToID("_CoreColor");
        private static readonly int GlowColorId = Shader.PropertyToID("_GlowColor");
        private static readonly int IntensityId = Shader.PropertyToID("_Intensity");

        private void Awake()
        {
            if (photonRenderer == null)
            {
                photonRenderer = GetComponentInChildren<Renderer>();
            }

            _baseScale = transform.localScale;
            _mpb = new MaterialPropertyBlock();
        }

        /// <summary>প্রতিটা ফোটনের নিজের শিখা রং দিয়ে চালু করো — script একাই render + fade + cleanup করে।</summary>
        public void Launch(Vector3 direction, Color color)
        {
            // A near-zero direction cannot be normalized meaningfully, so it falls back to
            // straight up.
            _dir = direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector3.up;
            _color = color;
            _t = 0f;
            ApplyMaterial(startIntensity);
        }

        /// <summary>
        /// drift speed 0 করে এক জায়গায় রাখো, তারপর সাধারণ Launch দিয়ে চালু করো।
        /// </summary>
        public void LaunchStationary(Color color)
        {
            SetDriftSpeed(0f);
            Launch(Vector3.up, color);
        }

        /// <summary>
        /// drift speed একটা নির্দিষ্ট unit/sec-এ fix করো (default speed-এর বদলে)। negative passed মানে default-এ ফিরে যাও।
        /// </summary>
        public void SetDriftSpeed(float unitsPerSecond)
        {
            _speedOverride = unitsPerSecond;
        }

        private void Update()
        {
            _t += Time.deltaTime;
            // With lifeSeconds at 1.1, this is 0.5 after 0.55 s, which makes the scale 1.3 times
            // the base and the intensity 0.8.
            float normalized = Mathf.Clamp01(_t / lifeSeconds);

            // Any override of zero or more is used, including 0 for a stationary flash. A negative
            // value brings back the default speed.
            float currentSpeed = _speedOverride >= 0f ? _speedOverride : speed;
            transform.position += _dir * currentSpeed * Time.deltaTime;

            float scaleMultiplier = Mathf.Lerp(1f, growTo, normalized);
            transform.localScale = _baseScale * scaleMultiplier;

            ApplyMaterial(Mathf.Lerp(startIntensity, 0f, normalized));

            if (_t >= lifeSeconds)
            {
                Destroy(gameObject);
            }
        }

        private void ApplyMaterial(float intensity)
        {
            if (photonRenderer == null)
            {
                return;
            }

            // Reading the renderer's existing block first keeps any other overrides already set on
            // it.
            photonRenderer.GetPropertyBlock(_mpb);
            _mpb.SetColor(CoreColorId, Color.white);
            _mpb.SetColor(GlowColorId, _color);
            _mpb.SetFloat(IntensityId, intensity);
            photonRenderer.SetPropertyBlock(_mpb);
        }
    }
}
