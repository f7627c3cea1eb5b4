/*
 * Jitters the object around the local position it had at Start, offsetting each axis by a sine
 * wave of scaled time.
 */
using UnityEngine;

public class AtomVibration : MonoBehaviour
{
    public float vibrationAmplitude = 0.01f;
    public float vibrationSpeed = 10f; 
    
    private Vector3 originalPosition;
    private float isStopped = 0f;

    void Start()
    { 
        originalPosition = transform.localPosition;
    }

    void Update()
    { 
        float time = Time.time * vibrationSpeed;

        // Each axis has its own frequency factor and a phase taken from the instance hash code, so
        // separate atoms move out of step; each axis stays within plus or minus
        // vibrationAmplitude.
        Vector3 vibrationOffset = new Vector3(
            Mathf.Sin(time + GetHashCode() * 0.1f),           
            Mathf.Sin((time * 1.1f) + GetHashCode() * 0.2f),  
            Mathf.Sin((time * 0.9f) + GetHashCode() * 0.3f)   
        ) * vibrationAmplitude;       
        
        transform.localPosition = originalPosition + vibrationOffset;
    }
}
