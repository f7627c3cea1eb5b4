/*
 * Reads the electric field magnitude and potential at two sensor transforms. It asks the
 * force-field line spawner to compute each value at the sensor's current position.
 */
using UnityEngine;

public class Sec6ElectricDipoleController : MonoBehaviour
{
    public string definition;

    public string efDef;
    public string potentialDef;

    public Transform electricFieldSensor;
    public Transform voltageSensor;
    [Header("Sensor Outputs")]
    [SerializeField]
    float sensorElectricFieldMagnitude;

    [SerializeField]
    float sensorVoltage;

    [SerializeField]
    private ForceFieldLineSpawner forceFieldLineSpawner;

    /// <summary>
    /// A missing sensor reports 0 for its value. The spawner is needed whenever either sensor is
    /// assigned.
    /// </summary>
    public (float electricFieldMagnitude, float voltage) GetSensorReadings()
    {
        float ef = 0f;
        float v = 0f;

        if (electricFieldSensor != null)
        {
            ef = forceFieldLineSpawner.ComputeElectricFieldMagnitudeAt(electricFieldSensor.position);
        }

        if (voltageSensor != null)
        {
            v = forceFieldLineSpawner.ComputeElectricPotentialAt(voltageSensor.position);
        }

        return (ef, v);
    }
}
