/*
 * Stretches a rod pivot along Y to show L1 plus half of DL (the exaggeration factor), keeping X
 * and Z at 0.5.
 */
using UnityEngine;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class LengthVisualizer : MonoBehaviour, IVisualizer
    {
        public Transform rodPivot;

        [SerializeField] private float exaggerationFactor = 0.5f;

        public void Apply(ThermalData data)
        {
            if (!rodPivot)
            {
                return;
            }
            float visualLength = data.L1 + (data.DL * exaggerationFactor);
            // The length is divided by 20 and floored at 1, so L1 = 50 with DL = 0.3906 gives
            // about 2.51, while anything under 20 stays at 1.
            rodPivot.localScale = new Vector3(0.5f, Mathf.Max(1f, visualLength / 20f), 0.5f);
        }
    }
}
