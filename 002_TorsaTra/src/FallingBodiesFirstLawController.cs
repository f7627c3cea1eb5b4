/*
 * Runs a side-by-side drop of a light body and a heavy body. Both stay kinematic until Fall sets
 * their damping and releases them. From then on, Update publishes the clock, the scaled heights
 * and the speeds each frame until the light body reports ground contact through its FallingBody.
 * Drag heights from either body are forwarded, scaled by heightFactor. ResetFirstLaw restores a
 * fresh run, since it zeroes the clock and clears the ground flag.
 */
using UnityEngine;

public class FallingBodiesFirstLawController : MonoBehaviour
{
    public GameObject lightWeightBody, heavyWeightBody, cylinder;
    public float lightWeightBodyDrag = 10f;
    public float heavyWeightBodyDrag;
    public float heightFactor = 4;

    Rigidbody lightWeightBodyRB, heavyWeightBodyRB;

    FallingBody lightWeightFallingBody, heavyWeightFallingBody;

    bool vacuum;

    public bool started = false;

    float currentTime = 0;

    /// <summary>
    /// Set only by the light body's OnHitTheGround, so the heavy body's landing does not stop the
    /// clock.
    /// </summary>
    volatile bool lightWeightBodyHitTheGround;

    public event System.Action<float> OnTimeUpdate, OnLightBodyVelocityUpdate, OnHeavyBodyVelocityUpdate, OnLightBodyHeightUpdate, OnHeavyBodyHeightUpdate, OnFallingBodyHeightUpdateByDrag;

    public Transform linesParent;

    void OnEnable()
    {
        lightWeightBodyRB = lightWeightBody.GetComponent<Rigidbody>();
        heavyWeightBodyRB = heavyWeightBody.GetComponent<Rigidbody>();

        lightWeightBodyRB.isKinematic = true;
        heavyWeightBodyRB.isKinematic = true;

        cylinder.SetActive(false);

        lightWeightFallingBody = lightWeightBody.GetComponent<FallingBody>();
        heavyWeightFallingBody = heavyWeightBody.GetComponent<FallingBody>();

        lightWeightFallingBody.OnHitTheGround += (b) =>
        {
            lightWeightBodyHitTheGround = b;
        };

        lightWeightFallingBody.OnPositionChange += (y) =>
        {
            // With heightFactor 4, a dragged y of 1.5 is reported as 6.
            OnFallingBodyHeightUpdateByDrag?.Invoke(y * heightFactor);
        };

        heavyWeightFallingBody.OnPositionChange += (y) =>
        {
            OnFallingBodyHeightUpdateByDrag?.Invoke(y * heightFactor);
        };
    }

    void Update()
    {
        if (started && !lightWeightBodyHitTheGround)
        {
            currentTime += Time.deltaTime;
            OnTimeUpdate?.Invoke(currentTime);
            // Each body subtracts its own fixed offset before scaling: a light body at y 1.42 with
            // factor 4 reports 4.
            OnLightBodyHeightUpdate?.Invoke((lightWeightBody.transform.position.y - 0.42f) * heightFactor);
            OnLightBodyVelocityUpdate?.Invoke(lightWeightBodyRB.linearVelocity.magnitude);
            OnHeavyBodyHeightUpdate?.Invoke((heavyWeightBody.transform.position.y - 0.5f) * heightFactor);
            OnHeavyBodyVelocityUpdate?.Invoke(heavyWeightBodyRB.linearVelocity.magnitude);
        }

        if (lightWeightBodyHitTheGround)
        {
            // After landing, the light body's height is pinned to 0 every frame while the other
            // values stop updating.
            OnLightBodyHeightUpdate?.Invoke(0);
        }
    }

    public void SetHeight(float height)
    {
        lightWeightBody.transform.position = new Vector3(lightWeightBody.transform.position.x, height, lightWeightBody.transform.position.z);
        heavyWeightBody.transform.position = new Vector3(heavyWeightBody.transform.position.x, height, heavyWeightBody.transform.position.z);
    }
    public void SetLightWeightBodyDrag(float drag)
    {
        lightWeightBodyRB.linearDamping = drag;
    }
    public void SetHeavyWeightBodyDrag(float drag)
    {
        heavyWeightBodyRB.linearDamping = drag;
    }

    public void Fall()
    {
        // In vacuum both bodies get the same damping of 5, so they fall alike; otherwise each uses
        // its own drag field.
        if (vacuum)
        {
            SetLightWeightBodyDrag(5);
            SetHeavyWeightBodyDrag(5);
        }
        else
        {
            SetLightWeightBodyDrag(lightWeightBodyDrag);
            SetHeavyWeightBodyDrag(heavyWeightBodyDrag);
        }

        lightWeightBodyRB.isKinematic = false;
        heavyWeightBodyRB.isKinematic = false;

        started = true;
    }

    public void StopFall()
    {
        started = false;
        lightWeightBodyRB.isKinematic = true;
        heavyWeightBodyRB.isKinematic = true;
    }

    public void ToggleVacuum(bool newValue)
    {
        vacuum = newValue;
        cylinder.SetActive(newValue);

        // Toggling vacuum either way also starts the fall.
        Fall();
    }

    public void ResetFirstLaw(float height)
    {
        started = false;
        lightWeightBodyRB.isKinematic = true;
        heavyWeightBodyRB.isKinematic = true;

        SetHeight(height);
        currentTime = 0;
        // Clearing the flag lets Update publish again on the next Fall.
        lightWeightBodyHitTheGround = false;
    }

    public void SetFallingBodyHeightRange(float minY, float maxY)
    {
        // Both bodies use these bounds to clamp dragged heights.
        lightWeightFallingBody.MinY = minY;
        lightWeightFallingBody.MaxY = maxY;
        heavyWeightFallingBody.MinY = minY;
        heavyWeightFallingBody.MaxY = maxY;
    }
}
