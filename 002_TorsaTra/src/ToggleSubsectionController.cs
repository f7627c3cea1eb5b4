using UI;
using UnityEngine;

/// <summary>
/// Base for sections that switch sub-sections from the submenu; subclasses supply data setup and
/// enable and disable steps.
/// </summary>
public abstract class ToggleSubsectionController : MonoBehaviour
{
    [SerializeField] SubMenuToggleControll m_Submenu;

    public SubMenuToggleControll SubMenuToggleControll => m_Submenu;

    protected virtual void Awake()
    {
        // Sections on the sub-section system build and wire their own buttons; this controller stays off for them.
        if (TryGetComponent(out SectionManager section) && section.UsesSubSectionSystem)
        {
            // Disabling in Awake keeps OnEnable from showing the submenu; Start and OnDestroy
            // still run on a disabled component and still touch the submenu.
            enabled = false;
            return;
        }
        InitSubSectionData();
    }

    protected virtual void OnEnable()
    {
        if (m_Submenu == null)
            return;

        m_Submenu.Show();
    }

    void Start()
    {
        // Subscribes to the submenu's click event; OnDestroy removes the same handler, so the two
        // must stay paired.
        SubMenuToggleControll.OnSubmenuButtonClicked += OnSubmenuButtonClicked;
    }

    void OnDestroy()
    {
        SubMenuToggleControll.OnSubmenuButtonClicked -= OnSubmenuButtonClicked;
    }

    
    // Intended for subscribing to the section selection events
    protected abstract void InitSubSectionData();
    protected abstract void OnSubmenuButtonClicked(int index);
    protected abstract void EnableNewSubSection();
    protected abstract void DisableCurrentSubSection();
}
