/*
 * Orbits planets around a sun each frame while rotate is set.
 */
using UnityEngine;

public class SolarSystem : MonoBehaviour
{
    [SerializeField] GameObject[] planetsHierarchy;
    [SerializeField] float[] planetsRotationSpeed;
    [SerializeField] bool rotate;

    /// <summary>
    /// Turns the object about its own up axis by speed degrees per second.
    /// </summary>
    void ShelfRotation(GameObject go, float speed)
    {
        go.transform.Rotate(Vector3.up, speed * Time.deltaTime);
    }

    void RotateAroundSun(Transform sunPosition, GameObject planet, float speed)
    {
        planet.transform.RotateAround(sunPosition.position, Vector3.up, -speed * Time.deltaTime);
    }

    void Update()
    {
        if (rotate)
        {
            RotatePlanets();
        }
    }

    /// <summary>
    /// Element 0 is the sun and stays in place. Each later element orbits the sun's position about
    /// world up at the speed with the same index, so planetsRotationSpeed needs at least as many
    /// entries, and its entry 0 is ignored.
    /// </summary>
    void RotatePlanets()
    {
        for (int i = 1; i < planetsHierarchy.Length; i++)
        {
            RotateAroundSun(planetsHierarchy[0].transform, planetsHierarchy[i], planetsRotationSpeed[i]);
        }
    }
}
