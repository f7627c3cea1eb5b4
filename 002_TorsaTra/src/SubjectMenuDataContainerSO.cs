using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SubjectMenuDataSO", menuName = "SubjectMenuData/SubjectMenuDataSO")]
public class SubjectMenuDataContainerSO : ScriptableObject
{
    public SubjectId subjectId;
    public string subjectName;
    public Sprite subjectCoverImage;

    [Tooltip("Backdrop behind this book's chapter cards. Empty keeps whatever the menu scene authors itself.")]
    public Sprite chapterBackground;

    /// <summary>Appends a visible chapter numbered one past the highest id in this book.</summary>
    [UnityEngine.ContextMenu("Add Chapter (next unused in this book)")]
    private void AddNextChapter()
    {
#if UNITY_EDITOR
        int next = 1;
        if (chapters != null)
            foreach (MenuSceneChapterInfo c in chapters)
                if (c != null && c.chapterId >= next) next = c.chapterId + 1;
        if (chapters == null) chapters = new List<MenuSceneChapterInfo>();
        chapters.Add(new MenuSceneChapterInfo { chapterId = next, enableVisibility = true });
#endif
    }

    [Header("Per Subject's chapter data container")]
    public List<MenuSceneChapterInfo> chapters = new List<MenuSceneChapterInfo>();
}
