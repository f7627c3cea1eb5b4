/*
 * Marks the stretch of an elastic between an initial and a final marker. Each x the pull
 * controller reports moves the final marker. When it lies more than 0.1 from the initial marker, a
 * two-point line joins them and the signed difference xi − xf is shown at their midpoint.
 * Otherwise the line, marker and label are hidden.
 */
using TMPro;
using UnityEngine;

public class WorkByElasticForceController : MonoBehaviour
{
    public GameObject xiGO;
    public GameObject xfGO;
    public GameObject pullGO;
    public TextMeshPro resultText;

    private LineRenderer lineRenderer;
    private ObjectPullController pullController;

    public string definition;

    // Start is called before the first frame update
    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        pullController = pullGO.GetComponent<ObjectPullController>();
        pullController.OnPositionChange += UpdateDistance;
        // At start the end marker stays at its own current x.
        UpdateDistance(xfGO.transform.position.x);
    }

    void UpdateDistance(float x)
    {
        xfGO.transform.position = new Vector3(x, xfGO.transform.position.y, xfGO.transform.position.z);

        // The 0.1 dead zone keeps a tiny gap from showing a line and a near-zero label.
        if (Mathf.Abs(xiGO.transform.position.x - xfGO.transform.position.x) > 0.1f)
        {
            lineRenderer.positionCount = 2;
            xfGO.SetActive(true);
            resultText.gameObject.SetActive(true);
            lineRenderer.SetPosition(0, xiGO.transform.position);
            lineRenderer.SetPosition(1, xfGO.transform.position);
            resultText.transform.position = new Vector3((xfGO.transform.position.x + xiGO.transform.position.x) / 2,
                resultText.transform.position.y, resultText.transform.position.z);
            // Example: xi at 0 and xf at 2 shows −2.00.
            resultText.text = $"{(xiGO.transform.position.x - xfGO.transform.position.x):F2}";
        }
        else
        {
            // Zero points clears the drawn line.
            lineRenderer.positionCount = 0;
            xfGO.SetActive(false);
            resultText.gameObject.SetActive(false);
        }
    }
}
