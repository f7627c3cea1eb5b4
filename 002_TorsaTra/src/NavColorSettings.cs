/*
 * Serializable color sets for navigation buttons and text; text has no interactable color.
 */
using UnityEngine;

[System.Serializable]
public struct NavButtonColorSettings
{
    public Color ActiveColor;
    public Color InactiveColor;
    public Color InteractableColor;
}

[System.Serializable]
public struct NavTextColorSettings
{
    public Color ActiveColor;
    public Color InactiveColor;
}
