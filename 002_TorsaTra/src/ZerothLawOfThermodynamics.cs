/*
 * Holds the zeroth law's statement and description texts, with no behaviour.
 */
using UnityEngine;

public class ZerothLawOfThermodynamics : MonoBehaviour
{
    public string statement;
    public string description;
}
