/*
 * Holds the TEXDraw fields that display formula steps and fills them from a list of strings.
 * Fields are registered in order, and SetFormulaSteps matches step i to field i. Fields that
 * receive text are shown; the rest are hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using TexDrawLib;

namespace Utilities.UI
{
    public class FormulaSelectorInfoController : MonoBehaviour
    {
        public static FormulaSelectorInfoController Instance { get; private set; }

        [SerializeField] private TMP_Dropdown formulaSelectionDropdown;

        [SerializeField] private List<TEXDraw> formulaTextSteps = new List<TEXDraw>();
        [SerializeField] private List<TEXDraw> calculationResultTextSteps = new List<TEXDraw>();

        private void Awake()
        {
            // Only the first instance is kept; later instances leave Instance unchanged.
            if (Instance == null)
            {
                Instance = this;
            }
        }

        public TMP_Dropdown GetFormulaSelectionDropdown() => formulaSelectionDropdown;

        /// <summary>
        /// Replaces the registered list and drops null fields. The fields argument must not be
        /// null, or the foreach throws.
        /// </summary>
        public void RegisterFormulaFields(IEnumerable<TexDrawLib.TEXDraw> fields)
        {
            formulaTextSteps.Clear();
            foreach (var f in fields)
                if (f != null) formulaTextSteps.Add(f);
        }

        public void RegisterCalculationResultFields(IEnumerable<TexDrawLib.TEXDraw> fields)
        {
            calculationResultTextSteps.Clear();
            foreach (var f in fields)
                if (f != null) calculationResultTextSteps.Add(f);
        }

        /// <summary>
        /// Loops over the registered fields, not the steps. With 3 fields and 2 steps, the third
        /// field is hidden and cleared, and any extra steps are ignored. A null steps list hides
        /// all fields.
        /// </summary>
        public void SetFormulaSteps(IReadOnlyList<string> steps)
        {
            for (int i = 0; i < formulaTextSteps.Count; i++)
            {
                string txt = (steps != null && i < steps.Count) ? steps[i] : null;
                Apply(formulaTextSteps[i], txt);
            }
        }

        private static void Apply(TEXDraw target, string txt)
        {
            if (!target) return;

            bool has = !string.IsNullOrWhiteSpace(txt);
            target.gameObject.SetActive(has);
            target.text = has ? txt : "";
        }
    }
}
