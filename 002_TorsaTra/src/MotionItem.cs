/*
 * On click, switches the main camera to perspective and swaps which of two objects is active.
 */
using UnityEngine;

public class MotionItem : MonoBehaviour
{
    public GameObject itemToActivate;
    public GameObject itemToDeactivate;
    public string linkedSectionName;
    public PhysHscPart1Ch8UIDocManager uiManager;

    private void OnEnable()
    {
    }

    private void OnMouseDown()
    {
        // Only an exact empty string skips the section change. A null linkedSectionName takes the
        // other branch and is passed to SetSection.
        if (linkedSectionName == "")
        {
            Camera.main.orthographic = false;
            itemToActivate.SetActive(true);
            itemToDeactivate.SetActive(false);
        }
        else
        {
            Camera.main.orthographic = false;
            itemToDeactivate.SetActive(false);
            itemToActivate.SetActive(true);
            uiManager.SetSection(linkedSectionName);
        }
    }
}
