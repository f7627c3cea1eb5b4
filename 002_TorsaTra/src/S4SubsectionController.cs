/*
 * Shows one subsection transform at a time. A submenu click deactivates the current transform and
 * activates the one at the clicked index.
 */
using System.Collections.Generic;
using UI.MainMenu;
using UnityEngine;

public class S4SubsectionController : SubSectionController
{
    [SerializeField] private List<Transform> m_SubsectionsTransforms = new();
    Transform _currentSubTransform;
    protected override void Awake()
    {
        base.Awake();
        if (m_SubsectionsTransforms.Count > 0)
        {
            // The first entry counts as the shown one, though its active state isn't set here.
            _currentSubTransform = m_SubsectionsTransforms[0];
        }
    }
    
    protected override void OnSubmenuButtonClicked(int index)
    {
        if (_currentSubTransform != null)
        {
            _currentSubTransform.gameObject.SetActive(false);
        }

        _currentSubTransform = m_SubsectionsTransforms[index];
        _currentSubTransform.gameObject.SetActive(true);
    }
}
