using UnityEngine;

/// <summary>
/// Moves itself only when it has no Rigidbody; with one, physics moves it. Either way it is
/// destroyed after lifeTime seconds.
/// </summary>
public class EjectedElectron : MonoBehaviour
{
    public float lifeTime = 10f;

    // Unity-side representation of physical velocity (if you don't use a Rigidbody)
    private Vector3 velocityUnity = Vector3.zero;

    private float timeAlive = 0f;
    private Rigidbody rb; // optional: use Rigidbody

    public bool useRigidbody = true;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // Forced off without a Rigidbody so Update falls back to manual movement.
        if (rb == null) useRigidbody = false;
    }

    void Update()
    {
        // Without a Rigidbody, move the electron manually
        if (!useRigidbody)
        {
            transform.position += (velocityUnity * Time.deltaTime);
        }

        timeAlive += Time.deltaTime;
        if (timeAlive > lifeTime)
            Destroy(gameObject);
    }

    // Call this after you compute kinetic energy & angle
    public void SetVelocity(Vector3 v)
    {
        // Checks rb rather than useRigidbody, so a Rigidbody with useRigidbody off gets this
        // velocity while Update moves nothing.
        if (rb != null)
        {
            rb.linearVelocity = v;
        }
        else
        {
            velocityUnity = v;
        }
    }
}
