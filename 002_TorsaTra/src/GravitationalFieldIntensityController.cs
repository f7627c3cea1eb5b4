/*
 * Tracks m2 as it is dragged: each reported position moves the end of the r line, recentres and
 * rewrites the r label, and moves the V label and V line end to 0.5 below m2. OnEnable runs both
 * updates once, so the labels are correct before any drag.
 */
using TMPro;
using UnityEngine;

public class GravitationalFieldIntensityController : MonoBehaviour
{
    public float distanceFactor = 1000f;
    public float gravitationConstant = 6.6743E-11f;

    public LineRenderer rLineRenderer;
    public LineRenderer vLineRenderer;

    public GameObject m1GO;
    public GameObject m2GO;

    private M2Controller m2Controller;

    public TextMeshProUGUI rText;
    public TextMeshProUGUI vText;    

    public event System.Action<float> OnUpdateDistance;

    private void OnEnable()
    {
        m2Controller = m2GO.GetComponent<M2Controller>();

        m2Controller.OnPositionChange += OnM2ChangesPosition;

        SetR();
        SetV(m2GO.transform.position);
    }

    private void SetR()
    {
        Vector3 p1 = m1GO.transform.position;
        Vector3 p2 = m2GO.transform.position;

        Vector3 middle = (p1 + p2) / 2;

        rText.transform.position = new Vector3(middle.x, middle.y + 0.2f, rText.transform.position.z);

        float distance = Vector3.Distance(p1, p2);

        rText.text = $"r = {distance * distanceFactor:F2}km";

        // Listeners get the raw world distance here; only the label shows the distanceFactor
        // scaling.
        OnUpdateDistance?.Invoke(distance);
    }

    private void OnM2ChangesPosition(Vector3 p)
    {
        rLineRenderer.SetPosition(1, p);

        SetR();

        SetV(p);
    }

    private void SetV(Vector3 vPosition)
    {
        // The V label and line end sit 0.5 units below m2's position.
        Vector3 offset = new Vector3(vPosition.x, vPosition.y - 0.5f, vPosition.z);
        vText.transform.position = offset;
        vLineRenderer.SetPosition(1, offset);

        // Reads m2's transform rather than vPosition; both hold the same point when called from
        // OnM2ChangesPosition.
        float distance = Vector3.Distance(m1GO.transform.position, m2GO.transform.position);
        distance *= distanceFactor;

        // At 2 units the distance is 2000, so V is 6.6743e-11 over 4e6; it is shown in scientific
        // notation so the small value stays readable.
        vText.text = $"V = {gravitationConstant / (distance * distance):E2}";
    }
}
