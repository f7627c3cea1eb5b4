/*
 * Solves for the final temperature T2 = (L2 − L1)/(α·L1) + T1 and stores it in ThermalData.T2. It
 * also builds the matching LaTeX-style formula and a Celsius result with two decimals.
 */
using UnityEngine;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class FindT2Strategy : ICalculationStrategy
    {
        private float _temparature2;
        public void Calculate(ThermalData data)
        {
            float calc1 = (data.L2 - data.L1) / (data.Alpha * data.L1);
            // With L1 = 50, L2 = 50.3906, T1 = 20 and the default α, the quotient is 30, so T2 =
            // 50.
            _temparature2 = calc1 + data.T1;
            data.T2 = _temparature2;
        }

        public void UpdateUIState(ThermalUIManager ui)
        {
            // T2 is locked here. ThermalVisualizer colours the rod from data.T2, so the colour
            // follows the computed value rather than the user.
            ui.SetInteractable(l1: true, l2: true, dl: false, t1: true, t2: false, dt: false);
            ui.SetFormulaObjectsActive(3, 4, 5, false);
            ui.SetActiveFormulaIndex(3);
        }

        public string GetFormulaString(ThermalData d)
        {
            string l1 = $"{d.L1:F4}";
            return $@"$=\frac{{{{\left({d.L2:F4} - {d.L1:F4}\right)}}}} {{{d.Alpha} × {l1}}}+ {d.T1:F2}$";
        }

        public string GetResultString(ThermalData d)
        {
            string plain = $"= {_temparature2:F2}";
            return $@"{plain}^\circ \mathrm{{C}}";
        }

        public float GetFontSize() => 30f;
    }
}
