/*
 * Checks a remote JSON version manifest at startup and opens an update popup when it names a
 * version newer than Application.version. The popup is forced, with no Later button, if the
 * manifest is mandatory or the app is below its minimum supported version. Clicking Download runs
 * a coroutine that clears a temp folder and streams the installer into it while driving the
 * progress bar. It then checks that the file exists, is non-empty and matches the manifest SHA256
 * when one is given, starts it with silent-install arguments and quits. Any failure on that path
 * goes through FailDownload, which re-arms Retry and the _isDownloading flag so the same coroutine
 * can run again.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Installer-based updater.
/// The app checks a small version manifest, shows the version number and release notes,
/// downloads the installer named in the manifest, verifies SHA256 when provided,
/// starts the installer silently and quits.
/// </summary>
public class AutoUpdater : MonoBehaviour
{
    [Header("Configuration")]
    [SerializeField] private string versionManifestUrl = "https://storage.example/swift/v1/AUTH_PLACEHOLDER/versioncontrol/version.json";
    /// <summary>
    /// Seconds before the manifest request times out, rounded up because UnityWebRequest.timeout is
    /// an int: 2.5 becomes 3. The installer download sets no timeout.
    /// </summary>
    [SerializeField] private float networkTimeoutSeconds = 15f;
    [SerializeField] private string mutexName = "WellaLio3DV_SingleInstance";

    [Header("Editor Testing")]
    [SerializeField] private bool testInEditor = false;

    [Header("Update Popup")]
    [SerializeField] private GameObject updatePanel;
    [SerializeField] private GameObject updateContent;
    [SerializeField] private GameObject clickBlocker;
    [SerializeField] private TextMeshProUGUI releaseNotesText;
    [SerializeField] private Button downloadButton;
    [SerializeField] private Button laterButton;

    [Header("Progress Panel")]
    [SerializeField] private GameObject progressPanel;
    [SerializeField] private Slider progressBar;
    [SerializeField] private TextMeshProUGUI progressText;
    [SerializeField] private Button retryButton;
    [SerializeField] private Button closeProgressButton;

    /// <summary>
    /// Filled by CheckForUpdate and read by the popup, download, progress and failure code; it
    /// stays null when the check fails or the body cannot be parsed.
    /// </summary>
    private VersionManifest _manifest;
    private string _downloadedInstallerPath;
    /// <summary>
    /// Set when a download coroutine starts and cleared only by FailDownload, so Download and Retry
    /// clicks are ignored while one runs and after one succeeds.
    /// </summary>
    private bool _isDownloading;
    /// <summary>
    /// Stops LaunchInstallerAndQuit from starting the installer twice; it is cleared again if
    /// starting the process throws.
    /// </summary>
    private bool _isQuitting;
    /// <summary>
    /// Static, so it is shared by every instance of this component and survives scene loads;
    /// ReleaseMutex sets it back to null.
    /// </summary>
    private static Mutex _appMutex;

    /// <summary>
    /// Fixed subfolder of the user temp path. Each download attempt deletes and recreates it, and
    /// it is also the installer's working directory.
    /// </summary>
    private string UpdateFolder => Path.Combine(Path.GetTempPath(), "WellaLio3DVUpdate");

    private void Awake()
    {
        try
        {
            bool createdNew;
            // Asks for initial ownership of the named mutex. If it already exists, createdNew is
            // false and only a warning is logged, so startup continues either way.
            _appMutex = new Mutex(true, mutexName, out createdNew);
            if (!createdNew)
            {
                Debug.LogWarning("[AutoUpdater] Another instance is already running.");
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[AutoUpdater] Mutex error: {ex.Message}");
        }
    }

    private void Start()
    {
        // Ensure clean state
        HideAllUI();

        WireButton(downloadButton, OnDownloadButtonClicked);
        WireButton(laterButton, OnLaterButtonClicked);
        WireButton(retryButton, OnRetryButtonClicked);
        WireButton(closeProgressButton, OnCloseProgressButtonClicked);

        StartCoroutine(CheckForUpdate());
    }

    /// <summary>
    /// Removes earlier runtime listeners first so repeated wiring never stacks handlers; a null
    /// button is skipped.
    /// </summary>
    private static void WireButton(Button b, UnityAction action)
    {
        if (b == null) return;
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(action);
    }

    private void HideAllUI()
    {
        if (updatePanel != null) updatePanel.SetActive(false);
        if (progressPanel != null) progressPanel.SetActive(false);
        if (retryButton != null) retryButton.gameObject.SetActive(false);
        if (closeProgressButton != null) closeProgressButton.gameObject.SetActive(false);
        clickBlocker.SetActive(false);
    }

    private void OnApplicationQuit()
    {
        ReleaseMutex();
    }

    /// <summary>
    /// Each step is wrapped so an exception from releasing or closing the mutex is swallowed.
    /// Setting the field to null makes any later call a no-op.
    /// </summary>
    private void ReleaseMutex()
    {
        if (_appMutex != null)
        {
            try { _appMutex.ReleaseMutex(); } catch { }
            try { _appMutex.Close(); } catch { }
            _appMutex = null;
        }
    }

    private IEnumerator CheckForUpdate()
    {
        // The tick-count query string makes every request URL unique, so a cache in between cannot
        // return an older manifest.
        string url = versionManifestUrl + "?t=" + DateTime.UtcNow.Ticks;
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.timeout = Mathf.CeilToInt(networkTimeoutSeconds);
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[AutoUpdater] Version check failed: {request.error}");
                yield break;
            }

            try
            {
                // JsonUtility maps JSON fields onto VersionManifest by name; a malformed body
                // throws and ends the check with an error log.
                _manifest = JsonUtility.FromJson<VersionManifest>(request.downloadHandler.text);
            }
            catch (Exception e)
            {
                Debug.LogError($"[AutoUpdater] Manifest parse error: {e.Message}");
                yield break;
            }
        }

        // A manifest without latestVersion is treated as invalid, and no popup is shown.
        if (_manifest == null || string.IsNullOrEmpty(_manifest.latestVersion))
        {
            Debug.LogWarning("[AutoUpdater] Invalid manifest.");
            yield break;
        }

        string currentVersion = Application.version;
        Debug.Log($"[AutoUpdater] Current: {currentVersion}, Latest: {_manifest.latestVersion}");

        bool isNewer = IsNewerVersion(_manifest.latestVersion, currentVersion);
        // Below minimum means the minimum is strictly newer than the current version, e.g. minimum
        // 2.0 against current 1.9; an empty minimum never forces the update.
        bool belowMinimum = !string.IsNullOrEmpty(_manifest.minimumSupportedVersion) && IsNewerVersion(_manifest.minimumSupportedVersion, currentVersion);

        if (isNewer)
        {
            // Only a newer latest version opens the popup; the mandatory and below-minimum flags
            // decide only whether it is forced.
            ShowUpdatePopup(_manifest.mandatory || belowMinimum);
        }
        else
        {
            Debug.Log("[AutoUpdater] App is up to date.");
        }
    }

    private void ShowUpdatePopup(bool forced)
    {
        if (updatePanel != null) updatePanel.SetActive(true);
        if (updateContent != null) updateContent.SetActive(true);

        if (releaseNotesText != null)
        {
            string header = forced ? $"Required Update - Version {_manifest.latestVersion}" : $"New Update Available - Version {_manifest.latestVersion}";
            releaseNotesText.text = $"{header}\n\n{_manifest.releaseNotes}";
        }

        // Hides Later for a forced update, so the popup cannot be dismissed through it.
        if (laterButton != null)
            laterButton.gameObject.SetActive(!forced);

        if (downloadButton != null)
        {
            downloadButton.interactable = true;
        }
    }

    private void OnLaterButtonClicked()
    {
        if (updatePanel != null) updatePanel.SetActive(false);
    }

    public void OnDownloadButtonClicked()
    {
        if (_isDownloading) return;
        _isDownloading = true;

        clickBlocker.SetActive(true);
        if (downloadButton != null) downloadButton.interactable = false;
        if (updateContent != null) updateContent.SetActive(false);
        if (progressPanel != null) progressPanel.SetActive(true);
        if (retryButton != null) retryButton.gameObject.SetActive(false);
        if (closeProgressButton != null) closeProgressButton.gameObject.SetActive(false);
        if (progressBar != null) progressBar.value = 0;
        if (progressText != null) progressText.text = "Preparing download...";

        StartCoroutine(DownloadInstaller());
    }

    /// <summary>
    /// Reruns the whole download and leaves the popup and click blocker as the first attempt left
    /// them; DownloadInstaller clears the temp folder again.
    /// </summary>
    private void OnRetryButtonClicked()
    {
        if (_isDownloading) return;
        _isDownloading = true;
        if (retryButton != null) retryButton.gameObject.SetActive(false);
        if (closeProgressButton != null) closeProgressButton.gameObject.SetActive(false);
        if (progressBar != null) progressBar.value = 0;
        StartCoroutine(DownloadInstaller());
    }

    private void OnCloseProgressButtonClicked()
    {
        if (progressPanel != null) progressPanel.SetActive(false);
        if (clickBlocker != null) clickBlocker.SetActive(false);
    }

    /// <summary>
    /// Every early exit calls FailDownload first, which is what re-enables Retry. Only a download
    /// that passes every check reaches LaunchInstallerAndQuit.
    /// </summary>
    private IEnumerator DownloadInstaller()
    {
        if (_manifest == null || string.IsNullOrEmpty(_manifest.installerUrl))
        {
            FailDownload("Installer URL missing.");
            yield break;
        }

        try
        {
            // The recursive delete removes any installer left by an earlier attempt before the new
            // one is written.
            if (Directory.Exists(UpdateFolder)) Directory.Delete(UpdateFolder, true);
            Directory.CreateDirectory(UpdateFolder);
        }
        catch (Exception ex)
        {
            FailDownload($"Temp folder error: {ex.Message}");
            yield break;
        }

        string fileName = "WellaLio3DViewerInstaller.exe";
        try
        {
            // Takes the last segment of the URL path, so a URL ending in /setup/App-2.1.exe gives
            // App-2.1.exe and any query string is left out. A path ending in a slash gives an
            // empty name, and a URL that Uri cannot parse throws; both keep the default name.
            string urlFileName = Path.GetFileName(new Uri(_manifest.installerUrl).LocalPath);
            if (!string.IsNullOrEmpty(urlFileName)) fileName = urlFileName;
        }
        catch { }

        _downloadedInstallerPath = Path.Combine(UpdateFolder, fileName);

        using (UnityWebRequest request = UnityWebRequest.Get(_manifest.installerUrl))
        {
            DownloadHandlerFile dh = new DownloadHandlerFile(_downloadedInstallerPath);
            // An aborted request deletes the partly written file instead of leaving it for the
            // checks below.
            dh.removeFileOnAbort = true;
            request.downloadHandler = dh;

            UnityWebRequestAsyncOperation operation = request.SendWebRequest();

            // Polls once per frame rather than yielding the operation, so the progress UI updates
            // while bytes arrive.
            while (!operation.isDone)
            {
                UpdateProgressUI(request.downloadProgress, request.downloadedBytes);
                yield return null;
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                FailDownload($"Download failed: {request.error}");
                yield break;
            }
        }

        if (progressBar != null) progressBar.value = 1f;
        if (progressText != null) progressText.text = "Download complete (100%). Verifying...";
        // Real-time wait, so it still elapses when Time.timeScale is 0; it keeps the completion
        // message on screen for half a second.
        yield return new WaitForSecondsRealtime(0.5f);

        if (!File.Exists(_downloadedInstallerPath))
        {
            FailDownload("Downloaded installer not found.");
            yield break;
        }

        // A zero-length file is rejected before any hashing.
        if (new FileInfo(_downloadedInstallerPath).Length <= 0)
        {
            FailDownload("Downloaded installer is empty. Please retry.");
            yield break;
        }

        // Verify SHA256 if provided
        bool hashValid;
        try
        {
            // File errors thrown while hashing are reported as a checksum failure instead of
            // escaping the coroutine.
            hashValid = VerifyChecksum(_downloadedInstallerPath, _manifest.sha256);
        }
        catch (Exception ex)
        {
            FailDownload($"Checksum error: {ex.Message}");
            yield break;
        }

        if (!hashValid)
        {
            FailDownload("File verification failed. The download may be corrupt. Please retry.");
            yield break;
        }

        if (progressText != null) progressText.text = "Installing update...";
        yield return new WaitForSecondsRealtime(0.4f);

        LaunchInstallerAndQuit();
    }

    /// <summary>
    /// The bar takes the larger of Unity's own progress and downloaded bytes divided by the
    /// manifest size, each clamped to 0..1. For example, 52,428,800 of 104,857,600 bytes shows
    /// "50.0 / 100.0 MB (50%)". Without a positive fileSizeBytes, only the downloaded MB and
    /// Unity's figure are shown.
    /// </summary>
    private void UpdateProgressUI(float progress, ulong downloadedBytes)
    {
        float safeProgress = Mathf.Clamp01(progress);
        float downloadedMB = downloadedBytes / (1024f * 1024f);

        if (_manifest != null && _manifest.fileSizeBytes > 0)
        {
            float manifestProgress = Mathf.Clamp01((float)downloadedBytes / _manifest.fileSizeBytes);
            safeProgress = Mathf.Max(safeProgress, manifestProgress);
            float totalMB = _manifest.fileSizeBytes / (1024f * 1024f);

            if (progressText != null) progressText.text = $"Downloading... {downloadedMB:F1} / {totalMB:F1} MB ({(safeProgress * 100f):F0}%)";
        }
        else
        {
            if (progressText != null) progressText.text = $"Downloading... {downloadedMB:F1} MB ({(safeProgress * 100f):F0}%)";
        }

        if (progressBar != null) progressBar.value = safeProgress;
    }

    /// <summary>
    /// An empty or whitespace expected hash returns true, so verification is skipped. Otherwise the
    /// file's SHA256 becomes 64 lowercase hex characters and is compared with the trimmed,
    /// lowercased expected value, so letter case and surrounding spaces in the manifest do not
    /// matter.
    /// </summary>
    private bool VerifyChecksum(string filePath, string expectedSha256)
    {
        if (string.IsNullOrWhiteSpace(expectedSha256)) return true;

        using (SHA256 sha256 = SHA256.Create())
        using (FileStream stream = File.OpenRead(filePath))
        {
            byte[] hash = sha256.ComputeHash(stream);
            // BitConverter yields dash-separated uppercase pairs such as AB-01-..., which are
            // joined and lowercased here.
            string computedHash = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            string expected = expectedSha256.Trim().ToLowerInvariant();

            if (computedHash == expected)
            {
                return true;
            }

            Debug.LogError($"[AutoUpdater] SHA256 mismatch. Expected {expected}, got {computedHash}");
            return false;
        }
    }

    private void LaunchInstallerAndQuit()
    {
        if (_isQuitting) return;
        _isQuitting = true;

        try
        {
            // With UseShellExecute the OS opens the downloaded file itself. The arguments reach
            // the installer unchanged, and the temp folder is its working directory.
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = _downloadedInstallerPath,
                Arguments = "/SILENT /SUPPRESSMSGBOXES /NORESTART /CLOSEAPPLICATIONS",
                UseShellExecute = true,
                WorkingDirectory = UpdateFolder
            };
            System.Diagnostics.Process.Start(psi);
            Debug.Log("[AutoUpdater] Installer started. Quitting app now.");
        }
        catch (Exception ex)
        {
            // Clearing the flag lets a later Retry reach this method again.
            _isQuitting = false;
            FailDownload($"Could not start installer: {ex.Message}");
            return;
        }

        // The mutex is released only after the installer process has started.
        ReleaseMutex();
        Application.Quit();
        // Ends the current process at once, right after requesting a normal quit.
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }

    /// <summary>
    /// The single failure path: it logs, zeroes the bar, shows the message and shows Retry.
    /// Clearing _isDownloading is what lets Retry or Download begin a new attempt.
    /// </summary>
    private void FailDownload(string message)
    {
        Debug.LogError($"[AutoUpdater] {message}");

        _isDownloading = false;
        if (progressBar != null) progressBar.value = 0;
        if (progressText != null) progressText.text = message;
        if (retryButton != null) retryButton.gameObject.SetActive(true);

        // Close is hidden when the manifest is marked mandatory.
        bool forced = _manifest != null && _manifest.mandatory;
        if (closeProgressButton != null) closeProgressButton.gameObject.SetActive(!forced);

        if (downloadButton != null) downloadButton.interactable = true;
    }

    /// <summary>
    /// True when remote parses to a strictly greater System.Version than local, e.g. 1.10 over 1.9,
    /// because 10 &gt; 9 (a string comparison would say otherwise). If either side fails to parse,
    /// any case-insensitive difference counts as newer, so 1.0-beta against 1.0 reports an update.
    /// </summary>
    private static bool IsNewerVersion(string remote, string local)
    {
        try
        {
            return ParseVersion(remote) > ParseVersion(local);
        }
        catch
        {
            return !string.Equals(remote, local, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Trims spaces and a leading v or V, then pads a single number so Version accepts it: v3
    /// becomes 3.0. Non-numeric parts throw, and IsNewerVersion catches that.
    /// </summary>
    private static Version ParseVersion(string raw)
    {
        raw = raw.Trim().TrimStart('v', 'V');
        while (raw.Split('.').Length < 2) raw += ".0";
        return new Version(raw);
    }
}
