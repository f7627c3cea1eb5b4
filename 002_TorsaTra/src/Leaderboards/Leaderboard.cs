using System;
using UnityEngine;

namespace Leaderboards
{
    /// <summary>
    /// One leaderboard row as delivered by the server.
    /// </summary>
    [Serializable]
    public class LeaderboardRow
    {
        public string image;
        public string instituteName;
        public int score;
        public string userName;
    }

    /// <summary>
    /// A page of rows and whether the request was unauthorized.
    /// </summary>
    public readonly struct LeaderboardPage
    {
        public readonly LeaderboardRow[] Rows;
        public readonly bool Unauthorized;
        public LeaderboardPage(LeaderboardRow[] rows, bool unauthorized) { Rows = rows; Unauthorized = unauthorized; }
    }

    /// <summary>
    /// Outcome of a score submission.
    /// </summary>
    public readonly struct SubmitResult
    {
        public readonly bool Success;
        public readonly long Status;
        public readonly bool Retryable;
        public readonly string Body;
        public SubmitResult(bool success, long status, bool retryable, string body)
        { Success = success; Status = status; Retryable = retryable; Body = body; }
    }

    /// <summary>
    /// Static cache of one leaderboard board per role. Scenes request a board;
    /// a data source subscribed to <see cref="Requested"/> answers with
    /// <see cref="Publish"/> or <see cref="PublishError"/>. <see cref="Version"/>
    /// bumps on every change and is the cheap change signal views watch.
    /// </summary>
    public static class Leaderboard
    {
        /// <summary>A cached board older than this is refetched when requested; a current one only on a forced request.</summary>
        public const float StaleSeconds = 60f;

        /// <summary>A request whose answer never arrived is treated as failed after this long.</summary>
        public const float RequestTimeoutSeconds = 30f;

        private static bool _available;

        /// <summary>Fired whenever a board is wanted; the source answers with <see cref="Publish"/> or <see cref="PublishError"/>.</summary>
        public static event Action<LeaderboardRole> Requested;

        /// <summary>
        /// Whether this scene can display leaderboards at all.
        /// </summary>
        public static bool IsAvailable { get { return _available; } }

        /// <summary>
        /// Fired when <see cref="IsAvailable"/> changes.
        /// </summary>
        public static event Action AvailabilityChanged;

        /// <summary>The scene's viewer role (students by default).</summary>
        public static LeaderboardRole ViewerRole { get; set; }

        /// <summary>
        /// The tab the viewer last picked, if any.
        /// </summary>
        internal static LeaderboardRole? PickedTab { get; set; }

        /// <summary>Bumps on every publish/failure/request; cheap view invalidation.</summary>
        public static int Version { get; private set; }
        public static void SetAvailable(bool available)
        {
            if (_available == available) return;
            _available = available;
            AvailabilityChanged?.Invoke();
        }


        public static LeaderboardState GetState(LeaderboardRole role)
        {
            // The role value is used directly as an index into the two slots. A role value outside
            // 0–1 would throw.
            Slot slot = Slots[(int)role];
            LeaderboardStatus status = slot.status;
            // Loading lasts only as long as the timeout. After more than 30 s with no answer, the
            // state reports Failed without changing the stored status.
            if (status == LeaderboardStatus.Loading
                && Time.unscaledTime - slot.requestedAt > RequestTimeoutSeconds)
                status = LeaderboardStatus.Failed;

            return new LeaderboardState(status, slot.board, slot.receivedAt);
        }

        /// <summary>
        /// Requests fresh data for a role. No-op while that role is still
        /// loading, or while its current data is still fresh and the caller
        /// didn't force. Without a subscriber, debug builds get a sample board
        /// and other builds a failure.
        /// </summary>
        public static void Request(LeaderboardRole role, bool force = false)
        {
            Slot slot = Slots[(int)role];
            LeaderboardState state = GetState(role);
            // This check uses the timed-out state, so a request stuck for more than 30 s can be
            // sent again.
            if (state.status == LeaderboardStatus.Loading) return;
            // A board received less than 60 s ago is kept unless force is set. For example, a
            // board received at t=100 is refetched only at t≥160.
            if (!force && state.status == LeaderboardStatus.Ready
                && Time.unscaledTime - slot.receivedAt < StaleSeconds)
                return;

            // The slot is marked Loading before anyone is notified. That way a handler that
            // answers synchronously through Publish ends with Ready.
            slot.status = LeaderboardStatus.Loading;
            slot.requestedAt = Time.unscaledTime;
            Version++;

            if (Requested == null)
            {
                if (UnityEngine.Debug.isDebugBuild)
                {
                    Publish(LeaderboardSample.Build(role));
                    return;
                }
                PublishError(role);
                return;
            }

            // A throwing subscriber is logged and its role is marked Failed, so the slot does not
            // stay in Loading until the timeout.
            try { Requested.Invoke(role); }
            catch (Exception exception) { Debug.LogException(exception); PublishError(role); }
        }

        /// <summary>Called by the data source when a board arrives.</summary>
        public static void Publish(LeaderboardBoard board)
        {
            // A null board is ignored. The slot keeps its status, and if it was Loading, it fails
            // only once the timeout passes.
            if (board == null) return;
            Slot slot = Slots[(int)board.role];
            slot.board = board;
            slot.status = LeaderboardStatus.Ready;
            slot.receivedAt = Time.unscaledTime;
            Version++;
        }

        /// <summary>A board that never arrived: marks the role as failed.</summary>
        public static void PublishError(LeaderboardRole role, string message = null)
        {
            if (!string.IsNullOrEmpty(message))
                Debug.LogWarning($"[Leaderboard] {role}: {message}");

            // The previous board and receivedAt are kept, and only the status becomes Failed.
            Slots[(int)role].status = LeaderboardStatus.Failed;
            Version++;
        }

        /// <summary>Drops all cached data so live code never shows a previous session's names.</summary>
        public static void Reset()
        {
            // The timestamps are not cleared. That is harmless because a slot only counts as fresh
            // when its status is Ready.
            foreach (Slot slot in Slots) { slot.status = LeaderboardStatus.Idle; slot.board = null; }
            ViewerRole = LeaderboardRole.Student;
            PickedTab = null;
            Version++;
        }

        /// <summary>
        /// Live data is static, so without this a second play would reopen
        /// with the previous session's boards still shown as fresh.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            // Availability is cleared here rather than in Reset, so Reset can be called during
            // play without hiding the leaderboards.
            _available = false;
            Reset();
        }

        /// <summary>
        /// There is one slot per role, indexed by the role's numeric value.
        /// </summary>
        private static readonly Slot[] Slots = { new Slot(), new Slot() };

        private sealed class Slot
        {
            public LeaderboardStatus status;
            public LeaderboardBoard board;
            public float requestedAt;
            public float receivedAt;
        }
    }
}
