/*
 * Spins this object about its local z axis at speed degrees per second.
 */
using UnityEngine;

namespace Chemistry
{
    public class UIRotator : MonoBehaviour
    {
        public float speed = 30f;

        void Update()
        {
            transform.Rotate(Vector3.forward, speed * Time.deltaTime);
        }
    }
}
