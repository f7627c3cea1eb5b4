/*
 * Marks a scene object with the absorber material it represents.
 */
using UnityEngine;

public class AbsorberBlock : MonoBehaviour
{
    public AbsorberMaterial materialType;
}
