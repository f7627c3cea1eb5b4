using System;
using UnityEngine;

/// <summary>
/// Base of a chapter's section sequence (BiologySequenceController, ChemistrySequenceController,
/// PhysicsSequenceController): sets its sections up on Awake and switches to the section that the
/// navigation bar (BottomTabController) selects; tells listeners which section changed and when
/// the new one is ready.
/// </summary>
public abstract class SequenceController : MonoBehaviour
{
    [SerializeField] protected ChapterInfoManager chapterInfoManager;

    /// <summary>The camera index of the section switched to.</summary>
    public static event Action<int> OnSectionChanged;

    /// <summary>The new section has finished coming in.</summary>
    public static event Action OnSectionReady;

    protected abstract void InitSectionData();
    protected abstract void SetSection(int sectionIndex);
    protected abstract void EnableNewSection();
    protected abstract void DisableCurrentSection();

    protected virtual void Awake()
    {
        // Developer mode bypasses the section system.
        if (chapterInfoManager != null && chapterInfoManager.DevMode)
            return;
        InitSectionData();
    }

    protected virtual void OnEnable() => BottomTabController.OnSectionSet += SetSection;

    protected virtual void OnDisable() => BottomTabController.OnSectionSet -= SetSection;

    protected static float FadeInTime(SectionData data) => data.ActivationTime;

    protected static float FadeOutTime(SectionData data) => data.DeactivationTime;

    protected static void AnnounceTransition(float seconds) => ChapterInfoManager.AnnounceSectionTransition(seconds);

    protected static void InvokeOnSectionChanged(int cameraIndex) => OnSectionChanged?.Invoke(cameraIndex);

    protected static void InvokeOnSectionReady() => OnSectionReady?.Invoke();
}
