/*
 * Lets the user drag a vector's arrow with the mouse. Pressing and releasing flip the shared
 * PhysicsCameraOrbitController.isVectorSelected flag and raise OnSelected, and each drag frame
 * raises OnUpdatePosition with the mouse's world point.
 */
using UnityEngine;

public class ArrowCollider : MonoBehaviour
{
    private Camera m_Camera;

    public event System.Action<Vector3> OnUpdatePosition;
    public event System.Action<bool> OnSelected;

    void OnEnable()
    {
        m_Camera = Camera.main;
    }

    void OnMouseDown()
    {
        PhysicsCameraOrbitController.isVectorSelected = true;
        OnSelected?.Invoke(true);
    }


    void OnMouseDrag()
    {
      Vector3 mousePos = Input.mousePosition;

      // Uses the arrow's depth from the camera, so the converted point lands in the arrow's plane
      // rather than at the camera itself.
      mousePos.z = m_Camera.WorldToScreenPoint(transform.position).z;
      mousePos = m_Camera.ScreenToWorldPoint(mousePos);

      OnUpdatePosition?.Invoke(mousePos);

      
    }

    void OnMouseUp()
    {
        PhysicsCameraOrbitController.isVectorSelected = false;
        OnSelected?.Invoke(false);
    }
}
