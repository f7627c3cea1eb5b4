/*
 * Scales a cube uniformly by the cube root of an exaggerated length ratio L2/L1, so the cube's
 * volume grows in step with the scaled ratio.
 */
using UnityEngine;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class VolumeVisualizer : MonoBehaviour, IVisualizer
    {
        public Transform cubePivot;
        [SerializeField] private float exaggerationFactor = 3f;

        public void Apply(ThermalData data)
        {
            if (!cubePivot)
            {
                return;
            }
            float volumeRatio = data.L2 / data.L1;
            
            // With L1 = 50 and L2 = 50.3906, the ratio 1.0078 becomes 1.0234, whose cube root
            // gives a scale of about 1.0077. The floor of 0.01 keeps the base positive.
            float scaledRatio = 1f + (volumeRatio - 1f) * exaggerationFactor;
            scaledRatio = Mathf.Max(0.01f, scaledRatio);

            float cubeScale = Mathf.Pow(scaledRatio, 1f/3f);

            // A zero L1 gives an infinite or NaN ratio that passes through Max and Pow, so the
            // scale falls back to 1.
            if (float.IsNaN(cubeScale) || float.IsInfinity(cubeScale)) 
            {
                cubeScale = 1f;
            }
            
            cubePivot.transform.localScale = new Vector3(cubeScale, cubeScale, cubeScale);
        }
    }
}
