using System;
using UnityEngine;
using UnityEngine.AddressableAssets;


[Serializable]
public class MenuSceneChapterInfo
{
    [Header("Hierarchy")]
    public string chapterTitle;
    public string chapterName;

    [Header("InGame")]
    public Sprite chapterCoverImage;
    public string chapterNumberText;

    [Header("Load target")]
    [Tooltip("Backend chapter id.")]
    public ChapterId chapterId;

    [Tooltip("Chapter scene, loaded through Addressables.")]
    public AssetReference sceneReference;

    [Tooltip("Scene name LocalPlayerSceneManager loads straight from Build Settings in LOCAL_BUILD players, where Addressables is not used. A reference has no path at runtime, so SubjectMenuDataContainerSO keeps this in step with sceneReference in the editor - do not edit by hand.")]
    public string localSceneName;

    public bool HasScene => sceneReference != null && sceneReference.RuntimeKeyIsValid();

    [Tooltip("Show/hide this chapter's card. Unlike isLocked, defaults to true and can be toggled at runtime.")]
    public bool showChapter = true;
    public bool IsListed => showChapter && HasScene;

    [Tooltip("Use this for chapter availability")]
    [Header("For Internal Use")]
    public bool isLocked;

    [Tooltip("Marks this chapter as the one free/demo chapter when the subject isn't purchased. If no chapter in the list has this set, the first chapter (in list order) is the demo by default. If more than one is set, the first one wins. A hidden or maintenance-locked chapter is never picked, flagged or not - see MenuSceneChapterLoader.ComputeDemoChapterIndex.")]
    public bool useAsDemo;

    public MenuSceneChapterInfo Clone()
    {
        return (MenuSceneChapterInfo)MemberwiseClone();
    }
}
