/*
 * Acts as a persistent launcher that, when started by a custom-scheme deep link on the command
 * line or by a pending desktop menu request, saves the API settings it received and opens an
 * Addressables scene with a progress display. Awake keeps one instance and ends other OS processes
 * with the same name. InitializeSetup then picks the launch source, checks the deep link's
 * required app version and stores preferences. It starts DownloadAndLoadScene, which reports speed
 * and time left while dependencies download, then hands over to a smoothed scene load. Destroying
 * the primary instance or quitting kills the current process.
 */
using System;
using System.Collections;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Process = System.Diagnostics.Process;

[RequireComponent(typeof(TestAddrassable))]
public class TestAddrassable : MonoBehaviour
{
    public GameObject loadingUI;
    public GameObject appUpdateUI;
    public Image loadingImage;
    public TextMeshProUGUI loadingText;

    /// <summary>
    /// Holds the last loaded scene so the next load can unload it first and quitting can release
    /// it.
    /// </summary>
    private AsyncOperationHandle<SceneInstance>? _currentSceneHandle;
    public string assetKey;
    private static TestAddrassable _instance;
    private bool _setupDone;

    private string pdfApiEndpoint = "https://api.learning.example/chaptertopics/list/withindex/by/chapterId?chapterId";
    public string pdfApiAuthToken = "YOUR_API_AUTH_TOKEN";
    public int chapterId = 44;
    public string appVersion = "0.1.1.1";
    public int bookId = 36;
    public string wellaLio3DViewerInstaller = "https://downloads.learning.example/desktop/3d-exe/WellaLio3DViewerInstaller.exe";
    
    string websiteCourseListUrl = "https://learning.example/my-courses";

    //Windows
    void Awake()
    {
        
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;

        // Kills every other running process with this process's name, so only this copy keeps
        // running.
        TerminateProcess();

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        if (!_setupDone) InitializeSetup();
    }

    //WebGL
    void OnEnable()
    {
        // Runs on every enable, so setup repeats if the object is disabled and re-enabled; the
        // flag set here makes Start skip its own call.
        _setupDone = true;
        InitializeSetup();
    }

    private void InitializeSetup()
    {
        //stores parameters of desktop mini launcher
        bool webGLLaunch = TryParseDeepLinkFromCommandLine(out AssetReference webGLSceneRef);

        bool desktopMiniLauncher = false;
        AssetReference desktopSceneRef = null;
        if (!webGLLaunch)
        {
            // The desktop request is checked only when no deep link parsed, and its values
            // overwrite the serialized defaults.
            if (ViewerLaunchRequest.TryConsumeDesktopMenuRequest(out
                    string menuAssetKey, out string menuApiEndpoint, out string menuAuthToken,
                    out int menuChapterId, out int menuBookId))
            {
                desktopMiniLauncher = true;
                pdfApiEndpoint = menuApiEndpoint;
                pdfApiAuthToken = menuAuthToken;
                chapterId = menuChapterId;
                bookId = menuBookId;
                desktopSceneRef = new AssetReference(menuAssetKey);
            }
        }

        //App starting with deep link
        if (!webGLLaunch && !desktopMiniLauncher) return;

        // The version check applies only to deep-link launches; a mismatch swaps the loading UI
        // for the update UI and stores nothing.
        if (webGLLaunch && !AppUpdated(appVersion))
        {
            loadingUI.SetActive(false);
            appUpdateUI.SetActive(true);
            return;
        }

        StoreUserPreferences();

        if (webGLLaunch && webGLSceneRef != null)
        {
            LoadScene(webGLSceneRef);
            return;
        }

        if (desktopMiniLauncher && desktopSceneRef != null)
        {
            LoadScene(desktopSceneRef);
        }
    }

    private bool TryParseDeepLinkFromCommandLine(out AssetReference sceneRef)
    {
        sceneRef = null;

        string[] args = Environment.GetCommandLineArgs();
        // Only the first argument with the scheme prefix is handled, because both the success and
        // the failure path return.
        foreach (string arg in args)
        {
            if (arg.StartsWith("wellalio3dv:", StringComparison.OrdinalIgnoreCase))
            {
                try
                {

                    Uri uri = new Uri(arg);

                    string query = uri.Query;

                    // Values are picked by position after splitting on "=": for
                    // "?id=7&api=X&ch=44&k=v&ver=1.0&book=36&t=..." the pieces give id 7, endpoint
                    // X, chapter 44, version 1.0 and book 36, and the fourth value is skipped; an
                    // "=" inside any value shifts every later position.
                    string[] queryParams = query.Split("=");

                    // Extract the id value
                    string idValue = queryParams[1].Split("&")[0];
                    pdfApiEndpoint = queryParams[2].Split("&")[0];
                    chapterId = int.Parse(queryParams[3].Split("&")[0]);
                    appVersion = queryParams[5].Split("&")[0];
                    bookId = int.Parse(queryParams[6].Split("&")[0]);
                    // The token is taken as the last 28 characters of the whole query, whatever
                    // parameter they belong to.
                    pdfApiAuthToken = query.Substring(query.Length - 28);
                    // The scene key is built from the URI path and the id value, for example id 7
                    // becomes a key ending in "/7.unity".
                    assetKey = "Assets/Scenes/" + uri.AbsolutePath + "/" + idValue + ".unity";

                    // Create your asset key
                    UnityEngine.Debug.Log($"DeepLink assetKey = {assetKey}");
                    sceneRef = new AssetReference(assetKey);
                    return true;
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError("Failed to parse deep link: " + ex);
                    return false;
                }
            }
        }


        return false;
    }

    bool AppUpdated(string requiredVersion)
    {
        return requiredVersion == Application.version;
    }

    void StoreUserPreferences()
    {
        try
        {
            UserPreferences.SaveApiEndPoint(pdfApiEndpoint);
            UserPreferences.SaveAuthToken(pdfApiAuthToken);
            UserPreferences.SaveChapterId(chapterId);
            UserPreferences.SaveBookId(bookId);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e);
            return;
        }
    }

    #region AssetBundle

    void LoadScene(AssetReference scene)
    {
        ShowLoadingUI();
        StartCoroutine(DownloadAndLoadScene(scene));
    }

    IEnumerator DownloadAndLoadScene(AssetReference sceneReference)
    {

        AsyncOperationHandle<long> getSize = Addressables.GetDownloadSizeAsync(sceneReference);
        yield return getSize;
        long totalBytes = getSize.Result;
        // A size of zero means everything is cached, so the download block is skipped and the
        // scene loads at once.
        if (totalBytes < 0) yield break;

        float totalMb = totalBytes / (1024f * 1024f);

        if (totalBytes > 0)
        {
            AsyncOperationHandle downloadHandle = Addressables.DownloadDependenciesAsync(sceneReference);

            float speedKBps = 0f;
            float smoothingFactor = 0.3f;
            long lastDownloadedBytes = 0;
            float lastTime = Time.time;

            while (!downloadHandle.IsDone)
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    // Pause UI
                    loadingText.text = "Internet connection lost. Please reconnect.";
                    yield return new WaitUntil(() => Application.internetReachability != NetworkReachability.NotReachable);

                    loadingText.text = "Connection restored. Resuming download...";
                    lastDownloadedBytes = 0;
                }

                float currentTime = Time.time;
                float progress = downloadHandle.PercentComplete;
                // Downloaded bytes are estimated from PercentComplete, for example 0.25 of an 8
                // MiB total shows 2 MiB.
                long downloadedBytes = (long)(progress * totalBytes);

                float timeSinceLastUpdate = currentTime - lastTime;
                if (timeSinceLastUpdate > 0)
                {
                    float instantSpeed = (downloadedBytes - lastDownloadedBytes) / 1024f / timeSinceLastUpdate;
                    // Exponential smoothing with factor 0.3: a previous 100 KB/s and a new sample
                    // of 200 KB/s give 0.3 × 200 + 0.7 × 100 = 130 KB/s; the first sample is taken
                    // as it is.
                    speedKBps = speedKBps == 0f ? instantSpeed :
                        smoothingFactor * instantSpeed + (1 - smoothingFactor) * speedKBps;
                }

                float remainingBytes = totalBytes - downloadedBytes;
                string timeText;
                if (speedKBps > 0.01f)
                {
                    // For example, 3 MiB left at 512 KB/s is 3072 / 512 = 6 seconds, shown as
                    // "00:06"; only minutes and seconds are printed, which is why longer waits get
                    // their own text.
                    float secondsLeft = remainingBytes / 1024f / speedKBps;
                    if (secondsLeft > 3600f)
                    {
                        timeText = "Over 1 hour";
                    }
                    else
                    {
                        TimeSpan timeLeft = TimeSpan.FromSeconds(Math.Min(secondsLeft, 3600f));
                        timeText = $"{timeLeft.Minutes:D2}:{timeLeft.Seconds:D2}";
                    }
                }
                else
                {
                    timeText = "Calculating...";
                }

                loadingImage.fillAmount = progress;
                loadingText.text =
                    $"Downloading Resources [{downloadedBytes / (1024f * 1024f):0.00}MB/{totalMb:0.00}MB]  " +
                    $"Speed {speedKBps:F1}KB/s  \nEstimated Time Remaining: {timeText} Progress: {progress * 100:F0}%";

                lastDownloadedBytes = downloadedBytes;
                lastTime = currentTime;
                yield return null;
            }
        }

        yield return StartCoroutine(LoadSceneWithSmoothProgress(sceneReference));
    }

    IEnumerator LoadSceneWithSmoothProgress(AssetReference sceneAsset)
    {


        if (_currentSceneHandle.HasValue)
        {
            // Unloads the previous Addressables scene first; the true argument releases its handle
            // once the unload completes.
            yield return Addressables.UnloadSceneAsync(_currentSceneHandle.Value, true);
            _currentSceneHandle = null;
        }

        AsyncOperationHandle<SceneInstance> sceneHandle = Addressables.LoadSceneAsync(
            sceneAsset,
            LoadSceneMode.Single, true
        );

        _currentSceneHandle = sceneHandle;

        float displayedProgress = 0f;
        while (!sceneHandle.IsDone)
        {
            float targetProgress = sceneHandle.PercentComplete;
            float elapsedTime = 0f;
            const float interpolateDuration = 0.5f;

            // Each pass eases the bar toward the progress sampled at its start over half a second,
            // and IsDone is checked again only after that window ends.
            while (elapsedTime < interpolateDuration)
            {
                elapsedTime += Time.deltaTime;
                displayedProgress = Mathf.Lerp(displayedProgress, targetProgress, elapsedTime / interpolateDuration);
                UpdateLoadingUI(displayedProgress);
                yield return null;
            }

            displayedProgress = targetProgress;
        }

        UpdateLoadingUI(1f);
        // Shows a full bar for half a second before hiding the loading UI.
        yield return new WaitForSeconds(0.5f);
        HideLoadingUI();
    }


    void ShowLoadingUI()
    {
        loadingUI.SetActive(true);
        loadingImage.fillAmount = 0;
        loadingText.text = "Preparing download...";
    }

    void HideLoadingUI()
    {
        loadingUI.SetActive(false);
    }

    void UpdateLoadingUI(float progress)
    {
        loadingImage.fillAmount = progress;
    }
    #endregion

    #region Windows

    void TerminateProcess()
    {
        Process currentProcess = Process.GetCurrentProcess();
        Process[] instances = Process.GetProcessesByName(currentProcess.ProcessName);
        foreach (Process instance in instances)
        {
            if (instance.Id != currentProcess.Id)
            {
                KillProcess(instance);
            }
        }
    }

    private static void KillProcess(Process process)
    {
        try
        {
            process.Kill();
            // Waits up to 5 seconds for the killed process to exit; errors such as a process that
            // already exited are swallowed.
            process.WaitForExit(5000);
        }
        catch { }
    }

    void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
        GC.Collect();
        // Only the primary instance kills the process; duplicates destroyed in Awake are skipped
        // because _instance points elsewhere.
        if (_instance == this) KillProcess(Process.GetCurrentProcess());
    }

    void OnApplicationQuit()
    {
        if (_currentSceneHandle.HasValue)
        {
            // Releases the loaded scene handle before the process is killed below.
            Addressables.Release(_currentSceneHandle.Value);
        }
        KillProcess(Process.GetCurrentProcess());
    }

    public void QuitApp()
    {
        UnityEngine.Debug.Log("terminating...");

        //When WellaLio3DViewer is not installed yet 
        Application.OpenURL(wellaLio3DViewerInstaller);

        OnApplicationQuit();
    }


    #endregion
}
