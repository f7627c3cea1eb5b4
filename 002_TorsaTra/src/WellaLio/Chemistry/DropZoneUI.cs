/*
 * Acts as a drop target for material cards. It shows a highlight while the pointer is over it, and
 * on a drop it passes the dragged card's materialId to the ExperimentController.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace WellaLio.Chemistry
{
    public class DropZoneUI : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public ExperimentController controller;

        public Image highlight;

        void Start()
        {
            if (highlight)
                highlight.enabled = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (highlight)
                highlight.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (highlight)
                highlight.enabled = false;
        }

        /// <summary>
        /// The drop reaches this zone because MaterialCardUI turns off blocksRaycasts while it is
        /// dragged. A dragged object without a MaterialCardUI is ignored, and controller must be
        /// assigned.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            if (highlight)
                highlight.enabled = false;

            MaterialCardUI card =
                eventData.pointerDrag
                ?.GetComponent<MaterialCardUI>();

            if (card != null)
            {
                controller.AddMaterial(card.materialId);
            }
        }
    }
}
