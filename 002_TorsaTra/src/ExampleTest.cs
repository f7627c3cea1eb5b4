/*
 * Each button starts a coroutine that downloads and loads its Addressables scene while a fill bar
 * and text show progress. The coroutine first unloads the scene from the previous click, using the
 * handle it stored. It then downloads the scene's dependencies, loads the scene as the only open
 * scene, and downloads extra chunks in batches of limited size. Progress goes through a smoothing
 * helper. Scene loading fills the bar's first half and chunk batches fill the second half.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class ExampleTest : MonoBehaviour
{
    public List<AssetReference> sceneList;
    public List<Button> buttonList;
    public GameObject loadingUI;
    public Image loadingImage;
    public TextMeshProUGUI loadingText;
    public int maxConcurrentDownloads = 3;

    /// <summary>
    /// Nullable so that "nothing loaded yet" differs from a stored handle; the next load reads it
    /// to unload the current scene.
    /// </summary>
    private AsyncOperationHandle<SceneInstance>? _currentSceneHandle;
    private float lastUpdateTime;

    private void Start()
    {
        for (int i = 0; i < buttonList.Count; i++)
        {
            // Each lambda captures its own copy of the index. Capturing i would give every button
            // the final value, buttonList.Count. sceneList needs an entry for each button index.
            int index = i;
            buttonList[i].onClick.AddListener(() => StartCoroutine(LoadSceneChunks(sceneList[index])));
        }
    }

    private IEnumerator LoadSceneChunks(AssetReference sceneAsset)
    {
        ShowLoadingUI();
        lastUpdateTime = Time.time; // Initialize last update time

        // Unload previous scene if loaded
        if (_currentSceneHandle.HasValue)
        {
            yield return Addressables.UnloadSceneAsync(_currentSceneHandle.Value);
            _currentSceneHandle = null;
        }

        // Async download first-layer chunk (core scene)
        AsyncOperationHandle coreHandle = Addressables.DownloadDependenciesAsync(sceneAsset, false);
        while (!coreHandle.IsDone)
        {
            UpdateProgress(coreHandle.PercentComplete);
            yield return null;
        }

        // The status is read before Release, because the handle is no longer valid after it is
        // released.
        AsyncOperationStatus coreStatus = coreHandle.Status;
        Addressables.Release(coreHandle);
        if (coreStatus != AsyncOperationStatus.Succeeded)
        {
            loadingText.text = "Core scene download failed!";
            yield break;
        }

        // Async load first-layer core scene
        AsyncOperationHandle<SceneInstance> sceneHandle = Addressables.LoadSceneAsync(sceneAsset, LoadSceneMode.Single, true);
        _currentSceneHandle = sceneHandle;
        while (!sceneHandle.IsDone)
        {
            // Scene loading is scaled into the bar's first half: 60% loaded gives a target of 0.3.
            UpdateProgress(sceneHandle.PercentComplete * 0.5f);
            yield return null;
        }

        // Async download and load remaining chunks (batched processing)
        List<AssetReference> chunkAssets = GetSceneChunks(sceneAsset);
        // With 7 chunks and a limit of 3, the batches are 3, 3 and Min(3, 7-6) = 1.
        for (int i = 0; i < chunkAssets.Count; i += maxConcurrentDownloads)
        {
            int batchSize = Mathf.Min(maxConcurrentDownloads, chunkAssets.Count - i);
            List<AsyncOperationHandle> batchHandles = new List<AsyncOperationHandle>();

            // Start batched downloads
            for (int j = 0; j < batchSize; j++)
            {
                // Passing true lets Addressables release each chunk handle itself, while the core
                // download handle is released by hand.
                AsyncOperationHandle chunkHandle = Addressables.DownloadDependenciesAsync(chunkAssets[i + j], true);
                batchHandles.Add(chunkHandle);
            }

            // Wait for entire batch to finish
            bool allDone = false;
            while (!allDone)
            {
                float batchProgress = 0f;
                // allDone starts true and any unfinished handle clears it. The batch average maps
                // into 0.5–1, so handles at 0.4 and 0.8 give 0.5 + 0.6 × 0.5 = 0.8.
                allDone = true;
                foreach (var handle in batchHandles)
                {
                    batchProgress += handle.PercentComplete;
                    if (!handle.IsDone) allDone = false;
                }
                UpdateProgress(0.5f + (batchProgress / batchHandles.Count) * 0.5f);
                yield return null;
            }

            // Verify batch downloads
            foreach (var handle in batchHandles)
            {
                // The first failed handle ends the coroutine and leaves the loading UI showing its
                // error.
                if (handle.Status != AsyncOperationStatus.Succeeded)
                {
                    loadingText.text = "Chunk download failed!";
                    yield break;
                }
            }
        }
        
        // Finally, 100% and hide UI
        loadingImage.fillAmount = 1f;
        loadingText.text = "Scene fully loaded!";
        yield return new WaitForSeconds(0.5f);

        HideLoadingUI();
    }

    // Scene chunk retrieval (no extra chunks configured)
    private List<AssetReference> GetSceneChunks(AssetReference sceneAsset)
    {
        return new List<AssetReference>();
    }

    // Smooth progress update
    private void UpdateProgress(float progress)
    {
        // Each call moves the bar by the fraction deltaTime × 3 of the remaining gap. At fill 0.2,
        // target 1 and deltaTime 0.016, that gives 0.2 + 0.8 × 0.048 ≈ 0.238. The text shows the
        // smoothed value, not the raw progress.
        float smoothedProgress = Mathf.Lerp(loadingImage.fillAmount, progress, Time.deltaTime *3f);
        loadingImage.fillAmount = smoothedProgress;
        loadingText.text = $"Progress: {smoothedProgress * 100:F0}%";
    }

    // UI Control
    private void ShowLoadingUI()
    {
        loadingUI.SetActive(true);
        // The bar resets to empty, so smoothing starts from 0 on every load.
        loadingImage.fillAmount = 0f;
        loadingText.text = "Initializing...";
    }

    private void HideLoadingUI()
    {
        loadingUI.SetActive(false);
    }
}
