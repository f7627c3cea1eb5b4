/*
 * Holds the lengths, temperatures and expansion coefficient as a ScriptableObject asset that the
 * controller, strategies and visualizers read and write.
 */
using UnityEngine;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    [CreateAssetMenu(fileName = "ThermalData", menuName = "ThermalData/ThermalData")]
    public class ThermalData : ScriptableObject
    {
        [Header("Length")]
        public float L1;
        public float L2;
        public float DL;

        [Header("Temperature")]
        public float T1;
        public float T2;
        public float DT;

        [Header("Material (Scientific Notation)")]
        public float AlphaCoefficient = 2.604f;
        public int AlphaExponent = -4;

        /// <summary>
        /// Alpha is rebuilt from the coefficient and exponent on each read; the defaults give 2.604
        /// × 10^-4 = 0.0002604.
        /// </summary>
        public float Alpha => AlphaCoefficient * Mathf.Pow(10, AlphaExponent);

        /// <summary>
        /// Restores lengths and temperatures only; the coefficient and exponent keep whatever
        /// values were last entered.
        /// </summary>
        public void ResetData()
        {
            L1 = 50f;
            L2 = 50f;
            DL = 0f;
            T1 = 20f;
            T2 = 50f;
            DT = 0f;
        }
    }
}
