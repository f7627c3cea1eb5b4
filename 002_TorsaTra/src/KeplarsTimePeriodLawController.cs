/*
 * Holds the two orbit values, two spline controllers and two result labels for the time period
 * law; enabling it does nothing.
 */
using TMPro;
using UnityEngine;

public class KeplarsTimePeriodLawController : MonoBehaviour
{
    public float a1 = 15.11f;
    public float a2 = 19.52f;

    public SplineController earth1Controller;
    public SplineController earth2Controller;

    public TextMeshProUGUI earth1Result;
    public TextMeshProUGUI earth2Result;

    void OnEnable()
    {
              
    }
}
