/*
 * Stacks the active children of this RectTransform in one or two columns, like a masonry grid,
 * placing each card in the shorter column (the left one on a tie). Each card is anchored top-left,
 * given the column width, and rebuilt at once so its height is final before the next card is
 * placed. LateUpdate repeats the arrangement only when the panel width, the number of active
 * cards, or any card's height differs from what the last arrangement recorded. The total height
 * goes to the LayoutElement's preferredHeight, so a parent layout can size around the cards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Arranges a page's active child cards into one column or two, and reports the height the
/// arrangement needs through its layout element. Each card's anchors, pivot and width are set here.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(LayoutElement))]
public sealed class HudMcqColumns : MonoBehaviour
{
    [SerializeField]
    private float gap = 28f;

    [Tooltip("The panel is split in two only while each column can be at least this wide.")]
    [SerializeField]
    private float minColumnWidth = 420f;

    private RectTransform _rect;
    private LayoutElement _layout;
    private readonly List<RectTransform> _cards = new List<RectTransform>();
    private readonly List<float> _heights = new List<float>();
    private readonly float[] _bottoms = new float[2];
    /// <summary>
    /// -1 never matches a real width, which is at least 1 by the time Arrange runs, so the first
    /// LateUpdate after enabling arranges.
    /// </summary>
    private float _width = -1f;

    private void Awake()
    {
        _rect = (RectTransform)transform;
        _layout = GetComponent<LayoutElement>();
    }

    private void OnEnable()
    {
        _width = -1f;
    }

    private void LateUpdate()
    {
        // A panel not yet given a width is skipped, so the column width is never worked out from
        // zero.
        if (_rect.rect.width < 1f)
        {
            return;
        }

        CollectCards();
        bool changed = !Mathf.Approximately(_rect.rect.width, _width)
            || _cards.Count != _heights.Count;
        for (int i = 0; !changed && i < _cards.Count; i++)
        {
            changed = !Mathf.Approximately(_cards[i].rect.height, _heights[i]);
        }

        if (changed)
        {
            Arrange();
        }
    }

    private void CollectCards()
    {
        _cards.Clear();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                _cards.Add((RectTransform)child);
            }
        }
    }

    private void Arrange()
    {
        _width = _rect.rect.width;
        // Two columns need at least 2 × 420 + 28 = 868 units. A 900-wide panel gets two columns of
        // (900 − 28) / 2 = 436.
        int count = _width >= 2f * minColumnWidth + gap ? 2 : 1;
        float columnWidth = (_width - gap * (count - 1)) / count;
        _bottoms[0] = _bottoms[1] = 0f;
        _heights.Clear();
        foreach (RectTransform card in _cards)
        {
            // The left column is chosen on a tie, so the first card goes left and the second goes
            // right.
            int column = count == 2 && _bottoms[1] < _bottoms[0] ? 1 : 0;
            card.anchorMin = card.anchorMax = card.pivot = new Vector2(0f, 1f);
            card.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, columnWidth);
            // Rebuilding here makes rect.height reflect the new width before it is added to the
            // column bottom.
            LayoutRebuilder.ForceRebuildLayoutImmediate(card);
            card.anchoredPosition = new Vector2(column * (columnWidth + gap), -_bottoms[column]);
            _bottoms[column] += card.rect.height + gap;
            // These are the heights LateUpdate compares against, recorded after the rebuild.
            _heights.Add(card.rect.height);
        }

        float height = Mathf.Max(_bottoms[0], _bottoms[1]);
        // Each column bottom includes a trailing gap, which is subtracted once; with no cards the
        // height is 0.
        _layout.preferredHeight = _cards.Count == 0 ? 0f : height - gap;
    }
}
