using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utilities.Localization
{
    /// <summary>
    /// A per-chapter localization table authored as a ScriptableObject.
    /// It is registered with <see cref="Loc"/> as a source while in use.
    /// </summary>
    [CreateAssetMenu(fileName = "LocalizationTable", menuName = "Localization/Chapter Table")]
    public class LocalizationTable : ScriptableObject
    {
        [Serializable]
        public class LanguageText
        {
            [Tooltip("Language code: bn, en, hi, fr, es ...")]
            public string language;

            [TextArea(1, 8)]
            public string text;
        }

        [Serializable]
        public class Entry
        {
            public string key;

            [Tooltip("Where the string appears. Shown to translators in the CSV.")]
            [TextArea(1, 3)]
            public string context;

            public List<LanguageText> texts = new List<LanguageText>();

            /// <summary>
            /// This returns the first text whose code matches, or null when no text matches. It
            /// compares codes exactly and does not fall back to another language.
            /// </summary>
            public string GetText(string language)
            {
                foreach (LanguageText candidate in texts)
                    if (candidate != null && candidate.language == language)
                        return candidate.text;

                return null;
            }
        }

        [SerializeField] private List<Entry> entries = new List<Entry>();
        public IReadOnlyList<Entry> Entries => entries;

        private Dictionary<string, Entry> _index;
        private TableLocalizationSource _source;

        /// <summary>Wrapper registered with <see cref="Loc"/> for this table.</summary>
        public ILocalizationSource Source => _source ?? (_source = new TableLocalizationSource(this));
        public bool TryGetEntry(string key, out Entry entry)
        {
            // The index is built lazily on first lookup. OnEnable clears it, so the next lookup
            // rebuilds it from the edited rows.
            if (_index == null) _index = BuildIndex();
            return _index.TryGetValue(key, out entry);
        }

        public bool TryGetText(string key, string language, out string text)
        {
            text = null;
            // A missing key, a missing entry, or an empty text all count as a miss. The text can
            // be null or empty on a miss, but callers should rely only on the return value.
            return !string.IsNullOrEmpty(key) && TryGetEntry(key, out Entry entry)
                && !string.IsNullOrEmpty(text = entry.GetText(language));
        }

        private Dictionary<string, Entry> BuildIndex()
        {
            var index = new Dictionary<string, Entry>(entries.Count);
            foreach (Entry entry in entries)
            {
                if (entry == null || string.IsNullOrEmpty(entry.key)) continue;
                // When two entries share a key, the first one in list order is kept and later ones
                // only produce a warning.
                if (!index.TryAdd(entry.key, entry))
                    Debug.LogWarning($"[LocalizationTable] Duplicate key '{entry.key}' in '{name}'; the first entry wins.", this);
            }

            return index;
        }

        // Drop the cached index whenever the asset is (re)loaded so edited rows are picked up.
        private void OnEnable() => _index = null;
    }

    public sealed class TableLocalizationSource : ILocalizationSource
    {
        private readonly LocalizationTable _table;
        public TableLocalizationSource(LocalizationTable table) => _table = table;

        public bool TryGet(string key, string language, out string text)
        {
            text = null;
            return _table != null && _table.TryGetText(key, language, out text);
        }
    }

    public class LocalizationTableRegistrar : MonoBehaviour
    {
        [SerializeField] private LocalizationTable[] tables;
        private LocalizationTable[] _acquired;

        private void OnEnable()
        {
            // The array that was registered is remembered, so OnDisable releases exactly those
            // tables even if the serialized field changes in between.
            _acquired = tables;
            if (_acquired == null) return;

            foreach (LocalizationTable table in _acquired)
                LocalizationTableRegistry.Acquire(table);
        }

        private void OnDisable()
        {
            if (_acquired == null) return;

            foreach (LocalizationTable table in _acquired)
                LocalizationTableRegistry.Release(table);
            _acquired = null;
        }
    }

    /// <summary>
    /// Registers localization tables with <see cref="Loc"/> while they are in use.
    /// <para>
    /// Reference-counted per table: the first acquire registers the table's source,
    /// the last release unregisters it.
    /// </para>
    /// </summary>
    public static class LocalizationTableRegistry
    {
        private static readonly Dictionary<LocalizationTable, int> _refCounts = new Dictionary<LocalizationTable, int>();

        public static void Acquire(LocalizationTable table)
        {
            if (table == null) return;

            // A missing table yields a count of 0. Only the move from 0 to 1 registers the source.
            _refCounts.TryGetValue(table, out int count);
            _refCounts[table] = count + 1;

            if (count == 0)
                Loc.RegisterSource(table.Source);
        }

        public static void Release(LocalizationTable table)
        {
            if (table == null || !_refCounts.TryGetValue(table, out int count))
                return;

            if (count > 1)
            {
                _refCounts[table] = count - 1;
                return;
            }

            _refCounts.Remove(table);
            // The same cached Source instance that was registered is passed here, so unregistering
            // matches it.
            Loc.UnregisterSource(table.Source);
        }

        /// <summary>
        /// Domain reloads skip static field initializers, so the counts of one
        /// play session would survive into the next. Reset at subsystem registration.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() => _refCounts.Clear();
    }
}
