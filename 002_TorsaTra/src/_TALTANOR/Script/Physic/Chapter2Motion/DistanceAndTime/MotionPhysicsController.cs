/*
 * Simulates one-dimensional motion with constant acceleration and shows it as a moving car, a
 * distance–time graph and a text readout. Start wires the buttons and the scenario dropdown, then
 * resets. While running, Update advances the elapsed time up to maxSimulationTime and recomputes
 * the position s = s0 + ut + ½at² and the velocity v = u + at each frame. Values are read from the
 * text fields into u, a and s0 on reset, on toggle and when a preset is chosen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter2Motion.DistanceAndTime
{
    public class MotionPhysicsController : MonoBehaviour
    {
        [Header("Settings")]
        public float maxSimulationTime = 10f;
        public float maxDistanceScale = 120f;
        public float roadWidthInPixels = 700f;

        [Header("References")]
        public GraphVisualizer graphVisualizer;
        public RectTransform carTransform;

        [Header("UI Inputs")]
        public TMP_Dropdown scenarioDropdown;
        public TMP_InputField inputU;
        public TMP_InputField inputA;
        public TMP_InputField inputS0;
        public Button btnStart;
        public Button btnReset;
        public TextMeshProUGUI txtInfo;

        private bool isRunning = false;
        private float elapsedTime = 0f;
        private float u, a, s0;

        private void Start()
        {
            btnStart.onClick.AddListener(ToggleSimulation);
            btnReset.onClick.AddListener(ResetSimulation);
            scenarioDropdown.onValueChanged.AddListener(_ => OnScenarioChanged());

            ResetSimulation();
        }

        private void Update()
        {
            if (isRunning)
            {
                elapsedTime += Time.deltaTime;

                // Time is pinned to the limit so the last frame plots exactly t =
                // maxSimulationTime. The button then reads "Restart", and the next click starts
                // over.
                if (elapsedTime >= maxSimulationTime)
                {
                    elapsedTime = maxSimulationTime;
                    isRunning = false;
                    btnStart.GetComponentInChildren<TextMeshProUGUI>().text = "Restart";
                }

                CalculateAndVisualize(elapsedTime);
            }
        }

        private void CalculateAndVisualize(float t)
        {
            float currentDistance = s0 + (u * t) + (0.5f * a * t * t);

            float currentVelocity = u + (a * t);

            graphVisualizer.AddDataPoint(t, currentDistance);
            graphVisualizer.UpdateLivePoint(t, currentDistance);

            MoveCar(currentDistance);

            txtInfo.text = $"t: {t:F2}s | s: {currentDistance:F2}m | v: {currentVelocity:F2}m/s";
        }

        private void MoveCar(float currentDistance)
        {
            // Distances from 0 to maxDistanceScale map onto the road from its left edge to its
            // right edge. With the default 120, a distance of 60 m gives ratio 0.5 and x = 0;
            // negative distances stay at the left edge, and anything past 120 stays at the right.
            float ratio = Mathf.Clamp01(currentDistance / maxDistanceScale);

            float startPosX = -roadWidthInPixels / 2f;
            float endPosX = roadWidthInPixels / 2f;

            float currentX = Mathf.Lerp(startPosX, endPosX, ratio);

            carTransform.anchoredPosition =
                new Vector2(currentX, carTransform.anchoredPosition.y);
        }

        public void ToggleSimulation()
        {
            // After a finished run, a click resets and starts again; otherwise it pauses or
            // resumes from the current time.
            if (elapsedTime >= maxSimulationTime)
            {
                ResetSimulation();
                isRunning = true;
            }
            else
            {
                isRunning = !isRunning;
            }

            btnStart.GetComponentInChildren<TextMeshProUGUI>().text =
                isRunning ? "Pause" : "Resume";

            // Inputs are read again on each toggle, so values edited while paused take effect from
            // the current time rather than from zero.
            ParseInputs();
        }

        public void ResetSimulation()
        {
            isRunning = false;
            elapsedTime = 0f;

            btnStart.GetComponentInChildren<TextMeshProUGUI>().text = "Start";
            ParseInputs();

            // The graph is rebuilt with maxSimulationTime and maxDistanceScale before the t = 0
            // point is plotted.
            graphVisualizer.SetupGraph(maxSimulationTime, maxDistanceScale);

            CalculateAndVisualize(0f);
        }

        private void OnScenarioChanged()
        {
            switch (scenarioDropdown.value)
            {
                // At the default 10 s, case 1 reaches 100 m, case 2 reaches 1.2·100 = 120 m (the
                // right edge), case 3 ends at 200 − 100 = 100 m with v = 0, and case 4 goes back
                // from 100 m to 0. Any other index leaves the fields unchanged but still resets.
                case 0: SetInputs(0f, 0f, 40f); break;
                case 1: SetInputs(10f, 0f, 0f); break;
                case 2: SetInputs(0f, 2.4f, 0f); break;
                case 3: SetInputs(20f, -2f, 0f); break;
                case 4: SetInputs(-10f, 0f, 100f); break;
            }

            ResetSimulation();
        }

        private void SetInputs(float _u, float _a, float _s0)
        {
            inputU.text = _u.ToString();
            inputA.text = _a.ToString();
            inputS0.text = _s0.ToString();
            ParseInputs();
        }

        private void ParseInputs()
        {
            // A field that fails to parse sets that parameter to 0.
            float.TryParse(inputU.text, out u);
            float.TryParse(inputA.text, out a);
            float.TryParse(inputS0.text, out s0);
        }
    }
}
