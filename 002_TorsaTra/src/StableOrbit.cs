using TMPro;
using UnityEngine;

/// <summary>
/// Keeps a body on a circle around centerPoint with a tangential kick and a pull toward the centre.
/// </summary>
public class StableOrbit : MonoBehaviour
{
    public Transform centerPoint;
    public float orbitSpeed = 10f;
    public float radius = 5f;
    public float centripetalForce = 50f; // Fuerza adicional para mantener la órbita


    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        
        // Colocar el objeto en su posición inicial en la órbita
        Vector3 direction = (transform.position - centerPoint.position).normalized;
        // The body is placed at exactly radius along its current bearing from the centre.
        transform.position = centerPoint.position + direction * radius;

        // RecalCULAR vector tangente para la rotación perpendicular
        Vector3 tangentialDirection = Vector3.Cross(direction, Vector3.up).normalized;
        
        // Aplicar impulso inicial para iniciar la órbita
        rb.AddForce(tangentialDirection * orbitSpeed, ForceMode.VelocityChange);
    }

    void FixedUpdate()
    {
        // Calcular la dirección hacia el centro
        Vector3 centerDirection = centerPoint.position - transform.position;

        // Pull is applied only when the body is more than 0.01 off the radius; the direction is
        // always inward.
        if (Mathf.Abs(centerDirection.magnitude - radius) > 0.01f) 
        {
            Vector3 forceToCenter = centerDirection.normalized;
            rb.AddForce(forceToCenter * centripetalForce);
        }
    }
}
