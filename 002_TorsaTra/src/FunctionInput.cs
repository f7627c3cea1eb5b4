/*
 * Lets the user drag an object sideways between two bound markers and mirrors its x position onto
 * a line and a label. Each drag keeps x within the range maxLeft.x to maxRight.x. It then redraws
 * the line at that x, with the end point raised to the function's value there. It also moves the
 * label to the same x and raises OnInputChanged with the new x. Start draws the line and label
 * once so they match the starting position.
 */
using UnityEngine;
public class FunctionInput : MonoBehaviour
{
    private Camera mainCamera;
    private IWorkByVariableForce workByVariableForceFunction = new TwoXFunction();
    private LineRenderer lineRenderer;
    public GameObject labelGO;
    public Transform maxLeft;
    public Transform maxRight;
    public event System.Action<float> OnInputChanged;

    void Start()
    {
        mainCamera = Camera.main;
        lineRenderer = GetComponent<LineRenderer>();
        UpdateLine();
        UpdateLabel();
    }
    void OnMouseDrag()
    {
        // Convert the mouse position to world space
        Vector3 mousePosition = Input.mousePosition;
        // Using the object's own screen depth makes the converted point lie in the object's plane,
        // so only x changes meaning.
        mousePosition.z = mainCamera.WorldToScreenPoint(transform.position).z; // Maintain the object's depth
        mousePosition = mainCamera.ScreenToWorldPoint(mousePosition);

        // Move the object towards the mouse position
        transform.position = new Vector3(Mathf.Clamp(
            mousePosition.x, maxLeft.position.x, maxRight.position.x), transform.position.y,transform.position.z  );
        UpdateLine();
        UpdateLabel();
        OnInputChanged?.Invoke(transform.position.x);
    }

    void UpdateLabel()
    {
        labelGO.transform.position = new Vector3(transform.position.x, labelGO.transform.position.y, labelGO.transform.position.z);
    }

    /// <summary>
    /// Only the stored function changes here, and the line shows the new function only at its next
    /// redraw.
    /// </summary>
    public void SetFunction(IWorkByVariableForce workByVariableForce) {
        this.workByVariableForceFunction = workByVariableForce;
    }
    void UpdateLine()
    {
        Vector3 position = lineRenderer.GetPosition(0);
        lineRenderer.SetPosition(0, new Vector3(transform.position.x, position.y, position.z));
        position = lineRenderer.GetPosition(1);
        // The end point's height is the current function evaluated at the dragged x.
        position.y = workByVariableForceFunction.Function(transform.position.x);
        lineRenderer.SetPosition(1, new Vector3(transform.position.x, position.y, position.z));
    }
}
