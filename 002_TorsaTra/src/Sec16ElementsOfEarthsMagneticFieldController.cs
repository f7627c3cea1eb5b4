/*
 * Holds inspector text for the elements of the Earth's field and exposes the assigned
 * EarthMagneticFieldOnSphere through a read-only property.
 */
using UnityEngine;

public class Sec16ElementsOfEarthsMagneticFieldController : MonoBehaviour
{
    public string definition;
    public string declinationDef;
    public string inclinationDef;
    public string horizontalComponantDef;
    [SerializeField] EarthMagneticFieldOnSphere earthMagneticFieldOnSphere;

    public EarthMagneticFieldOnSphere EarthMagneticFieldOnSphere
    {
        get => earthMagneticFieldOnSphere;
    }
}
