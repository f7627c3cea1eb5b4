using UI;
using UnityEngine;

/// <summary>
/// Base for a section whose submenu switches its sub-sections: while the section is on, its
/// submenu shows and each submenu button click reaches the subclass with the button's index.
/// </summary>
public abstract class SubSectionController : MonoBehaviour
{
    [SerializeField] private Submenu m_Submenu;

    public Submenu SubMenu => m_Submenu;

    protected virtual void Awake()
    {
    }

    protected virtual void OnEnable()
    {
        // The submenu's click event is shared, so only the sections that are on listen to it.
        Submenu.OnSubmenuButtonClicked += OnSubmenuButtonClicked;
        if (m_Submenu != null)
            m_Submenu.Show();
    }

    protected virtual void OnDisable()
    {
        Submenu.OnSubmenuButtonClicked -= OnSubmenuButtonClicked;
    }

    protected abstract void OnSubmenuButtonClicked(int index);
}
