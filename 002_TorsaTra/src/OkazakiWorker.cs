/*
 * Moves a worker along a spline by accumulated distance and plays a DOTween sequence that shuttles
 * four child transforms across a fixed local span. Assign starts the worker, and Tick advances it
 * by the distance travelled each frame. When the sequence ends, Release clears IsBusy and
 * deactivates the object so that a pool can reuse it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Splines;

// Single Okazaki worker. Anchor slides along the lagging spline;
// intra-anchor DOTween shuttles fire Primase→Polymerase→Exonuclease→Ligase.
// Released when the Ligase cycle completes.
public class OkazakiWorker : MonoBehaviour
{
    [SerializeField] private SplineContainer m_LaggingSpline;
    [SerializeField] private float m_FragmentLocalSpan = 0.3f;

    [SerializeField] private Transform m_Primase;
    [SerializeField] private Transform m_Polymerase;
    [SerializeField] private Transform m_Exonuclease;
    [SerializeField] private Transform m_Ligase;

    [SerializeField] private float m_PrimeDuration = 0.2f;
    [SerializeField] private float m_ExtendDuration = 0.4f;
    [SerializeField] private float m_SealDuration = 0.15f;

    private float m_Distance;
    /// <summary>
    /// The value -1 means the length has not been measured yet. EnsureLength measures it once and
    /// keeps it.
    /// </summary>
    private float m_SplineLength = -1f;
    private Sequence m_ActiveSequence;

    public bool IsBusy { get; private set; }

    private void EnsureLength()
    {
        if (m_SplineLength < 0f && m_LaggingSpline != null)
            m_SplineLength = m_LaggingSpline.CalculateLength();
    }

    public void Assign()
    {
        EnsureLength();
        m_Distance = 0f;
        IsBusy = true;
        gameObject.SetActive(true);
        UpdateAnchor();
        RunCycle();
    }

    public void Tick(float deltaDistance)
    {
        if (!IsBusy) return;
        m_Distance += deltaDistance;
        UpdateAnchor();
    }

    private void UpdateAnchor()
    {
        EnsureLength();
        // Distance is turned into a spline parameter and clamped, so the anchor stops at the end
        // once it has travelled the full length. For example, a length of 2 and a distance of 0.5
        // give t = 0.25.
        float t = m_SplineLength > 0f ? Mathf.Clamp01(m_Distance / m_SplineLength) : 0f;
        transform.localPosition = m_LaggingSpline.EvaluatePosition(t);

        Vector3 tangent = m_LaggingSpline.EvaluateTangent(t);
        Vector3 up = m_LaggingSpline.EvaluateUpVector(t);
        if (tangent != Vector3.zero) transform.localRotation = Quaternion.LookRotation(tangent, up);
    }

    private void RunCycle()
    {
        Vector3 start = Vector3.zero;
        Vector3 end = new Vector3(0f, 0f, m_FragmentLocalSpan);

        // Killing the previous sequence keeps a reassigned worker from running two cycles whose
        // Release calls would overlap.
        m_ActiveSequence?.Kill();
        m_ActiveSequence = DOTween.Sequence();
        m_ActiveSequence
            .Append(m_Primase.DOLocalMove(start, m_PrimeDuration))
            .AppendCallback(() => m_Polymerase.localPosition = start)
            .Append(m_Polymerase.DOLocalMove(end, m_ExtendDuration))
            .Join(m_Exonuclease.DOLocalMove(end, m_ExtendDuration).SetDelay(m_ExtendDuration * 0.3f))
            .AppendCallback(() => m_Ligase.localPosition = end)
            .Append(m_Ligase.DOPunchScale(Vector3.one * 0.15f, m_SealDuration, 10, 1f))
            .AppendCallback(Release);
    }

    private void Release()
    {
        IsBusy = false;
        gameObject.SetActive(false);
    }

    private void OnDisable() => m_ActiveSequence?.Kill();
}
