/*
 * A submenu in which each button flips the subsection transform at its own index on or off,
 * leaving other subsections as they are, so repeated clicks alternate show and hide.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeethSubMenuController : SubSectionController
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
