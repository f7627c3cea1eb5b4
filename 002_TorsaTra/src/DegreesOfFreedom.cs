/*
 * Holds four definition texts and exposes three scene objects, assigned in the Inspector, through
 * read-only properties; the component has no behaviour of its own.
 */
using UnityEngine;

public class DegreesOfFreedom : MonoBehaviour
{
    public GameObject Equipartition => equipartition;
    public GameObject SteamnGas => steamnGas;
    public GameObject DegreeOfFreedom => degreeOfFreedom;

    public string degreesOfFreedomDefinition;
    public string equalDivisionOfPowerDifinition;
    public string steamAndGasDefinition;
    public string saturatedAndUnsaturatedVapourPressureDefinition;

    [SerializeField] private GameObject degreeOfFreedom;
    [SerializeField] private GameObject equipartition;
    [SerializeField] private GameObject steamnGas;
}
