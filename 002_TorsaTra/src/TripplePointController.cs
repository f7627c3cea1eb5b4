/*
 * Holds five definition texts for the triple point and the temperature scales, with no behaviour.
 */
using UnityEngine;

public class TripplePointController : MonoBehaviour
{
    public string tripplePointDefinition;
    public string waterTripplePointDefinition;
    public string kelvinDefinition;
    public string absoluteScaleDefinition;
    public string internationalScaleDefinition;
}
