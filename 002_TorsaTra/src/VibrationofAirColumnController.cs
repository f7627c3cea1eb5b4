/*
 * Shows or hides parts of an air-column resonance scene and resizes the air column. Separate
 * setters toggle the first wave, its reflection, the summed wave and every valve object.
 * SetAirColumnLength scales and moves both the air column and the summed air column with the same
 * formula, so the two stay matched.
 */
using UnityEngine;

public class VibrationofAirColumnController : MonoBehaviour
{
    [SerializeField] private AirColulmResonance airColulmResonance;
    public AirColulmResonance AirColulmResonance { get { return airColulmResonance; } }
    public string definition;
    public string openDefinition;
    public string closeDefinition;
    public float baseLength = 0.1f;
    [Space]
    [SerializeField] private Transform firstWave;
    [SerializeField] private Transform firstReflectionWave;
    [SerializeField] private Transform sumWave;
    [SerializeField] private Transform airColumn;
    [SerializeField] private Transform sumAirColulm;
    [SerializeField] private Transform[] valve;
    private Vector3 initialPosition;

    void Start()
    {
        initialPosition = airColumn.localPosition;
    }
    public void SetFirstWaveActDeact(bool status)
    {
        firstWave.gameObject.SetActive(status);
    }
    public void SetFirstReflactionWaveActDeact(bool status)
    {
        firstReflectionWave.gameObject.SetActive(status);
    }
    public void SetSumWaveActDeact(bool status)
    {
        sumWave.gameObject.SetActive(status);
    }
    public void OpenCloseValve(bool status)
    {
        // Every valve object gets the same state; true shows them all.
        foreach (var item in valve)
        {
            item.gameObject.SetActive(status);
        }
    }
    public void SetAirColumnLength(float value)
    {
        // The width is baseLength times value; baseLength 0.1 and value 4 give an x scale of 0.4.
        airColumn.localScale = new Vector3(baseLength * value, airColumn.localScale.y, airColumn.localScale.z);
        // The x position is (0.1·value − 1) / 0.45, so value 10 centres the column at 0 and value
        // 4 puts it at about −1.33. This uses the constant 0.1, not baseLength, so changing
        // baseLength changes the width without moving the column.
        airColumn.localPosition = new Vector3(((0.1f / 0.45f) * value) - 1f / 0.45f,  0, 0);
        sumAirColulm.localScale = new Vector3(baseLength * value, sumAirColulm.localScale.y, sumAirColulm.localScale.z);
        sumAirColulm.localPosition = new Vector3(((0.1f / 0.45f) * value) - 1f / 0.45f, 0, 0);
    }
}
