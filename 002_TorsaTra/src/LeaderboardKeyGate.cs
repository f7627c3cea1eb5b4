using Leaderboards;
using UnityEngine;

/// <summary>
/// Shows a GameObject — typically the leaderboard Key — only while a Leaderboard is available.
/// </summary>
/// <remarks>
/// Subscribes to <see cref="Leaderboard.AvailabilityChanged"/>, so a change while the scene is
/// open is picked up without a reload.
/// </remarks>
[DisallowMultipleComponent]
public sealed class LeaderboardKeyGate : MonoBehaviour
{
    [Tooltip("The key shown while the leaderboard is available.")]
    [SerializeField] private GameObject key;

    /// <summary>
    /// Applies once on enable, so the state is right even if availability changed while disabled.
    /// </summary>
    private void OnEnable()
    {
        Leaderboard.AvailabilityChanged += Apply;
        Apply();
    }

    /// <summary>
    /// Unsubscribing keeps the static event from calling into a disabled or destroyed component.
    /// </summary>
    private void OnDisable()
    {
        Leaderboard.AvailabilityChanged -= Apply;
    }

    private void Apply()
    {
        if (key != null)
        {
            key.SetActive(Leaderboard.IsAvailable);
        }
    }
}
