/*
 * Supplies the force curve F(x) = 2x that the variable-force work area draws.
 */
using UnityEngine;

public class TwoXFunction : IWorkByVariableForce
{
    public float Function(float x)
    {
        return 2 * x;
    }
}
