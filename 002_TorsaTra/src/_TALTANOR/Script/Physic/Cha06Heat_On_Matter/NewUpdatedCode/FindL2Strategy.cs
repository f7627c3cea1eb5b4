/*
 * Computes the expanded length L2 = L1·(1 + α·(T2 − T1)) and writes it to ThermalData.L2. It also
 * supplies a plain-text formula, written out as L1 + L1·α·ΔT with the inputs shown to two
 * decimals.
 */
using UnityEngine;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class FindL2Strategy : ICalculationStrategy
    {
        private float _length2;
        public void Calculate(ThermalData data)
        {
            float tempDiff = data.T2 - data.T1;
            float coeff = 1 + (data.Alpha * tempDiff);
            // The reset values give 50 × 1.007812 = 50.3906.
            _length2 = data.L1 * coeff;
            data.L2 = _length2;
        }

        public void UpdateUIState(ThermalUIManager ui)
        {
            ui.SetInteractable(l1: true, l2: false, dl: false, t1: true, t2: true, dt: false);
            ui.SetFormulaObjectsActive(1, 4, 5, false);
            ui.SetActiveFormulaIndex(0);
        }

        public string GetFormulaString(ThermalData d) 
        {
            string l1Str = $"{d.L1:F2}";
            // The displayed sum L1 + L1·α·ΔT equals the product computed in Calculate.
            return $@"={l1Str}+({l1Str}×{d.Alpha}×({d.T2:F2}-{d.T1:F2}))";
        }

        public string GetResultString(ThermalData d)
        {
            return $" = {_length2:F4}m";
        }

        public float GetFontSize() => 20f;
    }
}
