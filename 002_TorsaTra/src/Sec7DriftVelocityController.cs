/*
 * Holds a single definition text, set through its public field.
 */
using UnityEngine;

public class Sec7DriftVelocityController : MonoBehaviour {

    public string definition;
}
