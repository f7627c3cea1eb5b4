using UnityEngine;

/// <summary>
/// Settings card height: the base height, plus the extra height while the optional row is
/// active. The card gets it in design units, this object's own rect in panel units.
/// </summary>
[DisallowMultipleComponent]
public class HudSettingsFit : MonoBehaviour
{
    public RectTransform card;                   // the card that takes the height
    [Tooltip("The optional last row. The card grows by Extra Height while this object is active.")]
    public GameObject optionalRow;
    [Tooltip("Card height in design units without the optional row.")]
    public float baseHeight;
    [Tooltip("What the optional row adds, in design units.")]
    public float extraHeight;
    [Tooltip("Panel units per design unit.")]
    public float unit = 1f;

    /// <summary>
    /// The height is only written on enable. After toggling the optional row, Apply must be called
    /// again.
    /// </summary>
    void OnEnable()
    {
        Apply();
    }

    /// <summary>
    /// Writes the card height and this object's height.
    /// </summary>
    public void Apply()
    {
        // This uses activeSelf, so a row that is switched on but has an inactive parent still
        // counts.
        float h = baseHeight + (optionalRow != null && optionalRow.activeSelf ? extraHeight : 0f);
        if (card != null)
        {
            card.sizeDelta = new Vector2(card.sizeDelta.x, h);
        }
        var rt = (RectTransform)transform;
        // For example, a height of 200 with a unit of 0.5 gives the card 200 and this rect 100.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, h * unit);
    }
}
