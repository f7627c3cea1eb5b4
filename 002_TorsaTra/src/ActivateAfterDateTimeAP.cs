/*
 * Hides a target object on Awake and shows it once the current time reaches a configured
 * date-time. A coroutine started from Start can first fetch server time from the HTTP Date header
 * of a list of URLs and keep the difference from the device clock as an offset. It then checks the
 * time every checkIntervalSeconds and resyncs whenever resyncIntervalSeconds have passed since the
 * last sync attempt. targetTimeZone controls both how the target is labelled and whether the
 * current time is compared in UTC or local time.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;

public class ActivateAfterDateTimeAP : MonoBehaviour
{
    public enum TargetTimeZone { Local, Utc }

    [Header("What to activate")]
    public GameObject objectToActivate;

    [Header("Target date/time")]
    [Tooltip("Format: yyyy-MM-dd HH:mm:ss  (example: 2026-03-01 12:00:00)")]
    public string targetDateTime = "2026-03-01 12:00:00";
    /// <summary>
    /// Both the Kind stamped on the parsed target and the zone of "now" follow this value, so the
    /// comparison always uses one zone.
    /// </summary>
    public TargetTimeZone targetTimeZone = TargetTimeZone.Utc;

    [Header("Time source")]
    public bool tryUseInternetTime = true;

    [Tooltip("We will try these URLs (HEAD request) and read the HTTP 'Date' header.")]
    public string[] internetTimeUrls = new string[]
    {
        "https://www.google.com/generate_204",
        "https://www.cloudflare.com/",
        "https://www.microsoft.com/"
    };

    [Tooltip("How often to re-check time (seconds).")]
    public float checkIntervalSeconds = 5f;

    [Tooltip("How often to re-sync internet time (seconds).")]
    public float resyncIntervalSeconds = 300f;

    [Tooltip("Timeout for each internet time request (seconds).")]
    public int requestTimeoutSeconds = 5;

    const string TargetFormat = "yyyy-MM-dd HH:mm:ss";

    // Offset = internetNow - localNow (stored as UTC ticks difference)
    TimeSpan _utcOffset = TimeSpan.Zero;

    DateTime _target;
    bool _activated;

    bool _hasInternetOffset;
    double _lastSyncRealtime;
    /// <summary>
    /// Resync timing is measured from the last attempt, successful or not, so a failing network is
    /// retried once per resync interval rather than on every check.
    /// </summary>
    double _lastSyncAttemptRealtime;

    void Awake()
    {
        if (objectToActivate != null)
            objectToActivate.SetActive(false);

        // A malformed target throws here and leaves _target unset (its kind Unspecified). Start
        // still runs, as in Unity, but starts no loop, so the object stays hidden.
        _target = ParseTargetOrThrow();
    }

    void Start()
    {
        if (_target.Kind != DateTimeKind.Unspecified) StartCoroutine(MainLoop());
    }

    IEnumerator MainLoop()
    {
        // Optional initial sync attempt
        if (tryUseInternetTime)
            yield return TrySyncInternetTime();

        // The loop only runs until Activate sets _activated, and Activate is reached only through
        // the yield break path below.
        while (!_activated)
        {
            // Re-sync every resyncIntervalSeconds
            if (tryUseInternetTime && (Time.realtimeSinceStartupAsDouble - _lastSyncAttemptRealtime) >= resyncIntervalSeconds)
                yield return TrySyncInternetTime();

            DateTime nowCompare = GetNowForComparison();

            // The comparison uses >=, so a target already in the past activates on the first pass.
            if (nowCompare >= _target)
            {
                Activate();
                yield break;
            }

            // WaitForSeconds runs on scaled time, so a Time.timeScale of 0 stops the checks.
            yield return new WaitForSeconds(checkIntervalSeconds);
        }
    }

    DateTime ParseTargetOrThrow()
    {
        if (!DateTime.TryParseExact(
                targetDateTime,
                TargetFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out DateTime parsed))
        {
            throw new FormatException(
                $"Invalid targetDateTime. Use format {TargetFormat} (example: 2026-03-01 12:00:00).");
        }

        // SpecifyKind only relabels the parsed value and does not shift its clock time.
        return DateTime.SpecifyKind(
            parsed,
            targetTimeZone == TargetTimeZone.Utc ? DateTimeKind.Utc : DateTimeKind.Local);
    }

    DateTime GetNowUtc()
    {
        // Until a sync succeeds, the device clock is used as is.
        if (!_hasInternetOffset) return DateTime.UtcNow;
        return DateTime.UtcNow + _utcOffset;
    }

    DateTime GetNowForComparison()
    {
        DateTime nowUtc = GetNowUtc();
        // For a Local target, the corrected UTC time is converted to the device's zone so both
        // sides share one zone.
        return targetTimeZone == TargetTimeZone.Utc ? nowUtc : nowUtc.ToLocalTime();
    }

    IEnumerator TrySyncInternetTime()
    {
        // The attempt is stamped before the URL check, so an empty URL list also waits a full
        // resync interval.
        _lastSyncAttemptRealtime = Time.realtimeSinceStartupAsDouble;

        if (internetTimeUrls == null || internetTimeUrls.Length == 0)
            yield break;

        foreach (string url in internetTimeUrls)
        {
            using (UnityWebRequest req = UnityWebRequest.Head(url))
            {
                req.timeout = requestTimeoutSeconds;

                yield return req.SendWebRequest();

                // A failed request or a missing or unparseable Date header moves on to the next
                // URL, so the first usable URL in the list wins.
                if (req.result != UnityWebRequest.Result.Success)
                    continue;

                string dateHeader = req.GetResponseHeader("Date");
                if (string.IsNullOrEmpty(dateHeader))
                    continue;

                // RFC1123 pattern, for example: "Sun, 25 Feb 2026 20:01:02 GMT"
                if (DateTime.TryParseExact(
                        dateHeader,
                        "r",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                        out DateTime serverUtc))
                {
                    // For example, if the server says 12:00:05 and the device says 12:00:00 UTC,
                    // the offset is +5 s, which GetNowUtc adds from then on. The header only
                    // carries whole seconds.
                    _utcOffset = serverUtc - DateTime.UtcNow;
                    _hasInternetOffset = true;
                    _lastSyncRealtime = Time.realtimeSinceStartupAsDouble;

                    // Stops at the first success, and the using block disposes of the request
                    // either way.
                    break;
                }
            }
        }
    }

    void Activate()
    {
        _activated = true;

        if (objectToActivate != null)
            objectToActivate.SetActive(true);
    }
}
