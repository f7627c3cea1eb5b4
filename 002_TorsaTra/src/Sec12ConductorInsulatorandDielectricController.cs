/*
 * Groups two definition texts with the conductor/insulator and dielectric controllers, and exposes
 * the serialized references read-only.
 */
using UnityEngine;

public class Sec12ConductorInsulatorandDielectricController : MonoBehaviour
{
    public string conductorNInsulatorDefinition;
    public string dielctricDefinition;

    [SerializeField]
    private ConductorInsulatorController conductorInsulatorController;
    [SerializeField]
    private DielectricController dielectricController;

    public ConductorInsulatorController ConductorInsulatorController => conductorInsulatorController;
    public DielectricController DielectricController => dielectricController;
}
