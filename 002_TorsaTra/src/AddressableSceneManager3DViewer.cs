/*
 * Desktop viewer that, on launch, ends any other running process with its own name, builds an
 * Addressables scene key from a command-line URI argument, and loads that scene with an eased
 * loading bar. The key is pathFormat filled with the URI's path and the query text after its first
 * '='. The object persists across scene loads, and both destroying it and quitting the application
 * end the current process.
 */
using System;
using System.Collections;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class AddressableSceneManager3DViewer : MonoBehaviour
{
    public GameObject loadingUI;
    public Image loadingImage;
    public TextMeshProUGUI loadingText;
    public TextMeshProUGUI urlDebugText;

    /// <summary>
    /// Nullable so that null means no scene is loaded; it is set as soon as a load starts, not when
    /// it finishes.
    /// </summary>
    private AsyncOperationHandle<SceneInstance>? _currentSceneHandle;
    public string assetKey;
    public string pathFormat = "Assets/Scenes{0}/{1}.unity";

    private void Awake()
    {
        // Runs before Start, so older instances are already gone before this one loads its scene.
        TerminateProcess();
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        foreach(string argument in Environment.GetCommandLineArgs()){
            if(argument.StartsWith("wellalio3dv:")){
                Uri uri = new Uri(argument);

                string query = uri.Query;
                // For example, path /Math with query ?name=Intro gives
                // Assets/Scenes/Math/Intro.unity. If the query has no '=', IndexOf returns -1 and
                // the whole query, '?' included, is used. A later matching argument overwrites an
                // earlier one.
                assetKey = string.Format(pathFormat, uri.AbsolutePath, query.Substring(query.IndexOf("=") + 1));
                urlDebugText.text = "assetKey: " + assetKey;
            }
        }

        if (!string.IsNullOrEmpty(assetKey))
        {
            LoadScene(new AssetReference(assetKey));
        }
        else
        {
            Debug.LogError("Invalid Asset Key: Scene loading skipped!");
        }
    }

    private void LoadScene(AssetReference scene)
    {
        ShowLoadingUI();
        StartCoroutine(LoadSceneWithSmoothProgress(scene));
    }

    private IEnumerator LoadSceneWithSmoothProgress(AssetReference sceneAsset)
    {
        if (_currentSceneHandle != null)
        {
            yield return Addressables.UnloadSceneAsync(_currentSceneHandle.Value, true);
            _currentSceneHandle = null;
        }

        AsyncOperationHandle<SceneInstance> sceneHandle = Addressables.LoadSceneAsync(
            sceneAsset,
            LoadSceneMode.Single,
            activateOnLoad: true
        );
        _currentSceneHandle = sceneHandle;

        float displayedProgress = 0f;
        // Each outer pass samples PercentComplete once and eases toward it over 0.5 s, so the bar
        // trails the real progress by up to half a second per step.
        while (!sceneHandle.IsDone)
        {
            float targetProgress = sceneHandle.PercentComplete;
            float elapsedTime = 0f;

            while (elapsedTime < 0.5f)
            {
                elapsedTime += Time.deltaTime;
                displayedProgress = Mathf.Lerp(displayedProgress, targetProgress, elapsedTime / 0.5f);
                UpdateLoadingUI(displayedProgress);
                yield return null;
            }

            displayedProgress = targetProgress;
        }

        UpdateLoadingUI(1f);
        yield return new WaitForSeconds(0.5f);
        HideLoadingUI();
    }

    private void ShowLoadingUI()
    {
        loadingUI.SetActive(true);
        loadingImage.fillAmount = 0;
        loadingText.text = "Loading... 0%";
    }

    private void HideLoadingUI()
    {
        loadingUI.SetActive(false);
    }

    private void UpdateLoadingUI(float progress)
    {
        loadingImage.fillAmount = progress;
        loadingText.text = $"Loading... {progress * 100:F0}%";
    }

    private void TerminateProcess()
    {
        // Matches on process name and skips its own ID, so every other running copy is targeted;
        // KillProcess logs any failure.
        Process currentProcess = Process.GetCurrentProcess();
        Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
        
        foreach(Process process in processes)
        {
            if(process.Id != currentProcess.Id){
                KillProcess(process);
            }
        }
    }

    private static void KillProcess(Process process)
    {
        try {
            process.Kill();
            // Blocks without a timeout until the process has exited.
            process.WaitForExit();
        }
        catch(Exception){
            Debug.LogWarning("Failed to terminate the instance.");
        }
    }

    private void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
    
        GC.Collect();
    
        Debug.Log("Scene destroyed. Resources cleaned.");
        
        // Destroying this persistent object also ends the running process.
        KillProcess(Process.GetCurrentProcess());
    }

    private void OnApplicationQuit()
    {
        if (_currentSceneHandle != null)
        {
            Addressables.Release(_currentSceneHandle.Value);
        }
        KillProcess(Process.GetCurrentProcess());
    }
}
