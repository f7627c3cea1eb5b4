using UnityEngine;

public class EfficiencyController : MonoBehaviour
{
    public float totalPowerInput = 50f;
    public float usefulPowerOutput = 40f;

    // Efficiency is the ratio of useful output to total input.
    public float GetEfficiency()
    {
        // 40 of 50 gives 80; a zero input divides by zero.
        return (usefulPowerOutput / totalPowerInput) * 100f;
    }

    public string definition;
}
