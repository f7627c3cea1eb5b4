/*
 * Holds a section definition text and exposes its assigned PolarizationController read-only.
 */
using UnityEngine;

public class Sec12CoherenceofLightController : MonoBehaviour
{
    [SerializeField]
    private PolarizationController polarizationController;

    public PolarizationController PolarizationController => polarizationController;

    public string definition;
}
