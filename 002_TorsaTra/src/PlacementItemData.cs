using UnityEngine;

/// <summary>
/// ScriptableObject data asset for placement items.
/// </summary>
[CreateAssetMenu(fileName = "PlacementItem", menuName = "Placement/Item")]
public class PlacementItemData : ScriptableObject
{
    public string itemName;
    public Sprite icon;
    public GameObject placeholderPrefab;
    public GameObject actualPrefab;
}
