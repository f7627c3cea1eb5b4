/*
 * Simulates north and south poles that attract or repel each other through a static registry of
 * enabled poles. Permanent poles use a fixed strength. Non-permanent ones recompute an induced
 * strength every physics step from the strongest nearby pole. Each step, an unjointed pole applies
 * pole-to-pole forces to its rigidbody, while a jointed one checks whether to let go. A
 * non-permanent pole whose strength is above 0.1 grabs a colliding object that carries a
 * MagneticPole with a fixed joint.
 */
using UnityEngine;

public class MagneticPole : MonoBehaviour
{
    public enum PoleType { North, South }

    [Header("Pole Settings")]
    public PoleType type;
    public float strength = 10f;
    public float range = 5f; // 자력 범위

    [Header("State")]
    public bool isPermanent; // 자석 = true, 철 = false
    public float inducedStrength; // 자화된 철의 현재 자력

    /// <summary>
    /// Shared by every instance. OnEnable and OnDisable keep it limited to enabled poles, and every
    /// pole iterates it on each physics step.
    /// </summary>
    private static System.Collections.Generic.List<MagneticPole> allPoles = new System.Collections.Generic.List<MagneticPole>();

    private Rigidbody rb;
    private FixedJoint joint;

    void OnEnable() => allPoles.Add(this);
    void OnDisable() => allPoles.Remove(this);

    void Start()
    {
        // The rigidbody may sit on a parent object; forces and joints go to it.
        rb = GetComponentInParent<Rigidbody>();
        if (rb != null && !isPermanent)
        {
            // 철은 약간의 저항감을 주어 자연스럽게
            rb.linearDamping = 5f;
            rb.angularDamping = 10f;
        }
    }

    void FixedUpdate()
    {
        // Induction is refreshed first so that this step's forces and break check use the current
        // strength.
        if (!isPermanent) UpdateInduction();
        
        // 부착 중일 때는 인력이 아닌 유지력만 남기거나 처리를 다르게 함
        if (joint == null) 
            ApplyMagneticForces();
        else
            CheckDistanceToBreak();
    }

    void UpdateInduction()
    {
        inducedStrength = 0;
        foreach (var other in allPoles)
        {
            // Skips every pole under the same parent, this one included, so poles on one body
            // never act on each other.
            if (other.transform.IsChildOf(transform.parent)) continue;
            float dist = Vector3.Distance(transform.position, other.transform.position);
            if (dist < range)
            {
                // 가까울수록 자화 효과 커짐
                float factor = other.GetCurrentStrength() / (dist + 1f);
                // Keeps the strongest single source rather than a sum: a strength-10 magnet 1 unit
                // away gives 10 / 2 * 0.8 = 4. Other iron counts too, using its most recently
                // computed value, so induction can pass along a chain.
                inducedStrength = Mathf.Max(inducedStrength, factor * 0.8f);
            }
        }
    }

    void ApplyMagneticForces()
    {
        foreach (var other in allPoles)
        {
            if (other.transform.IsChildOf(transform.parent)) continue;

            Vector3 diff = other.transform.position - transform.position;
            float distance = diff.magnitude;

            if (distance < range && distance > 0.01f)
            {
                // Opposite types give +1, which pulls along diff toward the other pole; like types
                // push away.
                float sign = (this.type != other.type) ? 1f : -1f;
                // Product of both current strengths over the distance squared: strengths 10 and 4
                // at 0.2 apart give 40 / 0.04 = 1000, which is then capped to 500.
                float force = (this.GetCurrentStrength() * other.GetCurrentStrength()) / (distance * distance);
                
                // 너무 가까운 거리에서의 과도한 인력 방지
                force = Mathf.Min(force, 500f);

                Vector3 appliedForce = diff.normalized * force * sign;
                // Applied at this pole's position, so a pole placed off-centre also adds torque to
                // the body.
                rb.AddForceAtPosition(appliedForce, transform.position);
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (isPermanent) return; // 자석끼리는 붙지 않음
        // Only one joint per pole at a time.
        if (joint != null) return;

        MagneticPole other = collision.gameObject.GetComponentInChildren<MagneticPole>();
        // Iron with a strength of 0.1 or less bumps into the object without sticking.
        if (other != null && GetCurrentStrength() > 0.1f)
        {
            // 철을 자석에 부착
            joint = rb.gameObject.AddComponent<FixedJoint>();
            joint.connectedBody = collision.rigidbody;
            joint.breakForce = Mathf.Infinity;
            // Collision between the joined bodies is turned off so contact forces do not fight the
            // joint.
            joint.enableCollision = false;
        }
    }

    void CheckDistanceToBreak()
    {
        if (joint == null || joint.connectedBody == null) return;
        
        // 자석과 철의 거리가 일정 이상 멀어지거나 자력이 약해지면 탈착
        float dist = Vector3.Distance(transform.position, joint.connectedBody.transform.position);
        // Induction keeps updating while attached, so moving the magnet away can drop the strength
        // below 0.05 and release the piece before the 1.5 distance is reached.
        if (dist > 1.5f || GetCurrentStrength() < 0.05f) 
        {
            Destroy(joint);
            // Cleared at once because Destroy is deferred; the next FixedUpdate goes back to
            // applying forces.
            joint = null;
        }
    }

    public float GetCurrentStrength()
    {
        // Permanent poles report their set strength; the others report what UpdateInduction last
        // computed.
        return isPermanent ? strength : inducedStrength;
    }
}
