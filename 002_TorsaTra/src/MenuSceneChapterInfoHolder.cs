/*
 * Resolves which subject's menu data a chapter menu uses: the runtime selection in
 * ChapterMenuSelection.Current, or, only in the editor, a serialized fallback asset. The Effective
 * properties read the id, background, name and chapters from that source and return None, null or
 * an empty list when nothing resolves. Chapters come back as fresh copies on each read, so callers
 * can change their fields without touching the shared asset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
public class MenuSceneChapterInfoHolder : MonoBehaviour
{
    [Tooltip("Editor fallback when nothing was picked, so the scene still plays when opened directly. Players never read it.")]
    [SerializeField] SubjectMenuDataContainerSO subjectData;
    public LocalPlayerSceneManager localSceneManager;
    public SubjectMenuDataContainerSO SubjectData =>
        ChapterMenuSelection.Current != null ? ChapterMenuSelection.Current : (Application.isEditor ? subjectData : null);

    // SubjectId.None when nothing's selected.
    public SubjectId EffectiveSubjectId =>
        SubjectData != null ? SubjectData.subjectId : SubjectId.None;

    public Sprite EffectiveBackground =>
        SubjectData != null ? SubjectData.chapterBackground : null;

    public string EffectiveSubjectName =>
        SubjectData != null && !string.IsNullOrEmpty(SubjectData.subjectName) ? SubjectData.subjectName : null;

    public List<MenuSceneChapterInfo> EffectiveChapterInfo
    {
        get
        {
            List<MenuSceneChapterInfo> clonedChapters = new List<MenuSceneChapterInfo>();
            SubjectMenuDataContainerSO chapterSource = SubjectData;
            if (chapterSource == null || chapterSource.chapters == null)
            {
                return clonedChapters;
            }

            foreach (MenuSceneChapterInfo chapterInfo in chapterSource.chapters)
            {
                // Null entries become default infos so that indexes stay aligned with the asset's
                // list.
                clonedChapters.Add(chapterInfo != null ? chapterInfo.Clone() : new MenuSceneChapterInfo());
            }
            return clonedChapters;
        }
    }

    [ContextMenu("ChapterTitles")]
    public void ChapterTitles()
    {
        Debug.Log(string.Join(", ", EffectiveChapterInfo.ConvertAll(s => "\n" + s.chapterName)));
    }
    private void OnValidate()
    {
        List<MenuSceneChapterInfo> chapterInfos = EffectiveChapterInfo;
        // OnValidate runs on Inspector edits, and the isPlaying check limits these locked-chapter
        // errors to edit mode.
        if (chapterInfos != null && !Application.isPlaying && chapterInfos.Count > 0)
        {
            for (int i = 0; i < chapterInfos.Count; i++)
            {
                if (chapterInfos[i].isLocked)
                {
                    Debug.LogError("Chapter '" + chapterInfos[i].chapterTitle + "' is locked. This won't be available to the user");
                }
            }
        }
    }
}
