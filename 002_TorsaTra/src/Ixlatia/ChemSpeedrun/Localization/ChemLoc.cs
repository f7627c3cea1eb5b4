using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Localization
{
    /// <summary>
    /// Language layer for the whole lab UI.
    ///
    /// A key/value string table. Every UI string goes through here so it has a
    /// key and a Shaper pass. TableChanged fires whenever entries are added or
    /// changed, so labels can refresh themselves.
    /// </summary>
    public static class ChemLoc
    {
        private static readonly Dictionary<string, string> Table = new Dictionary<string, string>(256);
        private static readonly HashSet<string> Missing = new HashSet<string>();

        public static IBanglaShaper Shaper = new PassthroughShaper();

        public static event Action TableChanged;

        public static void Register(Dictionary<string, string> entries, bool overwrite = true)
        {
            if (entries == null) return;
            foreach (var kv in entries)
            {
                // With overwrite false, existing entries win and only new keys are added;
                // TableChanged still fires even if nothing changed.
                if (overwrite || !Table.ContainsKey(kv.Key)) Table[kv.Key] = kv.Value;
            }
            if (TableChanged != null) TableChanged();
        }

        public static void Set(string key, string value)
        {
            Table[key] = value;
            if (TableChanged != null) TableChanged();
        }

        public static bool Has(string key) { return key != null && Table.ContainsKey(key); }

        /// <summary>
        /// Resolve a key. A missing key logs one warning and shows as a visible
        /// marker ("&lt;&lt;count_molecules&gt;&gt;") instead of silently
        /// falling back to Latin.
        /// </summary>
        public static string T(string key)
        {
            if (string.IsNullOrEmpty(key)) return string.Empty;
            string value;
            if (!Table.TryGetValue(key, out value))
            {
                // Missing records each key once, so the warning appears once per key until Clear.
                if (Missing.Add(key)) Debug.LogWarning("[ChemLoc] Missing Bangla string for key '" + key + "'.");
                return "<<" + key + ">>";
            }
            return Shaper.Shape(value);
        }

        /// <summary>
        /// Unlike the single-argument overload, a null key here throws from the dictionary.
        /// </summary>
        public static string T(string key, params object[] args)
        {
            string value;
            if (!Table.TryGetValue(key, out value))
            {
                if (Missing.Add(key)) Debug.LogWarning("[ChemLoc] Missing Bangla string for key '" + key + "'.");
                return "<<" + key + ">>";
            }
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] is float)
                    {
                        // Numbers students read belong with the Bengali-digit helper.
                        args[i] = BnNum.Num((float)args[i]);
                    }
                    else if (args[i] is double)
                    {
                        // Doubles are narrowed to float before formatting, so precision beyond
                        // float is lost.
                        args[i] = BnNum.Num((float)(double)args[i]);
                    }
                    else if (args[i] is int)
                    {
                        args[i] = BnNum.Digits(((int)args[i]).ToString());
                    }
                }
            }
            // Args are converted before Format, so numeric format specifiers in the table string
            // apply to strings and have no effect.
            return Shaper.Shape(string.Format(value, args));
        }

        /// <summary>Raw (unshaped) lookup; returns the key itself when it is missing.</summary>
        public static string Raw(string key)
        {
            string value;
            return Table.TryGetValue(key, out value) ? value : key;
        }

        public static void Clear()
        {
            // Does not raise TableChanged, so labels keep their old text until the next change.
            Table.Clear();
            Missing.Clear();
        }
    }
}
