/*
 * Formats a float either as fixed decimals or as a LaTeX-style mantissa times a power of ten.
 */
using UnityEngine;

public static class ScientificNotationFormatter
{
    public static string F(float v, bool? scientific = null, int precision = 2)
    {
        if (Mathf.Approximately(v, 0))
            return "0";

        float abs = Mathf.Abs(v);

        // Automatic mode picks scientific notation for magnitudes of at least 100000 or below
        // 0.01; for example, 0.005 gives exp -3 and mantissa 5, shown as "5.00\times 10^{-3}".
        if (!scientific.HasValue)
            scientific = abs >= 100000 || abs < 0.01f;

        if (scientific == false)
            return v.ToString($"F{precision}");
        int exp = Mathf.FloorToInt(Mathf.Log10(abs));
        float mantissa = v / Mathf.Pow(10, exp);

        return $"{mantissa.ToString($"F{precision}")}\\times 10^{{{exp}}}";
    }
}
