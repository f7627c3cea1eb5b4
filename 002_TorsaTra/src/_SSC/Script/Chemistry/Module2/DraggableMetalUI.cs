/*
 * A UI tile that passes its metal name and sprite to an AlchemistUIController, either on a click
 * or when it is dragged and released over an object tagged DropZone. While dragged, the tile fades
 * and stops blocking raycasts so the pointer can reach whatever lies underneath. On release, the
 * tile snaps back to the anchored position recorded in Start. A lock flag, set by SetLocked or
 * cleared by UnlockAs, makes every pointer handler return early.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Module2
{
    [RequireComponent(typeof(CanvasGroup))]
    public class DraggableMetalUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        [Header("--- Metal Info ---")]
        public string metalName;
        public Sprite metalSprite;

        [Header("--- References ---")]
        public AlchemistUIController forgeController;

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;
        private Vector2 startPos;
        private bool isLocked = false; // Feature: Locking

        void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
            // Recorded only once, so every drag end returns the tile to this spot.
            startPos = rectTransform.anchoredPosition;

            // Auto-Find Controller
            if (forgeController == null)
                forgeController = FindObjectOfType<AlchemistUIController>();
        }

        // 1. CLICK TO ADD (Mobile Friendly)
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isLocked) return;

            forgeController.AddMetal(metalName, metalSprite);
        }

        // 2. DRAG SUPPORT
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (isLocked) return;

            canvasGroup.alpha = 0.7f;
            // Without this, the dragged tile would be the top raycast hit itself, and OnEndDrag
            // would never see a DropZone beneath it.
            canvasGroup.blocksRaycasts = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isLocked) return;
            rectTransform.position = Input.mousePosition;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (isLocked) return;

            canvasGroup.alpha = 1f;
            canvasGroup.blocksRaycasts = true;

            GameObject dropTarget = eventData.pointerCurrentRaycast.gameObject;
            if (dropTarget != null && dropTarget.CompareTag("DropZone"))
            {
                forgeController.AddMetal(metalName, metalSprite);
            }

            // This runs whether or not the drop hit a zone, so the tile always returns home.
            rectTransform.anchoredPosition = startPos;
        }

        public void SetLocked(bool locked)
        {
            isLocked = locked;
            // The forge may lock this tile in its own Start, before this tile's Start has run.
            if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
            // Locked tiles are dimmed to 0.3 alpha and made non-interactable.
            canvasGroup.alpha = locked ? 0.3f : 1f;
            canvasGroup.interactable = !locked;
        }

        public void UnlockAs(string newName, Sprite newSprite)
        {
            metalName = newName;
            // A null sprite keeps the current image and metalSprite, so only the name changes.
            if (newSprite) { GetComponent<Image>().sprite = newSprite; metalSprite = newSprite; }
            SetLocked(false);

            TextMeshProUGUI txt = GetComponentInChildren<TextMeshProUGUI>();
            if (txt != null)
            {
                txt.text = "‡¶ß‡¶æ‡¶§‡ßÅ";
            }
        }
    }
}
