/*
 * A UI card that stores one placement item, shows its icon and starts a placement session on the
 * PlacementManager singleton as soon as the pointer goes down on the card.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Attach to each UI list item (card/button).
/// Call Initialize() after instantiating - icon and name are set automatically.
/// </summary>
public class UIPlacementItem : MonoBehaviour,
    IPointerDownHandler, IBeginDragHandler, IDragHandler
{
    [Header("Runtime Data (set via Initialize)")]
    [SerializeField] private PlacementItemData _data;

    [Header("UI References")]
    [SerializeField] private Image _iconImage;

    /// <summary>Called by UIPlacementListSpawner after instantiation.</summary>
    public void Initialize(PlacementItemData itemData)
    {
        _data = itemData;

        // The sprite is set only when the image, the data and the icon all exist. Otherwise the
        // prefab's sprite is kept.
        if (_iconImage != null && _data != null && _data.icon != null)
            _iconImage.sprite = _data.icon;

        if (_iconImage == null)
            Debug.LogWarning($"[UIPlacementItem] No Image component assigned on '{gameObject.name}'.");
    }

    // -------------------------------------------------------------------------

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_data == null)
        {
            Debug.LogWarning($"[UIPlacementItem] OnPointerDown on '{gameObject.name}' but _data is null.");
            return;
        }
        if (PlacementManager.Instance == null)
        {
            Debug.LogError("[UIPlacementItem] PlacementManager.Instance is null. Is it in the scene?");
            return;
        }
        // The session starts on press, not on drag. StartDrag ignores the call while another
        // session is active.
        PlacementManager.Instance.StartDrag(_data);
    }

    /// <summary>
    /// These empty drag handlers make this card receive the drag events, so an ancestor drag
    /// handler such as a ScrollRect does not receive them.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData) { }
    public void OnDrag(PointerEventData eventData) { }
}
