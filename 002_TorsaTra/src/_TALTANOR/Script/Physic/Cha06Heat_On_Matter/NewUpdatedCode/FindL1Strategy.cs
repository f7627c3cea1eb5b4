/*
 * Recovers the original length L1 = L2 / (1 + α·(T2 − T1)) and stores it in ThermalData.L1. In
 * this mode L1 and ΔL are the length controls that cannot be edited.
 */
using UnityEngine;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class FindL1Strategy : ICalculationStrategy
    {
        private float _length1;
        
        public void Calculate(ThermalData data)
        {
            float tempDiff = data.T2 - data.T1;
            float coefficient = 1 + (data.Alpha * tempDiff);
            
            // After a reset L2 = 50 with a rise of 30 degrees, so the coefficient is 1.007812 and
            // L1 is about 49.6124.
            _length1 = data.L2 / coefficient;
            data.L1 = _length1;
        }

        public void UpdateUIState(ThermalUIManager ui)
        {
            ui.SetInteractable(l1: false, l2: true, dl: false, t1: true, t2: true, dt: true);
            // Hides objects 0, 5 and 4, after the controller has first re-enabled every object.
            ui.SetFormulaObjectsActive(0, 5, 4, false);
            ui.SetActiveFormulaIndex(2);
        }

        public string GetFormulaString(ThermalData d)
        {
            string l2Str = $"{d.L2:F4}";

            return $@"$=\frac{{{l2Str}}}{{1 + {d.Alpha}\left({d.T2:F4} - {d.T1:F4}\right)}}$";
        }

        public string GetResultString(ThermalData d)
        {
            return $"= {_length1:F4}m";
        }

        public float GetFontSize() => 30f;
    }
}
