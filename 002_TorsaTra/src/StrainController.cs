using UnityEngine;

/// <summary>
/// Base class for drag-driven strain views; subclasses must set mainCamera before any click.
/// </summary>
public abstract class StrainController : MonoBehaviour
{
    public Vector3 initMousePosition;

    protected Camera mainCamera;

    public GameObject opaqueGO;
    void OnMouseDown()
    {
        Vector3 mousePosition = Input.mousePosition;

        // to prevent sphere moving in an random axis ... as we are deriving an axis from mouse position and our view is locked to XY plane so the z axis has to be constant
        mousePosition.z = mainCamera.WorldToScreenPoint(transform.position).z;

        // Convert the screen position of mouse to the world coordinates
        mousePosition = mainCamera.ScreenToWorldPoint(mousePosition);

        // Only Y is stored; subclasses measure the drag as the drop from this height.
        initMousePosition.y = mousePosition.y;
    }

    void OnMouseDrag()
    {
        Vector3 mousePosition = Input.mousePosition;

        // to prevent sphere moving in an random axis ... as we are deriving an axis from mouse position and our view is locked to XY plane so the z axis has to be constant
        mousePosition.z = mainCamera.WorldToScreenPoint(transform.position).z;

        // Convert the screen position of mouse to the world coordinates
        mousePosition = mainCamera.ScreenToWorldPoint(mousePosition);

        OnDrag(mousePosition);
    }

    /// <summary>
    /// Receives the pointer's world position on each drag frame.
    /// </summary>
    protected abstract void OnDrag(Vector3 mousePosition);
}
