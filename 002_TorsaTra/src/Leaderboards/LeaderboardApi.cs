using System;
using System.Threading.Tasks;
using Profiles;
using UnityEngine;
using UnityEngine.Networking;

namespace Leaderboards
{
    /// <summary>
    /// The leaderboard endpoint of the external API service. It only knows how to ask the
    /// server for one page of rows and how to report a finished exam as a score.
    /// The bearer token is the one the login stored.
    /// </summary>
    public static class LeaderboardApi
    {
        /// <summary>The leaderboard is a REST collection: GET lists it, POST records a score.</summary>
        private const string Url = "https://apiservice.example/leaderboard";

        /// <summary>
        /// Asks for one page of the ranking and reports it along with whether the server
        /// answered at all, so the screen can tell "the request failed" from "there is
        /// simply no ranking" instead of showing both as an empty board.
        /// </summary>
        public static async Task<LeaderboardPage> FetchAsync(int page, int size)
        {
            // Page numbers start at 0 as the service reads them; sort=desc puts the highest score
            // first, which the rank numbering in the service relies on.
            string url = $"{Url}?page={page}&size={size}&sort=desc";
            using var request = UnityWebRequest.Get(url);
            await Send(request);
            if (request.result != UnityWebRequest.Result.Success)
            {
                // A 401 is an expired session, not a fault, so it is reported through the page's
                // flag instead of being logged.
                if (request.responseCode != 401)
                    Debug.LogWarning($"[Leaderboard] GET failed: {request.responseCode} {request.error}");
                return new LeaderboardPage(null, unauthorized: request.responseCode == 401);
            }
            var reply = TryParse(request.downloadHandler.text);
            if (reply == null)
                Debug.LogWarning("[Leaderboard] GET reply is not the expected JSON.");
            // Null rows mean the reply could not be read; a reply without an item array becomes an
            // empty board rather than a failure.
            return new LeaderboardPage(reply == null ? null : reply.item ?? Array.Empty<LeaderboardRow>(), false);
        }

        /// <summary>Sends a finished exam's percentage as a score.</summary>
        public static async Task<SubmitResult> SubmitAsync(int score)
        {
            string json = JsonUtility.ToJson(new ScoreBody { score = score });
            using var request = new UnityWebRequest(Url, UnityWebRequest.kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json)),
                downloadHandler = new DownloadHandlerBuffer()
            };
            request.SetRequestHeader("Content-Type", "application/json");
            await Send(request);

            bool ok = request.result == UnityWebRequest.Result.Success;
            // Only a dropped connection or a 5xx counts as retryable; a 4xx would fail the same
            // way again.
            bool retryable = !ok && (request.result == UnityWebRequest.Result.ConnectionError ||
                                     request.responseCode >= 500);
            return new SubmitResult(ok, request.responseCode, retryable, request.downloadHandler.text);
        }

        private static async Task Send(UnityWebRequest request)
        {
            // The token is read at send time, so a request always carries whichever login is
            // current.
            request.SetRequestHeader("Authorization", "Bearer " + ProfileApi.Token);
            // Thirty seconds, after which the request ends as a failure instead of waiting on the
            // server.
            request.timeout = 30;
            var op = request.SendWebRequest();
            while (!op.isDone) await Task.Yield();
        }

        /// <summary>The list wrapper the endpoint nests its rows in. Null when the body is not it.</summary>
        [Serializable]
        private class Reply { public LeaderboardRow[] item; }

        /// <summary>What a score POST sends.</summary>
        [Serializable]
        private class ScoreBody { public int score; }

        private static Reply TryParse(string json)
        {
            // JsonUtility throws on empty input, so blank bodies are turned into null here.
            if (string.IsNullOrWhiteSpace(json)) return null;
            try { return JsonUtility.FromJson<Reply>(json); }
            catch (ArgumentException) { return null; }
        }
    }
}
