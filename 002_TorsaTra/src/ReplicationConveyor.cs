using UnityEngine;

// Shared distance ticker. Workers and the daughter emitter read it to stay
// locked to one another.
public class ReplicationConveyor : MonoBehaviour
{
    /// <summary>
    /// Speed is in distance units per second. Everything that reads it multiplies it by the same
    /// Time.deltaTime.
    /// </summary>
    [SerializeField] private float m_ScrollSpeed = 0.3f;

    public float ScrollSpeed => m_ScrollSpeed;
    public float ScrolledDistance { get; private set; }

    /// <summary>
    /// The distance only grows while playing, so emit and assign thresholds compared against it
    /// stay monotonic.
    /// </summary>
    void Update()
    {
        if (!Application.isPlaying) return;
        ScrolledDistance += m_ScrollSpeed * Time.deltaTime;
    }
}
