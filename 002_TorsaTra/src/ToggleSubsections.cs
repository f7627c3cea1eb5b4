/*
 * Switches between groups of subsection transforms when submenu buttons are clicked. The old
 * group's labels and materials fade out and the new group's fade in before the transforms' active
 * state changes. InitSubSectionData fills each group's controller lists and hides its transforms.
 * Enabling the component hides every group and fades in the first one. Each group's ActivationTime
 * and DeactivationTime set both the fade length and the delay before its transforms are shown or
 * hidden.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ToggleSubsections : ToggleSubsectionController
{
    [SerializeField] private List<BiologySubSectionData> m_subsectionDataList = new();

    private BiologySubSectionData _currentBiologySubsectionData;
    private Tween _fadeInTween;
    private Tween _fadeOutTween;

    protected override void OnEnable()
    {
        base.OnEnable();
        ResetToFirstSubSection();
    }

    private void ResetToFirstSubSection()
    {
        // With no groups there is nothing to reset, and indexing entry 0 would throw.
        if (m_subsectionDataList.Count <= 0) return;

        // Hide all subsections
        foreach (Transform subsection in m_subsectionDataList.SelectMany(data => data.m_Transforms))
        {
            subsection.gameObject.SetActive(false);
        }

        // Set the first subsection as the active one
        _currentBiologySubsectionData = m_subsectionDataList[0];
        EnableNewSubSection();
    }

    /// <summary>
    /// The fades walk the controller lists filled here, so a group faded before this runs has
    /// nothing to fade.
    /// </summary>
    protected override void InitSubSectionData()
    {
        foreach (BiologySubSectionData data in m_subsectionDataList)
        {
            data.SubSectionInitData();
            foreach (Transform subSectionTransform in data.m_Transforms)
            {
                subSectionTransform.gameObject.SetActive(false);
            }
        }
    }

    protected override void OnSubmenuButtonClicked(int index)
    {
        if (index < 0 || index >= m_subsectionDataList.Count) return;
        // Clicking the group that is already active does nothing, which avoids restarting its fade
        // in.
        if (_currentBiologySubsectionData == m_subsectionDataList[index]) return;

        if (_currentBiologySubsectionData != null)
        {
            DisableCurrentSubSection();
        }

        _currentBiologySubsectionData = m_subsectionDataList[index];
        EnableNewSubSection();
    }

    protected override void EnableNewSubSection() => FadeInSubSection(_currentBiologySubsectionData);

    protected override void DisableCurrentSubSection() =>
        FadeOutSubSection(_currentBiologySubsectionData);

    private void FadeInSubSection(BiologySubSectionData biologySectionData)
    {
        _fadeInTween?.Kill();

        foreach (var sectionLabelController in biologySectionData.LabelControllers)
        {
            sectionLabelController.ActivateAllLabels();
        }

        foreach (var subSectionMatarialController in biologySectionData.SubSectionMatarialControllers)
        {
            subSectionMatarialController.ActiveSubSectionRenderers(biologySectionData.ActivationTime);
        }

        // Transforms are switched on only after ActivationTime. For example, with 0.5 the group's
        // objects appear half a second after the click.
        _fadeInTween = DOVirtual.DelayedCall(biologySectionData.ActivationTime, () =>
        {
            foreach (Transform subsection in biologySectionData.m_Transforms)
            {
                subsection.gameObject.SetActive(true);
            }
        });
    }

    private void FadeOutSubSection(BiologySubSectionData biologySectionData)
    {
        _fadeOutTween?.Kill();

        foreach (var sectionLabelController in biologySectionData.LabelControllers)
        {
            sectionLabelController.FadeAllLabels();
        }

        foreach (var subSectionMatarialController in biologySectionData.SubSectionMatarialControllers)
        {
            subSectionMatarialController.DissolveSubSectionRenderers(biologySectionData.DeactivationTime);
            subSectionMatarialController.DissolveSubSectionLineRenderers();
        }

        // Transforms stay active for DeactivationTime, 2 seconds by default, so the dissolve can
        // play before they are switched off.
        _fadeOutTween = DOVirtual.DelayedCall(biologySectionData.DeactivationTime, () =>
        {
            foreach (Transform subsection in biologySectionData.m_Transforms)
            {
                subsection.gameObject.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Killing both pending calls stops a delayed show or hide from firing after the component is
    /// disabled. OnEnable then rebuilds the state from the first group.
    /// </summary>
    private void OnDisable()
    {
        _fadeInTween?.Kill();
        _fadeOutTween?.Kill();

        if (SubMenuToggleControll != null)
        {
            SubMenuToggleControll.gameObject.SetActive(false);
        }
    }
}
