using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component slot that says which comparison(s) a section or subsection carries.
/// More than one comparison shows as tabs in the popup.
/// </summary>
[DisallowMultipleComponent]
public class ComparisonInfoHolder : MonoBehaviour
{
    /// <summary>
    /// Null and repeated entries are only warned about here; the popup drops nulls when opening.
    /// </summary>
    [Tooltip("Comparisons offered from this section/subsection. More than one shows as tabs in the popup, in this order.")]
    [SerializeField] private List<ComparisonData> comparisons = new List<ComparisonData>();

    /// <summary>Comparisons offered here, in tab order.</summary>
    public IReadOnlyList<ComparisonData> Comparisons => comparisons;

    private void OnValidate()
    {
        for (int i = 0; i < comparisons.Count; i++)
        {
            if (comparisons[i] == null)
            {
                // Null slots are skipped at runtime so they must at least be visible in the
                // inspector instead of silently doing nothing.
                Debug.LogWarning($"[{nameof(ComparisonInfoHolder)}] '{name}' has an empty comparison slot at element {i}; it is ignored.", this);
            }
            else if (comparisons.IndexOf(comparisons[i]) != i)
            {
                Debug.LogWarning($"[{nameof(ComparisonInfoHolder)}] '{name}' lists '{comparisons[i].name}' twice; the repeat is ignored.", this);
            }
        }
    }
}
