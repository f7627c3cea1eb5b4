/*
 * Fetches the logged-in user's purchased subject ids from the course-list endpoint and lets a
 * caller persist a set of ids as one preference string. FetchPurchasedIdsAsync reads the saved
 * token and username from PlayerPrefs, waits on the request, and returns null on every failure so
 * the caller keeps what it already stored. On a readable reply it first passes the whole response
 * to SubscriptionState.Record, then builds the id set. Store writes nothing until a caller invokes
 * it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using static Script.LoginFolder.Server;
using UnityEngine;
using UnityEngine.Networking;

public static class PurchaseSync
{
    //  Every problem below leaves the stored state exactly as it was.

    private const string CourseListUrl = "https://apiservice.learning.example/my/course/list?username=";
    private const string PurchasedSubjectsPrefKey = "PurchasedSubjects";
    private const int TimeoutSeconds = 15;

    public static async Task<HashSet<int>> FetchPurchasedIdsAsync()
    {
        string authToken = PlayerPrefs.GetString("SavedAuthToken", "");
        string username = PlayerPrefs.GetString("LoggedInUsername", "");
        if (string.IsNullOrEmpty(authToken) || string.IsNullOrEmpty(username))
            return null; // nobody logged in here - keep the stored state

        if (Application.internetReachability == NetworkReachability.NotReachable)
            return null; // offline - keep the stored state

        try
        {
            using (UnityWebRequest request = UnityWebRequest.Get(CourseListUrl + UnityWebRequest.EscapeURL(username)))
            {
                request.SetRequestHeader("Authorization", "Bearer " + authToken);
                request.timeout = TimeoutSeconds;

                UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                // Polls the operation instead of awaiting it, and each Task.Yield gives control
                // back until isDone turns true; the 15-second request timeout bounds the wait.
                while (!operation.isDone)
                    await Task.Yield();

                if (request.result != UnityWebRequest.Result.Success)
                    return null; // transport / HTTP error - keep the stored state

                CourseListResponse response = JsonUtility.FromJson<CourseListResponse>(request.downloadHandler.text);
                if (response?.item == null)
                    return null; // unreadable reply - keep the stored state

                // Runs before the empty and missing-field checks, so expiry data is refreshed for
                // any reply whose item array is present, even an empty one.
                SubscriptionState.Record(response, request.GetResponseHeader("Date"));

                var ids = new HashSet<int>();
                // An empty item array is a real answer of "owns nothing", so it returns an empty
                // set rather than null and the caller can clear its stored list.
                if (response.item.Length == 0)
                    return ids;

                // Only the first course item supplies ids here, while SubscriptionState.Record
                // walks every item.
                Subject[] purchased = response.item[0].myCoursePurchaseSubjectResList;
                if (purchased == null)
                    return null; // moved or renamed field, not an empty result

                foreach (Subject subject in purchased)
                    ids.Add(subject.subjectId);
                return ids;
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[PurchaseSync] Check failed, keeping the stored purchase state: {ex.Message}");
            return null;
        }
    }

    public static void Store(IEnumerable<int> subjectIds)
    {
        // For example, ids {3, 7} are stored as "3,7", and an empty set stores an empty string.
        PlayerPrefs.SetString(PurchasedSubjectsPrefKey, string.Join(",", subjectIds));
        PlayerPrefs.Save();
    }

}
