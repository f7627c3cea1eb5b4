using UnityEngine;
using UnityEngine.UI;
using Utilities.Localization;

/// <summary>
/// Generates the HUD language grid's options from LanguageSwitcherController.Languages - one
/// option per language with a code.
///
/// Columns: up to maxColumns, but never more than there are languages, so two options are a
/// row, three are one - five languages fill two rows (3 + 2).
/// GridLayoutGroup's fixed column count keeps that fill generic: whatever order
/// Languages lists them in, they pour left-to-right and wrap.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(GridLayoutGroup))]
public class HudLanguagePanel : MonoBehaviour
{
  [Tooltip("Options per row. The grid is never wider than the number of languages, so two languages stay a compact pair.")]
  [SerializeField, Min(1)] private int maxColumns = 3;

  [SerializeField] private HudLanguageOption optionPrefab;

  private bool _built;

  private void OnEnable()
  {
    if (!_built)
    {
      Build();
    }
  }

  private void Build()
  {
    var switcher = GetComponentInParent<LanguageSwitcherController>(true);
    if (switcher == null || optionPrefab == null)
    {
      Debug.LogWarning($"[HudLanguagePanel] '{name}' needs a LanguageSwitcher above it and an option prefab.", this);
      return;
    }
    // The flag is only set once prerequisites exist, so a failed build is retried on the next
    // enable.
    _built = true; // the grid is built once; later enables reuse it.

    int count = 0;
    foreach (LanguageSwitcherController.Language language in switcher.Languages)
    {
      // Entries without a code are skipped and do not count toward the columns.
      if (string.IsNullOrEmpty(language.code))
      {
        continue;
      }
      HudLanguageOption option = Instantiate(optionPrefab, transform);
      option.Bind(language.code, language.nativeName);
      count++;
    }

    var grid = GetComponent<GridLayoutGroup>();
    grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
    // With no languages the count clamps to 1 column; for example, 2 languages give 2 columns and
    // 5 give 3.
    grid.constraintCount = Mathf.Clamp(count, 1, maxColumns);
  }
}
