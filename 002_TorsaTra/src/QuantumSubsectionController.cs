/*
 * Routes submenu button clicks to the SectionScaleController on the same GameObject, passing the
 * clicked index to PopTransformByIndex.
 */
using UI.MainMenu;
using UnityEngine;

public class QuantumSubsectionController : SubSectionController
{
    SectionScaleController _sectionScaleController;

    protected override void Awake()
    {
        base.Awake();
        _sectionScaleController = GetComponent<SectionScaleController>();
    }

    protected override void OnSubmenuButtonClicked(int index)
    {
        _sectionScaleController.PopTransformByIndex(index);
    }
}
