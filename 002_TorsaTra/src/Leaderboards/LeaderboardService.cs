using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MCQQuiz;
using Profiles;
using static SesionManager;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Leaderboards
{
    /// <summary>
    /// Connects the leaderboard screens to the API: it records finished exams per account,
    /// submits the weekly score and answers the screens' requests for the student ranking.
    /// </summary>
    public static class LeaderboardService
    {
        private const int PageSize = 20;
        private const string AccountKey = "LoggedInUsername";
        /// <summary>
        /// Both keys get the account name appended, so each account keeps its own exams and sent
        /// score.
        /// </summary>
        private const string ExamsKey = "LeaderboardExams."; // finished exams of an account
        private const string SentKey = "LeaderboardSent."; // weekly score already accepted
        private const int WindowSeconds = 7 * 86400; // the weekly window every exam must fall inside
        private const int BestCount = 3; // how many of the best exams count
        private const int MinExams = 2; // fewer exams stand no score
        private const int RetryDelayMilliseconds = 3000; // one retry on a network drop
        /// <summary>
        /// Empty means no account; comparing against it on scene load is what detects a sign-in,
        /// sign-out or switch.
        /// </summary>
        private static string _account = "";

        /// <summary>A finished exam remembered against the account it was sat on.</summary>
        internal readonly struct Exam
        {
            public readonly long Time;
            public readonly int Percent;
            public Exam(long time, int percent) { Time = time; Percent = percent; }
        }

        /// <summary>
        /// SubsystemRegistration runs even with domain reload off, so the static state is cleared
        /// and each handler is removed before it is added, never subscribed twice.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Init()
        {
            _account = "";
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            SceneManager.sceneLoaded += HandleSceneLoaded;
            Score.AnySubmitted -= HandleSubmitted;
            Score.AnySubmitted += HandleSubmitted;
        }

        private static bool SignedIn(out string account)
        {
            account = PlayerPrefs.GetString(AccountKey, "");
            // A stored name without a token counts as signed out, since every request needs the
            // bearer token.
            return account.Length > 0 && !string.IsNullOrEmpty(ProfileApi.Token);
        }

        private static void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            bool signedIn = SignedIn(out var account);
            if (account != _account)
            {
                // A different account must not see the previous account's cached ranking.
                Leaderboard.Reset();
                _account = account;
            }
            // Removing first keeps exactly one subscription whatever the previous scene left.
            Leaderboard.Requested -= HandleRequested;
            if (signedIn) Leaderboard.Requested += HandleRequested;
            Leaderboard.SetAvailable(signedIn);
        }

        private static void HandleSubmitted(MCQQuiz.Score exam)
        {
            // Only board exams with at least one answer count; the exam is dropped if nobody is
            // signed in.
            if (!exam.Board || exam.Answered == 0 || !SignedIn(out var account)) return;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Loading with the current time drops exams older than the window, and saving writes
            // back only the kept ones, so the stored list never grows past a week.
            var exams = LoadExams(account, now);
            exams.Add(new Exam(now, Mathf.RoundToInt(exam.Percent)));
            SaveExams(account, exams);
            int score = WeeklyScore(exams);
            // An unchanged score is not sent again: e.g. best three 80, 70, 60 give 70 twice, so
            // the second exam sends nothing.
            if (score < 0 || score == PlayerPrefs.GetInt(SentKey + account, -1)) return;
            Submit(account, score);
        }

        /// <summary>
        /// The weekly score: the average of the best three exams of the last seven days, rounded
        /// into one whole number, or -1 while there are too few exams to stand one.
        /// </summary>
        internal static int WeeklyScore(List<Exam> exams)
        {
            if (exams.Count < MinExams) return -1;
            var best = exams.Select(e => e.Percent).OrderByDescending(p => p).Take(BestCount).ToList();
            // Integer round half up: 81, 80 → (2·161+2)/4 = 81 (80.5 rounds up); 90, 85, 80 →
            // (510+3)/6 = 85.
            return (2 * best.Sum() + best.Count) / (2 * best.Count); // round half up
        }

        internal static List<Exam> LoadExams(string account, long now)
        {
            var exams = new List<Exam>();
            foreach (var item in PlayerPrefs.GetString(ExamsKey + account, "")
                                            .Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = item.Split(':');
                // Malformed entries are skipped rather than failing the whole list.
                if (parts.Length != 2 || !long.TryParse(parts[0], out var time)
                                      || !int.TryParse(parts[1], out var percent)) continue;
                // Strictly after now minus seven days: an exam exactly 604800 s old is already
                // out.
                if (time > now - WindowSeconds) exams.Add(new Exam(time, percent));
            }
            return exams;
        }

        private static void SaveExams(string account, List<Exam> exams)
        {
            PlayerPrefs.SetString(ExamsKey + account,
                string.Join(",", exams.Select(e => $"{e.Time}:{e.Percent}")));
        }

        /// <summary>
        /// async void is fire-and-forget, so every exception is caught inside and only logged.
        /// </summary>
        private static async void Submit(string account, int score)
        {
            try
            {
                var result = await LeaderboardApi.SubmitAsync(score);
                if (result.Retryable)
                {
                    // One retry only, three seconds later; a second failure is logged and the
                    // score is not recorded as sent.
                    await Task.Delay(RetryDelayMilliseconds);
                    result = await LeaderboardApi.SubmitAsync(score);
                }
                if (!result.Success)
                {
                    Debug.LogWarning($"[Leaderboard] POST score {score} failed: {result.Status}");
                    return;
                }

                // The sent score is recorded only after success, so a failed score is tried again
                // on the next exam unless the score comes out the same.
                PlayerPrefs.SetInt(SentKey + account, score);
                if (Debug.isDebugBuild)
                    Debug.Log($"[Leaderboard] POST score {score} -> {result.Status}: {result.Body}");
                // The board refreshes only if the same account is still signed in.
                if (account == _account)
                    Leaderboard.Request(LeaderboardRole.Student, force: true);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// Builds the student ranking from one page of the server, marking the caller's
        /// own row by the name the caller's profile gives.
        /// </summary>
        private static async void HandleRequested(LeaderboardRole role)
        {
            // Only the student ranking comes from the server; other roles get an empty board.
            if (role != LeaderboardRole.Student)
            {
                Leaderboard.Publish(new LeaderboardBoard { role = role });
                return;
            }
            // The account is captured before awaiting so a sign-out or switch in flight can be
            // detected.
            string account = _account;
            try
            {
                // Both requests start before either is awaited, so they run side by side.
                var page = LeaderboardApi.FetchAsync(0, PageSize);
                var profileTask = ProfileApi.FetchAsync();
                var fetched = await page;
                string viewerName = DisplayName(await profileTask);
                if (account != _account) return; // signed out while the request was in flight
                if (fetched.Rows == null)
                {
                    Leaderboard.PublishError(role, fetched.Unauthorized ? "the session has expired" : null);
                    return;
                }
                Leaderboard.Publish(Build(fetched.Rows, viewerName));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (account == _account) Leaderboard.PublishError(role, null);
            }
        }

        /// <summary>The viewer's name: nickName when it is set, else userName.</summary>
        private static string DisplayName(UserItem user)
        {
            if (user == null) return null;
            string nickName = (user.nickName ?? "").Trim();
            return nickName.Length > 0 ? nickName : (user.userName ?? "").Trim();
        }

        /// <summary>Rows in order, tied scores sharing a rank, number-only names masked.</summary>
        internal static LeaderboardBoard Build(LeaderboardRow[] rows, string viewerName)
        {
            var board = new LeaderboardBoard { role = LeaderboardRole.Student };
            int rank = 0;
            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i];
                // Tied scores share a rank and the next score skips ahead: 90, 90, 80 rank 1, 1,
                // 3.
                if (i == 0 || row.score != rows[i - 1].score) rank = i + 1;
                board.entries.Add(new LeaderboardEntry
                {
                    rank = rank,
                    name = Masked(row.userName),
                    points = row.score,
                    isMe = !string.IsNullOrEmpty(viewerName)
                        && string.Equals(row.userName?.Trim(), viewerName, StringComparison.OrdinalIgnoreCase)
                });
            }
            return board;
        }

        /// <summary>
        /// A name that is a number of seven or more digits draws as first two,
        /// five stars, last two.
        /// </summary>
        private static string Masked(string name)
        {
            // A leading + is ignored, so "+12345678901" masks to 12*****01; shorter or non-digit
            // names pass unchanged.
            string digits = (name ?? "").Trim().TrimStart('+');
            if (digits.Length < 7) return name;
            foreach (char c in digits)
                if (!char.IsDigit(c)) return name;
            return digits.Substring(0, 2) + "*****" + digits.Substring(digits.Length - 2);
        }
    }
}
