/*
 * Lays its children out in two columns or one. The horizontal pass picks the mode from the
 * children's preferred widths, and the vertical passes read that choice, so they rely on the
 * layout system running horizontal before vertical. Each row is as tall as its tallest child, and
 * rows are separated by spacing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Options as a 2-column grid, or a single column when a row would squeeze one below the width its button prefers.</summary>
[AddComponentMenu("Layout/Hud Mcq Option Grid")]
public sealed class HudMcqOptionGrid : LayoutGroup
{
    [SerializeField] private float spacing = 12;

    private bool _twoColumns;

    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();

        float widest = 0;
        foreach (RectTransform child in rectChildren) widest = Mathf.Max(widest, LayoutUtility.GetPreferredSize(child, 0));
        // The preferred width is the widest child plus padding, which is a single-column width;
        // flexible 1 lets the parent widen it.
        SetLayoutInputForAxis(padding.horizontal, widest + padding.horizontal, 1f, 0);
    }

    public override void SetLayoutHorizontal()
    {
        float width = rectTransform.rect.width - padding.horizontal;
        float cell = (width - spacing) * 0.5f;
        // Two columns need at least two children and every child's preferred width within half the
        // width: at width 500 and spacing 12 a cell is 244, so a child preferring 260 forces one
        // column.
        _twoColumns = rectChildren.Count > 1 && cell > 0 && AllFit(cell);

        for (int i = 0; i < rectChildren.Count; i++)
        {
            if (_twoColumns) SetChildAlongAxis(rectChildren[i], 0, padding.left + i % 2 * (cell + spacing), cell);
            else SetChildAlongAxis(rectChildren[i], 0, padding.left, width);
        }
    }

    public override void CalculateLayoutInputVertical()
    {
        float total = padding.vertical;
        int stride = _twoColumns ? 2 : 1, rows = 0;
        // With five children in two columns, i takes 0, 2 and 4, giving three rows, the last
        // holding one child.
        for (int i = 0; i < rectChildren.Count; i += stride) { total += RowHeight(i, stride); rows++; }
        if (rows > 1) total += (rows - 1) * spacing;
        SetLayoutInputForAxis(total, total, 0, 1);
    }

    public override void SetLayoutVertical()
    {
        float y = padding.top;
        int stride = _twoColumns ? 2 : 1;
        for (int i = 0; i < rectChildren.Count; i += stride)
        {
            float height = RowHeight(i, stride);
            for (int c = i; c < Mathf.Min(i + stride, rectChildren.Count); c++) SetChildAlongAxis(rectChildren[c], 1, y, height);
            y += height + spacing;
        }
    }

    private bool AllFit(float cell)
    {
        foreach (RectTransform child in rectChildren) if (LayoutUtility.GetPreferredSize(child, 0) > cell) return false;
        return true;
    }

    private float RowHeight(int first, int count)
    {
        float height = 0;
        for (int i = first; i < Mathf.Min(first + count, rectChildren.Count); i++)
            height = Mathf.Max(height, LayoutUtility.GetPreferredSize(rectChildren[i], 1));
        return height;
    }
}
