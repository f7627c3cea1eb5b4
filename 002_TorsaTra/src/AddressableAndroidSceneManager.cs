/*
 * Turns the chapter cards of the currently displayed book into buttons that download and open that
 * chapter's Addressables scene, with a loading overlay showing progress. The book comes from a
 * MenuSceneChapterInfoHolder found lazily in the scene, and chapter IDs and scene references are
 * read by list index from its SubjectData. Awake keeps one persistent instance, Start initializes
 * Addressables, and clicks are ignored until that succeeds and while a load is running. A load
 * saves user preferences, then tries the sequence unload, download dependencies and load scene up
 * to maxRetries times. The new scene's handle moves from pending to current only after a
 * successful load, so a failed attempt releases it and the next load unloads the committed one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AddressableAndroidSceneManager : MonoBehaviour
{
    /// <summary>
    /// Replaced by InitializeChapterButtons and walked by SetButtonsInteractable; both use it
    /// without a null check, so it must be assigned.
    /// </summary>
    public List<Button> buttonList;

    [Header("Chapter data")]
    [Tooltip("Resolves which book is shown (MenuSceneChapterInfoHolder.SubjectData). Left unassigned here, this is resolved automatically via FindAnyObjectByType.")]
    [SerializeField] private MenuSceneChapterInfoHolder infoHolder;

    public GameObject loadingUI;
    public Image loadingImage;
    public TextMeshProUGUI loadingText;

    /// <summary>
    /// Caches the holder once found; while none exists, the search repeats on every access and
    /// returns null, which makes SubjectData null and every chapter query empty.
    /// </summary>
    private MenuSceneChapterInfoHolder InfoHolder
    {
        get
        {
            if (infoHolder == null)
            {
                infoHolder = FindAnyObjectByType<MenuSceneChapterInfoHolder>();
            }
            return infoHolder;
        }
    }

    /// <summary>The book currently displayed.</summary>
    private SubjectMenuDataContainerSO SubjectData =>
        InfoHolder != null ? InfoHolder.SubjectData : null;

    /// <summary>
    /// Yields 0 when no book is shown.
    /// </summary>
    public int EffectiveBookId => SubjectData != null ? (int)SubjectData.subjectId : 0;

    internal List<int> EffectiveChapterIds()
    {
        var subject = SubjectData;
        if (subject == null || subject.chapters == null) return new List<int>();
        // Null chapter entries map to 0 instead of being dropped, so positions in this list stay
        // aligned with chapter indexes and button indexes.
        return subject.chapters.Select(c => c != null ? (int)c.chapterId : 0).ToList();
    }

    internal AssetReference EffectiveSceneReference(int index)
    {
        var subject = SubjectData;
        // Out-of-range indexes and missing data return null rather than throwing; callers treat
        // null as an invalid reference.
        if (subject == null || subject.chapters == null || index < 0 || index >= subject.chapters.Count) return null;
        return subject.chapters[index]?.sceneReference;
    }

    internal int EffectiveSceneCount
    {
        get
        {
            var subject = SubjectData;
            return subject != null && subject.chapters != null ? subject.chapters.Count : 0;
        }
    }

    /// <summary>
    /// Binds each card to the chapter at the same position. The card list may be shorter than the
    /// chapter list but not longer: with 5 chapters, 3 cards bind chapters 0 to 2, while 6 cards
    /// are rejected before buttonList is touched.
    /// </summary>
    public void InitializeChapterButtons(List<Button> chapterCardList)
    {
        if (chapterCardList == null)
        {
            Debug.LogError("[Addressables] Chapter button list is null.");
            return;
        }

        var chapterIds = EffectiveChapterIds();

        if (chapterCardList.Count > EffectiveSceneCount || chapterCardList.Count > chapterIds.Count)
        {
            Debug.LogError("[Addressables] Mismatch between buttons, scenes and chapter IDs.");
            return;
        }

        buttonList.Clear();
        buttonList.AddRange(chapterCardList);

        for (int i = 0; i < buttonList.Count; i++)
        {
            // Copies the loop values so each listener captures its own index and ID rather than
            // the shared loop counter.
            int index = i;
            int chapterId = chapterIds[i];
            Button btn = buttonList[i];

            if (btn == null) continue;

            // Clearing first means calling this again for another book replaces the handler
            // instead of stacking a second load on each click.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() =>
            {
                OnChapterClicked(index, chapterId);
            });
        }
    }

    #region Unity Lifecycle

    private void Awake()
    {
        // A later copy destroys its own GameObject, so only the first instance survives scene
        // changes and owns the Addressables handles.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Root token for all async work; each load token is linked to it, so OnDestroy cancels
        // whatever is running.
        _destroyCts = new CancellationTokenSource();
    }

    private void Start()
    {
        SafeRun(InitializeAsync(_destroyCts.Token));
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        // Cancels and disposes the current load's linked source before the root source it depends
        // on.
        CancelActiveLoad();

        if (_destroyCts != null)
        {
            _destroyCts.Cancel();
            _destroyCts.Dispose();
            _destroyCts = null;
        }

        // The initialization handle is not auto-released, so it stays valid for the object's
        // lifetime and is released only here.
        if (_initializeHandle.IsValid())
        {
            Addressables.Release(_initializeHandle);
        }
    }

    #endregion

    #region Static Instance

    private static AddressableAndroidSceneManager Instance { get; set; }

    #endregion

    #region Read-only State

    public bool IsReady => _initialized;

    #endregion

    #region Progress Tracking (Smoothed)

    private float _visualProgress;
    private float _lastUiRefreshTime;

    private void ResetProgressVisual()
    {
        _visualProgress = 0f;
        // -999 makes the first ShouldRefreshUi call pass at once, because unscaledTime minus -999
        // exceeds any normal refresh interval.
        _lastUiRefreshTime = -999f;
    }

    /// <summary>
    /// Throttles text updates to one per uiRefreshInterval of real time, e.g. with 0.12 s at most
    /// about eight per second; returning true also starts the next interval.
    /// </summary>
    private bool ShouldRefreshUi()
    {
        if (Time.unscaledTime - _lastUiRefreshTime < uiRefreshInterval)
            return false;

        _lastUiRefreshTime = Time.unscaledTime;
        return true;
    }

    /// <summary>
    /// Moves the bar at most progressMoveSpeed per real second toward target, in either direction;
    /// with 0.9 and a 0.016 s frame that is about 0.014 per frame, so jumps in reported progress
    /// show as a glide.
    /// </summary>
    private void UpdateSmoothProgress(float target)
    {
        _visualProgress = Mathf.MoveTowards(
            _visualProgress,
            target,
            progressMoveSpeed * Time.unscaledDeltaTime
        );
    }

    /// <summary>
    /// Unlike UpdateSmoothProgress, this jumps straight to the clamped target and redraws
    /// immediately.
    /// </summary>
    private void UpdateVisualProgress(float target, string message)
    {
        _visualProgress = Mathf.Clamp01(target);
        UpdateProgress(_visualProgress, message);
    }

    #endregion

    #region Input

    private void OnChapterClicked(int index, int chapterId)
    {
        // Buttons are disabled during a load; this guard also covers clicks before initialization
        // has succeeded.
        if (_isLoading || !_initialized)
            return;

        // Ignore "clicks" that are really drag-scrolls (see PointerTravelGuard).
        if (PointerTravelGuard.ShouldIgnoreClick())
            return;

        SafeRun(LoadChapterAsync(index, chapterId));
    }

    /// <summary>
    /// Awaiting here observes the task's exceptions: cancellation counts as normal and anything
    /// else is logged instead of being lost.
    /// </summary>
    private static async void SafeRun(Task task)
    {
        try
        {
            await task;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>Fires with the chapter index once its scene assets are fully downloaded.</summary>
    public event Action<int> OnChapterDownloaded;

    /// <summary>True when none of the chapter scene's dependency bundles still need downloading.</summary>
    public async Task<bool> IsChapterDownloadedAsync(int index)
    {
        if (index < 0 || index >= EffectiveSceneCount) return false;

        var sceneReference = EffectiveSceneReference(index);
        if (sceneReference == null || !sceneReference.RuntimeKeyIsValid()) return false;

        AsyncOperationHandle<long> sizeHandle = Addressables.GetDownloadSizeAsync(sceneReference);
        await sizeHandle.Task;

        // A failed size query counts as not downloaded, so errors give false rather than throwing.
        bool downloaded = sizeHandle.Status == AsyncOperationStatus.Succeeded && sizeHandle.Result <= 0L;

        if (sizeHandle.IsValid())
            Addressables.Release(sizeHandle);

        return downloaded;
    }

    #endregion

    #region Initialization

    private async Task InitializeAsync(CancellationToken token)
    {
        if (_initialized)
            return;

        // false keeps the handle from auto-releasing, so it stays valid until OnDestroy releases
        // it.
        _initializeHandle = Addressables.InitializeAsync(false);

        try
        {
            ShowLoadingUI("Initializing...", 0f);
            await _initializeHandle.Task;

            // Checked after the await because the Addressables task does not observe the token;
            // cancellation here leaves _initialized false.
            token.ThrowIfCancellationRequested();

            if (_initializeHandle.Status != AsyncOperationStatus.Succeeded)
            {
                throw new Exception("Addressables initialization failed.");
            }

            _initialized = true;
            HideLoadingUI();
        }
        catch (OperationCanceledException)
        {
            // app quitting / object destroyed
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            // After a failure _initialized stays false, so every chapter click is ignored and the
            // overlay stays visible with this message.
            UpdateLoadingMessage("Initialization failed. Please restart the app.");
        }
    }

    #endregion

    #region Load Chapter

    private async Task LoadChapterAsync(int index, int chapterId)
    {
        if (index < 0 || index >= EffectiveSceneCount)
        {
            Debug.LogError($"[Addressables] Invalid scene index: {index}");
            return;
        }

        AssetReference sceneReference = EffectiveSceneReference(index);
        if (sceneReference == null || !sceneReference.RuntimeKeyIsValid())
        {
            Debug.LogError("[Addressables] Invalid Scene Reference.");
            return;
        }

        // Any earlier load is cancelled first; linking the new source to _destroyCts means
        // destroying the manager also cancels this load.
        CancelActiveLoad();
        _loadCts = CancellationTokenSource.CreateLinkedTokenSource(_destroyCts.Token);
        CancellationToken token = _loadCts.Token;

        _isLoading = true;
        SetButtonsInteractable(false);
        ResetProgressVisual();

        try
        {
            // Reads the stored auth token on each load and saves it with the chapter and book IDs;
            // StoreUserPreferences logs its own errors, so a save failure does not stop the load.
            _savedAuthToken = PlayerPrefs.GetString("SavedAuthToken", string.Empty);
            StoreUserPreferences(chapterId, _savedAuthToken, EffectiveBookId);

            await LoadSceneWithRetryAsync(sceneReference, maxRetries, token, index);
            await CompleteAndExitAsync(token);
        }
        catch (OperationCanceledException)
        {
            // Releases any scene handle that was never committed and hides the overlay without
            // showing a failure message.
            ReleasePendingScene();
            HideLoadingUI();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            ReleasePendingScene();
            // token may already be cancelled here; FailAndExitAsync catches that around its delay
            // so the overlay still hides.
            await FailAndExitAsync(ex.Message, token);
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the buttons are always
            // re-enabled.
            _isLoading = false;
            SetButtonsInteractable(true);
        }
    }

    /// <summary>
    /// Ordinary errors are retried until retries attempts have run, waiting retryDelaySeconds
    /// between them; with 3, the third failure rethrows that attempt's exception. Cancellation and
    /// NonRetryableLoadException end the loop at once. With retries of 0 or less the loop never
    /// runs and a generic exception is thrown.
    /// </summary>
    private async Task LoadSceneWithRetryAsync(
        AssetReference sceneReference,
        int retries,
        CancellationToken token, int chapterIndex)
    {
        Exception lastException = null;

        for (int attempt = 1; attempt <= retries; attempt++)
        {
            token.ThrowIfCancellationRequested();

            try
            {
                ShowLoadingUI(
                    attempt == 1 ? "Preparing..." : $"Retrying... ({attempt}/{retries})",
                    _visualProgress
                );

                await UnloadCurrentSceneIfAnyAsync(token);
                await DownloadDependenciesIfNeededAsync(sceneReference, token);
                // Raised on every attempt that passes the download step, including when nothing
                // needed downloading.
                OnChapterDownloaded?.Invoke(chapterIndex);

                await LoadSceneAsync(sceneReference, token);

                // Reached only after LoadSceneAsync succeeded, so only a fully loaded scene
                // becomes the one unloaded next time.
                CommitPendingScene();

                return;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (NonRetryableLoadException ex)
            {
                ReleasePendingScene();
                // Rethrows the wrapped error so the caller shows its own message, e.g. "No
                // internet connection."
                throw ex.InnerException ?? ex;
            }
            catch (Exception ex)
            {
                lastException = ex;
                // Releases the failed load's handle so the next attempt starts with no pending
                // scene.
                ReleasePendingScene();

                Debug.LogWarning($"[Addressables] Attempt {attempt}/{retries} failed: {ex.Message}");

                if (attempt < retries)
                {
                    UpdateLoadingMessage($"Retry {attempt}/{retries}...");
                    await SafeDelaySeconds(retryDelaySeconds, token);
                }
            }
        }

        throw lastException ?? new Exception("Scene load failed.");
    }

    /// <summary>
    /// Unload errors are only logged, so a failed unload does not block loading the next scene;
    /// cancellation still propagates.
    /// </summary>
    private async Task UnloadCurrentSceneIfAnyAsync(CancellationToken token)
    {
        if (!_currentSceneHandle.IsValid())
            return;

        try
        {
            await Addressables.UnloadSceneAsync(_currentSceneHandle, true).Task;
            
            // Cleared only after a successful unload, so a later call will not unload the same
            // scene twice.
            _currentSceneHandle = default; // IMPORTANT

            

            // Waits for Unity to free assets that the unloaded scene left unreferenced, yielding
            // between checks.
            var unloadOp = Resources.UnloadUnusedAssets();
            while (!unloadOp.isDone)
            {
                await Task.Yield();
            }

            await Task.Delay(50, token);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[Addressables] Unload error: " + ex.Message);
        }
    }

    private async Task DownloadDependenciesIfNeededAsync(AssetReference sceneReference, CancellationToken token)
    {
        AsyncOperationHandle<long> sizeHandle = default;
        AsyncOperationHandle downloadHandle = default;

        try
        {
            sizeHandle = Addressables.GetDownloadSizeAsync(sceneReference);
            await sizeHandle.Task;

            token.ThrowIfCancellationRequested();

            if (sizeHandle.Status != AsyncOperationStatus.Succeeded)
            {
                throw new Exception("Could not check download size.");
            }

            // A size of zero or less means everything is already cached, so no network is needed
            // and progress jumps to 0.2.
            if (sizeHandle.Result <= 0)
            {
                UpdateVisualProgress(0.2f, "Preparing local assets...");
                return;
            }

            // A connection is waited for only when there are bytes to download.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                await WaitForInternetAsync(token);
            }

            float downloadStartTime = Time.unscaledTime;
            long lastBytes = -1;
            float lastProgressTime = downloadStartTime;

            // Not auto-released, so Status can still be read after IsDone; the finally block
            // releases it.
            downloadHandle = Addressables.DownloadDependenciesAsync(sceneReference, autoReleaseHandle: false);

            while (!downloadHandle.IsDone)
            {
                token.ThrowIfCancellationRequested();

                DownloadStatus status = downloadHandle.GetDownloadStatus();

                // The stall timer resets whenever the byte count changes, so only a download that
                // gets no new bytes for downloadStallTimeoutSeconds (45 s by default) fails and
                // goes to the retry loop.
                if (status.DownloadedBytes != lastBytes)
                {
                    lastBytes = status.DownloadedBytes;
                    lastProgressTime = Time.unscaledTime;
                }
                else if (Time.unscaledTime - lastProgressTime > downloadStallTimeoutSeconds)
                {
                    throw new Exception("Dependency download stalled.");
                }

                // Downloading fills the first 80% of the bar, e.g. 50% downloaded targets 0.4;
                // loading the scene covers 0.8 to 1.
                UpdateSmoothProgress(Mathf.Clamp01(status.Percent * 0.8f));

                if (ShouldRefreshUi())
                {
                    UpdateDownloadStats(status, downloadStartTime, _visualProgress);
                }

                await Task.Yield();
            }

            if (downloadHandle.Status != AsyncOperationStatus.Succeeded)
            {
                throw new Exception("Dependency download failed.");
            }
        }
        finally
        {
            if (sizeHandle.IsValid())
            {
                Addressables.Release(sizeHandle);
            }

            if (downloadHandle.IsValid())
            {
                Addressables.Release(downloadHandle);
            }
        }
    }

    /// <summary>
    /// Rechecks reachability about once a second; once internetWaitTimeoutSeconds has passed it
    /// throws NonRetryableLoadException, so the whole load fails without retrying.
    /// </summary>
    private async Task WaitForInternetAsync(CancellationToken token)
    {
        float startTime = Time.unscaledTime;

        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            token.ThrowIfCancellationRequested();

            if (Time.unscaledTime - startTime > internetWaitTimeoutSeconds)
            {
                throw new NonRetryableLoadException(new Exception("No internet connection."));
            }

            UpdateLoadingMessage("Waiting for internet...");
            await SafeDelaySeconds(1f, token);
        }
    }

    private async Task LoadSceneAsync(AssetReference sceneReference, CancellationToken token)
    {
        // The bar starts at no less than 0.8, the point where downloading ends.
        ShowLoadingUI("Loading scene...", Mathf.Max(_visualProgress, 0.8f));

        AsyncOperationHandle<SceneInstance> sceneHandle = Addressables.LoadSceneAsync(
            sceneReference,
            LoadSceneMode.Single,
            activateOnLoad: true
        );

        // Recorded as pending before the wait, so a cancellation or failure mid-load can release
        // it through ReleasePendingScene.
        _pendingSceneHandle = sceneHandle;
        _hasPendingScene = true;

        bool enteredFinalize = false;

        while (!sceneHandle.IsDone)
        {
            token.ThrowIfCancellationRequested();

            if (sceneHandle.IsValid())
            {
                float raw = Mathf.Clamp01(sceneHandle.PercentComplete);

                // The first frame at or above 0.9 takes a single smoothing step toward 0.97; after
                // that only the message refreshes until the load is done.
                if (raw >= 0.9f)
                {
                    if (!enteredFinalize)
                    {
                        enteredFinalize = true;
                        UpdateSmoothProgress(0.97f);
                    }

                    if (ShouldRefreshUi())
                        UpdateLoadingMessage("Finalizing, almost done...");
                }
                else
                {
                    // Below 0.9 the raw value maps into 0.8 to 0.953, e.g. raw 0.5 targets 0.8 +
                    // 0.085 = 0.885.
                    UpdateSmoothProgress(0.8f + raw * 0.17f);

                    if (ShouldRefreshUi())
                    {
                        UpdateProgress(_visualProgress, "Loading scene...");
                    }
                }
            }

            await Task.Yield();
        }

        // IsDone alone does not mean success, so Status is checked before the scene counts as
        // loaded.
        if (!sceneHandle.IsValid() || sceneHandle.Status != AsyncOperationStatus.Succeeded)
        {
            throw new Exception("Scene load failed or handle became invalid.");
        }

        _visualProgress = 1f;
        UpdateProgress(_visualProgress, "Scene ready");
    }


    private void CommitPendingScene()
    {
        if (!_hasPendingScene)
            return;

        // The pending fields are cleared next, so ReleasePendingScene cannot release the scene now
        // held as current.
        _currentSceneHandle = _pendingSceneHandle; // transfer ownership
        _hasPendingScene = false;
        _pendingSceneHandle = default; // IMPORTANT
    }

    private void ReleasePendingScene()
    {
        if (!_hasPendingScene)
            return;

        if (_pendingSceneHandle.IsValid())
        {
            try
            {
                Addressables.Release(_pendingSceneHandle);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Addressables] Release pending failed: " + ex.Message);
            }
        }

        _hasPendingScene = false;
        _pendingSceneHandle = default; // IMPORTANT
    }

    #endregion

    #region UI

    private void ShowLoadingUI(string message, float progress)
    {
        // Each UI reference may be unassigned and is skipped when null.
        if (loadingUI != null && !loadingUI.activeSelf)
        {
            loadingUI.SetActive(true);
        }

        if (loadingImage != null)
        {
            loadingImage.fillAmount = Mathf.Clamp01(progress);
        }

        if (loadingText != null)
        {
            loadingText.text = message;
        }
    }

    private void HideLoadingUI()
    {
        if (loadingUI != null)
        {
            loadingUI.SetActive(false);
        }
    }

    private void UpdateProgress(float progress, string prefix)
    {
        if (loadingImage != null)
        {
            loadingImage.fillAmount = Mathf.Clamp01(progress);
        }

        if (loadingText != null)
        {
            loadingText.text = $"{prefix} {Mathf.Clamp01(progress) * 100f:F0}%";
        }
    }

    private void UpdateLoadingMessage(string message)
    {
        if (loadingText != null)
        {
            loadingText.text = message;
        }
    }
    
    /// <summary>
    /// Speed is the average since the download started. For example, 30 of 100 MB after 10 s gives
    /// 3.0 MB/s and 70 / 3 ≈ 23 s left, shown as 00:23. Below 1 MB/s the speed is shown in KB/s,
    /// and at 0.01 MB/s or less the time left shows 00:00.
    /// </summary>
    private void UpdateDownloadStats(DownloadStatus status, float startTime, float visualProgress)
    {
        if (loadingImage != null)
        {
            loadingImage.fillAmount = Mathf.Clamp01(visualProgress);
        }

        if (loadingText == null) return;

        // Divides by 1024 × 1024 to turn bytes into megabytes.
        float downloadedMB = status.DownloadedBytes / 1048576f;
        float totalMB      = status.TotalBytes     / 1048576f;
        // Elapsed time is floored at 0.01 s, so the speed never divides by zero.
        float elapsed      = Mathf.Max(0.01f, Time.unscaledTime - startTime);
        float speedMBps    = downloadedMB / elapsed;
        float remainingMB  = Mathf.Max(0f, totalMB - downloadedMB);
        float etaSecond    = speedMBps > 0.01f ? (remainingMB / speedMBps) : 0f;

        string speedText = (speedMBps >= 1f)
            ? $"{speedMBps:F1} MB/s"
            : $"{(speedMBps * 1024f):F1} KB/s";

        int  eta       = (int)etaSecond;
        string remainingTime = etaSecond > 0 ? $"{eta / 60:D2}:{eta % 60:D2}" : "00:00";

        loadingText.text =
            $"Downloading: {downloadedMB:F2} / {totalMB:F2} MB\n" +
            $"Speed: {speedText}   Left: {remainingTime}\n" +
            $"Progress: {Mathf.Clamp01(visualProgress) * 100f:F0}%";
    }

    #endregion

    #region Complete / Fail

    /// <summary>
    /// Keeps the completed state on screen for successMessageDelaySeconds before hiding; a
    /// cancellation during the delay propagates, and the caller then hides the overlay.
    /// </summary>
    private async Task CompleteAndExitAsync(CancellationToken token)
    {
        UpdateProgress(1f, "Loading complete");

        await SafeDelaySeconds(successMessageDelaySeconds, token);

        HideLoadingUI();
    }

    private async Task FailAndExitAsync(string message, CancellationToken token)
    {
        Debug.LogError(message);
        UpdateLoadingMessage(message);

        // The failure message stays visible for failureMessageDelaySeconds only when
        // restorePortraitOnFailure is set; otherwise the overlay hides at once.
        if (restorePortraitOnFailure)
        {
            try
            {
                await SafeDelaySeconds(failureMessageDelaySeconds, token);
            }
            catch (OperationCanceledException)
            {
            }
        }

        HideLoadingUI();
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Cancelling makes the running load's handlers release its pending scene and re-enable the
    /// buttons.
    /// </summary>
    public void CancelActiveLoad()
    {
        if (_loadCts == null)
            return;

        _loadCts.Cancel();
        _loadCts.Dispose();
        _loadCts = null;
    }

    private void SetButtonsInteractable(bool interactable)
    {
        for (int i = 0; i < buttonList.Count; i++)
        {
            if (buttonList[i] != null)
            {
                buttonList[i].interactable = interactable;
            }
        }
    }

    private void StoreUserPreferences(int chapterId, string authToken, int selectedBookId)
    {
        try
        {
            UserPreferences.SaveApiEndPoint(pdfApiEndpoint);
            UserPreferences.SaveAuthToken(authToken);
            UserPreferences.SaveChapterId(chapterId);
            UserPreferences.SaveBookId(selectedBookId);
        }
        catch (Exception ex)
        {
            Debug.LogError("[Addressables] Preference save error: " + ex.Message);
        }
    }

    private static async Task SafeDelaySeconds(float seconds, CancellationToken token)
    {
        // Rounds to whole milliseconds with a minimum of 1, e.g. 0.8 s becomes 800 ms and 0 s
        // becomes 1 ms.
        int ms = Mathf.Max(1, Mathf.RoundToInt(seconds * 1000f));
        await Task.Delay(ms, token);
    }
    
    /// <summary>
    /// Marks errors the retry loop must not retry; it copies the inner exception's message, and the
    /// loop rethrows the inner exception.
    /// </summary>
    private sealed class NonRetryableLoadException : Exception
    {
        public NonRetryableLoadException(Exception inner) : base(inner.Message, inner) { }
    }

    #endregion

    [Header("Desktop handoff")]
    [SerializeField] private string wellaLio3DViewerScene = "WellaLio3DViewer";
    private string pdfApiEndpoint = "https://api.learning-portal.example/chaptertopics/list/withindex/by/chapterId?chapterId";

    [Header("Behavior")]
    [SerializeField] private bool forceLandscapeOnLoad = true;
    [SerializeField] private bool restorePortraitOnFailure = true;
    /// <summary>
    /// Counts total attempts, not extra retries: 3 means at most three tries.
    /// </summary>
    [SerializeField] private int maxRetries = 3;
    [SerializeField] private float internetWaitTimeoutSeconds = 20f;
    [Tooltip("A chapter download that receives no new bytes for this long is failed so the normal retry kicks in (e.g. the connection died while the app was backgrounded). Slow but moving downloads are never cut.")]
    [SerializeField] private float downloadStallTimeoutSeconds = 45f;
    [SerializeField] private float retryDelaySeconds = 0.8f;
    [SerializeField] private float successMessageDelaySeconds = 0.35f;
    [SerializeField] private float failureMessageDelaySeconds = 1.25f;

    [Header("UI Smoothing")]
    [SerializeField] private float progressMoveSpeed = 0.9f;
    [SerializeField] private float uiRefreshInterval = 0.12f;

    private bool _isLoading;
    private AsyncOperationHandle _initializeHandle;
    private AsyncOperationHandle<SceneInstance> _currentSceneHandle;
    /// <summary>
    /// Handle of a scene that is loading but not yet committed; _hasPendingScene says whether it
    /// still needs releasing.
    /// </summary>
    private AsyncOperationHandle<SceneInstance> _pendingSceneHandle;
    private bool _hasPendingScene;
    private CancellationTokenSource _destroyCts;
    private CancellationTokenSource _loadCts;
    private bool _initialized;
    private string _savedAuthToken = string.Empty;
}
