/*
 * Holds only a public definition string, editable in the Inspector.
 */
using UnityEngine;

public class Sec2StaticElecDueFrictionController : MonoBehaviour
{
    public string definition;
}
