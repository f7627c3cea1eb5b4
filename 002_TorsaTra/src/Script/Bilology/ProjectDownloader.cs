using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Script.Bilology
{
    public class ProjectDownloader : MonoBehaviour
    {
        // URL for the uploaded project bundle
        public string projectUrl1;
        public string projectUrl2;
        // Local path to save the downloaded bundle
        private string _localPath;

        private void Start()
        {
            // Set the local path to save the downloaded bundle
            _localPath = Path.Combine(Application.persistentDataPath, "DownloadedProject.bundle");
        }

        // Call this method to download and load the project
        public void DownloadProject1()
        {
            // The old file is removed before the new download starts, so a failed download leaves
            // no bundle on disk.
            DeleteExistingProject();
            StartCoroutine(DownloadProject(projectUrl1));
        }
        public void DownloadProject2()
        {
            DeleteExistingProject();
            StartCoroutine(DownloadProject(projectUrl2));
        }

        // Coroutine to download the project from the uploaded URL
        private IEnumerator DownloadProject(string url)
        {
            // The using declaration disposes the request when the coroutine ends, on success or
            // failure.
            using var request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                // The whole body sits in memory before being written to disk.
                File.WriteAllBytes(_localPath, request.downloadHandler.data);
                Debug.Log("Download complete, loading project...");
                LoadDownloadedProject();
            }
            else
            {
                Debug.LogError("Download failed: " + request.error);
            }
        }

        // Method to delete any existing downloaded project
        private void DeleteExistingProject()
        {
            if (File.Exists(_localPath))
            {
                File.Delete(_localPath);
                Debug.Log("Previous project deleted.");
            }
        }

        // Method to load the downloaded scene bundle
        private void LoadDownloadedProject()
        {
            if (File.Exists(_localPath))
            {
                // The bundle stays loaded after this method; the scene can only be loaded by name
                // while its bundle is loaded.
                var bundle = AssetBundle.LoadFromFile(_localPath);
                if (bundle != null)
                {
                    // Loads the first scene contained in the bundle
                    var scenePaths = bundle.GetAllScenePaths();
                    if (scenePaths.Length > 0)
                    {
                        // Only the first scene in the bundle is used, loaded by file name in
                        // single mode, which replaces the current scenes.
                        var sceneName = Path.GetFileNameWithoutExtension(scenePaths[0]);
                        SceneManager.LoadScene(sceneName);
                        Debug.Log("Loaded scene: " + sceneName);
                    }
                    else
                    {
                        Debug.LogWarning("No scenes found in asset bundle.");
                    }
                }
                else
                {
                    Debug.LogError("Failed to load AssetBundle from file.");
                }
            }
        }
    }
}
