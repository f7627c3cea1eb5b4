/*
 * A submenu whose buttons each toggle the active state of the subsection transform at the same
 * index, so a second click on one button hides what the first click showed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResporetorySubMenu : SubSectionController
{
    [SerializeField]
    private List<Transform> m_SubsectionsTransforms = new List<Transform>();

    private Transform _currentSubTransform;

    protected override void Awake()
    {
        base.Awake();
        if (m_SubsectionsTransforms.Count > 0)
            _currentSubTransform = m_SubsectionsTransforms[0];
    }

    protected override void OnSubmenuButtonClicked(int index)
    {
        var t = m_SubsectionsTransforms[index];
        var active = t.gameObject.activeSelf;
        t.gameObject.SetActive(!active);
    }
}
