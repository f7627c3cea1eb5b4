/*
 * Shows a box sliding down a slope whose angle the user drags, and draws the distance s, the
 * height h and the work done. Dragging sets α and θ = 90° − α, and puts the box and markers back
 * at the start point. Setting start hands the box to physics and locks the angle. After that, Work
 * redraws the triangle and texts every frame until SlidingBox reports the last position, which
 * freezes the far corner. Setting reset restores the start state and unlocks the angle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InclinedPlaneSlideDownController : MonoBehaviour
{
    public Image alphaAngleImage;
    public DragAngleControl dragAngleControl;
    public TextMeshProUGUI alphaAngleText;
    public float thetaAngle;
    public GameObject hPositionGO;
    public GameObject sLabelGO;
    public GameObject hLabelGO;
    public LineRenderer lineRenderer;
    public Image thetaAngleImage;
    public GameObject thetaAngleGO;
    public GameObject boxGO;
    public Transform boxInitPosition;
    public Transform boxLastPosition;
    public TextMeshProUGUI thetaAngleText;
    public TextMeshProUGUI sText;
    public TextMeshProUGUI hText;
    public TextMeshProUGUI wText;
    private float s;
    private float w;
    private SlidingBox slidingBox;
    private Vector3 position2;
    private bool reachedLastPosition;
    public bool reset;
    public float m = 10.0f; // Mass (kg)
    public float g = 9.81f; // Gravity
    public volatile bool start;
    public volatile bool started;
    public GameObject fGO;
    

    void Start()
    {
        dragAngleControl.OnRotate += OnRotateUpdate;
        this.slidingBox = boxGO.GetComponent<SlidingBox>();
        slidingBox.OnReachLastPosition += ReachedLastPosition;
        Reset();
    }

    /// <summary>
    /// Stores the reported end point at the triangle's depth and stops Work from tracking the box
    /// any further.
    /// </summary>
    private void ReachedLastPosition(Vector3 vector)
    {
        this.position2 = new Vector3(vector.x,vector.y, hPositionGO.transform.position.z);
        reachedLastPosition = true;
    }

    /// <summary>
    /// The angle comes from the z rotation of the drag control. For example, α = 30° gives θ = 60°
    /// and a θ fill of 60/360 ≈ 0.17. Each rotation also puts the box, the θ marker and the force
    /// marker back at the start point.
    /// </summary>
    void OnRotateUpdate(Vector3 vector)
    {
        this.alphaAngleImage.fillAmount = vector.z / 360.0f;
        this.alphaAngleText.text = string.Format("α = {0:F2}°", vector.z);

        this.thetaAngle = 90f - vector.z;
        this.thetaAngleImage.fillAmount = this.thetaAngle / 360.0f;
        this.thetaAngleText.text = string.Format("θ = {0:F2}°", this.thetaAngle);
        hPositionGO.transform.Rotate(boxInitPosition.transform.position, this.thetaAngle);
        boxGO.transform.position = boxInitPosition.position;
        boxGO.transform.rotation = boxInitPosition.rotation;
        thetaAngleGO.transform.position = new Vector3(boxInitPosition.transform.position.x, boxInitPosition.transform.position.y, hPositionGO.transform.position.z);
        thetaAngleGO.transform.rotation = boxInitPosition.rotation;
        fGO.transform.position = new Vector3(boxInitPosition.position.x, boxInitPosition.position.y, fGO.transform.position.z);
    }
    
    /// <summary>
    /// The flags are read in this order, so a frame that sets start also runs Work at once, and a
    /// reset in the same frame is applied last.
    /// </summary>
    void Update()
    {
        if(start) {
            StartSimulation();
        }
        if(started) {
            Work();
        }
        if (reset)
        {
            ResetSimulation();
        }
    }

    void ResetSimulation()
    {
        started = false;
        Reset();
        reset = false;
        dragAngleControl.enabled = true;
    }

    /// <summary>
    /// Turning off isKinematic lets physics slide the box. Disabling the drag control keeps the
    /// angle fixed during the slide.
    /// </summary>
    void StartSimulation()
    {
        boxGO.GetComponent<Rigidbody>().isKinematic = false;
        start = false;
        started = true;
        dragAngleControl.enabled =  false;
        sLabelGO.SetActive(true);
        hLabelGO.SetActive(true);
    }

    /// <summary>
    /// The line must have at least four points. It traces start, box (or frozen end point), height
    /// corner, and back to start. The height corner sits below the start point at the box's current
    /// height. The s and h labels sit at the midpoints of their sides.
    /// </summary>
    void Work()
    {
        Vector3 position1 = boxGO.transform.position;
        Vector3 pos1 = (boxInitPosition.position + position1) / 2;
        pos1.z = hPositionGO.transform.position.z;
        Vector3 pos2 = (boxInitPosition.position + hPositionGO.transform.position) / 2;
        pos2.z = pos1.z;
        Vector3 pos3 = new Vector3(boxInitPosition.position.x, boxInitPosition.position.y, hPositionGO.transform.position.z);
        // Until the end is reached, the height corner and the far corner follow the box. After
        // that they stay where ReachedLastPosition left them, so s and h stop growing.
        if (!reachedLastPosition) {
            hPositionGO.transform.position = new Vector3(boxInitPosition.transform.position.x, position1.y, hPositionGO.transform.position.z);
            this.position2 = new Vector3(position1.x, position1.y, hPositionGO.transform.position.z);
        }
        lineRenderer.SetPosition(0, pos3);
        lineRenderer.SetPosition(1, position2);
        lineRenderer.SetPosition(2, hPositionGO.transform.position);
        lineRenderer.SetPosition(3, pos3);


        sLabelGO.transform.position = pos1;
        hLabelGO.transform.position = pos2;


        // After the end is reached, the frozen point takes the box's z, so only its x and y add to
        // s.
        s =  Vector3.Distance(boxInitPosition.transform.position,
                reachedLastPosition ? new Vector3(position2.x, position2.y, position1.z) : position1);
        this.sText.text = string.Format("s = {0:F2}", s);
        this.hText.text = string.Format("h = {0:F2}", Vector3.Distance(
            boxInitPosition.transform.position,
            hPositionGO.transform.position));

        fGO.transform.position = new Vector3(position1.x, position1.y, fGO.transform.position.z);
        this.wText.text = string.Format("W = {0:F2}", GetWork());
    }

    object GetWork()
    {
        // W = m·g·s·cos θ. With m = 10, g = 9.81, s = 2 and θ = 60°, this gives 10·9.81·2·0.5 =
        // 98.1.
        float w = m * g * s * Mathf.Cos(thetaAngle * Mathf.Deg2Rad);
        return w;
    }

    /// <summary>
    /// The box goes back to the start point and becomes kinematic so it stays there. The four line
    /// points collapse to the origin at the triangle's depth, and the labels are hidden.
    /// </summary>
    public void Reset()
    {
        this.reachedLastPosition = false;
        this.dragAngleControl.gameObject.transform.rotation = Quaternion.Euler(Vector3.zero);
        boxGO.transform.position = boxInitPosition.position;
        boxGO.GetComponent<Rigidbody>().isKinematic = true;
        this.alphaAngleImage.fillAmount = 0.0f;
        this.thetaAngleImage.fillAmount = 0.0f;
        // With α = 0 this sets θ to 90°, so the θ fill ends at 0.25, not the 0 set just above.
        OnRotateUpdate(Vector3.zero);
        lineRenderer.SetPosition(0, new Vector3(0, 0, hPositionGO.transform.position.z));
        lineRenderer.SetPosition(1, new Vector3(0, 0, hPositionGO.transform.position.z));
        lineRenderer.SetPosition(2, new Vector3(0, 0, hPositionGO.transform.position.z));
        lineRenderer.SetPosition(3, new Vector3(0, 0, hPositionGO.transform.position.z));
        fGO.transform.position = new Vector3(boxInitPosition.position.x, boxInitPosition.position.y, fGO.transform.position.z);
        this.sLabelGO.SetActive(false);
        this.hLabelGO.SetActive(false);
    }
}
