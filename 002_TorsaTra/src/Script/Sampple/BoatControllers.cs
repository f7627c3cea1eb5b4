/*
 * Moves this object each frame across the XZ plane along aimAngle at boatSpeed units per second.
 */
using UnityEngine;

namespace Script.Sampple
{
    internal class BoatControllers : MonoBehaviour
    {
        public float boatSpeed = 4f;

        public float aimAngle = 0f; 

        private void Update()
        {
            // aimAngle is measured in degrees from +Z toward +X: 0 moves along +Z and 90 along +X.
            float angle = aimAngle * Mathf.Deg2Rad;
            Vector3 targetDirection = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));

            transform.Translate(targetDirection * boatSpeed * Time.deltaTime, Space.World);
        }

    }
}
