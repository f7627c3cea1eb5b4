using System;
using UnityEngine;

/// <summary>
/// Lets the user drag the body vertically and estimates how fast the spring-damper oscillation
/// decays, reporting it on release.
/// </summary>
public class ObjectPullControllerY : MonoBehaviour
{
    // Reference to the main camera to convert screen position to world
    private Camera mainCamera;
    private bool isDragging;
    public event Action<float> OnPositionChange;
    /// <summary>
    /// A static handler is shared by every instance and survives scene object destruction.
    /// </summary>
    public static EventHandler<OnPullReleasedEventArgs> OnPullReleased;
    public class OnPullReleasedEventArgs : EventArgs
    {
        public float DampeningRate;
    }

    public SpringJoint springJoint;
    public Transform springObject;
    public Transform anchor;

    Rigidbody rb;

    public float amplitudeDampingRate;

    float displacement;
    float spring;
    float damper;
    float mass;
    float omegaN;
    float zeta;

    public float waveInitialAmplitude = 1f;
    public float waveThreshold = 0.01f;

    void Start()
    {
        mainCamera = Camera.main;
        isDragging = false;
        rb = GetComponent<Rigidbody>();
      
    }

    private void Update()
    {
        OnPositionChange?.Invoke(transform.position.y);
        displacement = Vector3.Distance(springObject.position, anchor.position);
        spring = springJoint.spring;
        damper = springJoint.damper;
        mass = rb.mass;

        // Natural frequency is sqrt(k/m) and damping ratio is c/(2·sqrt(k·m)); with k=10, m=1 and
        // c=1 this gives ω≈3.16 and ζ≈0.158.
        omegaN = Mathf.Sqrt(spring / mass);
        // A zero spring or mass makes these infinite or NaN.
        zeta = damper / (2 * Mathf.Sqrt(spring * mass));

        // Check if the object is oscillating
        if (displacement > 0.01f && zeta < 1)
        {
            // Calculate the time to reach threshold
            float timeToReachThreshold = Mathf.Log(waveInitialAmplitude / waveThreshold) / (zeta * omegaN);

            // Calculate the amplitude damping rate
            amplitudeDampingRate = Mathf.Log(waveInitialAmplitude / waveThreshold) / timeToReachThreshold;
        }
    }
    /// <summary>
    /// Keeps the object's current depth so the pointer maps onto its plane, and changes y only.
    /// </summary>
    void OnMouseDrag()
    {
        Vector3 screenPos = Input.mousePosition;

        // The distance between the camera and the object in world units.
        screenPos.z = mainCamera.WorldToScreenPoint(transform.position).z;

        // Convert the screen position to world position
        Vector3 targetPos = mainCamera.ScreenToWorldPoint(screenPos);

        // Update the object's current position to follow the pointer (only for y-axis)
        transform.position = new Vector3(transform.position.x, targetPos.y, transform.position.z);
        isDragging = true;
      
    }
    /// <summary>
    /// Fires only after an actual drag and sends the last computed rate, which stays 0 if the body
    /// was never underdamped and displaced.
    /// </summary>
    public void OnMouseUp()
    {
        if (isDragging)
        {
            isDragging = false;
            OnPullReleased?.Invoke(this, new OnPullReleasedEventArgs()
            {
                DampeningRate = amplitudeDampingRate
            }) ;
          
        }
    }

   
}
