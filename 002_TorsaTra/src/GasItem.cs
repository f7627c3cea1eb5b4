/*
 * Drives one gas particle's Rigidbody2D at a controlled speed and reports its speed and kinetic
 * energy. Start gives a leftward push with random vertical spread. After that, FixedUpdate keeps
 * the velocity's direction but rescales its magnitude to currentSpeed times the frame time. The
 * collider is enabled only after a delay, and the object is destroyed on leaving view once
 * SetReadyToDie(true) has been called.
 */
using System.Collections;
using UnityEngine;

public class GasItem : MonoBehaviour
{
    //properties
    private Rigidbody2D rb;
    private CircleCollider2D circleCollider;

    public Vector2 initDirection = Vector2.left;
    public float speed = 5f;
    public float randomYForceRange = 1f;
    public float colliderEnableDelay = 2.0f;

    private float currentSpeed;
    private bool readyToDie = false;

    public GasProperties.GasType type;
    #region Debug
    public volatile float velocity;
    public volatile float ke;
    #endregion

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void OnEnable()
    {
        rb.linearVelocity = currentSpeed * Time.deltaTime * rb.linearVelocity.normalized;
    }

    void Start()
    {
        circleCollider = GetComponent<CircleCollider2D>();
        StartCoroutine(EnableCollider());

        Vector2 randomForce = new Vector2(-1f, Random.Range(-randomYForceRange, randomYForceRange));
        rb.AddForce(randomForce * speed);

        currentSpeed = speed;
    }

    IEnumerator EnableCollider()
    {
        yield return new WaitForSeconds(colliderEnableDelay);
        circleCollider.enabled = true;
    }

    void OnBecameInvisible()
    {
        if (readyToDie)
            Destroy(gameObject);
    }

    private void Update()
    {
        velocity = rb.linearVelocity.magnitude;
        // GasProperties reads these for its histograms: mass 1 at speed 2 gives 0.5 × 1 × 4 = 2.
        ke = 0.5f * rb.mass * velocity * velocity;
    }

    private void FixedUpdate()
    {
        rb.linearVelocity = currentSpeed * Time.deltaTime * rb.linearVelocity.normalized;
    }

    public void UpdateSpeed(float speed)
    {
        // Adds rather than sets: with speed 5, UpdateSpeed(2) gives 7, and the clamp keeps the
        // result within 1–500.
        currentSpeed += speed;
        currentSpeed = Mathf.Clamp(currentSpeed, 1f, 500f);
    }

    public void ResetSpeed()
    {
        currentSpeed = speed;
    }

    public void SetReadyToDie(bool readyToDie)
    {
        this.readyToDie = readyToDie;
    }

    public void UpdateMass(float mass)
    {
        rb.mass = mass;
    }
}
