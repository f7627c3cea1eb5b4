using UnityEngine;

/// <summary>
/// A book / subject / paper a class owns. It owns its own chapter list (the same
/// SubjectMenuDataContainerSO the shared chapter menu scene reads), so opening a book loads that
/// scene with that book's chapters.
///
/// Create via Assets > Create > SubjectMenuData > BookSO.
/// </summary>
[CreateAssetMenu(fileName = "BookSO", menuName = "SubjectMenuData/BookSO")]
public class BookSO : ScriptableObject
{
    public SubjectId subjectId;
    public string displayNameEnglish;
    [Tooltip("For Bangla, write in Unicode (i.e. plain Bangla)")]
    public string displayNameBangla;
    public Sprite coverImage;
    [Tooltip("e.g. \"3D Simulation | Handnotes | MCQ\" - shown as-is on the card.")]
    public string containsTagsText;
    [Tooltip("The chapter list the shared chapter menu scene shows for this book.")]
    public SubjectMenuDataContainerSO subjectMenuDataContainerSO;
    [Space]
    public bool isShownOnList = true;

    /// <summary>How many chapters the book holds that the shared chapter menu scene will actually
    /// list (<see cref="MenuSceneChapterInfo.IsListed"/>). Capacity, not completion.</summary>
    public int ChapterCount
    {
        // Counts only non-null listed chapters; a missing container gives 0.
        get
        {
            if (subjectMenuDataContainerSO == null) return 0;
            int count = 0;
            foreach (MenuSceneChapterInfo chapter in subjectMenuDataContainerSO.chapters)
                if (chapter != null && chapter.IsListed) count++;
            return count;
        }
    }

    public string DisplayName
    {
        get
        {
            // Bangla wins, then English, then the asset's own name, so a book is never shown
            // blank.
            if (string.IsNullOrEmpty(displayNameBangla))
                return string.IsNullOrEmpty(displayNameEnglish) ? name : displayNameEnglish;
            return displayNameBangla;
        }
    }
}
