/*
 * Eases its object toward a random target inside a ball of radius that is flattened along Y.
 * Targets use a clamped bell-shaped draw with the same scaling as the model base, and a new one is
 * picked every third frame. The easing factor stays the same across frame rates.
 */
using UnityEngine;

namespace Pelsatix
{
    public class QuantumJitter : MonoBehaviour
    {
        public float radius = 1.2f;
        public float speed = 2f;
        public float smooth = 10f;

        Vector3 target;

        void OnEnable()
        {
            target = RandomPoint();
        }

        void Update()
        {
            // refresh occasionally (cheap)
            if (Time.frameCount % 3 == 0)
                target = RandomPoint();

            // This sets the local position, so the wandering is centred on the parent's origin.
            // With smooth 10 at 60 frames per second the factor is about 0.15.
            transform.localPosition = Vector3.Lerp(transform.localPosition, target, 1f - Mathf.Exp(-smooth * Time.deltaTime));
        }

        Vector3 RandomPoint()
        {
            float gx = Gaussian() * 0.45f;
            float gy = Gaussian() * 0.35f;
            float gz = Gaussian() * 0.45f;
            return Vector3.ClampMagnitude(new Vector3(gx, gy, gz), 1f) * radius;
        }

        float Gaussian()
        {
            float u1 = Mathf.Max(0.000001f, Random.value);
            float u2 = Random.value;
            return Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Cos(2f * Mathf.PI * u2);
        }
    }
}
