/*
 * Derives the temperature change ΔT = (L2 − L1) / (L1·α) from the two lengths and writes it to
 * ThermalData.DT. It also builds LaTeX-style strings for the formula and for the result in degrees
 * Celsius.
 */
using UnityEngine;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class FindDTStrategy : ICalculationStrategy
    {
        private float _deltaTemperature;
        public void Calculate(ThermalData data)
        {
            float deltaL = data.L2 - data.L1;
            float denominator = data.L1 * data.Alpha;
            // A zero L1 or α makes the float division yield infinity or NaN instead of throwing.
            // L1 = 50, L2 = 50.3906 and the default α give 30.
            _deltaTemperature = deltaL / denominator;
            data.DT = _deltaTemperature;
        }

        public void UpdateUIState(ThermalUIManager ui)
        {
            ui.SetInteractable(l1: true, l2: true, dl: false, t1: false, t2: false, dt: false);
            ui.SetFormulaObjectsActive(3, 4, 5, false);
            ui.SetActiveFormulaIndex(5);
        }

        public string GetFormulaString(ThermalData d)
        {
            string l1 = $"{d.L1:F4}";
            // In this verbatim interpolated string each doubled brace emits one brace, so the
            // quadrupled braces leave doubled braces around the numerator.
            return $@"$=\frac{{{{\left({d.L2:F4} - {d.L1:F4}\right)}}}} {{{d.Alpha} × {l1}}}$";
        }

        public string GetResultString(ThermalData d)
        {
            string plain = $"= {_deltaTemperature:F4}";
            return $@"{plain}^\circ \mathrm{{C}}";
        }

        public float GetFontSize() => 30f;
    }
}
