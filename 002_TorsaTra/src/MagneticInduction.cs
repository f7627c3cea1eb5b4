/*
 * Lets objects with two ends snap together by magnetism, using a static list of all enabled
 * instances. Each Update, an unattached magnet or ferromagnet checks every magnetic neighbour. It
 * pulls itself toward the nearest pair of ends when they are in range, and attaches once they are
 * close enough. An attached ferromagnet becomes magnetic, with its contact end set opposite to the
 * end it touches. After attaching, the object only follows its partner's end and rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public class MagneticInduction : MonoBehaviour
{
    public enum MagneticType
    {
        Magnet,          // Always magnetic
        Ferromagnetic,   // Induced magnet
        NonMagnetic      // No effect
    }

    [Header("Type")]
    public MagneticType magneticType = MagneticType.Ferromagnetic;

    [Header("Ends (Required)")]
    public Transform endA;
    public Transform endB;

    [Header("Attraction")]
    public float attractionRange = 0.3f;
    public float snapDistance = 0.03f;
    public float pullSpeed = 6f;
    public float inductionDuration = 2f;

    // Runtime state for ferromagnets
    bool isInduced = false;
    float inducedTimer = 0f;

    // Poles (only meaningful when magnetic)
    public enum Pole { North, South }
    /// <summary>
    /// Until set, both poles hold the enum's default, North. Start fixes them for magnets, and
    /// Attach sets them for ferromagnets.
    /// </summary>
    Pole endAPole;
    Pole endBPole;

    // Attachment
    MagneticInduction attachedTo;
    Transform attachedToEnd;

    static readonly List<MagneticInduction> all = new List<MagneticInduction>();

    void OnEnable() { all.Add(this); }
    void OnDisable() { all.Remove(this); }

    void Start()
    {
        // Permanent magnets have fixed poles
        if (magneticType == MagneticType.Magnet)
        {
            endAPole = Pole.North;
            endBPole = Pole.South;
        }
    }

    bool IsMagnetic => magneticType == MagneticType.Magnet || isInduced;

    void Update()
    {
        if (magneticType == MagneticType.NonMagnetic)
            return;

        if (attachedTo != null)
        {
            FollowAttachment();
            return;
        }

        // Handle induction timeout
        if (isInduced)
        {
            // This timer only runs while the object is unattached, because attached objects return
            // earlier in Update.
            inducedTimer -= Time.deltaTime;
            if (inducedTimer <= 0f)
                isInduced = false;
        }

        // Scan for magnetic attraction
        foreach (var other in all)
        {
            if (other == this) continue;
            if (!other.IsMagnetic) continue;

            TryAttract(other);
        }
    }

    void TryAttract(MagneticInduction other)
    {
        Transform myEnd = GetClosestEnd(other.transform.position, out Pole myPole);
        Transform otherEnd = other.GetClosestEnd(transform.position, out Pole otherPole);

        // Like poles block attraction only when this object is itself magnetic, so a non-induced
        // ferromagnet is pulled toward either end.
        if (IsMagnetic && myPole == otherPole)
            return;

        float dist = Vector3.Distance(myEnd.position, otherEnd.position);
        if (dist > attractionRange)
            return;

        // The whole object moves by at most pullSpeed × deltaTime along the gap, while the snap
        // test below uses the gap measured before this move.
        Vector3 dir = (otherEnd.position - myEnd.position);
        transform.position = Vector3.MoveTowards(
            transform.position,
            transform.position + dir,
            pullSpeed * Time.deltaTime
        );

        if (dist < snapDistance)
        {
            Attach(other, myEnd, otherEnd, otherPole);
        }
    }

    void Attach(
        MagneticInduction other,
        Transform myEnd,
        Transform otherEnd,
        Pole otherPole
    )
    {
        attachedTo = other;
        attachedToEnd = otherEnd;

        // Induce magnetism ONLY on ferromagnets
        if (magneticType == MagneticType.Ferromagnetic)
        {
            isInduced = true;
            inducedTimer = inductionDuration;
            // Example: touching a magnet's North end makes this contact end South and the far end
            // North.
            SetPole(myEnd, Opposite(otherPole));
        }
    }

    void FollowAttachment()
    {
        // This shifts the object so that its end nearest the partner's end lands on that end. The
        // rotation is copied afterwards, and any offset the rotation causes is recomputed next
        // frame.
        Vector3 offset =
            attachedToEnd.position -
            GetClosestEnd(attachedToEnd.position, out _).position;

        transform.position += offset;
        transform.rotation = attachedTo.transform.rotation;
    }

    Transform GetClosestEnd(Vector3 target, out Pole pole)
    {
        float dA = Vector3.Distance(endA.position, target);
        float dB = Vector3.Distance(endB.position, target);

        // When both distances are equal, endB is chosen.
        if (dA < dB)
        {
            pole = endAPole;
            return endA;
        }

        pole = endBPole;
        return endB;
    }

    void SetPole(Transform contactEnd, Pole pole)
    {
        if (contactEnd == endA)
        {
            endAPole = pole;
            endBPole = Opposite(pole);
        }
        else
        {
            endBPole = pole;
            endAPole = Opposite(pole);
        }
    }

    Pole Opposite(Pole p)
    {
        return p == Pole.North ? Pole.South : Pole.North;
    }

    // Optional debug helpers
    public Pole GetPoleA() => endAPole;
    public Pole GetPoleB() => endBPole;
}
