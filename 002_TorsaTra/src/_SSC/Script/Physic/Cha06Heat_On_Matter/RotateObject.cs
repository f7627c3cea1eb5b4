/*
 * Spins objectTransform about its local z axis at speed degrees per second while isRotating is
 * set; enabling the component turns the spin on and disabling it turns the spin off.
 */
using UnityEngine;

namespace _SSC.Script.Physic.Cha06Heat_On_Matter
{
    public class RotateObject : MonoBehaviour
    {
        public float speed = 100f;
        [SerializeField] private Transform objectTransform;
        public bool isRotating = true;

        private void OnEnable()
        {
            isRotating = true;
        }

        // Update is called once per frame
        void Update()
        {
            if (isRotating) objectTransform.Rotate(0, 0, speed * Time.deltaTime);
        }

        private void OnDisable()
        {
            isRotating = false;
        }
    }
}
