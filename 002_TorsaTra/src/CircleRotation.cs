using UnityEngine;

public class CircleRotation : MonoBehaviour {
    // The speed of the circle rotation, in degrees per second.
    public float rotationSpeed = 10f;

    // Start is called before the first frame update
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        // Scaling by deltaTime keeps the turn rate frame-rate independent, for example 10 degrees
        // per second at any frame rate.
        transform.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime);
    }
}
