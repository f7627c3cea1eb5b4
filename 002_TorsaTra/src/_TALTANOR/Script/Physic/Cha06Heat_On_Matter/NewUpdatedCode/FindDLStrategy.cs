/*
 * Computes the change in length ΔL = α·L1·(T2 − T1) and stores it in ThermalData.DL. It also sets
 * which inputs the UI allows editing and supplies the formula and result text for this mode.
 */
using UnityEngine;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class FindDLStrategy : ICalculationStrategy
    {
        private float _deltal;
        public void Calculate(ThermalData data)
        {
            float tempDiff = data.T2 - data.T1;
            // With the default α of 2.604e-4, L1 = 50 and T2 − T1 = 30, this gives 0.3906.
            float delta = data.Alpha * data.L1 * tempDiff;
            _deltal = delta;
            data.DL = _deltal;
        }

        public void UpdateUIState(ThermalUIManager ui)
        {
            ui.SetInteractable(l1: true, l2: false, dl: false, t1: true, t2: true, dt: false);
            ui.SetFormulaObjectsActive(1, 4, 5, false);
            ui.SetActiveFormulaIndex(1);
        }

        public string GetFormulaString(ThermalData d)
        {
            return $@"={d.Alpha}×{d.L1:F2}×({d.T2:F2}-{d.T1:F2})";
        }

        public string GetResultString(ThermalData d)
        {
            // Reads the value cached by the last Calculate, so Calculate must run before this is
            // called.
            return $"= {_deltal:F4}m";
        }

        public float GetFontSize() => 20f;
    }
}
