/*
 * Holds one serialized definition string and has no behavior.
 */
using UnityEngine;

public class Sec8FermatsPrincipleController : MonoBehaviour
{
    public string definition;
}
