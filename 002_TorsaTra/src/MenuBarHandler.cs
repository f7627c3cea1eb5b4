/*
 * Switches between a menu bar and one content object per button, hiding the bar and the children's
 * header back keys while content is shown and restoring them on back. It registers with
 * BackMediator on Awake, so a back request at priority 100 closes any open content, and it reports
 * each opening through OnMenuBarButtonClicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuBarHandler : MonoBehaviour, IBackContext
{
    public Button[] buttons;
    public GameObject[] objects;
    public GameObject menuBar;

    private GameObject currentContentObject;

    private readonly List<ResetButtonClick> menuLevelBackKeys = new List<ResetButtonClick>();

    public bool IsContentOpen => currentContentObject != null;

    public int BackPriority => 100;

    /// <summary>
    /// Reports false when no content is open, leaving the back request unhandled here.
    /// </summary>
    public bool TryBack()
    {
        if (!IsContentOpen)
            return false;

        ShowMenu();
        return true;
    }

    void Awake()
    {
        BackMediator.Register(this);
    }

    void OnDestroy()
    {
        BackMediator.Unregister(this);
    }

    void Start()
    {
        // Collect references to sub-menu header back-buttons only.
        GetComponentsInChildren<ResetButtonClick>(true, menuLevelBackKeys);

        // Buttons and objects pair by index; if the lengths differ, no listener is added and no
        // button opens anything.
        if (buttons.Length != objects.Length)
            return;

        for (int i = 0; i < buttons.Length; i++)
        {
            int index = i; // Capture index for the lambda
            buttons[i].onClick.AddListener(() => OnButtonClick(index));
        }
    }

    void OnButtonClick(int index)
    {
        currentContentObject = objects[index];
        SetActiveObject(index);
    }

    void SetActiveObject(int activeIndex)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].SetActive(i == activeIndex);
        }

        menuBar.SetActive(false);
        SetMenuLevelBackKeysVisible(false);

        OnMenuBarButtonClicked?.Invoke(menuBar, currentContentObject);
    }

    public System.Action<GameObject, GameObject> OnMenuBarButtonClicked;

    public void ShowMenu()
    {
        if (!IsContentOpen)
            return;

        // Clearing the reference is what makes IsContentOpen false, so a second ShowMenu or
        // TryBack call does nothing.
        currentContentObject.SetActive(false);
        currentContentObject = null;
        menuBar.SetActive(true);
        SetMenuLevelBackKeysVisible(true);
    }

    private void SetMenuLevelBackKeysVisible(bool visible)
    {
        foreach (var backKey in menuLevelBackKeys)
        {
            if (backKey == null)
                continue;

            GameObject key = backKey.GetMenuButton();
            if (key != null)
                key.SetActive(visible);
        }
    }
}
