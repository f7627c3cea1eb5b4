using UnityEngine;

// Spawns ScrollingPair forks on a cadence governed by how far the conveyor
// has travelled. Inactive pool entries are reused round-robin.
public class DaughterPairEmitter : MonoBehaviour
{
    [SerializeField] private ReplicationConveyor m_Conveyor;
    [SerializeField] private ScrollingPair[] m_Pool;
    [SerializeField] private OkazakiWorkerPool m_OkazakiPool;
    [SerializeField] private float m_Spacing = 0.12f;

    private float m_NextEmitDistance;
    private int m_NextPoolIndex;

    /// <summary>
    /// Every fork is advanced by the same distance the conveyor moved this frame, keeping them in
    /// step with it.
    /// </summary>
    void Update()
    {
        if (m_Conveyor == null || !Application.isPlaying) return;

        float deltaDistance = m_Conveyor.ScrollSpeed * Time.deltaTime;
        foreach (var pair in m_Pool) pair.Tick(deltaDistance);

        // At most one spawn per frame: after a long frame the emit distance lags behind and
        // catches up over later frames. With spacing 0.12 and speed 0.3, that is one fork every
        // 0.4 s.
        if (m_Conveyor.ScrolledDistance >= m_NextEmitDistance)
        {
            m_NextEmitDistance += m_Spacing;
            EmitNext();
        }
    }

    private void EmitNext()
    {
        // Scan for an inactive member starting from the round-robin pointer.
        for (int i = 0; i < m_Pool.Length; i++)
        {
            int idx = (m_NextPoolIndex + i) % m_Pool.Length;
            if (m_Pool[idx].IsActive) continue;

            m_NextPoolIndex = (idx + 1) % m_Pool.Length;
            // Reading the flag clears it, so only the first fork spawned after a worker assignment
            // is primed.
            bool primed = m_OkazakiPool != null && m_OkazakiPool.ConsumePrimerFlag();
            m_Pool[idx].Spawn(primed);
            return;
        }
        // Pool exhausted: skip this spawn.
    }
}
