/*
 * Each left-button press starts a new LineDraw line from linePrefab under linesParent. The
 * previous line is detached and disabled at the same time. The live line's distance and
 * displacement are pushed to the chapter UI whenever it adds a point. On release over GraphPaper,
 * the straight segment from that line's first to last point is drawn on this object's own
 * LineRenderer, and the start and end labels are placed below those points. ResetGraph hides the
 * labels, destroys the drawn lines and clears the segment.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class LineManager1 : MonoBehaviour
{
    public GameObject linePrefab;
    public GameObject linesParent;
    private GameObject lastLine;
    
    public GameObject chapterUIDocManagerGO;
    private PhysHscPart1Ch3UIDocManager chapterUIDocManager;
    
    private LineDraw lineDraw;
    
    private LineRenderer displacementLineRenderer;
    private Vector2 displacementPositionStart;
    private Vector2 displacementPositionEnd;
    
    public float displacementLineDrawSpeed = 0.1f;
    
    public GameObject startPointLabel;
    public GameObject endPointLabel;
    
    private bool drawingOnGraph;
    
    private void OnEnable()
    {
        // Fetched in OnEnable so the segment renderer exists before the first press in Update.
        displacementLineRenderer = GetComponent<LineRenderer>();
    }

    private void Start()
    {
        chapterUIDocManager = chapterUIDocManagerGO.GetComponent<PhysHscPart1Ch3UIDocManager>();
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (lastLine != null)
            {
                // Unsubscribing first stops the old line from pushing numbers to the UI. Disabling
                // its LineDraw freezes its points. The segment is cleared because it described the
                // old line.
                lineDraw = lastLine.GetComponent<LineDraw>();
                lineDraw.OnUpdateDistanceAndDisplacement -= UpdateSection1Info;
                lastLine.GetComponent<LineDraw>().enabled = false;
                displacementLineRenderer.positionCount = 0;
            }
            
            // A line is created on every press, even off the paper. It stays empty until the
            // pointer moves over GraphPaper, and it remains under linesParent until ResetGraph.
            lastLine = Instantiate(linePrefab);
            lastLine.transform.parent = linesParent.transform;
            lastLine.SetActive(true);
            lineDraw = lastLine.GetComponent<LineDraw>();
            lineDraw.OnUpdateDistanceAndDisplacement += UpdateSection1Info;
        }
        else if(Input.GetMouseButtonUp(0))
        {
            // A release off the graph paper draws no segment and places no labels.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hitInfo) &&
                hitInfo.collider.gameObject.CompareTag("GraphPaper"))
            {
                DrawDisplacement();
            }
        }
    }

    private void DrawOnGraph(bool b)
    {
        drawingOnGraph = b;
    }

    private void DrawDisplacement()
    {
        displacementPositionStart = lineDraw.GetFirstPosition();
        displacementPositionEnd = lineDraw.GetLastPosition();
        // With fewer than two points both ends are Vector2.zero, so nothing is shown. A stroke
        // that returns exactly to its start is skipped the same way.
        if (displacementPositionStart == displacementPositionEnd)
        {
            return;
        }

        // The label sits 0.25 units below the point and keeps its own z.
        startPointLabel.transform.position = new Vector3(displacementPositionStart.x, displacementPositionStart.y - .25f,
            startPointLabel.transform.position.z);
        startPointLabel.SetActive(true);
        
        endPointLabel.transform.position =
            new Vector3(displacementPositionEnd.x, displacementPositionEnd.y - .25f, endPointLabel.transform.position.z);
        endPointLabel.SetActive(true);

        
        // The segment has no delay: both ends are set in the same frame.
        displacementLineRenderer.positionCount = 2; // Line has 2 points: start and end

        // Set start point
        displacementLineRenderer.SetPosition(0, displacementPositionStart);

        // Set end point
        displacementLineRenderer.SetPosition(1, displacementPositionEnd);
    }
    
    public float GetDistance()
    {
        // Reports the most recently started line, or 0 before any press.
        if (lastLine != null)
        {
            return lastLine.GetComponent<LineDraw>().GetDistance();
        }
        return 0;
    }
    
    public float GetDisplacement()
    {
        if (lastLine != null)
        {
            return lastLine.GetComponent<LineDraw>().GetDisplacement();
        }
        return 0;
    }

    private void UpdateSection1Info()
    {
        // Values are shown with two decimals, so 3.14159 becomes "3.14".
        chapterUIDocManager.UpdateSection1Info(GetDistance().ToString("0.00"), GetDisplacement().ToString("0.00"));
    }

    public void ResetGraph()
    {
        startPointLabel.SetActive(false);
        endPointLabel.SetActive(false);
        foreach (Transform child in linesParent.transform)
        {
            Destroy(child.gameObject);
        }
        
        displacementLineRenderer.positionCount = 0;
    }
    
    private bool IsPointerOverUIObject()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        return results.Count > 0;
    }
}
