using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Spins about the local up axis at rotationSpeed degrees per second. The sign is negated, so a
    /// positive speed turns clockwise seen from above.
    /// </summary>
    public class RotateObject : MonoBehaviour
    {
        public float rotationSpeed = 50f;

        // Update is called once per frame
        void Update()
        {
            transform.Rotate(Vector3.up, -rotationSpeed * Time.deltaTime);
        }
    }
}
