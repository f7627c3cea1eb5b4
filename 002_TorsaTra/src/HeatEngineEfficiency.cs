/*
 * Computes heat engine efficiency as a percentage from two input fields. It recomputes whenever
 * either text changes, using the last parsed value of the other field, which stays 0 until it is
 * set.
 */
using TMPro;
using UnityEngine;

public class HeatEngineEfficiency : MonoBehaviour
{
    public string definition;
    public TMP_InputField q1InputField;
    public TMP_InputField q2InputField;
    public TMPro.TextMeshProUGUI result;

    private float q1;
    private float q2;

    private void OnEnable()
    {
        q1InputField.onValueChanged.AddListener(SetQ1);
        q2InputField.onValueChanged.AddListener(SetQ2);
    }

    private void SetQ2(string value)
    {
        // Empty or non-numeric text makes float.Parse throw, and the catch shows the error text
        // instead. A zero q1 does not throw: float division gives an infinite or NaN result.
        try
        {            
            q2 = float.Parse(value);
            result.text = $"{GetHeatEngineEfficiency(q1, q2):F2}";
        }
        catch
        {
            result.text = "Invalid Input for Q<sub>2</sub>";
        }
    }

    private void SetQ1(string value)
    {
        try
        {            
            q1 = float.Parse(value);
            result.text = $"{GetHeatEngineEfficiency(q1, q2):F2}";
        }
        catch
        {
            result.text = "Invalid Input for Q<sub>1</sub>";
        }
    }

    /// <summary>
    /// Example: q1 = 100 and q2 = 60 give (1 − 0.6) × 100 = 40.
    /// </summary>
    public float GetHeatEngineEfficiency(float q1, float q2)
    {
        return (1 - (q2 / q1)) * 100;
    }

    private void OnDisable()
    {
        q1InputField.onValueChanged.RemoveListener(SetQ1);
        q2InputField.onValueChanged.RemoveListener(SetQ2);
    }
}
