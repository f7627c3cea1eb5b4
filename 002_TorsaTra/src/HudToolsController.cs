using System.Collections.Generic;
using UnityEngine;

/// Decides which tool buttons the header shows, from the same data the
/// existing buttons answer to.
///
/// A tool whose thing is missing stays hidden, per tool: a chapter with a
/// PDF but no video shows Handnote without Video.
[DisallowMultipleComponent]
public class HudToolsController : MonoBehaviour
{
    [Header("Data sources (all inside UIManager)")]
    [Tooltip("Handnote: available while the chapter has a PDF.")]
    [SerializeField] ChapterDownloader chapterDownloader;

    [Tooltip("Video: available while the chapter has a video.")]
    [SerializeField] VideoManager videoManager;

    [Tooltip("Textbook: gets the chapter's Textbook Url from its ChapterInfoManager " +
             "and is available while there is one.")]
    [SerializeField] PdfViewerHub textbookViewer;

    readonly List<HudToolButton> _buttons = new List<HudToolButton>();

    void Awake()
    {
        // The true includes inactive objects. Hidden buttons are inactive, so without it a button
        // hidden once could never be found again. Buttons added after Awake are not controlled.
        GetComponentsInChildren(true, _buttons);
        // Off until a source says otherwise.
        foreach (HudToolButton button in _buttons) button.SetAvailable(false);
    }

    void OnEnable()
    {
        // Every subscription here is undone in OnDisable. The static events would otherwise keep
        // calling a disabled or destroyed controller.
        if (chapterDownloader != null)
        {
            chapterDownloader.OnChapterUrlFound += HandleChapterUrlFound;
            chapterDownloader.OnChapterUrlNotFound += HandleChapterUrlNotFound;
        }
        if (videoManager != null) videoManager.OnVideoAvailablilityCheck += HandleVideoAvailability;
        ChapterInfoManager.OnChapterReady += ApplyChapter;
        Leaderboards.Leaderboard.AvailabilityChanged += HandleLeaderboardAvailability;
    }

    void OnDisable()
    {
        if (chapterDownloader != null)
        {
            chapterDownloader.OnChapterUrlFound -= HandleChapterUrlFound;
            chapterDownloader.OnChapterUrlNotFound -= HandleChapterUrlNotFound;
        }
        if (videoManager != null) videoManager.OnVideoAvailablilityCheck -= HandleVideoAvailability;
        ChapterInfoManager.OnChapterReady -= ApplyChapter;
        Leaderboards.Leaderboard.AvailabilityChanged -= HandleLeaderboardAvailability;
    }

    /// <summary>
    /// Start runs after OnEnable, so state that settled before the subscriptions is read once here;
    /// later changes arrive through the events.
    /// </summary>
    void Start()
    {
        if (chapterDownloader != null)
            SetAvailable(HudTool.Handnote, HasAddress(chapterDownloader.chapterUrl));
        if (videoManager != null)
            SetAvailable(HudTool.Video, videoManager.IsAvailable);
        // MCQ needs a signed-in user and a chapter id.
        SetAvailable(HudTool.Mcq, !string.IsNullOrEmpty(UserPreferences.GetAuthToken())
                                  && UserPreferences.GetChapterId() != 0);
        // Leaderboard: whatever availability is known so far.
        SetAvailable(HudTool.Leaderboard, Leaderboards.Leaderboard.IsAvailable);
        // Current, in case the chapter data arrived before this subscription.
        ApplyChapter(ChapterInfoManager.Current);
    }

    /// The ChapterInfoManager's delivery: the Textbook viewer's address and
    /// its button, from the same chapter record.
    public void ApplyChapter(ChapterData chapter)
    {
        // A null chapter leaves the Textbook button as it was. With no viewer assigned, that
        // button is never shown.
        if (chapter == null || textbookViewer == null) return;
        bool hasUrl = HasAddress(chapter.TextbookUrl);
        // The check runs on the untrimmed address but the trimmed one is stored. Without a usable
        // address the viewer keeps its previous one.
        if (hasUrl) textbookViewer.initialUrl = chapter.TextbookUrl.Trim();
        SetAvailable(HudTool.Textbook, hasUrl);
    }

    /// Shows or hides every button bound to the tool.
    public void SetAvailable(HudTool tool, bool available)
    {
        foreach (HudToolButton button in _buttons)
        {
            // Several buttons may share one tool. A destroyed button compares equal to null and is
            // skipped.
            if (button != null && button.Tool == tool) button.SetAvailable(available);
        }
    }

    void HandleChapterUrlFound(string url)
    {
        SetAvailable(HudTool.Handnote, HasAddress(url));
    }

    void HandleChapterUrlNotFound(string reason)
    {
        // The reason is not used: any failure hides Handnote.
        SetAvailable(HudTool.Handnote, false);
    }

    void HandleVideoAvailability(bool available)
    {
        SetAvailable(HudTool.Video, available);
    }

    void HandleLeaderboardAvailability()
    {
        SetAvailable(HudTool.Leaderboard, Leaderboards.Leaderboard.IsAvailable);
    }

    /// Whether the viewer can open the address.
    static bool HasAddress(string url) => PdfViewerHub.IsOpenableUrl(url);
}
