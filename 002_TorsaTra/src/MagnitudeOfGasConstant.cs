using UnityEngine;

/// <summary>
/// This is to be put inside the Magnitude of Gas Constant GO
/// </summary>
public class MagnitudeOfGasConstant : MonoBehaviour
{
    float p, v, t, n;

    /// <summary>
    /// R = PV / (nT); n or t of 0 gives infinity or NaN. E.g. p=101300, v=0.0224, n=1, t=273 gives
    /// about 8.31.
    /// </summary>
    public float CalculateR(float p, float v, float t, float n)
    {
        return (p * v) / (n * t);
    }
}
