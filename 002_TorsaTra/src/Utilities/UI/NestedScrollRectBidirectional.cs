/*
 * A ScrollRect meant to sit inside another ScrollRect. It hands scroll and drag input to the outer
 * one once the inner content is already at the edge the input pushes against. Start finds the
 * outer ScrollRect. OnScroll and OnDrag check the normalized positions and either forward the
 * input or handle it themselves. Begin-drag and end-drag events are sent to both.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Utilities.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class NestedScrollRectBidirectional : ScrollRect
	{
		private ScrollRect parentScroll;

		protected override void Start()
		{
			base.Start();

			// The search starts at the parent so that it does not return this component.
			if (parentScroll == null)
				parentScroll = transform.parent.GetComponentInParent<ScrollRect>();
			if (parentScroll == this)
				parentScroll = null;
		}

		public override void OnScroll(PointerEventData data)
		{
			if (parentScroll == null)
			{
				base.OnScroll(data);
				return;
			}

			bool passToParent = false;

			if (vertical && Mathf.Abs(data.scrollDelta.y) > 0f)
			{
				// ScrollRect reports 1 at the top and 0 at the bottom; the 0.001 margins treat
				// nearly-there positions as the edge.
				bool atTop = verticalNormalizedPosition >= 0.999f;
				bool atBottom = verticalNormalizedPosition <= 0.001f;

				if ((atTop && data.scrollDelta.y > 0f) || (atBottom && data.scrollDelta.y < 0f))
				{
					passToParent = true;
				}
			}

			if (horizontal && Mathf.Abs(data.scrollDelta.x) > 0f)
			{
				bool atLeft = horizontalNormalizedPosition <= 0.001f;
				bool atRight = horizontalNormalizedPosition >= 0.999f;

				if ((atLeft && data.scrollDelta.x > 0f) || (atRight && data.scrollDelta.x < 0f))
				{
					passToParent = true;
				}
			}

			if (passToParent)
			{
				parentScroll.OnScroll(data);
			}
			else
			{
				base.OnScroll(data);
			}
		}

		/// <summary>
		/// Begin and end are always forwarded, so the outer view already has drag state whenever
		/// OnDrag routes a frame to it.
		/// </summary>
		public override void OnBeginDrag(PointerEventData eventData)
		{
			if (parentScroll != null)
				parentScroll.OnBeginDrag(eventData);

			base.OnBeginDrag(eventData);
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if (parentScroll != null)
				parentScroll.OnEndDrag(eventData);

			base.OnEndDrag(eventData);
		}

		public override void OnDrag(PointerEventData eventData)
		{
			bool atTop = verticalNormalizedPosition >= 0.999f;
			bool atBottom = verticalNormalizedPosition <= 0.001f;
			bool atLeft = horizontalNormalizedPosition <= 0.001f;
			bool atRight = horizontalNormalizedPosition >= 0.999f;

			bool dragToParent = false;

			if (vertical && Mathf.Abs(eventData.delta.y) > 0f)
			{
				if ((atTop && eventData.delta.y < 0f) || (atBottom && eventData.delta.y > 0f))
				{
					dragToParent = true;
				}
			}

			if (horizontal && Mathf.Abs(eventData.delta.x) > 0f)
			{
				if ((atLeft && eventData.delta.x > 0f) || (atRight && eventData.delta.x < 0f))
				{
					dragToParent = true;
				}
			}

			if (dragToParent && parentScroll != null)
			{
				parentScroll.OnDrag(eventData);
			}
			else
			{
				base.OnDrag(eventData);
			}
		}
	}
}
