/*
 * Spins a set of objects around the world Y axis while the left mouse button is held, using
 * horizontal mouse movement. A drag only starts when the press is not over a UI element.
 */
using System.Collections.Generic;
using UnityEngine;

public class RotateOnDrag : MonoBehaviour
{
    public List<GameObject> m_TargetObjects; // Assign the objects you want to rotate in the Inspector
    public float m_RotationSpeed = 10f; // Speed of rotation

    private bool _isDragging = false;
    private Vector3 _lastMousePosition;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (!IsPointerOverUI())
            {
                _isDragging = true;
                _lastMousePosition = Input.mousePosition;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            _isDragging = false;
        }

        if (_isDragging && m_TargetObjects != null && m_TargetObjects.Count > 0)
        {
            Vector3 deltaMouse = Input.mousePosition - _lastMousePosition;
            // The stored position is updated every frame, so deltaMouse is the movement since the
            // last frame, not the total drag.
            _lastMousePosition = Input.mousePosition;

            // Example: moving 20 pixels right at speed 10 in a 0.016 s frame turns the objects by
            // 3.2 degrees.
            float rotationAmount = deltaMouse.x * m_RotationSpeed * Time.deltaTime;

            foreach (GameObject _gameObject in m_TargetObjects)
            {
                if (_gameObject != null)
                {
                    _gameObject.transform.Rotate(0f, rotationAmount, 0f, Space.World);
                }
            }
        }
    }

    public void SetTargetObjects(Transform currentActiveTransform)
    {
        m_TargetObjects.Add(currentActiveTransform.gameObject);
    }

    private bool IsPointerOverUI()
    {
        return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
    }
}
