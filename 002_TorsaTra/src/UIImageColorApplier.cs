/*
 * Pushes one colour onto a list of UI images whenever the value changes in the Inspector,
 * including in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class UIImageColorApplier : MonoBehaviour
{
    [Header("Changing this updates all assigned images")]
    public Color color = Color.white;

    [Header("Assign UI Images here (or use the context menu to auto-fill)")]
    public Image[] images;

    void OnValidate()
    {
        ApplyColor();
    }

    void OnEnable()
    {
    }

    void Start()
    {
    }

    void ApplyColor()
    {
        if (images == null) return;
        foreach (var img in images)
        {
            if (img)
                img.color = color;
        }
    }

    [ContextMenu("Auto-Fill Images From Children")]
    void AutoFillFromChildren()
    {
        // Includes inactive children and reapplies the colour at once, so the newly gathered
        // images match.
        images = GetComponentsInChildren<Image>(true);
        ApplyColor();
    }
}
