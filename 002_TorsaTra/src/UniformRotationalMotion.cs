using UnityEngine;

public class UniformRotationalMotion : MonoBehaviour
{
    public float rotationSpeed = 2;

    // Update is called once per frame
    void Update()
    {
        // transform.up is passed in local space, so the axis is not the body's own up unless it is
        // unrotated.
        transform.Rotate(transform.up,rotationSpeed*Time.deltaTime);
    }
}
