using TMPro;
using UnityEngine;

/// <summary>
/// Draws a straight speed-time line from u at t = 0 to v_final at t_total, with a live dot that
/// moves along it.
/// </summary>
public class VelocityGraphUI2 : MonoBehaviour
{
    [Header("Container")]
    public RectTransform graphContainer;

    [Header("Grid Visuals (Prefabs)")]
    public GameObject labelTemplateX;       // Text "2s"
    public GameObject labelTemplateY;       // Text "10"
    public GameObject horizontalLineTemplate; // Grid Line Prefab
    public GameObject verticalTickTemplate;   // Axis Tick Prefab

    [Header("Graph Elements")]
    public RectTransform mainLine;      // The connecting line
    public RectTransform currentPoint;  // Live dot
    public RectTransform startPoint;    // u
    public RectTransform endPoint;      // v / v_final

    private float _timeTotal;
    private float _velMax;
    
    private float _graphWidth;
    private float _graphHeight;

    void Awake()
    {
        // Cache dimensions of the graph area
        _graphWidth = graphContainer.sizeDelta.x;
        // sizeDelta equals the on-screen size only when the container's anchors are not stretched.
        _graphHeight = graphContainer.sizeDelta.y;
        
        // Hide the template grids/labels so only clones appear
        if (labelTemplateX) labelTemplateX.SetActive(false);
        if (labelTemplateY) labelTemplateY.SetActive(false);
        if (horizontalLineTemplate) horizontalLineTemplate.SetActive(false);
        if (verticalTickTemplate) verticalTickTemplate.SetActive(false);
    }

    public void InitializeGraph(float u, float v_final, float t_total)
    {
        // Must be set before CoordsToPosition, which divides by it.
        _timeTotal = t_total;

        // 1. Calculate Dynamic Y-Axis Scale
        // We want the line to ideally sit at 80% height, so we need max > max(u, v)
        float maxVal = Mathf.Max(u, v_final);
        
        // Prevent division by zero or tiny tiny lines
        if (maxVal <= 0.1f) 
            _velMax = 10f; 
        else 
            _velMax = Mathf.Ceil(maxVal * 1.2f);

        // 2. Draw Grid & Axes
        DrawGridSystem();

        // 3. Calculate where the points go
        Vector2 posStart = CoordsToPosition(0f, u);
        // Example: u = 10, v = 0 gives _velMax = ceil(12) = 12, so the start sits at 10/12 of the
        // height. Negative speeds plot below the axis.
        Vector2 posEnd   = CoordsToPosition(t_total, v_final);

        // 4. Update Start/End Points
        if (startPoint) startPoint.anchoredPosition = posStart;
        if (endPoint)   endPoint.anchoredPosition = posEnd;

        // 5. Rotate and Stretch the Main Line
        UpdateLineGeometry(posStart, posEnd);

        // 6. Reset Live Point
        if (currentPoint)
        {
            currentPoint.gameObject.SetActive(true);
            currentPoint.anchoredPosition = posStart;
        }
    }

    private void DrawGridSystem()
    {
        // Clean up old clones (keep templates and key lines)
        foreach (Transform child in graphContainer)
        {
            // The templates are dereferenced without null checks, so all four must be assigned
            // even though Awake tolerates missing ones.
            if (child == labelTemplateX.transform) continue;
            if (child == labelTemplateY.transform) continue;
            if (child == horizontalLineTemplate.transform) continue;
            if (child == verticalTickTemplate.transform) continue;
            
            // Do NOT destroy the lines we are currently using!
            if (child == mainLine) continue; 
            if (child == currentPoint) continue;
            if (child == startPoint) continue;
            if (child == endPoint) continue;

            // Destroy is deferred until the end of the frame, so removing children while iterating
            // over them is allowed here.
            Destroy(child.gameObject);
        }

        // --- A. VERTICAL AXIS (Velocity) ---
        int vDivisions = 5; 
        for (int i = 0; i <= vDivisions; i++)
        {
            // Six lines, from 0 to _velMax inclusive. With _velMax = 12 the labels are 0, 2.4, 4.8
            // and so on, shown rounded as 0, 2, 5, 7, 10, 12.
            float normalizedV = (float)i / vDivisions; // 0.0 to 1.0
            
            float yPos = normalizedV * _graphHeight;
            float velValue = normalizedV * _velMax;

            // 1. Spawn Horizontal Grid Line
            GameObject linePrefab = Instantiate(horizontalLineTemplate, graphContainer);
            linePrefab.SetActive(true);
            // Moved to the front of the child list so the grid renders behind the line and the
            // points.
            linePrefab.transform.SetAsFirstSibling(); // Draw behind lines
            
            RectTransform lineRect = linePrefab.GetComponent<RectTransform>();
            lineRect.anchoredPosition = new Vector2(0, yPos);
            lineRect.sizeDelta = new Vector2(_graphWidth, lineRect.sizeDelta.y);

            // 2. Spawn Y Label
            GameObject label = Instantiate(labelTemplateY, graphContainer);
            label.SetActive(true);
            RectTransform labelRect = label.GetComponent<RectTransform>();
            labelRect.anchoredPosition = new Vector2(-15f, yPos);
            
            TextMeshProUGUI txt = label.GetComponent<TextMeshProUGUI>();
            txt.text = velValue.ToString("0");
        }

        // --- B. HORIZONTAL AXIS (Time) ---
        int tDivisions = 5;
        for (int i = 0; i <= tDivisions; i++)
        {
            float normalizedT = (float)i / tDivisions;

            float xPos = normalizedT * _graphWidth;
            float timeValue = normalizedT * _timeTotal;

            // 1. Spawn Tick
            GameObject tick = Instantiate(verticalTickTemplate, graphContainer);
            tick.SetActive(true);
            RectTransform tickRect = tick.GetComponent<RectTransform>();
            tickRect.anchoredPosition = new Vector2(xPos, 0);

            // 2. Spawn X Label
            GameObject label = Instantiate(labelTemplateX, graphContainer);
            label.SetActive(true);
            RectTransform labelRect = label.GetComponent<RectTransform>();
            labelRect.anchoredPosition = new Vector2(xPos, -20f); 

            TextMeshProUGUI txt = label.GetComponent<TextMeshProUGUI>();
            txt.text = timeValue.ToString("0.0") + "s";
        }
    }

    // =============================================================
    // LIVE UPDATES
    // =============================================================
    public void UpdateLivePoint(float currentTime, float currentVel)
    {
        if (!currentPoint) return;

        // Only time is clamped. A speed above _velMax can place the dot above the graph.
        float clampedT = Mathf.Clamp(currentTime, 0f, _timeTotal);
        Vector2 newPos = CoordsToPosition(clampedT, currentVel);
        currentPoint.anchoredPosition = newPos;
    }

    // =============================================================
    // MATH HELPERS
    // =============================================================
    private Vector2 CoordsToPosition(float time, float vel)
    {
        // Safety checks
        if (_timeTotal <= 0.0001f) _timeTotal = 1f;
        // These guards overwrite the stored scale, so a zero t_total becomes 1 from then on.
        if (_velMax <= 0.0001f) _velMax = 10f;

        // X = (Time / TotalTime) * GraphWidth
        float x = (time / _timeTotal) * _graphWidth;
        
        // Y = (Vel / MaxVel) * GraphHeight
        float y = (vel / _velMax) * _graphHeight;
        
        return new Vector2(x, y);
    }

    private void UpdateLineGeometry(Vector2 pointA, Vector2 pointB)
    {
        if (mainLine == null) return;

        // The line rect is assumed to have a centre pivot: it is placed at the midpoint, widened
        // to the full length, and rotated to the slope.
        Vector2 dir = pointB - pointA;
        float distance = dir.magnitude;
        
        // Calculate angle in degrees
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

        // Set Width (Length)
        mainLine.sizeDelta = new Vector2(distance, mainLine.sizeDelta.y);
        
        // Center it between the two points
        mainLine.anchoredPosition = pointA + (dir * 0.5f); 
        
        // Rotate
        mainLine.localEulerAngles = new Vector3(0, 0, angle);
    }
}
