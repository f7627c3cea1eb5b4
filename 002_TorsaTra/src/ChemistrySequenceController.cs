/*
 * Moves between sections of ChemistrySectionData. On init, each section's transforms are stripped
 * of nulls, initialized and hidden, and Start opens section 0 if no section is current yet. A
 * switch first fades out the current section's labels and transforms, hides them, closes any
 * sub-menus and resets its camera panner. It then records the new section, raises the
 * section-changed event with that section's camera index and fades the new section in. The
 * combined fade-out and fade-in time is announced before the switch begins.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChemistrySequenceController : SequenceController
{
    [SerializeField] private List<ChemistrySectionData> m_SectionData = new();
    private ChemistrySectionData _currentSectionData;
    /// <summary>
    /// Set once InitSectionData has run; Start opens the first section only when this is true.
    /// </summary>
    private bool _initialized;

    protected override void InitSectionData()
    {
        foreach (ChemistrySectionData data in m_SectionData)
        {
            data.m_Transforms.RemoveAll(t => t == null);
            data.InitData();
            SetTransformsActive(data, false);
        }

        _initialized = true;
    }

    private void Start()
    {
        if (_initialized && _currentSectionData == null && m_SectionData.Count > 0)
        {
            SetSection(0);
        }
    }

    private static void SetTransformsActive(ChemistrySectionData data, bool isActive)
    {
        foreach (Transform t in data.m_Transforms)
        {
            t.gameObject.SetActive(isActive);
        }
    }

    protected override void SetSection(int sectionIndex)
    {
        if (sectionIndex < 0 || sectionIndex >= m_SectionData.Count)
        {
            Debug.LogWarning($"[{nameof(ChemistrySequenceController)}] Invalid section index: {sectionIndex}", this);
            return;
        }

        // Choosing the section that is already current does nothing, so no fade runs and no event
        // fires.
        if (_currentSectionData == m_SectionData[sectionIndex])
        {
            return;
        }

        ChemistrySectionData nextData = m_SectionData[sectionIndex];
        ChemistrySectionData lastData = _currentSectionData;

        // With a fade-out of 0.5 and a fade-in of 1, 1.5 is announced; when no section is current,
        // only the fade-in time counts.
        float totalDuration = (lastData != null ? FadeOutTime(lastData) : 0f) + FadeInTime(nextData);
        AnnounceTransition(totalDuration);

        if (lastData != null)
        {
            // The current section is replaced only after the fade-out finishes, so the camera
            // switch and the fade-in wait for it.
            FadeOutSection(lastData, () =>
            {
                _currentSectionData = nextData;
                InvokeOnSectionChanged(nextData.m_CameraIndex);
                EnableNewSection();
            });
        }
        else
        {
            _currentSectionData = nextData;
            InvokeOnSectionChanged(nextData.m_CameraIndex);
            EnableNewSection();
        }
    }

    protected override void EnableNewSection()
    {
        foreach (Transform t in _currentSectionData.m_Transforms)
        {
            t.gameObject.SetActive(true);
        }

        foreach (SectionLabelController labelController in _currentSectionData.LabelControllers)
        {
            labelController.ActivateAllLabels();
        }

        SectionFadeManager.SafeFadeIn(_currentSectionData.m_Transforms, FadeInTime(_currentSectionData));
    }

    protected override void DisableCurrentSection()
    {
    }

    private void FadeOutSection(ChemistrySectionData data, Action onComplete)
    {
        foreach (SectionLabelController labelController in data.LabelControllers)
        {
            labelController.FadeAllLabels();
        }

        SectionFadeManager.SafeFadeOut(data.m_Transforms, FadeOutTime(data), () =>
        {
            foreach (Transform t in data.m_Transforms)
            {
                if (t.TryGetComponent(out SubSectionController subSectionController))
                {
                    subSectionController.SubMenu.Hide();
                }

                t.gameObject.SetActive(false);
            }

            data.cameraPanner?.ResetCamera();
            onComplete?.Invoke();
        });
    }
}
