/*
 * Holds one definition text set in the Inspector.
 */
using UnityEngine;

public class Sec4ElectricFieldLinesController : MonoBehaviour
{
    public string definition;
}
