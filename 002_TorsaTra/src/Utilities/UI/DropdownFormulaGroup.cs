/*
 * Serializable inspector list of formula dropdown options for one formula enum type.
 */
using System;
using UnityEngine;

namespace Utilities.UI
{
    [Serializable]
    public class DropdownFormulaGroup<TEnum> where TEnum : struct, Enum
    {
        [Header("Formula Options")]
        public FormulaDropdownOption<TEnum>[] options;
    }
}
