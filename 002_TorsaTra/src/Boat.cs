/*
 * Moves the object across the XY plane by groundVelocity each frame once started is set, adding up
 * elapsed time and passing it to OnTimeSpent. This continues until a collision with a
 * RiverEdge-tagged object sets reachedEnd. While the object is below its starting height, it is
 * lifted back up instead of moved sideways. While it has a non-kinematic Rigidbody, the sideways
 * step is skipped.
 */
using System;
using UnityEngine;

public class Boat : MonoBehaviour
{
    public float speed = 1f;
    [NonSerialized] public Vector2 groundVelocity = Vector3.zero;
    public Vector3 direction = Vector3.right;
    public Vector3 initPosition;
    public volatile bool reachedEnd;
    public volatile bool started;

    public Action<bool> OnBoatStuckAtBottom;
    public Action<float> OnTimeSpent;
    public Action OnEndReached;

    public bool horizontalOnly;
    Rigidbody rb;

    [NonSerialized] public float time;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();

        // A zero initPosition counts as unset and is replaced by the spawn point, so a start
        // placed exactly at the origin cannot be kept.
        if (initPosition == default(Vector3))
            initPosition = transform.position;
    }

    private void Update()
    {
        if (started && !reachedEnd)
        {
            Move();
            time += Time.deltaTime;
            OnTimeSpent?.Invoke(time);
        }
    }

    void Move()
    {
        if (transform.position.y < initPosition.y)
        {
            // Lerp clamps its factor to 1, so this lifts the boat by a fixed 0.1 units per frame,
            // whatever the frame time, until it reaches initPosition.y.
            transform.position = Vector3.Lerp(transform.position, transform.position + new Vector3(0, 0.1f, 0), 2);
        }
        else
        {
            if (rb != null && !rb.isKinematic)
                return;

            Vector2 velocity = groundVelocity;
            if (horizontalOnly)
                velocity.y = 0;
            Vector3 combinedVelocity = new Vector3(velocity.x, velocity.y, 0);

            // Example: groundVelocity (2, 1) over a 0.5 s frame moves the boat by (1, 0.5, 0), or
            // by (1, 0, 0) when horizontalOnly is set.
            Vector3 displacement = combinedVelocity * Time.deltaTime;

            transform.position += displacement;
        }
    }
    
    public void SetHeadingAngle(float angleDegrees)
    {
        transform.rotation = Quaternion.Euler(0f, 0f, angleDegrees);
    }
    
    public void UpdateHeadingFromVelocity()
    {
        Vector2 dir = groundVelocity;
        // Speeds under 1e-4 keep the current heading, since Atan2 of a near-zero vector gives no
        // usable angle; a velocity of (0, 1) gives 90 degrees.
        if (dir.sqrMagnitude < 1e-8f) return;
        float angleDegrees = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, angleDegrees);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("RiverEdge"))
        {
            reachedEnd = true;
            if (rb != null)
                rb.isKinematic = true;
            OnEndReached?.Invoke();
        }
    }

    public void RotateBoat(float angle)
    {
        SetHeadingAngle(angle);
    }

    public float GetRotation()
    {
        return transform.rotation.eulerAngles.z;
    }
}
