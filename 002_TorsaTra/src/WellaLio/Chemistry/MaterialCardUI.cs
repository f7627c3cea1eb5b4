/*
 * Lets a material card be clicked or dragged to add its material. A click calls the controller
 * directly. A drag moves the card with the mouse and then snaps it back to where it sat at Awake,
 * leaving the add to a DropZoneUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WellaLio.Chemistry
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MaterialCardUI
        : MonoBehaviour,
          IBeginDragHandler,
          IDragHandler,
          IEndDragHandler,
          IPointerEnterHandler,
          IPointerExitHandler,
          IPointerClickHandler
    {
        [Header("Data")]
        public string materialId;

        [Header("References")]
        public ExperimentController controller;
        public Image glowImage;

        private RectTransform rect;
        private CanvasGroup group;
        private Vector2 startPos;

        private void Awake()
        {
            rect = GetComponent<RectTransform>();
            group = GetComponent<CanvasGroup>();

            // Saved once here, and OnEndDrag returns the card to this position.
            startPos = rect.anchoredPosition;

            if (glowImage)
                glowImage.enabled = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (glowImage)
                glowImage.enabled = true;

            transform.localScale = Vector3.one * 1.03f;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (glowImage)
                glowImage.enabled = false;

            transform.localScale = Vector3.one;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            controller.AddMaterial(materialId);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            group.alpha = 0.85f;
            // Turning off raycasts lets the pointer hit what lies under the card, so a drop zone
            // there can receive OnDrop.
            group.blocksRaycasts = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Follows Input.mousePosition directly rather than the position in eventData.
            rect.position =
                Input.mousePosition;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            group.alpha = 1f;
            group.blocksRaycasts = true;

            rect.anchoredPosition = startPos;
        }
    }
}
