/*
 * Moves its object each frame along a circle of radius around center, with the angle set by time,
 * speed and phaseOffset and the circle tilted by planeEuler. The position is written in world
 * space from center's position only, so center's rotation and scale do not bend the path.
 */
using UnityEngine;

namespace Pelsatix
{
    public class ElectronOrbit : MonoBehaviour
    {
        public Transform center;
        public float radius = 2f;
        public float speed = 1f;
        public Vector3 planeEuler = Vector3.zero; // tilt
        public float phaseOffset = 0f;

        void Update()
        {
            if (!center) return;

            // The angle is in radians; speed 1.2 gives about one lap every 5.2 seconds.
            float t = Time.time * speed + phaseOffset;

            // base orbit around Y
            Vector3 local = new Vector3(Mathf.Cos(t), 0f, Mathf.Sin(t)) * radius;

            // apply plane tilt
            var rot = Quaternion.Euler(planeEuler);
            transform.position = center.position + (rot * local);
        }
    }
}
