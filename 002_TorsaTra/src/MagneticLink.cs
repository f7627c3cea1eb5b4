/*
 * Pulls loose ferromagnetic bodies toward nearby magnetized links every physics step, sticks them
 * on contact with a fixed joint, and releases them when they drift past a set distance. Awake
 * forces a Magnet to be magnetized and kinematic. A Ferromagnet is magnetized only while it is
 * attached, so an attached piece can attract and catch further pieces, which builds chains. Detach
 * clears that state and swaps the material back.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class MagneticLink : MonoBehaviour
{
    [Header("Type")]
    public MagnetType type = MagnetType.Ferromagnet;

    [Header("Magnetic State")]
    public bool isMagnetized;   // 자기화 여부 (Magnet은 항상 true)
    public bool isAttached;
    /// <summary>
    /// The link this one is jointed to. AttachTo sets it, Detach clears it, and it is the reference
    /// point for the detach distance.
    /// </summary>
    public MagneticLink magnetizedBy;

    [Header("Attraction Settings")]
    [SerializeField] float attractionRange = 0.5f;
    [SerializeField] float attractionStrength = 8f;
    /// <summary>
    /// Checked against the centre-to-centre distance to the source on every step while attached.
    /// </summary>
    [SerializeField] float detachDistance = 0.6f;

    [Header("Visual")]
    [SerializeField] Material[] magnetisedMat;

    Rigidbody rb;
    FixedJoint joint;
    MeshRenderer meshRenderer;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // May be null, in which case SetMaterial does nothing.
        meshRenderer = GetComponent<MeshRenderer>();

        // Magnet 강제 자기화
        if (type == MagnetType.Magnet)
        {
            isMagnetized = true;
            rb.isKinematic = true; // 자석은 움직이지 않음
        }
    }

    void FixedUpdate()
    {
        // Ferromagnet만 주변 자석에 반응
        if (type == MagnetType.Ferromagnet && !isAttached)
        {
            // Skipped once attached, because the joint, not a force, holds the piece from then on.
            ApplyMagneticAttraction();
        }

        // 부착 상태 감시
        if (isAttached)
        {
            CheckDetachCondition();
        }
    }

    void ApplyMagneticAttraction()
    {
        // Scans every MagneticLink in the scene on each call, for each unattached ferromagnet.
        MagneticLink[] links =
            FindObjectsOfType<MagneticLink>();

        foreach (MagneticLink other in links)
        {
            if (other == this)
                continue;

            // 자력이 있는 대상만
            if (other.type != MagnetType.Magnet &&
                !other.isMagnetized)
                continue;

            float dist = Vector3.Distance(
                transform.position,
                other.transform.position
            );

            // Outside the range no force is applied. Below 0.01 the inverse-square term would
            // explode and the direction would be undefined.
            if (dist > attractionRange || dist < 0.01f)
                continue;

            Vector3 dir =
                (other.transform.position - transform.position).normalized;

            // Inverse square, so with the default 8 a source 0.25 away gives 8 / 0.0625 = 128, and
            // one at the 0.5 edge gives 32. Forces from several sources add up.
            float strength =
                attractionStrength / (dist * dist);

            rb.AddForce(dir * strength, ForceMode.Force);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // An attached link keeps its single joint and ignores further contacts.
        if (isAttached) return;

        MagneticLink link =
            collision.collider.GetComponent<MagneticLink>();

        if (link == null) return;

        // 내가 자석일 필요는 없고
        // 상대가 자화되어 있으면 충분
        if (!link.isMagnetized) return;

        AttachTo(link);
    }

    // -----------------------------
    // Attach / Detach
    // -----------------------------

    void AttachTo(MagneticLink source)
    {
        // Marking this link magnetized lets other ferromagnets attract to it and stick onto it,
        // which is how chains grow.
        isAttached = true;
        isMagnetized = true; // Ferromagnet만 의미 있음

        magnetizedBy = source;

        // Gravity is off while jointed so the held piece does not drag on its source.
        rb.useGravity = false;

        joint =
            gameObject.AddComponent<FixedJoint>();

        joint.connectedBody = source.rb;
        // With infinite break limits, the joint only goes away through Detach.
        joint.breakForce = Mathf.Infinity;
        joint.breakTorque = Mathf.Infinity;
        SetMaterial(1);
    }

    void CheckDetachCondition()
    {
        // With no recorded source there is nothing to measure against, so the link stays attached.
        if (magnetizedBy == null)
            return;

        float dist =
            Vector3.Distance(
                transform.position,
                magnetizedBy.transform.position
            );

        if (dist > detachDistance)
        {
            Detach();
        }
    }

    public void Detach()
    {
        isAttached = false;
        magnetizedBy = null;

        // Ferromagnet은 자화 해제
        isMagnetized = (type == MagnetType.Magnet);

        // Destroy is deferred to the end of the frame, so the field is cleared at once.
        if (joint != null)
        {
            Destroy(joint);
            joint = null;
        }

        rb.useGravity = true;
        
        SetMaterial(0);
    }
    
    void SetMaterial(int index)
    {
        if (!meshRenderer) return;
        // Returns quietly when the array has no entry for the index, for example a one-material
        // array asked for index 1.
        if (magnetisedMat.Length <= index) return;

        Material[] mats = meshRenderer.materials;
        // Only the first material slot is replaced. The renderer's materials property returns a
        // copy, so the array has to be assigned back.
        mats[0] = magnetisedMat[index];
        meshRenderer.materials = mats;
    }
}
