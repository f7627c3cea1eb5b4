/*
 * Serializable inspector entry that pairs a dropdown label and an enum formula id with multiline
 * formula strings, one string per set.
 */
using System;
using UnityEngine;

namespace Utilities.UI
{
    [Serializable]
    public class FormulaDropdownOption<TEnum> where TEnum : struct, Enum
    {
        [Header("Dropdown Selection Text")]
        public string selectionText;

        [Header("Formula Enum Id")]
        public TEnum formulaId;

        [Header("Formula Set")]
        [TextArea]
        [Tooltip("All the formula from main to breakdown for each set")]
        public string[] FormulaSets;
    }
}
