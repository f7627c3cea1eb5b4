/*
 * Holds only the section's definition text, set in the Inspector.
 */
using UnityEngine;

public class Sec5GalileanTransformationController : MonoBehaviour
{
    public string definition;
}
