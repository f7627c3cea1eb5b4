using System;
using System.Collections.Generic;
using UnityEngine;
using static Utilities.Localization.LocalizationTable;
using Utilities.TextRenderSystem;

/// <summary>
/// A comparison matrix: criteria compared across up to <see cref="MaxTypes"/> types.
/// Several comparisons can be offered from the same popup as tabs.
/// </summary>
[CreateAssetMenu(fileName = "ComparisonData", menuName = "Section/Comparison Data")]
public class ComparisonData : ScriptableObject, ILocalizationSource
{
    /// <summary>Hard cap on the number of types a comparison can hold.</summary>
    public const int MaxTypes = 4;

    /// <summary>What a body row is.</summary>
    public enum RowKind
    {
        /// <summary>A point of comparison, with a cell for every type.</summary>
        Normal = 0,

        /// <summary>A band grouping the rows below it, with one title across the whole width.</summary>
        GroupHeader = 1,
    }

    /// <summary>
    /// One display string, kept in every supported language side by side.
    /// </summary>
    [Serializable]
    public class LocalizedText
    {
        /// <summary>
        /// Stable id <see cref="Loc"/> resolves this string by. Assigned automatically; never edit by hand.
        /// </summary>
        [Tooltip("Stable id Loc resolves this string by. Assigned automatically; never edit by hand.")]
        public string id;

        /// <summary>
        /// Entries in any order; one per language is expected, and GetText returns the first match
        /// so a repeated language hides the later entry.
        /// </summary>
        public List<LanguageText> texts = new List<LanguageText>();

        /// <summary>The text in <paramref name="language"/>, or null when it has not been entered.</summary>
        public string GetText(string language)
        {
            // Linear scan is fine here because a string only carries a handful of languages.
            foreach (LanguageText entry in texts)
            {
                // Null entries can appear in serialized lists after an inspector resize, so they
                // are skipped rather than dereferenced.
                if (entry != null && entry.language == language)
                    return entry.text;
            }

            // Null, not empty, so callers can tell "never entered" apart from a deliberately blank
            // translation.
            return null;
        }

        /// <summary>
        /// The Bangla text where present, falling back to the first non-empty entry.
        /// Empty string when the asset has never been translated.
        /// </summary>
        public string SourceText
        {
            get
            {
                // Bangla is the authored language; an empty Bangla entry falls through to the
                // first non-empty entry in list order.
                string source = GetText("bn");
                if (!string.IsNullOrEmpty(source))
                    return source;

                foreach (LanguageText entry in texts)
                {
                    if (entry != null && !string.IsNullOrEmpty(entry.text))
                        return entry.text;
                }

                return string.Empty;
            }
        }
    }

    /// <summary>One column of the table: a type the criteria are compared against.</summary>
    [Serializable]
    public class TypeColumn
    {
        /// <summary>
        /// Column name; resolved through Resolve like every other string.
        /// </summary>
        public LocalizedText name = new LocalizedText();

        /// <summary>
        /// Column header colour. Fully transparent = use the default palette colour for this column.
        /// </summary>
        [Tooltip("Column header colour. Fully transparent = use the default palette colour for this column.")]
        public Color accent = new Color(0f, 0f, 0f, 0f);
    }

    /// <summary>One criterion across every column, or a band grouping the criteria below it.</summary>
    [Serializable]
    public class Row
    {
        /// <summary>
        /// Defaults to Normal (0), so a newly added row carries a cell per type unless switched.
        /// </summary>
        public RowKind kind;

        /// <summary>
        /// Normal row: the point being compared. Group header: the band's title.
        /// </summary>
        [Tooltip("Normal row: the point being compared. Group header: the band's title.")]
        public LocalizedText criterion = new LocalizedText();

        /// <summary>
        /// One cell per type, same order as <see cref="Types"/>. Kept in step with Types automatically.
        /// </summary>
        [Tooltip("One cell per type, same order as Types. Kept in step with Types automatically.")]
        public List<LocalizedText> cells = new List<LocalizedText>();
    }

    [SerializeField] private LocalizedText title = new LocalizedText();

    [Tooltip("Optional header of the left (criterion) column, e.g. \"Point of difference\". Empty = the generic header.")]
    [SerializeField] private LocalizedText criterionHeader = new LocalizedText();

    [SerializeField] private List<TypeColumn> types = new List<TypeColumn>();
    [SerializeField] private List<Row> rows = new List<Row>();

    /// <summary>Default column accents used when a column's own accent is fully transparent.</summary>
    private static readonly Color[] DefaultAccents =
    {
        new Color(0.55f, 0.84f, 0.78f, 1f),
        new Color(0.60f, 0.76f, 0.95f, 1f),
        new Color(0.98f, 0.76f, 0.52f, 1f),
        new Color(0.77f, 0.67f, 0.93f, 1f),
    };

    /// <summary>
    /// Id → text map, built the first time the lookup is asked for and reset in
    /// <see cref="OnEnable"/>.
    /// </summary>
    private Dictionary<string, LocalizedText> _index;

    /// <inheritdoc cref="title"/>
    public LocalizedText Title => title;

    /// <inheritdoc cref="criterionHeader"/>
    public LocalizedText CriterionHeader => criterionHeader;

    /// <inheritdoc cref="types"/>
    public IReadOnlyList<TypeColumn> Types => types;

    /// <inheritdoc cref="rows"/>
    public IReadOnlyList<Row> Rows => rows;

    /// <summary>Number of type columns, clamped to <see cref="MaxTypes"/>.</summary>
    public int TypeCount => Mathf.Min(types.Count, MaxTypes);

    /// <summary>
    /// Accent for a column's header, falling back to <see cref="DefaultAccents"/> when the
    /// column's own accent is fully transparent or the column does not exist.
    /// </summary>
    public Color GetAccent(int typeIndex)
    {
        // Short-circuit order matters: the bounds check must come before indexing types, and a
        // zero alpha means "no accent chosen".
        if (typeIndex >= 0
            && typeIndex < types.Count
            && types[typeIndex].accent.a > 0f)
        {
            return types[typeIndex].accent;
        }

        // Abs keeps a negative index in range; e.g. index 5 wraps to palette entry 1, index -2 to
        // entry 2.
        return DefaultAccents[Mathf.Abs(typeIndex) % DefaultAccents.Length];
    }

    /// <summary>
    /// Current text for a <see cref="LocalizedText"/>, in the resolved language.
    /// The source text is run through <see cref="MultiLangText.Process"/> first.
    /// </summary>
    public string Resolve(LocalizedText text)
    {
        if (text == null)
            return string.Empty;

        // Process may return null, and Loc.Resolve gets the processed source as its fallback text.
        string source = MultiLangText.Process(text.SourceText) ?? string.Empty;
        return Loc.Resolve(text.id, source);
    }

    /// <summary>
    /// Resolves a string by id across this comparison's fields, for <see cref="Loc"/> to ask
    /// through the registered-source hook.
    /// </summary>
    public bool TryGet(string key, string language, out string text)
    {
        text = null;
        // An unassigned id can never match, so it is rejected before building the index.
        if (string.IsNullOrEmpty(key))
            return false;

        // Built lazily on first lookup; OnEnable clears it so ids regenerated by a re-save are
        // picked up.
        if (_index == null)
            _index = BuildIndex();

        if (!_index.TryGetValue(key, out LocalizedText entry))
            return false;

        // Null when this language was never entered, so Loc falls back to the Bangla source.
        text = entry.GetText(language);
        // An empty translation counts as missing, so Loc uses its fallback instead of showing a
        // blank.
        return !string.IsNullOrEmpty(text);
    }

    private Dictionary<string, LocalizedText> BuildIndex()
    {
        Dictionary<string, LocalizedText> index = new Dictionary<string, LocalizedText>();
        foreach (LocalizedText text in AllTexts())
        {
            // Strings without an id cannot be looked up and are left out of the index.
            if (string.IsNullOrEmpty(text.id))
                continue;

            // TryAdd keeps the earlier entry, so on a clash the text met first in AllTexts order
            // is the one served.
            if (!index.TryAdd(text.id, text))
            {
                Debug.LogWarning($"[{nameof(ComparisonData)}] Duplicate string id '{text.id}' in '{name}'; "
                    + "the first one wins. Re-save the asset to regenerate ids.", this);
            }
        }

        return index;
    }

    /// <summary>
    /// Order is title, criterion header, type names, then each row's criterion and cells; this
    /// order decides which duplicate id wins.
    /// </summary>
    private IEnumerable<LocalizedText> AllTexts()
    {
        if (title != null)
            yield return title;
        if (criterionHeader != null)
            yield return criterionHeader;

        foreach (TypeColumn type in types)
        {
            if (type?.name != null)
                yield return type.name;
        }

        foreach (Row row in rows)
        {
            if (row == null)
                continue;

            if (row.criterion != null)
                yield return row.criterion;

            // Cells past TypeCount are still indexed, though the table only draws the first
            // TypeCount of them.
            foreach (LocalizedText cell in row.cells)
            {
                if (cell != null)
                    yield return cell;
            }
        }
    }

    private void OnEnable()
    {
        // A stale index from an earlier session must be thrown away rather than trusted.
        _index = null;
    }
}
