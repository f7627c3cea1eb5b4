using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Fades the reactant and product emission rates toward an equal share, maxRate/2, so both
    /// flows settle at the same value.
    /// </summary>
    public class EquilibriumController : MonoBehaviour
    {
        public ParticleSystem reactantParticles; // Reference to the left-to-right particle system
        public ParticleSystem productParticles; // Reference to the right-to-left particle system
        public float timeToEquilibrium = 5f; // Time to reach equilibrium
        public float maxRate = 50f; // Maximum emission rate
        private float elapsedTime;
        private ParticleSystem.EmissionModule reactantEmission;
        private ParticleSystem.EmissionModule productEmission;

        private float reactantRate;
        private float productRate;
        void Start()
        {
            // EmissionModule is a struct proxy; writes through it still reach the particle system.
            reactantEmission = reactantParticles.emission;
            productEmission = productParticles.emission;

            // Initialize the emission rates
            SetEmission(reactantEmission, 0);
            // These set the emitters directly, and the rate fields match them, so the first Update
            // lerps each from its starting value.
            productRate = maxRate;
            SetEmission(productEmission, maxRate);
        }

        void Update()
        {
            // The lerp factor is timeToEquilibrium*deltaTime, a speed rather than a duration; at 5
            // and 60 fps each frame covers about 8% of the gap.
            reactantRate = Mathf.Lerp(reactantRate, maxRate / 2, timeToEquilibrium * Time.deltaTime);
            productRate = Mathf.Lerp(productRate, maxRate / 2, timeToEquilibrium * Time.deltaTime);
            SetEmission(reactantEmission, reactantRate);
            SetEmission(productEmission, productRate);

        }

        void SetEmission(ParticleSystem.EmissionModule emission, float rate)
        {
            ParticleSystem.MinMaxCurve rateOverTime = emission.rateOverTime;
            rateOverTime.constant = rate;
            emission.rateOverTime = rateOverTime;
        }

        /// <summary>
        /// Toggling the objects restarts the emitters; the rate fields are not reset.
        /// </summary>
        public void myReset()
        {
            //Reset
            reactantParticles.gameObject.SetActive(false);
            productParticles.gameObject.SetActive(false);

            reactantParticles.gameObject.SetActive(true);
            productParticles.gameObject.SetActive(true);
        }
    }
}
