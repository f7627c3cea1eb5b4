using TMPro;
using UnityEngine;
using UnityEngine.Playables; // For playback control

/// <summary>
/// Lets UI buttons drive the collision Timeline through one PlayableDirector.
/// </summary>
public class CollisionController : MonoBehaviour
{
    public PlayableDirector director; // Reference to the PlayableDirector component
    public string impulsiveForceDefinition;
    public string impulseOfForceDefinition;
    // Function to start the Timeline
    public void StartTimeline()
    {
        director.Play();
    }

    // Function to stop the Timeline
    public void StopTimeline()
    {
        director.Stop();
    }

    // Function to pause the Timeline
    public void PauseTimeline()
    {
        director.Pause();
    }

    // Function to resume the Timeline
    public void ResumeTimeline()
    {
        director.Resume();
    }

    public void ResetTimeline()
    {
        // Rewind first, then stop, then Evaluate, so the scene shows the pose at time 0 and not
        // the last played frame.
        director.time = 0;
        director.Stop();
        director.Evaluate();
    }
}
