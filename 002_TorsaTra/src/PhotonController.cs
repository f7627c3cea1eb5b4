/*
 * Moves a photon along its forward axis until lifeTime runs out. When it touches a collider tagged
 * TargetElectron, it passes its direction, its position and the target's transform to the scene's
 * ComptonController, then destroys itself.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PhotonController : MonoBehaviour
{
    [Tooltip("Movement speed in Unity units / second")]
    public float speed = 5f;

    [Tooltip("Lifetime in seconds before auto destroy")]
    public float lifeTime = 10f;

    [Tooltip("If true, photon uses transform.forward to move")]
    public bool moveForward = true;

    [Tooltip("Visual photon energy in Joules (optional, set by ComptonController when spawning scattered photon)")]
    public float photonEnergyJ = 0f;

    private float timeAlive = 0f;

    void Start()
    {
        // Add a kinematic Rigidbody for trigger behaviour
        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        // A kinematic Rigidbody lets the required collider raise trigger events while movement
        // stays under this script's control.
        rb.isKinematic = true;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
    }

    void Update()
    {
        if (moveForward)
        {
            transform.position += transform.forward * speed * Time.deltaTime;
        }

        timeAlive += Time.deltaTime;
        if (timeAlive > lifeTime)
            Destroy(gameObject);
    }

    // Called by spawning code to configure the scattered photon visuals / speed
    public void SetAsScattered(float energyJ, float unitySpeed)
    {
        photonEnergyJ = energyJ;
        speed = unitySpeed;
        // Resetting the age gives a scattered photon a full lifetime from this moment.
        timeAlive = 0f;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("TargetElectron"))
        {
            // Let the ComptonController compute scattering using the photon and target transforms
            ComptonController controller = GameObject.FindObjectOfType<ComptonController>();
            if (controller != null)
                controller.HandleScattering(transform.forward, transform.position, other.transform);

            Destroy(gameObject);
        }
    }
}
