/*
 * Holds only the section's definition text, set in the Inspector.
 */
using UnityEngine;

public class Sec6LorentzTransformationController : MonoBehaviour
{
    public string definition;
}
