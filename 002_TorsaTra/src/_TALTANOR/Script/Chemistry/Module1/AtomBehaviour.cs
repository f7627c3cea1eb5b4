using UnityEngine;

namespace _TALTANOR.Script.Chemistry.Module1
{
    /// <summary>
    /// Spins an atom and bobs it around the position it had at Start.
    /// </summary>
    public class AtomBehaviour : MonoBehaviour
    {
        public float rotationSpeed = 50f;
        public float floatSpeed = 2f;
        public float floatAmount = 0.05f;

        private Vector3 startPos;
        private float randomPhase;

        void Start()
        {
            startPos = transform.position;
            // The phase offset keeps atoms spawned together from bobbing in sync.
            randomPhase = Random.Range(0f, 10f); // Give each atom a unique rhythm
        }

        void Update()
        {
            // A. Spin around the world up axis
            transform.Rotate(Vector3.up * rotationSpeed * Time.deltaTime, Space.World);

            // Add a tiny wobble on a different axis for more life
            transform.Rotate(Vector3.right * (rotationSpeed / 2) * Time.deltaTime, Space.Self);

            // B. Floating Up and Down
            float newY = startPos.y + Mathf.Sin(Time.time * floatSpeed + randomPhase) * floatAmount;
            // X and Z are pinned to the start position, so anything else moving this transform
            // gets overwritten every frame.
            transform.position = new Vector3(startPos.x, newY, startPos.z);
        }
    }
}
