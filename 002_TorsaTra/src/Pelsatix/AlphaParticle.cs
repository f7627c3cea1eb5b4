using UnityEngine;

namespace Pelsatix {
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class AlphaParticle : MonoBehaviour {
        [Header("Motion")]
        public float speed = 6f;
        [Header("Repulsion")]
        public float repulsionStrength = 300f;
        public float interactionRadius = 10f;
        public float minDistance = 0.15f;

        private Rigidbody2D rb;
        private SpriteRenderer sprite;
        private TrailRenderer trail;

        private Vector2 initialDir;      // forward direction at spawn
        private float maxDeflection;    // max angle reached (degrees)
        private MaterialPropertyBlock mpb;

        public Color c;
        private void OnEnable() {
            rb = GetComponent<Rigidbody2D>();
            sprite = GetComponent<SpriteRenderer>();
            trail = GetComponent<TrailRenderer>();
            mpb = new MaterialPropertyBlock();
            // The spawn direction is the object's right axis. All deflection is measured against
            // it.
            initialDir = transform.right.normalized; // default 2D forward
            rb.linearVelocity = initialDir * speed;
            rb.gravityScale = 0f;              // no gravity
            rb.linearDamping = 0f;               // no drag
            rb.angularDamping = 0f;
            rb.freezeRotation = false;         // rotate with velocity
        }

        private void FixedUpdate() {
            // --- Repulsion FIELD from all gold nuclei ---
            Vector2 totalForce = Vector2.zero;

            foreach (GoldNucleus g in GoldNucleus.All) {
                Vector2 repelDir = rb.position - (Vector2)g.transform.position;
                float d = repelDir.magnitude;
                // Nuclei beyond interactionRadius are ignored. Inside minDistance the force is
                // skipped so that 1/d² cannot blow up. Example: a strength of 300 at d = 0.5 gives
                // 1200.
                if (d < interactionRadius && d > minDistance) {
                    float invSq = repulsionStrength / (d * d);
                    totalForce += repelDir.normalized * invSq;
                }
            }

            rb.AddForce(totalForce, ForceMode2D.Force);

            // --- Keep moving (never stops) ---
            // If velocity drops to ~0, send it back opposite initialDir.
            if (rb.linearVelocity.sqrMagnitude < 0.01f) {
                rb.linearVelocity = -initialDir * speed;
            }

            // Normalize speed (no acceleration)
            rb.linearVelocity = rb.linearVelocity.normalized * speed;

            // --- ROTATE to match velocity direction (2D) ---
            RotateToVelocity();

            // --- COLOR BY DEFLECTION ---
            // 0° = total transmission (green), 180° = back scatter (red)
            UpdateColor();
        }

        private void RotateToVelocity() {
            float angleDeg = Mathf.Atan2(rb.linearVelocity.y, rb.linearVelocity.x) * Mathf.Rad2Deg;
            rb.MoveRotation(angleDeg);
        }

        private void UpdateColor() {
            Vector2 currentDir = rb.linearVelocity.normalized;
            float deflection = Vector2.Angle(initialDir, currentDir); // 0..180°, sign-agnostic

            // Track max deflection
            maxDeflection = Mathf.Max(maxDeflection, deflection);

            // Map deflection -> color: green (0°) -> red (180°)
            c = Color.Lerp(Color.green, Color.red, maxDeflection / 180f);
            // The trail is given the same material so that it matches the particle's colour.
            sprite.material.color = c;
            sprite.material.SetColor("_EmissionColor", c);
            trail.material = sprite.material;
        }
    }
}
