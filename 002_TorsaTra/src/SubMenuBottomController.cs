/*
 * Swaps a sub-menu icon for its menu when the icon button is clicked. While the menu is open, a
 * primary mouse press outside any UI object closes the menu and restores the icon.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SubMenuBottomController : MonoBehaviour
{
    public GameObject subMenuIcon;
    public GameObject subMenu;
    

    [SerializeField] private Button subMenuIconButton;

    private void Start()
    {
        subMenuIconButton.onClick.AddListener(OnLavelCanvasControllerClicked);
    }

    void Update()
    {
        // Detect mouse or touch click
        if (Input.GetMouseButtonDown(0))
        {
            if (subMenu.activeSelf)
            {
                if (IsPointerOverUIElement())
                {
                    return;
                }
                subMenu.SetActive(false);
                subMenuIcon.SetActive(true);
            }
        }
    }

    void OnLavelCanvasControllerClicked()
    {
        if (subMenu == null) return;

        subMenu.SetActive(true);
        subMenuIcon.SetActive(false);
    }

    bool IsPointerOverUIElement()
    {
        // When the selected object carries a UI Toolkit PanelEventHandler, the pointer counts as
        // off the UI, so that press closes the menu.
        if (EventSystem.current.currentSelectedGameObject != null 
            && EventSystem.current.currentSelectedGameObject.TryGetComponent<UnityEngine.UIElements.PanelEventHandler>(out UnityEngine.UIElements.PanelEventHandler component)) 
            return false;

        return EventSystem.current && EventSystem.current.IsPointerOverGameObject();
    }
}
