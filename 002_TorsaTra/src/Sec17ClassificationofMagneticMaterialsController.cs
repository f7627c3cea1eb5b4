/*
 * Holds inspector text for each class of magnetic material and gives other code read-only access
 * to the assigned MagneticMaterialResponse component.
 */
using UnityEngine;

public class Sec17ClassificationofMagneticMaterialsController : MonoBehaviour
{
    public string definition;
    public string diaDef;
    public string paraDef;
    public string ferroDef;
    public string antiFerroDef;
    public string ferriDef;
    [SerializeField] MagneticMaterialResponse magneticMaterialResponse;

    public MagneticMaterialResponse MagneticMaterialResponse
    {
        get => magneticMaterialResponse;
    }
}
