/*
 * Holds references to two objects and a strain controller; Update does nothing.
 */
using UnityEngine;

public class ResultTangentialStressController : MonoBehaviour
{
    public GameObject opaqueGO;
    public GameObject originalGO;
    public StrainController strainController;

    void Update()
    {
    }
}
