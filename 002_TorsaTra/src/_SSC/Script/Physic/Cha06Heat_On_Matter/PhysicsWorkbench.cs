/*
 * Simulates linear thermal expansion for two rods of the same length, heated from a start
 * temperature t1 to the slider temperature. The reference rod uses a fixed coefficient, and the
 * experiment rod takes its coefficient from the material dropdown. Every slider or dropdown change
 * runs UpdateSimulation, which recolours both rods, stretches their zoom copies, writes ΔL and the
 * final length, and adds one point to a line graph of ΔL against ΔT. LoadProblem sets up a worked
 * problem, and ResetWorkbench returns to a 0–100 range with an empty graph.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _SSC.Script.Physic.Cha06Heat_On_Matter
{
    public class PhysicsWorkbench : MonoBehaviour
    {
        [Header("UI")]
        public Slider tempSlider;
        public Slider lengthSlider;
        public TMP_Dropdown materialDropdown;
        public TMP_Text tempText;
        public TMP_Text lenText;
        public TMP_Text deltaText;
        public TMP_Text l2Text;

        [Header("Rods")]
        public Transform rodReference;
        public Transform rodExperiment;
        public Transform zoomReference;
        public Transform zoomExperiment;

        [Header("Graph")]
        public LineRenderer graphLine;

        /// <summary>
        /// Start temperature; it stays 0 until LoadProblem sets it, and ResetWorkbench sets it back
        /// to 0.
        /// </summary>
        private float t1;
        private bool problemMode = false;
        /// <summary>
        /// Holds every point added so far; only ResetWorkbench clears it, so the line grows by one
        /// point on each update.
        /// </summary>
        private List<Vector3> graphPoints = new List<Vector3>();

        void Start()
        {
            tempSlider.onValueChanged.AddListener((_) => UpdateSimulation());
            lengthSlider.onValueChanged.AddListener((_) => UpdateSimulation());
            materialDropdown.onValueChanged.AddListener((_) => UpdateSimulation());

            SetupGraph();
            UpdateSimulation();
        }

        void UpdateSimulation()
        {
            float finalTemp = tempSlider.value;
            float length = lengthSlider.value;
            // Clamped at zero, so a slider value below t1 shows no contraction: with t1 36.89 and
            // the slider at 30, ΔT is 0.
            float deltaT = Mathf.Max(0, finalTemp - t1);

            tempText.text = finalTemp.ToString("F1");
            lenText.text = length.ToString("F1");

            float alphaRef = 1.1e-5f;
            float deltaL_ref = length * alphaRef * deltaT;
            ApplyRodVisual(rodReference, zoomReference, deltaL_ref, Color.gray);

            float alphaExp = GetAlpha();
            float deltaL_exp = length * alphaExp * deltaT;
            ApplyRodVisual(rodExperiment, zoomExperiment, deltaL_exp, HeatColor(deltaT));

            float l2_exp = length + deltaL_exp;
            deltaText.text = deltaL_exp.ToString("F4") + " m";
            l2Text.text = l2_exp.ToString("F4") + " m";

            UpdateGraph(deltaT, deltaL_exp * 1000f);
        }

        void ApplyRodVisual(Transform rod, Transform zoom, float expansion, Color col)
        {
            rod.GetComponent<Renderer>().material.color = col;
            zoom.GetComponent<Renderer>().material.color = col;

            float amplification = 5000f;
            // Example: ΔL 0.033 m gives an x scale of 1 + 0.033 × 5000 = 166, and zero expansion
            // leaves the scale at 1.
            float zoomX = 1f + (expansion * amplification);
            zoom.localScale = new Vector3(zoomX, 1f, 1f);
        }

        Color HeatColor(float temp)
        {
            // Receives ΔT, not the absolute temperature: 0 gives blue, 50 gives the midpoint and
            // 100 or more gives full red.
            float t = Mathf.Clamp01(temp / 100f);
            return Color.Lerp(Color.blue, Color.red, t);
        }

        float GetAlpha()
        {
            // The dropdown index picks the coefficient per kelvin; any index past 3 falls back to
            // the option 0 value, which is also the reference rod's coefficient.
            switch (materialDropdown.value)
            {
                case 0: return 1.1e-5f;
                case 1: return 1.7e-5f;
                case 2: return 2.3e-5f;
                case 3: return 0.9e-5f;
                default: return 1.1e-5f;
            }
        }

        public void LoadProblem()
        {
            // t1 is set before the sliders, so any updates their change events trigger already use
            // it. Example: ΔT = 66.89 − 36.89 = 30, so ΔL = 100 × 1.1e-5 × 30 = 0.033 m and L2 =
            // 100.033 m.
            problemMode = true;
            t1 = 36.89f;
            lengthSlider.value = 100f;
            tempSlider.minValue = 30f;
            tempSlider.maxValue = 80f;
            tempSlider.value = 66.89f;
            materialDropdown.value = 0;
            UpdateSimulation();
        }

        void SetupGraph()
        {
            graphLine.positionCount = 0;
            graphLine.widthMultiplier = 0.02f;
        }

        void UpdateGraph(float x, float y)
        {
            // ΔT 30 and ΔL 33 mm plot at (1.5, 3.3).
            Vector3 p = new Vector3(x * 0.05f, y * 0.1f, 0);
            graphPoints.Add(p);
            graphLine.positionCount = graphPoints.Count;
            graphLine.SetPositions(graphPoints.ToArray());
        }

        public void ResetWorkbench()
        {
            problemMode = false;
            t1 = 0f;
            // The range is widened before the value is set to 0 so the slider is not clamped by
            // the 30–80 problem range; length and material are left unchanged.
            tempSlider.minValue = 0f;
            tempSlider.maxValue = 100f;
            tempSlider.value = 0f;
            graphPoints.Clear();
            graphLine.positionCount = 0;
            UpdateSimulation();
        }
    }
}
