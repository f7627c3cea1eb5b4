/*
 * Plays a timeline after a delay and shows an indicator object while it runs. TriggerPlayback
 * starts a coroutine that waits delay seconds, shows the indicator and plays; the director's
 * stopped event, subscribed in Start, hides it again.
 */
using UnityEngine;
using UnityEngine.Playables;
using System.Collections;

public class PlayableDirectorController : MonoBehaviour
{
    [Header("References")]
    public GameObject playIndicator;    
    public PlayableDirector playableDirector; 

    [Header("Settings")]
    public float delay = 2f;

    void Start()
    {
        if (playIndicator != null && playableDirector != null)
        {
            playIndicator.SetActive(false); 
            playableDirector.stopped += OnPlayableStopped; 
        }
        else
        {
            Debug.LogError("Please assign the PlayableDirector and playIndicator in the Inspector.");
        }
    }
    
    public void TriggerPlayback()
    {
        // Each call starts its own coroutine, so several calls within the delay each call Play
        // when their wait ends.
        StartCoroutine(PlayAfterDelay());
    }
    
    IEnumerator PlayAfterDelay()
    {
        yield return new WaitForSeconds(delay); 

        if (playableDirector != null)
        {
            playIndicator.SetActive(true); 
            playableDirector.Play();       
        }
    }

    void OnPlayableStopped(PlayableDirector director)
    {
        // Reacts only to this component's own director.
        if (director == playableDirector && playIndicator != null)
        {
            playIndicator.SetActive(false);
        }
    }
}
