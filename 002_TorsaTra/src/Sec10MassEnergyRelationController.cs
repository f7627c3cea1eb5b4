/*
 * Holds the section definition text and exposes the serialized mass-energy simulator through a
 * read-only property.
 */
using UnityEngine;

public class Sec10MassEnergyRelationController : MonoBehaviour
{
    public string definition;

    [SerializeField] MassEnergySimulator massEnergySimulator;
    public MassEnergySimulator MassEnergySimulator => massEnergySimulator;
}
