/*
 * Builds fixed sample leaderboards per role, which Leaderboard.Request publishes in debug builds
 * when nothing subscribes to Requested; each board is flagged isSample and holds hand-picked ranks
 * and points.
 */
namespace Leaderboards
{
    /// <summary>
    /// Fabricated boards used in debug builds when no data source answers a
    /// request; marked <see cref="LeaderboardBoard.isSample"/> so the panel shows a notice.
    /// </summary>
    internal static class LeaderboardSample
    {
        public static LeaderboardBoard Build(LeaderboardRole role)
        {
            switch (role)
            {
                case LeaderboardRole.Student: return Students();
                // Any role other than Student falls through to the teacher board.
                default:                      return Teachers();
            }
        }

        private static LeaderboardBoard Students()
        {
            var board = new LeaderboardBoard { role = LeaderboardRole.Student, isSample = true };
            board.entries.Add(Row(1, "Rima Dolen", 675, 7));
            board.entries.Add(Row(2, "তপু রায়", 590, 6));
            board.entries.Add(Row(3, "Nila", 512, 7));
            board.entries.Add(Row(4, "Tomal K.", 470, 4));
            board.entries.Add(Row(5, "ঝুমা", 433, 5));
            // The viewer's row goes in me rather than entries, with rank 9, below the five listed
            // ranks 1 to 5.
            board.me = Row(9, "Rafi", 301, 3, isMe: true);
            return board;
        }

        private static LeaderboardBoard Teachers()
        {
            var board = new LeaderboardBoard { role = LeaderboardRole.Teacher, isSample = true };
            board.entries.Add(Row(1, "Bashar Sir", 1120, 7));
            board.entries.Add(Row(2, "পারুল ম্যাডাম", 940, 7));
            // The viewer can also appear among the entries.
            board.entries.Add(Row(3, "Rafi", 802, 5, isMe: true));
            board.entries.Add(Row(4, "Monir", 655, 2));
            // Unlike the student board, this one never assigns me.
            return board;
        }

        /// <summary>
        /// Builds one entry; isMe defaults to false, so only rows given isMe: true mark the viewer.
        /// </summary>
        private static LeaderboardEntry Row(int rank, string name, int points, int streak, bool isMe = false)
            => new LeaderboardEntry { rank = rank, name = name, points = points, streak = streak, isMe = isMe };
    }
}
