/*
 * Holds the field strength that a spawned arrow represents.
 */
using UnityEngine;

public class ArrowData : MonoBehaviour
{
    public float fieldMagnitude;
}
