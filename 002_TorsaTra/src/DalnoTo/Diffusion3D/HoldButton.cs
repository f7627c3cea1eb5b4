/*
 * Relays UI pointer presses to onDown, and both release and the pointer leaving the button to
 * onUp, so a hold ends if the pointer slides off.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DalnoTo.Diffusion3D
{
    public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public Action onDown;
        public Action onUp;

        public void OnPointerDown(PointerEventData e) { onDown?.Invoke(); }
        public void OnPointerUp(PointerEventData e) { onUp?.Invoke(); }
        public void OnPointerExit(PointerEventData e) { onUp?.Invoke(); }
    }
}
