/*
 * Approximates a bar magnet's field at a point as a push away from the north pole plus a pull
 * toward the south pole, each falling as 1/(r²+0.2) and scaled by strength.
 */
using UnityEngine;

public class BarMagnetField : MonoBehaviour
{
    public Transform northPole;
    public Transform southPole;
    public float strength = 5f;

    public Vector3 GetField(Vector3 position)
    {
        Vector3 rN = position - northPole.position;
        Vector3 rS = position - southPole.position;

        Vector3 fieldN = rN.normalized / (rN.sqrMagnitude + 0.2f);
        Vector3 fieldS = -rS.normalized / (rS.sqrMagnitude + 0.2f);

        return (fieldN + fieldS) * strength;
    }
}
