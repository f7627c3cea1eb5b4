/*
 * Exposes the serialized ACMeanRMSPloss reference read-only through a property, next to a public
 * definition string.
 */
using UnityEngine;
using Utilities;

public class Sec9AverageValueofAlternatingCurrentController : MonoBehaviour
{
    [SerializeField] private ACMeanRMSPloss acWaveSimulator;
    public string definition;
    public ACMeanRMSPloss ACMeanRMSPloss => acWaveSimulator;
}
