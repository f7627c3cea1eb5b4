/*
 * Turns a mouse press and drag on this object into world-space points and passes each drag point
 * to OnDrag, which subclasses override. mainCamera must be set before a press; both subclasses set
 * it in OnEnable.
 */
using UnityEngine;

public class StrainController : MonoBehaviour
{
    public GameObject transparentGO;
    public GameObject opaqueGO;
    protected Camera mainCamera;
    protected Vector3 initMousePosition;

    protected virtual void OnDrag(Vector3 mousePosition)
    {
        
    }

    private void OnMouseDown()
    {
        initMousePosition = Input.mousePosition;
        // Using the object's screen depth puts the converted point on the plane through the
        // object.
        initMousePosition.z = mainCamera.WorldToScreenPoint(transform.position).z;
        initMousePosition = mainCamera.ScreenToWorldPoint(initMousePosition);
    }

    private void OnMouseDrag()
    {
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = mainCamera.WorldToScreenPoint(transform.position).z;
        mousePosition = mainCamera.ScreenToWorldPoint(mousePosition);
        OnDrag(mousePosition);
    }
}
