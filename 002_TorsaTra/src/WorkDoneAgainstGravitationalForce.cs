/*
 * Follows dragObject relative to earth: on each reported drag, the radial object is resized to the
 * current distance, the rb line's end moves to the dragged object and the rb label is set halfway
 * between their heights.
 */
using TMPro;
using UnityEngine;

public class WorkDoneAgainstGravitationalForce : MonoBehaviour
{
    public GameObject earth;
    public GameObject dragObject;
    public GameObject radialObject;

    private DragPositionControl dragPositionControl;

    private float distanceA;

    public LineRenderer rbLineRenderer;

    public TextMeshPro rbText;

    // Start is called before the first frame update
    void Start()
    {
        dragPositionControl = dragObject.GetComponent<DragPositionControl>();

        dragPositionControl.OnDrag += OnObjectDrag;

        distanceA = Vector3.Distance(earth.transform.position, dragObject.transform.position);
    }

    private void OnObjectDrag(Vector3 vector)
    {                        
        float dis = Vector3.Distance(earth.transform.position, dragObject.transform.position);

        // Scale is twice the distance, e.g. 3 units apart gives a uniform scale of 6.
        radialObject.transform.localScale = dis * 2f * Vector3.one;

        rbLineRenderer.SetPosition(1, dragObject.transform.position);

        rbText.transform.position = new Vector3(rbText.transform.position.x, (earth.transform.position.y + dragObject.transform.position.y) / 2, rbText.transform.position.z);        
    }
}
