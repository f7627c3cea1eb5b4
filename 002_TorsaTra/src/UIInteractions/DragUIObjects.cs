/*
 * Lets a UI element be dragged while it keeps the point where it was grabbed. Pointer down stores
 * the start position, the pressed object and the grab offset in canvas space. Once a drag passes
 * dragThreshold pixels, OnDrag cancels the press so the release does not count as a click, and it
 * keeps moving the element.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIInteractions
{
    [RequireComponent(typeof(RectTransform))]
    public class DragUIObjects : MonoBehaviour , IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        private RectTransform rectTransform;
        private Canvas canvas;
        private Vector2 offset;

        [SerializeField]
        private float dragThreshold = 10f; 
        
        private Vector2 initialPointerPos;
        private bool hasDragged;
        private GameObject originalPress;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvas = GetComponentInParent<Canvas>(); 
            if (canvas == null)
            {
                Debug.LogError("UIDraggable attached object must be inside a Canvas.");
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            initialPointerPos = eventData.position;
            hasDragged = false;
            originalPress = eventData.pointerPress;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvas.transform as RectTransform,
                eventData.position,
                eventData.pressEventCamera,
                out Vector2 localPoint);
            // The offset between the element and the pointer lets the element follow without its
            // pivot snapping to the pointer; localPoint is in the canvas rectangle's space.
            offset = (Vector2)rectTransform.localPosition - localPoint;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (canvas == null) return;

            if (!hasDragged && Vector2.Distance(initialPointerPos, eventData.position) > dragThreshold)
            {
                hasDragged = true;
                // Clearing pointerPress and sending pointer-up to the pressed object ends its
                // pressed state, so the event system does not treat the release as a click.
                eventData.pointerPress = null; 
                if (originalPress != null)
                {
                    ExecuteEvents.Execute(
                        originalPress,
                        eventData,
                        ExecuteEvents.pointerUpHandler);
                    
                    originalPress = null;
                }
            }

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, eventData.position, eventData.pressEventCamera, out Vector2 localPoint))
            {
                // The element only moves when the screen point maps onto the canvas plane; a
                // failed mapping leaves it where it was.
                rectTransform.localPosition = localPoint + offset;
            }
        }
        
        public void OnPointerUp(PointerEventData eventData)
        {
        }
    }
}
