using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace MCQQuiz
{
    /// <summary>
    /// MCQ Quiz - Online Question Bank Manager
    /// ---------------------------------------
    /// Downloads the JSON question bank and keeps a local copy so the app works offline.
    ///
    /// Which file to download is decided in one of two ways.
    ///
    ///  A) Direct link that already points to this month's file.
    ///     Set "Question Bank Url". It can also be changed from code at runtime
    ///     through the QuestionBankUrl property. Nothing else is needed.
    ///
    ///  B) A small pointer file that names the current file.
    ///     Set "Latest Pointer URL" to a text or JSON file. The pointer can hold just
    ///     the file name, a relative path, a full URL, or a JSON object containing one
    ///     of those under "url", "file", "fileName" or "name". Each month you upload the
    ///     new JSON and change the name inside the pointer file. No game update is needed.
    ///
    ///     Example pointer content:  mcq_april_2026.json
    ///
    /// Offline behaviour: only the current file is saved. While the pointer says the
    /// same file name, nothing is downloaded again. When a new file appears it is
    /// downloaded, verified, and only then replaces the old one - so a failed download
    /// never loses the last good file. Bundled fallback is used only as a last resort.
    /// </summary>
    public class QuestionBankProvider : MonoBehaviour
    {
        //  Fires after a newly downloaded file replaced an already loaded bank,
        //  with the new question count.
        public event Action<int> Updated;
        //  --- Source -----------------------------------------------------------

        [Header("Question bank location")]
        [Tooltip("A) Direct link to this month's JSON. Your code can set it at runtime " +
                 "(QuestionBankUrl) before enabling the quiz.")]
        [SerializeField] private string questionBankUrl = "";

        [Tooltip("B) Optional. Link to a small text file (e.g. https://bucket.s3.amazonaws.com/mcq/latest.txt) " +
                 "containing the current JSON file name or full URL. A name is resolved next to the pointer " +
                 "file. When set, this is used instead of the direct link.")]
        [SerializeField] private string latestPointerUrl = "";

        [Header("Network")]
        [Min(1)] [Tooltip("Seconds allowed for reading the pointer file.")]
        [SerializeField] private int pointerTimeoutSeconds = 10;

        [Min(1)] [Tooltip("Seconds allowed for downloading the question bank.")]
        [SerializeField] private int downloadTimeoutSeconds = 120;

        //  --- Offline fallback -------------------------------------------------

        [Header("Offline Fallback (optional)")]
        [Tooltip("Used only when there is no saved copy and the download fails. " +
                 "Remove to keep the build smaller.")]
        [SerializeField] private TextAsset bundledFallback;

        //  --- Cache ------------------------------------------------------------

        [Header("Cache")]
        [Tooltip("Folder name inside Application.persistentDataPath.")]
        [SerializeField] private string cacheFolderName = "MCQQuiz";

        //  --- Public state -----------------------------------------------------

        /// <summary>The loaded question bank. Null until something is loaded.</summary>
        public List<MCQRecord> Records { get; private set; }

        /// <summary>Where the currently loaded data came from.</summary>
        public QuestionSource Source { get; private set; }

        /// <summary>The direct link to the question bank file.</summary>
        public string QuestionBankUrl { get => questionBankUrl; set => questionBankUrl = value; }

        /// <summary>The link to the pointer file.</summary>
        public string LatestPointerUrl { get => latestPointerUrl; set => latestPointerUrl = value; }

        /// <summary>Description of the last failure. Null when the data is fine.</summary>
        public string Error { get; private set; }

        /// <summary>File name of the copy currently saved, for the menu to show.</summary>
        public string CachedFileName => ReadMeta()?.fileName;

        /// <summary>True while a load is in flight.</summary>
        public bool IsBusy { get; private set; }

        /// <summary>True once records are loaded, whatever the source.</summary>
        public bool HasData => Records != null && Records.Count > 0;

        // Pointer answers are remembered for the running app only. Saving them would make
        // the next start trust an old answer and pick the wrong downloaded file.
        private static readonly HashSet<string> pointerCheckedThisSession = new HashSet<string>();
        private void OnDisable()
        {
            // Disabling stops the coroutine mid-request without reaching the lines that clear
            // IsBusy, so the flag is reset here or every later Refresh would wait forever.
            IsBusy = false;
        }
        /// <summary>True in pointer mode. The pointer is used instead of the direct link then.</summary>
        private bool UsePointer => !string.IsNullOrWhiteSpace(latestPointerUrl);

        /// <summary>The direct link, trimmed. Empty if none is set.</summary>
        private string DirectUrl => (questionBankUrl ?? "").Trim();

        private string CacheDir => Path.Combine(Application.persistentDataPath, cacheFolderName);
        private string CacheFile => Path.Combine(CacheDir, "question_bank.json");
        private string MetaFile => Path.Combine(CacheDir, "question_bank.meta.json");

        /// <summary>
        /// True when a fresh load should be attempted (app opened, new pointer, cache cleared).
        /// False only when a saved file is already loaded.
        /// </summary>
        public bool IsCheckDue
        {
            get
            {
                // With nothing loaded, or only the bundled bank, a check is due whenever any link
                // is set at all.
                if (!HasData || Source == QuestionSource.BundledFallback) return HasAnySource;
                if (UsePointer) return !pointerCheckedThisSession.Contains(latestPointerUrl.Trim());

                // URL mode: the file name is in the URL, so a change is visible without a request.
                if (string.IsNullOrEmpty(DirectUrl)) return false;
                // In URL mode the decision needs no request. For example, a link ending in
                // "mcq_may.json?v=2" against a saved "MCQ_May.json" counts as the same file, so no
                // check is due.
                return !SameName(FileNameOf(DirectUrl), CachedFileName);
            }
        }

        private bool HasAnySource => UsePointer || !string.IsNullOrEmpty(DirectUrl);

        //  --- Public API -------------------------------------------------------

        /// <summary>
        /// Loads the saved copy immediately. Call this first so the menu can show questions
        /// before any network request finishes. Returns true when a saved copy was loaded.
        /// </summary>
        public bool TryLoadCached()
        {
            // Real data already loaded counts as success and is not reread from disk. Bundled data
            // does not count, so a saved copy replaces it.
            if (HasData && Source != QuestionSource.BundledFallback) return true;
            if (ReadMeta() == null || !File.Exists(CacheFile)) return false;

            try
            {
                var records = QuestionBank.Parse(File.ReadAllText(CacheFile, System.Text.Encoding.UTF8));
                // An empty array counts as no copy, but the files are kept. Only a parse exception
                // clears them.
                if (records.Count == 0) return false;
                Records = records;
                Source = QuestionSource.Cache;
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[MCQ] Saved question bank is unreadable, it will be downloaded again. " + ex.Message);
                // Clearing also drops the session pointer marks, so IsCheckDue turns true and the
                // next Refresh downloads again.
                ClearCache();
                return false;
            }
        }

        /// <summary>
        /// Gets the newest question file. Use IsCheckDue before calling when the user
        /// did not open something themselves.
        /// </summary>
        public System.Collections.IEnumerator Refresh(
            Action<string> onStatus = null,
            Action<float, ulong> onProgress = null,
            bool force = false)
        {
            // A second caller waits for the running load and then returns without loading again;
            // it sees the first caller's result through Records and Error.
            if (IsBusy)
            {
                while (IsBusy) yield return null;
                yield break;
            }

            // Set before the first yield so any overlapping call takes the waiting branch above.
            IsBusy = true;
            Error = null;

            // Anything saved is ready before this method sends the first request.
            TryLoadCached();

            // 1) Work out the direct URL for current mode.
            string url = null;

            if (UsePointer)
            {
                string pointer = latestPointerUrl.Trim();
                onStatus?.Invoke("Checking for new questions...");

                using (var pointerReq = UnityWebRequest.Get(NoCacheUrl(pointer)))
                {
                    pointerReq.timeout = pointerTimeoutSeconds;
                    yield return pointerReq.SendWebRequest();
                    // The pointer is marked as checked even when the request fails. IsCheckDue
                    // then stays false for this pointer until ClearCache or an app restart, so a
                    // failing host is not retried on every menu visit.
                    pointerCheckedThisSession.Add(pointer);

                    if (pointerReq.result == UnityWebRequest.Result.Success)
                        url = ResolvePointer(pointer, pointerReq.downloadHandler.text);
                    if (string.IsNullOrEmpty(url))
                        Debug.LogWarning("[MCQ] Could not read the pointer file: " + (pointerReq.error ?? "it is empty"));
                }

                // The pointer could not be read or resolved. If nothing is loaded yet,
                // use the direct link as a guess, otherwise keep what we have and stop.
                if (string.IsNullOrEmpty(url) && (!HasData || Source == QuestionSource.BundledFallback)
                    && !string.IsNullOrEmpty(DirectUrl))
                    url = DirectUrl;
            }
            else
            {
                url = DirectUrl;
            }

            if (string.IsNullOrEmpty(url))
            {
                Finish(HasAnySource ? "Could not find the current question file." : "No question bank link is set.");
                yield break;
            }

            // This name is both the cache key stored in the meta and the value compared in
            // IsCheckDue.
            string fileName = FileNameOf(url);

            // Same file as the one saved? Nothing to do until the pointer names a new one.
            bool haveRealData = HasData && (Source == QuestionSource.Cache || Source == QuestionSource.Downloaded);
            // Skipping here relies on the file name alone, so re-uploading changed content under
            // the same name is never fetched unless force is true. Bundled data does not count as
            // real data, so it never blocks a download.
            if (!force && haveRealData && SameName(fileName, CachedFileName))
            {
                IsBusy = false;
                yield break;
            }

            // 2) Download.
            onStatus?.Invoke("Downloading questions...");
            using (var req = UnityWebRequest.Get(url))
            {
                req.timeout = downloadTimeoutSeconds;
                var op = req.SendWebRequest();
                while (!op.isDone)
                {
                    onProgress?.Invoke(req.downloadProgress, req.downloadedBytes);
                    yield return null;
                }

                if (req.result != UnityWebRequest.Result.Success)
                {
                    Finish("Download failed: " + req.error);
                    yield break;
                }

                // The raw bytes are decoded as UTF-8 whatever charset the server reports. A null
                // body becomes an empty string, which parses to zero records and is rejected
                // below.
                string text = System.Text.Encoding.UTF8.GetString(req.downloadHandler.data ?? new byte[0]);

                // 3) Verify before saving. A broken file must never replace a good copy.
                List<MCQRecord> fresh = null;
                string parseError = null;
                try { fresh = QuestionBank.Parse(text); }
                catch (Exception ex) { parseError = ex.Message; }

                if (fresh == null || fresh.Count == 0)
                {
                    Finish("Downloaded file is not a valid question bank. " + parseError);
                    yield break;
                }

                // 4) Save to a temp file, then swap.
                SaveCache(text, new QuestionCacheMeta
                {
                    fileName = fileName,
                    url = StripQuery(url),
                    downloadedUtcTicks = DateTime.UtcNow.Ticks,
                    questionCount = fresh.Count
                });

                // Listeners are told only when an already loaded bank was replaced.
                bool changedUnderUser = Source == QuestionSource.Cache || Source == QuestionSource.Downloaded;

                Records = fresh;
                Source = QuestionSource.Downloaded;
                Debug.Log($"[MCQ] Downloaded {fileName}: {fresh.Count} questions.");

                if (changedUnderUser) Updated?.Invoke(fresh.Count);
            }

            IsBusy = false;
        }

        /// <summary>
        /// The bundled bank is loaded only when nothing real is loaded. Existing cached or
        /// downloaded records survive any failure.
        /// </summary>
        private void Finish(string message)
        {
            Debug.LogWarning("[MCQ] " + message);
            if (!HasData || Source == QuestionSource.BundledFallback) UseFallback(message);
            IsBusy = false;
        }

        private void UseFallback(string reason)
        {
            // Returns when the bundled bank is already loaded as well, since Finish also calls
            // this in that state.
            if (HasData) return;
            if (bundledFallback != null)
            {
                try
                {
                    var records = QuestionBank.Parse(bundledFallback.text);
                    if (records.Count > 0)
                    {
                        Records = records;
                        Source = QuestionSource.BundledFallback;
                        Debug.Log("[MCQ] Using the bundled fallback question bank. " + reason);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("[MCQ] Bundled fallback is invalid: " + ex.Message);
                }
            }
            // Error is set only when no records exist at all; a failure that keeps cached data
            // leaves Error null.
            Error = "Could not load questions. Check your internet connection and try again.";
        }

        //  --- File name / pointer helpers --------------------------------------

        /// <summary>Last path part of a URL, without any query string. Null if the URL is empty.</summary>
        public static string FileNameOf(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            string path = StripQuery(url.Trim());
            int slash = path.LastIndexOf('/');
            string name = slash >= 0 ? path.Substring(slash + 1) : path;
            // Percent escapes are decoded so "mcq%20may.json" and "mcq may.json" compare equal. A
            // malformed escape leaves the name as it was.
            try { name = Uri.UnescapeDataString(name); } catch { }
            return name;
        }

        private static string StripQuery(string url)
        {
            // '#' is cut as well, so a fragment never becomes part of the file name.
            int cut = url.IndexOfAny(new[] { '?', '#' });
            return cut < 0 ? url : url.Substring(0, cut);
        }

        private static bool SameName(string a, string b)
        {
            // Null or empty names never match, not even each other, so an unknown name always
            // counts as different.
            return !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b)
                   && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string NoCacheUrl(string url)
        {
            // A pointer URL that already has a query is sent unchanged and gets no cache buster.
            // For example, ".../latest.txt" becomes ".../latest.txt?t=638..." with the current UTC
            // ticks.
            return url.Contains("?") ? url : url + "?t=" + DateTime.UtcNow.Ticks; // keep cached pointer fresh
        }

        private static readonly System.Text.RegularExpressions.Regex JsonUrlField =
            new System.Text.RegularExpressions.Regex("\"(?:url|file|fileName|name)\"\\s*:\\s*\"([^\"]+)\"");

        /// <summary>
        /// Turns pointer content into a download URL. Accepts plain text (just the name,
        /// a relative path or a full URL) or a JSON object with url/file/fileName/name.
        /// Relative names are resolved against the pointer URL, so files can live in a subfolder.
        /// </summary>
        private static string ResolvePointer(string pointerUrl, string content)
        {
            if (string.IsNullOrWhiteSpace(content)) return null;
            // The BOM is trimmed after the whitespace, because a leading BOM is not whitespace and
            // would hide a '{'.
            content = content.Trim().TrimStart('\uFEFF');

            string value;
            if (content.StartsWith("{"))
            {
                // Small manual check; JsonUtility needs a fixed class for the pointer.
                var match = JsonUrlField.Match(content);
                if (!match.Success) return null;
                value = match.Groups[1].Value.Trim();
            }
            else
            {
                // Plain text pointer - first line is the name or URL.
                value = content.Split('\n')[0].Trim();
            }

            if (value.Length == 0) return null;
            if (value.StartsWith("http://") || value.StartsWith("https://")) return value;

            try
            {
                // Relative names live in the same folder as the pointer.
                var baseUri = new Uri(StripQuery(pointerUrl));
                // The relative rule keeps the pointer's folder: ".../mcq/latest.txt" with
                // "april.json" gives ".../mcq/april.json", and "/x.json" resolves from the host
                // root.
                return new Uri(baseUri, value).ToString();
            }
            catch { return null; }
        }

        //  --- Cache ------------------------------------------------------------

        private void SaveCache(string text, QuestionCacheMeta meta)
        {
            try
            {
                Directory.CreateDirectory(CacheDir);
                string tempFile = CacheFile + ".tmp";
                File.WriteAllText(tempFile, text, new System.Text.UTF8Encoding(false));

                // The old copy is deleted only once the new text is fully written to the temp
                // file. If Move then fails, the .tmp file stays and the old meta still names the
                // old file.
                if (File.Exists(CacheFile)) File.Delete(CacheFile);
                File.Move(tempFile, CacheFile);

                // The meta is written last, so a meta file implies that the data write finished
                // first. TryLoadCached needs both files.
                File.WriteAllText(MetaFile, JsonUtility.ToJson(meta, true));
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[MCQ] Could not save the question bank: " + ex.Message);
            }
        }

        private QuestionCacheMeta ReadMeta()
        {
            try
            {
                if (!File.Exists(MetaFile)) return null;
                var meta = JsonUtility.FromJson<QuestionCacheMeta>(File.ReadAllText(MetaFile));
                // Older saves only have the URL. The name is still the file name in it.
                if (meta != null && string.IsNullOrEmpty(meta.fileName) && !string.IsNullOrEmpty(meta.url))
                    meta.fileName = FileNameOf(meta.url);
                return meta;
            }
            catch { return null; }
        }

        /// <summary>Deletes the saved copy. The next Refresh downloads again.</summary>
        [ContextMenu("Clear Download Cache")]
        public void ClearCache()
        {
            try
            {
                if (File.Exists(CacheFile)) File.Delete(CacheFile);
                if (File.Exists(MetaFile)) File.Delete(MetaFile);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[MCQ] Could not clear cache: " + ex.Message);
            }
            pointerCheckedThisSession.Clear();
            // Downloaded records stay in memory after clearing; only records read from the cache
            // are dropped.
            if (Source == QuestionSource.Cache) { Records = null; Source = QuestionSource.None; }
        }
    }
}
