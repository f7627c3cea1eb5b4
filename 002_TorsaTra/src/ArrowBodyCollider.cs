/*
 * Turns mouse input on an arrow body into SendMessage calls to the parent Arrow. A press sets
 * PhysicsCameraOrbitController.isVectorSelected and sends the pointer's world point and a select,
 * a drag sends a body update each frame, and a release clears the flag and deselects.
 */
using System;
using UnityEngine;

public class ArrowBodyCollider : MonoBehaviour
{
    private Camera m_Camera;

    void OnEnable()
    {
        m_Camera = Camera.main;
    }

    void OnMouseDown()
    {
        try
        {
            PhysicsCameraOrbitController.isVectorSelected = true;
            Vector3 mousePosition = Input.mousePosition;

            // Giving the pointer the body's screen depth makes ScreenToWorldPoint return a point
            // on the plane through the body rather than on the near plane.
            mousePosition.z = m_Camera.WorldToScreenPoint(transform.position).z;
            mousePosition = m_Camera.ScreenToWorldPoint(mousePosition);

            transform.parent.SendMessage("UpdateOffset", mousePosition, SendMessageOptions.DontRequireReceiver);
            transform.parent.SendMessage("OnArrowBodySelect", true, SendMessageOptions.DontRequireReceiver);
        }
        catch (Exception e)
        {

            //Do nothing!
        }

    }

    void OnMouseDrag()
    {
        try
        {

            transform.parent.SendMessage("UpdateBodyPosition", SendMessageOptions.DontRequireReceiver);

        }
        catch (Exception e)
        {

            //Do nothing!
        }

    }

    void OnMouseUp()
    {
        try
        {
            PhysicsCameraOrbitController.isVectorSelected = false;
            transform.parent.SendMessage("OnArrowBodySelect", false, SendMessageOptions.DontRequireReceiver);
        }
        catch (Exception e)
        {
            //Do nothing!
        }
    }
}
