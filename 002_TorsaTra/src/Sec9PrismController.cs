/*
 * Holds five serialized prism definition strings and has no behavior.
 */
using UnityEngine;

public class Sec9PrismController : MonoBehaviour
{
    public string definition;
    public string refractionOfLightOnPrismDef;
    public string minimumDeviationAnglePrismDef;
    public string dispersonOfLightPrismDef;
    public string spectrumOfPrismDef;
}
