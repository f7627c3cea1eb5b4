/*
 * Holds a scene-wide temperature that MagneticMaterial reads through the static Instance.
 */
using UnityEngine;

public class TemperatureControllerCurie : MonoBehaviour
{
    public static TemperatureControllerCurie Instance;

    public float temperature = 300f;

    void Awake()
    {
        // The last instance to wake is the one read.
        Instance = this;
    }
}
