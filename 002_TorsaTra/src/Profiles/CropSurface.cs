/*
 * Turns drags and wheel scrolls over a RectTransform into pan and zoom calls on the cropper. Drag
 * positions become surface-local points, so pan deltas are in the rect's units rather than in
 * screen pixels.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Profiles
{
    /// <summary>
    /// Drag-to-pan, wheel-to-zoom over an explicit rect.
    /// </summary>
    public class CropSurface : MonoBehaviour, IDragHandler, IScrollHandler
    {
        [SerializeField] private PhotoCropper cropper;
        [SerializeField] private RectTransform surface;
        [SerializeField, Min(0.01f)] private float wheelZoom = 0.15f;

        public void OnDrag(PointerEventData eventData)
        {
            // The previous pointer position is position minus delta, and a drag is dropped if
            // either point can't be mapped.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    surface, eventData.position - eventData.delta, eventData.pressEventCamera, out var from))
                return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    surface, eventData.position, eventData.pressEventCamera, out var to))
                return;

            cropper.Pan(to - from);
        }

        public void OnScroll(PointerEventData eventData)
        {
            // Only the sign is used, so every wheel notch zooms by the same wheelZoom step.
            if (eventData.scrollDelta.y != 0f)
                cropper.ZoomBy(Mathf.Sign(eventData.scrollDelta.y) * wheelZoom);
        }
    }
}
