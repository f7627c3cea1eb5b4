/*
 * Loads Addressable scenes picked from menu buttons and shows their progress on a loading panel.
 * Start pairs buttons, scene references and chapter IDs by index; a click stores the chapter,
 * book, endpoint and saved auth token through UserPreferences, then starts the loading coroutine.
 * The coroutine unloads any scene this component loaded earlier, waits out lost connectivity, then
 * polls the load handle each frame, easing the fill image toward the real percentage and writing
 * size, speed and time estimates while a download runs. The latest handle is kept in
 * _currentSceneHandle so the next click can unload it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using System.Collections;
using UnityEngine.SceneManagement;
using TMPro;

namespace Script.MenuSceneLoad
{
    public class AddressableSceneManage : MonoBehaviour
    {
        public List<AssetReference> sceneList;      
        public List<Button> buttonList;             
        public List<int> chapterIds;                // List of chapter IDs corresponding to buttonList
        public int bookId;

        // UI Elements
        public GameObject loadingUI;
        public Image loadingImage;
        public TextMeshProUGUI loadingText;
        /// <summary>
        /// Saved as-is through UserPreferences.SaveApiEndPoint on every click; the chapter ID is
        /// saved separately by SaveChapterId.
        /// </summary>
        private string pdfApiEndpoint = "https://api.wellalio.com/chaptertopics/list/withindex/by/chapterId?chapterId";
        /// <summary>
        /// Nullable so that no scene loaded yet differs from holding a handle; set when a load
        /// starts and cleared after its scene is unloaded.
        /// </summary>
        private AsyncOperationHandle<SceneInstance>? _currentSceneHandle;
        private string SaveAuthToken;

        private void Start()
        {
            // Read once at start; an absent key yields an empty string, which is then passed on
            // unchanged with every click.
            SaveAuthToken = PlayerPrefs.GetString("SavedAuthToken", "");

            // All three lists are read by the same index, so on any count mismatch no button gets
            // a listener and nothing can be loaded from this menu.
            if (buttonList.Count != sceneList.Count || buttonList.Count != chapterIds.Count)
            {
                Debug.LogError("Mismatch between buttonList, sceneList, and chapterIds counts.");
                return;
            }

            for (var i = 0; i < buttonList.Count; i++)
            {
                // Copies the loop variable so each lambda keeps its own index instead of the
                // shared i. Example: buttonList[2] loads sceneList[2] and stores chapterIds[2].
                int index = i;
                buttonList[i].onClick.AddListener(() => LoadScene(index, chapterIds[index]));
            }
        }
        
        /// <summary>
        /// Preferences are written before the coroutine starts, so they are stored even when the
        /// load later fails or times out.
        /// </summary>
        private void LoadScene(int index, int chapterId)
        {
            // Save user info
            StoreUserPreferences(chapterId, SaveAuthToken, bookId);
            
            print(chapterId + " :chapterId");
            // Show loading UI
            ShowLoadingUI();

            // Load the scene asynchronously
            StartCoroutine(LoadSceneWithSmoothProgress(sceneList[index]));
        }
        
        /// <summary>
        /// Any exception from UserPreferences is logged and swallowed, so the scene load still goes
        /// ahead.
        /// </summary>
        private void StoreUserPreferences(int chapterId, string SaveAuthToken, int bookId)
        {
            try
            {
                UserPreferences.SaveApiEndPoint(pdfApiEndpoint);
                UserPreferences.SaveAuthToken(SaveAuthToken);
                UserPreferences.SaveChapterId(chapterId);
                UserPreferences.SaveBookId(bookId);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Error saving user preferences: {ex}");
            }
        }

        // Improved smoothing method
        private IEnumerator LoadSceneWithSmoothProgress(AssetReference sceneAsset)
        {
            // The yield waits for the previous scene's unload to finish before the new load is
            // even requested.
            if (_currentSceneHandle.HasValue)
            {
                yield return Addressables.UnloadSceneAsync(_currentSceneHandle.Value);
                _currentSceneHandle = null;
            }
            
            // displayedProgress is the eased value shown on screen; startTime feeds the speed
            // estimate and lastUpdateTime marks the last frame that had connectivity.
            float displayedProgress = 0f;
            bool connectionLostShown = false;
            float startTime = Time.time;
            float lastUpdateTime = startTime;

            // Show loading UI
            ShowLoadingUI();
            // Wait for internet connection to resume (if it was lost)
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // Checked once a second; the load handle is not created until reachability reports
                // something other than NotReachable.
                loadingText.text = "No Internet Connection.\nWaiting to reconnect...";
                yield return new WaitForSeconds(1f);
            }

            // Start loading the scene asynchronously
            var sceneHandle = Addressables.LoadSceneAsync(sceneAsset);
            // Stored before polling so a later click can unload this scene even while it is still
            // loading.
            _currentSceneHandle = sceneHandle;
            // The timeout fails the load only if it is still under 1% after 30 seconds; a load
            // that has started moving may run longer.
            const float loadTimeout = 30f;
            float loadStartTime = Time.time;
            bool sceneFailed = false;


            while (!sceneHandle.IsDone)
            {
                // Check for timeout
                if (Time.time - loadStartTime > loadTimeout && sceneHandle.PercentComplete < 0.01f)
                {
                    // Leads to the failure branch after the loop, which hides the panel without
                    // the completion message.
                    sceneFailed = true;
                    break;
                }
                // Check if internet connection is lost during load
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    // The lost-connection text is written once per outage; the loop then idles one
                    // frame at a time without touching progress or lastUpdateTime.
                    if (!connectionLostShown)
                    {
                        loadingText.text = "Internet Connection Lost\nAttempting to reconnect...";
                        connectionLostShown = true;
                    }
                    yield return null;
                    continue;
                }

                // If connection was just restored
                if (connectionLostShown)
                {
                    connectionLostShown = false;
                    loadingText.text = "Connection Restored\nResuming download...";
                    // lastUpdateTime froze during the outage, so this shifts startTime by the
                    // outage length and the speed estimate ignores the pause. Example: last update
                    // at 10 s, restored at 25 s, startTime moves 15 s later.
                    startTime += Time.time - lastUpdateTime; // Adjust start time to account for the pause
                }
                
                lastUpdateTime = Time.time;
                var status = sceneHandle.GetDownloadStatus();

                // Calculate progress with smoothing
                float actualProgress = sceneHandle.PercentComplete;
                // Each frame closes deltaTime*3 of the gap, about 5% at 60 fps, so the bar trails
                // the real value smoothly instead of jumping.
                displayedProgress = Mathf.Lerp(displayedProgress, actualProgress, Time.deltaTime * 3f);
                loadingImage.fillAmount = displayedProgress;

                // Update UI with download details
                if (status.TotalBytes > 0)
                {
                    // When nothing needs downloading, TotalBytes is 0 and the plain percentage
                    // line is shown instead of size and speed.
                    UpdateDownloadProgressText(status, startTime, displayedProgress);
                }
                else
                {
                    loadingText.text = $"Loading Scene: {displayedProgress * 100:F0}%";
                }

                yield return null;
            }
            
            // Scene finished loading or failed
            if (sceneFailed || sceneHandle.Status == AsyncOperationStatus.Failed)
            {
                // Covers both the timeout and a failed handle; the panel is simply hidden and no
                // message is left on screen.
                HideLoadingUI();
                yield break;
            }

            // Final update - ensure we show 100%
            loadingImage.fillAmount = 1f;
            loadingText.text = "Loading Complete!";
            
            // Small delay to show completion
            yield return new WaitForSeconds(0.5f);
            
            HideLoadingUI(); // Hide loading UI once complete
        }

        // Improved progress text calculation
        private void UpdateDownloadProgressText(DownloadStatus status, float startTime, float displayedProgress)
        {
            // Convert bytes to MB for display
            double downloadedMB = status.DownloadedBytes / (1024.0 * 1024.0);
            // Divides by 1024*1024, so 5,242,880 bytes shows as 5.0MB.
            double totalMB = status.TotalBytes / (1024.0 * 1024.0);

            // Calculate download speed
            float elapsedTime = Time.time - startTime;
            // Average MB per second since startTime, held at 0 for the first 0.1 s to avoid
            // dividing by a tiny interval. Example: 3 MB after 6 s is 0.5 MB/s, shown as
            // 512.0KB/s.
            float downloadSpeed = elapsedTime > 0.1f ? (float)(downloadedMB / elapsedTime) : 0;

            // Calculate estimated time remaining
            double remainingMB = totalMB - downloadedMB;
            // Remaining MB divided by speed; at or below 0.01 MB/s it stays 0 and the text shows
            // --:--. Example: 7 MB left at 0.5 MB/s is 14 s, formatted as 00:14.
            float estimatedTimeSeconds = downloadSpeed > 0.01f ? (float)(remainingMB / downloadSpeed) : 0;

            // Format estimated time as minutes:seconds
            string estimatedTimeText = estimatedTimeSeconds > 0 
                ? $"{(int)estimatedTimeSeconds / 60:D2}:{(int)estimatedTimeSeconds % 60:D2}" 
                : "--:--";

            // Update UI with download progress information
            loadingText.text = 
                $"Downloading: {downloadedMB:F1}MB / {totalMB:F1}MB  " +
                $"Speed: {downloadSpeed * 1024:F1}KB/s\n" +
                $"Estimated: {estimatedTimeText} " +
                $"Progress: {displayedProgress * 100:F0}%";
        }
        
        // Method to show loading UI
        private void ShowLoadingUI()
        {
            // Resets fill and text on every call, so a reused panel never starts with the previous
            // load's values; called on the click and again at the top of the coroutine.
            loadingUI.SetActive(true);
            loadingImage.fillAmount = 0;
            loadingText.text = "Loading... 0%";
        }
        
        // Method to hide loading UI
        private void HideLoadingUI()
        {
            loadingUI.SetActive(false);
        }

        // This method is no longer used but kept for reference
        private void UpdateLoadingUI(float progress)
        {
            loadingImage.fillAmount = progress;                      
            loadingText.text = $"Loading... {progress * 100:F0}%";   
        }
    }
}
