/*
 * Plays, pauses and stops a video shown through a render-image object, which appears on start and
 * hides on reset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class RefrigeratorController : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    public bool start;
    public bool reset;
    public GameObject renderImageGO;

    public void StartAnimation()
    {
        renderImageGO.SetActive(true);
        videoPlayer.Play();
    }
    public void PauseAnimation()
    {
        videoPlayer.Pause();
    }
    public void ResetAnimation()
    {
        videoPlayer.Stop();
        renderImageGO.SetActive(false);
    }

    /// <summary>
    /// The start and reset flags are one-shot triggers, each cleared before it acts. If both are
    /// set in one frame, the video starts and then stops.
    /// </summary>
    private void Update()
    {
        if (start)
        {
            start = false;
            StartAnimation();
        }

        if (reset)
        {
            reset = false;
            ResetAnimation();
        }
    }
}
