/*
 * Ties a PlayableDirector's playback to this component's enabled state, calling Play on enable and
 * Stop on disable.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayTimeline : MonoBehaviour
{
    public PlayableDirector director;

    private void OnEnable()
    {
        if(director != null)
            director.Play();
    }

    private void OnDisable()
    {
        if (director != null)
            director.Stop();
    }
}
