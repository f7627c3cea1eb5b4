/*
 * Moves rungs along a pair of splines as a twisting double helix, and hides the object once it
 * reaches the end of the leading spline. Spawn resets the distance, activates the object, and
 * shows either the lagging rung or the lagging primer rung. Tick advances the distance by a
 * caller-supplied amount and reposes the rungs. The leading spline's length is measured once,
 * cached, and used as the length for both splines.
 */
using UnityEngine;
using UnityEngine.Splines;

public class ScrollingPair : MonoBehaviour
{
    [SerializeField] private SplineContainer m_LeadingSpline;
    [SerializeField] private SplineContainer m_LaggingSpline;
    [SerializeField] private Transform m_LeadingRung;
    [SerializeField] private Transform m_LaggingRung;
    [SerializeField] private Transform m_LaggingPrimerRung;

    [SerializeField] private float m_HelixRadius = 0.300f;
    [SerializeField] private float m_TurnsPerUnit = 2f;
    [SerializeField] private float m_TwistRampSpan = 0.2f;

    private float m_Distance;
    /// <summary>
    /// -1 marks the length as not yet measured. EnsureLength fills it on the first Spawn or
    /// ApplyPose.
    /// </summary>
    private float m_SplineLength = -1f;

    public bool IsActive { get; private set; }

    private void EnsureLength()
    {
        if (m_SplineLength < 0f && m_LeadingSpline)
        {
            m_SplineLength = m_LeadingSpline.CalculateLength();
        }
    }

    public void Spawn(bool isPrimer)
    {
        EnsureLength();
        m_Distance = 0f;
        IsActive = true;
        gameObject.SetActive(true);

        if (m_LaggingRung)
        {
            m_LaggingRung.gameObject.SetActive(!isPrimer);
        }

        if (m_LaggingPrimerRung)
        {
            m_LaggingPrimerRung.gameObject.SetActive(isPrimer);
        }

        ApplyPose();
    }

    public void Tick(float deltaDistance)
    {
        if (!IsActive) return;

        m_Distance += deltaDistance;
        ApplyPose();

        // Ending requires a known positive length. Without one, the pair stays active however far
        // it ticks.
        if (m_SplineLength > 0f && m_Distance >= m_SplineLength)
        {
            IsActive = false;
            gameObject.SetActive(false);
        }
    }

    private void ApplyPose()
    {
        EnsureLength();
        // dist01 is the fraction travelled along the spline. For example, length 4 and distance 1
        // give 0.25. A missing or zero-length leading spline keeps it at 0.
        float dist01 = m_SplineLength > 0f ? Mathf.Clamp01(m_Distance / m_SplineLength) : 0f;
        float twist = HelixMath.TaperFromForkAtZero(dist01, m_TwistRampSpan);

        PlaceHelixRung(m_LeadingSpline, m_LeadingRung, dist01, twist);
        PlaceHelixRung(m_LaggingSpline, m_LaggingRung, dist01, twist);
        // Both lagging rungs are posed each time, including the one Spawn hid.
        PlaceHelixRung(m_LaggingSpline, m_LaggingPrimerRung, dist01, twist);
    }

    private void PlaceHelixRung(SplineContainer spline, Transform target, float t, float twist)
    {
        if (!spline || !target) return;

        // Two strand points half a turn apart. The rung is placed midway between them, with its up
        // axis pointing from the 180° strand to the 0° strand.
        Vector3 strand01 = HelixMath.GetStrandPosition(spline, t, 0f, m_HelixRadius, twist, m_TurnsPerUnit, m_SplineLength);
        Vector3 strand2 = HelixMath.GetStrandPosition(spline, t, 180f, m_HelixRadius, twist, m_TurnsPerUnit, m_SplineLength);
        Vector3 anchor = (strand01 + strand2) * 0.5f;
        Vector3 rungAxis = strand01 - strand2;
        Vector3 tangent = spline.EvaluateTangent(t);

        target.localPosition = anchor;
        // LookRotation cannot use a zero forward or up vector, so in that case the previous
        // rotation is kept.
        if (tangent != Vector3.zero && rungAxis != Vector3.zero)
        {
            target.localRotation = Quaternion.LookRotation(tangent, rungAxis.normalized);
        }
    }
}
