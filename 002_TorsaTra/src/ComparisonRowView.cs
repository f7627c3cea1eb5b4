using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One pooled entry of the comparison table: the header row, a body row, or a group header
/// spanning the width. Switching which mode is showing happens here, not on the caller.
///
/// <para>
/// The type cells are a <see cref="ComparisonCellView"/> array because the data asset decides
/// how many of the <see cref="ComparisonData.MaxTypes"/> slots are switched on.
/// </para>
///
/// <para>
/// <b>Prefab wiring</b> on the row root: criterionCell; groupCell; typeCells (array of
/// <see cref="ComparisonData.MaxTypes"/> ComparisonCellView references).
/// </para>
/// </summary>
public class ComparisonRowView : MonoBehaviour
{
    [SerializeField] private ComparisonCellView criterionCell;

    [Tooltip("Full-width band cell. Body rows only; leave empty on the header row.")]
    [SerializeField] private ComparisonCellView groupCell;

    [Tooltip("One per column, ComparisonData.MaxTypes of them. Unused ones are switched off.")]
    [SerializeField] private ComparisonCellView[] typeCells;

    /// <summary>
    /// Missing references are reported here as an error and the call is skipped.
    /// </summary>
    private bool IsWired(bool needsGroup)
    {
        bool wired = criterionCell != null
            && (!needsGroup || groupCell != null)
            && typeCells != null
            && typeCells.Length > 0;

        // Stops at the first null so the error is reported once.
        for (int i = 0; wired && i < typeCells.Length; i++)
            wired = typeCells[i] != null;

        if (!wired)
        {
            Debug.LogError($"{nameof(ComparisonRowView)} on '{name}' is not wired: its criterion cell"
                + $"{(needsGroup ? ", group cell" : "")} and every type cell must be assigned in the prefab.", this);
        }

        return wired;
    }

    /// <summary>
    /// Body row: a criterion and one cell per type. <paramref name="cells"/> is expected to be
    /// in the same order as the data asset's type columns.
    /// </summary>
    public void SetNormal(string criterion, IReadOnlyList<string> cells)
    {
        if (!IsWired(needsGroup: false))
            return;

        // Only touched when present, because the header row leaves groupCell empty.
        if (groupCell != null)
            groupCell.gameObject.SetActive(false);

        criterionCell.gameObject.SetActive(true);
        criterionCell.SetText(criterion);

        // More cells than typeCells are not shown; the loop bound below keeps indexing in range.
        ShowTypeCells(cells.Count);

        for (int i = 0; i < cells.Count && i < typeCells.Length; i++)
            typeCells[i].SetText(cells[i]);
    }

    /// <summary>
    /// Group header row: one title spanning the whole width, in place of every type cell.
    /// </summary>
    public void SetGroup(string title)
    {
        if (!IsWired(needsGroup: true))
            return;

        criterionCell.gameObject.SetActive(false);
        ShowTypeCells(0);

        groupCell.gameObject.SetActive(true);
        groupCell.SetText(title);
    }

    /// <summary>
    /// The header row: criterion label plus each type name, each with its column accent as
    /// the cell's background colour.
    /// </summary>
    public void SetHeader(string criterionLabel, IReadOnlyList<string> typeNames, IReadOnlyList<Color> accents)
    {
        if (!IsWired(needsGroup: false))
            return;

        criterionCell.gameObject.SetActive(true);
        criterionCell.SetText(criterionLabel);

        ShowTypeCells(typeNames.Count);

        for (int i = 0; i < typeNames.Count && i < typeCells.Length; i++)
        {
            typeCells[i].SetText(typeNames[i]);
            // accents must hold at least as many entries as typeNames.
            typeCells[i].SetBackgroundColor(accents[i]);
        }
    }

    /// <summary>
    /// The two layouts - plain row vs group header - want different cells switched on, so the
    /// switch is explicit rather than leaving whatever the pooled instance was last used for.
    /// </summary>
    private void ShowTypeCells(int count)
    {
        for (int i = 0; i < typeCells.Length; i++)
            typeCells[i].gameObject.SetActive(i < count);
    }
}
