/*
 * Shows the distance between the m1 and m2 objects: whenever M2Controller reports a move, the
 * line's far end follows m2, the r label is centred above the midpoint and rewritten, and the
 * scaled distance goes out through OnUpdateDistance.
 */
using PhysicsSubject;
using TMPro;
using UnityEngine;

public class GravitationSectionController : MonoBehaviour
{
    public float distanceFactor = 1000f;
    public float gravitationConstant = 6.6743E-11f;

    private LineRenderer lineRenderer;
    
    public GameObject m1GO;
    public GameObject m2GO;

    private M2Controller m2Controller;

    public TextMeshProUGUI rText;

    public string definition;

    

    public event System.Action<float> OnUpdateDistance;

    private void OnEnable()
    {
        lineRenderer = GetComponent<LineRenderer>();

        m2Controller = m2GO.GetComponent<M2Controller>();

        m2Controller.OnPositionChange += OnM2ChangesPosition;

        SetR();
    }

    private void SetR()
    {
        Vector3 p1 = m1GO.transform.position;
        Vector3 p2 = m2GO.transform.position;

        Vector3 middle = (p1 + p2) / 2;

        // Lifts the label 0.2 units above the midpoint and keeps its own z.
        rText.transform.position = new Vector3(middle.x, middle.y + 0.2f, rText.transform.position.z);

        float distance = Vector3.Distance(p1, p2);

        // Scales world units, e.g. objects 2.5 apart show r = 2500.00.
        distance *= distanceFactor;

        rText.text = $"r = {distance:F2}";

        OnUpdateDistance?.Invoke(distance);
    }

    private void OnM2ChangesPosition(Vector3 p)
    {
        lineRenderer.SetPosition(1, p);

        SetR();
    }

    private void OnDisable()
    {
        // Camera.main is null when no enabled camera is tagged MainCamera.
        if (Camera.main == null)
        {
            return;
        }

        Camera.main.clearFlags = CameraClearFlags.SolidColor;
    }
}
