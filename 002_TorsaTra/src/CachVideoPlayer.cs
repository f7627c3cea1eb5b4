/*
 * Plays a video from a URL through a VideoPlayer, keeping the download under
 * Application.persistentDataPath so later requests with the same file name play from disk.
 * PlayVideo records the URL and local path in shared fields. It then either plays the cached file
 * or starts a coroutine that downloads, writes and plays it. The coroutine copies those fields
 * when it starts, so a later PlayVideo call does not change which file an earlier download writes
 * to.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Networking;
using System.IO;
using System.Collections;

public class CachVideoPlayer : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    public string videoURL;
    private string _localPath;
    private string currentURL;
    private string currentLocalPath;

    void Start()
    {
        if (!string.IsNullOrEmpty(videoURL))
        {
            PlayVideo(videoURL);
        }
    }

    public void PlayVideo(string url)
    {
        currentURL = url;

        string fileName = Path.GetFileName(currentURL);
        if (string.IsNullOrEmpty(fileName))
        {
            // A URL with no file-name part, such as one ending in '/', is named from the absolute
            // hash of the whole URL instead.
            fileName = "cachedVideo_" + Mathf.Abs(currentURL.GetHashCode()) + ".mp4";
        }

        currentLocalPath = Path.Combine(Application.persistentDataPath, fileName);

        if (File.Exists(currentLocalPath))
        {
            Debug.Log("Playing from cache: " + currentLocalPath);
            PlayFromCache();
        }
        else
        {
            Debug.Log("Downloading video: " + currentURL);
            StartCoroutine(DownloadAndCacheVideo());
        }
    }

    private IEnumerator DownloadAndCacheVideo()
    {
        string url = currentURL;
        string localPath = currentLocalPath;
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Download failed: " + request.error);
                yield break;
            }

            File.WriteAllBytes(localPath, request.downloadHandler.data);
            Debug.Log("Video cached: " + localPath);

            // Plays only if no later PlayVideo call has changed the current path while this
            // download ran. Otherwise the file is cached but not played.
            if (localPath == currentLocalPath)
            {
                PlayFromCache();
            }
        }
    }

    private void PlayFromCache()
    {
        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = "file:///" + currentLocalPath;
        videoPlayer.Prepare();
        videoPlayer.prepareCompleted += (vp) => vp.Play();
    }
}
