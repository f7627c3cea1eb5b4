/*
 * Ticks every worker with the conveyor's distance for the frame. Each time the conveyor passes the
 * next spacing mark, it starts the first idle worker and raises a one-shot flag that
 * ConsumePrimerFlag reads and clears.
 */
using UnityEngine;

public class OkazakiWorkerPool : MonoBehaviour
{
    [SerializeField] private ReplicationConveyor m_Conveyor;
    [SerializeField] private OkazakiWorker[] m_Workers;
    [SerializeField] private float m_FragmentSpacing = 0.3f;

    private float m_NextAssignDistance;
    private bool m_PrimerFlag;

    public bool ConsumePrimerFlag()
    {
        if (!m_PrimerFlag) return false;
        m_PrimerFlag = false;
        return true;
    }

    void Update()
    {
        if (m_Conveyor == null || !Application.isPlaying) return;

        float deltaDistance = m_Conveyor.ScrollSpeed * Time.deltaTime;
        foreach (var w in m_Workers) w.Tick(deltaDistance);

        // There is at most one assignment per frame. If every worker is busy, the mark still
        // advances and that slot is skipped.
        if (m_Conveyor.ScrolledDistance >= m_NextAssignDistance)
        {
            m_NextAssignDistance += m_FragmentSpacing;
            AssignNext();
        }
    }

    private void AssignNext()
    {
        foreach (var w in m_Workers)
        {
            if (w.IsBusy) continue;
            w.Assign();
            m_PrimerFlag = true;
            return;
        }
    }
}
