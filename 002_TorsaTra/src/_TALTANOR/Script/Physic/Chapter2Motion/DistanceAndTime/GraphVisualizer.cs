/*
 * Plots distance against time inside a UI RectTransform. A LineRenderer carries the traced curve,
 * a separate RectTransform marks the current sample, and cloned templates build the grid and axis
 * labels. Awake caches the container size and hides the templates. SetupGraph must run before data
 * arrives: it stores the axis maxima that CoordsToPosition divides by, empties the curve and
 * redraws the grid. AddDataPoint then appends curve vertices and UpdateLivePoint moves the marker,
 * both through the same mapping with the origin at bottom-left.
 */
using UnityEngine;
using TMPro;

namespace _TALTANOR.Script.Physic.Chapter2Motion.DistanceAndTime
{
    public class GraphVisualizer : MonoBehaviour
    {
        [Header("Container & Config")]
        public RectTransform graphContainer;
        public LineRenderer curveRenderer;
        public RectTransform currentPoint;

        [Header("Templates (Assign & Hide inside Container)")]
        public GameObject labelTemplateX;
        public GameObject labelTemplateY;
        public GameObject horizontalLineTemplate;
        public GameObject verticalTickTemplate;

        /// <summary>
        /// The container size is read once in Awake and every pixel position is scaled by it, so
        /// later resizes of the container are not picked up.
        /// </summary>
        private float _graphWidth;
        private float _graphHeight;
        /// <summary>
        /// Axis maxima set by SetupGraph; until then they are zero and CoordsToPosition maps every
        /// sample to the origin.
        /// </summary>
        private float _timeMax;
        private float _distMax;

        private void Awake()
        {
            _graphWidth = graphContainer.rect.width;
            _graphHeight = graphContainer.rect.height;

            // Ensure templates are hidden
            if (labelTemplateX) labelTemplateX.SetActive(false);
            if (labelTemplateY) labelTemplateY.SetActive(false);
            if (horizontalLineTemplate) horizontalLineTemplate.SetActive(false);
            if (verticalTickTemplate) verticalTickTemplate.SetActive(false);

            if (curveRenderer)
            {
                // CRITICAL: We are drawing in Local Space (0 to Width/Height)
                curveRenderer.useWorldSpace = false;
            }
        }

        /// <summary>
        /// Resetting positionCount makes each run start with an empty curve; the live marker keeps
        /// its last position until UpdateLivePoint is called.
        /// </summary>
        public void SetupGraph(float maxTime, float maxDistance)
        {
            _timeMax = maxTime;
            _distMax = maxDistance;

            // Clear previous plot
            if (curveRenderer) curveRenderer.positionCount = 0;

            // Draw the grid lines and labels
            DrawGridSystem();
        }

        public void AddDataPoint(float time, float dist)
        {
            if (curveRenderer == null) return;

            // Calculate local position (0,0 is bottom-left)
            Vector2 pos = CoordsToPosition(time, dist);

            // Add to Renderer
            int index = curveRenderer.positionCount;
            // Growing positionCount by one keeps earlier vertices, so the curve holds every
            // AddDataPoint call since the last SetupGraph.
            curveRenderer.positionCount = index + 1;

            // Z = -1 to bring it forward
            curveRenderer.SetPosition(index, new Vector3(pos.x, pos.y, -1f));
        }

        /// <summary>
        /// Moves only the marker and adds nothing to the curve; the mapping assumes the marker is
        /// anchored at the container's bottom-left.
        /// </summary>
        public void UpdateLivePoint(float time, float dist)
        {
            if (currentPoint == null) return;

            Vector2 pos = CoordsToPosition(time, dist);
            currentPoint.anchoredPosition = pos;
        }

        // ----------------------------------------------------
        // INTERNAL DRAWING LOGIC
        // ----------------------------------------------------

        private void DrawGridSystem()
        {
            // 1. Cleanup: Keep only the Master Templates
            foreach (Transform child in graphContainer)
            {
                // Templates, the live marker and any child holding a LineRenderer survive;
                // everything else is a clone from an earlier grid pass.
                if (child.gameObject == labelTemplateX ||
                    child.gameObject == labelTemplateY ||
                    child.gameObject == horizontalLineTemplate ||
                    child.gameObject == verticalTickTemplate ||
                    child == currentPoint)     // Keep the live dot
                    continue;

                // Keep the LineRenderer (it's a component, not child object usually, but safe check)
                if (child.GetComponent<LineRenderer>() != null) continue;

                // Destroy takes effect at the end of the frame, so removing children here does not
                // disturb this foreach.
                Destroy(child.gameObject);
            }

            // 2. Y-Axis Grid (Distance) - 5 Divisions
            int yDivisions = 5;
            // i runs from 0 to 5 inclusive, giving six lines and labels for five divisions, the
            // last at full height.
            for (int i = 0; i <= yDivisions; i++)
            {
                float normalizedH = (float)i / yDivisions;
                // Example with height 300 and _distMax 40: i = 2 gives normalizedH 0.4, yPos 120
                // and the label "16m".
                float yPos = normalizedH * _graphHeight;

                // Distance Value (0 ... DistMax)
                float distVal = Mathf.Lerp(0f, _distMax, normalizedH);

                // Horizontal Grid Line
                if (horizontalLineTemplate)
                {
                    GameObject line = Instantiate(horizontalLineTemplate, graphContainer);
                    line.SetActive(true);
                    // As first sibling the grid line draws behind the labels, the curve and the
                    // marker.
                    line.transform.SetAsFirstSibling();
                    var rt = line.GetComponent<RectTransform>();
                    rt.anchoredPosition = new Vector2(0, yPos);
                    rt.sizeDelta = new Vector2(_graphWidth, rt.sizeDelta.y);
                }

                // Y-Label (Left)
                if (labelTemplateY)
                {
                    GameObject lbl = Instantiate(labelTemplateY, graphContainer);
                    lbl.SetActive(true);
                    var rt = lbl.GetComponent<RectTransform>();
                    rt.anchoredPosition = new Vector2(-25f, yPos);

                    // Format: "40m"
                    string txt = distVal.ToString("0") + "m";
                    lbl.GetComponent<TextMeshProUGUI>().text = txt;
                }
            }

            // 3. X-Axis Grid (Time) - 5 Divisions
            int xDivisions = 5;
            for (int i = 0; i <= xDivisions; i++)
            {
                float normalizedW = (float)i / xDivisions;
                float xPos = normalizedW * _graphWidth;
                // Example with _timeMax 10: i = 3 gives normalizedW 0.6, xPos at 60% of the width
                // and the label "6.0s".
                float timeVal = normalizedW * _timeMax;

                // Vertical Grid Tick (Optional)
                if (verticalTickTemplate)
                {
                    GameObject tick = Instantiate(verticalTickTemplate, graphContainer);
                    tick.SetActive(true);
                    var rt = tick.GetComponent<RectTransform>();
                    rt.anchoredPosition = new Vector2(xPos, 0f);
                }

                // X-Label (Bottom)
                if (labelTemplateX)
                {
                    GameObject lbl = Instantiate(labelTemplateX, graphContainer);
                    lbl.SetActive(true);
                    var rt = lbl.GetComponent<RectTransform>();
                    // Push down slightly
                    rt.anchoredPosition = new Vector2(xPos, -20f);

                    // Format: "10.0s"
                    string txt = timeVal.ToString("0.0") + "s";
                    lbl.GetComponent<TextMeshProUGUI>().text = txt;
                }
            }
        }

        private Vector2 CoordsToPosition(float time, float dist)
        {
            // Safety div by zero
            float xRatio = _timeMax > 0 ? (time / _timeMax) : 0;
            // A non-positive maximum yields a ratio of 0 instead of a division by zero.
            float yRatio = _distMax > 0 ? (dist / _distMax) : 0;

            float xPixel = xRatio * _graphWidth;
            // Only y is clamped to [0, 1], so a time past _timeMax lands right of the grid.
            // Example with maxima 10 and 40 and size 400×300: (5, 50) gives x 200, and y is
            // clamped from 375 to 300.
            float yPixel = Mathf.Clamp01(yRatio) * _graphHeight;

            return new Vector2(xPixel, yPixel);
        }
    }
}
