/*
 * Shows and enables the serialized menu button at start, and hands out its GameObject, falling
 * back to the first child or null when no button is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResetButtonClick : MonoBehaviour
{
    [SerializeField] private Button menuButton;

    void Start()
    {
        if (menuButton == null) return;

        menuButton.gameObject.SetActive(true);
        menuButton.interactable = true;
    }


    public GameObject GetMenuButton()
    {
        if (menuButton == null)
        {
            if(transform.childCount > 0)
                return transform.GetChild(0).gameObject;
            else
                return null;
        }
        return menuButton.gameObject;
    }
}
