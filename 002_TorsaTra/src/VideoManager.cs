using System;
using UnityEngine;

/// <summary>
/// The chapter's video for the HUD tools and the menu bar: whether the chapter has one (the header
/// shows Video only then) and the video panel this component lives on, opened and closed by the
/// menu bar's video key.
/// </summary>
public class VideoManager : MonoBehaviour
{
    /// <summary>Raised with the chapter's video availability when it is known.</summary>
    public event Action<bool> OnVideoAvailablilityCheck;

    /// <summary>Whether the chapter has a video, as the scene sets it.</summary>
    public bool IsAvailable;

    /// <summary>Shows the video panel, or hides it when shown; a chapter with no video has nothing to show.</summary>
    public void ToggleVideo()
    {
        if (IsAvailable) gameObject.SetActive(!gameObject.activeSelf);
    }
}
