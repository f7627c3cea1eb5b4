/*
 * On Start, creates one card from uiItemPrefab for each non-null entry in items, parents it under
 * this transform, passes the entry to the card's Initialize and names the card after the item.
 */
using UnityEngine;

/// <summary>
/// Reads a PlacementItemData array and instantiates one UI card per entry.
/// Each card's UIPlacementItem.Initialize() is called automatically.
/// </summary>
public class UIPlacementListSpawner : MonoBehaviour
{
    [Header("Data Source")]
    [Tooltip("Drag PlacementItemData ScriptableObjects here.")]
    public PlacementItemData[] items;

    [Header("UI")]
    [Tooltip("Prefab that has a UIPlacementItem component on its root.")]
    public GameObject uiItemPrefab;

    // -------------------------------------------------------------------------

    private void Start()
    {
        SpawnItems();
    }

    private void SpawnItems()
    {
        // Stops when items is unset or empty, or when uiItemPrefab is missing, so no cards are
        // created.
        if (items == null || items.Length == 0)
        {
            Debug.LogWarning("[UIPlacementListSpawner] No PlacementItemData assigned in Inspector.");
            return;
        }
        if (uiItemPrefab == null)
        {
            Debug.LogError("[UIPlacementListSpawner] uiItemPrefab is not assigned.");
            return;
        }

        foreach (PlacementItemData item in items)
            CreateCard(item);

        // The count is items.Length, which includes any null entries that CreateCard skipped.
        Debug.Log($"[UIPlacementListSpawner] Spawned {items.Length} item cards.");
    }

    private void CreateCard(PlacementItemData item)
    {
        if (item == null)
        {
            Debug.LogWarning("[UIPlacementListSpawner] Null entry in items array — skipping.");
            return;
        }

        // Parented under this transform, so a layout component here positions the cards.
        GameObject go = Instantiate(uiItemPrefab, transform);
        UIPlacementItem component = go.GetComponent<UIPlacementItem>();

        if (component == null)
        {
            Debug.LogError($"[UIPlacementListSpawner] uiItemPrefab '{uiItemPrefab.name}' is missing a UIPlacementItem component on its root GameObject.");
            // A card without UIPlacementItem on its root is removed right away rather than left
            // without its click behaviour.
            Destroy(go);
            return;
        }

        component.Initialize(item);
        // Named after Initialize, from the entry's itemName.
        go.name = "PlacementCard_" + item.itemName;
    }
}
