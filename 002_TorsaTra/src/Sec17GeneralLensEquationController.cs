/*
 * Holds one serialized definition string and has no behavior.
 */
using UnityEngine;

public class Sec17GeneralLensEquationController : MonoBehaviour
{
    public string definition;
}
