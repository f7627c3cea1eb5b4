using UnityEngine;
using TMPro;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    public class VelocityGraphUI : MonoBehaviour
    {
        [Header("Container")]
        public RectTransform graphContainer;

        [Header("Grid Visuals (Prefabs)")]
        public GameObject labelTemplateX;
        public GameObject labelTemplateY;
        public GameObject horizontalLineTemplate;
        public GameObject verticalTickTemplate; // For X-axis grid lines

        [Header("Graph Elements")]
        public RectTransform mainLine;
        public RectTransform currentPoint;
        public RectTransform startPoint;
        public RectTransform endPoint;

        // Data State
        private float _timeTotal;
        private float _velMax;
        private float _velMin;

        // Cached screen size values
        private float _graphWidth;
        private float _graphHeight;

        private void Awake()
        {
            // Cache dimensions to avoid LayoutRebuilds
            _graphWidth = graphContainer.sizeDelta.x;
            _graphHeight = graphContainer.sizeDelta.y;

            // Hide templates
            if (labelTemplateX) labelTemplateX.SetActive(false);
            if (labelTemplateY) labelTemplateY.SetActive(false);
            if (horizontalLineTemplate) horizontalLineTemplate.SetActive(false);
            if (verticalTickTemplate) verticalTickTemplate.SetActive(false);
        }

        public void InitializeGraph(float u, float vFinal, float tTotal)
        {
            _timeTotal = tTotal;

            // --- 1. Determine Range & Scaling ---
            if (u < 0 || vFinal < 0)
            {
                // Case A: Moving Backwards
                // Top is Positive Max, Bottom is Negative Max.
                // We calculate the max magnitude to ensure symmetry looks nice.
                float maxMag = Mathf.Max(Mathf.Abs(u), Mathf.Abs(vFinal));
                // Below 0.1 m/s the range would collapse to nearly nothing, so ±12 (10 × 1.2) is
                // drawn instead.
                if (maxMag < 0.1f) maxMag = 10f; // Safety for 0 velocity
                // 20% headroom: a maximum of 20 m/s gives an axis top of 24.
                float padding = maxMag * 1.2f;
                _velMax = padding;   // Top
                _velMin = -padding;  // Bottom
            }
            else
            {
                // Case B: Moving Forwards (Absolute View)
                // Bottom is 0, top is the padded max velocity.
                float maxMag = Mathf.Max(u, vFinal);
                if (maxMag < 0.1f) maxMag = 10f;
                float padding = maxMag * 1.2f;
                _velMax = padding;  // Top
                _velMin = 0f;       // 0 m/s (Bottom)
            }

            // --- 2. Draw The Grid ---
            DrawGridSystem();

            // --- 3. Plot Data Points ---
            // A is relative to Min (which is 0 or -Max)
            Vector2 posA = CoordsToPosition(0f, u);
            Vector2 posB = CoordsToPosition(tTotal, vFinal);

            // --- 4. Setup Objects ---
            if (startPoint) startPoint.anchoredPosition = posA;
            if (endPoint) endPoint.anchoredPosition = posB;

            UpdateLineGeometry(posA, posB);

            // Current Point starts at A
            if (currentPoint)
            {
                currentPoint.gameObject.SetActive(true);
                currentPoint.anchoredPosition = posA;
            }
        }

        private void DrawGridSystem()
        {
            // Clean old grid lines
            foreach (Transform child in graphContainer)
            {
                // Keep persistent children (templates, mainLine, points)
                if (child == labelTemplateX.transform ||
                    child == labelTemplateY.transform ||
                    child == horizontalLineTemplate.transform || // This is a template too!
                    child == verticalTickTemplate.transform ||
                    child == mainLine ||
                    child == currentPoint ||
                    child == startPoint ||
                    child == endPoint)
                    continue;

                Destroy(child.gameObject);
            }

            // --- Y-Axis (Velocity Grid) ---
            int velGridLines = 6; // 6 divisions, 7 lines including both ends

            for (int i = 0; i <= velGridLines; i++)
            {
                float normalizedHeight = (float)i / velGridLines;
                float yPos = normalizedHeight * _graphHeight;

                // Calculate Physical Value for this line
                // If range is -20 to 20, 50% is 0.
                float currentVal = Mathf.Lerp(_velMin, _velMax, normalizedHeight);

                // 1. Horizontal Line
                GameObject line = Instantiate(horizontalLineTemplate, graphContainer);
                line.SetActive(true);
                // Lines go first in draw order so labels, the plot line and the points render on
                // top.
                line.transform.SetAsFirstSibling();
                var lineRect = line.GetComponent<RectTransform>();
                lineRect.anchoredPosition = new Vector2(0, yPos);
                lineRect.sizeDelta = new Vector2(_graphWidth, lineRect.sizeDelta.y);

                // 2. Y Label (Velocity)
                GameObject label = Instantiate(labelTemplateY, graphContainer);
                label.SetActive(true);
                var labelRect = label.GetComponent<RectTransform>();
                labelRect.anchoredPosition = new Vector2(-15f, yPos);

                // Format as integer (e.g. "27", "0", "-27")
                string txt = Mathf.Abs(currentVal) < 0.01f ? "0" : currentVal.ToString("0");

                label.GetComponent<TextMeshProUGUI>().text = txt + "ms<sup>-1</sup>";
            }

            // --- X-Axis (Time Grid) ---
            int timeGridIntervals = 5; // Number of segments

            for (int i = 0; i <= timeGridIntervals; i++)
            {
                float percentage = (float)i / timeGridIntervals;
                float xPos = percentage * _graphWidth;
                float timeVal = percentage * _timeTotal;

                // 1. Vertical Tick
                GameObject tick = Instantiate(verticalTickTemplate, graphContainer);
                tick.SetActive(true);
                var tickRect = tick.GetComponent<RectTransform>();
                // Anchor to X, Y=0
                tickRect.anchoredPosition = new Vector2(xPos, 0f);

                // 2. X Label (Time)
                GameObject label = Instantiate(labelTemplateX, graphContainer);
                label.SetActive(true);
                var labelRect = label.GetComponent<RectTransform>();
                labelRect.anchoredPosition = new Vector2(xPos, -20f); // -20 pushes it below X-axis

                // Format
                string txt = timeVal.ToString("0.0") + "s";

                label.GetComponent<TextMeshProUGUI>().text = txt;
            }
        }

        public void UpdateLivePoint(float currentTime, float currentVel)
        {
            if (!currentPoint) return;

            // Clamp time so point doesn't fly off-screen if animation overshoots slightly
            float plotTime = Mathf.Clamp(currentTime, 0, _timeTotal);

            Vector2 pos = CoordsToPosition(plotTime, currentVel);
            currentPoint.anchoredPosition = pos;
        }

        // --- Math Helpers ---

        private Vector2 CoordsToPosition(float time, float vel)
        {
            // X is linear with time
            float xPixel = (_timeTotal > 0 ? (time / _timeTotal) : 0) * _graphWidth;

            // Y is normalized based on the Dynamic Range (vMax to vMin)
            float yPercent = Mathf.InverseLerp(_velMin, _velMax, vel);
            float yPixel = yPercent * _graphHeight;

            return new Vector2(xPixel, yPixel);
        }

        private void UpdateLineGeometry(Vector2 pointA, Vector2 pointB)
        {
            if (mainLine == null) return;
            Vector2 diff = pointB - pointA;
            float dist = diff.magnitude;
            float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;

            // The bar is stretched to the segment length, placed at its midpoint and rotated to
            // its slope, which needs a centre pivot on mainLine.
            mainLine.sizeDelta = new Vector2(dist, mainLine.sizeDelta.y);
            mainLine.anchoredPosition = pointA + (diff * 0.5f);
            mainLine.localEulerAngles = new Vector3(0, 0, angle);
        }
    }
}
