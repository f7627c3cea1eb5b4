using System;
using System.Collections.Generic;
using PlayerPrefs = UnityEngine.PlayerPrefs;

/// Purchase gate for the chapter menu. Per-student, per-subject: one book bought here
/// has no effect on any other subject. Read by MenuSceneChapterLoader at card-building time.
public static class PurchaseState
{
    /// <summary>
    /// Stored as comma-separated integers in PlayerPrefs.
    /// </summary>
    const string PurchasedSubjectsPrefKey = "PurchasedSubjects";

    /// Subjects whose entitlement has expired are dropped here, so every reader of the stored set
    /// sees the post-expiry state without each of them having to ask.
    public static HashSet<int> ParsePurchasedSubjectIds()
    {
        var ids = ReadPurchasedSubjectIds();
        SubscriptionState.RemoveLockedByExpiry(ids);
        return ids;
    }

    static HashSet<int> ReadPurchasedSubjectIds()
    {
        HashSet<int> ids = new HashSet<int>();
        string storedValue = PlayerPrefs.GetString(PurchasedSubjectsPrefKey, "");
        // Example: "3,7,,x" gives {3, 7}. Empty entries and non-numbers are skipped, and a missing
        // key gives an empty set.
        string[] storedValues = storedValue.Split(',', StringSplitOptions.RemoveEmptyEntries);
        foreach (string eachValue in storedValues)
        {
            if (int.TryParse(eachValue, out int id)) ids.Add(id);
        }
        return ids;
    }

    /// <summary>
    /// Reads PlayerPrefs and applies expiry on every call. Nothing is cached.
    /// </summary>
    public static bool IsPurchased(SubjectId subjectId) => ParsePurchasedSubjectIds().Contains((int)subjectId);
}
