using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
	/// <summary>Rows of content-sized cells: every child is placed after the previous one until it
	/// would cross the right edge, the tallest child sets the row height, and every cell in a
	/// row is centred on that height. Unlike HorizontalLayoutGroup or GridLayoutGroup,
	/// each child's own preferred width drives the layout.</summary>
	public class AtomicFlowLayout : LayoutGroup
	{
		public float spacingX = 8, spacingY = 8;

		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			// The minimum width is the widest single child; the preferred width is every child on
			// one row with spacing.
			float min = 0, pack = 0;
			for (int i = 0; i < rectChildren.Count; i++)
			{
				float w = LayoutUtility.GetPreferredWidth(rectChildren[i]);
				min = Mathf.Max(min, w);
				pack += w + (i > 0 ? spacingX : 0);
			}
			SetLayoutInputForAxis(min + padding.horizontal, pack + padding.horizontal, -1, 0);
		}

		public override void CalculateLayoutInputVertical()
		{
			// The height depends on the current width, so it comes from a dry run of the wrap
			// rather than a sum over children.
			float height = Run(false);
			SetLayoutInputForAxis(height, height, -1, 1);
		}
		public override void SetLayoutHorizontal() => Run(true);
		/// <summary>
		/// Both axes are placed in one full pass, so the row centring uses the final row height.
		/// </summary>
		public override void SetLayoutVertical() => Run(true);

		private float Run(bool apply)
		{
			float maxW = Mathf.Max(1, rectTransform.rect.width - padding.horizontal);
			float x = 0, rowY = padding.top, rowH = 0;
			int rowStart = 0;
			// The loop runs one step past the last child, so the final row is flushed by the same
			// code as the others.
			for (int i = 0; i <= rectChildren.Count; i++)
			{
				bool past = i == rectChildren.Count;
				// A child wider than the row is clamped to the row width, so it sits alone on its
				// own row.
				float w = past ? 0 : Mathf.Min(LayoutUtility.GetPreferredWidth(rectChildren[i]), maxW);
				// The x > 0 test keeps a row from ever being empty: the first child always goes on
				// the row, even if it alone overflows.
				if (past || (x > 0 && x + w > maxW))
				{
					if (apply)
						for (int r = rowStart; r < i; r++)
						{
							RectTransform child = rectChildren[r];
							float h = LayoutUtility.GetPreferredHeight(child);
							// Vertical positions are set only when a row closes, because its
							// height is known only after its last child.
							SetChildAlongAxis(child, 1, rowY + (rowH - h) * 0.5f, h);
						}
					if (past) break;
					rowY += rowH + spacingY;
					x = 0;
					rowH = 0;
					rowStart = i;
				}
				RectTransform t = rectChildren[i];
				if (apply) SetChildAlongAxis(t, 0, padding.left + x, w);
				rowH = Mathf.Max(rowH, LayoutUtility.GetPreferredHeight(t));
				x += w + spacingX;
			}
			// The total height drops the trailing spacing: rows of 20 and 30 with spacingY 8 and
			// no padding give 58.
			return rowY + rowH + padding.bottom;
		}
	}
}
