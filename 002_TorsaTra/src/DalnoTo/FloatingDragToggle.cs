using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DalnoTo
{
    /// <summary>
    /// The intro overlay's floating button: a tap is reported as OnTap, a drag as screen deltas
    /// through OnDragDelta while DragEnabled.
    /// </summary>
    public class FloatingDragToggle : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public event Action OnTap;
        public event Action<Vector2> OnDragDelta;

        public bool DragEnabled { get; set; } = true;

        private bool _dragging;

        public void OnPointerClick(PointerEventData eventData)
        {
            // A press that became a drag is not a tap.
            if (!_dragging) OnTap?.Invoke();
        }

        public void OnBeginDrag(PointerEventData eventData) => _dragging = true;

        public void OnDrag(PointerEventData eventData)
        {
            if (DragEnabled) OnDragDelta?.Invoke(eventData.delta);
        }

        public void OnEndDrag(PointerEventData eventData) => _dragging = false;
    }
}
