using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The overlay renderer feature that whitens the chapter's diorama while SectionFadeManager fades a
/// section: it lives in the overlay renderer's data (see SectionOverlayCameraRig) and keeps the
/// overlay's state. Nothing is drawn here, as the renderer is not rebuilt.
/// </summary>
public class SectionOverlayFadeFeature : ScriptableObject
{
    /// <summary>Every loaded overlay feature; SectionFadeManager drives them all together.</summary>
    public static readonly List<SectionOverlayFadeFeature> AllInstances = new List<SectionOverlayFadeFeature>();

    public bool IsActive;
    public float Alpha;

    private void OnEnable()
    {
        if (!AllInstances.Contains(this))
            AllInstances.Add(this);
    }

    private void OnDisable() => AllInstances.Remove(this);
}
