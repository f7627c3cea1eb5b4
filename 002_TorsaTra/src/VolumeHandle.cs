/*
 * Moves the box's left wall along X, either from a drag control or from code, and reports each
 * move through events. Every event and UpdateVolume are gated by volumeUpdate, which is reset to
 * true each time the component is enabled.
 */
using System;
using UnityEngine;

public class VolumeHandle : MonoBehaviour
{

    public GameObject handle;
    public DragPositionControl positionControl;
    Vector3 offsetFromHandle;

    public event Action<Vector3> OnHandleMove;
    public event Action<Vector3> OnHandleGrabLeftSidePosition;
    public event Action<Vector3> OnHandleReleaseLeftSidePosition;
    public event Action<Vector3> OnUpdateLeftHandle;

    public bool volumeUpdate = true;

    private void Start()
    {
        positionControl.OnDrag += OnHandlePositionUpdate;
        positionControl.OnDragStart += OnHandleGrabed;
        positionControl.OnDragRelease += OnHandleReleased;
        // The fixed X gap between this wall and the handle; it is added to every drag so the wall
        // keeps its starting distance.
        offsetFromHandle = transform.position - handle.transform.position;
    }

    private void OnEnable()
    {
        volumeUpdate = true;
    }

    /// <summary>
    /// Switches dragging on or off for both the handle's own DragPositionControl and the linked
    /// positionControl.
    /// </summary>
    public void EnableHandle(bool active)
    {
        handle.GetComponent<DragPositionControl>().enabled = active;
        positionControl.update = active;
    }

    void OnHandleReleased()
    {
        if(volumeUpdate)
        OnHandleReleaseLeftSidePosition?.Invoke(transform.position);
    }

    void OnHandleGrabed()
    {
        if (volumeUpdate)
            OnHandleGrabLeftSidePosition?.Invoke(transform.position);
    }

    /// <summary>
    /// OnHandleMove receives the position before the move, and OnUpdateLeftHandle the position
    /// after it.
    /// </summary>
    void OnHandlePositionUpdate(Vector3 vector)
    {
        if (volumeUpdate)
        {
            OnHandleMove?.Invoke(transform.position);
            transform.position = new Vector3(vector.x + offsetFromHandle.x, transform.position.y, transform.position.z);
            OnUpdateLeftHandle?.Invoke(transform.position);
        }
    }


    /// <summary>
    /// When increase is true the wall moves toward negative X; otherwise it moves toward positive
    /// X. From x 2, (0.5, true) gives 1.5 and (0.5, false) gives 2.5, clamped to [-10, 10]. Both
    /// events here receive the new position.
    /// </summary>
    public void UpdateVolume(float x, bool increase)
    {
        if (volumeUpdate)
        {
            x = Mathf.Clamp((increase) ? transform.position.x - x : transform.position.x + x, -10, 10);
            transform.position = new Vector3(x, transform.position.y, transform.position.z);
            OnHandleMove?.Invoke(transform.position);
            OnUpdateLeftHandle?.Invoke(transform.position);
        }
    }
}
