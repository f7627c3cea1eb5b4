/*
 * Keeps per-subject expiry dates taken from the course-list reply and answers whether a subject
 * has expired and how many days remain, measured against a clock corrected by the server's Date
 * header. Record, fed by PurchaseSync, rebuilds the whole expiry map each time, so a subject
 * absent from the latest reply has no status. TryGetStatus reads that map. IsLockedByExpiry and
 * RemoveLockedByExpiry act only while the LockExpired switch is on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using static Script.LoginFolder.Server;
using UnityEngine;

public static class SubscriptionState
{
    public static bool LockExpired { get; set; }

    /// <summary>
    /// Stays zero until a Date header parses, so NowUtc falls back to plain device UTC.
    /// </summary>
    private static TimeSpan _serverOffset;

    private static DateTime NowUtc => DateTime.UtcNow + _serverOffset;

    public static void Record(CourseListResponse response, string dateHeader)
    {
        if (response?.item == null)
            return;

        // The reply's Date header anchors a server-verified clock; an absent
        // or unparseable one keeps offline device time.
        if (DateTime.TryParseExact(dateHeader, "r",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out DateTime serverUtc))
            _serverOffset = serverUtc - DateTime.UtcNow;

        var expiryById = new Dictionary<SubjectId, DateTime>();
        int returned = 0;
        foreach (CourseItem course in response.item)
        {
            Subject[] purchases = course?.myCoursePurchaseSubjectResList;
            if (purchases == null)
                continue;

            foreach (Subject subject in purchases)
            {
                if (subject == null)
                    continue;
                // Counts every non-null subject, even one without a readable date, so the warning
                // below can tell missing dates from an empty list.
                returned++;
                if (!TryParseExpiry(subject.courseExpairDate, out DateTime expiry))
                    continue;

                var id = (SubjectId)subject.subjectId;
                // When one subject appears in several course items, the latest expiry wins;
                // expiries of 10 and 40 days leave the 40-day one.
                if (!expiryById.TryGetValue(id, out DateTime existing) || expiry > existing)
                    expiryById[id] = expiry;
            }
        }

        //  Distinguishes a changed field from an API that simply omits dates.
        if (returned > 0 && expiryById.Count == 0)
            Debug.LogWarning($"[SubscriptionState] The course list names {returned} subject(s) but none has a readable " +
                             $"courseExpairDate, so days-left and Expired will not show. Check the field name in " +
                             $"Server.Subject against the API reply.");

        // The map is swapped in only after the loop completes, so the early return above leaves
        // the previous map in place.
        _expiryById = expiryById;
    }

    public static bool TryGetStatus(SubjectId subjectId, out Status status)
    {
        status = default;
        if (!_expiryById.TryGetValue(subjectId, out DateTime expiry))
            return false;

        // A remaining time of 36 hours gives TotalDays 1.5, which rounds up to 2 days left; one
        // minute left still shows 1; any past time reports expired with 0.
        TimeSpan remaining = expiry - NowUtc;
        status = remaining < TimeSpan.Zero
            ? new Status(expired: true, daysLeft: 0)
            : new Status(expired: false, daysLeft: (int)Math.Ceiling(remaining.TotalDays));
        return true;
    }

    public static bool IsLockedByExpiry(SubjectId subjectId)
        => LockExpired && TryGetStatus(subjectId, out Status st) && st.Expired;

    public static void RemoveLockedByExpiry(HashSet<int> purchasedIds)
    {
        if (!LockExpired) return;
        // Mutates the caller's set in place, dropping each id whose expiry has passed.
        purchasedIds.RemoveWhere(id => IsLockedByExpiry((SubjectId)id));
    }

    public readonly struct Status
    {
        public readonly bool Expired;
        public readonly int DaysLeft;
        public Status(bool expired, int daysLeft) { Expired = expired; DaysLeft = daysLeft; }
    }

    /// <summary>
    /// Starts empty, so TryGetStatus returns false for every subject until Record runs.
    /// </summary>
    private static Dictionary<SubjectId, DateTime> _expiryById = new Dictionary<SubjectId, DateTime>();

    //  Accepts epoch milliseconds or a date string.
    private static bool TryParseExpiry(string text, out DateTime expiryUtc)
    {
        expiryUtc = default;
        if (string.IsNullOrWhiteSpace(text)) return false;
        text = text.Trim();

        // NumberStyles.None accepts digits only, so an all-digit string such as 1700000000000 is
        // read as milliseconds, while a signed value goes on to date parsing.
        if (long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out long epochMillis))
        {
            // 253402300799999 is DateTimeOffset.MaxValue in epoch milliseconds.
            if (epochMillis <= 0 || epochMillis > 253402300799999L)
                return false;
            expiryUtc = DateTimeOffset.FromUnixTimeMilliseconds(epochMillis).UtcDateTime;
            return true;
        }

        // A date string without a zone is taken as UTC.
        return DateTime.TryParse(text,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out expiryUtc);
    }
}
