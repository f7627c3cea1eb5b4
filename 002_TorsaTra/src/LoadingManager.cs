/*
 * Runs a loading screen that starts by checking network reachability; with no connection it shows
 * a warning and polls every three seconds until one appears. With a connection it tweens the bar
 * to 75% over 0.6s, waits 0.5s, tweens it to 100% over 0.2s, waits one more second, then loads the
 * serialized scene. Each tween frame rewrites the percentage text from the bar value.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class LoadingManager : MonoBehaviour
{
    [SerializeField] private Slider loadingBar;
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private TextMeshProUGUI loadingText;
    [SerializeField] private string sceneName;
    [SerializeField] private bool isDebugModeOn;

    private void Start()
    {
        CheckInternetAndLoadScene(sceneName);
    }
    private void CheckInternetAndLoadScene(string sceneName)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("No internet connection. Please connect to proceed.");
            ShowNoInternetWarning();
            // InvokeRepeating finds the method by its name string, so renaming RetryConnection
            // stops the polling without an error; the first retry comes after 1s.
            InvokeRepeating("RetryConnection", 1f, 3f); // Retry every 3 seconds
        }
        else
        {
            // Ends the polling once the network is back, so RetryConnection stops starting new
            // loads.
            CancelInvoke("RetryConnection");
            LoadSceneWithProgress(sceneName);
        }
    }
    private void ShowNoInternetWarning()
    {
        loadingScreen.SetActive(true);
        loadingText.text = "No internet connection. Please connect...";
        loadingBar.value = 0;
    }
    private void RetryConnection()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            Debug.Log("Internet connection restored. Proceeding with the loading process.");
            CheckInternetAndLoadScene(sceneName);
        }
    }
    private void LoadSceneWithProgress(string sceneName)
    {
        loadingScreen.SetActive(true);
        StartLoading(sceneName);
    }
    private void StartLoading(string sceneName)
    {
        DOTween.To(() => loadingBar.value, x => loadingBar.value = x, 0.75f, 0.6f)
            .OnUpdate(() => UpdateLoadingText(loadingBar.value))
            .OnComplete(() =>
            {
                DOTween.To(() => loadingBar.value, x => loadingBar.value = x, 1f, 0.2f)
                    .SetDelay(0.5f)
                        .OnUpdate(() => UpdateLoadingText(loadingBar.value))
                        .OnComplete(() =>
                        {
                            DOVirtual.DelayedCall(1f, () =>
                            {
                                // With debug mode on, the check-and-fill sequence repeats instead
                                // of loading, and it tweens from the bar's current value.
                                if (isDebugModeOn)
                                {
                                    CheckInternetAndLoadScene(sceneName);
                                    return;
                                }
                                SceneManager.LoadScene(sceneName);
                                loadingScreen.SetActive(false);
                            });
                        });
            });
    }
    private void UpdateLoadingText(float value)
    {
        // For example, a bar value of 0.756 shows as 76%.
        int percentage = Mathf.RoundToInt(value * 100);
        loadingText.text = percentage + "%";
    }

    private void OnDestroy()
    {
        // KillAll ends every running DOTween tween, including the chained callbacks started above.
        DOTween.KillAll();
    }
}
