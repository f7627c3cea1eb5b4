/*
 * Spins every assigned target around the world Y axis while the left mouse button is dragged
 * sideways. A drag starts only when the press lands outside UI, and releasing the button anywhere
 * ends it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class RotateOnDrags : MonoBehaviour
{
    public float m_RotationSpeed = 10f;
    private bool _isDragging;
    private Vector3 _lastMousePosition;
    public List<GameObject> m_TargetObjects;

    private void Update()
    {
        // Start dragging
        if (Input.GetMouseButtonDown(0) && IsPointerOverUI() == false)
        {
            _isDragging = true;
            _lastMousePosition = Input.mousePosition;
        }

        // Stop dragging
        if (Input.GetMouseButtonUp(0))
        {
            _isDragging = false;
        }

        if (_isDragging && m_TargetObjects != null && m_TargetObjects.Count > 0)
        {
            // The delta is taken from the previous frame. Example: 20 px to the right, speed 10
            // and deltaTime 0.016 give 3.2 degrees.
            Vector3 delta = Input.mousePosition - _lastMousePosition;
            _lastMousePosition = Input.mousePosition;

            float rotationAmount = delta.x * m_RotationSpeed * Time.deltaTime;

            // Rotate around world Y axis
            foreach (var m_TargetObject in m_TargetObjects)
            {
                if (m_TargetObject != null)
                {
                    m_TargetObject.transform.Rotate(0f,rotationAmount,0f, Space.World);
                }
            }
        }
    }

    public void SetTargetObjects(Transform currentActiveTransform)
    {
        // Nothing checks for duplicates, so adding the same transform twice rotates it twice per
        // frame.
        m_TargetObjects.Add(currentActiveTransform.gameObject);
    }
    private bool IsPointerOverUI()
    {
        return EventSystem.current.IsPointerOverGameObject();
    }
}
