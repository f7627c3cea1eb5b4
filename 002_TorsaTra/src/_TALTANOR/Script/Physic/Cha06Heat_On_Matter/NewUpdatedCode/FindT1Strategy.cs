/*
 * Solves for the starting temperature T1 = T2 − (L2 − L1)/(α·L1) and stores it in ThermalData.T1.
 * It also formats LaTeX-style formula and result strings that end in degrees Celsius.
 */
using UnityEngine;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class FindT1Strategy : ICalculationStrategy
    {
        private float _temparature1;
        public void Calculate(ThermalData data)
        {
            float calc1 = (data.L2 - data.L1) / (data.Alpha * data.L1);
            // L1 = 50, L2 = 50.3906, T2 = 50 and the default α give a rise of 30, so T1 = 20. A
            // zero L1 or α yields infinity or NaN.
            _temparature1 = data.T2 - calc1;
            data.T1 = _temparature1;
        }

        public void UpdateUIState(ThermalUIManager ui)
        {
            ui.SetInteractable(l1: true, l2: true, dl: true, t1: false, t2: true, dt: true);
            ui.SetFormulaObjectsActive(2, 4, 5, false);
            ui.SetActiveFormulaIndex(4);
        }

        public string GetFormulaString(ThermalData d)
        {
            string l1 = $"{d.L1:F4}";
            return $@"$={d.T2:F2} -\frac{{{{\left({d.L2:F4} - {d.L1:F4}\right)}}}} {{{d.Alpha} × {l1}}}$";
        }

        public string GetResultString(ThermalData d)
        {
            // The value is interpolated without a format specifier, so it shows the float's
            // default text rather than a fixed number of decimals.
            string plain = $"= {_temparature1}";
            return $@"{plain}^\circ \mathrm{{C}}";
        }

        public float GetFontSize() => 30f;
    }
}
