/*
 * Holds one definition text set in the Inspector.
 */
using UnityEngine;

public class ThermalEquilibrium : MonoBehaviour
{
    public string definition;
}
