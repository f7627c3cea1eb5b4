using System;
using System.Collections.Generic;

namespace Leaderboards
{
    /// <summary>One leaderboard row.</summary>
    [Serializable]
    public class LeaderboardEntry
    {
        public int rank;       // position in the ranking
        public string name;    // displayed name
        public int points;     // points shown for the row
        public int streak;     // days streak
        public bool isMe;      // the viewer's own row
    }

    /// <summary>One ranking shown on screen: the ordered rows plus where the viewer ranks.</summary>
    [Serializable]
    public class LeaderboardBoard
    {
        public LeaderboardRole role;                                // which ranking this is
        public List<LeaderboardEntry> entries = new List<LeaderboardEntry>(); // rows in display order
        public LeaderboardEntry me = new LeaderboardEntry();           // the viewer's own standing
        /// <summary>
        /// The board starts as sample data and this flag is how the screens tell it from a real
        /// ranking.
        /// </summary>
        public bool isSample;                                       // true while the rows are still the sample data
        /// <summary>True when the viewer's standing shows under its own rank marker, so the row is not also listed.</summary>
        public bool HasPinnedMe => me != null && me.rank > 0 && !entries.Exists(e => e != null && e.isMe);
    }

    /// <summary>A ranking as the screens receive it: its status, the board and when it arrived.</summary>
    public readonly struct LeaderboardState
    {
        public readonly LeaderboardStatus status;
        public readonly LeaderboardBoard board;
        public readonly float receivedAt;

        public LeaderboardState(LeaderboardStatus status, LeaderboardBoard board, float receivedAt)
        {
            this.status = status;
            this.board = board;
            this.receivedAt = receivedAt;
        }
    }
}
