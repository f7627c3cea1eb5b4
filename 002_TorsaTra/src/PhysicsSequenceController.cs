/*
 * Switches between physics sections by index. SetSection hides the current section's transforms,
 * records the new section and raises the section-changed event with its camera index. It then
 * activates the new section's transforms.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicsSequenceController : SequenceController
{
    [SerializeField] private List<PhysicsSectionData> m_SectionData = new();
    private PhysicsSectionData _currentSectionData = null;

    protected override void SetSection(int sectionIndex)
    {
        // Choosing the section already shown returns early, so the event isn't raised again and no
        // objects are toggled.
        if (_currentSectionData == m_SectionData[sectionIndex])
        {
            return;
        }

        if (_currentSectionData != null)
        {
            DisableCurrentSection();
        }

        _currentSectionData = m_SectionData[sectionIndex];
        InvokeOnSectionChanged(m_SectionData[sectionIndex].m_CameraIndex);

        EnableNewSection();
    }

    protected override void InitSectionData()
    {
    }


    protected override void EnableNewSection()
    {
        foreach (var _Transform in _currentSectionData.m_Transforms)
        {
            _Transform.gameObject.SetActive(true);
        }
    }

    protected override void DisableCurrentSection()
    {
        foreach (var _Transform in _currentSectionData.m_Transforms)
        {
            // A transform's submenu is hidden before the transform itself is deactivated.
            if (_Transform.TryGetComponent<SubSectionController>(out var _subSectionController))
            {
                _subSectionController.SubMenu.Hide();
            }

            _Transform.gameObject.SetActive(false);
        }
    }
}
