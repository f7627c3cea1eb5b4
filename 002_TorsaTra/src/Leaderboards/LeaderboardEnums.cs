/*
 * Leaderboard viewer roles and load states, from Idle through Ready or Failed.
 */
namespace Leaderboards
{
    public enum LeaderboardRole { Student, Teacher }

    public enum LeaderboardStatus { Idle, Loading, Ready, Failed }
}
