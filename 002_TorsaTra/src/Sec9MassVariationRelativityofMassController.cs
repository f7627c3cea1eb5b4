/*
 * Holds the section definition text and exposes the serialized grid-warp and relativistic-mass
 * controllers through read-only properties.
 */
using UnityEngine;
public class Sec9MassVariationRelativityofMassController : MonoBehaviour
{
    public string definition;
    [SerializeField] GridWarpController gridWarpController;
    [SerializeField] RelativisticMassController relativisticMassController;
    public GridWarpController GridWarpController => gridWarpController;
    public RelativisticMassController RelativisticMassController => relativisticMassController;


}
