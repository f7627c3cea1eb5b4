/*
 * Orbits this object around target by adding up yaw and pitch from drag input and repositioning it
 * every frame. The first touch's pixel delta takes precedence over the mouse, which counts only
 * while the left button is held.
 */
using Unity.Cinemachine;
using UnityEngine;

public class UpdateCameraController : MonoBehaviour
{
    public CinemachineCamera virtualCamera;
    public Transform target;
    public float orbitSpeed = 5f;
    public float distance = 10f;
    
    private float _yaw;
    private float _pitch;

    void Start()
    {
        
    }
    
    void Update()
    {
        HandleInpute();
        var rotation = Quaternion.Euler(_pitch, _yaw, 0);
        RotateCamera(rotation);
    }

    void HandleInpute()
    {
        var inputDeflection = Vector2.zero;
        if (Input.touchCount > 0)
        {
            inputDeflection =  Input.GetTouch(0).deltaPosition;
        } else if (Input.GetMouseButton(0))
        {
            inputDeflection = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        }
        
        // Angles add up without limits, and upward input lowers the pitch. Example: a touch delta
        // of 10 px in x, orbitSpeed 5 and deltaTime 0.02 add 1 degree of yaw.
        _yaw += inputDeflection.x * orbitSpeed * Time.deltaTime;
        _pitch -= inputDeflection.y * orbitSpeed * Time.deltaTime;
        
    }

    void RotateCamera(Quaternion rotation)
    {
        // The camera sits distance units behind target along the rotated forward and shares that
        // rotation, so it faces target.
        Vector3 direction = rotation * new Vector3(0, 0, -distance);
        transform.position = target.position + direction;
        transform.rotation = rotation;
    }
}
