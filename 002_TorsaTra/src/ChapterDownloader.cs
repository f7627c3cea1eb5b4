using System;
using UnityEngine;

/// <summary>
/// The chapter's handnote PDF address for the HUD tools: chapterUrl holds it, and the events tell
/// listeners whether one was found.
/// </summary>
public class ChapterDownloader : MonoBehaviour
{
    public event Action<string> OnChapterUrlFound;
    public event Action<string> OnChapterUrlNotFound;

    /// <summary>The handnote PDF's address, as the scene or chapter data sets it.</summary>
    public string chapterUrl;
}
