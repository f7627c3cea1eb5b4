/*
 * Holds the section definition text and exposes the serialized length-contraction controller
 * through a read-only property.
 */
using UnityEngine;

public class Sec8LengthContractionController : MonoBehaviour
{
    public string definition;
    [SerializeField] LengthContractionController lengthContractionController;
    public LengthContractionController LengthContractionController => lengthContractionController;
}
