/*
 * Pointer enter, exit, down and up events only set two flags, and Update turns them into a target
 * scale each frame (press wins over hover, otherwise 1). It eases the x scale toward that target
 * and snaps to it once within 0.0005, after which frames do no work.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
	/// <summary>
	/// Subtle hover and press feedback for a control: eases the control's own transform toward
	/// a hover or press scale and back, without overshoot.
	/// </summary>
	public class AtomicCardFX : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
	{
		[Range(1f, 1.1f)] public float hoverScale = 1.025f;
		[Range(0.9f, 1f)] public float pressScale = 0.975f;
		[Range(4, 30)] public float speed = 14;
		private bool _hover, _down;

		private void OnDisable()
		{
			_hover = _down = false;
			transform.localScale = Vector3.one;
		}

		public void OnPointerEnter(PointerEventData eventData) => _hover = true;
		public void OnPointerExit(PointerEventData eventData) { _hover = false; _down = false; }
		public void OnPointerDown(PointerEventData eventData) => _down = true;
		public void OnPointerUp(PointerEventData eventData) => _down = false;

		private void Update()
		{
			float target = _down ? pressScale : _hover ? hoverScale : 1;
			float current = transform.localScale.x;
			if (Mathf.Abs(current - target) < 0.0005f)
			{
				if (current != target) transform.localScale = Vector3.one * target;
				return;
			}
			// The blend fraction 1 - e^(-speed·dt) depends only on elapsed unscaled time, so
			// easing runs at the same rate at any frame rate and even while timeScale is zero. At
			// speed 14 and dt 1/60 about 21% of the remaining gap closes each frame.
			current = Mathf.Lerp(current, target, 1 - Mathf.Exp(-speed * Time.unscaledDeltaTime));
			transform.localScale = new Vector3(current, current, 1);
		}
	}
}
