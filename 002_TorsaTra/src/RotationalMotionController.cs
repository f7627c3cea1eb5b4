/*
 * Switches between the angular velocity and angular acceleration displays, deactivating one
 * GameObject before activating the other. It also holds the two section controllers and their
 * definition strings.
 */
using UnityEngine;

public class RotationalMotionController : MonoBehaviour
{
    public GameObject angularVelocityGO;
    public GameObject angularAccelerationGO;

    public Section10Controller angularVelocityController;
    public Section11Controller angularAccelerationController;

    public string angularVelocityDefinition;
    public string angularAccelerationDefinition;

    public void EnableAngularVelocity()
    {
        angularAccelerationGO.SetActive(false);
        angularVelocityGO.SetActive(true);
    }

    public void EnableAngularAcceleration()
    {
        angularVelocityGO.SetActive(false);
        angularAccelerationGO.SetActive(true);
    }
}
