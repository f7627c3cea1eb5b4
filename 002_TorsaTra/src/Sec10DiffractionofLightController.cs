/*
 * Holds a section definition text and exposes its assigned LightDiffractionController to other
 * code read-only.
 */
using UnityEngine;

public class Sec10DiffractionofLightController : MonoBehaviour
{
    [SerializeField]
    private LightDiffractionController lightDiffractionController;

    public LightDiffractionController LightDiffractionController => lightDiffractionController;

    public string definition;
}
